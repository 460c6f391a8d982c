// Stand-in for the trading server's client API (not the vendor's code): symbols, their sessions, ticks, chart bars and feeders.
using System;
using System.Collections.Generic;
using System.Linq;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;

namespace MetaQuotes.MT5CommonAPI
{
    /// <summary>
    /// A symbol's settings. Its quote and trade sessions are child lists, one per week day
    /// (0 = Sunday .. 6 = Saturday), walked with SessionQuoteTotal/SessionQuoteNext and
    /// SessionTradeTotal/SessionTradeNext.
    /// </summary>
    public class CIMTConSymbol : MTHolder
    {
        public enum EnCalcMode : uint
        {
        }

        public enum EnChartMode : uint
        {
        }

        public enum EnExecutionMode : uint
        {
        }

        public enum EnGTCMode : uint
        {
        }

        public enum EnTradeMode : uint
        {
        }

        /// <summary>The callers keep only the text after the last '_' of a sector's name.</summary>
        public enum EnSectors : uint
        {
            SECTOR_UNDEFINED = 0,
            SECTOR_CURRENCY = 1,
            SECTOR_INDEXES = 2,
            SECTOR_COMMODITIES = 3,
            SECTOR_STOCKS = 4,
            SECTOR_BONDS = 5
        }

        /// <summary>How swaps are charged; the callers report it by name.</summary>
        public enum EnSwapMode : uint
        {
            SWAP_DISABLED = 0,
            SWAP_BY_POINTS = 1,
            SWAP_BY_SYMBOL_CURRENCY = 2,
            SWAP_BY_MARGIN_CURRENCY = 3,
            SWAP_BY_DEPOSIT_CURRENCY = 4,
            SWAP_BY_INTEREST = 5
        }

        /// <summary>
        /// Allowed expirations: one bit each for GTC, day, specified and specified day (the four
        /// bits of the GroupTrades test and the 0x01..0x08 bits of GroupReaders), ALL = all four; NONE is 0.
        /// </summary>
        public enum EnExpirationFlags : uint
        {
            EXPIRATION_FLAG_NONE = 0,
            SYMBOL_EXPIRATION_GTC = 1,
            EXPIRATION_FLAG_GTC = 1,
            ORDERS_TIME_GTC = 1,
            SYMBOL_EXPIRATION_DAY = 2,
            EXPIRATION_FLAG_DAY = 2,
            ORDERS_TIME_DAY = 2,
            SYMBOL_EXPIRATION_SPECIFIED = 4,
            EXPIRATION_FLAG_SPECIFED = 4,
            ORDERS_TIME_SPECIFIED = 4,
            SYMBOL_EXPIRATION_SPECIFIED_DAY = 8,
            EXPIRATION_FLAG_SPECIFED_DAY = 8,
            ORDERS_TIME_SPECIFIED_DAY = 8,
            EXPIRATION_FLAG_ALL = 15,
            ORDERS_TIME_ALL = 15
        }

        /// <summary>
        /// Allowed fillings: one bit each for IOC, return and FOK (0x01, 0x02 and 0x04 as GroupReaders reads
        /// them), ALL = those three; BOC is a bit of its own; NONE is 0.
        /// </summary>
        public enum EnFillingFlags : uint
        {
            SYMBOL_FILLING_NONE = 0,
            SYMBOL_FILLING_IOC = 1,
            ORDERS_FILLING_IOC = 1,
            SYMBOL_FILLING_RETURN = 2,
            ORDERS_FILLING_RETURN = 2,
            SYMBOL_FILLING_FOK = 4,
            ORDERS_FILLING_FOK = 4,
            SYMBOL_FILLING_ALL = 7,
            ORDERS_FILLING_ALL = 7,
            SYMBOL_FILLING_BOC_RETURN = 8,
            ORDERS_FILLING_BOC = 8
        }

        /// <summary>
        /// Allowed orders, one bit each (0x01..0x40 as GroupReaders reads them). The
        /// AdminSymbolsTransfers names are the same seven bits, in the order it lists them.
        /// </summary>
        public enum EnOrderFlags : uint
        {
            SYMBOL_ORDER_MARKET = 1,
            ORDER_FLAG_ORDERS_ALLOWED = 1,
            SYMBOL_ORDER_LIMIT = 2,
            ORDER_FLAG_DONT_CANCEL = 2,
            SYMBOL_ORDER_STOP = 4,
            ORDER_FLAG_CLOSE_ONLY = 4,
            SYMBOL_ORDER_STOP_LIMIT = 8,
            ORDER_FLAG_LONG_ONLY = 8,
            SYMBOL_ORDER_CLOSEBY = 16,
            ORDER_FLAG_SHORT_ONLY = 16,
            SYMBOL_ORDER_SL = 32,
            ORDER_FLAG_SLTP_ON_FILL = 32,
            SYMBOL_ORDER_TP = 64,
            EXPIRATION_FLAG_GTC = 64
        }

