// Stand-in for the trading server's client API (not the vendor's code): groups, their symbols and commissions, and managers.
using System;
using System.Collections.Generic;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;

namespace MetaQuotes.MT5CommonAPI
{
    /// <summary>A group: its settings, its symbol rules (keyed by path) and its commissions.</summary>
    public class CIMTConGroup : MTHolder
    {
        /// <summary>Margin modes by number: 0 retail netting (the default), 1 exchange, 2 retail hedging.</summary>
        public enum EnMarginMode : uint
        {
        }

        public enum EnStopOutMode : uint
        {
            STOPOUT_PERCENT = 0,
            STOPOUT_MONEY = 1
        }

        /// <summary>
        /// Bits: 1, 2, 4 and 16 are base flags that every value the code writes carries;
        /// 64 compensates a negative balance, 128 hedges positions, 2048 lets credit be withdrawn.
        /// The names stand for the same combinations as the raw values the code writes beside them:
        /// 87 = base + compensate, 215 = base + hedge + compensate, 2199 = base + hedge + withdraw
        /// credit, 2263 = base + hedge + compensate + withdraw credit.
        /// </summary>
        [Flags]
        public enum EnTradeFlags : ulong
        {
            TRADEFLAG_NEGBALANCE = 87,
            TRADEFLAG_NETTING = 128,
            TRADEFLAG_WITHOUT_TRANSFERS = 2199,
            TRADEFLAG_ALL = 2263
        }

        const string SymbolList = "SymbolList";
        const string CommissionList = "CommissionList";

        public string Group() => Get<string>();
        public MTRetCode Group(string value) => Set(value);
        // The library only reads these four; the setters let a test seed a template group.
        public string Currency() => Get<string>();
        public MTRetCode Currency(string value) => Set(value);
        public uint CurrencyDigits() => Get<uint>();
        public MTRetCode CurrencyDigits(uint value) => Set(value);
        public string Company() => Get<string>();
        public MTRetCode Company(string value) => Set(value);
        public ulong Server() => Get<ulong>();
        public MTRetCode Server(ulong value) => Set(value);

        public EnMarginMode MarginMode() => Get<EnMarginMode>();
        public MTRetCode MarginMode(EnMarginMode value) => Set(value);
        public EnStopOutMode MarginSOMode() => Get<EnStopOutMode>();
        public MTRetCode MarginSOMode(EnStopOutMode value) => Set(value);
        public double MarginCall() => Get<double>();
        public MTRetCode MarginCall(double value) => Set(value);
        public double MarginStopOut() => Get<double>();
        public MTRetCode MarginStopOut(double value) => Set(value);
        public uint MarginFreeMode() => Get<uint>();
        public MTRetCode MarginFreeMode(uint value) => Set(value);
        public uint MarginFreeProfitMode() => Get<uint>();
        public MTRetCode MarginFreeProfitMode(uint value) => Set(value);
        public EnTradeFlags TradeFlags() => Get<EnTradeFlags>();
        public MTRetCode TradeFlags(EnTradeFlags value) => Set(value);

        /// <summary>Adds a copy of a symbol rule; a group holds one rule per path (case ignored), and a rule needs a path.</summary>
        public MTRetCode SymbolAdd(CIMTConGroupSymbol symbol)
        {
            if (symbol == null || string.IsNullOrEmpty(symbol.Path()))
                return MTRetCode.MT_RET_ERR_PARAMS;
            if (FindSymbol(symbol.Path()) >= 0)
                return MTRetCode.MT_RET_ERROR;
            return ItemAdd(SymbolList, symbol);
        }

        public MTRetCode SymbolUpdate(uint pos, CIMTConGroupSymbol symbol) => ItemUpdate(SymbolList, pos, symbol);
        public MTRetCode SymbolNext(uint pos, CIMTConGroupSymbol symbol) => ItemNext(SymbolList, pos, symbol);
        public MTRetCode SymbolDelete(uint pos) => ItemDelete<CIMTConGroupSymbol>(SymbolList, pos);
        public uint SymbolTotal() => ItemTotal<CIMTConGroupSymbol>(SymbolList);

        /// <summary>Copies the rule for a path (case ignored) into symbol, or returns not found.</summary>
        public MTRetCode SymbolGet(string path, CIMTConGroupSymbol symbol)
        {
            int pos = FindSymbol(path);
            if (pos < 0)
                return MTRetCode.MT_RET_ERR_NOTFOUND;
            return ItemNext(SymbolList, (uint)pos, symbol);
        }

        public MTRetCode SymbolClear()
        {
            Items<CIMTConGroupSymbol>(SymbolList).Clear();
            return MTRetCode.MT_RET_OK;
        }

