// Stand-in for the trading server's client API (not the vendor's code): deals, balance operations and the deal history.
using System;
using System.Collections.Generic;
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
    }

    public class CIMTDealArray : MTHolderArray<CIMTDeal>
    {
    }
}

namespace MetaQuotes.MT5ManagerAPI
{
    public static partial class StandInServer
    {
    }

    public abstract partial class MTSession
    {
    }
}
