/*
 * One leg of a strategy in the symbol picker's strategy grid: a symbol and a signed quantity.
 */
namespace SymbolPicker.DataStruct
{
    public class StrategyItem : Prism.Mvvm.BindableBase
    {
        private int qty;

        /// <summary>
        /// Full symbol id of the leg.
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// Negative for a sell leg. The grid's spinner steps it by QtyIncrement and skips 0.
        /// </summary>
        public int Qty
        {
            get => qty;
            set
            {
                qty = value;
                RaisePropertyChanged(nameof(Qty));
            }
        }

        public int QtyIncrement { get; set; } = 1;
    }
}
