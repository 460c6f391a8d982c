// Stand-in for the trading server's client API (not the vendor's code): symbols, their sessions, ticks, chart bars and feeders.
using System;
using System.Collections.Generic;
using MetaQuotes.MT5ManagerAPI;

namespace MetaQuotes.MT5CommonAPI
{
    public class CIMTConSymbol : MTHolder
    {
    }

    public class CIMTConSymbolSession : MTHolder
    {
    }

    public class MTTick : MTHolder
    {
    }

    public class MTTickShort : MTHolder
    {
    }

    public class MTTickStat : MTHolder
    {
    }

    public class MTChartBar : MTHolder
    {
    }

    public class CIMTConFeeder : MTHolder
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