        public string Symbol() => Get<string>();
        public MTRetCode Symbol(string value) => Set(value);
        public string Path() => Get<string>();
        public MTRetCode Path(string value) => Set(value);
        public string Source() => Get<string>();
        public MTRetCode Source(string value) => Set(value);
        public string Description() => Get<string>();
        public MTRetCode Description(string value) => Set(value);
        public EnSectors Sector() => Get<EnSectors>();
        public MTRetCode Sector(EnSectors value) => Set(value);
        public uint ColorBackground() => Get<uint>();
        public MTRetCode ColorBackground(uint value) => Set(value);
        public EnChartMode ChartMode() => Get<EnChartMode>();
        public MTRetCode ChartMode(EnChartMode value) => Set(value);
        public uint TickBookDepth() => Get<uint>();
        public MTRetCode TickBookDepth(uint value) => Set(value);

        public string CurrencyBase() => Get<string>();
        public MTRetCode CurrencyBase(string value) => Set(value);
        public uint CurrencyBaseDigits() => Get<uint>();
        public MTRetCode CurrencyBaseDigitsSet(uint value) => Set(value, "CurrencyBaseDigits");
        public string CurrencyProfit() => Get<string>();
        public MTRetCode CurrencyProfit(string value) => Set(value);
        public uint CurrencyProfitDigits() => Get<uint>();
        public MTRetCode CurrencyProfitDigitsSet(uint value) => Set(value, "CurrencyProfitDigits");
        public string CurrencyMargin() => Get<string>();
        public MTRetCode CurrencyMargin(string value) => Set(value);
        public uint CurrencyMarginDigits() => Get<uint>();
        public MTRetCode CurrencyMarginDigitsSet(uint value) => Set(value, "CurrencyMarginDigits");

        public uint Digits() => Get<uint>();
        public MTRetCode Digits(uint value) => Set(value);
        public uint Spread() => Get<uint>();
        public MTRetCode Spread(uint value) => Set(value);
        public int SpreadBalance() => Get<int>();
        public MTRetCode SpreadBalance(int value) => Set(value);
        public int SpreadDiff() => Get<int>();
        public MTRetCode SpreadDiff(int value) => Set(value);
        public int StopsLevel() => Get<int>();
        public MTRetCode StopsLevel(int value) => Set(value);
        public int FreezeLevel() => Get<int>();
        public MTRetCode FreezeLevel(int value) => Set(value);
        public double ContractSize() => Get<double>();
        public MTRetCode ContractSize(double value) => Set(value);
        public double TickSize() => Get<double>();
        public MTRetCode TickSize(double value) => Set(value);
        public double TickValue() => Get<double>();
        public MTRetCode TickValue(double value) => Set(value);

        public EnCalcMode CalcMode() => Get<EnCalcMode>();
        public MTRetCode CalcMode(EnCalcMode value) => Set(value);
        public EnTradeMode TradeMode() => Get<EnTradeMode>();
        public MTRetCode TradeMode(EnTradeMode value) => Set(value);
        public EnExecutionMode ExecMode() => Get<EnExecutionMode>();
        public MTRetCode ExecMode(EnExecutionMode value) => Set(value);
        public EnGTCMode GTCMode() => Get<EnGTCMode>();
        public MTRetCode GTCMode(EnGTCMode value) => Set(value);
        public EnExpirationFlags ExpirFlags() => Get<EnExpirationFlags>();
        public MTRetCode ExpirFlags(EnExpirationFlags value) => Set(value);
        public EnFillingFlags FillFlags() => Get<EnFillingFlags>();
        public MTRetCode FillFlags(EnFillingFlags value) => Set(value);
        public EnOrderFlags OrderFlags() => Get<EnOrderFlags>();
        public MTRetCode OrderFlags(EnOrderFlags value) => Set(value);

