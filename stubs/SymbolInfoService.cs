/*
 * Stand-in for the host's quote service (ISymbolInfoService). It answers every call from a data
 * file, SymbolData.json beside it: exchanges with their class types and symbols, and the
 * PORTFOLIO classification tree. Load (re)reads the file and raises SymbolInfoUpdate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace Puzzle.QuoteServer.Domains.Services.Quote
{
    public class SymbolInfoService : ISymbolInfoService
    {
        private List<ExchangeInfo> exchanges = new List<ExchangeInfo>();
        private List<SymbolInfoBase> symbols = new List<SymbolInfoBase>();
        private JToken classifications = new JObject();

        public event Action SymbolInfoUpdate;

        public void Load(string path)
        {
            var data = JObject.Parse(File.ReadAllText(path));
            var loadedExchanges = new List<ExchangeInfo>();
            var loadedSymbols = new List<SymbolInfoBase>();

            foreach (var ex in data["Exchanges"])
            {
                var exchange = new ExchangeInfo
                {
                    Code = (string)ex["Code"],
                    Name = (string)ex["Name"],
                    SymbolType = (SymbolType)Enum.Parse(typeof(SymbolType), (string)ex["SymbolType"])
                };
                foreach (var ct in ex["ClassTypes"])
                {
                    var classType = new ClassTypeInfo
                    {
                        Code = (string)ct["Code"],
                        Name = (string)ct["Name"],
                        IsIndex = (bool?)ct["IsIndex"] ?? false,
                        IsVirtual = (bool?)ct["IsVirtual"] ?? false,
                        SymbolType = exchange.SymbolType,
                        ExchangeInfo = exchange
                    };
                    exchange.ClassTypeInfoHashSet.Add(classType);
                    loadedSymbols.AddRange(ct["Symbols"].Select(s => new SymbolInfoBase
                    {
                        Symbol = (string)s["Symbol"],
                        TradeSymbol = (string)s["TradeSymbol"],
                        SymbolType = exchange.SymbolType,
                        ExchangeInfo = exchange,
                        ClassTypeInfo = classType
                    }));
                }
                loadedExchanges.Add(exchange);
            }

            exchanges = loadedExchanges;
            symbols = loadedSymbols;
            classifications = data["Classifications"];
            SymbolInfoUpdate?.Invoke();
        }

        public List<ExchangeInfo> GetExchangeInfos(SymbolType symbolType)
        {
            return exchanges.Where(e => e.SymbolType == symbolType).ToList();
        }

        public IEnumerable<Tuple<string, string>> GetClassifications(string classification, string level1, string level2, string level3, string level4)
        {
            IEnumerable<JToken> nodes = classifications[classification] ?? new JArray();
            foreach (var code in new[] { level1, level2, level3, level4 }.Where(c => !string.IsNullOrEmpty(c)))
            {
                nodes = nodes.FirstOrDefault(n => (string)n["Code"] == code)?["Items"] ?? new JArray();
            }
            return nodes.Select(n => Tuple.Create((string)n["Code"], (string)n["Name"])).ToList();
        }

        public SymbolInfoBase GetSymbolInfo(string symbol)
        {
            return symbols.FirstOrDefault(s => s.Symbol == symbol);
        }

        /// <summary>
        /// The class type of that code (and type, when one is given) on the exchange named by
        /// owner; an owner that is no exchange, such as a portfolio, looks on every exchange.
        /// </summary>
        public ClassTypeInfo GetClassTypeInfo(string owner, string code, string symbolType)
        {
            SymbolType type = SymbolType.Stock;
            bool anyType = string.IsNullOrEmpty(symbolType);
            if (!anyType && !Enum.TryParse(symbolType, out type))
                return null;

            var owned = exchanges.Where(e => e.Code == owner).ToList();
            return (owned.Count > 0 ? owned : exchanges).SelectMany(e => e.ClassTypeInfoHashSet)
                .FirstOrDefault(c => c.Code == code && (anyType || c.SymbolType == type));
        }

        public List<SymbolInfoBase> GetSymbolInfos(ClassTypeInfo classTypeInfo)
        {
            return symbols.Where(s => s.ClassTypeInfo.Code == classTypeInfo.Code && s.SymbolType == classTypeInfo.SymbolType
                && s.ExchangeInfo.Code == classTypeInfo.ExchangeInfo?.Code).ToList();
        }
    }
}
