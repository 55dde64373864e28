/*
 * Lists the symbols of the current class type for the stock/futures sub-picker. The list is
 * reloaded whenever ClassInfo is assigned and on every symbol info update; a symbol named in
 * DefaultSelectSymbolList is selected when the list loads and when that list is replaced.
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

        private SymbolInfoBase _SelectedItem;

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
        /// The symbol selected in the list.
        /// </summary>
        public SymbolInfoBase SelectedItem
        {
            get => _SelectedItem;
            set
            {
                _SelectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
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
            SelectedItem = ItemsSource.FirstOrDefault(s => DefaultSelectSymbolList.Contains(s.Symbol));
        }

        #endregion

        #region GetSelected

        /// <summary>
        /// Returns null rather than an empty list, as the class-type pickers do.
        /// </summary>
        public override object GetSelected()
        {
            return SelectedItem != null ? new List<SymbolInfoBase> { SelectedItem } : null;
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
