// Stand-in for the trading server's client API (not the vendor's code): routes, gateways, network servers and server logs.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;

namespace MetaQuotes.MT5CommonAPI
{
    /// <summary>
    /// A route: a name, an action, a mode, request and order-type bit masks, an unsigned
    /// parameter, and its dealers and conditions as child items.
    /// </summary>
    public class CIMTConRoute : MTHolder
    {
        /// <summary>Route actions: the callers pass the number through unchanged.</summary>
        public enum EnRouteAction : uint
        {
        }

        public enum EnRouteMode : uint
        {
            CONROUTE_MODE_DISABLED = 0,
            CONROUTE_MODE_ENABLED = 1,
            ROUTE_MODE_ENABLED = 1
        }

        /// <summary>Request bits 0 to 24; the callers test single bits and the full mask 33554431.</summary>
        [Flags]
        public enum EnRouteFlags : uint
        {
            ROUTE_FLAG_NONE = 0,
            ROUTE_FLAG_BIT0 = 1,
            ROUTE_FLAG_BIT1 = 2,
            ROUTE_FLAG_BIT2 = 4,
            ROUTE_FLAG_BIT3 = 8,
            ROUTE_FLAG_BIT4 = 16,
            ROUTE_FLAG_BIT5 = 32,
            ROUTE_FLAG_BIT6 = 64,
            ROUTE_FLAG_BIT7 = 128,
            ROUTE_FLAG_BIT8 = 256,
            ROUTE_FLAG_BIT9 = 512,
            ROUTE_FLAG_BIT10 = 1024,
            ROUTE_FLAG_BIT11 = 2048,
            ROUTE_FLAG_BIT12 = 4096,
            ROUTE_FLAG_BIT13 = 8192,
            ROUTE_FLAG_BIT14 = 16384,
            ROUTE_FLAG_BIT15 = 32768,
            ROUTE_FLAG_BIT16 = 65536,
            ROUTE_FLAG_BIT17 = 131072,
            ROUTE_FLAG_BIT18 = 262144,
            ROUTE_FLAG_BIT19 = 524288,
            ROUTE_FLAG_BIT20 = 1048576,
            ROUTE_FLAG_BIT21 = 2097152,
            ROUTE_FLAG_BIT22 = 4194304,
            ROUTE_FLAG_BIT23 = 8388608,
            ROUTE_FLAG_BIT24 = 16777216,
            ROUTE_FLAG_ALL = 33554431
        }

        /// <summary>One bit per order type (1 shifted by CIMTOrder.EnOrderType 0 to 7); 255 is every type.</summary>
        [Flags]
        public enum EnTypeFlags : uint
        {
            TYPE_FLAG_NONE = 0,
            TYPE_FLAG_BUY = 1,
            TYPE_FLAG_SELL = 2,
            TYPE_FLAG_BUY_LIMIT = 4,
            TYPE_FLAG_SELL_LIMIT = 8,
            TYPE_FLAG_BUY_STOP = 16,
            TYPE_FLAG_SELL_STOP = 32,
            TYPE_FLAG_BUY_STOP_LIMIT = 64,
            TYPE_FLAG_SELL_STOP_LIMIT = 128,
            TYPE_FLAG_ALL = 255
        }

        public string Name() => Get<string>();
        public MTRetCode Name(string value) => Set(value);
        public EnRouteAction Action() => Get<EnRouteAction>();
        public MTRetCode Action(EnRouteAction value) => Set(value);
        public EnRouteMode Mode() => Get<EnRouteMode>();
        public MTRetCode Mode(EnRouteMode value) => Set(value);
        public EnRouteFlags Request() => Get<EnRouteFlags>();
        public MTRetCode Request(EnRouteFlags value) => Set(value);
        public EnTypeFlags Type() => Get<EnTypeFlags>();
        public MTRetCode Type(EnTypeFlags value) => Set(value);
        public uint ParamUInt() => Get<uint>();
        public MTRetCode ParamUInt(uint value) => Set(value);

