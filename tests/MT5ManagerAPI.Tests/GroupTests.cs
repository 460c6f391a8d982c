using System;
using System.Collections.Generic;
using System.Linq;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using StructNxLib;
using StructNxLib.Common;
using Xunit;

namespace MT5ManagerAPI.Tests
{
    /// <summary>Groups, their symbols and commissions; managers.</summary>
    public class GroupTests
    {
        /// <summary>
        /// Name of the group that new groups are copied from. It also stays in the group list.
        /// </summary>
        const string Template = "i7\\template";
        /// <summary>
        /// Full symbol paths. The readers return this spelling even when a request gives a path in
        /// lower case.
        /// </summary>
        const string EurUsd = "I7\\Forex\\I7EURUSD", GbpUsd = "I7\\Forex\\I7GBPUSD", UsdJpy = "I7\\Forex\\I7USDJPY";
        const ENABLE_DISABLE On = ENABLE_DISABLE.ENABLE, Off = ENABLE_DISABLE.DISABLE;
        /// <summary>
        /// Margin modes cast from their numbers. GET_ADM_GROUPS_ALL shows Hedge as "Hedged" and
        /// Exchange as "Netting".
        /// </summary>
        const CIMTConGroup.EnMarginMode Exchange = (CIMTConGroup.EnMarginMode)1, Hedge = (CIMTConGroup.EnMarginMode)2;

        static MT5ManagerAPI Api { get { return TestServer.Api; } }

        /// <summary>The template group that new groups are copied from: the library can't make one from nothing.</summary>
        static void SeedTemplate()
        {
            lock (StandInServer.Sync)
            {
                if (StandInServer.Groups.Exists(g => g.Group() == Template))
                    return;
                // Currency, digits, company and server 1 are what copies inherit: a created group
                // reads USD, 2 digits, I7 Broker and the server named Main Trade Server.
                CIMTConGroup group = new CIMTConGroup();
                group.Group(Template);
                group.Currency("USD");
                group.CurrencyDigits(2);
                group.Company("I7 Broker");
                group.Server(1);
                CIMTConGroupSymbol symbol = new CIMTConGroupSymbol();
                // The template's one symbol is not carried into copies; a new group lists only the
                // paths it was written with.
                symbol.Path("I7\\Old\\I7OLD");
                group.SymbolAdd(symbol);
                StandInServer.Groups.Add(group);
            }
        }

        /// <summary>A template manager, seeded once (ADD_ADM_MANAGER copies a stored manager).</summary>
        static void SeedManager(ulong login, params string[] groups)
        {
            // Returns without changes when the login is already stored, so a manager keeps the
            // groups of its first seeding.
            lock (StandInServer.Sync)
                if (StandInServer.Managers.Exists(m => m.Login() == login))
                    return;
            TestServer.AddManager(login, "I7#Pass" + login, groups);
        }

        static MTM_GRP_SYMBOL_INFO Symbol(string path, int spread)
        {
            // Volume limits run from 100 to 1000000 in steps of 100. Initial rates 1 to 8 and
            // maintenance rates 11 to 18 follow the MK, LM, ST, SL order, buy before sell, so a
            // read-back can be checked as two ordered arrays.
            return new MTM_GRP_SYMBOL_INFO
            {
                Symbol = path, SpreadDiff = spread, VolMin = 100, VolMax = 1000000, VolStep = 100,
                fillFlag = new List<EnFillingFlags> { EnFillingFlags.ORDER_FILL_IOC, EnFillingFlags.ORDER_FILL_RETURN },
                expireFlags = new List<EnExpirationFlags> { EnExpirationFlags.TIME_DAY, EnExpirationFlags.TIME_SPECIFIED },
                ordFlag = new List<EnOrderFlags> { EnOrderFlags.ORDER_FLAG_MARKET, EnOrderFlags.ORDER_FLAG_LIMIT, EnOrderFlags.ORDER_FLAG_STOP },
                INITIAL_MK_B = 1, INITIAL_MK_S = 2, INITIAL_LM_B = 3, INITIAL_LM_S = 4, INITIAL_ST_B = 5, INITIAL_ST_S = 6, INITIAL_SL_B = 7, INITIAL_SL_S = 8,
                MAINTAIN_MK_B = 11, MAINTAIN_MK_S = 12, MAINTAIN_LM_B = 13, MAINTAIN_LM_S = 14, MAINTAIN_ST_B = 15, MAINTAIN_ST_S = 16, MAINTAIN_SL_B = 17, MAINTAIN_SL_S = 18
            };
        }

        static MTM_GRP_ADD GroupAdd(string name, params string[] paths)
        {
            // The template is seeded first, because a write whose template is missing fails.
            SeedTemplate();
            // Hedge mode, money stop-out, margin call 80 and stop-out 40, all three trade flags
            // on, and a spread of 3 on every path.
            return new MTM_GRP_ADD
            {
                Group = name, GroupRef = Template, MarginMode = Hedge, SoMode = CIMTConGroup.EnStopOutMode.STOPOUT_MONEY,
                Margin = 80, StopOut = 40, WD_CREDIT = On, CO_NEG_BALANCE = On, SO_HEDGED = On, oMarginFreeMode = 1,
                lstSymbols = paths.Select(p => Symbol(p, 3)).ToList()
            };
        }

        /// <summary>
        /// Reads one group through the shared session. An unknown group gives a brief whose Group
        /// is null.
        /// </summary>
        static MTM_GRP_BRIEF Brief(string group) { return Api.GET_ADM_GROUPS_BRF(TestServer.Index, group); }

