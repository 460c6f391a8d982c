// Stand-in for the trading server's client API (not the vendor's code): deals, balance operations and the deal history.
using System;
using System.Collections.Generic;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;

namespace MetaQuotes.MT5CommonAPI
{
    public class CIMTDeal : MTHolder
    {
        public enum EnDealAction : uint
        {
            DEAL_BUY = 0,
            DEAL_SELL = 1,
            DEAL_BALANCE = 2,
            DEAL_CREDIT = 3,
            DEAL_CHARGE = 4,
            DEAL_CORRECTION = 5
        }

        public enum EnEntryFlag : uint
        {
            ENTRY_IN = 0, DEAL_ENTRY_IN = 0,
            ENTRY_OUT = 1, DEAL_ENTRY_OUT = 1
        }

        /// <summary>The deal's ticket, given by the store when the deal is added.</summary>
        public ulong Deal() => Get<ulong>();
        public ulong Login() => Get<ulong>();
        public ulong Order() => Get<ulong>();
        public ulong PositionID() => Get<ulong>();
        /// <summary>An EnDealAction number.</summary>
        public uint Action() => Get<uint>();
        /// <summary>An EnEntryFlag number.</summary>
        public uint Entry() => Get<uint>();
        public uint Reason() => Get<uint>();
        public string Symbol() => Get<string>();
        public string Comment() => Get<string>();
        /// <summary>Seconds since 1970.</summary>
        public long Time() => Get<long>();
        public MTRetCode Time(long value) => Set(value);
        /// <summary>Volume in 1/10000 lot.</summary>
        public ulong Volume() => Get<ulong>();
        public ulong VolumeClosed() => Get<ulong>();
        public double Price() => Get<double>();
        public MTRetCode Price(double value) => Set(value);
        public double PricePosition() => Get<double>();
        public double PriceSL() => Get<double>();
        public double PriceTP() => Get<double>();
        public double MarketBid() => Get<double>();
        public double MarketAsk() => Get<double>();
        public double MarketLast() => Get<double>();
        /// <summary>The trade's profit, or the amount of a balance or credit deal.</summary>
        public double Profit() => Get<double>();
        public double Commission() => Get<double>();
        public double Fee() => Get<double>();
    }

    public class CIMTDealArray : MTHolderArray<CIMTDeal>
    {
    }
}

namespace MetaQuotes.MT5ManagerAPI
{
    public static partial class StandInServer
    {
        /// <summary>The stored deal with that ticket, or null. Call under Sync.</summary>
        internal static CIMTDeal FindDeal(ulong ticket)
        {
            return Deals.Find(d => d.V<ulong>("Deal") == ticket);
        }
    }

    public abstract partial class MTSession
    {
        public CIMTDeal DealCreate()
        {
            return new CIMTDeal();
        }

        public CIMTDealArray DealCreateArray()
        {
            return new CIMTDealArray();
        }