        public MTRetCode DealerAdd(CIMTConRouteDealer dealer) => ItemAdd("Dealers", dealer);
        public MTRetCode DealerDelete(uint pos) => ItemDelete<CIMTConRouteDealer>("Dealers", pos);
        public MTRetCode DealerNext(uint pos, CIMTConRouteDealer dealer) => ItemNext("Dealers", pos, dealer);
        public uint DealerTotal() => ItemTotal<CIMTConRouteDealer>("Dealers");

        public MTRetCode ConditionAdd(CIMTConCondition condition) => ItemAdd("Conditions", condition);
        public MTRetCode ConditionDelete(uint pos) => ItemDelete<CIMTConCondition>("Conditions", pos);
        public MTRetCode ConditionNext(uint pos, CIMTConCondition condition) => ItemNext("Conditions", pos, condition);
        public uint ConditionTotal() => ItemTotal<CIMTConCondition>("Conditions");
    }

    public class CIMTConRouteDealer : MTHolder
    {
        public ulong Login() => Get<ulong>();
        public MTRetCode Login(ulong value) => Set(value);
    }

    /// <summary>
    /// A route condition: what is tested, the rule, and one value. Each typed value setter also
    /// records the value's type, which ValueType() reports.
    /// </summary>
    public class CIMTConCondition : MTHolder
    {
        /// <summary>Rules: the callers pass the number through unchanged.</summary>
        public enum EnConditionRule : uint
        {
        }

        /// <summary>What a condition tests: the callers pass the number through unchanged.</summary>
        public enum EnRouteCondition : uint
        {
        }

        /// <summary>The value's type; 0 means no value was set. StructNxLib.EN_CONDITION_TYPE has the same numbers.</summary>
        public enum EnConditionType : uint
        {
            ROUTE_OPERAND_TYPE_TIME = 1,
            ROUTE_OPERAND_TYPE_BOOL = 2,
            ROUTE_OPERAND_TYPE_COLOR = 3,
            ROUTE_OPERAND_TYPE_DOUBLE = 4,
            ROUTE_OPERAND_TYPE_INT = 5,
            ROUTE_OPERAND_TYPE_LEVERAGE = 6,
            ROUTE_OPERAND_TYPE_MONEY = 7,
            ROUTE_OPERAND_TYPE_STRING = 8,
            ROUTE_OPERAND_TYPE_UINT = 9,
            ROUTE_OPERAND_TYPE_VOLUME = 10,
            ROUTE_OPERAND_TYPE_WKDAY = 11
        }

        public EnRouteCondition Condition() => Get<EnRouteCondition>();
        public MTRetCode Condition(EnRouteCondition value) => Set(value);
        public EnConditionRule Rule() => Get<EnConditionRule>();
        public MTRetCode Rule(EnConditionRule value) => Set(value);
        public EnConditionType ValueType() => Get<EnConditionType>();

        public uint ValueTime() => Get<uint>();
        public MTRetCode ValueTime(uint value) => Typed(value, EnConditionType.ROUTE_OPERAND_TYPE_TIME);
        public bool ValueBool() => Get<bool>();
        public MTRetCode ValueBool(bool value) => Typed(value, EnConditionType.ROUTE_OPERAND_TYPE_BOOL);
        public uint ValueColor() => Get<uint>();
        public MTRetCode ValueColor(uint value) => Typed(value, EnConditionType.ROUTE_OPERAND_TYPE_COLOR);
        public double ValueDouble() => Get<double>();
        public MTRetCode ValueDouble(double value) => Typed(value, EnConditionType.ROUTE_OPERAND_TYPE_DOUBLE);
        public long ValueInt() => Get<long>();
        public MTRetCode ValueInt(long value) => Typed(value, EnConditionType.ROUTE_OPERAND_TYPE_INT);
        public long ValueLeverage() => Get<long>();
        public MTRetCode ValueLeverage(long value) => Typed(value, EnConditionType.ROUTE_OPERAND_TYPE_LEVERAGE);
        public double ValueMoney() => Get<double>();
        public MTRetCode ValueMoney(double value) => Typed(value, EnConditionType.ROUTE_OPERAND_TYPE_MONEY);
        public string ValueString() => Get<string>();
        public MTRetCode ValueString(string value) => Typed(value, EnConditionType.ROUTE_OPERAND_TYPE_STRING);
        public ulong ValueUInt() => Get<ulong>();
        public MTRetCode ValueUInt(ulong value) => Typed(value, EnConditionType.ROUTE_OPERAND_TYPE_UINT);
        public ulong ValueVolume() => Get<ulong>();
        public MTRetCode ValueVolume(ulong value) => Typed(value, EnConditionType.ROUTE_OPERAND_TYPE_VOLUME);
        public uint ValueWeekDay() => Get<uint>();
        public MTRetCode ValueWeekDay(uint value) => Typed(value, EnConditionType.ROUTE_OPERAND_TYPE_WKDAY);