        /// <summary>Adds a copy of a commission; a commission needs a name (the edits find it by name).</summary>
        public MTRetCode CommissionAdd(CIMTConCommission commission)
        {
            if (commission == null || string.IsNullOrEmpty(commission.Name()))
                return MTRetCode.MT_RET_ERR_PARAMS;
            return ItemAdd(CommissionList, commission);
        }
        public MTRetCode CommissionUpdate(uint pos, CIMTConCommission commission) => ItemUpdate(CommissionList, pos, commission);
        public MTRetCode CommissionNext(uint pos, CIMTConCommission commission) => ItemNext(CommissionList, pos, commission);
        public MTRetCode CommissionDelete(uint pos) => ItemDelete<CIMTConCommission>(CommissionList, pos);
        public uint CommissionTotal() => ItemTotal<CIMTConCommission>(CommissionList);

        /// <summary>Copies the first commission with that name (case ignored) into commission, or returns not found.</summary>
        public MTRetCode CommissionGet(string name, CIMTConCommission commission)
        {
            List<CIMTConCommission> list = Items<CIMTConCommission>(CommissionList);
            int pos = list.FindIndex(c => string.Equals(c.Name(), name, StringComparison.OrdinalIgnoreCase));
            if (pos < 0)
                return MTRetCode.MT_RET_ERR_NOTFOUND;
            return ItemNext(CommissionList, (uint)pos, commission);
        }

