/*
 * Builds a checkable tree of trading categories for a picker view and serves it to the view. The
 * tree is grouped either by exchange or, when the merge view uses portfolios, by portfolio and
 * symbol type, with extra entries read from an ini file. The constructor loads the tree at once,
 * and OnSymbolInfoUpdate reloads it. Each load builds a plain node list first and then swaps it
 * into ItemsSource under the lock that WPF binding also uses. MakeCustomItemsSource fills mapExg,
 * which LoadCustomSetting then reads and extends, so the two must run in that order. Selection
 * helpers walk the tree depth first and return ClassTypeInfo lists, while SelectAll and EnableOK
 * mirror check state to the view.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;

using TCT.PL.Api.Util;

namespace SymbolPicker.ViewModels
{
    internal abstract class ClassTypePickerBaseViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Matches codes that contain TC., one character from the bracketed set, and a dot. The
        /// pattern is not anchored, so the match can sit anywhere in the string. Codes that match
        /// are treated as symbol codes when portfolio categories are walked.
        /// </summary>
        private static readonly Regex symbolCodeRegex = new Regex(@"TC[.][F|O|S][.]");
        /// <summary>
        /// UpdateSelectAllStatus writes this field directly so the nodes are not rechecked, while
        /// the SelectAll setter also pushes the value to the top-level nodes.
        /// </summary>
        private bool _SelectAll;
        private bool _EnableOK;

        #endregion

        #region Properties

        /// <summary>
        /// Read by every exchange load to choose which exchanges the service returns. A derived
        /// class overrides it with an initialized auto-property, whose value is set before this
        /// base constructor runs.
        /// </summary>
        virtual public SymbolType SymbolType { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// 适用于对交易品种进行处理的UserControl均可复用该ViewModel。
        /// </summary>
        public ClassTypePickerBaseViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
            // Registers the lock with WPF so that its access to ItemsSource is coordinated with
            // the code below that takes the same lock.
            BindingOperations.EnableCollectionSynchronization(ItemsSource, uiThreadLockObject);

            // Runs the first load now, so the tree is filled, or left empty with a logged error,
            // by the time the constructor returns.
            InitializeItemsSource();
        }

        #endregion

        #region InitializeItemsSource

        /// <summary>
        /// 初始化ItemsSource
        /// </summary>
        override protected void InitializeItemsSource()
        {
            try
            {
                // Guards against re-entry during a load. IsLoading is cleared in ApplyItemsSource,
                // or below when the load fails before it, so later reloads run again.
                if (IsLoading)
                    return;

                // IsReady stays false until ApplyItemsSource swaps in the new nodes.
                IsLoading = true;
                IsReady = false;

                // Only the merge view with portfolios takes the portfolio path. Outside the merge
                // view, and in the merge view without portfolios, the tree is built from the
                // exchanges of SymbolType.
                if(VisibilityMerge != Visibility.Visible)
                {
                    List<ExchangeInfo> exglist = symbolInfoService.GetExchangeInfos(SymbolType);
                    List<SymbolInfoTreeViewItemModel> items = MakeSymbolItemsSource(exglist);
                    ApplyItemsSource(items);
                }
                else if (MergeUseProtfolio)
                {
                    // Top-level query: with only the root name filled in, the service lists
                    // portfolios as code and name pairs.
                    IEnumerable<Tuple<string, string>> portfolioslist = symbolInfoService.GetClassifications("PORTFOLIO", string.Empty,
                        string.Empty, string.Empty, string.Empty);

                    List<SymbolInfoTreeViewItemModel> items = MakeCustomItemsSource(portfolioslist);

                    // Must follow MakeCustomItemsSource, which fills mapExg with the portfolio
                    // nodes that the settings are merged into.
                    LoadCustomSetting(items);

                    ApplyItemsSource(items);
                }
                else
                {
                    List<ExchangeInfo> exglist = symbolInfoService.GetExchangeInfos(SymbolType);
                    List<SymbolInfoTreeViewItemModel> items = MakeSymbolItemsSource(exglist);

                    ApplyItemsSource(items);
                }
            }
            catch(Exception ex)
            {
                // A failure before ApplyItemsSource is logged here. The tree keeps its previous
                // nodes and IsReady stays false.
                IsLoading = false;
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        #endregion

        #region Symbol Tree Generator

        /// <summary>
        /// Swaps a finished node list into ItemsSource. The nodes are prepared before the lock, so
        /// the lock covers only the clear and the refill.
        /// </summary>
        private void ApplyItemsSource(List<SymbolInfoTreeViewItemModel> list)
        {
            try
            {
                for (int i = 0; i < list.Count; i++)
                {
                    list[i].IsChecked = false;
                    // Each top node gets this view model as its parent before it is shown.
                    list[i].ParentViewModel = this;
                }

                // Runs while ItemsSource still holds the old nodes, so the setter unchecks those
                // and not the new list.
                SelectAll = false;

                // Same lock as the one registered with WPF, so binding access waits until the
                // collection has been both cleared and refilled.
                lock (uiThreadLockObject)
                {
                    ItemsSource.Clear();
                    ItemsSource.AddRange(list);
                }

                IsLoading = false;
                IsReady = true;

            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        private readonly object uiThreadLockObject = new object();

        /// <summary>
        /// Builds exchange nodes with their class nodes as children, skipping virtual and index
        /// classes, and omits any exchange left with no class nodes. A null list gives an empty
        /// result, and on an exception the nodes built so far are returned.
        /// </summary>
        private List<SymbolInfoTreeViewItemModel> MakeSymbolItemsSource(List<ExchangeInfo> list)
        {
            var result = new List<SymbolInfoTreeViewItemModel>();

            try
            {
                if (list == null)
                    return result;

                for (int i = 0; i < list.Count; i++)
                {
                    ExchangeInfo exg = list[i];

                    var exNode = new SymbolInfoTreeViewItemModel(exg.GetDisplayExchange(), NodeTypeEnum.Exchange, exg);

                    // Expansion follows the input index, so if the first exchange is dropped for
                    // having no classes, no node ends up expanded.
                    if (i == 0)
                        exNode.IsExpanded = true;

                    foreach (var c in exg.ClassTypeInfoHashSet)
                    {
                        if (!c.IsVirtual && !c.IsIndex)
                        {
                            var cNode = new SymbolInfoTreeViewItemModel(c.GetDisplayClassType(), NodeTypeEnum.Class, c);
                            exNode.Items.Add(cNode);
                        }
                    }

                    if (exNode.Items.Count > 0)
                        result.Add(exNode);
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }

            return result;
        }

        /// <summary>
        /// Maps a portfolio or exchange code to its top node in the portfolio tree. It is cleared
        /// on each portfolio build and extended by LoadCustomSetting.
        /// </summary>
        private Dictionary<string, SymbolInfoTreeViewItemModel> mapExg = new Dictionary<string, SymbolInfoTreeViewItemModel>();

        /// <summary>
        /// Builds the portfolio tree by querying the classification service one level deeper per
        /// call: portfolios, then symbol types, then categories, then symbol codes under a
        /// category. Each category node ends up holding a ClassTypeInfo, either found from a symbol
        /// code or built on the spot.
        /// </summary>
        private List<SymbolInfoTreeViewItemModel> MakeCustomItemsSource(IEnumerable<Tuple<string, string>> list)
        {
            mapExg.Clear();

            var result = new List<SymbolInfoTreeViewItemModel>();

            try
            {
                if (list == null)
                    return result;

                string portfo = "PORTFOLIO";
                // Ensures that only the first portfolio in the service's order is expanded.
                bool firstExg = false;

                foreach (var portfolio in list)
                {
                    ExchangeInfo exg = new ExchangeInfo{ Code = portfolio.Item1,  Name = portfolio .Item2, ClissifyName = portfo};
                    var exNode = new SymbolInfoTreeViewItemModel(exg.GetDisplayExchange(), NodeTypeEnum.Exchange, exg);

                    // LoadCustomSetting looks nodes up here by code; of two portfolios with the
                    // same code, the later one is found.
                    mapExg[exg.Code] = exNode;

                    if (!firstExg)
                    {
                        exNode.IsExpanded = true;
                        firstExg = true;
                    }

                    var symbolTypes = symbolInfoService.GetClassifications(portfo, portfolio.Item1,
                        string.Empty, string.Empty, string.Empty);

                    foreach (var typeEntry in symbolTypes)
                    {
                        // Any type name other than Futures or Options maps to Stock; for example,
                        // a type named Bonds becomes Stock.
                        SymbolType type = SymbolType.Stock;

                        if (typeEntry.Item1 == "Futures")
                             type =  SymbolType.Futures;
                        else if (typeEntry.Item1 == "Options")
                            type = SymbolType.Options;

                        // Type nodes carry a SymbolType rather than a ClassTypeInfo. They are
                        // added even when they have no categories, and the selection methods
                        // filter them out by Info.
                        SymbolInfoTreeViewItemModel typeNode = new SymbolInfoTreeViewItemModel(typeEntry.Item2, NodeTypeEnum.Class, type);

                        var ctypes = symbolInfoService.GetClassifications(portfo, portfolio.Item1,
                            typeEntry.Item1, string.Empty, string.Empty);

                        foreach (var ctp in ctypes)
                        {
                            ClassTypeInfo ctypeinfo = null;
                            // A category code that already looks like a symbol code is resolved
                            // directly in the else branch. Any other code is first expanded into a
                            // symbol code.
                            if (!symbolCodeRegex.IsMatch(ctp.Item1))
                            {
                                var children = symbolInfoService.GetClassifications(portfo, portfolio.Item1,
                                   typeEntry.Item1, ctp.Item1, string.Empty);

                                string key = string.Empty;

                                // Both branches break, so this only takes the code of the first
                                // child, or leaves the key empty when there is none.
                                foreach (var child in children)
                                {
                                    if (string.IsNullOrEmpty(key))
                                    {
                                        key = child.Item1;
                                        break;
                                    }
                                    else
                                    {
                                        key = string.Format("{0}.{1}", key, child.Item1);
                                        break;
                                    }
                                }

                                // Each pass appends the first child code returned for the current
                                // key, so the key grows one segment per query. If a query returns
                                // nothing, the key stops changing and the walk ends there.
                                while(!symbolCodeRegex.IsMatch(key))
                                {
                                    // Worked case: the first child A gives key A; a query with key
                                    // A that returns B and C gives A.B. The walk goes on until the
                                    // key matches the symbol code pattern.
                                    string lastKey = key;
                                    foreach (var child in symbolInfoService.GetClassifications(portfo, portfolio.Item1,
                                       typeEntry.Item1, ctp.Item1, key))
                                    {
                                        if (string.IsNullOrEmpty(key))
                                        {
                                            key = child.Item1;
                                            break;
                                        }
                                        else
                                        {
                                            key = string.Format("{0}.{1}", key, child.Item1);
                                            break;
                                        }
                                    }

                                    if (key == lastKey)
                                        break;
                                }
                                
                                // The joined key is looked up, as a matching category code is
                                // below. A walk that ended without a symbol code finds no info,
                                // and the category falls back to a plain ClassTypeInfo.
                                var info = symbolInfoService.GetSymbolInfo(key);

                                if (info != null)
                                {
                                    // Options take the ClassTypeInfo attached to the symbol
                                    // itself. Other types look one up by portfolio, trade symbol
                                    // and the type's name, such as Stock.
                                    if (info.SymbolType == SymbolType.Options)
                                        ctypeinfo = info.ClassTypeInfo;
                                    else
                                    {
                                        ctypeinfo = symbolInfoService.GetClassTypeInfo(
                                           portfolio.Item1, info.TradeSymbol, type.ToString());

                                        if (ctypeinfo == null)
                                        {
                                            // With no registered ClassTypeInfo, one is built from
                                            // the trade symbol and the category's display name and
                                            // tied to the portfolio's ExchangeInfo. That
                                            // ExchangeInfo's SymbolType is set to this type, and a
                                            // later type in the same portfolio overwrites it.
                                            ctypeinfo = new ClassTypeInfo()
                                            {
                                                 Code = info.TradeSymbol, Name = ctp.Item2,  ClissifyName = portfo,
                                            };

                                            exg.SymbolType = type;
                                            ctypeinfo.ExchangeInfo = exg;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Same resolution as above, using the category code itself as the
                                // symbol code.
                                var info = symbolInfoService.GetSymbolInfo(ctp.Item1);

                                if (info != null)
                                {
                                    if (info.SymbolType == SymbolType.Options)
                                        ctypeinfo = info.ClassTypeInfo;
                                    else
                                    {
                                        ctypeinfo = symbolInfoService.GetClassTypeInfo(
                                           portfolio.Item1, info.TradeSymbol, type.ToString());

                                        if (ctypeinfo == null)
                                        {
                                            ctypeinfo = new ClassTypeInfo()
                                            {
                                                Code = info.TradeSymbol, Name = ctp.Item2, ClissifyName = portfo,
                                            };

                                            exg.SymbolType = type;
                                            ctypeinfo.ExchangeInfo = exg;
                                        }


                                    }
                                }
                            }
                            
                            // Reached when no symbol info was found, or when an option symbol
                            // carried no ClassTypeInfo. The category then keeps its own code and
                            // name.
                            if(ctypeinfo  == null)
                            {
                                ctypeinfo = new ClassTypeInfo() { Code = ctp.Item1, Name = ctp.Item2, ClissifyName = portfo, ExchangeInfo = exg };
                            }

                            // The header is the category's display name from the service, not the
                            // name on the ClassTypeInfo.
                            var cNode = new SymbolInfoTreeViewItemModel(ctp.Item2, NodeTypeEnum.Class, ctypeinfo);

                            typeNode.Items.Add(cNode);
                        }

                        exNode.Items.Add(typeNode);
                    }

                    // A portfolio is kept if it has any type node, even when those type nodes hold
                    // no categories.
                    if (exNode.Items.Count > 0)
                        result.Add(exNode);
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }

            return result;
        }

        /// <summary>
        /// Merges extra categories listed in the SymbolPicker section of the settings file into the
        /// portfolio tree. When a setting's exchange is not already a top node, a new exchange node
        /// is added at the end of the list.
        /// </summary>
        private void LoadCustomSetting(List<SymbolInfoTreeViewItemModel> list)
        {
            try
            {
                if (VisibilityMerge != Visibility.Visible)
                    return;

                if (string.IsNullOrEmpty(CustomSettingFile))
                {
                    // Defaults to CustomSetting.ini beside the entry executable. The static path
                    // is kept, so later loads in any instance reuse it.
                    FileInfo runPath = new FileInfo(Assembly.GetEntryAssembly().Location);
                    CustomSettingFile = runPath.Directory.FullName + @"\CustomSetting.ini";
                }
                

                string[] keys = TCoreAPI.Util.ReadKeys("SymbolPicker", CustomSettingFile);
                if (keys == null)
                    return;

                foreach (string key in keys)
                {
                    // Keys must have the form exchange.class with exactly one dot; for example,
                    // X.Y splits into X and Y, while X.Y.Z is skipped.
                    string[] values = key.Split('.');

                    if (values.Length == 2)
                    {
                         // The key's value, which is empty when missing, is passed as the third
                         // lookup argument.
                         string symbol = TCoreAPI.Util.ReadValue("SymbolPicker", key, CustomSettingFile, "");

                        var portInfo = symbolInfoService.GetClassTypeInfo(values[0], values[1], symbol);

                        if(portInfo != null)
                        {
                            bool needaddExg = false;
                            var exInfo = portInfo.ExchangeInfo;

                            SymbolInfoTreeViewItemModel exNode = null;

                            // An existing top node is reused, whether it is a portfolio or an
                            // exchange added by an earlier setting.
                            if (mapExg.ContainsKey(values[0]))
                            {
                                exNode = mapExg[values[0]];
                            }
                            else
                            {
                                exNode = new SymbolInfoTreeViewItemModel(exInfo.GetDisplayExchange(), NodeTypeEnum.Exchange, exInfo);
                                needaddExg = true;
                            }

                            foreach (var c in exInfo.ClassTypeInfoHashSet)
                            {
                                // Only the first non-virtual, non-index class with the setting's
                                // code is placed; the loop breaks after it.
                                if (!c.IsVirtual && !c.IsIndex && portInfo.Code == c.Code)
                                {
                                    var cNode = new SymbolInfoTreeViewItemModel(c.GetDisplayClassType(), NodeTypeEnum.Class, c);

                                    // An exchange node built a few lines above gets the type node
                                    // of its category.
                                    if (needaddExg)
                                        exNode.Items.Add(new SymbolInfoTreeViewItemModel(c.SymbolType.ToString(), NodeTypeEnum.Class, c.SymbolType));

                                    // Mapped exchange nodes hold only type nodes, so the cast
                                    // holds. The class goes under the first type node of its
                                    // SymbolType, and when none matches it is not added.
                                    foreach (var t in exNode.Items)
                                    {
                                        // Type nodes store a SymbolType in Info.
                                        if ((SymbolType)t.Info == c.SymbolType)
                                        {
                                            bool existsSame = false;
                                            foreach (var sub in t.Items)
                                            {
                                                // Duplicates are judged by comparing the setting's
                                                // class name with the existing headers under that
                                                // type.
                                                if (portInfo.Name == sub.Header)
                                                {
                                                    existsSame = true;
                                                    break;
                                                }
                                            }

                                            if (existsSame)
                                                break;

                                            t.Items.Add(cNode);
                                            break;
                                        }
                                    }

                                    break;
                                }
                            }

                            // A new exchange node that got nothing is dropped and not mapped, so a
                            // later setting for that exchange builds it afresh.
                            if (exNode.Items.Count > 0 && needaddExg)
                            {
                                // Keyed by the setting's exchange code, so a later setting for the
                                // same exchange finds this node.
                                mapExg.Add(values[0], exNode);
                                list.Add(exNode);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        #endregion

        #region GetSelected

        /// <summary>
        /// Collects every ClassTypeInfo in the tree in depth-first order, whether checked or not.
        /// It returns null rather than an empty list when there is none.
        /// </summary>
        public override object GetAllSymbol()
        {
            List<SymbolInfoTreeViewItemModel> sets = new List<SymbolInfoTreeViewItemModel>();
            var allList = new List<ClassTypeInfo>();
            lock (uiThreadLockObject)
            {
                for (int i = 0; i < ItemsSource.Count; i++)
                {
                    GetAll(ItemsSource[i], sets);
                }
            }

            for (int i = 0; i < sets.Count; i++)
            {
                // Type nodes are also Class nodes but hold a SymbolType, so this check leaves them
                // out.
                if (sets[i].Info is ClassTypeInfo info)
                    allList.Add(info);
            }

            return allList.Count > 0 ? allList : null;
        }

        /// <summary>
        /// Returns the ClassTypeInfo of each checked class node, or null when none is checked.
        /// </summary>
        public override object GetSelected()
        {
            List<SymbolInfoTreeViewItemModel> selections = new List<SymbolInfoTreeViewItemModel>();
            var selecteds = new List<ClassTypeInfo>();
            lock (uiThreadLockObject)
            {
                for (int i = 0; i < ItemsSource.Count; i++)
                {
                    GetSelected(ItemsSource[i], selections);
                }
            }

            for (int i = 0; i < selections.Count; i++)
            {
                if (selections[i].Info is ClassTypeInfo info)
                    selecteds.Add(info);
            }

            return selecteds.Count > 0 ? selecteds : null;
        }

        private void GetSelected(SymbolInfoTreeViewItemModel node, List<SymbolInfoTreeViewItemModel> result)
        {
            // A node with no check value is not taken, but its children are still walked.
            if (node.IsChecked.HasValue)
            {
                if (node.IsChecked.Value && node.NodeType == NodeTypeEnum.Class)
                {
                    result.Add(node);
                }
            }

            for (int i = 0; i < node.Items.Count; i++)
            {
                GetSelected(node.Items[i], result);
            }
        }

        /// <summary>
        /// Gathers every Class node at and below the given node, regardless of check state.
        /// </summary>
        private void GetAll(SymbolInfoTreeViewItemModel node, List<SymbolInfoTreeViewItemModel> result)
        {
            if (node.NodeType == NodeTypeEnum.Class)
            {
                result.Add(node);
            }

            for (int i = 0; i < node.Items.Count; i++)
            {
                GetAll(node.Items[i], result);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Reloads the whole tree, so all check marks are cleared. An update that arrives during a
        /// load is dropped by the IsLoading guard.
        /// </summary>
        protected override void OnSymbolInfoUpdate()
        {
            InitializeItemsSource();
        }

        #endregion

        #region Method

        /// <summary>
        /// Looks only at top-level nodes, and an empty tree counts as all selected. It writes the
        /// field directly so the setter does not push checks back down to the nodes.
        /// </summary>
        public void UpdateSelectAllStatus()
        {
            foreach (var md in ItemsSource)
            {
                if (md.IsChecked != true)
                {
                    _SelectAll = false;
                    RaisePropertyChanged(nameof(SelectAll));
                    return;
                }
            }

            _SelectAll = true;
            RaisePropertyChanged(nameof(SelectAll));
        }

        /// <summary>
        /// Counts checked Class nodes before the ClassTypeInfo filter that GetSelected applies, so
        /// a checked type node on its own also enables OK.
        /// </summary>
        public void UpdateOKButtonStatus()
        {
            List<SymbolInfoTreeViewItemModel> selections = new List<SymbolInfoTreeViewItemModel>();

            lock (uiThreadLockObject)
            {
                for (int i = 0; i < ItemsSource.Count; i++)
                {
                    GetSelected(ItemsSource[i], selections);
                }
            }

            if (selections.Count > 0)
                EnableOK = true;
            else
                EnableOK = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Replaced only through ApplyItemsSource, and read under uiThreadLockObject by
        /// GetAllSymbol, GetSelected and UpdateOKButtonStatus.
        /// </summary>
        public ObservableCollection<SymbolInfoTreeViewItemModel> ItemsSource { get; } = new ObservableCollection<SymbolInfoTreeViewItemModel>();

        public bool SelectAll
        {
            get
            {
                return _SelectAll;
            }
            set
            {
                _SelectAll = value;
                RaisePropertyChanged(nameof(SelectAll));

                // Only top-level nodes are set here.
                if (_SelectAll)
                {
                    foreach (var i in ItemsSource)
                    {
                        i.IsChecked = true;
                    }
                }
                else
                {
                    foreach (var i in ItemsSource)
                    {
                        i.IsChecked = false;
                    }
                }
            }
        }

        public bool EnableOK
        {
            get { return _EnableOK; }
            set
            {
                _EnableOK = value;
                RaisePropertyChanged(nameof(EnableOK));
            }


        }
        #endregion

        #region Static

        /// <summary>
        /// Shared by every picker instance; while it is empty, LoadCustomSetting fills in the
        /// default path on first use.
        /// </summary>
        public static string CustomSettingFile = "";
        #endregion
    }
}