        MTRetCode Typed(object value, EnConditionType type, [CallerMemberName] string name = null)
        {
            V("ValueType", type);
            return V(name, value);
        }
    }

    /// <summary>
    /// A gateway: name, module, mode, trading account, and its groups and symbols (plain strings),
    /// translations and parameters as child items.
    /// </summary>
    public class CIMTConGateway : MTHolder
    {
        public enum EnGatewayMode : uint
        {
            GATEWAY_MODE_DISABLED = 0,
            GATEWAY_MODE_ENABLED = 1
        }

        public string Name() => Get<string>();
        public MTRetCode Name(string value) => Set(value);
        public string Module() => Get<string>();
        public MTRetCode Module(string value) => Set(value);
        public ulong ID() => Get<ulong>();
        public MTRetCode ID(ulong value) => Set(value);
        public EnGatewayMode Mode() => Get<EnGatewayMode>();
        public MTRetCode Mode(EnGatewayMode value) => Set(value);
        public ulong TradingLogin() => Get<ulong>();
        public MTRetCode TradingLogin(ulong value) => Set(value);
        public string TradingPassword() => Get<string>();
        public MTRetCode TradingPassword(string value) => Set(value);
        public string TradingServer() => Get<string>();
        public MTRetCode TradingServer(string value) => Set(value);

        public MTRetCode GroupAdd(string group) => StringAdd("Groups", group);
        public MTRetCode GroupClear() => StringClear("Groups");
        public string GroupNext(uint pos) => StringNext("Groups", pos);
        public uint GroupTotal() => (uint)Strings("Groups").Count;

        public MTRetCode SymbolAdd(string symbol) => StringAdd("Symbols", symbol);
        public MTRetCode SymbolClear() => StringClear("Symbols");
        public string SymbolNext(uint pos) => StringNext("Symbols", pos);
        public uint SymbolTotal() => (uint)Strings("Symbols").Count;

        public MTRetCode TranslateAdd(CIMTConGatewayTranslate translate) => ItemAdd("Translates", translate);
        public MTRetCode TranslateClear() => ItemClear<CIMTConGatewayTranslate>("Translates");
        public MTRetCode TranslateNext(uint pos, CIMTConGatewayTranslate translate) => ItemNext("Translates", pos, translate);
        public uint TranslateTotal() => ItemTotal<CIMTConGatewayTranslate>("Translates");

        public MTRetCode ParameterAdd(CIMTConParam param) => ItemAdd("Parameters", param);
        public MTRetCode ParameterClear() => ItemClear<CIMTConParam>("Parameters");
        public MTRetCode ParameterNext(uint pos, CIMTConParam param) => ItemNext("Parameters", pos, param);
        public uint ParameterTotal() => ItemTotal<CIMTConParam>("Parameters");

        MTRetCode ItemClear<T>(string name) where T : MTHolder
        {
            Items<T>(name).Clear();
            return MTRetCode.MT_RET_OK;
        }

        /// <summary>A list of plain strings kept under a name; Assign copies it with the holder.</summary>
        List<string> Strings(string name)
        {
            List<string> list = V<List<string>>(name);
            if (list == null)
                V(name, list = new List<string>());
            return list;
        }