        /// <summary>
        /// Single fails when the path is missing from the group or listed twice.
        /// </summary>
        static MTM_GRP_SYMBOL_INFO BriefSymbol(string group, string path) { return Brief(group).lstSymbols.Single(s => s.Symbol == path); }

        /// <summary>
        /// Sorted, so that comparisons do not depend on the order in which symbols are stored.
        /// </summary>
        static string[] Paths(string group) { return Brief(group).lstSymbols.Select(s => s.Symbol).OrderBy(p => p).ToArray(); }

        /// <summary>
        /// The three flags in the order the tests write them: withdraw credit, compensate negative
        /// balance, hedged.
        /// </summary>
        static (ENABLE_DISABLE, ENABLE_DISABLE, ENABLE_DISABLE) Flags(string group)
        {
            MTM_GRP_BRIEF brief = Brief(group);
            return (brief.WD_CREDIT, brief.CO_NEG_BALANCE, brief.SO_HEDGED);
        }

        [Fact]
        public void AddEditGroupCopiesTheTemplateUnderTheNewNameWithItsSettingsAndSymbols()
        {
            Assert.True(Api.ADD_EDIT_ADM_GROUP(GroupAdd("i7\\create", EurUsd, GbpUsd)).Result);

            MTM_GRP_BRIEF brief = Brief("i7\\create");
            // The name is the requested one; currency, company, digits and server come from the
            // template.
            Assert.Equal(("i7\\create", "USD", "I7 Broker", "Main Trade Server", 2), (brief.Group, brief.Currency, brief.Company, brief.Server, brief.Digit));
            // oMarginFreeMode comes back unsigned, so 1u is expected.
            Assert.Equal((Hedge, CIMTConGroup.EnStopOutMode.STOPOUT_MONEY, 80.0, 40.0, 1u), (brief.MarginMode, brief.SoMode, brief.Margin, brief.StopOut, brief.oMarginFreeMode));
            Assert.Equal((On, On, On), Flags("i7\\create"));
            Assert.Equal(new[] { EurUsd, GbpUsd }, Paths("i7\\create"));
            MTM_GRP_SYMBOL_INFO eur = BriefSymbol("i7\\create", EurUsd);
            Assert.Equal((3, 100L, 1000000L, 100L), (eur.SpreadDiff, eur.VolMin, eur.VolMax, eur.VolStep));
            // Order flags keep their written order. Filling and expiration flags are checked only
            // for membership.
            Assert.Equal(new[] { EnOrderFlags.ORDER_FLAG_MARKET, EnOrderFlags.ORDER_FLAG_LIMIT, EnOrderFlags.ORDER_FLAG_STOP }, eur.ordFlag);
            Assert.Contains(EnFillingFlags.ORDER_FILL_RETURN, eur.fillFlag);
            Assert.Contains(EnFillingFlags.ORDER_FILL_IOC, eur.fillFlag);
            Assert.Contains(EnExpirationFlags.TIME_DAY, eur.expireFlags);
            Assert.Contains(EnExpirationFlags.TIME_SPECIFIED, eur.expireFlags);
            // FOK and GTC were not requested, so they must not appear.
            Assert.DoesNotContain(EnFillingFlags.ORDER_FILL_FOK, eur.fillFlag);
            Assert.DoesNotContain(EnExpirationFlags.TIME_GTC, eur.expireFlags);
            // Copying leaves the template group in place.
            Assert.Contains("i7\\template", Api.GET_ADM_GROUPS(TestServer.Index).lstGroups);

            MTM_GRP_ADD unknown = GroupAdd("i7\\create2", EurUsd);
            unknown.GroupRef = "i7\\nosuchtemplate";
            // An unknown template makes the write fail, and so does an empty symbol list. Neither
            // creates a group.
            Assert.False(Api.ADD_EDIT_ADM_GROUP(unknown).Result);
            Assert.False(Api.ADD_EDIT_ADM_GROUP(GroupAdd("i7\\create3")).Result);
            Assert.DoesNotContain("i7\\create2", Api.GET_ADM_GROUPS(TestServer.Index).lstGroups);
            Assert.DoesNotContain("i7\\create3", Api.GET_ADM_GROUPS(TestServer.Index).lstGroups);

            // A symbol the server refuses (no path) leaves the group unwritten.
            MTM_GRP_ADD fokGtc = GroupAdd("i20\\fokgtc", EurUsd, "");
            Assert.False(Api.ADD_EDIT_ADM_GROUP(fokGtc).Result);
            Assert.DoesNotContain("i20\\fokgtc", Api.GET_ADM_GROUPS(TestServer.Index).lstGroups);
            // Removing the empty path makes the same request valid. Its one symbol is switched to
            // FOK filling and GTC expiry, the two flags left out above.
            fokGtc.lstSymbols.RemoveAt(1);
            fokGtc.lstSymbols[0].fillFlag = new List<EnFillingFlags> { EnFillingFlags.ORDER_FILL_FOK };
            fokGtc.lstSymbols[0].expireFlags = new List<EnExpirationFlags> { EnExpirationFlags.TIME_GTC };
            Assert.True(Api.ADD_EDIT_ADM_GROUP(fokGtc).Result);
            MTM_GRP_SYMBOL_INFO fok = BriefSymbol("i20\\fokgtc", EurUsd);
            // The flags written alone are read back alone.
            Assert.Equal((EnFillingFlags.ORDER_FILL_FOK, EnExpirationFlags.TIME_GTC), (fok.fillFlag[0], fok.expireFlags[0]));
        }

