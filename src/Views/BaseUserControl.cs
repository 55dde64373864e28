/*
 * Base control for the symbol picker views. The first instance to be constructed reads
 * widget_menu.txt into two static dictionaries keyed by menu key, and every instance shares them.
 * Each instance joins the event platform that belongs to its channel guid. A symbol selection is
 * sent out as AddNewTab args on three paths: the event platform, the control's own MDI window and
 * the opener's MDI window. Framework messages whose group names embed the hash code of the MDI
 * window or the WPF window are routed into view model state. SetMdiWindow and UserControl_Loaded
 * register those groups, and Unloaded and Dispose release subscriptions.
 */
using I4Framework;
using I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Predefine.Utilities;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;

namespace SymbolPicker.Views
{
    public class BaseUserControl : UserControl, IChannelObject, IMdiChildAppendContent, IWidget, IDisposable, IMasterOpenWidget
    {
        /// <summary>
        /// Set by SetMdiWindow. Its title is used as the menu key for start-up parameters, and its
        /// hash code is part of three message group names.
        /// </summary>
        protected IMdiWindow mdiWindow;
        /// <summary>
        /// The MDI window of the widget that opened this picker, taken in SetOpenParameter. It
        /// receives selection messages and has its mask closed when this control closes.
        /// </summary>
        protected IMdiWindow ownerWidgetsMdiWindow;

        private object mapTabContent;
        /// <summary>
        /// Replaced in SetChannelId whenever the channel changes.
        /// </summary>
        protected IEventPlatform eventPlatform;
        protected IEventPlatformFactory eventPlatformFactory;
        /// <summary>
        /// Never assigned in this class, so a subclass must set it. It is released on unload and
        /// Dispose, and framework messages write into it.
        /// </summary>
        protected ViewModels.BaseViewModel viewModel;
        /// <summary>
        /// Guid.Empty means no channel has been assigned yet. UserControl_Loaded then takes one
        /// from TryGetChannel.
        /// </summary>
        protected Guid channel = Guid.Empty;

        /// <summary>
        /// Static, so every picker instance shares these dictionaries. Both are keyed by the second
        /// comma-separated field of a widget_menu.txt line.
        /// </summary>
        public static Dictionary<string, string> dict_StartUpParam = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_NewChildWindow = new Dictionary<string, string>();

        public bool IsAppendContent { get; set; }
        public IMdiWindow MdiWindow { get { return mdiWindow; } }

        private bool isAddNewTab = false;
        public bool IsAddNewTab
        {
            get
            {
                return isAddNewTab;
            }
            set
            {
                if (isAddNewTab != value)
                {
                    isAddNewTab = value;
                }
            }
        }

        /// <summary>
        /// Copied into every AddNewTab args that FireSymbolSelectedEvent publishes.
        /// </summary>
        private int addType = 0;
        public int AddType
        {
            get
            {
                return addType;
            }
            set
            {
                if (addType != value)
                {
                    addType = value;
                }
            }
        }

        /// <summary>
        /// Defaults to "0" and is overwritten from the "StrategyMode" JSON key in SetOpenParameter,
        /// where "1" switches the layout to strategy mode.
        /// </summary>
        public string StrategyMode = "0";

