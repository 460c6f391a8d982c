/*
 * These xUnit tests exercise deposits, withdrawals, credit, internal transfers and deal edits
 * through the MT5ManagerAPI instance and manager index that TestServer supplies. Each test first
 * creates its own account in the i4\money group with a distinct login. It then moves money or
 * edits deals and reads the outcome back through GET_USER_DEALS or GET_USER_ORDS over a fixed,
 * very wide date window. Failure paths use login 40999 or manager index 999 and check for a zero
 * ticket, a false Result or exact error text.
 */
using System;
using StructNxLib;
using Xunit;

namespace MT5ManagerAPI.Tests
{
    /// <summary>Deposits, withdrawals, credit, internal transfers and deal edits (logins 40000-40999).</summary>
    public class MoneyTests
    {
        /// <summary>
        /// No test in this file creates this login, so every call that targets it is expected to
        /// find no account.
        /// </summary>
        const long Unknown = 40999;
        /// <summary>
        /// From and To span wide enough that every deal and order falls inside the query, including
        /// ones moved an hour back or a minute ahead.
        /// </summary>
        const string From = "2000-01-01 00:00:00";
        const string To = "2100-01-01 00:00:00";

        static MT5ManagerAPI Api { get { return TestServer.Api; } }
        static int MI { get { return TestServer.Index; } }

        static long NewAccount(long login)
        {
            // The assert stops the test if the server did not create the requested login, before
            // any money moves.
            MT_USER_CREDENTIALS created = Api.ADD_USER_BASIC(new MT_USER_INFO_BASIC { ManagerIndex = MI, MTAccount = login, EmailID = login + "@i4.test", First = "I4", Last = "Money", GroupName = "i4\\money", Phone = "1" });
            Assert.Equal(login, created.MT4Account);
            return login;
        }

        static USER_DEAL_ALL Deals(long account)
        {
            return Api.GET_USER_DEALS(account, From, To, MI);
        }

        static USER_DEAL Deal(long account, long ticket)
        {
            // List.Find returns null when no deal has this ticket, which the delete test relies
            // on.
            return Deals(account).lstDeal.Find(d => d.DealID == ticket);
        }

        /// <summary>What the account's balance deals add up to.</summary>
        static double Net(long account)
        {
            USER_DEAL_ALL deals = Deals(account);
            // Withdraw comes back negative, so adding the two gives the net. Example: a 1000
            // deposit and a 400 transfer out give 1000 + -400 = 600.
            return deals.Deposit + deals.Withdraw;
        }

        static MQ_MGR_TRD_RESP Buy(long account, double price, string comment)
        {
            MQ_MGR_TRD_RESP opened = Api.MAKE_TRADE_DEAL_v3(new MQ_MGR_TRD_REQ { ManagerIndex = MI, MT4Account = account, Symbol = "EURUSD", oBSFlag = 0, OPEN_CLOSE = 0, Volumne = 10000, OrderPrice = price, Comment = comment });
            // Later tests cast DealId to int and look up OrderId, so both must be positive.
            Assert.True(opened.DealId > 0 && opened.OrderId > 0);
            return opened;
        }

