/*
 * Tests symbol management through the shared session. Symbols are added by copying the template
 * symbol that TestServer seeds, then edited, read back through several reader shapes, overlaid
 * with per-group limits and flags, and gathered into a tree built from their paths. Ticks, the
 * data feed that reports the latest bid, and one-minute chart bars read by period are covered too.
 * Save drives both adds and edits. Each reader gives back an object with empty fields, not null,
 * for a symbol that does not exist.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using StructNxLib;
using StructNxLib.Common;
using Xunit;

namespace MT5ManagerAPI.Tests
{
    /// <summary>Symbols, quotes, ticks and chart bars.</summary>
    public class SymbolTests
    {
        /// <summary>
        /// Both shortcuts go through TestServer, whose first use seeds StandInServer and opens the
        /// shared session.
        /// </summary>
        static MT5ManagerAPI Api { get { return TestServer.Api; } }
        static int Index { get { return TestServer.Index; } }

        /// <summary>Seeds what the library copies and cannot create: a template group (TestServer seeds the template symbol).</summary>
        static SymbolTests()
        {
            // Groups is shared StandInServer state, so it is touched only under its lock; the
            // Exists check keeps the template group single if it was already added.
            lock (StandInServer.Sync)
            {
                if (!StandInServer.Groups.Exists(g => g.Group() == "i8\\template"))
                {
                    CIMTConGroup g = new CIMTConGroup();
                    g.Group("i8\\template");
                    StandInServer.Groups.Add(g);
                }
            }
        }

        static MQ_ADM_SYMBOL_COM NewSymbol(string name, string path)
        {
            // Digits 3, contract size 1000 and lots from 0.01 to 50 in steps of 0.01 are the
            // values the readers below expect back.
            return new MQ_ADM_SYMBOL_COM { Symbol = name, Path = path, Desc = name + " desc", Sector = CIMTConSymbol.EnSectors.SECTOR_CURRENCY, Digits = 3, Contractsize = 1000, MinLot = 0.01, MaxLot = 50, StepLot = 0.01 };
        }

        static bool Save(int flag, MQ_ADM_SYMBOL_COM symbol, MT5ManagerAPI api = null)
        {
            // Flag 1 adds and flag 2 edits; the tests expect any other flag, or an edit of a
            // symbol that does not exist, to return false. The optional api lets the tree test
            // write through its own instance.
            return (api ?? Api).ADD_EDIT_MQ_ADM_SYMBOL(new MQ_ADM_SYMBOL_COM_ADD { Flag = flag, oSymbolInfo = symbol }).Result;
        }

        static string Time(DateTime t)
        {
            // Unpadded invariant format, for example 2024-1-2 10:0:0, the same shape the chart
            // test writes by hand.
            return t.ToString("yyyy-M-d H:m:s", CultureInfo.InvariantCulture);
        }

        [Fact]
        public void AddCopiesTheTemplateAndEditWritesBackWhatWasRead()
        {
            MQ_ADM_SYMBOL_COM s = NewSymbol("I8ADD", "I8\\Add\\I8ADD");
            s.fillFlag = new List<EnFillingFlags> { EnFillingFlags.ORDERS_FILLING_IOC, EnFillingFlags.ORDERS_FILLING_RETURN, EnFillingFlags.ORDERS_FILLING_FOK };
            Assert.True(Save(1, s));

            MQ_ADM_SYMBOL_COM read = Api.GET_MQ_ADM_SYMBOL("I8ADD", Index);
            Assert.Equal("I8\\Add\\I8ADD", read.Path);
            // -1.5 is the template's SwapLong, which NewSymbol never sets, so it shows that Add
            // copied the template before applying the request.
            Assert.Equal(-1.5, read.LongPos);
            Assert.Equal(new[] { 0.01, 50, 0.01 }, new[] { read.MinLot, read.MaxLot, read.StepLot });
            // The IOC, RETURN and FOK request comes back as ALL followed by FOK, IOC and RETURN;
            // the edit below sends this list back unchanged.
            Assert.Equal(new[] { EnFillingFlags.ORDERS_FILLING_ALL, EnFillingFlags.ORDERS_FILLING_FOK, EnFillingFlags.ORDERS_FILLING_IOC, EnFillingFlags.ORDERS_FILLING_RETURN }, read.fillFlag);

            read.Desc = "edited";
            // Editing with exactly what was read must leave all three flag lists as they were, so
            // reading and writing have to agree on how the flags are encoded.
            Assert.True(Save(2, read));
            MQ_ADM_SYMBOL_COM again = Api.GET_MQ_ADM_SYMBOL("I8ADD", Index);
            Assert.Equal("edited", again.Desc);
            Assert.Equal(read.fillFlag, again.fillFlag);
            Assert.Equal(read.expireFlags, again.expireFlags);
            Assert.Equal(read.ordFlag, again.ordFlag);
        }

        [Fact]
        public void AnotherFlagOrAnUnknownSymbolWritesNothing()
        {
            Assert.False(Save(3, NewSymbol("I8FLAG3", "I8\\Add\\I8FLAG3")));
            Assert.False(Save(2, NewSymbol("I8NONE", "I8\\Add\\I8NONE")));
            // Neither symbol exists afterwards; the reader still returns an object, only with
            // Symbol null.
            Assert.Null(Api.GET_MQ_ADM_SYMBOL("I8FLAG3", Index).Symbol);
            Assert.Null(Api.GET_MQ_ADM_SYMBOL("I8NONE", Index).Symbol);
        }

        [Fact]
        public void ReadersReturnTheSymbolAndAnUnknownOneGivesTheEmptyResult()
        {
            Assert.True(Save(1, NewSymbol("I8READ", "I8\\Read\\I8READ")));

            MQ_SYMBOL_PROP prop = Api.GET_MQ_SYMBOL_PROP("I8READ", Index);
            Assert.Equal("I8\\Read\\I8READ", prop.Path);
            Assert.Equal("CURRENCY", prop.Sector);
            // Index 1 is the first seeded day; the template's trade session of minutes 60 to 1410
            // comes back as 1:00 to 23:30.
            MQ_SYMBOL_SESSION_INFO trade = prop.lstTm_Trade[1].lstSession.Single();
            Assert.Equal(new[] { 1, 0, 23, 30 }, new[] { trade.STT_HH, trade.STT_MM, trade.END_HH, trade.END_MM });
            // Quote sessions run from minute 0 to 1440, so day 5 ends at hour 24; day 0 has no
            // sessions because the template seeds only days 1 to 5.
            Assert.Equal(24, prop.lstTm_Quote[5].lstSession.Single().END_HH);
            Assert.Empty(prop.lstTm_Quote[0].lstSession);

            Assert.Equal("I8READ desc", Api.GET_MQ_SYMBOL_QUOTE("I8READ", Index).Desc);
            MQ_SYMBOL_Q q = Api.GET_MQ_SYMBOL_INT("I8READ", Index);
            // Contract and digits come from NewSymbol, while level 10 is the template's
            // StopsLevel.
            Assert.Equal(new[] { 1000, 3, 10 }, new[] { q.Contract, q.Digit, q.Level });
            Assert.Equal(1000, Api.GET_MQ_SYMBOL_INFO("I8READ", Index).ContractSize);
            Assert.Contains(Api.GET_MQ_SYMBOL(Index), x => x.sSymbol == "I8READ" && x.Digit == 3);

            Assert.Null(Api.GET_MQ_SYMBOL_PROP("I8NONE", Index).Path);
            Assert.Null(Api.GET_MQ_SYMBOL_QUOTE("I8NONE", Index).Desc);
            Assert.Null(Api.GET_MQ_SYMBOL_INT("I8NONE", Index).Symbol);
            Assert.Null(Api.GET_MQ_SYMBOL_INFO("I8NONE", Index).sSymbol);
        }

        [Fact]
        public void TheGroupOverlayListsTheGroupsFlagsAndLimits()
        {
            Assert.True(Save(1, NewSymbol("I8GA", "I8\\Grp\\I8GA")));
            Assert.True(Save(1, NewSymbol("I8GB", "I8\\Grp\\I8GB")));
            // Group entries name the symbol by its full path, while the reader below takes the
            // bare symbol name.
            MTM_GRP_SYMBOL_INFO a = new MTM_GRP_SYMBOL_INFO { Symbol = "I8\\Grp\\I8GA", VolMin = 500,
                fillFlag = new List<EnFillingFlags> { EnFillingFlags.SYMBOL_FILLING_FOK },
                expireFlags = new List<EnExpirationFlags> { EnExpirationFlags.SYMBOL_EXPIRATION_GTC, EnExpirationFlags.SYMBOL_EXPIRATION_DAY },
                ordFlag = new List<EnOrderFlags> { EnOrderFlags.SYMBOL_ORDER_MARKET } };
            MTM_GRP_SYMBOL_INFO b = new MTM_GRP_SYMBOL_INFO { Symbol = "I8\\Grp\\I8GB",
                fillFlag = new List<EnFillingFlags> { EnFillingFlags.SYMBOL_FILLING_IOC },
                expireFlags = new List<EnExpirationFlags> { EnExpirationFlags.SYMBOL_EXPIRATION_DAY },
                ordFlag = new List<EnOrderFlags>() };
            // The new group copies i8\template, which the static constructor seeds, and carries
            // both symbol overrides.
            Assert.True(Api.ADD_EDIT_ADM_GROUP(new MTM_GRP_ADD { Group = "i8\\grp", GroupRef = "i8\\template", lstSymbols = new List<MTM_GRP_SYMBOL_INFO> { a, b } }).Result);

            MQ_SYMBOL_PROP pa = Api.GET_MQ_GRP_SYMBOL_PROP("i8\\grp", "I8GA", Index);
            // VolMin 500 replaces the symbol's minimum volume only inside this group.
            Assert.Equal(500, pa.MinVol);
            Assert.Equal(new[] { EnFillingFlags.SYMBOL_FILLING_FOK }, pa.fillFlag);
            Assert.Equal(new[] { EnExpirationFlags.SYMBOL_EXPIRATION_GTC, EnExpirationFlags.SYMBOL_EXPIRATION_DAY }, pa.expireFlags);
            Assert.Equal(new[] { EnOrderFlags.SYMBOL_ORDER_MARKET }, pa.ordFlag);
            MQ_SYMBOL_PROP pb = Api.GET_MQ_GRP_SYMBOL_PROP("i8\\grp", "I8GB", Index);
            Assert.Equal(new[] { EnFillingFlags.SYMBOL_FILLING_IOC }, pb.fillFlag);
            Assert.Equal(new[] { EnExpirationFlags.SYMBOL_EXPIRATION_DAY }, pb.expireFlags);

            // For a group that does not exist, the symbol's own minimum volume of 100 comes back.
            Assert.Equal(100, Api.GET_MQ_GRP_SYMBOL_PROP("i8\\none", "I8GA", Index).MinVol);
        }

        [Fact]
        public void TheSymbolTreeFeedsTheSecurityLists()
        {
            // A fresh instance, so the symbol lists read below come from this instance.
            MT5ManagerAPI api = TestServer.NewApi("i8tree");
            int index = TestServer.Connect(api);
            foreach (string path in new[] { "I8\\Tree\\A\\I8TA1", "I8\\Tree\\A\\I8TA2", "I8\\Tree\\B\\I8TB1" })
            {
                // The symbol name is the path's last segment, so the segments before it form the
                // branch, for example I8\Tree\A.
                MQ_ADM_SYMBOL_COM s = NewSymbol(path.Substring(path.LastIndexOf('\\') + 1), path);
                // CalcMode and Execution are set here so the check below can confirm that the tree
                // carries CalcType through.
                s.CalcMode = (CIMTConSymbol.EnCalcMode)3;
                s.Execution = (CIMTConSymbol.EnExecutionMode)1;
                Assert.True(Save(1, s, api));
            }

            // The result of this first call is not used; only the list from the second call is
            // checked.
            api.GET_MQ_ADM_SYMBOLS(index);
            // lstSecu holds the path segments above the symbol, so joining them with backslashes
            // gives the branch back.
            MQ_ADM_SECU_SYMBOL treeA = api.GET_MQ_ADM_SYMBOLS(index).Single(m => string.Join("\\", m.lstSecu) == "I8\\Tree\\A");
            Assert.Equal(new[] { "I8TA1", "I8TA2" }, treeA.lstSymbols.Select(x => x.sy));
            Assert.All(treeA.lstSymbols, x => Assert.Equal((CIMTConSymbol.EnCalcMode)3, x.CalcType));

            // These list methods take no session index; the test calls them on the same instance
            // after the tree was fetched.
            Assert.Equal(new[] { "I8TA1", "I8TA2" }, api.GET_MQ_SECU_SYMBOLS("I8\\Tree\\A").lstSymbols.Select(x => x.sy));
            // The v2 form gives the full path in Sh rather than the bare name.
            Assert.Equal("I8\\Tree\\B\\I8TB1", api.GET_MQ_SECU_SYMBOLS_v2("I8\\Tree\\B").Single().Sh);
            Assert.Equal("I8TB1", api.GET_MQ_SEC_SYMBOLS().Single(x => x.Secrity == "I8\\Tree\\B").lstSecu.Single().Symbol);
            // The entry for the top-level I8 segment lists Tree among the segments below it.
            Assert.Contains("Tree", api.GET_MQ_SECURITIES().Single(x => x.lstSecu[0] == "I8").lstSecu);
            Assert.Empty(api.GET_MQ_SECU_SYMBOLS("I8\\None").lstSymbols);
        }

        [Fact]
        public void TicksAreStoredReadByPeriodAndTheFeedGivesTheLatestBid()
        {
            DateTime now = DateTime.UtcNow;
            // A tick carries its session in ManagerIndex rather than as a separate argument.
            Assert.True(Api.ADD_TICK(new MQ_SYMBOL_TICK { ManagerIndex = Index, Symbol = "I8TICK", BID = 1.1, ASK = 1.2 }).Result);
            Assert.True(Api.ADD_TICK(new MQ_SYMBOL_TICK { ManagerIndex = Index, Symbol = "I8TICK", BID = 1.3, ASK = 1.4 }).Result);

            // A window of one minute either side of now catches both ticks, and they come back in
            // the order they were added.
            List<MQ_ADM_TICK> ticks = Api.GET_ADM_RPT_CHART_TICK(new MQ_ADM_ORD_PARAM { Sym = "I8TICK", St = Time(now.AddMinutes(-1)), Ct = Time(now.AddMinutes(1)) });
            Assert.Equal(new[] { 1.1, 1.3 }, ticks.Select(t => t.B));
            Assert.Equal(1.4, ticks[1].A);
            // A window that ended a day ago holds no ticks.
            Assert.Empty(Api.GET_ADM_RPT_CHART_TICK(new MQ_ADM_ORD_PARAM { Sym = "I8TICK", St = Time(now.AddDays(-2)), Ct = Time(now.AddDays(-1)) }));

            // An account set as the feed's stands in for the built-in 758201, which is not there yet.
            MT5ManagerAPI feedApi = new MT5ManagerAPI(new LoggerNxINI { Folder = TestServer.LogFolder }, new DBConfigNxINI(), new MTDLLPATHINI { Path = "", Feed = 170001 }, "i17feed");
            // The feed account is created in group i17\feed through the shared session.
            Api.ADD_USER_BASIC(new MT_USER_INFO_BASIC { ManagerIndex = Index, MTAccount = 170001, GroupName = "i17\\feed" });
            // Connect runs inside the argument list, so the feed instance's session exists before
            // the feed call; 1.3 is the later of the two bids.
            Assert.Equal(1.3, feedApi.GET_MQ_DATA_FEED("I8TICK", TestServer.Connect(feedApi)).Bid);

            // The feed reads the price for the group of the fixed account 758201.
            Api.ADD_USER_BASIC(new MT_USER_INFO_BASIC { ManagerIndex = Index, MTAccount = 758201, GroupName = "i8\\feed" });
            MQ_SYMBOL_QUOTE quote = Api.GET_MQ_DATA_FEED("I8TICK", Index);
            Assert.Equal(("I8TICK", 1.3), (quote.Sym, quote.Bid));
            // Each call's own tick sink is let go again.
            lock (StandInServer.Sync)
                Assert.DoesNotContain(StandInServer.TickSinks, t => t.GetType() == typeof(CIMTTickSink));

            // With no session 999 the tick is refused and the feed gives back an empty quote.
            Assert.False(Api.ADD_TICK(new MQ_SYMBOL_TICK { ManagerIndex = 999, Symbol = "I8TICK", BID = 2 }).Result);
            Assert.Null(Api.GET_MQ_DATA_FEED("I8TICK", 999).Sym);
        }

        [Fact]
        public void ChartBarsAreAddedReadByPeriodAndDeletedByTime()
        {
            List<MQ_ADM_OHLC> bars = new List<MQ_ADM_OHLC>();
            // Three one-minute bars at 10:00, 10:01 and 10:02, with O, H, L and C each rising by 1
            // per minute.
            for (int m = 0; m < 3; m++)
                bars.Add(new MQ_ADM_OHLC { O = 1 + m, H = 2 + m, L = 0.5 + m, C = 1.5 + m, V = 10, Tm = "2024-01-02 10:0" + m + ":00" });
            // The add returns how many bars it stored.
            Assert.Equal(3, Api.ADD_ADM_RPT_CHART_OHlC(new MQ_ADM_OHLC_ADD { Sy = "I8BAR", lst = bars }).Result);

            // Both ends count: the bars at 10:00 and 10:01 come back, the one at 10:02 does not.
            MQ_ADM_ORD_PARAM period = new MQ_ADM_ORD_PARAM { Sym = "I8BAR", St = "2024-1-2 10:0:0", Ct = "2024-1-2 10:1:0" };
            List<MQ_ADM_OHLC> read = Api.GET_ADM_RPT_CHART_OHlC(period);
            // Times come back padded, with dots and milliseconds, not in the form they were
            // written.
            Assert.Equal(new[] { "2024.01.02 10:00:00.000", "2024.01.02 10:01:00.000" }, read.Select(b => b.Tm));
            // read[1] is the m = 1 bar: O 2, H 3, L 1.5, C 2.5, volume 10.
            Assert.Equal(new[] { 2.0, 3.0, 1.5, 2.5, 10 }, new[] { read[1].O, read[1].H, read[1].L, read[1].C, read[1].V });

            // Deletion matches bars by time and returns how many it removed.
            Assert.Equal(1, Api.DEL_ADM_RPT_CHART_OHLC(new MQ_ADM_OHLC_DEL { Sy = "I8BAR", lstDel = new List<string> { "2024-01-02 10:00:00" } }).Result);
            Assert.Equal("2024.01.02 10:01:00.000", Api.GET_ADM_RPT_CHART_OHlC(period).Single().Tm);

            // Deleting a time with no bar, or adding an empty list, returns -1 rather than 0.
            Assert.Equal(-1, Api.DEL_ADM_RPT_CHART_OHLC(new MQ_ADM_OHLC_DEL { Sy = "I8BAR", lstDel = new List<string> { "2024-01-02 10:00:00" } }).Result);
            Assert.Equal(-1, Api.ADD_ADM_RPT_CHART_OHlC(new MQ_ADM_OHLC_ADD { Sy = "I8BAR", lst = new List<MQ_ADM_OHLC>() }).Result);
        }
    }
}
