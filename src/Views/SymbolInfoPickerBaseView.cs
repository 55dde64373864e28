/*
 * Base of the two sub-pickers inside SymbolInfoPickerView. On the picker's channel a sub-picker
 * lists the class type it is given, and, while it is the visible one, answers the picker's
 * SymbolSelected requests: the {IsAddNewTab, AddType} list publishes its selection, "Add" and
 * "AddAll" add its selected or all symbols to the strategy legs. Its list takes one or several
 * selections as the view model's SelectionType says.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using SymbolPicker.DataStruct;
using SymbolPicker.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using TCoreAPI;

namespace SymbolPicker.Views
{
    public class SymbolInfoPickerBaseView : BaseUserControl
    {
        private bool isSelecting;

        /// <summary>
        /// Joins the sub-picker's list to its view model: SelectionType sets the list's
        /// SelectionMode (0 Single, 1 Multiple, 2 Extended), the list's selection is handed to
        /// SelectedItems, and a replaced SelectedItems is selected in the list.
        /// </summary>
        protected void JoinSymbolList(ListBox listBox)
        {
            var symbolViewModel = (StockAndFuturesSymbolInfoPickerViewModel)viewModel;
            symbolViewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(symbolViewModel.SelectionType))
                {
                    listBox.SelectionMode = (SelectionMode)symbolViewModel.SelectionType;
                }
                else if (e.PropertyName == nameof(symbolViewModel.SelectedItems) && !isSelecting)
                {
                    isSelecting = true;
                    // SelectedItems can be changed only when the list takes several selections.
                    if (listBox.SelectionMode == SelectionMode.Single)
                    {
                        listBox.SelectedItem = symbolViewModel.SelectedItems.FirstOrDefault();
                    }
                    else
                    {
                        listBox.SelectedItems.Clear();
                        foreach (var symbol in symbolViewModel.SelectedItems)
                        {
                            listBox.SelectedItems.Add(symbol);
                        }
                    }
                    isSelecting = false;
                }
            };
            listBox.SelectionChanged += (sender, e) =>
            {
                if (!isSelecting)
                {
                    isSelecting = true;
                    symbolViewModel.SelectedItems = listBox.SelectedItems.Cast<SymbolInfoBase>().ToList();
                    isSelecting = false;
                }
            };
        }

        /// <summary>
        /// Handles only messages from other senders whose Guid equals this view's channel id.
        /// </summary>
        protected override void OnEventPlatformMessage(object message)
        {
            try
            {
                if (message is EventPlatformArgs args && args.Sender != this && args.Guid == GetChannelId())
                {
                    switch (args.EventPlatformChannel)
                    {
                        case EventPlatformChannelEnum.InitalClassType:
                            {
                                if (args.Args is ClassTypeInfo classInfo)
                                {
                                    this.Dispatcher.Invoke(() => ((SymbolInfoPickerBaseViewModel)viewModel).ClassInfo = classInfo);
                                }
                            }
                            break;
                        case EventPlatformChannelEnum.SymbolSelected:
                            {
                                if (args.Sender is SymbolInfoPickerView picker)
                                {
                                    this.Dispatcher.Invoke(() => OnSymbolSelected(picker, args.Args));
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Only the sub-picker that the picker shows answers. The selection goes out through the
        /// picker's window, so that its title finds the start-up parameter.
        /// </summary>
        private void OnSymbolSelected(SymbolInfoPickerView picker, object request)
        {
            if (!IsVisible)
                return;

            if (request is List<object> list)
            {
                IsAddNewTab = (bool)list[0];
                AddType = (int)list[1];
                mdiWindow = picker.MdiWindow;
                FireSymbolSelectedEvent(viewModel.GetSelected(), EventPlatformChannelEnum.SymbolSelected, viewModel.IsMerge);
            }
            else if (request is string command && (command == "Add" || command == "AddAll"))
            {
                var symbols = (command == "AddAll" ? viewModel.GetAllSymbol() : viewModel.GetSelected()) as List<SymbolInfoBase>;
                if (symbols != null)
                {
                    foreach (var symbol in symbols)
                    {
                        picker.strategyItems.Add(new StrategyItem { Symbol = symbol.Symbol, Qty = 1 });
                    }
                }
            }
        }
    }
}