        static string Stamp(long seconds)
        {
            // Formats Unix seconds as UTC in the same pattern as From and To, so the result can be
            // compared directly with USER_DEAL.Timestamp.
            return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        static void AssertReceipt(TRANS_RECEIPT receipt, double balance, double equity)
        {
            // ERR_MSG becomes the failure message, so a rejected operation shows the server's
            // reason.
            Assert.True(receipt.Ticket > 0, receipt.ERR_MSG);
            Assert.Equal(balance, receipt.Balance);
            Assert.Equal(equity, receipt.Equity);
            // No position is opened in these accounts, so margin should stay 0 and free margin
            // should equal equity.
            Assert.Equal(0, receipt.Margin);
            Assert.Equal(equity, receipt.FreeMargin);
        }

        [Fact]
        public void DepositsAndWithdrawalsBookDealsAndReturnTheNewFigures()
        {
            long account = NewAccount(40001);
            TRANS_RECEIPT first = Api.MAKE_DEPOIST(new MT_TRANS_DEAL { Account = account, Amount = 1000, Comment = "wire in", ManagerIndex = MI, oDeal = MT_DEAL.BALANCE });
            AssertReceipt(first, 1000, 1000);
            AssertReceipt(Api.MAKE_DEPOIST_BALANCE(account, 500, "card in", MI), 1500, 1500);
            TRANS_RECEIPT withdrawal = Api.MAKE_WITHDRAW(new MT_TRANS_DEAL { Account = account, Amount = 200, Comment = "wire out", ManagerIndex = MI, oDeal = MT_DEAL.BALANCE });
            AssertReceipt(withdrawal, 1300, 1300);
            Assert.Equal(account, withdrawal.MT4Accont);

            double balance = 1300;
            foreach (Func<long, double, string, int, TRANS_RECEIPT> withdraw in new Func<long, double, string, int, TRANS_RECEIPT>[] {
                Api.MAKE_WITHDRAW_BALANCE, Api.MAKE_WITHDRAW_BALANCE_TRADER, Api.MAKE_WITHDRAW_BALANCE_INVESTER, Api.MAKE_WITHDRAW_BALANCE_INSTANT })
            {
                // Each of the four withdrawal variants takes 100, so the balance runs 1200, 1100,
                // 1000 and 900.
                balance -= 100;
                AssertReceipt(withdraw(account, 100, "out", MI), balance, balance);
            }
            TRANS_RECEIPT credit = Api.MAKE_DEPOIST_CREDIT(account, 300, "bonus", MI);
            // Credit raises equity but not balance: 900 + 300 gives equity 1200, and withdrawing
            // 100 of credit leaves 1100.
            AssertReceipt(credit, 900, 1200);
            AssertReceipt(Api.MAKE_WITHDRAW_CREDIT(account, 100, "bonus back", MI), 900, 1100);

            USER_DEAL_ALL deals = Deals(account);
            // Nine deals are expected: two deposits, five withdrawals and two credit operations.
            // Credit is counted in the totals: 1000 + 500 + 300 = 1800, and -200 - 400 - 100 =
            // -700.
            Assert.Equal(9, deals.lstDeal.Count);
            Assert.Equal(1800, deals.Deposit);
            Assert.Equal(-700, deals.Withdraw);
            USER_DEAL booked = Deal(account, first.Ticket);
            Assert.Equal((1000.0, "wire in", BALANCE_CREDIT.BALANCE), (booked.Profit, booked.Comment, booked.oSubType));
            booked = Deal(account, withdrawal.Ticket);
            Assert.Equal((-200.0, DEPOIST_WITDRAW.WITDRAW), (booked.Profit, booked.oTransType));
            Assert.Equal(BALANCE_CREDIT.CREDIT, Deal(account, credit.Ticket).oSubType);
        }

        [Fact]
        public void MoneyForAnUnknownAccountOrIndexBooksNothing()
        {
            long account = NewAccount(40002);
            TRANS_RECEIPT deposit = Api.MAKE_DEPOIST_BALANCE(Unknown, 100, "", MI);
            TRANS_RECEIPT withdrawal = Api.MAKE_WITHDRAW(new MT_TRANS_DEAL { Account = Unknown, Amount = 100, ManagerIndex = MI, oDeal = MT_DEAL.BALANCE });
            TRANS_RECEIPT credit = Api.MAKE_WITHDRAW_CREDIT(Unknown, 100, "", MI);
            // All three failures share one message prefix, even the withdrawal and the credit
            // withdrawal.
            foreach (TRANS_RECEIPT receipt in new[] { deposit, withdrawal, credit })
            {
                Assert.Equal(0, receipt.Ticket);
                Assert.StartsWith("Failed to make depoist", receipt.ERR_MSG);
            }
            // A real account with an invalid manager index also fails, and the next check confirms
            // nothing was booked on that account.
            Assert.Equal(0, Api.MAKE_DEPOIST_BALANCE(account, 100, "", 999).Ticket);
            Assert.Empty(Deals(Unknown).lstDeal);
            Assert.Empty(Deals(account).lstDeal);
        }

        [Fact]
        public void ATransferWithdrawsFromTheSourceAndDepositsToTheDestination()
        {
            long source = NewAccount(40010);
            long dest = NewAccount(40011);
            Api.MAKE_DEPOIST_BALANCE(source, 1000, "fund", MI);
            MQ_INTERNAL_ACC_TRANSFER_RESP done = Api.MAKE_INTERNAL_TRANSFER(new MQ_INTERNAL_ACC_TRANSFER { uSource_Account = source, uDest_Account = dest, uAmount = 400, uManagerIndex = MI, uComment = "move" });
            Assert.True(done.Status);
            // The source deal carries the transfer comment and a negative amount, and the
            // destination deal carries the positive amount.
            Assert.Equal((-400.0, "move"), (Deal(source, done.uSource_Ticket).Profit, Deal(source, done.uSource_Ticket).Comment));
            Assert.Equal(400, Deal(dest, done.uDest_Ticket).Profit);
            // 1000 funded minus 400 transferred leaves 600.
            Assert.Equal(600, Net(source));
        }

        [Fact]
        public void AFailedTransferIsReversedToTheSourceAndAnUnknownSourceMovesNothing()
        {
            long source = NewAccount(40012);
            Api.MAKE_DEPOIST_BALANCE(source, 1000, "fund", MI);
            MQ_INTERNAL_ACC_TRANSFER_RESP failed = Api.MAKE_INTERNAL_TRANSFER(new MQ_INTERNAL_ACC_TRANSFER { uSource_Account = source, uDest_Account = Unknown, uAmount = 400, uManagerIndex = MI, uComment = "move" });
            Assert.False(failed.Status);
            // The source withdrawal is still booked even though the destination does not exist,
            // and no destination ticket is returned.
            Assert.True(failed.uSource_Ticket > 0);
            Assert.Equal(0, failed.uDest_Ticket);
            // The reversal is located by its generated comment, which embeds the source ticket and
            // the amount.
            USER_DEAL reversal = Deals(source).lstDeal.Find(d => d.Comment == "#Reversal - " + failed.uSource_Ticket + " for 400");
            Assert.Equal(400, reversal.Profit);
            // 1000 - 400 + 400 brings the net back to 1000.
            Assert.Equal(1000, Net(source));

            MQ_INTERNAL_ACC_TRANSFER_RESP none = Api.MAKE_INTERNAL_TRANSFER(new MQ_INTERNAL_ACC_TRANSFER { uSource_Account = Unknown, uDest_Account = source, uAmount = 400, uManagerIndex = MI, uComment = "move" });
            // An unknown source yields no tickets at all, and the existing account's net stays at
            // 1000.
            Assert.Equal((false, 0L, 0L), (none.Status, none.uSource_Ticket, none.uDest_Ticket));
            Assert.Equal(1000, Net(source));
        }

        [Fact]
        public void ADealsPriceAndTimeAreEditedAndAFailedEditIsNotReportedAsDone()
        {
            long account = NewAccount(40020);
            MQ_MGR_TRD_RESP trade = Buy(account, 1.1, "i4 edit");
            long earlier = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 3600;
            Assert.True(Api.UPDATE_ADM_BALANCE_DEAL_INFO(account, (int)trade.DealId, 1.2345, 0, MI, 0, earlier).Result);
            USER_DEAL edited = Deal(account, trade.DealId);
            // The edited time is compared as the formatted string that the deal list returns.
            Assert.Equal((1.2345, Stamp(earlier)), (edited.Price, edited.Timestamp));

            // A negative time, an unknown deal and an invalid index each return false. The price
            // check afterwards shows that none of them changed the deal.
            Assert.False(Api.UPDATE_ADM_BALANCE_DEAL_INFO(account, (int)trade.DealId, 1.5, 0, MI, 0, -1).Result);
            Assert.False(Api.UPDATE_ADM_BALANCE_DEAL_INFO(account, 999999, 1.5, 0, MI, 0, earlier).Result);
            Assert.False(Api.UPDATE_ADM_BALANCE_DEAL_INFO(account, (int)trade.DealId, 1.5, 0, 999, 0, earlier).Result);
            Assert.Equal(1.2345, Deal(account, trade.DealId).Price);
        }

        [Fact]
        public void ASlaveDealTakesItsMastersPriceAndAMissingDealFails()
        {
            long account = NewAccount(40021);
            MQ_MGR_TRD_RESP master = Buy(account, 1.1, "i4 master");
            MQ_MGR_TRD_RESP slave = Buy(account, 1.3, "i4 slave");
            Assert.True(Api.UPDATE_DEAL_BYREFER((int)master.DealId, (int)slave.DealId, MI).Result);
            // The slave deal, opened at 1.3, now carries the master's price of 1.1.
            Assert.Equal(1.1, Deal(account, slave.DealId).Price);

            Ret_BOOL noMaster = Api.UPDATE_DEAL_BYREFER(999999, (int)slave.DealId, MI);
            Ret_BOOL noSlave = Api.UPDATE_DEAL_BYREFER((int)master.DealId, 999999, MI);
            Ret_BOOL noIndex = Api.UPDATE_DEAL_BYREFER((int)master.DealId, (int)slave.DealId, 999);
            // The error strings, including their trailing space, are matched exactly.
            Assert.Equal((false, "Failed to Fetch Master deal "), (noMaster.Result, noMaster.ERR_DEV));
            Assert.Equal((false, "Failed to Fetch Slave deal "), (noSlave.Result, noSlave.ERR_DEV));
            Assert.Equal((false, "Invalid Manager Index "), (noIndex.Result, noIndex.ERR_DEV));
        }

        [Fact]
        public void OrderTimesFollowADealMovedEarlierOnly()
        {
            long account = NewAccount(40022);
            MQ_MGR_TRD_RESP moved = Buy(account, 1.1, "i4 order moved");
            MQ_MGR_TRD_RESP later = Buy(account, 1.1, "i4 order kept");
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Records the second order's time before any edits, so the test can later show that it
            // was left alone.
            long setup = Api.GET_USER_ORDS(account, From, To, MI).lstOrd.Find(o => o.OId == later.OrderId).Tm;
            // One deal moves an hour earlier and the other moves 60 seconds later than now.
            Api.UPDATE_ADM_BALANCE_DEAL_INFO(account, (int)moved.DealId, 1.1, 0, MI, 0, now - 3600);
            Api.UPDATE_ADM_BALANCE_DEAL_INFO(account, (int)later.DealId, 1.1, 0, MI, 0, now + 60);

            Assert.True(Api.UPDATE_DEALINFO_SAME_TO_ORDER(account, MI).Result);
            // A repeat call right after a successful sync is expected to return false.
            Assert.False(Api.UPDATE_DEALINFO_SAME_TO_ORDER(account, MI).Result);
            USER_ORD_ALL orders = Api.GET_USER_ORDS(account, From, To, MI);
            // Only the order whose deal moved earlier takes the deal's time, while the other order
            // keeps its original time.
            Assert.Equal(now - 3600, orders.lstOrd.Find(o => o.OId == moved.OrderId).Tm);
            Assert.Equal(setup, orders.lstOrd.Find(o => o.OId == later.OrderId).Tm);
        }

        [Fact]
        public void ADeletedDealIsGoneAndAnUnknownDealOrIndexFails()
        {
            long account = NewAccount(40030);
            TRANS_RECEIPT deposit = Api.MAKE_DEPOIST_BALANCE(account, 100, "to delete", MI);
            Assert.True(Api.DELETE_DEAL(new MQ_DEL_DEAL_PARAM { MID = MI, DealID = deposit.Ticket }).Result);
            // Deal returns null once the ticket is no longer in the account's deal list.
            Assert.Null(Deal(account, deposit.Ticket));

            Ret_BOOL again = Api.DELETE_DEAL(new MQ_DEL_DEAL_PARAM { MID = MI, DealID = deposit.Ticket });
            Ret_BOOL noIndex = Api.DELETE_DEAL(new MQ_DEL_DEAL_PARAM { MID = 999, DealID = deposit.Ticket });
            // Deleting an already deleted ticket fails with this exact text, while an invalid
            // index fails with the index message.
            Assert.Equal((false, "Failed to delete account "), (again.Result, again.ERR_DEV));
            Assert.Equal((false, "Invalid Manager Index "), (noIndex.Result, noIndex.ERR_DEV));
        }
    }
}
