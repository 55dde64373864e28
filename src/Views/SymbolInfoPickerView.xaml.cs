/*
 * Hosts the symbol picker. It swaps between the option and the stock/futures sub-pickers as the
 * class type changes, and it answers exchange and class-type requests on the event platform with
 * the values given at open. When the strategy grid is hidden it publishes the selection; when the
 * grid is shown it saves the strategy legs under a name and asks for a new tab. Messages reach
 * OnEventPlatformMessage only after the view has loaded. The grid, the quantity spinners and
 * SaveStrategy all work on the view's own strategyItems collection. OK and Cancel unsubscribe both
 * sub-pickers before closing.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolPicker.DataStruct;
using SymbolPicker.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xaml;
using TCoreAPI;
using Xceed.Wpf.Toolkit;

namespace SymbolPicker.Views
{
    /// <summary>
    /// SymbolInfoPickerView.xaml 的互動邏輯
    /// </summary>
    public partial class SymbolInfoPickerView
    {
        /// <summary>
        /// The exchange and class type taken from the open parameter. Both stay null until
        /// OnOpenParameter runs, and while they are null the matching requests get no answer.
        /// </summary>
        private ExchangeInfo openWidgetExchangeInfo;
        private ClassTypeInfo openWidgetClassTypeInfo;
        /// <summary>
        /// The strategy legs of this view, bound to its own grid by the constructor; the visible
        /// sub-picker adds to it.
        /// </summary>
        public ObservableCollection<StrategyItem> strategyItems = new ObservableCollection<StrategyItem>();
        /// <summary>
        /// Section key for this instance's saved strategy. It is a fresh GUID for each view, so
        /// repeated saves from one view rewrite the same section, and the AddNewTab message carries
        /// the same value.
        /// </summary>
        private string strategy_guid = "";
        /// <summary>
        /// InitializeComponent must run before viewModel is read, because the XAML's
        /// AutoWireViewModel sets the DataContext. The view starts outside product-selector window
        /// mode, which the OK and Cancel handlers check.
        /// </summary>
        public SymbolInfoPickerView(ISymbolInfoService symbolInfoService, Puzzle.Interfaces.Infrastructure.IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            this.strategy_guid = Guid.NewGuid().ToString();
            dataGrid_strategy.ItemsSource = strategyItems;
            this.Loaded += SymbolInfoPickerView_Loaded;
            viewModel = DataContext as SymbolInfoPickerBaseViewModel;
            viewModel.ProductSelectorWindowMode = false;
        }

        private void SymbolInfoPickerView_Loaded(object sender, RoutedEventArgs e)
        {
            SubScribeOnEventPlatformMessage();
        }

        /// <summary>
        /// Handles only messages from other senders whose Guid equals this view's channel id. Any
        /// exception is logged and swallowed, so it never leaves the handler.
        /// </summary>
        protected override void OnEventPlatformMessage(object message)
        {
            try
            {
                if (message is EventPlatformArgs args)
                {
                    if (args.Sender != this && args.Guid == GetChannelId())
                    {
                        switch (args.EventPlatformChannel)
                        {
                            case EventPlatformChannelEnum.SymbolActivated:
                                {
                                    // A double-click in the stock/futures list. In strategy mode
                                    // it acts as an Add click; otherwise it runs the OK button
                                    // synchronously, which publishes the selection and closes the
                                    // panel.
                                    if (args.Sender is StockAndFuturesSymbolInfoPickerView sender && args.Args is SymbolInfoBase info)
                                    {
                                        if (grid_strategy.Visibility == System.Windows.Visibility.Visible)
                                        {
                                            // BeginInvoke queues the add, so this handler returns
                                            // before the new SymbolSelected message is published.
                                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                                            {
                                                btn_add_Click(btn_add, null);
                                            }));
                                        }
                                        else
                                        {
                                            this.Dispatcher.Invoke(() =>
                                            {
                                                PART_OKButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                                            });
                                        }
                                    }
                                }
                                break;
                            // Another panel asks for the exchange. The answer is InitalExchange
                            // carrying the value captured at open.
                            case EventPlatformChannelEnum.SelectExchange:
                                {
                                    if (openWidgetExchangeInfo != null)
                                    {
                                        EventPlatformArgs eps = new EventPlatformArgs(this, GetChannelId());
                                        eps.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.InitalExchange);
                                        eps.Args = openWidgetExchangeInfo;
                                        eventPlatform.Publish(eps);
                                    }
                                }
                                break;
                            case EventPlatformChannelEnum.InitalClassType:
                                {
                                    if (args.Args is ClassTypeInfo classInfo)
                                    {
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            // Shows the sub-picker that fits the symbol type. For
                                            // example, Stock or Future shows PART_Stock_Future and
                                            // hides the add-type radios, while any other type
                                            // except Option hides both pickers.
                                            switch (classInfo.SymbolType)
                                            {
                                                case SymbolType.Stock:
                                                case SymbolType.Future:
                                                    {
                                                        PART_Stock_Future.Visibility = System.Windows.Visibility.Visible;
                                                        PART_Option.Visibility = System.Windows.Visibility.Collapsed;
                                                        stackPanel_addType.Visibility = System.Windows.Visibility.Collapsed;
                                                    }
                                                    break;
                                                case SymbolType.Option:
                                                    {
                                                        PART_Stock_Future.Visibility = System.Windows.Visibility.Collapsed;
                                                        PART_Option.Visibility = System.Windows.Visibility.Visible;

                                                        // The add-type radios appear for options only when
                                                        // StrategyMode is not "1" and the view is not in
                                                        // product-selector window mode.
                                                        if (StrategyMode != "1" && !viewModel.ProductSelectorWindowMode)
                                                        {
                                                            stackPanel_addType.Visibility = System.Windows.Visibility.Visible;
                                                        }
                                                        else
                                                        {
                                                            stackPanel_addType.Visibility = System.Windows.Visibility.Collapsed;
                                                        }
                                                    }
                                                    break;
                                                default:
                                                    {
                                                        PART_Stock_Future.Visibility = System.Windows.Visibility.Collapsed;
                                                        PART_Option.Visibility = System.Windows.Visibility.Collapsed;
                                                        stackPanel_addType.Visibility = System.Windows.Visibility.Collapsed;
                                                    }
                                                    break;
                                            }
                                        });
                                    }
                                }
                                break;
                            // Another panel asks for the class type. The answer is InitalClassType
                            // carrying the value captured at open.
                            case EventPlatformChannelEnum.SelectClassType_Back:
                                {
                                    if (openWidgetClassTypeInfo != null)
                                    {
                                        EventPlatformArgs eps = new EventPlatformArgs(this, GetChannelId());
                                        eps.SetChannel(EventPlatformChannelEnum.InitalClassType);
                                        eps.Args = openWidgetClassTypeInfo;
                                        eventPlatform.Publish(eps);
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Only stores the two values. They are sent later, when the SelectExchange and
        /// SelectClassType_Back requests arrive.
        /// </summary>
        protected override void OnOpenParameter(SymbolInfoBase symbolInfoBase)
        {
            openWidgetExchangeInfo = symbolInfoBase.ExchangeInfo;
            openWidgetClassTypeInfo = symbolInfoBase.ClassTypeInfo;
        }

        /// <summary>
        /// Writes the legs as the keys Name, Symbol and Qty under section strategy_guid in
        /// OrderStrategy.ini, in the entry assembly's folder. Symbol and Qty are comma lists in
        /// grid order, so position i in one pairs with position i in the other. For example, legs
        /// (A, 2) and (B, -1) give Symbol "A,B" and Qty "2,-1"; an empty collection gives two empty
        /// strings. Exceptions are logged and not rethrown; the result tells whether it was saved.
        /// </summary>
        public bool SaveStrategy(string name)
        {
            try
            {
                var info = new FileInfo(Assembly.GetEntryAssembly().Location);
                string iniFilePath = info.Directory.FullName + "\\OrderStrategy.ini";

                //組合symbol字串逗號分隔
                string symbol = "";
                foreach (var item in strategyItems)
                {
                    if (symbol.Length > 0)
                    {
                        symbol += ",";
                    }
                    symbol += item.Symbol;
                }
                //組合qty字串逗號分隔
                string qty = "";
                foreach (var item in strategyItems)
                {
                    if (qty.Length > 0)
                    {
                        qty += ",";
                    }
                    qty += item.Qty;
                }

                Util.WriteString(strategy_guid, "Name", name, iniFilePath, "utf-8");
                Util.WriteString(strategy_guid, "Symbol", symbol, iniFilePath, "utf-8");
                Util.WriteString(strategy_guid, "Qty", qty, iniFilePath, "utf-8");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
                return false;
            }
        }

        /// <summary>
        /// In product-selector window mode it only publishes the selection and returns before the
        /// unsubscribe and close steps. In strategy mode it needs at least one leg, a non-empty
        /// name and a name that no existing section uses; each failed check returns and leaves the
        /// panel open, and so does a failed save. Once the strategy is saved it publishes AddNewTab.
        /// Without the strategy grid it publishes the selection. Both of these last two paths then
        /// unsubscribe the sub-pickers and close.
        /// </summary>
        public void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (viewModel.ProductSelectorWindowMode)
                {
                    FireSymbolSelected();
                    return;
                }
                else
                {
                    if (grid_strategy.Visibility == System.Windows.Visibility.Visible)
                    {
                        if (strategyItems.Count == 0)
                        {
                            return;
                        }

                        string name = textBox_strategyName.Text;
                        if (string.IsNullOrEmpty(name))
                        {
                            return;
                        }

                        var info = new FileInfo(Assembly.GetEntryAssembly().Location);
                        string iniFilePath = info.Directory.FullName + "\\OrderStrategy.ini";

                        // Each section's Name is compared with the new name by exact string
                        // equality. A match shows a dialog with the no button hidden and stops
                        // without saving.
                        if (File.Exists(iniFilePath))
                        {
                            string[] sections = Util.ReadSections(iniFilePath);
                            if (sections != null)
                            {
                                foreach (var guid in sections)
                                {
                                    string orgName = Util.ReadString(guid, "Name", "", iniFilePath, "utf-8", 1024);
                                    if (!string.IsNullOrEmpty(orgName))
                                    {
                                        if (orgName == name)
                                        {
                                            //名稱重複
                                            DialogWindow dw = new TCoreAPI.DialogWindow(false);
                                            dw.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                                            dw.Owner = Window.GetWindow(this);
                                            dw.txtBlock1.Text = I4Framework.Func.GetResource("StrategySetting.NameDuplicate", "策略名称重复").ToString();
                                            dw.ShowDialog();
                                            return;
                                        }
                                    }
                                }
                            }
                        }

                        // A failed write leaves the panel open with its legs, and no tab is
                        // asked for.
                        if (!SaveStrategy(name))
                        {
                            return;
                        }

                        AddNewTabEventPlatformArgs addNewTabArgs = new AddNewTabEventPlatformArgs(this, GetChannelId());
                        addNewTabArgs.SetChannel(EventPlatformChannelEnum.AddNewTab);
                        // The tab request's Args is compact JSON with the single property
                        // StrategyGuid, which links the new tab to the section just written.
                        var jobj = new JObject();
                        jobj["StrategyGuid"] = strategy_guid;
                        addNewTabArgs.Args = jobj.ToString(Newtonsoft.Json.Formatting.None);
                        if (eventPlatform != null)
                        {
                            eventPlatform.Publish(addNewTabArgs);
                        }
                    }
                    else
                    {
                        FireSymbolSelected();
                    }
                }
                (PART_Stock_Future.Content as StockAndFuturesSymbolInfoPickerView).UnSubScribeOnEventPlatformMessage();
                (PART_Option.Content as OptionsSymbolInfoPickerView).UnSubScribeOnEventPlatformMessage();
                MdiChildClose(false);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Unsubscribes both sub-pickers and closes with MdiChildClose(true). In product-selector
        /// window mode it also closes the hosting window.
        /// </summary>
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                (PART_Stock_Future.Content as StockAndFuturesSymbolInfoPickerView).UnSubScribeOnEventPlatformMessage();
                (PART_Option.Content as OptionsSymbolInfoPickerView).UnSubScribeOnEventPlatformMessage();

                if (viewModel.ProductSelectorWindowMode)
                {
                    MdiChildClose(true);
                    Window.GetWindow(this).Close();
                }
                else
                {
                    MdiChildClose(true);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }
        private void Apply_Button_Click(object sender, RoutedEventArgs e)
        {
            FireSymbolSelected();
        }
        /// <summary>
        /// Args is a two-item list: IsAddNewTab, then AddType. The Add buttons use the same channel
        /// with a string instead, so receivers tell the requests apart by the type of Args.
        /// </summary>
        private void FireSymbolSelected()
        {
            try
            {
                EventPlatformArgs eps = new EventPlatformArgs(this, GetChannelId());
                eps.SetChannel(EventPlatformChannelEnum.SymbolSelected);
                List<object> args = new List<object>();
                args.Add(IsAddNewTab);
                args.Add(AddType);
                eps.Args = args;
                eventPlatform.Publish(eps);
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// The radio Tags "0" and "1" become AddType, which FireSymbolSelected sends. A Tag that is
        /// not an integer leaves AddType unchanged.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            int addTypevalue = 0;
            if (int.TryParse(rb.Tag.ToString(), out addTypevalue))
            {
                AddType = addTypevalue;
            }
        }

        /// <summary>
        /// Publishes SymbolSelected with the string "AddAll" in place of the list that
        /// FireSymbolSelected sends.
        /// </summary>
        private void btn_addAll_Click(object sender, RoutedEventArgs e)
        {
            EventPlatformArgs eps = new EventPlatformArgs(this, GetChannelId());
            eps.SetChannel(EventPlatformChannelEnum.SymbolSelected);
            eps.Args = "AddAll";
            eventPlatform.Publish(eps);
        }

        /// <summary>
        /// Publishes SymbolSelected with the string "Add". Double-clicks in strategy mode also come
        /// through here.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            EventPlatformArgs eps = new EventPlatformArgs(this, GetChannelId());
            eps.SetChannel(EventPlatformChannelEnum.SymbolSelected);
            eps.Args = "Add";
            eventPlatform.Publish(eps);
        }

        /// <summary>
        /// The selection is copied to a list first, because removing rows from the bound collection
        /// changes SelectedItems while it is being enumerated.
        /// </summary>
        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid_strategy.SelectedItems != null)
            {
                foreach (var item in dataGrid_strategy.SelectedItems.Cast<object>().ToList())
                {
                    if (item is StrategyItem si)
                    {
                        if (strategyItems.Contains(si))
                        {
                            strategyItems.Remove(si);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the selected leg up one row; the first row stays where it is. Order matters
        /// because SaveStrategy writes the legs in this order.
        /// </summary>
        private void btn_up_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid_strategy.SelectedItem != null)
            {
                var si = dataGrid_strategy.SelectedItem as StrategyItem;
                int index = strategyItems.IndexOf(si);
                if (index > 0)
                {
                    strategyItems.Move(index, index - 1);
                }
            }
        }

        /// <summary>
        /// Moves the selected leg down one row unless it is already the last.
        /// </summary>
        private void btn_down_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid_strategy.SelectedItem != null)
            {
                var si = dataGrid_strategy.SelectedItem as StrategyItem;
                int index = strategyItems.IndexOf(si);
                if (index < strategyItems.Count - 1)
                {
                    strategyItems.Move(index, index + 1);
                }
            }
        }

        /// <summary>
        /// The ButtonSpinner's Tag is bound to the row's StrategyItem. Each spin changes Qty by
        /// QtyIncrement, and a step that would land on zero takes a second step. With an increment
        /// of 1, Qty 1 going down becomes 0 and then -1, and Qty -1 going up becomes 1.
        /// </summary>
        private void btn_spin(object sender, SpinEventArgs e)
        {
            var si = ((sender as ButtonSpinner).Tag as StrategyItem);
            int value = si.Qty;
            if (e.Direction == SpinDirection.Increase)
            {
                value += si.QtyIncrement;
                if (value == 0)
                {
                    value += si.QtyIncrement;
                }
            }
            else
            {
                value -= si.QtyIncrement;
                if (value == 0)
                {
                    value -= si.QtyIncrement;
                }
            }
            si.Qty = value;
        }

        /// <summary>
        /// Typed text is rejected unless every character is a digit or a minus sign, so "-3" passes
        /// while "1.5" or "a" is blocked. Where the minus sign falls is not checked.
        /// </summary>
        private void textBox_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_Int(e.Text);
        }

        private static bool IsTextAllowed_Int(string text)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }
    }
}
