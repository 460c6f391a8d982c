// Stand-in for the trading server's client API (not the vendor's code): groups, their symbols and commissions, and managers.
using System;
using System.Collections.Generic;
using MetaQuotes.MT5ManagerAPI;

namespace MetaQuotes.MT5CommonAPI
{
    public class CIMTConGroup : MTHolder
    {
    }

    public class CIMTConGroupSymbol : MTHolder
    {
    }

    public class CIMTConCommission : MTHolder
    {
    }

    public class CIMTConCommTier : MTHolder
    {
    }

    public class CIMTConManager : MTHolder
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
