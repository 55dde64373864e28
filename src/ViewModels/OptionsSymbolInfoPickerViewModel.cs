/*
 * Lists the symbols of the current option class type for the options sub-picker. The list, the
 * selection and the default selection work as in the stock/futures sub-picker.
 */
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace SymbolPicker.ViewModels
{
    internal class OptionsSymbolInfoPickerViewModel : StockAndFuturesSymbolInfoPickerViewModel
    {
        public OptionsSymbolInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }
    }
}