        int FindSymbol(string path)
        {
            return Items<CIMTConGroupSymbol>(SymbolList).FindIndex(s => string.Equals(s.Path(), path, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>A group's rule for one symbol path.</summary>
    public class CIMTConGroupSymbol : MTHolder
    {
        public string Path() => Get<string>();
        public MTRetCode Path(string value) => Set(value);
        public CIMTConSymbol.EnTradeMode TradeMode() => Get<CIMTConSymbol.EnTradeMode>();
        public MTRetCode TradeMode(CIMTConSymbol.EnTradeMode value) => Set(value);
        public CIMTConSymbol.EnExecutionMode ExecMode() => Get<CIMTConSymbol.EnExecutionMode>();
        public MTRetCode ExecMode(CIMTConSymbol.EnExecutionMode value) => Set(value);
        public CIMTConSymbol.EnFillingFlags FillFlags() => Get<CIMTConSymbol.EnFillingFlags>();
        public MTRetCode FillFlags(CIMTConSymbol.EnFillingFlags value) => Set(value);
        public CIMTConSymbol.EnExpirationFlags ExpirFlags() => Get<CIMTConSymbol.EnExpirationFlags>();
        public MTRetCode ExpirFlags(CIMTConSymbol.EnExpirationFlags value) => Set(value);
        public CIMTConSymbol.EnOrderFlags OrderFlags() => Get<CIMTConSymbol.EnOrderFlags>();
        public MTRetCode OrderFlags(CIMTConSymbol.EnOrderFlags value) => Set(value);
        public uint PermissionsFlags() => Get<uint>();
        public MTRetCode BookDepthLimit(uint value) => Set(value);

        public int SpreadDiff() => Get<int>();
        public MTRetCode SpreadDiff(int value) => Set(value);
        public int SpreadDiffBalance() => Get<int>();
        public MTRetCode SpreadDiffBalance(int value) => Set(value);
        public int StopsLevel() => Get<int>();
        public MTRetCode StopsLevel(int value) => Set(value);
        public int FreezeLevel() => Get<int>();
        public MTRetCode FreezeLevel(int value) => Set(value);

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
        public MTRetCode MarginLimit(double value) => Set(value);
        public double MarginRateCurrency() => Get<double>();
        public MTRetCode MarginRateCurrency(double value) => Set(value);
        public double MarginRateLiquidity() => Get<double>();
        public MTRetCode MarginRateLiquidity(double value) => Set(value);
        public double MarginRateInitial(uint pos) => GetAt<double>(pos);
        public MTRetCode MarginRateInitial(uint pos, double value) => SetAt(pos, value);
        public double MarginRateMaintenance(uint pos) => GetAt<double>(pos);
        public MTRetCode MarginRateMaintenance(uint pos, double value) => SetAt(pos, value);

        public CIMTConSymbol.EnSwapMode SwapMode() => Get<CIMTConSymbol.EnSwapMode>();
        public MTRetCode SwapMode(CIMTConSymbol.EnSwapMode value) => Set(value);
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
        public int SwapYearDays() => Get<int>();
        public MTRetCode SwapYearDays(int value) => Set(value);

        // The XxxDefault calls put a setting back to its default: the value is dropped and reads as unset.
        public MTRetCode REFlagsDefault() => V("REFlags", null);
        public MTRetCode RETimeoutDefault() => V("RETimeout", null);
        public MTRetCode Swap3DayDefault() => V("Swap3Day", null);
        public MTRetCode SwapYearDaysDefault() => V("SwapYearDays", null);
    }

    /// <summary>A group commission with its tiers.</summary>
    public class CIMTConCommission : MTHolder
    {
        const string TierList = "TierList";

        public string Name() => Get<string>();
        public MTRetCode Name(string value) => Set(value);
        public string Description() => Get<string>();
        public MTRetCode Description(string value) => Set(value);
        public string Path() => Get<string>();
        public MTRetCode Path(string value) => Set(value);
        public uint Mode() => Get<uint>();
        public MTRetCode Mode(uint value) => Set(value);
        public uint RangeMode() => Get<uint>();
        public MTRetCode RangeMode(uint value) => Set(value);
        public uint ChargeMode() => Get<uint>();
        public uint ActionMode() => Get<uint>();
        public MTRetCode ActionMode(uint value) => Set(value);
        public uint EntryMode() => Get<uint>();
        public MTRetCode EntryMode(uint value) => Set(value);
        public uint ProfitMode() => Get<uint>();
        public MTRetCode ProfitMode(uint value) => Set(value);
        public string TurnoverCurrency() => Get<string>();
        public MTRetCode TurnoverCurrency(string value) => Set(value);

        public MTRetCode TierAdd(CIMTConCommTier tier) => ItemAdd(TierList, tier);
        public MTRetCode TierNext(uint pos, CIMTConCommTier tier) => ItemNext(TierList, pos, tier);
        public MTRetCode TierDelete(uint pos) => ItemDelete<CIMTConCommTier>(TierList, pos);
        public uint TierTotal() => ItemTotal<CIMTConCommTier>(TierList);
    }

    /// <summary>One range of a commission.</summary>
    public class CIMTConCommTier : MTHolder
    {
        public uint Mode() => Get<uint>();
        public MTRetCode Mode(uint value) => Set(value);
        public uint Type() => Get<uint>();
        public MTRetCode Type(uint value) => Set(value);
        public double Value() => Get<double>();
        public MTRetCode Value(double value) => Set(value);
        public double Minimal() => Get<double>();
        public MTRetCode Minimal(double value) => Set(value);
        public double Maximal() => Get<double>();
        public MTRetCode Maximal(double value) => Set(value);
        public double RangeFrom() => Get<double>();
        public MTRetCode RangeFrom(double value) => Set(value);
        public double RangeTo() => Get<double>();
        public MTRetCode RangeTo(double value) => Set(value);
        public string Currency() => Get<string>();
        public MTRetCode Currency(string value) => Set(value);
    }

    /// <summary>A manager: its login, the server it belongs to, its group masks and its rights.</summary>
    public class CIMTConManager : MTHolder
    {
        /// <summary>Rights are kept by number; StructNxLib.EN_MANAGER_RIGHT gives the numbers.</summary>
        public enum EnManagerRights : uint
        {
        }

        public enum EnManagerRightFlags : uint
        {
            RIGHT_FLAGS_GRANTED = 1
        }

        const string GroupList = "GroupList";

        public ulong Login() => Get<ulong>();
        public MTRetCode Login(ulong value) => Set(value);

        /// <summary>A right's flag; a right never set reads as 0 (not granted).</summary>
        public EnManagerRightFlags Right(EnManagerRights right) => GetAt<EnManagerRightFlags>((uint)right);
        public MTRetCode Right(EnManagerRights right, EnManagerRightFlags flags) => SetAt((uint)right, flags);

        public MTRetCode GroupAdd(string group)
        {
            if (string.IsNullOrEmpty(group))
                return MTRetCode.MT_RET_ERR_PARAMS;
            GroupNames().Add(group);
            return MTRetCode.MT_RET_OK;
        }

        /// <summary>The group at a position, or null past the end.</summary>
        public string GroupNext(uint pos)
        {
            List<string> groups = GroupNames();
            return pos < groups.Count ? groups[(int)pos] : null;
        }

        public MTRetCode GroupDelete(uint pos)
        {
            List<string> groups = GroupNames();
            if (pos >= groups.Count)
                return MTRetCode.MT_RET_ERR_NOTFOUND;
            groups.RemoveAt((int)pos);
            return MTRetCode.MT_RET_OK;
        }

        public uint GroupTotal() => (uint)GroupNames().Count;

        List<string> GroupNames()
        {
            List<string> groups = V<List<string>>(GroupList);
            if (groups == null)
                V(GroupList, groups = new List<string>());
            return groups;
        }
    }
}

namespace MetaQuotes.MT5ManagerAPI
{
    public static partial class StandInServer
    {
        /// <summary>Groups, one per name (case ignored).</summary>
        public static readonly List<CIMTConGroup> Groups = new List<CIMTConGroup>();

        /// <summary>Managers, one per login.</summary>
        public static readonly List<CIMTConManager> Managers = new List<CIMTConManager>();

        internal static int FindGroup(string name)
        {
            return Groups.FindIndex(g => string.Equals(g.Group(), name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public abstract partial class MTSession
    {
        public CIMTConGroup GroupCreate() { return new CIMTConGroup(); }
        public CIMTConGroupSymbol GroupSymbolCreate() { return new CIMTConGroupSymbol(); }
        public CIMTConCommission GroupCommissionCreate() { return new CIMTConCommission(); }
        public CIMTConCommTier GroupTierCreate() { return new CIMTConCommTier(); }

        public uint GroupTotal()
        {
            lock (StandInServer.Sync)
                return (uint)StandInServer.Groups.Count;
        }

        /// <summary>Copies the group at a position into group.</summary>
        public MTRetCode GroupNext(uint pos, CIMTConGroup group)
        {
            return StandInServer.CopyAt(StandInServer.Groups, pos, group);
        }

        /// <summary>Copies the group with that name (case ignored) into group.</summary>
        public MTRetCode GroupGet(string name, CIMTConGroup group)
        {
            return StandInServer.CopyFound(StandInServer.Groups, g => string.Equals(g.Group(), name, StringComparison.OrdinalIgnoreCase), group);
        }

        /// <summary>The same as GroupGet: there is one store, so asking the server and reading the copy agree.</summary>
        public MTRetCode GroupRequest(string name, CIMTConGroup group)
        {
            return GroupGet(name, group);
        }

        /// <summary>Stores a copy of the group, replacing the one with the same name or adding it at the end.</summary>
        public MTRetCode GroupUpdate(CIMTConGroup group)
        {
            if (group == null || string.IsNullOrEmpty(group.Group()))
                return MTRetCode.MT_RET_ERR_PARAMS;
            return StandInServer.Replace(StandInServer.Groups, g => string.Equals(g.Group(), group.Group(), StringComparison.OrdinalIgnoreCase), group);
        }

        public MTRetCode GroupDelete(string name)
        {
            lock (StandInServer.Sync)
            {
                int pos = StandInServer.FindGroup(name);
                if (pos < 0)
                    return MTRetCode.MT_RET_ERR_NOTFOUND;
                // A group that still holds accounts is kept, so no account is left without its group.
                if (StandInServer.Users.Exists(u => string.Equals(u.Group(), name, StringComparison.OrdinalIgnoreCase)))
                    return MTRetCode.MT_RET_ERROR;
                StandInServer.Groups.RemoveAt(pos);
                return MTRetCode.MT_RET_OK;
            }
        }

        public CIMTConManager ManagerCreate() { return new CIMTConManager(); }

        public uint ManagerTotal()
        {
            lock (StandInServer.Sync)
                return (uint)StandInServer.Managers.Count;
        }

        /// <summary>Copies the manager at a position into manager.</summary>
        public MTRetCode ManagerNext(uint pos, CIMTConManager manager)
        {
            return StandInServer.CopyAt(StandInServer.Managers, pos, manager);
        }

        /// <summary>Copies the manager with that login into manager.</summary>
        public MTRetCode ManagerGet(ulong login, CIMTConManager manager)
        {
            return StandInServer.CopyFound(StandInServer.Managers, m => m.Login() == login, manager);
        }

        /// <summary>Stores a copy of the manager, replacing the one with the same login or adding it at the end.</summary>
        public MTRetCode ManagerUpdate(CIMTConManager manager)
        {
            if (manager == null || manager.Login() == 0)
                return MTRetCode.MT_RET_ERR_PARAMS;
            return StandInServer.Replace(StandInServer.Managers, m => m.Login() == manager.Login(), manager);
        }

        /// <summary>Removes the manager at a position.</summary>
        public MTRetCode ManagerDelete(uint pos)
        {
            lock (StandInServer.Sync)
            {
                if (pos >= StandInServer.Managers.Count)
                    return MTRetCode.MT_RET_ERR_NOTFOUND;
                StandInServer.Managers.RemoveAt((int)pos);
                return MTRetCode.MT_RET_OK;
            }
        }
    }
}
