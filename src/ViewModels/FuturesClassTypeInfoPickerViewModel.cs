/*
 * Picker view model for futures class types. It sets SymbolType to Future and inherits all other
 * behaviour from ClassTypePickerBaseViewModel.
 */
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace SymbolPicker.ViewModels
{
    internal class FuturesClassTypeInfoPickerViewModel : ClassTypePickerBaseViewModel
    {
        public override SymbolType SymbolType { get; } = SymbolType.Future;

        public FuturesClassTypeInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }
    }
}