        [Fact]
        public void BothGroupWritersStoreEachTradeFlagChoiceThatTheBriefReadsBack()
        {
            // (withdraw credit, compensate negative balance, hedged), each unlike the one before it.
            var choices = new[] { (On, On, On), (On, Off, On), (Off, On, Off), (Off, On, On) };
            // Each choice differs from the one before it, so every write is seen to take effect.
            // The first pass creates the group and later passes overwrite it.
            foreach (var choice in choices)
            {
                MTM_GRP_ADD add = GroupAdd("i7\\flags", EurUsd);
                (add.WD_CREDIT, add.CO_NEG_BALANCE, add.SO_HEDGED) = choice;
                Assert.True(Api.ADD_EDIT_ADM_GROUP(add).Result);
                Assert.Equal(choice, Flags("i7\\flags"));
            }
            foreach (var choice in choices)
            {
                // This writer carries the same three flags and must store them too.
                MTM_GRP_SYMBOL_ADD edit = new MTM_GRP_SYMBOL_ADD { Group = "i7\\flags", lstSymbols = new List<MTM_GRP_SYMBOL_INFO> { Symbol(EurUsd, 3) } };
                (edit.WD_CREDIT, edit.CO_NEG_BALANCE, edit.SO_HEDGED) = choice;
                Assert.True(Api.ADD_EDIT_ADM_GROUP_SYMBOLS(edit).Result);
                Assert.Equal(choice, Flags("i7\\flags"));
            }
        }

        [Fact]
        public void AddEditGroupSymbolsAddsUpdatesAndRemovesSymbolsWithTheirMarginRates()
        {
            // The group starts with EurUsd and GbpUsd; the edit below brings EurUsd and UsdJpy.
            Assert.True(Api.ADD_EDIT_ADM_GROUP(GroupAdd("i7\\symbols", EurUsd, GbpUsd)).Result);
            MTM_GRP_SYMBOL_ADD edit = new MTM_GRP_SYMBOL_ADD
            {
                Group = "i7\\symbols", MarginMode = Exchange, SoMode = CIMTConGroup.EnStopOutMode.STOPOUT_PERCENT, Margin = 120, StopOut = 60,
                CO_NEG_BALANCE = On, lstSymbols = new List<MTM_GRP_SYMBOL_INFO> { Symbol(EurUsd, 7), Symbol(UsdJpy, 5) }
            };
            // The symbol edit replaces the whole list: GbpUsd is dropped, UsdJpy is added and
            // EurUsd's spread goes from 3 to 7. Margin mode, stop-out mode and levels change in
            // the same call.
            Assert.True(Api.ADD_EDIT_ADM_GROUP_SYMBOLS(edit).Result);

            MTM_GRP_BRIEF brief = Brief("i7\\symbols");
            Assert.Equal((Exchange, CIMTConGroup.EnStopOutMode.STOPOUT_PERCENT, 120.0, 60.0), (brief.MarginMode, brief.SoMode, brief.Margin, brief.StopOut));
            Assert.Equal(new[] { EurUsd, UsdJpy }, Paths("i7\\symbols"));
            MTM_GRP_SYMBOL_INFO eur = BriefSymbol("i7\\symbols", EurUsd);
            Assert.Equal(7, eur.SpreadDiff);
            // The rates written by Symbol come back in the same order.
            Assert.Equal(new double[] { 1, 2, 3, 4, 5, 6, 7, 8 }, new[] { eur.INITIAL_MK_B, eur.INITIAL_MK_S, eur.INITIAL_LM_B, eur.INITIAL_LM_S, eur.INITIAL_ST_B, eur.INITIAL_ST_S, eur.INITIAL_SL_B, eur.INITIAL_SL_S });
            Assert.Equal(new double[] { 11, 12, 13, 14, 15, 16, 17, 18 }, new[] { eur.MAINTAIN_MK_B, eur.MAINTAIN_MK_S, eur.MAINTAIN_LM_B, eur.MAINTAIN_LM_S, eur.MAINTAIN_ST_B, eur.MAINTAIN_ST_S, eur.MAINTAIN_SL_B, eur.MAINTAIN_SL_S });

            edit.Group = "i7\\nosuchgroup";
            // An unknown group is refused.
            Assert.False(Api.ADD_EDIT_ADM_GROUP_SYMBOLS(edit).Result);
            edit.Group = "i7\\symbols";
            // An empty path is refused, and the whole edit with it: the margin of 150 sent in the
            // same request is not stored.
            edit.lstSymbols.Add(Symbol("", 1));
            edit.Margin = 150;
            Assert.False(Api.ADD_EDIT_ADM_GROUP_SYMBOLS(edit).Result);
            Assert.Equal(120.0, Brief("i7\\symbols").Margin);
            // An empty symbol list is refused as well and leaves the stored symbols as they were.
            edit.lstSymbols.Clear();
            Assert.False(Api.ADD_EDIT_ADM_GROUP_SYMBOLS(edit).Result);
            Assert.Equal(new[] { EurUsd, UsdJpy }, Paths("i7\\symbols"));
        }