        public BaseUserControl()
        {
            try
            {
                // Only an empty dictionary triggers the file read. If the file yields no data
                // lines, each later instance reads it again.
                if (dict_StartUpParam.Count == 0)
                {
                    // Widget啟動參數
                    string path = Prop.AppCulturePath + "widget_menu.txt";
                    if (!File.Exists(path))
                        path = Prop.AppRootPath + "widget_menu.txt";
                    if (File.Exists(path))
                    {
                        using (StreamReader sr = new StreamReader(path))
                        {
                            string line = null;
                            while ((line = sr.ReadLine()) != null)
                            {
                                // Blank lines and lines starting with "[" are skipped as section
                                // headers, and so are lines without a comma: a data line has at
                                // least two comma-separated fields. For example, "a,Quote,1,xyz"
                                // gives key "Quote", child window "1" and start-up parameter "xyz".
                                if (line.Trim() != "" && !line.StartsWith("[") && line.Contains(","))
                                {
                                    // Only the whole line is trimmed, so spaces around each field
                                    // are kept. A later line with the same key overwrites an
                                    // earlier one, because the indexer assigns rather than adds.
                                    string[] config_array = line.Trim().Split(',');
                                    string menuKey = config_array[1];
                                    string newChildWindow = "";
                                    string startUpParam = "";
                                    // Missing fields become empty strings. For example, "a,Quote"
                                    // stores "" for both the child window and the start-up
                                    // parameter under "Quote".
                                    if (config_array.Length > 2)
                                        newChildWindow = config_array[2];
                                    if (config_array.Length > 3)
                                        startUpParam = config_array[3];
                                    dict_StartUpParam[menuKey] = startUpParam;
                                    dict_NewChildWindow[menuKey] = newChildWindow;
                                }
                            }
                            sr.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed. Entries read before the failure stay in
                // the dictionaries.
                Logger.Exception(this, ex);
            }
        }

        #region 方法

        /// <summary>
        /// 關閉視窗
        /// </summary>
        protected void MdiChildClose(bool isCancel = false)
        {
            try
            {
                // Each of the three class-type pickers has its select-all checkbox cleared before
                // its window closes.
                if (this is OptionsClassTypeInfoPickerView)
                {
                    ((OptionsClassTypeInfoPickerView)this).checkBox_all.IsChecked = false;
                }
                else if (this is StocksClassTypeInfoPickerView)
                {
                    ((StocksClassTypeInfoPickerView)this).checkBox_all.IsChecked = false;
                }
                else if (this is FuturesClassTypeInfoPickerView)
                {
                    ((FuturesClassTypeInfoPickerView)this).checkBox_all.IsChecked = false;
                }
                if (mdiWindow != null)
                {
                    // Appended content only closes the mask and passes isCancel through. Otherwise
                    // the whole MDI window is closed.
                    if (IsAppendContent)
                    {
                        mdiWindow.CloseMask(isCancel);
                    }
                    else
                    {
                        mdiWindow.CloseMdiWindow();
                    }
                }

                if (ownerWidgetsMdiWindow != null)
                {
                    // The opener's mask is always closed with false, whatever isCancel is.
                    ownerWidgetsMdiWindow.CloseMask(false);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// 發送選取商品訊息
        /// </summary>
        protected void FireSymbolSelectedEvent(object args, EventPlatformChannelEnum eventPlatformChannelEnum, bool isMerge)
        {
            try
            {
                // The args carry this control as sender and its current channel id, plus the tab
                // flags and the merge choice set below.
                var newTabWriterChannel = new AddNewTabEventPlatformArgs(this, GetChannelId());
                newTabWriterChannel.SetChannel(eventPlatformChannelEnum);
                newTabWriterChannel.Args = args;
                newTabWriterChannel.IsAddNewTab = this.IsAddNewTab;
                newTabWriterChannel.AddType = this.AddType;
                newTabWriterChannel.IsMergeTab = isMerge;
                if (mdiWindow != null)
                {
                    // The window title serves as the menu key. With no title or no matching entry,
                    // StartUpParam is left unset.
                    string menuKey = mdiWindow.GetTitle();
                    if (!string.IsNullOrEmpty(menuKey) && dict_StartUpParam.ContainsKey(menuKey))
                    {
                        newTabWriterChannel.StartUpParam = dict_StartUpParam[menuKey];
                    }
                }
                // The same args object goes to each target in turn, and any target that is null is
                // skipped.
                if (eventPlatform != null)
                {
                    eventPlatform.Publish(newTabWriterChannel);
                }
                if (mdiWindow != null)
                {
                    mdiWindow.SendMessage(newTabWriterChannel);
                }
                if (ownerWidgetsMdiWindow != null)
                {
                    ownerWidgetsMdiWindow.SendMessage(newTabWriterChannel);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        #endregion 方法
        #region IChannelObject 成員

        /// <summary>
        /// 對象識別碼
        /// </summary>
        public System.Guid GetChannelId()
        {
            return channel;
        }

        /// <summary>
        /// 設置對象識別碼
        /// </summary>
        public void SetChannelId(Guid guid)
        {
            channel = guid;
            // There is one event platform per channel id string, and changing the channel
            // leaves the old platform and subscribes on the new one.
            UnSubScribeOnEventPlatformMessage();
            // The platform is keyed by the guid's string form. Instances that share a channel guid
            // get the same key.
            eventPlatform = eventPlatformFactory.FetchEventPlatform(channel.ToString());
            SubScribeOnEventPlatformMessage();
        }

        public void SubScribeOnEventPlatformMessage()
        {
            if (eventPlatform != null)
            {
                // Unsubscribing before subscribing keeps the handler from being attached twice to
                // the same platform.
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }
            eventPlatform.Subscribe(OnEventPlatformMessage);
        }

        public void UnSubScribeOnEventPlatformMessage()
        {
            if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }
        }

        protected virtual void OnEventPlatformMessage(object message)
        {
        }

        #endregion IChannelObject 成員

        protected virtual void OnLoaded()
        {
        }

        public virtual void SetFocus()
        {
        }

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;

            // Group names include the MDI window's hash code, so merge messages aimed at one
            // window's picker do not reach pickers in other windows. They must match the strings
            // compared in OnFrameworkMessageEx.
            var symbolPickerMerge = $"EnableSymbolPickerMerge_{mdiWindow.GetHashCode()}";
            Trace.WriteLine($"[SymbolPicker] [SetMdiWindow] register {symbolPickerMerge}");
            // Unregistering before registering keeps a repeated SetMdiWindow call from registering
            // the same group twice.
            Func.UnRegisterMessage(this, symbolPickerMerge);
            Func.RegisterMessage(this, symbolPickerMerge, false);

            var symbolPickerMergeCheck = $"CheckSymbolPickerMerge_{mdiWindow.GetHashCode()}";
            Trace.WriteLine($"[SymbolPicker] [SetMdiWindow] register {symbolPickerMergeCheck}");
            Func.UnRegisterMessage(this, symbolPickerMergeCheck);
            Func.RegisterMessage(this, symbolPickerMergeCheck, false);

            var symbolPickerMergeUseProtfolio = $"SymbolPickerMergePortfolio_{mdiWindow.GetHashCode()}";
            Trace.WriteLine($"[SymbolPicker] [SetMdiWindow] register {symbolPickerMergeUseProtfolio}");
            Func.UnRegisterMessage(this, symbolPickerMergeUseProtfolio);
            Func.RegisterMessage(this, symbolPickerMergeUseProtfolio, false);
        }

        protected void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A channel is taken only once. Later Loaded events keep the existing channel and
                // platform.
                if (this.channel == Guid.Empty)
                {
                    SetChannelId(this.TryGetChannel());
                }

                // Runs after the channel is set, so subclass code already has an event platform.
                OnLoaded();

                // These two groups are keyed by the containing WPF Window, not by the MDI window
                // used in SetMdiWindow.
                var window = Window.GetWindow(this);
                Trace.WriteLine($"[SymbolPicker] [UserControl_Loaded] RegisterMessage SwitchProductSelectorWindowMode_{window.GetHashCode()}");
                Func.UnRegisterMessage(this, $"SwitchProductSelectorWindowMode_{window.GetHashCode()}");
                Func.RegisterMessage(this, $"SwitchProductSelectorWindowMode_{window.GetHashCode()}", false);

                Trace.WriteLine($"[SymbolPicker] [UserControl_Loaded] RegisterMessage ProductSelectorWindowMode_SelectSymbol_{window.GetHashCode()}");
                Func.UnRegisterMessage(this, $"ProductSelectorWindowMode_SelectSymbol_{window.GetHashCode()}");
                Func.RegisterMessage(this, $"ProductSelectorWindowMode_SelectSymbol_{window.GetHashCode()}", false);
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        protected void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Subscriptions and the view model are released only when the control no longer has a
            // containing window. An unload that leaves it inside a window keeps them.
            if (Window.GetWindow(this) == null)
            {
                if (eventPlatform != null)
                {
                    eventPlatform.Unsubscribe(OnEventPlatformMessage);
                }
                if (viewModel != null)
                {
                    viewModel.Release();
                }
            }
        }

        #region IMasterOpenWidget 成員

        public void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            try
            {
                // The opener's window can only be learned when the sender is an IWidget. Its
                // current tab content is recorded at the same time.
                if (openWidgetEventPlatformArgs.Sender is IWidget)
                {
                    ownerWidgetsMdiWindow = ((IWidget)openWidgetEventPlatformArgs.Sender).MdiWindow;
                    if (ownerWidgetsMdiWindow != null)
                    {
                        mapTabContent = ownerWidgetsMdiWindow.GetCurrentTabContent();
                    }
                }
                if (openWidgetEventPlatformArgs is OpenAddNewTabWidgetEventPlatformArgs)
                {
                    var newTabWriterChannelParameter = (OpenAddNewTabWidgetEventPlatformArgs)openWidgetEventPlatformArgs;
                    this.IsAddNewTab = newTabWriterChannelParameter.IsAddNewTab;
                    if (!string.IsNullOrEmpty(newTabWriterChannelParameter.Param))
                    {
                        // Only the "StrategyMode" key is read. With value "1", grid_strategy is
                        // shown and stackPanel_addType and grid_groupMode are collapsed. FindName
                        // returns null when a subclass's XAML lacks that name, so each element is
                        // checked first.
                        var json = JsonConvert.DeserializeObject(newTabWriterChannelParameter.Param) as JObject;
                        if (json["StrategyMode"] != null)
                        {
                            this.StrategyMode = json["StrategyMode"].ToString();
                            if (this.StrategyMode == "1")
                            {
                                var grid_strategy = this.FindName("grid_strategy") as Grid;
                                if (grid_strategy != null)
                                {
                                    grid_strategy.Visibility = Visibility.Visible;
                                }
                                var stackPanel_addType = this.FindName("stackPanel_addType") as StackPanel;
                                if (stackPanel_addType != null)
                                {
                                    stackPanel_addType.Visibility = Visibility.Collapsed;
                                }
                                var grid_groupMode = this.FindName("grid_groupMode") as Grid;
                                if (grid_groupMode != null)
                                {
                                    grid_groupMode.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                    }
                }

                if (openWidgetEventPlatformArgs.Symbol != null)
                {
                    // The symbol is looked up through the module's static service. OnOpenParameter
                    // is called only when a symbol info is found.
                    var symbolInfoBase = SymbolPickerModule.SymbolInfoService.GetSymbolInfo(openWidgetEventPlatformArgs.Symbol);
                    if (symbolInfoBase != null)
                    {
                        OnOpenParameter(symbolInfoBase);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go to the system logger and are not rethrown, so a bad Param string stops
                // the rest of the setup silently.
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        protected virtual void OnOpenParameter(SymbolInfoBase symbolInfoBase)
        {
        }

        #endregion IMasterOpenWidget 成員

        /// <summary>
        /// 清除資訊
        /// </summary>
        public void ResetState()
        {
            if (viewModel != null)
            {
                viewModel.ResetState();
            }
        }

        public void Dispose()
        {
            if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            }
            if (viewModel != null)
            {
                viewModel.Release();
            }
            // Removes every framework message group that SetMdiWindow and UserControl_Loaded
            // registered for this control.
            Func.UnRegisterAllMessage(this);
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // Dispatches on the Group string, which is rebuilt from the same hash codes used at
            // registration. The first three branches need an MDI window.
            if (MdiWindow != null && Group.ToString() == $"EnableSymbolPickerMerge_{MdiWindow.GetHashCode()}")
            {
                // Only true makes the merge option visible. A false message does not hide it.
                var enableMerge = (bool)MsgData;
                if (enableMerge)
                {
                    viewModel.VisibilityMerge = Visibility.Visible;
                }
            }
            else if (MdiWindow != null && Group.ToString() == $"CheckSymbolPickerMerge_{MdiWindow.GetHashCode()}")
            {
                // Likewise only true is applied, so IsMerge is never cleared through this message.
                var isCheckMerge = (bool)MsgData;
                if (isCheckMerge)
                {
                    viewModel.IsMerge = isCheckMerge;
                }
            }
            else if (MdiWindow != null && Group.ToString() == $"SymbolPickerMergePortfolio_{MdiWindow.GetHashCode()}")
            {
                var mergeUseProtfolio = (bool)MsgData;
                // Unlike the two branches above, both true and false are applied.
                viewModel.MergeUseProtfolio = mergeUseProtfolio;
            }
            else if (Group.ToString() == $"SwitchProductSelectorWindowMode_{Window.GetWindow(this).GetHashCode()}")
            {
                // Window mode is switched on even when MsgData is null or of neither tuple type.
                viewModel.ProductSelectorWindowMode = true;
                if (MsgData != null)
                {
                    // Two payload shapes are accepted: an (exchange, class type) pair, or a triple
                    // that adds a selection type. In both, the exchange and then the class type
                    // are published on this channel, and each selector is then hidden and
                    // disabled.
                    var data = MsgData as Tuple<ExchangeInfo, ClassTypeInfo>;
                    if (data != null)
                    {
                        if (data.Item1 != null && data.Item2 != null)
                        {
                            //交易所
                            var exchangeChannel = new EventPlatformArgs(this, GetChannelId());
                            exchangeChannel.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_ClassTypeSelector_ExchangeInfo);
                            exchangeChannel.Args = data.Item1;
                            eventPlatform.Publish(exchangeChannel);

                            viewModel.VisibilityExchange = Visibility.Collapsed;
                            viewModel.IsEnableExchange = false;

                            //類型
                            var classTypeChannel = new EventPlatformArgs(this, GetChannelId());
                            classTypeChannel.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_ClassTypeSelector_ClassTypeInfo);
                            classTypeChannel.Args = data.Item2;
                            eventPlatform.Publish(classTypeChannel);

                            viewModel.VisibilityClassType = Visibility.Collapsed;
                            viewModel.IsEnableClassType = false;

                        }
                    }
                    else
                    {
                        var data2 = MsgData as Tuple<ExchangeInfo, ClassTypeInfo, int>;
                        if (data2 != null)
                        {
                            if (data2.Item1 != null && data2.Item2 != null)
                            {
                                //交易所
                                var exchangeChannel = new EventPlatformArgs(this, GetChannelId());
                                exchangeChannel.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_ClassTypeSelector_ExchangeInfo);
                                exchangeChannel.Args = data2.Item1;
                                eventPlatform.Publish(exchangeChannel);

                                viewModel.VisibilityExchange = Visibility.Collapsed;
                                viewModel.IsEnableExchange = false;

                                //類型
                                var classTypeChannel = new EventPlatformArgs(this, GetChannelId());
                                classTypeChannel.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_ClassTypeSelector_ClassTypeInfo);
                                classTypeChannel.Args = data2.Item2;
                                eventPlatform.Publish(classTypeChannel);

                                viewModel.VisibilityClassType = Visibility.Collapsed;
                                viewModel.IsEnableClassType = false;
                            }

                            // Only 1 and 2 are kept, and any other value becomes 0. For example,
                            // an Item3 of 5 sets SelectionType to 0. It is applied even when Item1
                            // or Item2 is null.
                            var selectionType = 0;
                            if (data2.Item3 == 1|| data2.Item3 == 2)
                            {
                                selectionType = data2.Item3;                             
                            }
                            viewModel.SelectionType = selectionType;
                        }
                    }
                }
            }
            else if (Group.ToString() == $"ProductSelectorWindowMode_SelectSymbol_{Window.GetWindow(this).GetHashCode()}")
            {
                var symbols = MsgData as List<string>;
                if (symbols != null)
                {
                    // ToList stores a new list, so later changes to the sender's list do not alter
                    // the default selection.
                    viewModel.DefaultSelectSymbolList = symbols.ToList();
                }
            }
        }

        private void test()
        {
            viewModel.GetSelected();
        }
    }
}
