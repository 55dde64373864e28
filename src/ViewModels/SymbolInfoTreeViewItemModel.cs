/*
 * One node of the class-type tree. Ticking a node ticks all of its children; a child's change
 * makes its parent true when all children are ticked, false when none is, and null when some are.
 * Every change made through IsChecked then refreshes the root's picker view model.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace SymbolPicker.ViewModels
{
    internal class SymbolInfoTreeViewItemModel : Prism.Mvvm.BindableBase
    {
        #region Fields

        private SymbolInfoTreeViewItemModel parent;
        private bool? isChecked = false;
        private bool isExpanded;

        #endregion

        #region Constructor

        /// <summary>
        /// Info holds an ExchangeInfo, a ClassTypeInfo, or for a portfolio's type node a
        /// SymbolType.
        /// </summary>
        public SymbolInfoTreeViewItemModel(string header, NodeTypeEnum nodeType, object info)
        {
            Header = header;
            NodeType = nodeType;
            Info = info;
            Items.CollectionChanged += Items_CollectionChanged;
        }

        #endregion

        #region Properties

        public string Header { get; }
        public NodeTypeEnum NodeType { get; }
        public object Info { get; }
        public ObservableCollection<SymbolInfoTreeViewItemModel> Items { get; } = new ObservableCollection<SymbolInfoTreeViewItemModel>();

        /// <summary>
        /// Set on the top-level nodes only; the nodes below reach it through their root.
        /// </summary>
        public ClassTypePickerBaseViewModel ParentViewModel { get; set; }

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                isExpanded = value;
                RaisePropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// Null means partly ticked.
        /// </summary>
        public bool? IsChecked
        {
            get => isChecked;
            set
            {
                SetIsChecked(value, true, true);

                var root = this;
                while (root.parent != null)
                    root = root.parent;

                if (root.ParentViewModel != null)
                {
                    root.ParentViewModel.UpdateSelectAllStatus();
                    root.ParentViewModel.UpdateOKButtonStatus();
                }
            }
        }

        #endregion

        #region Method

        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            isChecked = value;

            if (updateChildren && value.HasValue)
            {
                foreach (var item in Items)
                    item.SetIsChecked(value, true, false);
            }

            if (updateParent && parent != null)
                parent.VerifyCheckState();

            RaisePropertyChanged(nameof(IsChecked));
        }

        private void VerifyCheckState()
        {
            bool? state = null;
            for (int i = 0; i < Items.Count; i++)
            {
                if (i == 0)
                {
                    state = Items[i].IsChecked;
                }
                else if (state != Items[i].IsChecked)
                {
                    state = null;
                    break;
                }
            }

            SetIsChecked(state, false, true);
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (SymbolInfoTreeViewItemModel item in e.NewItems)
                    item.parent = this;
            }
        }

        #endregion
    }
}