        [Fact]
        public void SymbolSettingEditsAreSeenInTheBrief()
        {
            Assert.True(Api.ADD_EDIT_ADM_GROUP(GroupAdd("i7\\settings", EurUsd, GbpUsd)).Result);

            // The symbol is matched without regard to case.
            Assert.True(Api.ADD_EDIT_MGR_GRP_SYMBOL_SPREAD_ONLY(new MTM_GRP_SYMBOL_SPREAD { Group = "i7\\settings", Symbol = GbpUsd.ToLower(), SpreadDiff = 9 }).Result);
            Assert.Equal(9, BriefSymbol("i7\\settings", GbpUsd).SpreadDiff);

            Assert.True(Api.ADD_EDIT_MGR_GRP_SYMBOL_SPREAD(new MTM_GRP_SYMBOL_SPREAD { Group = "i7\\settings", Symbol = EurUsd, SpreadDiff = 4, BalanceDiff = 2, HedgedMargin = 50, InitialMargin = 1000, MaintainMargin = 500 }).Result);
            MTM_GRP_SYMBOL_INFO eur = BriefSymbol("i7\\settings", EurUsd);
            // BalanceDiff is read back as SpreadDiffBal, and the three margin amounts as
            // MarginHedged, MarginInitial and MarginMaintenance.
            Assert.Equal((4, 2, 50L, 1000L, 500L), (eur.SpreadDiff, eur.SpreadDiffBal, eur.MarginHedged, eur.MarginInitial, eur.MarginMaintenance));

            Assert.True(Api.ADD_EDIT_MGR_GRP_SYMBOL_MARGIN_RATE(new MTM_GRP_SYMBOL_MARGIN_RATE
            {
                Group = "i7\\settings", Symbol = EurUsd, Currency_M = 1.5, Liquidity_M = 0.5,
                INITIAL_MK_B = 21, INITIAL_MK_S = 22, INITIAL_LM_B = 23, INITIAL_LM_S = 24, INITIAL_ST_B = 25, INITIAL_ST_S = 26, INITIAL_SL_B = 27, INITIAL_SL_S = 28,
                MAINTAIN_MK_B = 31, MAINTAIN_MK_S = 32, MAINTAIN_LM_B = 33, MAINTAIN_LM_S = 34, MAINTAIN_ST_B = 35, MAINTAIN_ST_S = 36, MAINTAIN_SL_B = 37, MAINTAIN_SL_S = 38
            }).Result);
            eur = BriefSymbol("i7\\settings", EurUsd);
            // Currency_M and Liquidity_M are stored along with the sixteen rates.
            Assert.Equal((1.5, 0.5), (eur.Currency_M, eur.Liquidity_M));
            Assert.Equal(new double[] { 21, 22, 23, 24, 25, 26, 27, 28 }, new[] { eur.INITIAL_MK_B, eur.INITIAL_MK_S, eur.INITIAL_LM_B, eur.INITIAL_LM_S, eur.INITIAL_ST_B, eur.INITIAL_ST_S, eur.INITIAL_SL_B, eur.INITIAL_SL_S });
            Assert.Equal(new double[] { 31, 32, 33, 34, 35, 36, 37, 38 }, new[] { eur.MAINTAIN_MK_B, eur.MAINTAIN_MK_S, eur.MAINTAIN_LM_B, eur.MAINTAIN_LM_S, eur.MAINTAIN_ST_B, eur.MAINTAIN_ST_S, eur.MAINTAIN_SL_B, eur.MAINTAIN_SL_S });

            // Mode, long and short swaps, the Wednesday and Friday values and the days in a year
            // are each read back as written.
            Assert.True(Api.ADD_EDIT_MGR_GRP_SYMBOL_SWAP(new MGR_GRP_SYMBOL_SWAP { Grp = "i7\\settings", Symbol = EurUsd, oMode = CIMTConSymbol.EnSwapMode.SWAP_BY_POINTS, Swap_LONG_Pos = -3.5, Swap_SHORT_Pos = 2.25, Wednesday_M = 2.5, Friday_M = 1, DayinYr = 360 }).Result);
            eur = BriefSymbol("i7\\settings", EurUsd);
            Assert.Equal((CIMTConSymbol.EnSwapMode.SWAP_BY_POINTS, -3.5, 2.25, 2.5, 1.0, 360), (eur.SwapMode, eur.Swap_Long, eur.Swap_Short, eur.Swap_Wednesday, eur.Swap_Friday, eur.SwapYrDay));

            // Perc_Money 0 reads back as STOPOUT_PERCENT, replacing the money mode that GroupAdd
            // set. WithdrawCredit keeps its default and reads Off, and the hedged flag also reads
            // Off although this request sets no such field.
            Assert.True(Api.ADD_EDIT_MGR_GRP_SYMBOL_MARGIN(new MTM_GRP_SYMBOL_MARGIN { Group = "i7\\settings", MarginCall = 90, StopOut = 30, Perc_Money = 0, CompensateNeg = On }).Result);
            MTM_GRP_BRIEF brief = Brief("i7\\settings");
            Assert.Equal((90.0, 30.0, CIMTConGroup.EnStopOutMode.STOPOUT_PERCENT), (brief.Margin, brief.StopOut, brief.SoMode));
            Assert.Equal((Off, On, Off), Flags("i7\\settings"));
            // Only the withdraw-credit flag changes, and hedged stays Off.
            Assert.True(Api.ADD_EDIT_MGR_GRP_SYMBOL_MARGIN(new MTM_GRP_SYMBOL_MARGIN { Group = "i7\\settings", MarginCall = 90, StopOut = 30, WithdrawCredit = On, CompensateNeg = On }).Result);
            Assert.Equal((On, On, Off), Flags("i7\\settings"));
            // The group margin edit leaves symbol settings alone, so EurUsd keeps the spread of 4
            // set above.
            Assert.Equal(4, BriefSymbol("i7\\settings", EurUsd).SpreadDiff);
        }

