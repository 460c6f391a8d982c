// Stand-in for the trading server's client API (not the vendor's code): accounts, their money figures, online users, mail, exposure and summary.
using System;
using System.Collections.Generic;
using MetaQuotes.MT5ManagerAPI;

namespace MetaQuotes.MT5CommonAPI
{
    public class CIMTUser : MTHolder
    {
        public enum EnUsersRights : ulong
        {
            USER_RIGHT_ENABLED = 1,
            USER_RIGHT_PASSWORD = 2,
            USER_RIGHT_TRADE_DISABLED = 4,
            USER_RIGHT_TRAILING = 32,
            USER_RIGHT_EXPERT = 64,
            USER_RIGHT_REPORTS = 256
        }

        public enum EnUsersPasswords : uint
        {
            USER_PASS_MAIN = 0,
            USER_PASS_INVESTOR = 1
        }
    }

    public class CIMTAccount : MTHolder
    {
    }

    public class CIMTOnline : MTHolder
    {
    }

    public class CIMTMail : MTHolder
    {
    }

    public class CIMTExposure : MTHolder
    {
    }

    public class CIMTSummary : MTHolder
    {
    }

    public class CIMTUserArray : MTHolderArray<CIMTUser>
    {
    }

    public class CIMTAccountArray : MTHolderArray<CIMTAccount>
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
