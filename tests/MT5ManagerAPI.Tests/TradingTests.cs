/*
 * Tests trading through the shared session on the I5EUR symbol, which EnsureSymbol adds from the
 * template with a contract size of 100000. Each test opens its own account through NewAccount, so
 * one test's positions and orders do not show up in another's. The exception is the History
 * account, which s_history books once and several history tests read. Request builds every trade
 * request, turning lots into volume units of 1/10000 lot and naming the position to close.
 * Expected profits follow price difference × lots × 100000, and history windows run from one day
 * before now to one day after.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using StructNxLib;
using Xunit;

namespace MT5ManagerAPI.Tests
{
    /// <summary>Trades and orders, open positions, deal and order history.</summary>
    public class TradingTests
    {
        const string Sym = "I5EUR";
        static MT5ManagerAPI Api { get { return TestServer.Api; } }
        static int Index { get { return TestServer.Index; } }
        /// <summary>
        /// Booked on first use and then shared, so the history tests all read one fixed account,
        /// and no test may trade on it.
        /// </summary>
        static readonly Lazy<History> s_history = new Lazy<History>(History.Book);

        [Fact]
        public void MakeTradeDealOpensAPositionAndMakeCloseTradeClosesIt()
        {
            long login = NewAccount(50001, "i5\\trade");
            // Side 0 buys; 1.0 lot at 1.25 opens a position whose id equals its order id.
            MQ_MGR_TRD_RESP open = Api.MAKE_TRADE_DEAL(Request(login, 0, 1.0, 1.25, "i5 t1 open"));
            Assert.True(open.DealId > 0);
            Assert.Equal(open.OrderId, open.PositionId);
            Assert.Equal((Sym, 1.0, 1.25, login), (open.Symbol, open.Volume, open.OrderPrice, open.MT4Account));
            // The position id is narrowed to int for this lookup.
            Assert.True(Api.GET_OPENED_BY_TICKET((int)open.PositionId, Index).Result);

            MQ_MGR_TRD_REQ close = Request(login, 1, 1.0, 1.3125, "i5 t1 open", open.PositionId); // the open's comment
            // The request's session is zeroed so that MAKE_CLOSE_TRADE has to take it from the
            // separate Index argument.
            close.ManagerIndex = 0;
            MQ_MGR_TRD_RESP closed = Api.MAKE_CLOSE_TRADE(close, Index);
            Assert.Equal(open.PositionId, closed.PositionId);
            Assert.NotEqual(open.DealId, closed.DealId);
            // Profit is (1.3125 - 1.25) × 1 lot × 100000 = 6250, which this fresh account then
            // reports as its balance.
            Assert.Equal((1.3125, 6250.0), (closed.OrderPrice, closed.PL));
            Assert.False(Api.GET_OPENED_BY_TICKET((int)open.PositionId, Index).Result);
            Assert.Equal(6250, Api.GET_USER_OPEN_POS(login, Index).Bal);
        }

        [Fact]
        public void MakeTradeDealV3ReadsTheDealBackFromTheServer()
        {
            long login = NewAccount(50002, "i5\\trade");
            // The v3 form answers with the deal read back from the server, so the comment is
            // checked as well.
            MQ_MGR_TRD_RESP open = Api.MAKE_TRADE_DEAL_v3(Request(login, 1, 0.5, 1.5, "i5 v3 open"));
            Assert.Equal((Sym, 0.5, 1.5, "i5 v3 open"), (open.Symbol, open.Volume, open.OrderPrice, open.Comment));
            Assert.Equal(open.OrderId, open.PositionId);
            // Side 0 against the sell position closes it: (1.5 - 1.375) × 0.5 × 100000 = 6250.
            MQ_MGR_TRD_RESP closed = Api.MAKE_TRADE_DEAL_v3(Request(login, 0, 0.5, 1.375, "i5 v3 open", open.PositionId));
            Assert.Equal(6250, closed.PL);
            Assert.Empty(Api.GET_OPENED_BY_USER(login, Index).lstOPEN);
        }

        [Fact]
        public void MakeTradeDealV2TradesAndPlacesLimitOrders()
        {
            long login = NewAccount(50003, "i5\\trade");
            MQ_MGR_TRD_RESP open = Api.MAKE_TRADE_DEAL_v2(Request(login, 0, 2.0, 1.25, "i5 v2 open"));
            Assert.Equal((2.0, 1.25), (open.Volume, open.OrderPrice));
            // Side 3 books no deal but places a pending order, which is expected back as a
            // SELL_LIMIT.
            Api.MAKE_TRADE_DEAL_v2(Request(login, 3, 0.57, 1.5, "i5 v2 limit"));
            MQ_OPEN_POS pending = Assert.Single(Api.GET_USER_OPEN_POS(login, Index).lstPending);
            Assert.Equal((BUY_SELL.SELL_LIMIT, 0.57, 1.5, "i5 v2 limit"), (pending.oBS, pending.Lt, pending.Op_P, pending.Cm));
            // 0.57 lot is 5700 volume units in the manager's order list.
            Assert.Equal(5700UL, PendingVolume(login));
            // The close names the OrderId, which equals the position id: (1.125 - 1.25) × 2 ×
            // 100000 = -25000.
            MQ_MGR_TRD_RESP closed = Api.MAKE_TRADE_DEAL_v2(Request(login, 1, 2.0, 1.125, "i5 v2 open", open.OrderId));
            Assert.Equal(-25000, closed.PL);
            Assert.Empty(Api.GET_USER_OPEN_POS(login, Index).lstPos);
        }

        [Fact]
        public void MakeTradeDealBackTradesForItsTwoAccountsOnlyAndStampsTheDeal()
        {
            long login = NewAccount(112255, "i5\\trade");
            // An hour back, so the stamped time differs from the time the deal is actually booked.
            long stamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 3600;
            MQ_MGR_TRD_REQ req = Request(login, 0, 1.0, 1.25, "i5 back open");
            req.Timestamp = stamp;
            MQ_MGR_TRD_RESP open = Api.MAKE_TRADE_DEAL_Back(req);
            Assert.Equal((1.0, 1.25, "i5 back open"), (open.Volume, open.OrderPrice, open.Comment));
            USER_DEAL deal = Api.GET_USER_DEALS(login, At(-1), At(1), Index).lstDeal.Single(d => d.DealID == open.DealId);
            // The deal shows the stamp as UTC text, while the order keeps it as Unix seconds.
            Assert.Equal(new DateTime(1970, 1, 1).AddSeconds(stamp).ToString("yyyy-MM-dd HH:mm:ss"), deal.Timestamp);
            Assert.Equal(stamp, Api.GET_USER_ORDS(login, At(-1), At(1), Index).lstOrd.Single(o => o.OId == open.OrderId).Tm);

            long other = NewAccount(50004, "i5\\trade");
            // Login 112255 was accepted above, while this account is refused, with no deal and no
            // position.
            MQ_MGR_TRD_RESP refused = Api.MAKE_TRADE_DEAL_Back(Request(other, 0, 1.0, 1.25, "i5 back other"));
            Assert.Equal(0, refused.DealId);
            Assert.Empty(Api.GET_OPENED_BY_USER(other, Index).lstOPEN);
        }

        [Fact]
        public void MakeNewOrderPlacesALimitOnTheCallersSideWithTheCallersComment()
        {
            long login = NewAccount(50005, "i5\\trade");
            // Side SELL at 1.125 is expected to become a SELL_LIMIT pending order.
            MTQ_NEW_ORDER order = new MTQ_NEW_ORDER { MgrIndex = Index, Login = login, Symbol = Sym, ordType = BUY_SELL.SELL, Lot = 0.57, Price = 1.125, Comment = "i5 new order" };
            MTQ_NEW_ORDER_RESP resp = Api.MAKE_NEW_ORDER(order);
            Assert.Equal(0, resp.Ticket); // the response is the request's deal, and a pending order makes none
            MQ_OPEN_POS pending = Assert.Single(Api.GET_USER_OPEN_POS(login, Index).lstPending);
            Assert.Equal((BUY_SELL.SELL_LIMIT, 0.57, 1.125, "i5 new order", Sym), (pending.oBS, pending.Lt, pending.Op_P, pending.Cm, pending.Sy));
            Assert.Equal(5700UL, PendingVolume(login));
        }

        [Fact]
        public void OpenPositionsAndOrdersAreListedUntilThePositionsClose()
        {
            long login = NewAccount(50006, "i5\\open");
            MQ_MGR_TRD_RESP buy = Api.MAKE_TRADE_DEAL(Request(login, 0, 1.0, 1.25, "i5 open buy"));
            MQ_MGR_TRD_RESP sell = Api.MAKE_TRADE_DEAL(Request(login, 1, 0.5, 1.5, "i5 open sell"));
            // ordType is left unset here; only the price of 1.0 and the comment are checked later.
            Api.MAKE_NEW_ORDER(new MTQ_NEW_ORDER { MgrIndex = Index, Login = login, Symbol = Sym, Lot = 0.1, Price = 1.0, Comment = "i5 open pend" });
            List<string> groups = new List<string> { "i5\\open" };

            MQ_OPEN_POS_INFO info = Api.GET_USER_OPEN_POS(login, Index);
            // Positions come back in the order they were opened, each with its side and lots.
            Assert.Equal(new[] { (buy.PositionId, BUY_SELL.BUY, 1.0), (sell.PositionId, BUY_SELL.SELL, 0.5) }, info.lstPos.Select(p => (p.Tkt, p.oBS, p.Lt)));
            Assert.Equal("i5 open pend", Assert.Single(info.lstPending).Cm);
            OPENED_ALL opened = Api.GET_OPENED_BY_USER(login, Index);
            Assert.Equal(new[] { ((int)buy.PositionId, 1.0, 1.25), ((int)sell.PositionId, 0.5, 1.5) }, opened.lstOPEN.Select(o => (o.Ticket, o.Lot, o.Open_Price)));
            // The group query lists the account once for each open position.
            Assert.Equal(new[] { login, login }, Api.GET_USER_POS_BY_GRP(groups, Index).Select(p => p.Acc));
            Assert.Equal(1.0, Assert.Single(Api.GET_USER_PENDING_POS_BY_GRP(groups, Index)).Op_P);

            // Each position is closed with the opposite side; the pending order stays, as the last
            // check shows.
            Api.MAKE_TRADE_DEAL(Request(login, 1, 1.0, 1.25, "i5 close buy", buy.PositionId));
            Api.MAKE_TRADE_DEAL(Request(login, 0, 0.5, 1.5, "i5 close sell", sell.PositionId));
            Assert.Empty(Api.GET_USER_OPEN_POS(login, Index).lstPos);
            Assert.Empty(Api.GET_OPENED_BY_USER(login, Index).lstOPEN);
            Assert.Empty(Api.GET_USER_POS_BY_GRP(groups, Index));
            Assert.Single(Api.GET_USER_PENDING_POS_BY_GRP(groups, Index));
        }

        [Fact]
        public void DealListsCarryTheDealsAndTheirTotals()
        {
            History h = s_history.Value;
            USER_DEAL_ALL deals = Api.GET_USER_DEALS(h.Login, At(-1), At(1), Index);
            // Six deals: deposit, withdrawal, credit, the opening buy, its closing sell and the
            // sell left open.
            Assert.Equal(6, deals.lstDeal.Count);
            // Deposit 1050 adds the 1000 deposit and the 50 credit; the withdrawal shows as -200.
            Assert.Equal((1050.0, -200.0, 6250.0), (deals.Deposit, deals.Withdraw, deals.Profit));
            USER_DEAL outDeal = deals.lstDeal.Single(d => d.DealID == h.Close.DealId);
            Assert.Equal((DEAL_IN_OUT.OUT, (BUY_SELL_I)1, 1.3125, 10000UL), (outDeal.oINT, outDeal.Buy_Sell, outDeal.Price, outDeal.Volume));

            USER_DEAL_ALL tt = Api.GET_USER_DEALS_TT(new USER_TRANS_REQ { Account = h.Login, dtFrom = At(-1), dtTo = At(1) });
            Assert.Equal((6, 1050.0, -200.0, 6250.0), (tt.lstDeal.Count, tt.Deposit, tt.Withdraw, tt.Profit));
            USER_DEAL_ALL ib = Api.GET_IB_USER_DEALS(h.Login, At(-1), At(1), Index);
            // This list holds four of the six deals, yet carries the same totals.
            Assert.Equal((4, 1050.0, -200.0, 6250.0), (ib.lstDeal.Count, ib.Deposit, ib.Withdraw, ib.Profit));

            MQ_USER_HISTORY hist = Api.GET_USER_HISTORY(h.Login, At(-1), At(1), Index);
            Assert.Equal((6, 1050.0, -200.0, 6250.0), (hist.lstDeal.Count, hist.De, hist.Wd, hist.PL));
            MQ_USER_POS pos = Assert.Single(hist.lstPos);
            Assert.Equal((h.Open.PositionId, 1.25, 1.3125, 1.0, 6250.0), (pos.PosID, pos.Op, pos.Cl, pos.LtC, pos.Pr));

            CLOSED_ALL all = Api.GET_DEAL_ALL(h.Login, At(-1), At(1), Index);
            // Deposit and withdrawal both map to Balance, then comes Credit, then the three trade
            // deals.
            Assert.Equal(new[] { BUY_SELL.Balance, BUY_SELL.Balance, BUY_SELL.Credit, BUY_SELL.Buy, BUY_SELL.Sell, BUY_SELL.Sell }, all.lstCLOSE.Select(c => c.oBSFlag));
            Assert.All(all.lstCLOSE, c => Assert.Equal(0, c.Swap));
            // Only the closed buy counts here; the sell that is still open does not.
            CLOSED closed = Assert.Single(Api.GET_CLOSED_ALL(h.Login, At(-1), At(1), Index).lstCLOSE);
            Assert.Equal((1.25, 1.3125, 6250.0, (int)h.Open.PositionId), (closed.Open_Price, closed.Close_Price, closed.Profit, closed.PositionId));
            Assert.Equal(h.OpenDeal.Timestamp, closed.Open_Time);
            CLOSED_ALL closedAll = Api.GET_CLOSED_ALL(h.Login, At(-1), At(1), Index);
            // Here the deposit leaves out the credit, 1000, and the withdrawal is positive, 200,
            // unlike the totals of the deal lists.
            Assert.Equal((1000.0, 200.0, 6250.0), (closedAll.Depoist, closedAll.Withdraw, closedAll.P_L));

            List<string> groups = new List<string> { "i5\\hist" };
            Assert.Equal(6, Api.GET_USER_DEAL_BY_GRP(groups, At(-1), At(1), Index).Count);
            Assert.Equal(6, Api.GET_ADM_RPT_DEAL_GROUPS(new MQ_ADM_ORD_PARAM { Grp = "i5\\hist", St = At(-1), Ct = At(1), Sym = "" }).Count);
            // The lower-case symbol still matches the three trade deals, so the expected filter
            // ignores case; an empty Sym keeps all six.
            Assert.Equal(3, Api.GET_ADM_RPT_DEAL_GROUPS(new MQ_ADM_ORD_PARAM { Grp = "i5\\hist", St = At(-1), Ct = At(1), Sym = "i5eur" }).Count);
            Assert.Equal(1.3125, Api.GET_DEAL_INFO_v2((int)h.Close.DealId, h.Login, Index).Price());
        }

        [Fact]
        public void PositionHistoryPairsTheOpeningAndClosingDeals()
        {
            History h = s_history.Value;
            // The opening deal is found from a day back; quantity 10000 is the 1.0 lot.
            MQ_MGR_CLOSE_DEAL_INFO open = Api.GET_OPEN_DEAL_INFO(h.Login, At(-1), h.Open.PositionId, Index);
            Assert.Equal((h.Open.DealId, h.Open.PositionId, 1.25, 10000L), (open.Deal, open.Position, open.Price, open.Qty));
            // The close search starts an hour back, which still covers the close booked during
            // this run.
            MQ_MGR_CLOSE_DEAL_INFO close = Api.GET_CLOSE_DEAL_INFO(h.Login, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 3600, h.Open.PositionId, Index);
            Assert.Equal((h.Close.DealId, h.Open.PositionId, 1.3125, 10000L), (close.Deal, close.Position, close.Price, close.Qty));

            // This parameter takes the padded dates from Iso, not those from At.
            MQ_ADM_POD_PARAM param = new MQ_ADM_POD_PARAM { Account = h.Login, ManagerIndex = Index, dtFrom = Iso(-1), dtTo = Iso(1) };
            foreach (MQ_MGR_CLOSED_POS_BY_USERID his in new[] { Api.GET_MGR_POS_USERID_HIS(param), Api.GET_MGR_POS_USERID_HIS_ALT(param) })
            {
                // Balance 800 is 1000 - 200; the credit of 50 is kept apart, while Deposit adds it
                // in.
                Assert.Equal((6250.0, 800.0, 50.0, 1050.0, -200.0), (his.oAccount.Profit, his.oAccount.Balance, his.oAccount.Credit, his.oAccount.Deposit, his.oAccount.Withdraw));
                Assert.Equal(new[] { 0, 1, 2, 2, 3 }, his.lstPos.Select(p => p.BS));
                // The closed position comes first in the list.
                MQ_ADM_POS pos = his.lstPos[0];
                Assert.Equal((h.Open.PositionId, 1.25, 1.3125, 10000UL, 6250.0), (pos.Pos, pos.P, pos.PC, pos.Vc, pos.Pr));
            }
        }

        [Fact]
        public void PositionHistoryAddsUpThePartsOfAPartlyClosedPosition()
        {
            long login = NewAccount(50009, "i5\\part");
            // A 0.5 lot sell at 1.5, then closed in two halves of 0.25.
            MQ_MGR_TRD_RESP sell = Api.MAKE_TRADE_DEAL(Request(login, 1, 0.5, 1.5, "i5 part open"));
            Api.MAKE_TRADE_DEAL(Request(login, 0, 0.25, 1.25, "i5 part one", sell.PositionId));
            Api.MAKE_TRADE_DEAL(Request(login, 0, 0.25, 1.0, "i5 part two", sell.PositionId));
            MQ_ADM_POD_PARAM param = new MQ_ADM_POD_PARAM { Account = login, ManagerIndex = Index, dtFrom = Iso(-1), dtTo = Iso(1) };
            foreach (MQ_MGR_CLOSED_POS_BY_USERID his in new[] { Api.GET_MGR_POS_USERID_HIS(param), Api.GET_MGR_POS_USERID_HIS_ALT(param) })
            {
                MQ_ADM_POS pos = Assert.Single(his.lstPos);
                // (1.5 - 1.25) × 0.25 × 100000 = 6250 plus (1.5 - 1.0) × 0.25 × 100000 = 12500
                // makes 18750; closed volume 5000 is the 0.5 lot, and the close price is the last
                // part's 1.0.
                Assert.Equal((5000UL, 18750.0, 18750.0, 1.0), (pos.Vc, pos.Pr, his.oAccount.Profit, pos.PC));
            }
        }

        [Fact]
        public void OrderHistoryListsTheFilledOrders()
        {
            History h = s_history.Value;
            USER_ORD_ALL ords = Api.GET_USER_ORDS(h.Login, At(-1), At(1), Index);
            // The three filled orders in booking order: open, close, and the sell left open.
            Assert.Equal(new[] { h.Open.OrderId, h.Close.OrderId, h.Left.OrderId }, ords.lstOrd.Select(o => (int)o.OId));
            USER_ORDER_ALL orders = Api.GET_USER_ORDERS(h.Login, At(-1), At(1), Index);
            // The close order carries the position it closed, so the opening position id appears
            // twice.
            Assert.Equal(new[] { h.Open.PositionId, h.Open.PositionId, h.Left.PositionId }, orders.lstOrd.Select(o => o.PosID));
            // Amount holds each order's price.
            Assert.Equal(new[] { 1.25, 1.3125, 1.5 }, orders.lstOrd.Select(o => o.Amount));
        }

        [Fact]
        public void TradesForAnUnknownAccountPositionOrSessionBookNothing()
        {
            long login = NewAccount(50008, "i5\\trade");
            // Each trade form is tried on an account that does not exist.
            foreach (Func<MQ_MGR_TRD_REQ, MQ_MGR_TRD_RESP> trade in new Func<MQ_MGR_TRD_REQ, MQ_MGR_TRD_RESP>[] { Api.MAKE_TRADE_DEAL, Api.MAKE_TRADE_DEAL_v2, Api.MAKE_TRADE_DEAL_v3 })
            {
                MQ_MGR_TRD_RESP nobody = trade(Request(50999, 0, 1.0, 1.1, "i5 nobody"));
                // Every form reports no deal and the same not-found text.
                Assert.Equal((0L, "Failed to 0 trade MT_RET_ERR_NOTFOUND"), (nobody.DealId, nobody.ERR_MSG));
            }
            // A close aimed at a position id that does not exist also books nothing.
            Assert.Equal(0, Api.MAKE_TRADE_DEAL(Request(login, 1, 1.0, 1.1, "i5 no position", 999999)).DealId);
            MQ_MGR_TRD_REQ lost = Request(login, 0, 1.0, 1.1, "i5 no session");
            lost.ManagerIndex = 999;
            Assert.Equal(0, Api.MAKE_TRADE_DEAL_v3(lost).DealId);
            Assert.Empty(Api.GET_OPENED_BY_USER(login, Index).lstOPEN);
            Assert.False(Api.GET_OPENED_BY_TICKET(999999, Index).Result);
            // The failure is written to the shared library's log under the MAKE_TRADE_DEAL name.
            Assert.Contains("MAKE_TRADE_DEAL: Failed to 0 trade MT_RET_ERR_NOTFOUND", TestServer.Log("shared"));
        }

        [Fact]
        public void HistoryOfAnEmptyPeriodOrAMalformedDateIsEmpty()
        {
            long login = s_history.Value.Login;
            // An empty period in 2001 and a start date with month 13 must both give empty results,
            // not an exception.
            foreach (string[] period in new[] { new[] { "2001-1-1 0:0:0", "2001-1-2 0:0:0" }, new[] { "2001-13-1 x", At(1) } })
            {
                USER_DEAL_ALL deals = Api.GET_USER_DEALS(login, period[0], period[1], Index);
                Assert.Equal((0, 0.0, 0.0), (deals.lstDeal.Count, deals.Deposit, deals.Profit));
                MQ_USER_HISTORY hist = Api.GET_USER_HISTORY(login, period[0], period[1], Index);
                Assert.Empty(hist.lstDeal);
                Assert.Empty(hist.lstPos);
                CLOSED_ALL all = Api.GET_DEAL_ALL(login, period[0], period[1], Index);
                Assert.Equal((0, 0), (all.lstCLOSE.Count, all.ERR_COUNT));
                Assert.Empty(Api.GET_CLOSED_ALL(login, period[0], period[1], Index).lstCLOSE);
                Assert.Empty(Api.GET_USER_ORDS(login, period[0], period[1], Index).lstOrd);
                Assert.Empty(Api.GET_USER_ORDERS(login, period[0], period[1], Index).lstOrd);
                Assert.Empty(Api.GET_USER_DEAL_BY_GRP(new List<string> { "i5\\hist" }, period[0], period[1], Index));
                Assert.Empty(Api.GET_ADM_RPT_DEAL_GROUPS(new MQ_ADM_ORD_PARAM { Grp = "i5\\hist", St = period[0], Ct = period[1], Sym = "" }));
            }
            // The padded 2001 window holds no history, and below an unreadable start date on the
            // ALT form also gives an empty list.
            MQ_ADM_POD_PARAM old = new MQ_ADM_POD_PARAM { Account = login, ManagerIndex = Index, dtFrom = "2001-01-01 00:00:00", dtTo = "2001-01-02 00:00:00" };
            Assert.Empty(Api.GET_MGR_POS_USERID_HIS(old).lstPos);
            MQ_ADM_POD_PARAM bad = new MQ_ADM_POD_PARAM { Account = login, ManagerIndex = Index, dtFrom = "not a date", dtTo = Iso(1) };
            Assert.Empty(Api.GET_MGR_POS_USERID_HIS_ALT(bad).lstPos);
        }

        /// <summary>One account with a deposit, a withdrawal, a credit, a closed buy and a sell left open.</summary>
        sealed class History
        {
            public long Login;
            public MQ_MGR_TRD_RESP Open, Close, Left;
            public USER_DEAL OpenDeal;

            public static History Book()
            {
                // The account gets its own group, i5\hist, which the group queries read.
                History h = new History { Login = NewAccount(50007, "i5\\hist") };
                // Deposit, withdrawal and credit leave a balance of 800 and a credit of 50.
                Api.MAKE_DEPOIST(new MT_TRANS_DEAL { Account = h.Login, Amount = 1000, Comment = "i5 dep", ManagerIndex = Index, oDeal = MT_DEAL.BALANCE });
                Api.MAKE_WITHDRAW(new MT_TRANS_DEAL { Account = h.Login, Amount = 200, Comment = "i5 wd", ManagerIndex = Index, oDeal = MT_DEAL.BALANCE });
                Api.MAKE_DEPOIST(new MT_TRANS_DEAL { Account = h.Login, Amount = 50, Comment = "i5 cr", ManagerIndex = Index, oDeal = MT_DEAL.CREDIT });
                h.Open = Api.MAKE_TRADE_DEAL(Request(h.Login, 0, 1.0, 1.25, "i5 h open"));
                // Closing at 1.3125 gives a profit of 6250, and the sell left open is the one
                // position still live.
                h.Close = Api.MAKE_TRADE_DEAL(Request(h.Login, 1, 1.0, 1.3125, "i5 h close", h.Open.PositionId));
                h.Left = Api.MAKE_TRADE_DEAL(Request(h.Login, 1, 0.5, 1.5, "i5 h left"));
                // The opening deal is read back so that its timestamp can be compared with
                // Open_Time on the closed position.
                h.OpenDeal = Api.GET_USER_DEALS(h.Login, At(-1), At(1), Index).lstDeal.Single(d => d.DealID == h.Open.DealId);
                return h;
            }
        }

        static MQ_MGR_TRD_REQ Request(long login, int side, double lots, double price, string comment, long position = 0)
        {
            return new MQ_MGR_TRD_REQ
            {
                ManagerIndex = Index, MT4Account = login, Symbol = Sym, oBSFlag = side, OPEN_CLOSE = (byte)(position > 0 ? 1 : 0),
                CounterTicket = position, Volumne = lots * 10000, OrderPrice = price, Comment = comment
            };
        }

        /// <summary>An account made through the library, after the symbol it trades exists.</summary>
        static long NewAccount(long login, string group)
        {
            // The symbol must exist before the account can trade it.
            EnsureSymbol();
            MT_USER_CREDENTIALS made = Api.ADD_USER(new MT_USER_INFO
            {
                ManagerIndex = Index, MT4Account = login, GroupName = group, First = "I5", Last = "Trader", EmailID = "i5@example.com",
                Phone = "1", Address = "A", City = "C", ZipCode = "Z", Country = "X", Leverage = 100
            });
            // The library must create the account under the login that was asked for.
            Assert.Equal(login, made.MT4Account);
            return login;
        }

        /// <summary>I5EUR (contract size 100000) added through the library from the seeded template symbol.</summary>
        static void EnsureSymbol()
        {
            lock (StandInServer.Sync)
            {
                // Only the existence check runs under StandInServer.Sync; the add runs after the
                // lock is released.
                if (StandInServer.Symbols.Exists(s => s.Symbol() == Sym))
                    return;
            }
            // Contract size 100000 is the basis of every profit check in this class.
            MQ_ADM_SYMBOL_COM symbol = new MQ_ADM_SYMBOL_COM { Symbol = Sym, Path = "I5\\" + Sym, Digits = 5, Base_Curr = "EUR", Profit_Curr = "USD", Margin_Curr = "EUR", Contractsize = 100000 };
            Assert.True(Api.ADD_EDIT_MQ_ADM_SYMBOL(new MQ_ADM_SYMBOL_COM_ADD { Flag = 1, oSymbolInfo = symbol }).Result);
        }

        /// <summary>The volume (1/10000 lot) of the account's one pending order, as the manager's order list gives it.</summary>
        static ulong PendingVolume(long login)
        {
            // The manager's order list is filtered by login and must hold exactly one order for
            // that account.
            return Api.GET_MGR_ORDS(new MQ_MGR_DATA_REQ_BY_MID { ManagerID = (int)TestServer.ManagerLogin }).Single(o => o.L == login).V;
        }

        /// <summary>
        /// At gives unpadded local times and Iso padded ones, each so many days from now; the
        /// history methods take the first form and the position-history parameter the second.
        /// </summary>
        static string At(int days) { return DateTime.Now.AddDays(days).ToString("yyyy-M-d H:m:s"); }
        static string Iso(int days) { return DateTime.Now.AddDays(days).ToString("yyyy-MM-dd HH:mm:ss"); }
    }
}
