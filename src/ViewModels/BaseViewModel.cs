/*
 * Base for the picker view models. It holds the bindable flags and visibilities the views bind to,
 * and it rebuilds the symbol list through OnSymbolInfoUpdate whenever the quote service reports
 * new symbol info. Subclasses supply the selection, the list loading and the rebuild. The
 * constructor subscribes to the service and Release removes that subscription; ResetState reloads
 * the items.
 */
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.Generic;
using System.Windows;

namespace SymbolPicker.ViewModels
{
    public abstract class BaseViewModel : Prism.Mvvm.BindableBase
    {
        /// <summary>
        /// Set once in the constructor. Its SymbolInfoUpdate event drives OnSymbolInfoUpdate until
        /// Release runs.
        /// </summary>
        protected ISymbolInfoService symbolInfoService;
        protected bool isReady;
        protected bool isLoading;
        /// <summary>
        /// IsReady and IsLoading raise PropertyChanged only when the value really changes; the
        /// other setters in this class raise it on every assignment.
        /// </summary>
        public bool IsReady
        {
            get => isReady;
            set
            {
                if (isReady == value) return;
                isReady = value;
                RaisePropertyChanged(nameof(IsReady));
            }
        }
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading == value) return;
                isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }
        private bool _MergeUseProtfolio = true;
        /// <summary>
        /// Every assignment, even of the same value, rebuilds the list at once through
        /// OnSymbolInfoUpdate. VisibilityMerge does the same.
        /// </summary>
        public bool MergeUseProtfolio
        {
            get => _MergeUseProtfolio;
            set
            {
                _MergeUseProtfolio = value;
                RaisePropertyChanged(nameof(MergeUseProtfolio));
                OnSymbolInfoUpdate();
            }
        }
        private Visibility _VisibilityMerge = Visibility.Collapsed;
        public Visibility VisibilityMerge
        {
            get => _VisibilityMerge;
            set
            {
                _VisibilityMerge = value;
                RaisePropertyChanged(nameof(VisibilityMerge));
                OnSymbolInfoUpdate();
            }
        }
        private Visibility _VisibilityNewStrategyMode = Visibility.Collapsed;
        public Visibility VisibilityNewStrategyMode
        {
            get => _VisibilityNewStrategyMode;
            set
            {
                _VisibilityNewStrategyMode = value;
                RaisePropertyChanged(nameof(VisibilityNewStrategyMode));
            }
        }

        private Visibility _VisibilityExchange;
        public Visibility VisibilityExchange
        {
            get => _VisibilityExchange;
            set
            {
                _VisibilityExchange = value;
                RaisePropertyChanged(nameof(VisibilityExchange));
            }
        }
        private Visibility _VisibilityClassType;
        public Visibility VisibilityClassType
        {
            get => _VisibilityClassType;
            set
            {
                _VisibilityClassType = value;
                RaisePropertyChanged(nameof(VisibilityClassType));
            }
        }
        private bool _IsEnableExchange = true;
        public bool IsEnableExchange
        {
            get => _IsEnableExchange;
            set
            {
                _IsEnableExchange = value;
                RaisePropertyChanged(nameof(IsEnableExchange));
            }
        }
        private bool _IsEnableClassType = true;
        public bool IsEnableClassType
        {
            get => _IsEnableClassType;
            set
            {
                _IsEnableClassType = value;
                RaisePropertyChanged(nameof(IsEnableClassType));
            }
        }
        private bool _IsMerge;
        public bool IsMerge
        {
            get => _IsMerge;
            set
            {
                _IsMerge = value;
                RaisePropertyChanged(nameof(IsMerge));
            }
        }
        private int _SelectionType;
        public int SelectionType
        {
            get => _SelectionType;
            set
            {
                _SelectionType = value;
                RaisePropertyChanged(nameof(SelectionType));
            }
        }
        private bool _ProductSelectorWindowMode = false;
        /// <summary>
        /// The main picker view sets this to false. When it is true, that view's OK publishes the
        /// selection without strategy handling, and its Cancel also closes the hosting window.
        /// </summary>
        public bool ProductSelectorWindowMode
        {
            get => _ProductSelectorWindowMode;
            set
            {
                _ProductSelectorWindowMode = value;
                RaisePropertyChanged(nameof(ProductSelectorWindowMode));
            }
        }
        private List<string> _DefaultSelectSymbolList = new List<string>();
        /// <summary>
        /// Replacing the list raises PropertyChanged, but changing its contents does not.
        /// </summary>
        public List<string> DefaultSelectSymbolList
        {
            get => _DefaultSelectSymbolList;
            set
            {
                _DefaultSelectSymbolList = value;
                RaisePropertyChanged(nameof(DefaultSelectSymbolList));
            }
        }


        /// <summary>
        /// OnSymbolInfoUpdate runs on every service update and on any assignment to
        /// MergeUseProtfolio or VisibilityMerge; InitializeItemsSource runs on ResetState.
        /// </summary>
        public abstract object GetSelected();
        public abstract object GetAllSymbol();
        protected abstract void InitializeItemsSource();
        protected abstract void OnSymbolInfoUpdate();

        /// <summary>
        /// Through this handler the service keeps a reference to the view model until Release
        /// detaches it.
        /// </summary>
        public BaseViewModel(ISymbolInfoService symbolInfoService)
        {
            this.symbolInfoService = symbolInfoService;
            this.symbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
        }

        private void SymbolInfoService_SymbolInfoUpdate()
        {
            OnSymbolInfoUpdate();
        }
        /// <summary>
        /// Overrides should call this base method so the SymbolInfoUpdate handler is detached.
        /// </summary>
        public virtual void Release()
        {
            symbolInfoService.SymbolInfoUpdate -= SymbolInfoService_SymbolInfoUpdate;
        }

        public virtual void ResetState()
        {
            InitializeItemsSource();
        }
    }
}
