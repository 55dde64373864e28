/*
 * Lists stock and futures symbols and turns a double-click on an item into a SymbolActivated
 * message that carries the item's SymbolInfoBase. The main picker handles that message either as
 * an Add or as an OK click.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using SymbolPicker.ViewModels;
using System.Windows.Input;

namespace SymbolPicker.Views
{
    /// <summary>
    /// StockAndFuturesSymbolInfoPickerView.xaml 的互動邏輯
    /// </summary>
    public partial class StockAndFuturesSymbolInfoPickerView
    {
        /// <summary>
        /// The XAML's AutoWireViewModel sets the DataContext, so viewModel can only be read after
        /// InitializeComponent has run.
        /// </summary>
        public StockAndFuturesSymbolInfoPickerView(IEventPlatformFactory eventPlatformFactory)
            : base()
        {
            InitializeComponent();

            viewModel = DataContext as StockAndFuturesSymbolInfoPickerViewModel;
            this.eventPlatformFactory = eventPlatformFactory;
            JoinSymbolList(listBox_symbol);
        }
        /// <summary>
        /// OriginalSource is the element actually hit. A message is published only when that
        /// element's DataContext is a SymbolInfoBase, as it is for a list item, so double-clicks on
        /// empty space do nothing.
        /// </summary>
        private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is System.Windows.FrameworkElement element)
            {
                if (element.DataContext is SymbolInfoBase info)
                {
                    var eps = new EventPlatformArgs(this, channel);
                    eps.SetChannel(EventPlatformChannelEnum.SymbolActivated);
                    eps.Args = info;
                    eventPlatform.Publish(eps);
                }
            }
        }
    }
}
