// Stand-in for the trading server's client API (not the vendor's code): orders, positions and the dealer's trade requests.
using System;
using System.Collections.Generic;
using MetaQuotes.MT5ManagerAPI;

namespace MetaQuotes.MT5CommonAPI
{
    public class CIMTOrder : MTHolder
    {
        public enum EnOrderType : uint
        {
            OP_BUY = 0,
            OP_SELL = 1,
            OP_BUY_LIMIT = 2,
            OP_SELL_LIMIT = 3,
            OP_BUY_STOP = 4,
            OP_SELL_STOP = 5,
            OP_BUY_STOP_LIMIT = 6,
            OP_SELL_STOP_LIMIT = 7,
            OP_CLOSE_BY = 8
        }
    }

    public class CIMTPosition : MTHolder
    {
    }

    public class CIMTRequest : MTHolder
    {
    }

    public class CIMTConfirm : MTHolder
    {
    }

    public class CIMTDealerSink
    {
    }

    public class CIMTOrderArray : MTHolderArray<CIMTOrder>
    {
    }

    public class CIMTPositionArray : MTHolderArray<CIMTPosition>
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
