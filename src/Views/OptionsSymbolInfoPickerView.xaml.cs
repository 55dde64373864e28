/*
 * Lists option symbols. The main picker shows it for option class types, with the add-type
 * radios, and takes its selection through the SymbolSelected requests.
 */
using Puzzle.Interfaces.Infrastructure;
using SymbolPicker.ViewModels;

namespace SymbolPicker.Views
{
    /// <summary>
    /// OptionsSymbolInfoPickerView.xaml 的互動邏輯
    /// </summary>
    public partial class OptionsSymbolInfoPickerView
    {
        /// <summary>
        /// The XAML's AutoWireViewModel sets the DataContext, so viewModel can only be read after
        /// InitializeComponent has run.
        /// </summary>
        public OptionsSymbolInfoPickerView(IEventPlatformFactory eventPlatformFactory)
            : base()
        {
            InitializeComponent();

            viewModel = DataContext as OptionsSymbolInfoPickerViewModel;
            this.eventPlatformFactory = eventPlatformFactory;
            JoinSymbolList(listBox_symbol);
        }
    }
}