        MTRetCode StringAdd(string name, string value)
        {
            if (string.IsNullOrEmpty(value))
                return MTRetCode.MT_RET_ERR_PARAMS;
            Strings(name).Add(value);
            return MTRetCode.MT_RET_OK;
        }

        MTRetCode StringClear(string name)
        {
            Strings(name).Clear();
            return MTRetCode.MT_RET_OK;
        }

        /// <summary>The string at a position, or null past the end.</summary>
        string StringNext(string name, uint pos)
        {
            List<string> list = Strings(name);
            return pos < list.Count ? list[(int)pos] : null;
        }
    }

    /// <summary>A gateway's symbol translation: source name, bid and ask markups, and the symbol it maps to.</summary>
    public class CIMTConGatewayTranslate : MTHolder
    {
        public string Source() => Get<string>();
        public MTRetCode Source(string value) => Set(value);
        public int BidMarkup() => Get<int>();
        public MTRetCode BidMarkup(int value) => Set(value);
        public int AskMarkup() => Get<int>();
        public MTRetCode AskMarkup(int value) => Set(value);
        public string Symbol() => Get<string>();
        public MTRetCode Symbol(string value) => Set(value);
    }

    /// <summary>
    /// A gateway parameter: a name, a type and one value. The typed setters store the value and
    /// its type; the typed getters read that one value converted; Value() reads it as text.
    /// </summary>
    public class CIMTConParam : MTHolder
    {
        /// <summary>The value's type; 0 means none was set.</summary>
        public enum ParamType : uint
        {
            PARAM_STRING = 1,
            PARAM_PASSWORD = 2,
            PARAM_INT = 3,
            PARAM_DATETIME = 4,
            PARAM_DOUBLE = 5,
            PARAM_GROUPS = 6
        }

        public string Name() => Get<string>();
        public MTRetCode Name(string value) => Set(value);
        public ParamType Type() => Get<ParamType>();
        public MTRetCode Type(ParamType value) => Set(value);

        /// <summary>The value as text, whatever its type (how a password is read); the setter keeps the type.</summary>
        public string Value() => V<string>("Value");
        public MTRetCode Value(string value) => V("Value", value);
        public string ValueString() => V<string>("Value");
        public MTRetCode ValueString(string value) => Typed(value, ParamType.PARAM_STRING);
        public long ValueInt() => V<long>("Value");
        public MTRetCode ValueInt(long value) => Typed(value, ParamType.PARAM_INT);
        /// <summary>Seconds since 1970.</summary>
        public long ValueDatetime() => V<long>("Value");
        public MTRetCode ValueDatetime(long value) => Typed(value, ParamType.PARAM_DATETIME);
        public double ValueFloat() => V<double>("Value");
        public MTRetCode ValueFloat(double value) => Typed(value, ParamType.PARAM_DOUBLE);
        /// <summary>A group mask, e.g. "demo\*,!demo\test".</summary>
        public string ValueGroups() => V<string>("Value");
        public MTRetCode ValueGroups(string value) => Typed(value, ParamType.PARAM_GROUPS);

        MTRetCode Typed(object value, ParamType type)
        {
            V("Type", type);
            return V("Value", value);
        }
    }

    /// <summary>A network server of the platform, looked up by Id.</summary>
    public class CIMTConServer : MTHolder
    {
        public ulong Id() => Get<ulong>();
        public MTRetCode Id(ulong value) => Set(value);
        public string Name() => Get<string>();
        public MTRetCode Name(string value) => Set(value);
        public string Address() => Get<string>();
        public MTRetCode Address(string value) => Set(value);
        /// <summary>The processor's description.</summary>
        public string CPU() => Get<string>();
        public MTRetCode CPU(string value) => Set(value);
        /// <summary>Number of processors.</summary>
        public uint CPUTotal() => Get<uint>();
        public MTRetCode CPUTotal(uint value) => Set(value);
        /// <summary>Usage limits in percent.</summary>
        public uint CPUUsageMax() => Get<uint>();
        public MTRetCode CPUUsageMax(uint value) => Set(value);
        public uint CPUUsageCritical() => Get<uint>();
        public MTRetCode CPUUsageCritical(uint value) => Set(value);
    }

