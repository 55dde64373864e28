/*
 * Lists the symbols of the current class type for the stock/futures sub-picker. The list is
 * reloaded whenever ClassInfo is assigned and on every symbol info update; the symbols named in
 * DefaultSelectSymbolList are selected when the list loads and when that list is replaced, all of
 * them when SelectionType allows more than one, else the first.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using TCT.PL.Api.Util;

namespace SymbolPicker.ViewModels
{
    internal class StockAndFuturesSymbolInfoPickerViewModel : SymbolInfoPickerBaseViewModel
    {
        #region Fields

        private List<SymbolInfoBase> _SelectedItems = new List<SymbolInfoBase>();

        #endregion

        #region Constructor

        public StockAndFuturesSymbolInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(DefaultSelectSymbolList))
                    SelectDefaultSymbol();
            };
        }

        #endregion

        #region Properties

        public ObservableCollection<SymbolInfoBase> ItemsSource { get; } = new ObservableCollection<SymbolInfoBase>();

        /// <summary>
        /// Every symbol selected in the list. ListBox.SelectedItems cannot be bound, so the view
        /// hands them on when the selection changes and selects them when this is replaced.
        /// </summary>
        public List<SymbolInfoBase> SelectedItems
        {
            get => _SelectedItems;
            set
            {
                _SelectedItems = value;
                RaisePropertyChanged(nameof(SelectedItems));
            }
        }

        #endregion

        #region InitializeItemsSource

        protected override void InitializeItemsSource()
        {
            ItemsSource.Clear();
            if (ClassInfo != null)
            {
                ItemsSource.AddRange(symbolInfoService.GetSymbolInfos(ClassInfo));
            }
            SelectDefaultSymbol();
        }

        private void SelectDefaultSymbol()
        {
            var symbols = ItemsSource.Where(s => DefaultSelectSymbolList.Contains(s.Symbol)).ToList();
            if (SelectionType == 0)
                symbols = symbols.Take(1).ToList();
            SelectedItems = symbols;
        }

        #endregion

        #region GetSelected

        /// <summary>
        /// Returns null rather than an empty list, as the class-type pickers do.
        /// </summary>
        public override object GetSelected()
        {
            return SelectedItems.Count > 0 ? SelectedItems : null;
        }

        public override object GetAllSymbol()
        {
            return ItemsSource.Count > 0 ? ItemsSource.ToList() : null;
        }

        #endregion

        #region Events

        protected override void OnSymbolInfoUpdate()
        {
            InitializeItemsSource();
        }

        #endregion
    }
}
