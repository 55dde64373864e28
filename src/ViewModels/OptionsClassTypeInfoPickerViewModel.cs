/*
 * Picker view model for option class types. It sets SymbolType to Option and inherits all other
 * behaviour from ClassTypePickerBaseViewModel.
 */
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Windows;

namespace SymbolPicker.ViewModels
{
    internal class OptionsClassTypeInfoPickerViewModel : ClassTypePickerBaseViewModel
    {
        public override SymbolType SymbolType { get; } = SymbolType.Option;

        public OptionsClassTypeInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }
    }
}
