/*
 * View model of the main symbol picker. It holds the flags and visibilities the picker binds to
 * and lists nothing itself: the sub-pickers hold the symbols and the selection.
 */
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace SymbolPicker.ViewModels
{
    internal class SymbolInfoPickerViewModel : SymbolInfoPickerBaseViewModel
    {
        public SymbolInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }

        public override object GetSelected()
        {
            return null;
        }

        public override object GetAllSymbol()
        {
            return null;
        }

        protected override void InitializeItemsSource()
        {
        }

        protected override void OnSymbolInfoUpdate()
        {
        }
    }
}
