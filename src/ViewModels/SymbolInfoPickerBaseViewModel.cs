/*
 * Adds the current class type to the picker view models. Every assignment to ClassInfo, even of
 * the same value, reloads the items through InitializeItemsSource.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace SymbolPicker.ViewModels
{
    public abstract class SymbolInfoPickerBaseViewModel : BaseViewModel
    {
        private ClassTypeInfo classInfo;
        public ClassTypeInfo ClassInfo
        {
            get => classInfo;
            set
            {
                classInfo = value;
                InitializeItemsSource();
            }
        }

        public SymbolInfoPickerBaseViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }
    }
}
