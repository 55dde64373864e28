/*
 * Stock picker: fixes SymbolType to Stock, which the base constructor reads when it loads
 * exchanges to build the tree.
 */
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.QuoteServer.Domains.Services.Quote;
using Puzzle.Predefine.Domains.Services.Quote;

namespace SymbolPicker.ViewModels
{
    internal class StocksClassTypeInfoPickerViewModel : ClassTypePickerBaseViewModel
    {
        override public SymbolType SymbolType { get; } = SymbolType.Stock;

        public StocksClassTypeInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {

        }
    }
}
