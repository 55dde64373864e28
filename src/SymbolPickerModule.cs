/*
 * Caches the resolved symbol info service in a static property and hooks the picker views into the
 * shell when the module is initialized. Each picker view is registered with a region whose name is
 * either a menu item's enum name or the view's own type name. Four entries in the main menu's 功能
 * group are then updated so each opens its view as a single-instance window. Static access to the
 * service is how the views in this assembly reach it. RegisterTypes adds nothing to the container.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolPicker.Views;

namespace SymbolPicker
{
    public class SymbolPickerModule : IModule
    {
        /// <summary>
        /// Set only in OnInitialized. BaseUserControl.SetOpenParameter reads it through the class,
        /// so it must be set before any picker receives an open request that carries a symbol.
        /// </summary>
        public static ISymbolInfoService SymbolInfoService { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Resolved before any view is registered, so the service is in place by the time a
            // registered view can be created and opened.
            SymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();

            var regionManager = containerProvider.Resolve<IRegionManager>();
            // The region name is the enum value's name string. The menu entry below uses the same
            // enum value as its WidgetType and, cast to int, as its item index.
            regionManager.RegisterViewWithRegion(MenuGroupItems.選取個股列表.ToString(), typeof(StocksClassTypeInfoPickerView));
            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // The menu manager is looked up by the main menu's name, which the factory supplies.
            // All four menu updates below go to that one manager.
            var menuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            menuManager.UpdateMenuItem(MenuGroup.功能, (int)MenuGroupItems.選取個股列表,
                new MenuContext()
                {
                    WindowTitle = nameof(StocksClassTypeInfoPickerView),
                    Group = MenuGroup.功能,
                    WidgetType = MenuGroupItems.選取個股列表,
                    MenuGroupItemIndex = (int)MenuGroupItems.選取個股列表,
                    ControlName = nameof(StocksClassTypeInfoPickerView),
                    Width = 400,
                    Height = 600,
                    SingleInstance = true,
                    RegionType = typeof(StocksClassTypeInfoPickerView)

                });

            regionManager.RegisterViewWithRegion(MenuGroupItems.選取期貨列表.ToString(), typeof(FuturesClassTypeInfoPickerView));
            menuManager.UpdateMenuItem(MenuGroup.功能, (int)MenuGroupItems.選取期貨列表,
                new MenuContext()
                {
                    WindowTitle = nameof(FuturesClassTypeInfoPickerView),
                    Group = MenuGroup.功能,
                    WidgetType = MenuGroupItems.選取期貨列表,
                    MenuGroupItemIndex = (int)MenuGroupItems.選取期貨列表,
                    ControlName = nameof(FuturesClassTypeInfoPickerView),
                    Width = 400,
                    Height = 600,
                    SingleInstance = true,
                    RegionType = typeof(FuturesClassTypeInfoPickerView)

                });

            regionManager.RegisterViewWithRegion(MenuGroupItems.選取選擇權列表.ToString(), typeof(OptionsClassTypeInfoPickerView));
            menuManager.UpdateMenuItem(MenuGroup.功能, (int)MenuGroupItems.選取選擇權列表,
                new MenuContext()
                {
                    WindowTitle = nameof(OptionsClassTypeInfoPickerView),
                    Group = MenuGroup.功能,
                    WidgetType = MenuGroupItems.選取選擇權列表,
                    MenuGroupItemIndex = (int)MenuGroupItems.選取選擇權列表,
                    ControlName = nameof(OptionsClassTypeInfoPickerView),
                    Width = 400,
                    Height = 600,
                    SingleInstance = true,
                    RegionType = typeof(OptionsClassTypeInfoPickerView)

                });

            // These two views get regions named after their own types, and no menu item is updated
            // for them here.
            regionManager.RegisterViewWithRegion(nameof(OptionsSymbolInfoPickerView), typeof(OptionsSymbolInfoPickerView));
            regionManager.RegisterViewWithRegion(nameof(StockAndFuturesSymbolInfoPickerView), typeof(StockAndFuturesSymbolInfoPickerView));
            regionManager.RegisterViewWithRegion(MenuGroupItems.商品列表.ToString(), typeof(SymbolInfoPickerView));

            // Unlike the three fixed 400 by 600 entries, this entry passes double.NaN as Width and
            // turns maximize off. In WPF a NaN Width means the size follows the content.
            menuManager.UpdateMenuItem(MenuGroup.功能, (int)MenuGroupItems.商品列表,
                new MenuContext()
                {
                    WindowTitle = nameof(SymbolInfoPickerView),
                    Group = MenuGroup.功能,
                    WidgetType = MenuGroupItems.商品列表,
                    MenuGroupItemIndex = (int)MenuGroupItems.商品列表,
                    ControlName = nameof(SymbolInfoPickerView),
                    Width = double.NaN,
                    Height = 400,
                    SingleInstance = true,
                    RegionType = typeof(SymbolInfoPickerView),
                    EnableMaximize = false
                });

        }
        /// <summary>
        /// Left empty because the module only resolves existing services in OnInitialized.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