        [Fact]
        public void SettingEditsOfAnUnknownGroupOrSymbolGiveFalse()
        {
            Assert.True(Api.ADD_EDIT_ADM_GROUP(GroupAdd("i7\\unknowns", EurUsd)).Result);
            // First an unknown group with a known symbol, then a known group with an unknown
            // symbol. Each of the four symbol writers must refuse both.
            foreach (string group in new[] { "i7\\nosuchgroup", "i7\\unknowns" })
            {
                string symbol = group == "i7\\unknowns" ? "I7\\Forex\\I7NONE" : EurUsd;
                Assert.False(Api.ADD_EDIT_MGR_GRP_SYMBOL_SPREAD_ONLY(new MTM_GRP_SYMBOL_SPREAD { Group = group, Symbol = symbol, SpreadDiff = 9 }).Result);
                Assert.False(Api.ADD_EDIT_MGR_GRP_SYMBOL_SPREAD(new MTM_GRP_SYMBOL_SPREAD { Group = group, Symbol = symbol, SpreadDiff = 9 }).Result);
                Assert.False(Api.ADD_EDIT_MGR_GRP_SYMBOL_MARGIN_RATE(new MTM_GRP_SYMBOL_MARGIN_RATE { Group = group, Symbol = symbol }).Result);
                Assert.False(Api.ADD_EDIT_MGR_GRP_SYMBOL_SWAP(new MGR_GRP_SYMBOL_SWAP { Grp = group, Symbol = symbol }).Result);
            }
            // The group margin writer refuses an unknown group too.
            Assert.False(Api.ADD_EDIT_MGR_GRP_SYMBOL_MARGIN(new MTM_GRP_SYMBOL_MARGIN { Group = "i7\\nosuchgroup", CompensateNeg = On }).Result);
            // None of the refused writes changed the stored spread of 3.
            Assert.Equal(3, BriefSymbol("i7\\unknowns", EurUsd).SpreadDiff);
        }

        /// <summary>
        /// Each value makes one tier ten units wide: values 3 and 2 give (0, 10, 3) and (10, 20,
        /// 2). All other fields are fixed, so read-backs can be checked field by field.
        /// </summary>
        static MTM_GRP_COMMISSION Commission(string name, params double[] tierValues)
        {
            return new MTM_GRP_COMMISSION
            {
                Name = name, Desc = name + " desc", Symbol = "I7\\Forex\\*", Range = 1, Mode_Action = 2, Mode_Profit = 1, Mode_Entry = 3, TurnoverCurr = "USD", CommType = 1,
                lstCommTier = tierValues.Select((v, i) => new MTM_GRP_COMM_TIER { From = i * 10, To = i * 10 + 10, Commisison = v, Min = 1, Max = 100, Currency = "USD", Mode = 1, Type = 2 }).ToList()
            };
        }

        [Fact]
        public void GroupCommissionsAreAddedEditedByNameAndDeleted()
        {
            Assert.True(Api.ADD_EDIT_ADM_GROUP(GroupAdd("i7\\comm", EurUsd)).Result);
            // Edit_Add 1 adds a commission.
            Assert.True(Api.ADD_EDIT_ADM_GROUP_COMMISSION(new MTM_GRP_COMMISSION_ADD { Group = "i7\\comm", Edit_Add = 1, oGrpComm = Commission("I7 Std", 3, 2) }).Result);
            Assert.True(Api.ADD_EDIT_ADM_GROUP_COMMISSION(new MTM_GRP_COMMISSION_ADD { Group = "i7\\comm", Edit_Add = 1, oGrpComm = Commission("I7 Vip", 1) }).Result);

            MTM_GRP_COMMISSION std = Brief("i7\\comm").lstCommission.Single(c => c.Name == "I7 Std");
            // The numeric settings come back unsigned, hence the u suffixes.
            Assert.Equal(("I7 Std desc", "I7\\Forex\\*", 1u, 2u, 1u, 3u, "USD", 1u), (std.Desc, std.Symbol, std.Range, std.Mode_Action, std.Mode_Profit, std.Mode_Entry, std.TurnoverCurr, std.CommType));
            Assert.Equal(new[] { (0.0, 10.0, 3.0), (10.0, 20.0, 2.0) }, std.lstCommTier.Select(t => (t.From, t.To, t.Commisison)));
            Assert.Equal(("USD", 1.0, 100.0, 1u, 2u), (std.lstCommTier[0].Currency, std.lstCommTier[0].Min, std.lstCommTier[0].Max, std.lstCommTier[0].Mode, std.lstCommTier[0].Type));

            // Edit_Add 2 edits by name without regard to case, so "i7 std" finds "I7 Std". The
            // stored name and description stay, Range becomes 2 and the tiers are replaced by the
            // single new one.
            MTM_GRP_COMMISSION edit = Commission("i7 std", 5);
            edit.Range = 2;
            Assert.True(Api.ADD_EDIT_ADM_GROUP_COMMISSION(new MTM_GRP_COMMISSION_ADD { Group = "i7\\comm", Edit_Add = 2, oGrpComm = edit }).Result);
            std = Brief("i7\\comm").lstCommission.Single(c => c.Name == "I7 Std");
            Assert.Equal(("I7 Std desc", 2u), (std.Desc, std.Range));
            Assert.Equal(new[] { (0.0, 10.0, 5.0) }, std.lstCommTier.Select(t => (t.From, t.To, t.Commisison)));

            // Refused: editing a name that is not stored, Edit_Add 3, an unknown group, and adding
            // a commission with an empty name.
            Assert.False(Api.ADD_EDIT_ADM_GROUP_COMMISSION(new MTM_GRP_COMMISSION_ADD { Group = "i7\\comm", Edit_Add = 2, oGrpComm = Commission("I7 None", 1) }).Result);
            Assert.False(Api.ADD_EDIT_ADM_GROUP_COMMISSION(new MTM_GRP_COMMISSION_ADD { Group = "i7\\comm", Edit_Add = 3, oGrpComm = Commission("I7 Other", 1) }).Result);
            Assert.False(Api.ADD_EDIT_ADM_GROUP_COMMISSION(new MTM_GRP_COMMISSION_ADD { Group = "i7\\nosuchgroup", Edit_Add = 1, oGrpComm = Commission("I7 Std", 1) }).Result);
            Assert.False(Api.ADD_EDIT_ADM_GROUP_COMMISSION(new MTM_GRP_COMMISSION_ADD { Group = "i7\\comm", Edit_Add = 1, oGrpComm = Commission("", 1) }).Result);

            // Deleting matches names without regard to case as well: "I7 VIP" removes "I7 Vip".
            Assert.True(Api.DEL_ADM_GROUP_COMMISSION(new MTM_GRP_COMMISSION_DEL { Group = "i7\\comm", Comm = "I7 VIP" }).Result);
            Assert.Equal(new[] { "I7 Std" }, Brief("i7\\comm").lstCommission.Select(c => c.Name));
            // Deleting from an unknown group fails.
            Assert.False(Api.DEL_ADM_GROUP_COMMISSION(new MTM_GRP_COMMISSION_DEL { Group = "i7\\nosuchgroup", Comm = "I7 Std" }).Result);
        }