    /// <summary>One server log record; the callers read it with field syntax.</summary>
    public class MTLogRecord
    {
        /// <summary>Seconds since 1970.</summary>
        public long datetime;
        public EnMTLogCode code;
        public string source;
        public string message;

        internal MTLogRecord Copy() { return (MTLogRecord)MemberwiseClone(); }
    }

    public enum EnMTLogCode
    {
        MTLogOK = 0,
        MTLogErr = 1
    }

    public enum EnMTLogType
    {
        EMTLog_Manager = 0
    }

    public enum EnMTLogRequestMode
    {
        MODE_FIRST = 0
    }
}

namespace MetaQuotes.MT5ManagerAPI
{
    public static partial class StandInServer
    {
        /// <summary>Routes, keyed by name.</summary>
        public static readonly List<CIMTConRoute> Routes = new List<CIMTConRoute>();
        /// <summary>Gateways, keyed by name.</summary>
        public static readonly List<CIMTConGateway> Gateways = new List<CIMTConGateway>();
        /// <summary>Network servers, keyed by Id.</summary>
        public static readonly List<CIMTConServer> NetServers = new List<CIMTConServer>();
        /// <summary>Server log records in the order they were written.</summary>
        public static readonly List<MTLogRecord> Logs = new List<MTLogRecord>();

        internal static CIMTConServer FindNetServer(ulong id)
        {
            return NetServers.Find(s => s.V<ulong>("Id") == id);
        }
    }

    public abstract partial class MTSession
    {
        // Routes

        public CIMTConRoute RouteCreate() { return new CIMTConRoute(); }
        public CIMTConCondition RouteConditionCreate() { return new CIMTConCondition(); }
        public CIMTConRouteDealer RouteDealerCreate() { return new CIMTConRouteDealer(); }

        public uint RouteTotal()
        {
            lock (StandInServer.Sync)
                return (uint)StandInServer.Routes.Count;
        }

        public MTRetCode RouteNext(uint pos, CIMTConRoute route)
        {
            return StandInServer.CopyAt(StandInServer.Routes, pos, route);
        }

        /// <summary>Copies the route of that name into route; not found when there is none.</summary>
        public MTRetCode RouteGet(string name, CIMTConRoute route)
        {
            return StandInServer.CopyFound(StandInServer.Routes, r => r.V<string>("Name") == name, route);
        }

        /// <summary>Stores a copy of the route, replacing the one of the same name or adding it at the end.</summary>
        public MTRetCode RouteUpdate(CIMTConRoute route)
        {
            if (route == null || string.IsNullOrEmpty(route.Name()))
                return MTRetCode.MT_RET_ERR_PARAMS;
            return StandInServer.Replace(StandInServer.Routes, r => r.V<string>("Name") == route.Name(), route);
        }

        /// <summary>Removes the route of that name; not found when there is none.</summary>
        public MTRetCode RouteDelete(string name)
        {
            lock (StandInServer.Sync)
                return StandInServer.Routes.RemoveAll(r => r.V<string>("Name") == name) > 0 ? MTRetCode.MT_RET_OK : MTRetCode.MT_RET_ERR_NOTFOUND;
        }

        // Gateways

        public CIMTConGateway GatewayCreate() { return new CIMTConGateway(); }
        public CIMTConParam GatewayParamCreate() { return new CIMTConParam(); }
        public CIMTConGatewayTranslate GatewayTranslateCreate() { return new CIMTConGatewayTranslate(); }

        public uint GatewayTotal()
        {
            lock (StandInServer.Sync)
                return (uint)StandInServer.Gateways.Count;
        }

        public MTRetCode GatewayNext(uint pos, CIMTConGateway gateway)
        {
            return StandInServer.CopyAt(StandInServer.Gateways, pos, gateway);
        }