        /// <summary>
        /// Fills deals with copies of the login's deals whose time lies in [from, to] (seconds,
        /// both ends included), oldest first. Nothing found: the array is left empty and the
        /// answer is MT_RET_ERR_NOTFOUND.
        /// </summary>
        public MTRetCode DealRequest(ulong login, long from, long to, CIMTDealArray deals)
        {
            if (deals == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (StandInServer.Sync)
                return FillDeals(deals, StandInServer.Deals.FindAll(d => d.V<ulong>("Login") == login), from, to);
        }

        /// <summary>Copies the deal with that ticket into deal; MT_RET_ERR_NOTFOUND when there is none.</summary>
        public MTRetCode DealRequest(ulong ticket, CIMTDeal deal)
        {
            return StandInServer.CopyFound(StandInServer.Deals, d => d.V<ulong>("Deal") == ticket, deal);
        }

        /// <summary>
        /// As DealRequest by login, for the deals of every stored account whose group fits the
        /// mask (see StandInServer.GroupMatches).
        /// </summary>
        public MTRetCode DealRequestByGroup(string group, long from, long to, CIMTDealArray deals)
        {
            if (deals == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (StandInServer.Sync)
            {
                HashSet<ulong> logins = new HashSet<ulong>();
                foreach (CIMTUser user in StandInServer.Users)
                    if (StandInServer.GroupMatches(user.V<string>("Group"), group))
                        logins.Add(user.V<ulong>("Login"));
                return FillDeals(deals, StandInServer.Deals.FindAll(d => logins.Contains(d.V<ulong>("Login"))), from, to);
            }
        }

        /// <summary>
        /// Replaces the stored deal that has this deal's ticket; MT_RET_ERR_NOTFOUND when there is
        /// none, MT_RET_ERR_PARAMS for a time before 1970 (not a server time).
        /// </summary>
        public MTRetCode DealUpdate(CIMTDeal deal)
        {
            if (deal == null || deal.V<long>("Time") < 0)
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (StandInServer.Sync)
            {
                int index = StandInServer.Deals.FindIndex(d => d.V<ulong>("Deal") == deal.V<ulong>("Deal"));
                if (index < 0)
                    return MTRetCode.MT_RET_ERR_NOTFOUND;
                StandInServer.Deals[index] = deal.Clone<CIMTDeal>();
                return MTRetCode.MT_RET_OK;
            }
        }

        /// <summary>Removes the deal with that ticket; MT_RET_ERR_NOTFOUND when there is none.</summary>
        public MTRetCode DealDelete(ulong ticket)
        {
            lock (StandInServer.Sync)
            {
                CIMTDeal stored = StandInServer.FindDeal(ticket);
                if (stored == null)
                    return MTRetCode.MT_RET_ERR_NOTFOUND;
                StandInServer.Deals.Remove(stored);
                return MTRetCode.MT_RET_OK;
            }
        }

        /// <summary>
        /// Books a balance (action 2) or credit (action 3) deal of amount for the login, stamped
        /// now, and moves the account's Balance or Credit by the amount (a negative amount takes
        /// money off). ticket gets the new deal's ticket. Unknown login: MT_RET_ERR_NOTFOUND and
        /// no deal; any other action: MT_RET_ERR_PARAMS.
        /// </summary>
        public MTRetCode DealerBalance(ulong login, double amount, uint action, string comment, out ulong ticket)
        {
            ticket = 0;
            string field;
            if (action == (uint)CIMTDeal.EnDealAction.DEAL_BALANCE)
                field = "Balance";
            else if (action == (uint)CIMTDeal.EnDealAction.DEAL_CREDIT)
                field = "Credit";
            else
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (StandInServer.Sync)
            {
                CIMTUser user = StandInServer.FindUser(login);
                if (user == null)
                    return MTRetCode.MT_RET_ERR_NOTFOUND;
                user.V(field, user.V<double>(field) + amount);
            }
            CIMTDeal deal = new CIMTDeal();
            deal.V("Action", action);
            deal.V("Entry", (uint)CIMTDeal.EnEntryFlag.ENTRY_IN);
            deal.V("Login", login);
            deal.V("Profit", amount);
            deal.V("Comment", comment ?? "");
            deal.V("Symbol", "");
            deal.V("Time", StandInServer.TimeNow());
            StandInServer.AddDeal(deal);
            ticket = deal.V<ulong>("Deal");
            return Journal(MTRetCode.MT_RET_OK, login, field + " " + amount + ", deal #" + ticket);
        }

        /// <summary>Puts copies of the deals timed in [from, to] into the array, oldest first (ties by ticket).</summary>
        static MTRetCode FillDeals(CIMTDealArray deals, List<CIMTDeal> candidates, long from, long to)
        {
            deals.m_items.Clear();
            foreach (CIMTDeal deal in candidates)
            {
                long time = deal.V<long>("Time");
                if (time >= from && time <= to)
                    deals.m_items.Add(deal.Clone<CIMTDeal>());
            }
            deals.m_items.Sort((a, b) =>
            {
                int byTime = a.V<long>("Time").CompareTo(b.V<long>("Time"));
                return byTime != 0 ? byTime : a.V<ulong>("Deal").CompareTo(b.V<ulong>("Deal"));
            });
            return deals.m_items.Count > 0 ? MTRetCode.MT_RET_OK : MTRetCode.MT_RET_ERR_NOTFOUND;
        }
    }
}