        [Fact]
        public void ASymbolIsDeletedFromAGroupAndThenTheGroupItself()
        {
            Assert.True(Api.ADD_EDIT_ADM_GROUP(GroupAdd("i7\\delete", EurUsd, GbpUsd, UsdJpy)).Result);
            // DEL_ADM_GROUPS removes one symbol from the group. Removing it again, or removing
            // from an unknown group, fails.
            Assert.True(Api.DEL_ADM_GROUPS("i7\\delete", GbpUsd, TestServer.Index).Result);
            Assert.Equal(new[] { EurUsd, UsdJpy }, Paths("i7\\delete"));
            Assert.False(Api.DEL_ADM_GROUPS("i7\\delete", GbpUsd, TestServer.Index).Result);
            Assert.False(Api.DEL_ADM_GROUPS("i7\\nosuchgroup", EurUsd, TestServer.Index).Result);

            // DEL_ADM_GROUP removes the whole group. Afterwards the brief has a null Group and a
            // second delete fails.
            Assert.True(Api.DEL_ADM_GROUP("i7\\delete").Result);
            Assert.DoesNotContain("i7\\delete", Api.GET_ADM_GROUPS(TestServer.Index).lstGroups);
            Assert.Null(Brief("i7\\delete").Group);
            Assert.False(Api.DEL_ADM_GROUP("i7\\delete").Result);

            Assert.True(Api.ADD_EDIT_ADM_GROUP(GroupAdd("i20\\held", EurUsd)).Result);
            CIMTUser holder = new CIMTUser();
            holder.Login(200001);
            holder.Group("i20\\held");
            StandInServer.AddUser(holder, "I20#Pass1", "I20#Pass1i");
            Assert.False(Api.DEL_ADM_GROUP("i20\\held").Result);
            Assert.Contains("i20\\held", Api.GET_ADM_GROUPS(TestServer.Index).lstGroups);
        }