        /// <summary>Volumes in 1/10000 lot.</summary>
        public ulong VolumeMin() => Get<ulong>();
        public MTRetCode VolumeMin(ulong value) => Set(value);
        public ulong VolumeMax() => Get<ulong>();
        public MTRetCode VolumeMax(ulong value) => Set(value);
        public ulong VolumeStep() => Get<ulong>();
        public MTRetCode VolumeStep(ulong value) => Set(value);
        public ulong VolumeLimit() => Get<ulong>();
        public MTRetCode VolumeLimit(ulong value) => Set(value);

        public double MarginInitial() => Get<double>();
        public MTRetCode MarginInitial(double value) => Set(value);
        public double MarginMaintenance() => Get<double>();
        public MTRetCode MarginMaintenance(double value) => Set(value);
        public double MarginHedged() => Get<double>();
        public MTRetCode MarginHedged(double value) => Set(value);
        public double MarginStopLimit() => Get<double>();
        public MTRetCode MarginStopLimit(double value) => Set(value);
        /// <summary>Rates by order kind: 0/1 market buy/sell, 2/3 limit, 4/5 stop, 6/7 stop limit.</summary>
        public double MarginRateInitial(uint type) => GetAt<double>(type);
        public MTRetCode MarginRateInitial(uint type, double value) => SetAt(type, value);
        public double MarginRateMaintenance(uint type) => GetAt<double>(type);
        public MTRetCode MarginRateMaintenance(uint type, double value) => SetAt(type, value);
        public double MarginRateLiquidity() => Get<double>();
        public MTRetCode MarginRateLiquidity(double value) => Set(value);
        public double MarginRateCurrency() => Get<double>();
        public MTRetCode MarginRateCurrency(double value) => Set(value);

        /// <summary>The swap mode as its number (an EnSwapMode value).</summary>
        public uint SwapMode() => Get<uint>();
        public MTRetCode SwapMode(uint value) => Set(value);
        public double SwapLong() => Get<double>();
        public MTRetCode SwapLong(double value) => Set(value);
        public double SwapShort() => Get<double>();
        public MTRetCode SwapShort(double value) => Set(value);
        public double SwapRateSunday() => Get<double>();
        public MTRetCode SwapRateSunday(double value) => Set(value);
        public double SwapRateMonday() => Get<double>();
        public MTRetCode SwapRateMonday(double value) => Set(value);
        public double SwapRateTuesday() => Get<double>();
        public MTRetCode SwapRateTuesday(double value) => Set(value);
        public double SwapRateWednesday() => Get<double>();
        public MTRetCode SwapRateWednesday(double value) => Set(value);
        public double SwapRateThursday() => Get<double>();
        public MTRetCode SwapRateThursday(double value) => Set(value);
        public double SwapRateFriday() => Get<double>();
        public MTRetCode SwapRateFriday(double value) => Set(value);
        public double SwapRateSaturday() => Get<double>();
        public MTRetCode SwapRateSaturday(double value) => Set(value);
        public uint SwapYearDays() => Get<uint>();
        public MTRetCode SwapYearDays(uint value) => Set(value);

        /// <summary>Quote sessions of a week day (0 = Sunday .. 6 = Saturday).</summary>
        public uint SessionQuoteTotal(uint wday) => ItemTotal<CIMTConSymbolSession>("SessionQuote#" + wday);
        public MTRetCode SessionQuoteNext(uint wday, uint pos, CIMTConSymbolSession session) => ItemNext("SessionQuote#" + wday, pos, session);
        public MTRetCode SessionQuoteAdd(uint wday, CIMTConSymbolSession session) => wday > 6 ? MTRetCode.MT_RET_ERR_PARAMS : ItemAdd("SessionQuote#" + wday, session);

        /// <summary>Trade sessions of a week day (0 = Sunday .. 6 = Saturday).</summary>
        public uint SessionTradeTotal(uint wday) => ItemTotal<CIMTConSymbolSession>("SessionTrade#" + wday);
        public MTRetCode SessionTradeNext(uint wday, uint pos, CIMTConSymbolSession session) => ItemNext("SessionTrade#" + wday, pos, session);
        public MTRetCode SessionTradeAdd(uint wday, CIMTConSymbolSession session) => wday > 6 ? MTRetCode.MT_RET_ERR_PARAMS : ItemAdd("SessionTrade#" + wday, session);
    }

