/*
 * Base of the stock, futures and options class-type pickers. OK publishes the ticked class types
 * on the channel, to the window and to the opener, then closes; Cancel only closes.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum;
using System.Windows;

namespace SymbolPicker.Views
{
    public class ClassTypeInfoPickerBaseView : BaseUserControl
    {
        public ClassTypeInfoPickerBaseView(IEventPlatformFactory eventPlatformFactory)
        {
            this.eventPlatformFactory = eventPlatformFactory;
        }

        /// <summary>
        /// Args is the list of ticked ClassTypeInfo, or null when none is ticked.
        /// </summary>
        protected void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            FireSymbolSelectedEvent(viewModel.GetSelected(), EventPlatformChannelEnum.SymbolSelected, viewModel.IsMerge);
            MdiChildClose();
        }

        protected void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            MdiChildClose(true);
        }
    }
}
