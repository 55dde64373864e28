/*
 * Stand-in for the host trading platform's own services that the module is handed: the event
 * platform (one per key, synchronous), the menu manager, an MDI window that hosts one widget and
 * the exchange and class-type selector widgets that fill the symbol picker's ExchangeSearch and
 * ClassTypeSearch regions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Predefine.Utilities;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace Stubs.Host
{
    public class EventPlatformFactory : IEventPlatformFactory
    {
        private readonly Dictionary<string, IEventPlatform> platforms = new Dictionary<string, IEventPlatform>();

        public IEventPlatform FetchEventPlatform(string key)
        {
            if (!platforms.TryGetValue(key, out IEventPlatform platform))
            {
                platform = new EventPlatform();
                platforms.Add(key, platform);
            }
            return platform;
        }
    }

    /// <summary>
    /// Publish calls every subscriber in turn on the publisher's thread.
    /// </summary>
    public class EventPlatform : IEventPlatform
    {
        private readonly List<Action<object>> subscribers = new List<Action<object>>();

        public void Publish(object message)
        {
            foreach (var subscriber in subscribers.ToList())
            {
                subscriber(message);
            }
        }

        public void Subscribe(Action<object> handler)
        {
            subscribers.Add(handler);
        }

        public void Unsubscribe(Action<object> handler)
        {
            subscribers.Remove(handler);
        }
    }

    public class MenuManagerFactory : IMenuManagerFactory
    {
        private readonly Dictionary<string, MenuManager> managers = new Dictionary<string, MenuManager>();

        public string GetMainMenuName()
        {
            return "MainMenu";
        }

        public IMenuManager FetchMenuManager(string menuName)
        {
            if (!managers.TryGetValue(menuName, out MenuManager manager))
            {
                manager = new MenuManager();
                managers.Add(menuName, manager);
            }
            return manager;
        }
    }

    public class MenuManager : IMenuManager
    {
        /// <summary>
        /// The entries by group, then by index.
        /// </summary>
        public SortedDictionary<MenuGroup, SortedDictionary<int, MenuContext>> Items { get; } = new SortedDictionary<MenuGroup, SortedDictionary<int, MenuContext>>();

        public void UpdateMenuItem(MenuGroup group, int index, MenuContext menuContext)
        {
            if (!Items.ContainsKey(group))
                Items.Add(group, new SortedDictionary<int, MenuContext>());
            Items[group][index] = menuContext;
        }
    }

    /// <summary>
    /// A window whose region, named by the menu entry's WidgetType, holds one widget. It has no
    /// tabs and no mask; what is sent to it is raised as MessageSent.
    /// </summary>
    public class MdiWindow : Window, IMdiWindow
    {
        public MdiWindow(MenuContext menuContext)
        {
            Title = menuContext.WindowTitle;
            Width = menuContext.Width;
            Height = menuContext.Height;
            if (double.IsNaN(menuContext.Width))
                SizeToContent = SizeToContent.Width;
            if (!menuContext.EnableMaximize)
                ResizeMode = ResizeMode.CanMinimize;

            var region = new ContentControl();
            RegionManager.SetRegionName(region, menuContext.WidgetType.ToString());
            Content = region;
            Widget = (IWidget)region.Content;
        }

        public IWidget Widget { get; }

        public event Action<object> MessageSent;

        public void CloseMask(bool isCancel)
        {
            Trace.WriteLine($"[MdiWindow] {Title}: CloseMask({isCancel})");
        }

        public void CloseMdiWindow()
        {
            Close();
        }

        public string GetTitle()
        {
            return Title;
        }

        public void SendMessage(object message)
        {
            MessageSent?.Invoke(message);
        }

        public object GetCurrentTabContent()
        {
            return Widget;
        }
    }

    /// <summary>
    /// A selector on the channel of the picker that encloses it. Once loaded it sends its request,
    /// after every Loaded handler has run so that the picker's sub-pickers hear what follows.
    /// </summary>
    public abstract class ChannelSelector : ComboBox
    {
        private readonly IEventPlatformFactory eventPlatformFactory;
        private readonly EventPlatformChannelEnum request;
        private IEventPlatform eventPlatform;
        private Guid channel;

        protected ChannelSelector(IEventPlatformFactory eventPlatformFactory, EventPlatformChannelEnum request)
        {
            this.eventPlatformFactory = eventPlatformFactory;
            this.request = request;
            DisplayMemberPath = "Name";
            Loaded += ChannelSelector_Loaded;
            Unloaded += (s, e) => eventPlatform?.Unsubscribe(OnEventPlatformMessage);
        }

        private void ChannelSelector_Loaded(object sender, RoutedEventArgs e)
        {
            eventPlatform?.Unsubscribe(OnEventPlatformMessage);
            channel = this.TryGetChannel();
            eventPlatform = eventPlatformFactory.FetchEventPlatform(channel.ToString());
            eventPlatform.Subscribe(OnEventPlatformMessage);
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => Publish(request, null)));
        }

        private void OnEventPlatformMessage(object message)
        {
            if (message is EventPlatformArgs args && args.Sender != this && args.Guid == channel)
            {
                Dispatcher.Invoke(() => OnMessage(args));
            }
        }

        protected abstract void OnMessage(EventPlatformArgs args);

        protected void Publish(EventPlatformChannelEnum channelEnum, object value)
        {
            var args = new EventPlatformArgs(this, channel);
            args.SetChannel(channelEnum);
            args.Args = value;
            eventPlatform.Publish(args);
        }
    }

    /// <summary>
    /// Lists every exchange; the one picked or preset goes to the class-type selector.
    /// </summary>
    public class ExchangeSelector : ChannelSelector
    {
        public ExchangeSelector(IEventPlatformFactory eventPlatformFactory, ISymbolInfoService symbolInfoService)
            : base(eventPlatformFactory, EventPlatformChannelEnum.SelectExchange)
        {
            ItemsSource = Enum.GetValues(typeof(SymbolType)).Cast<SymbolType>().Distinct()
                .SelectMany(symbolInfoService.GetExchangeInfos).ToList();
        }

        protected override void OnMessage(EventPlatformArgs args)
        {
            if ((args.EventPlatformChannel == EventPlatformChannelEnum.InitalExchange
                || args.EventPlatformChannel == EventPlatformChannelEnum.EventPlatformChannel_ClassTypeSelector_ExchangeInfo)
                && args.Args is ExchangeInfo exchange)
            {
                SelectedItem = Items.Cast<ExchangeInfo>().FirstOrDefault(e => e.Code == exchange.Code && e.SymbolType == exchange.SymbolType);
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem != null)
                Publish(EventPlatformChannelEnum.EventPlatformChannel_ClassTypeSelector_ExchangeInfo, SelectedItem);
        }
    }

    /// <summary>
    /// Lists the class types of the exchange it is given; the one picked or preset goes out as
    /// InitalClassType.
    /// </summary>
    public class ClassTypeSelector : ChannelSelector
    {
        public ClassTypeSelector(IEventPlatformFactory eventPlatformFactory)
            : base(eventPlatformFactory, EventPlatformChannelEnum.SelectClassType_Back)
        {
        }

        protected override void OnMessage(EventPlatformArgs args)
        {
            if (args.EventPlatformChannel == EventPlatformChannelEnum.EventPlatformChannel_ClassTypeSelector_ExchangeInfo
                && args.Args is ExchangeInfo exchange)
            {
                ItemsSource = exchange.ClassTypeInfoHashSet.ToList();
            }
            else if ((args.EventPlatformChannel == EventPlatformChannelEnum.InitalClassType
                || args.EventPlatformChannel == EventPlatformChannelEnum.EventPlatformChannel_ClassTypeSelector_ClassTypeInfo)
                && args.Args is ClassTypeInfo classType)
            {
                ItemsSource = classType.ExchangeInfo.ClassTypeInfoHashSet.ToList();
                SelectedItem = classType;
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem != null)
                Publish(EventPlatformChannelEnum.InitalClassType, SelectedItem);
        }
    }
}
