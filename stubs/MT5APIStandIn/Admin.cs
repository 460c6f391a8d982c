// Stand-in for the trading server's client API (not the vendor's code): routes, gateways, network servers and server logs.
using System;
using System.Collections.Generic;
using MetaQuotes.MT5ManagerAPI;

namespace MetaQuotes.MT5CommonAPI
{
    public class CIMTConRoute : MTHolder
    {
    }

    public class CIMTConRouteDealer : MTHolder
    {
    }

    public class CIMTConCondition : MTHolder
    {
    }

    public class CIMTConGateway : MTHolder
    {
    }

    public class CIMTConParam : MTHolder
    {
    }

    public class CIMTConServer : MTHolder
    {
    }

    public class MTLogRecord : MTHolder
    {
    }

    public enum EnMTLogCode
    {
    }

    public enum EnMTLogType
    {
    }

    public enum EnMTLogRequestMode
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