        [Fact]
        public void TheGroupReadersListTheStoredGroupsAndTheirSymbols()
        {
            Assert.True(Api.ADD_EDIT_ADM_GROUP(GroupAdd("i7\\readA", EurUsd, GbpUsd, UsdJpy)).Result);
            MTM_GRP_ADD metals = GroupAdd("i7\\readB", "I7\\Metals\\I7XAUUSD", "I7\\Metals\\I7XAGUSD");
            metals.MarginMode = Exchange;
            Assert.True(Api.ADD_EDIT_ADM_GROUP(metals).Result);
            string[] both = { "i7\\readA", "i7\\readB" };

            // Assert.Subset checks that both groups are among those listed; groups from other
            // tests may be listed too.
            Assert.Subset(new HashSet<string>(Api.GET_ADM_GROUPS(TestServer.Index).lstGroups), new HashSet<string>(both));
            Assert.Subset(new HashSet<string>(Api.GET_GROUPS(TestServer.Index).lstGroups), new HashSet<string>(both));
            Assert.Subset(new HashSet<string>(Api.GET_GROUPS_INFO(TestServer.Index).lstGroup.Select(g => g.GroupName)), new HashSet<string>(both));
            // For index 999, which these tests never connect, both readers return empty lists.
            Assert.Empty(Api.GET_GROUPS(999).lstGroups);
            Assert.Empty(Api.GET_GROUPS_INFO(999).lstGroup);

            MTM_GRP_INFO a = Api.GET_ADM_GROUPS_ALL(TestServer.Index).Single(g => g.Group == "i7\\readA");
            // Type, risk label and margin are text. Hedge reads "Hedged" with "Retail Forex",
            // Exchange reads "Netting" with "Stock Exchange", and margin call 80 with stop-out 40
            // reads "80 / 40%".
            Assert.Equal(("USD", "I7 Broker", "Main Trade Server", "Hedged", "Retail Forex", "80 / 40%"), (a.Currency, a.Company, a.Server, a.Type, a.RiskMgr, a.Margin));
            MTM_GRP_INFO b = Api.GET_MGR_GRP_INFO("i7\\readB");
            Assert.Equal(("i7\\readB", "USD", "Netting", "Stock Exchange", "80 / 40%"), (b.Group, b.Currency, b.Type, b.RiskMgr, b.Margin));
            // An unknown group gives an object whose Group is null.
            Assert.Null(Api.GET_MGR_GRP_INFO("i7\\nosuchgroup").Group);

            // Manager 7010 is given a group that does not exist. The reader skips it and keeps the
            // others in their stored order.
            SeedManager(7010, "i7\\readA", "i7\\readB", "i7\\nosuchgroup");
            List<MTM_GRP_INFO> mine = Api.GET_MGR_GROUPS(7010);
            Assert.Equal(both, mine.Select(g => g.Group));
            Assert.Equal(("Hedged", "Netting"), (mine[0].Type, mine[1].Type));
            // An unknown manager gives an empty list.
            Assert.Empty(Api.GET_MGR_GROUPS(7999));

            // GET_GRP_SYMBOL gives the last path segment as Symbol and the middle one as Secu. The
            // count of 3 shows that the template's I7OLD symbol is not included.
            Assert.Equal(new[] { "I7EURUSD", "I7GBPUSD", "I7USDJPY" }, Api.GET_GRP_SYMBOL("i7\\readA").Where(s => s.Secu == "Forex").Select(s => s.Symbol).OrderBy(s => s));
            Assert.Equal(3, Api.GET_GRP_SYMBOL("i7\\readA").Count);
            Assert.Empty(Api.GET_GRP_SYMBOL("i7\\nosuchgroup"));
            Assert.Equal(3, Paths("i7\\readA").Length);

            // Reserve1 holds the group and Reserve2 the symbol path. A lower-case path still finds
            // the symbol, and the stored spelling comes back.
            MQ_GRP_SYMBOL_INFO info = Api.GET_GRP_SYMBOL_INFO(new MT_PARAM { Reserve1 = "i7\\readA", Reserve2 = GbpUsd.ToLower() });
            Assert.Equal((GbpUsd, 3, 100, 1000000, 100), (info.sSymbol, info.sSpread_Diff, info.sMin, info.sMax, info.sStep));
            // An unknown symbol gives an object with a null sSymbol.
            Assert.Null(Api.GET_GRP_SYMBOL_INFO(new MT_PARAM { Reserve1 = "i7\\readA", Reserve2 = "I7\\Forex\\I7NONE" }).sSymbol);
        }

        [Fact]
        public void AddManagerCopiesTheTemplateUnderTheNewLoginWithTheGivenGroupsAndRights()
        {
            // Template manager 7000 with three groups, seeded once.
            SeedManager(7000, "i7\\old1", "i7\\old2", "i7\\old3");
            // The new manager 7001 is copied from 7000 but takes only the requested groups.
            Assert.True(Api.ADD_ADM_MANAGER(new MGR_ADD_PERMIT { Manager = 7001, ManagerRef = 7000, lstGrp = new List<string> { "i7\\a", "i7\\b" }, lstRight = new List<EN_MANAGER_RIGHT> { EN_MANAGER_RIGHT.NEWS_CREATE, EN_MANAGER_RIGHT.MANAGE_IB } }).Result);

            MTM_INFO manager = Api.GET_ADM_MANAGERS_BY_ID(7001);
            Assert.Equal((7001L, "Main Trade Server"), (manager.Manager, manager.Server));
            Assert.Equal(new[] { "i7\\a", "i7\\b" }, manager.lstGrps);
            // The read-back rights list MANAGER_ENABLED and USER_PASSWORD ahead of the two
            // requested ones.
            Assert.Equal(new[] { EN_MANAGER_RIGHT.MANAGER_ENABLED, EN_MANAGER_RIGHT.USER_PASSWORD, EN_MANAGER_RIGHT.NEWS_CREATE, EN_MANAGER_RIGHT.MANAGE_IB }, manager.lstPermit);
            // The template keeps its own groups.
            Assert.Equal(new[] { "i7\\old1", "i7\\old2", "i7\\old3" }, Api.GET_ADM_MANAGERS_BY_ID(7000).lstGrps);

            // An unknown template manager makes the write fail, and an unknown login reads back as
            // manager 0.
            Assert.False(Api.ADD_ADM_MANAGER(new MGR_ADD_PERMIT { Manager = 7002, ManagerRef = 7999, lstGrp = new List<string> { "i7\\a" }, lstRight = new List<EN_MANAGER_RIGHT> { EN_MANAGER_RIGHT.NEWS_CREATE } }).Result);
            Assert.Equal(0, Api.GET_ADM_MANAGERS_BY_ID(7002).Manager);
            // The server refuses a manager without a login, so no success is reported.
            Ret_BOOL refused = Api.ADD_ADM_MANAGER(new MGR_ADD_PERMIT { Manager = 0, ManagerRef = 7000, lstGrp = new List<string> { "i18\\a" }, lstRight = new List<EN_MANAGER_RIGHT> { EN_MANAGER_RIGHT.NEWS_CREATE } });
            // The refusal comes with no user message.
            Assert.Equal((false, null), (refused.Result, refused.MSG_USER));
        }

