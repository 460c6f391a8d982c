/*
 * Checks how the manager API delivers account activity: events pushed after INITIALIZE_TRADE_EVT,
 * per-account polling after SUBSCRIBE_ACCOUNT_EVT, and background loops that keep snapshots of
 * positions, accounts and manager statistics. Each test opens its own session through
 * TestServer.NewApi and TestServer.Connect, creates accounts in the i6 group with NewAccount and
 * trades with Trade. Handlers collect events into lists. Where a handler may add from another
 * thread, it locks the list, and the checks wait with TestServer.WaitFor instead of asserting at
 * once. A test that drops connections ends with TestServer.RestoreShared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using StructNxLib;
using Xunit;

namespace MT5ManagerAPI.Tests
{
    /// <summary>Pushed trade events, per-account events by polling, and the background snapshots.</summary>
    public class EventTests
    {
        /// <summary>
        /// Every account these tests create goes into this group. Manager 2032 is given the
        /// matching i6 wildcard in SeedManager2032.
        /// </summary>
        const string Group = "i6\\real";

        /// <summary>Manager 2032 is the fixed manager of PROCESS_OPEN_POS and UPLOAD_USERS; it gets the i6 groups.</summary>
        static void SeedManager2032()
        {
            // If manager 2032 exists, it only gets the i6 wildcard added; otherwise a new one is
            // created with it. The lock covers the lookup and the edit and is released before
            // AddManager is called.
            lock (StandInServer.Sync)
            {
                CIMTConManager manager = StandInServer.Managers.Find(m => m.Login() == 2032);
                if (manager != null)
                {
                    manager.GroupAdd("i6\\*");
                    return;
                }
            }
            TestServer.AddManager(2032, "Mgr2032#", "i6\\*");
        }

        /// <summary>
        /// Returns the login the server reports for the new account, and the tests use that login
        /// from then on.
        /// </summary>
        static long NewAccount(MT5ManagerAPI api, int index, long login, string first = "i6")
        {
            return api.ADD_USER_BASIC(new MT_USER_INFO_BASIC { ManagerIndex = index, MTAccount = login, First = first, Last = "Test", GroupName = Group, EmailID = login + "@i6.test", Phone = "1" }).MT4Account;
        }

        /// <summary>
        /// Opens a position with OPEN_CLOSE 0. When closePosition names a position, OPEN_CLOSE
        /// becomes 1 and CounterTicket carries that position. The volume of 10000 reads back as a
        /// lot of 1.0 from the poller and as 10000 in the position snapshot.
        /// </summary>
        static MQ_MGR_TRD_RESP Trade(MT5ManagerAPI api, int index, long login, string symbol, int buySell = 0, long closePosition = 0)
        {
            return api.MAKE_TRADE_DEAL(new MQ_MGR_TRD_REQ { ManagerIndex = index, MT4Account = login, Symbol = symbol, oBSFlag = buySell, OPEN_CLOSE = (byte)(closePosition > 0 ? 1 : 0), CounterTicket = closePosition, Volumne = 10000, OrderPrice = 1.25, Comment = "i6 " + symbol });
        }

        /// <summary>
        /// The poller's window for a newly subscribed account opens at its first pass, so a trade
        /// made before that pass is never reported: trades again until one is.
        /// </summary>
        static bool TradeUntilReported(MT5ManagerAPI api, int index, long login, string symbol, List<MQ_POSITION> seen)
        {
            // Up to three trades, each followed by a WaitFor with limit 5 for the symbol to
            // appear. The list is read under its own lock because the handler adds to it under
            // that lock.
            for (int i = 0; i < 3; i++)
            {
                Trade(api, index, login, symbol);
                if (TestServer.WaitFor(() => { lock (seen) return seen.Any(p => p.Symbol == symbol); }, 5))
                    return true;
            }
            return false;
        }

        [Fact]
        public void PushedEventsReportDepositsTradesAndDrops()
        {
            MT5ManagerAPI api = TestServer.NewApi("i6-push");
            int index = TestServer.Connect(api);
            long login = NewAccount(api, index, 60001);
            // Pushed events flow only after the trade event service has been started with the
            // manager's credentials.
            Assert.True(api.INITIALIZE_TRADE_EVT(TestServer.ManagerInfo()).Result);
            List<MQ_TRANS1> trans = new List<MQ_TRANS1>();
            List<MQ_POSITION> trades = new List<MQ_POSITION>();
            List<MT5ConnectArgs> connects = new List<MT5ConnectArgs>();
            // The handlers keep only this account's events, because other tests on the same server
            // make their own deposits and trades.
            api.Evt_Handler += (o, e) => { if (e.oTrans.Login == login) trans.Add(e.oTrans); };
            api.Evt_Open_Close += (o, e) => { if (e.oTrade.Account == login) trades.Add(e.oTrade); };
            api.Evt_Connect += (o, e) => connects.Add(e);

            // The deposit event is checked right after the call, without waiting, so it has
            // arrived by the time MAKE_DEPOIST_BALANCE returns. BAL_CREDIT 1 marks a balance
            // operation; the credit test sees 2.
            api.MAKE_DEPOIST_BALANCE(login, 500, "i6 deposit", index);
            MQ_TRANS1 deposit = Assert.Single(trans);
            Assert.Equal(500, deposit.Amount);
            Assert.Equal(1, deposit.BAL_CREDIT);

            Trade(api, index, login, "I6PUSH");
            MQ_POSITION open = Assert.Single(trades);
            Assert.Equal(("I6PUSH", BUY_SELL.BUY, OPEN_CLOSE.OPEN, 1.25), (open.Symbol, open.oBuy_Sell, open.oOpenClose, open.Price));
            Assert.True(open.Position > 0);
            // This session's log also records the trade event with its price.
            Assert.Contains("Evt_MT5Trade 1.25", TestServer.Log("i6-push"));

            // Dropping the server's connections raises Evt_Connect with MakeConnect false.
            // RestoreShared reconnects the shared session, which the drop also cut.
            StandInServer.DropConnections();
            Assert.Contains(connects, c => !c.MakeConnect);
            TestServer.RestoreShared();
        }

        [Fact]
        public void PushedEventsTellDealKindsApartAndRelayEachDealIdOnce()
        {
            MT5ManagerAPI api = TestServer.NewApi("i6-kinds");
            int index = TestServer.Connect(api);
            long login = NewAccount(api, index, 60002);
            // Two dealers on one library: every deal reaches the handlers twice.
            Assert.True(api.INITIALIZE_TRADE_EVT(TestServer.ManagerInfo()).Result);
            // Starting the service a second time succeeds and adds a second dealer instead of
            // failing.
            Assert.True(api.INITIALIZE_TRADE_EVT(TestServer.ManagerInfo()).Result);
            List<MQ_TRANS1> trans = new List<MQ_TRANS1>();
            List<MQ_POSITION> trades = new List<MQ_POSITION>();
            api.Evt_Handler += (o, e) => { if (e.oTrans.Login == login) trans.Add(e.oTrans); };
            api.Evt_Open_Close += (o, e) => { if (e.oTrade.Account == login) trades.Add(e.oTrade); };

            // The credit is reported once, with BAL_CREDIT 2, even though two dealers are running.
            api.MAKE_DEPOIST_CREDIT(login, 200, "i6 credit", index);
            MQ_TRANS1 credit = Assert.Single(trans);
            Assert.Equal((200.0, 2), (credit.Amount, credit.BAL_CREDIT));

            Trade(api, index, login, "I6KIND");
            // The trade adds nothing to the balance events, while each dealer reports the open:
            // two entries for one deal.
            Assert.Single(trans);
            Assert.Equal(2, trades.Count);
            Assert.All(trades, t => Assert.Equal(OPEN_CLOSE.OPEN, t.oOpenClose));

            // Closing the first reported position with a sell brings two more entries, the last of
            // them a SELL CLOSE.
            Trade(api, index, login, "I6KIND", 1, trades[0].Position);
            Assert.Equal(4, trades.Count);
            Assert.Equal((BUY_SELL.SELL, OPEN_CLOSE.CLOSE), (trades[3].oBuy_Sell, trades[3].oOpenClose));

            MT_MANAGER_INFO wrong = TestServer.ManagerInfo();
            wrong.Password = "wrong";
            // Starting the service with a wrong password fails with this fixed user message.
            Ret_BOOL failed = api.INITIALIZE_TRADE_EVT(wrong);
            Assert.False(failed.Result);
            Assert.Equal("Failed to start the service", failed.MSG_USER);
        }

        [Fact]
        public void SubscribedAccountsAreReportedByPollingUntilUnsubscribed()
        {
            MT5ManagerAPI api = TestServer.NewApi("i6-poll");
            // Two connections on one library. Each index keeps its own subscriptions, and the
            // first index's poller reports c below.
            int first = TestServer.Connect(api);
            int second = TestServer.Connect(api);
            long a = NewAccount(api, first, 60011), b = NewAccount(api, first, 60012), c = NewAccount(api, first, 60013);
            List<MQ_POSITION> seen = new List<MQ_POSITION>();
            api.Evt_Open_Close += (o, e) => { lock (seen) seen.Add(e.oTrade); };
            // Logins are cast to int for the subscription calls.
            Assert.True(api.SUBSCRIBE_ACCOUNT_EVT((int)a, first).Result);
            Assert.True(api.SUBSCRIBE_ACCOUNT_EVT((int)c, first).Result);
            // Subscribing an account that is already subscribed on the same index returns false.
            Assert.False(api.SUBSCRIBE_ACCOUNT_EVT((int)c, first).Result);
            Assert.True(api.SUBSCRIBE_ACCOUNT_EVT((int)b, second).Result);

            Assert.True(TradeUntilReported(api, first, a, "I6POLLA", seen));
            MQ_POSITION open;
            lock (seen)
                open = seen.First(p => p.Symbol == "I6POLLA");
            // The volume of 10000 sent by Trade reads back here as Lot 1.0.
            Assert.Equal((a, 1.0, OPEN_CLOSE.Open, BUY_SELL.BUY, 1.25), (open.Account, open.Lot, open.oOpenClose, open.oBuy_Sell, open.Price));
            // Passes come every 100 ms over windows that overlap by 3 seconds: each deal is still reported once.
            System.Threading.Thread.Sleep(1000);
            // A deal reported twice would leave fewer distinct (account, ticket) pairs than
            // entries.
            lock (seen)
                Assert.Equal(seen.Count, seen.Select(p => (p.Account, p.Ticket)).Distinct().Count());
            Assert.True(TradeUntilReported(api, second, b, "I6POLLB", seen));

            Assert.True(api.UNSUBSCRIBE_ACCOUNT_EVT((int)a, first).Result);
            Assert.False(api.UNSUBSCRIBE_ACCOUNT_EVT((int)a, first).Result);
            // Dropping the second index's subscriptions removes b as well. A second call finds
            // nothing to drop and returns false.
            Assert.True(api.UNSUBCRBE_MANAGER_EVENT(second).Result);
            Assert.False(api.UNSUBCRBE_MANAGER_EVENT(second).Result);
            Trade(api, first, a, "I6GONEA");
            Trade(api, first, b, "I6GONEB");
            // c's first pass came with a's report, so its trade is reported by the poller of the first index.
            Trade(api, first, c, "I6POLLC");
            // Waits up to 10 for c's trade. By then the trades of a and b, made just before it,
            // must not have been reported.
            Assert.True(TestServer.WaitFor(() => { lock (seen) return seen.Any(p => p.Symbol == "I6POLLC"); }, 10));
            lock (seen)
                Assert.DoesNotContain(seen, p => p.Symbol == "I6GONEA" || p.Symbol == "I6GONEB");
        }

        [Fact]
        public void BackgroundLoopsKeepSnapshotsOfPositionsAccountsAndManagers()
        {
            // Gives manager 2032 the i6 groups before its statistics are read below.
            SeedManager2032();
            MT5ManagerAPI api = TestServer.NewApi("i6-snap");
            int index = TestServer.Connect(api);
            // The first name "i6label" is read back as Ft in the account snapshot.
            long login = NewAccount(api, index, 60021, "i6label");
            api.MAKE_DEPOIST_BALANCE(login, 1000, "i6 deposit", index);
            Trade(api, index, login, "I6SNAP");
            // A pending order with OPEN_CLOSE 2, which the manager statistics below list among the
            // orders.
            api.MAKE_NEW_ORDER(new MTQ_NEW_ORDER { MgrIndex = index, Login = login, Symbol = "I6SNAP", Lot = 0.5, Price = 1.2, Comment = "i6 order", OPEN_CLOSE = 2 });
            MQ_MGR_DATA_REQ_BY_MID mgr = new MQ_MGR_DATA_REQ_BY_MID { ManagerID = 2032 };
            // The manager statistics are filled only while this manager is logged in; after
            // LOGOUT_MGR the position count reads 0.
            api.LOGIN_MGR(mgr);

            // The position snapshot is refreshed in the background, so the test waits up to 30 for
            // the trade to show up.
            Assert.True(TestServer.WaitFor(() => api.GET_USER_OPEN_RT(login, index).lstPos.Count == 1, 30));
            MQ_ADM_POS cached = api.GET_USER_OPEN_RT(login, index).lstPos[0];
            Assert.Equal(("I6SNAP", 10000UL), (cached.Sy, cached.V));

            Assert.True(TestServer.WaitFor(() => api.GET_VALIDATED_RULES_PF_USERS(index).lstAcc.Any(x => x.AC == login), 45));
            MT_USER_ACC snap = api.GET_VALIDATED_RULES_PF_USERS(index).lstAcc.First(x => x.AC == login);
            // After the deposit of 1000, both AB and AE read 1000.
            Assert.Equal(("i6label", 1000L, 1000L), (snap.Ft, snap.AB, snap.AE));
            Assert.Contains(api.VALIDATE_RULES_PF_USERS(index).lstAcc, x => x.AC == login && x.AB == 1000);
            // The int key, read after the Int64 one, stops the loop: no partial snapshot comes back.
            int zero = 0;
            // 190001L is boxed as Int64 and 190002 as Int32: these are the two key kinds the
            // comment above contrasts.
            Assert.Empty(api.VALIDATE_RULES_PF_USERS_L(new Hashtable { { 190001L, "i19" }, { 190002, "i19" } }, index, ref zero).lstAcc);
            Assert.Contains(api.VALIDATE_RULES_PF_USER_ALL(index).lstAcc, x => x.AC == login && x.AE == 1000);

            Assert.True(TestServer.WaitFor(() => api.GET_MGR_USER_POS_ORD_ONLINE(mgr).lstOrd.Any(o => o.L == login), 30));
            MTM_MGR_STAT stat = api.GET_MGR_USER_POS_ORD_ONLINE(mgr);
            Assert.Contains(stat.lstPos, p => p.L == login && p.Sy == "I6SNAP");
            Assert.Contains(stat.lstUsers, u => u.AC == login);
            api.LOGOUT_MGR(mgr);
            Assert.Equal(0, api.GET_MGR_USER_POS_ORD_ONLINE(mgr).Pos_Count);

            // Closing the cached position with a sell must empty the snapshot once the background
            // loop has run again.
            Trade(api, index, login, "I6SNAP", 1, cached.Pos);
            Assert.True(TestServer.WaitFor(() => api.GET_USER_OPEN_RT(login, index).lstPos.Count == 0, 30));
        }
    }
}