    /// <summary>One session of a day: Open and Close are minutes from the day's start; the hours and minutes are read from them.</summary>
    public class CIMTConSymbolSession : MTHolder
    {
        public uint Open() => Get<uint>();
        public MTRetCode Open(uint value) => Set(value);
        public uint Close() => Get<uint>();
        public MTRetCode Close(uint value) => Set(value);
        public uint OpenHours() => Open() / 60;
        public uint OpenMinutes() => Open() % 60;
        public uint CloseHours() => Close() / 60;
        public uint CloseMinutes() => Close() % 60;
    }

    /// <summary>A price tick as fed to the server; datetime in seconds since 1970 (0 = now, set by TickAdd).</summary>
    public class MTTick
    {
        public enum EnTickFlags : uint
        {
            TICK_FLAG_BID = 1,
            TICK_FLAG_ASK = 2
        }

        public string symbol;
        public string bank;
        public long datetime;
        public double bid;
        public double ask;
        public double last;
        public ulong volume;
        public EnTickFlags flags;

        internal MTTick Copy() { return (MTTick)MemberwiseClone(); }

        internal MTTickShort ToShort()
        {
            MTTickShort tick = new MTTickShort();
            tick.datetime = datetime;
            tick.bid = bid;
            tick.ask = ask;
            tick.last = last;
            tick.volume = volume;
            return tick;
        }
    }

    /// <summary>A stored tick as read back; datetime in seconds since 1970.</summary>
    public class MTTickShort
    {
        public long datetime;
        public double bid;
        public double ask;
        public double last;
        public ulong volume;
    }

    /// <summary>Highs and lows of a symbol's ticks over the day of its latest tick.</summary>
    public class MTTickStat
    {
        public string symbol;
        public long datetime;
        public double bid_high;
        public double bid_low;
        public double ask_high;
        public double ask_low;
    }

    /// <summary>One chart bar; datetime (its key within a symbol) in seconds since 1970.</summary>
    public class MTChartBar
    {
        public long datetime;
        public double open;
        public double high;
        public double low;
        public double close;
        public ulong tick_volume;
        public ulong volume;

        internal MTChartBar Copy() { return (MTChartBar)MemberwiseClone(); }
    }

    public class CIMTConFeeder : MTHolder
    {
        public string FeedLogin() => Get<string>();
        public MTRetCode FeedLogin(string value) => Set(value);
        public string FeedServer() => Get<string>();
        public MTRetCode FeedServer(string value) => Set(value);
    }
}

namespace MetaQuotes.MT5ManagerAPI
{
    public static partial class StandInServer
    {
        /// <summary>Symbols, keyed by name (case ignored).</summary>
        public static readonly List<CIMTConSymbol> Symbols = new List<CIMTConSymbol>();
        /// <summary>Every tick added, in the order added; each carries its symbol and time.</summary>
        public static readonly List<MTTick> Ticks = new List<MTTick>();
        /// <summary>Chart bars by symbol (case ignored), each list kept in time order, one bar per time.</summary>
        public static readonly Dictionary<string, List<MTChartBar>> ChartBars = new Dictionary<string, List<MTChartBar>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Data feeders, by position.</summary>
        public static readonly List<CIMTConFeeder> Feeders = new List<CIMTConFeeder>();

