using Puzzle.Interfaces.Infrastructure;
using SymbolPicker.ViewModels;

namespace SymbolPicker.Views
{
    /// <summary>
    /// OptionsClassTypeInfoPickerView.xaml 的互動邏輯
    /// </summary>
    public partial class OptionsClassTypeInfoPickerView
    {
        /// <summary>
        /// The XAML's AutoWireViewModel sets the DataContext, so viewModel can only be read after
        /// InitializeComponent has run.
        /// </summary>
        public OptionsClassTypeInfoPickerView(IEventPlatformFactory eventPlatformFactory)
            : base(eventPlatformFactory)
        {
            InitializeComponent();

            viewModel = DataContext as OptionsClassTypeInfoPickerViewModel;
        }
    }
}