        [Fact]
        public void ManagerRightsAndGroupsAreChangedAndTheManagerDeleted()
        {
            SeedManager(7000, "i7\\old1", "i7\\old2", "i7\\old3");
            Assert.True(Api.ADD_ADM_MANAGER(new MGR_ADD_PERMIT { Manager = 7003, ManagerRef = 7000, lstGrp = new List<string> { "i7\\a", "i7\\b" }, lstRight = new List<EN_MANAGER_RIGHT> { EN_MANAGER_RIGHT.NEWS_CREATE } }).Result);

            // ADD_ADM_MANAGER_PERMISSION appends the new rights after the existing ones.
            Assert.True(Api.ADD_ADM_MANAGER_PERMISSION(new MGR_ADD_PERMIT { Manager = 7003, lstRight = new List<EN_MANAGER_RIGHT> { EN_MANAGER_RIGHT.ACCESS_GATEWAYS, EN_MANAGER_RIGHT.CUST_CHANGE_NAME } }).Result);
            Assert.Equal(new[] { EN_MANAGER_RIGHT.MANAGER_ENABLED, EN_MANAGER_RIGHT.USER_PASSWORD, EN_MANAGER_RIGHT.NEWS_CREATE, EN_MANAGER_RIGHT.ACCESS_GATEWAYS, EN_MANAGER_RIGHT.CUST_CHANGE_NAME }, Api.GET_ADM_MANAGERS_BY_ID(7003).lstPermit);

            // Adding groups skips those the manager already holds: a, b plus b, c gives a, b, c.
            Assert.True(Api.ADD_ADM_MANAGER_GROUP(new MGR_ADD_GROUP { Manager = 7003, lstMgr = new List<string> { "i7\\b", "i7\\c" } }).Result);
            Assert.Equal(new[] { "i7\\a", "i7\\b", "i7\\c" }, Api.GET_ADM_MANAGERS_BY_ID(7003).lstGrps);
            // Deleting a removes only that group.
            Assert.True(Api.DEL_ADM_MANAGER_GROUP(new MGR_ADD_GROUP { Manager = 7003, lstMgr = new List<string> { "i7\\a" } }).Result);
            Assert.Equal(new[] { "i7\\b", "i7\\c" }, Api.GET_ADM_MANAGERS_BY_ID(7003).lstGrps);

            Assert.True(Api.VALIDATE_MANAGER_RIGHT(7003).Result);
            Assert.True(Api.VALIDATE_ADMIN_RIGHT(7003).Result);
            // After deletion the manager reads back as 0 and a second delete fails.
            Assert.True(Api.DELETE_MANAGER(7003).Result);
            Assert.Equal(0, Api.GET_ADM_MANAGERS_BY_ID(7003).Manager);
            Assert.False(Api.DELETE_MANAGER(7003).Result);
        }

        [Fact]
        public void AnUnknownManagerOrAMissingRightGivesFalse()
        {
            // Each writer and check refuses a manager that is not stored.
            Assert.False(Api.ADD_ADM_MANAGER_PERMISSION(new MGR_ADD_PERMIT { Manager = 7999, lstRight = new List<EN_MANAGER_RIGHT> { EN_MANAGER_RIGHT.MANAGE_IB } }).Result);
            Assert.False(Api.ADD_ADM_MANAGER_GROUP(new MGR_ADD_GROUP { Manager = 7999, lstMgr = new List<string> { "i7\\a" } }).Result);
            Assert.False(Api.DEL_ADM_MANAGER_GROUP(new MGR_ADD_GROUP { Manager = 7999, lstMgr = new List<string> { "i7\\a" } }).Result);
            Assert.False(Api.VALIDATE_MANAGER_RIGHT(7999).Result);
            Assert.False(Api.VALIDATE_ADMIN_RIGHT(7999).Result);
            Assert.False(Api.DELETE_MANAGER(7999).Result);
            // An unknown manager still gives an object, with login 0 and empty lists rather than
            // null ones.
            MTM_INFO unknown = Api.GET_ADM_MANAGERS_BY_ID(7999);
            Assert.Equal(0, unknown.Manager);
            Assert.Empty(unknown.lstGrps);
            Assert.Empty(unknown.lstPermit);

            // A manager granted only the password right passes the manager check and fails the admin check.
            CIMTConManager passwordOnly = new CIMTConManager();
            passwordOnly.Login(7004);
            // Only the USER_PASSWORD right is granted, by casting the test enum to the server's
            // right type.
            passwordOnly.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.USER_PASSWORD, CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED);
            // The manager is added only when absent, so repeated calls don't store it twice.
            lock (StandInServer.Sync)
                if (!StandInServer.Managers.Exists(m => m.Login() == 7004))
                    StandInServer.Managers.Add(passwordOnly);
            Assert.True(Api.VALIDATE_MANAGER_RIGHT(7004).Result);
            Assert.False(Api.VALIDATE_ADMIN_RIGHT(7004).Result);
        }
    }
}