        internal static CIMTConSymbol FindSymbol(string name)
        {
            return Symbols.Find(s => string.Equals(s.V<string>("Symbol"), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The symbol's latest tick: the one with the greatest time, the later-added one on a tie.</summary>
        internal static MTTick LastTick(string symbol)
        {
            MTTick found = null;
            foreach (MTTick tick in Ticks)
                if (string.Equals(tick.symbol, symbol, StringComparison.OrdinalIgnoreCase) && (found == null || tick.datetime >= found.datetime))
                    found = tick;
            return found;
        }
    }

    public abstract partial class MTSession
    {
        public CIMTConSymbol SymbolCreate()
        {
            return new CIMTConSymbol();
        }

        public CIMTConSymbolSession SymbolSessionCreate()
        {
            return new CIMTConSymbolSession();
        }

        public uint SymbolTotal()
        {
            lock (StandInServer.Sync)
                return (uint)StandInServer.Symbols.Count;
        }

        /// <summary>Copies the symbol at a position into symbol.</summary>
        public MTRetCode SymbolNext(uint pos, CIMTConSymbol symbol)
        {
            return StandInServer.CopyAt(StandInServer.Symbols, pos, symbol);
        }

        /// <summary>Copies the named symbol into symbol.</summary>
        public MTRetCode SymbolGet(string name, CIMTConSymbol symbol)
        {
            if (string.IsNullOrEmpty(name))
                return MTRetCode.MT_RET_ERR_PARAMS;
            return StandInServer.CopyFound(StandInServer.Symbols, s => string.Equals(s.Symbol(), name, StringComparison.OrdinalIgnoreCase), symbol);
        }

        public MTRetCode SymbolRequest(string name, CIMTConSymbol symbol)
        {
            return SymbolGet(name, symbol);
        }

        /// <summary>Stores a copy of the symbol, replacing the one of the same name or adding it at the end.</summary>
        public MTRetCode SymbolUpdate(CIMTConSymbol symbol)
        {
            if (symbol == null || string.IsNullOrEmpty(symbol.Symbol()))
                return MTRetCode.MT_RET_ERR_PARAMS;
            return StandInServer.Replace(StandInServer.Symbols, s => string.Equals(s.Symbol(), symbol.Symbol(), StringComparison.OrdinalIgnoreCase), symbol);
        }

        /// <summary>
        /// Stores a copy of the tick under the symbol given (time now when the tick has none),
        /// then tells every registered tick sink, outside the lock.
        /// </summary>
        public MTRetCode TickAdd(string symbol, MTTick tick)
        {
            if (tick == null || string.IsNullOrEmpty(symbol))
                return MTRetCode.MT_RET_ERR_PARAMS;
            MTTick stored = tick.Copy();
            stored.symbol = symbol;
            if (stored.datetime == 0)
                stored.datetime = StandInServer.TimeNow();
            CIMTTickSink[] sinks;
            lock (StandInServer.Sync)
            {
                StandInServer.Ticks.Add(stored);
                sinks = StandInServer.TickSinks.ToArray();
            }
            foreach (CIMTTickSink sink in sinks)
                sink.OnTick(symbol, stored.ToShort());
            return MTRetCode.MT_RET_OK;
        }

        /// <summary>The symbol's latest tick as stored; an empty tick and not-found when it has none.</summary>
        public MTRetCode TickLastRaw(string symbol, out MTTickShort tick)
        {
            lock (StandInServer.Sync)
            {
                MTTick last = StandInServer.LastTick(symbol);
                tick = last != null ? last.ToShort() : new MTTickShort();
                return last != null ? MTRetCode.MT_RET_OK : MTRetCode.MT_RET_ERR_NOTFOUND;
            }
        }

        /// <summary>The symbol's latest tick (the stand-in applies no price markup).</summary>
        public MTRetCode TickLast(string symbol, out MTTickShort tick)
        {
            return TickLastRaw(symbol, out tick);
        }

        /// <summary>The symbol's latest tick for a group (the stand-in applies no group markup).</summary>
        public MTRetCode TickLast(string symbol, string group, out MTTickShort tick)
        {
            return TickLastRaw(symbol, out tick);
        }

        /// <summary>Highs and lows of the symbol's bid and ask over the (UTC) day of its latest tick.</summary>
        public MTRetCode TickStat(string symbol, out MTTickStat stat)
        {
            stat = new MTTickStat();
            stat.symbol = symbol;
            lock (StandInServer.Sync)
            {
                MTTick last = StandInServer.LastTick(symbol);
                if (last == null)
                    return MTRetCode.MT_RET_ERR_NOTFOUND;
                long dayStart = last.datetime - ((last.datetime % 86400) + 86400) % 86400;
                bool first = true;
                foreach (MTTick tick in StandInServer.Ticks)
                {
                    if (!string.Equals(tick.symbol, symbol, StringComparison.OrdinalIgnoreCase) || tick.datetime < dayStart || tick.datetime > last.datetime)
                        continue;
                    if (first)
                    {
                        stat.bid_high = stat.bid_low = tick.bid;
                        stat.ask_high = stat.ask_low = tick.ask;
                        first = false;
                    }
                    stat.bid_high = Math.Max(stat.bid_high, tick.bid);
                    stat.bid_low = Math.Min(stat.bid_low, tick.bid);
                    stat.ask_high = Math.Max(stat.ask_high, tick.ask);
                    stat.ask_low = Math.Min(stat.ask_low, tick.ask);
                }
                stat.datetime = last.datetime;
            }
            return MTRetCode.MT_RET_OK;
        }

        /// <summary>Registers the sink for every tick the store adds (once).</summary>
        public MTRetCode TickSubscribe(CIMTTickSink sink)
        {
            if (sink == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (StandInServer.Sync)
                if (!StandInServer.TickSinks.Contains(sink))
                    StandInServer.TickSinks.Add(sink);
            return MTRetCode.MT_RET_OK;
        }

        /// <summary>Stops telling the sink of ticks.</summary>
        public MTRetCode TickUnsubscribe(CIMTTickSink sink)
        {
            lock (StandInServer.Sync)
                StandInServer.TickSinks.Remove(sink);
            return MTRetCode.MT_RET_OK;
        }

        /// <summary>The symbol's ticks with from &lt;= time &lt;= to, in time order; not-found (and an empty array) when none.</summary>
        public MTTickShort[] TickRequest(string symbol, long from, long to, out MTRetCode res)
        {
            List<MTTick> found = new List<MTTick>();
            lock (StandInServer.Sync)
                foreach (MTTick tick in StandInServer.Ticks)
                    if (string.Equals(tick.symbol, symbol, StringComparison.OrdinalIgnoreCase) && tick.datetime >= from && tick.datetime <= to)
                        found.Add(tick);
            List<MTTickShort> result = new List<MTTickShort>();
            foreach (MTTick tick in found.OrderBy(t => t.datetime))
                result.Add(tick.ToShort());
            res = result.Count > 0 ? MTRetCode.MT_RET_OK : MTRetCode.MT_RET_ERR_NOTFOUND;
            return result.ToArray();
        }

        /// <summary>The symbol's bars with from &lt;= time &lt;= to, in time order; not-found (and an empty array) when none.</summary>
        public MTChartBar[] ChartRequest(string symbol, long from, long to, out MTRetCode res)
        {
            List<MTChartBar> result = new List<MTChartBar>();
            lock (StandInServer.Sync)
            {
                List<MTChartBar> bars;
                if (symbol != null && StandInServer.ChartBars.TryGetValue(symbol, out bars))
                    foreach (MTChartBar bar in bars)
                        if (bar.datetime >= from && bar.datetime <= to)
                            result.Add(bar.Copy());
            }
            res = result.Count > 0 ? MTRetCode.MT_RET_OK : MTRetCode.MT_RET_ERR_NOTFOUND;
            return result.ToArray();
        }

        /// <summary>Stores copies of the bars for the symbol, each replacing the bar of the same time or inserted in time order.</summary>
        public MTRetCode ChartUpdate(string symbol, MTChartBar[] bars)
        {
            if (string.IsNullOrEmpty(symbol) || bars == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            foreach (MTChartBar bar in bars)
                if (bar == null)
                    return MTRetCode.MT_RET_ERR_PARAMS;
            lock (StandInServer.Sync)
            {
                List<MTChartBar> stored;
                if (!StandInServer.ChartBars.TryGetValue(symbol, out stored))
                    StandInServer.ChartBars[symbol] = stored = new List<MTChartBar>();
                foreach (MTChartBar bar in bars)
                {
                    int index = stored.FindIndex(b => b.datetime >= bar.datetime);
                    if (index < 0)
                        stored.Add(bar.Copy());
                    else if (stored[index].datetime == bar.datetime)
                        stored[index] = bar.Copy();
                    else
                        stored.Insert(index, bar.Copy());
                }
            }
            return MTRetCode.MT_RET_OK;
        }

        /// <summary>Removes the symbol's bars at the given times; not-found when none of them was there.</summary>
        public MTRetCode ChartDelete(string symbol, long[] times)
        {
            if (string.IsNullOrEmpty(symbol) || times == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            int removed = 0;
            lock (StandInServer.Sync)
            {
                List<MTChartBar> stored;
                if (StandInServer.ChartBars.TryGetValue(symbol, out stored))
                    removed = stored.RemoveAll(b => Array.IndexOf(times, b.datetime) >= 0);
            }
            return removed > 0 || times.Length == 0 ? MTRetCode.MT_RET_OK : MTRetCode.MT_RET_ERR_NOTFOUND;
        }

        public CIMTConFeeder FeederCreate()
        {
            return new CIMTConFeeder();
        }

        public uint FeederTotal()
        {
            lock (StandInServer.Sync)
                return (uint)StandInServer.Feeders.Count;
        }

        /// <summary>Copies the feeder at a position into feeder.</summary>
        public MTRetCode FeederNext(uint pos, CIMTConFeeder feeder)
        {
            return StandInServer.CopyAt(StandInServer.Feeders, pos, feeder);
        }
    }
}