        /// <summary>Copies the gateway of that name into gateway; not found when there is none.</summary>
        public MTRetCode GatewayGet(string name, CIMTConGateway gateway)
        {
            return StandInServer.CopyFound(StandInServer.Gateways, g => g.V<string>("Name") == name, gateway);
        }

        /// <summary>Stores a copy of the gateway, replacing the one of the same name or adding it at the end.</summary>
        public MTRetCode GatewayUpdate(CIMTConGateway gateway)
        {
            if (gateway == null || string.IsNullOrEmpty(gateway.Name()))
                return MTRetCode.MT_RET_ERR_PARAMS;
            return StandInServer.Replace(StandInServer.Gateways, g => g.V<string>("Name") == gateway.Name(), gateway);
        }

        // Network servers

        public CIMTConServer NetServerCreate() { return new CIMTConServer(); }

        public uint NetServerTotal()
        {
            lock (StandInServer.Sync)
                return (uint)StandInServer.NetServers.Count;
        }

        public MTRetCode NetServerNext(uint pos, CIMTConServer server)
        {
            return StandInServer.CopyAt(StandInServer.NetServers, pos, server);
        }

        /// <summary>Copies the network server with that Id into server; not found when there is none.</summary>
        public MTRetCode NetServerGet(ulong id, CIMTConServer server)
        {
            return StandInServer.CopyFound(StandInServer.NetServers, s => s.V<ulong>("Id") == id, server);
        }

        /// <summary>
        /// Restarts the network server with that Id: as on a real restart every open session is
        /// dropped and must connect again. Not found when there is no such server.
        /// </summary>
        public MTRetCode NetServerRestart(ulong id)
        {
            lock (StandInServer.Sync)
                if (StandInServer.FindNetServer(id) == null)
                    return MTRetCode.MT_RET_ERR_NOTFOUND;
            StandInServer.DropConnections();
            return MTRetCode.MT_RET_OK;
        }

        // Server log

        /// <summary>Appends a record at the server time, with this session's login as its source.</summary>
        public MTRetCode LoggerOut(EnMTLogCode code, string message)
        {
            MTLogRecord record = new MTLogRecord();
            record.datetime = StandInServer.TimeNow();
            record.code = code;
            record.source = Login != 0 ? Login.ToString() : "";
            record.message = message ?? "";
            lock (StandInServer.Sync)
                StandInServer.Logs.Add(record);
            return MTRetCode.MT_RET_OK;
        }

        /// <summary>Journals a change this session made to an account, when it took effect; returns rc.</summary>
        internal MTRetCode Journal(MTRetCode rc, ulong login, string change)
        {
            if (rc == MTRetCode.MT_RET_OK)
                LoggerOut(EnMTLogCode.MTLogOK, login + ": " + change);
            return rc;
        }

        /// <summary>
        /// Copies of the stored records with from &lt;= datetime &lt;= to whose message contains
        /// filter (any message when filter is empty), oldest first as stored. The store keeps one
        /// log for the process, so mode and type do not narrow the result; a server Id that is
        /// not a network server gives not found and no records. Never null.
        /// </summary>
        public MTLogRecord[] LoggerServerRequest(ulong server, EnMTLogRequestMode mode, EnMTLogType type, long from, long to, string filter, out MTRetCode res)
        {
            List<MTLogRecord> found = new List<MTLogRecord>();
            lock (StandInServer.Sync)
            {
                if (StandInServer.FindNetServer(server) == null)
                {
                    res = MTRetCode.MT_RET_ERR_NOTFOUND;
                    return found.ToArray();
                }
                foreach (MTLogRecord record in StandInServer.Logs)
                {
                    if (record.datetime < from || record.datetime > to)
                        continue;
                    if (!string.IsNullOrEmpty(filter) && (record.message ?? "").IndexOf(filter, StringComparison.Ordinal) < 0)
                        continue;
                    found.Add(record.Copy());
                }
            }
            res = MTRetCode.MT_RET_OK;
            return found.ToArray();
        }
    }
}
