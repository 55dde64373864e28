/*
 * Stand-in for the host trading platform's interfaces that the module implements or calls:
 * widgets and their MDI windows, channels, the menu, the quote service and the event platform.
 * Only the members that the module and the example call.
 */
using System;
using System.Collections.Generic;
using I4Framework.Define;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Menu;

namespace Puzzle.Predefine.Interfaces
{
    public interface IWidget
    {
        IMdiWindow MdiWindow { get; }
        void SetMdiWindow(IMdiWindow mdiWindow);
        void ResetState();
        /// <summary>
        /// Receives the framework messages of the groups the widget registered with Func.
        /// </summary>
        void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group);
    }

    public interface IMdiWindow
    {
        void CloseMask(bool isCancel);
        void CloseMdiWindow();
        string GetTitle();
        void SendMessage(object message);
        object GetCurrentTabContent();
    }

    public interface IChannelObject
    {
        Guid GetChannelId();
        void SetChannelId(Guid guid);
    }

    public interface IMdiChildAppendContent
    {
        bool IsAppendContent { get; set; }
    }

    public interface IMasterOpenWidget
    {
        void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs);
    }
}

namespace Puzzle.Predefine.Interfaces.Menu
{
    public interface IMenuManagerFactory
    {
        string GetMainMenuName();
        IMenuManager FetchMenuManager(string menuName);
    }

    public interface IMenuManager
    {
        void UpdateMenuItem(MenuGroup group, int index, MenuContext menuContext);
    }
}

namespace Puzzle.Predefine.Interfaces.Services.Quote
{
    public interface ISymbolInfoService
    {
        event Action SymbolInfoUpdate;
        List<ExchangeInfo> GetExchangeInfos(SymbolType symbolType);
        /// <summary>
        /// The children (code, name) of the node that the non-empty arguments lead to, one level
        /// per argument, under the classification named first.
        /// </summary>
        IEnumerable<Tuple<string, string>> GetClassifications(string classification, string level1, string level2, string level3, string level4);
        SymbolInfoBase GetSymbolInfo(string symbol);
        ClassTypeInfo GetClassTypeInfo(string owner, string code, string symbolType);
        List<SymbolInfoBase> GetSymbolInfos(ClassTypeInfo classTypeInfo);
    }
}

namespace Puzzle.Interfaces.Infrastructure
{
    public interface IEventPlatformFactory
    {
        IEventPlatform FetchEventPlatform(string key);
    }

    public interface IEventPlatform
    {
        void Publish(object message);
        void Subscribe(Action<object> handler);
        void Unsubscribe(Action<object> handler);
    }
}
