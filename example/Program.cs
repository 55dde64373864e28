/*
 * The start: does the host's part and no more. It builds the stand-in host of stubs/, loads
 * SymbolPickerModule into it and shows one button per menu entry the module registered. A button
 * opens its entry as the host does; what the widget publishes on its channel or sends to its
 * window is written to the console.
 *
 * SymbolPicker.Example.exe [symbol] [param] [merge | selector [selection type]], e.g.
 * TC.S.TWSE.2330 {"StrategyMode":"1"}. With "merge" or "selector" the example also sends, once an
 * opened window has rendered, the framework messages by which the host starts the merge mode or the
 * product-selector window mode (for the symbol given) in that window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using I4Framework.Define;
using Prism.Ioc;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.QuoteServer.Domains.Services.Quote;
using Stubs.Host;

namespace SymbolPicker.Example
{
    internal static class Program
    {
        private static readonly EventPlatformFactory eventPlatformFactory = new EventPlatformFactory();
        private static readonly Dictionary<MenuGroupItems, MdiWindow> openWindows = new Dictionary<MenuGroupItems, MdiWindow>();
        private static string openSymbol;
        private static string openParam;
        private static string openMode;
        private static int? selectionType;
        private static SymbolInfoService symbolInfoService;

        [STAThread]
        private static void Main(string[] args)
        {
            Trace.Listeners.Add(new ConsoleTraceListener());
            openSymbol = args.Length > 0 ? args[0] : null;
            openParam = args.Length > 1 ? args[1] : null;
            openMode = args.Length > 2 ? args[2] : null;
            selectionType = args.Length > 3 ? int.Parse(args[3]) : (int?)null;

            symbolInfoService = new SymbolInfoService();
            symbolInfoService.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SymbolData.json"));
            var menuManagerFactory = new MenuManagerFactory();
            var regionManager = new RegionManager();
            var container = new Container();
            container.RegisterInstance<ISymbolInfoService>(symbolInfoService);
            container.RegisterInstance<IEventPlatformFactory>(eventPlatformFactory);
            container.RegisterInstance<IMenuManagerFactory>(menuManagerFactory);
            container.RegisterInstance<IRegionManager>(regionManager);
            ContainerLocator.SetContainer(container);
            regionManager.RegisterViewWithRegion("ExchangeSearch", typeof(ExchangeSelector));
            regionManager.RegisterViewWithRegion("ClassTypeSearch", typeof(ClassTypeSelector));

            var module = new SymbolPickerModule();
            module.RegisterTypes(container);
            module.OnInitialized(container);

            var buttons = new StackPanel { Margin = new Thickness(10) };
            var menu = (MenuManager)menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            foreach (var menuContext in menu.Items.SelectMany(g => g.Value.Values))
            {
                var button = new Button { Content = $"{menuContext.Group} / {menuContext.WidgetType}", Margin = new Thickness(2) };
                button.Click += (s, e) => Open(menuContext);
                buttons.Children.Add(button);
            }

            new Application().Run(new Window { Title = "SymbolPicker host", Content = buttons, SizeToContent = SizeToContent.WidthAndHeight });
        }

        /// <summary>
        /// A single-instance entry that is open already is reset and brought to the front.
        /// </summary>
        private static void Open(MenuContext menuContext)
        {
            if (menuContext.SingleInstance && openWindows.TryGetValue(menuContext.WidgetType, out MdiWindow shown))
            {
                shown.Widget.ResetState();
                shown.Activate();
                return;
            }

            var window = new MdiWindow(menuContext);
            var channel = Guid.NewGuid();
            eventPlatformFactory.FetchEventPlatform(channel.ToString()).Subscribe(message => Print("channel", message));
            window.MessageSent += message => Print("window", message);
            window.Closed += (s, e) =>
            {
                openWindows.Remove(menuContext.WidgetType);
                ((IDisposable)window.Widget).Dispose();
            };

            window.Widget.SetMdiWindow(window);
            ((IChannelObject)window.Widget).SetChannelId(channel);
            ((IMasterOpenWidget)window.Widget).SetOpenParameter(
                new OpenAddNewTabWidgetEventPlatformArgs(null, channel) { Symbol = openSymbol, Param = openParam });
            openWindows[menuContext.WidgetType] = window;
            // The views register their message groups when they load, so the host's messages go
            // out once the window has rendered.
            window.ContentRendered += (s, e) => SendModeMessages(window);
            window.Show();
        }

        /// <summary>
        /// Sends what the host sends to start the merge mode or the product-selector window mode,
        /// with the groups built from the window's hash code as the module builds them.
        /// </summary>
        private static void SendModeMessages(MdiWindow window)
        {
            var hash = window.GetHashCode();
            if (openMode == "merge")
            {
                Func.SendMessage(window, MessageType.Message, true, $"EnableSymbolPickerMerge_{hash}");
                Func.SendMessage(window, MessageType.Message, true, $"CheckSymbolPickerMerge_{hash}");
            }
            else if (openMode == "selector")
            {
                var symbol = openSymbol != null ? symbolInfoService.GetSymbolInfo(openSymbol) : null;
                if (symbol == null)
                {
                    Console.WriteLine("selector: give a symbol of SymbolData.json as the first argument");
                    return;
                }
                object mode = selectionType.HasValue
                    ? Tuple.Create(symbol.ExchangeInfo, symbol.ClassTypeInfo, selectionType.Value)
                    : (object)Tuple.Create(symbol.ExchangeInfo, symbol.ClassTypeInfo);
                Func.SendMessage(window, MessageType.Message, mode, $"SwitchProductSelectorWindowMode_{hash}");
                Func.SendMessage(window, MessageType.Message, new List<string> { openSymbol }, $"ProductSelectorWindowMode_SelectSymbol_{hash}");
            }
        }

        private static void Print(string to, object message)
        {
            if (!(message is EventPlatformArgs args))
            {
                Console.WriteLine($"{to}: {message}");
                return;
            }

            var line = $"{to}: {args.EventPlatformChannel} from {args.Sender?.GetType().Name}: {Describe(args.Args)}";
            if (args is AddNewTabEventPlatformArgs tab)
                line += $" IsAddNewTab={tab.IsAddNewTab} AddType={tab.AddType} IsMergeTab={tab.IsMergeTab} StartUpParam={tab.StartUpParam}";
            Console.WriteLine(line);
        }

        private static string Describe(object value)
        {
            switch (value)
            {
                case SymbolInfoBase symbol:
                    return symbol.Symbol;
                case ClassTypeInfo classType:
                    return $"{classType.ExchangeInfo?.Code}.{classType.Code}";
                case ExchangeInfo exchange:
                    return exchange.Code;
                case string text:
                    return text;
                case IEnumerable list:
                    return "[" + string.Join(", ", list.Cast<object>().Select(Describe)) + "]";
                default:
                    return value?.ToString();
            }
        }
    }
}
