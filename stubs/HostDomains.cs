/*
 * Stand-in for the host trading platform's domain types and enums that the module uses: symbol,
 * exchange and class-type info, the event platform's message args, the menu context and the
 * channel and menu enums. Only the members that the module and the example call.
 */
using System;
using System.Collections.Generic;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;

namespace Puzzle.Predefine.Domains.Services.Quote
{
    /// <summary>
    /// Futures and Options are other names for Future and Option.
    /// </summary>
    public enum SymbolType
    {
        Stock,
        Future,
        Option,
        Futures = Future,
        Options = Option
    }
}

namespace Puzzle.Predefine.Enum
{
    public enum EventPlatformChannelEnum
    {
        SymbolSelected,
        SymbolActivated,
        SelectExchange,
        InitalExchange,
        SelectClassType_Back,
        InitalClassType,
        AddNewTab,
        EventPlatformChannel_ClassTypeSelector_ExchangeInfo,
        EventPlatformChannel_ClassTypeSelector_ClassTypeInfo
    }
}

namespace Puzzle.Predefine.Enum.Menu
{
    public enum MenuGroup
    {
        功能
    }

    public enum MenuGroupItems
    {
        選取個股列表,
        選取期貨列表,
        選取選擇權列表,
        商品列表
    }
}

namespace Puzzle.Predefine.Domains
{
    public class ExchangeInfo
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string ClissifyName { get; set; }
        public SymbolType SymbolType { get; set; }
        public HashSet<ClassTypeInfo> ClassTypeInfoHashSet { get; } = new HashSet<ClassTypeInfo>();

        public string GetDisplayExchange()
        {
            return string.IsNullOrEmpty(Name) ? Code : Name;
        }
    }

    public class ClassTypeInfo
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string ClissifyName { get; set; }
        public ExchangeInfo ExchangeInfo { get; set; }
        public bool IsVirtual { get; set; }
        public bool IsIndex { get; set; }
        public SymbolType SymbolType { get; set; }

        public string GetDisplayClassType()
        {
            return string.IsNullOrEmpty(Name) ? Code : Name;
        }
    }

    public class SymbolInfoBase
    {
        /// <summary>
        /// The full symbol id, such as TC.S.TWSE.2330, that GetSymbolInfo takes.
        /// </summary>
        public string Symbol { get; set; }
        public string TradeSymbol { get; set; }
        public SymbolType SymbolType { get; set; }
        public ExchangeInfo ExchangeInfo { get; set; }
        public ClassTypeInfo ClassTypeInfo { get; set; }
    }

    public class EventPlatformArgs
    {
        public EventPlatformArgs(object sender, Guid guid)
        {
            Sender = sender;
            Guid = guid;
        }

        public object Sender { get; }
        public Guid Guid { get; }
        public object Args { get; set; }
        public EventPlatformChannelEnum EventPlatformChannel { get; private set; }

        public void SetChannel(EventPlatformChannelEnum channel)
        {
            EventPlatformChannel = channel;
        }
    }

    public class AddNewTabEventPlatformArgs : EventPlatformArgs
    {
        public AddNewTabEventPlatformArgs(object sender, Guid guid) : base(sender, guid)
        {
        }

        public bool IsAddNewTab { get; set; }
        public int AddType { get; set; }
        public bool IsMergeTab { get; set; }
        public string StartUpParam { get; set; }
    }

    /// <summary>
    /// What a widget is opened with: Symbol is a full symbol id.
    /// </summary>
    public class OpenWidgetEventPlatformArgs : EventPlatformArgs
    {
        public OpenWidgetEventPlatformArgs(object sender, Guid guid) : base(sender, guid)
        {
        }

        public string Symbol { get; set; }
    }

    public class OpenAddNewTabWidgetEventPlatformArgs : OpenWidgetEventPlatformArgs
    {
        public OpenAddNewTabWidgetEventPlatformArgs(object sender, Guid guid) : base(sender, guid)
        {
        }

        public bool IsAddNewTab { get; set; }
        /// <summary>
        /// JSON object, such as {"StrategyMode":"1"}.
        /// </summary>
        public string Param { get; set; }
    }
}

namespace Puzzle.Predefine.Domains.Menu
{
    public class MenuContext
    {
        public string WindowTitle { get; set; }
        public MenuGroup Group { get; set; }
        public MenuGroupItems WidgetType { get; set; }
        public int MenuGroupItemIndex { get; set; }
        public string ControlName { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool SingleInstance { get; set; }
        public Type RegionType { get; set; }
        public bool EnableMaximize { get; set; } = true;
    }
}
