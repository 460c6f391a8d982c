// StructNxLib: the in-house transfer objects that MT5ManagerAPI takes and returns.
using System;
using System.Collections.Generic;
using MetaQuotes.MT5CommonAPI;

namespace StructNxLib
{
    /// <summary>
    /// Group names as plain strings, with ERROR_MSG for a failure text; GROUP_INFO_ALL carries
    /// names wrapped one per GROUP_INFO object instead.
    /// </summary>
    public class GROUP_ALL
    {
        public List<string> lstGroups;
        public string ERROR_MSG;
    }

    public class GROUP_INFO
    {
        public string GroupName;
    }

    public class GROUP_INFO_ALL
    {
        public List<GROUP_INFO> lstGroup;
        public string ERROR_MSG;
    }

    public class MGR_ADD_GROUP
    {
        public long Manager;
        public List<string> lstMgr;
    }

    /// <summary>
    /// lstGrp and lstRight are independent lists; nothing here ties a right to a particular group.
    /// </summary>
    public class MGR_ADD_PERMIT
    {
        public long Manager;
        public long ManagerRef;
        public List<string> lstGrp;
        public List<EN_MANAGER_RIGHT> lstRight;
    }

    public class MQ_GRP_SYMBOL_INFO
    {
        public string sSymbol;
        public int sSpread_Diff;
        public int sSpread_Bal;
        public int sMin;
        public int sMax;
        public int sStep;
    }

    public class MQ_MGR_GRP_SYMBOL
    {
        public string Secu;
        public string Symbol;
    }

    /// <summary>
    /// MarginMode and SoMode use the server's CIMTConGroup enums directly, so no mapping is needed
    /// when copying to or from a group; the three ENABLE_DISABLE fields take 0 for off and 1 for
    /// on.
    /// </summary>
    public class MTM_GRP_BRIEF
    {
        public string Group;
        public string Currency;
        public string Company;
        public string Server;
        public CIMTConGroup.EnMarginMode MarginMode;
        public int Digit;
        public double Margin;
        public double StopOut;
        public CIMTConGroup.EnStopOutMode SoMode;
        public ENABLE_DISABLE CO_NEG_BALANCE;
        public ENABLE_DISABLE WD_CREDIT;
        public ENABLE_DISABLE SO_HEDGED;
        /// <summary>
        /// oMarginFreeMode is a raw uint, while the profit part of the free margin mode goes in
        /// oMarginFreeModePL, whose enum has no named members and only carries the number.
        /// </summary>
        public uint oMarginFreeMode;
        public En_FREE_MARGIN_PROFIT_MODE oMarginFreeModePL;
        public List<MTM_GRP_SYMBOL_INFO> lstSymbols;
        public List<MTM_GRP_COMMISSION> lstCommission;
    }

    /// <summary>
    /// Range, Charge, CommType and the four Mode fields are raw uint numbers; lstCommTier holds the
    /// tiers of this one commission.
    /// </summary>
    public class MTM_GRP_COMMISSION
    {
        public string Name;
        public string Desc;
        public string Symbol;
        public uint Range;
        public uint Charge;
        public string TurnoverCurr;
        public uint CommType;
        public uint Mode_Action;
        public uint Mode_Charge;
        public uint Mode_Entry;
        public uint Mode_Profit;
        public List<MTM_GRP_COMM_TIER> lstCommTier;
    }

    public class MTM_GRP_COMMISSION_ADD
    {
        public string Group;
        /// <summary>1 adds a new commission, 2 edits the one with the same name.</summary>
        public int Edit_Add;
        public MTM_GRP_COMMISSION oGrpComm;
    }

    public class MTM_GRP_COMMISSION_DEL
    {
        public string Group;
        public string Comm;
    }

    /// <summary>
    /// Commisison is spelled as it stands; Mode and Type are raw uint numbers like those in
    /// MTM_GRP_COMMISSION.
    /// </summary>
    public class MTM_GRP_COMM_TIER
    {
        public double From;
        public double To;
        public double Max;
        public double Min;
        public double Commisison;
        public string Currency;
        public uint Mode;
        public uint Type;
    }

    /// <summary>
    /// Margin is text here, unlike the double Margin of MTM_GRP_BRIEF and MTM_GRP_SYMBOL_ADD.
    /// </summary>
    public class MTM_GRP_INFO
    {
        public string Group;
        public string Currency;
        public string Company;
        public string Server;
        public CIMTConGroup.EnMarginMode Mode;
        public string Type;
        public string RiskMgr;
        public string Margin;
    }

    /// <summary>
    /// Carries the same margin and stop-out settings as MTM_GRP_BRIEF but without currency,
    /// company, server, digits or commissions; MTM_GRP_ADD repeats these fields and adds GroupRef.
    /// </summary>
    public class MTM_GRP_SYMBOL_ADD
    {
        public string Group;
        public CIMTConGroup.EnMarginMode MarginMode;
        public CIMTConGroup.EnStopOutMode SoMode;
        public double Margin;
        public double StopOut;
        public ENABLE_DISABLE WD_CREDIT;
        public ENABLE_DISABLE CO_NEG_BALANCE;
        public ENABLE_DISABLE SO_HEDGED;
        public uint oMarginFreeMode;
        public En_FREE_MARGIN_PROFIT_MODE oMarginFreeModePL;
        public List<MTM_GRP_SYMBOL_INFO> lstSymbols;
    }

    public class MTM_GRP_SYMBOL_INFO
    {
        public string Symbol;
        public CIMTConSymbol.EnExecutionMode ExecMode;
        public CIMTConSymbol.EnTradeMode TradeMode;
        /// <summary>
        /// The three flag lists hold one enum value per entry rather than a single combined mask.
        /// </summary>
        public List<EnFillingFlags> fillFlag;
        public List<EnExpirationFlags> expireFlags;
        public List<EnOrderFlags> ordFlag;
        public int FreezeLevel;
        public int StopsLevel;
        public int SpreadDiff;
        public int SpreadDiffBal;
        /// <summary>
        /// The volume and margin amounts from VolLimit to MarginRateLiquidity are long integers,
        /// while the rate multipliers from MarginRateInitial onward are double.
        /// </summary>
        public long VolLimit;
        public long VolMax;
        public long VolMin;
        public long VolStep;
        public long MarginHedged;
        public long MarginInitial;
        public long MarginMaintenance;
        public long MarginLmt;
        public long MarginRateCurrency;
        public long MarginRateLiquidity;
        public double MarginRateInitial;
        public double Currency_M;
        public double Liquidity_M;
        /// <summary>
        /// The INITIAL_ and MAINTAIN_ fields come in _B and _S pairs; MTM_GRP_SYMBOL_MARGIN_RATE
        /// uses the same sixteen names together with Currency_M and Liquidity_M.
        /// </summary>
        public double INITIAL_MK_B;
        public double INITIAL_MK_S;
        public double INITIAL_LM_B;
        public double INITIAL_LM_S;
        public double INITIAL_ST_B;
        public double INITIAL_ST_S;
        public double INITIAL_SL_B;
        public double INITIAL_SL_S;
        public double MAINTAIN_MK_B;
        public double MAINTAIN_MK_S;
        public double MAINTAIN_LM_B;
        public double MAINTAIN_LM_S;
        public double MAINTAIN_ST_B;
        public double MAINTAIN_ST_S;
        public double MAINTAIN_SL_B;
        public double MAINTAIN_SL_S;
        public CIMTConSymbol.EnSwapMode SwapMode;
        public double Swap_Long;
        public double Swap_Short;
        public double Swap_Sunday;
        public double Swap_Monday;
        public double Swap_Tuesday;
        public double Swap_Wednesday;
        public double Swap_Thursday;
        public double Swap_Friday;
        public double Swap_Saturday;
        public int SwapYrDay;
    }

    public class MTM_INFO
    {
        public long Manager;
        public string Name;
        public string Server;
        public List<string> lstGrps;
        /// <summary>
        /// lstPermit uses the same EN_MANAGER_RIGHT values as MGR_ADD_PERMIT.lstRight.
        /// </summary>
        public List<EN_MANAGER_RIGHT> lstPermit;
    }

    /// <summary>
    /// Manager rights, cast to CIMTConManager.EnManagerRights, which keeps rights by these numbers.
    /// The pump-mode and data entries are only listed by the constructors.
    /// </summary>
    public enum EN_MANAGER_RIGHT
    {
        /// <summary>
        /// Values run from 0 to 56 with no gaps or repeats, so each name maps to exactly one number
        /// and back.
        /// </summary>
        MANAGER_ENABLED = 0,
        USER_PASSWORD = 1,
        USERS_CERT = 2,
        USER_2FA = 3,
        USER_OTP = 4,
        MARGIN_MODE = 5,
        NEWS_CREATE = 6,
        ACCESS_GATEWAYS = 7,
        FEEDERS_MONITOR = 8,
        MANAGE_ACCOUNT = 9,
        MANAGE_IB = 10,
        ADMIN_PERMISSIONS = 11,
        FEEDERS_CONFIG = 12,
        ACCESS_TELEGRAM = 13,
        CUST_CHANGE_PHONE = 14,
        CUST_CHANGE_COUNTRY = 15,
        CUST_CHANGE_EMAIL = 16,
        CUST_CHANGE_NAME = 17,
        EN_PUMP_MODE_USERS = 18,
        EN_PUMP_MODE_POSITIONS = 19,
        MT_USER_DATA_READ = 20,
        MT_USER_DATA_WRITE = 21,
        MT_USER_DATA_TRADE_READ = 22,
        MT_USER_DATA_TRADE_WRITE = 23,
        MT_USER_DATA_CHANGE_READ = 24,
        MT_USER_DATA_CHANGE_WRITE = 25,
        MT_USER_DATA_EMAIL_READ = 26,
        MT_USER_DATA_EMAIL_WRITE = 27,
        MT_USER_DATA_PERMISSIONS_READ = 28,
        MT_USER_DATA_PERMISSIONS_WRITE = 29,
        MT_DATA_DATA_SECURITIES = 30,
        MT_DATA_TYPE_SECURITIES = 31,
        MT_DATA_SECURITIES_READ = 32,
        MT_DATA_SECURITIES_WRITE = 33,
        MT_DATA_TYPE_SYMBOLS = 34,
        MT_DATA_SYMBOLS_READ = 35,
        MT_DATA_SYMBOLS_WRITE = 36,
        MT_DATA_DATA_REPORTS = 37,
        MT_DATA_REPORTS_READ = 38,
        MT_DATA_REPORTS_DOWNLOAD = 39,
        MT_DATA_DATA_COMMON = 40,
        MT_DATA_COMMON_READ = 41,
        MT_DATA_COMMON_WRITE = 42,
        MT_DATA_DATA_TRADES = 43,
        MT_DATA_TRADES_READ = 44,
        MT_DATA_TRADES_WRITE = 45,
        MT_DATA_TRADES_SPLIT = 46,
        MT_DATA_TRADES_MARGIN = 47,
        MT_DATA_TRADES_PROCESS = 48,
        MT_DATA_TRADES_DOWNLOAD = 49,
        MT_SERVER_DATA_READ = 50,
        MT_SERVER_DATA_WRITE = 51,
        MT_SERVER_LOGS_DOWNLOAD = 52,
        MT_GATEWAYS_READ = 53,
        MT_MANAGER_CLIENTS_READ = 54,
        MT_MANAGER_CLIENTS_SEND = 55,
        MT_MANAGER_CLIENTS_WRITE = 56
    }

    /// <summary>
    /// The group margin modes the code tests for, by the numbers of CIMTConGroup.EnMarginMode
    /// (0, retail netting, is the default a group starts with). The code stores the server's value
    /// unchanged (MTM_GRP_INFO.Mode) and compares it with these names; the operators below make
    /// that comparison, by number.
    /// </summary>
    public enum EN_MARGIN_MODE
    {
        /// <summary>
        /// EXCHANGE and Exchange share 1, and HEDGE and Hedging share 2; with two names on one
        /// value, the text from Enum.ToString does not tell which of the two names was written.
        /// </summary>
        EXCHANGE = 1,
        Exchange = 1,
        HEDGE = 2,
        Hedging = 2
    }

    public static class EN_MARGIN_MODE_Compare
    {
        /// <summary>
        /// An extension block adds static operators for the EN_MARGIN_MODE type; C# requires == and
        /// != to be declared together, and both take the server mode on the left, so a comparison
        /// written with the EN_MARGIN_MODE value first does not use them.
        /// </summary>
        extension(EN_MARGIN_MODE)
        {
            // Both sides are widened to long and compared as numbers: a mode of 2 equals HEDGE and
            // Hedging, while the default mode 0 equals no name here, so == gives false and !=
            // gives true against any of them.
            public static bool operator ==(CIMTConGroup.EnMarginMode mode, EN_MARGIN_MODE value) => (long)mode == (long)value;
            public static bool operator !=(CIMTConGroup.EnMarginMode mode, EN_MARGIN_MODE value) => (long)mode != (long)value;
        }
    }

    /// <summary>Numbers as CIMTConGroup.MarginFreeProfitMode() gives them (cast through int).</summary>
    public enum En_FREE_MARGIN_PROFIT_MODE
    {
    }
}

// The request objects of the group symbol settings calls.
namespace StructNxLib.Common
{
    /// <summary>
    /// StructNxLib.Common is nested in StructNxLib, so ENABLE_DISABLE, En_FREE_MARGIN_PROFIT_MODE
    /// and MTM_GRP_SYMBOL_INFO resolve here without a using directive. The weekday fields below are
    /// doubles and DayinYr is an int.
    /// </summary>
    public class MGR_GRP_SYMBOL_SWAP
    {
        public string Grp;
        public string Symbol;
        public CIMTConSymbol.EnSwapMode oMode;
        public double Swap_LONG_Pos;
        public double Swap_SHORT_Pos;
        public double Sunday_M;
        public double Monday_M;
        public double Tuesday_M;
        public double Wednesday_M;
        public double Thursday_M;
        public double Friday_M;
        public double Saturday_M;
        public int DayinYr;
    }

    public class MTM_GRP_ADD
    {
        /// <summary>The group to write; GroupRef names the template group it is copied from.</summary>
        public string Group;
        /// <summary>
        /// Same fields as MTM_GRP_SYMBOL_ADD plus GroupRef, but declared in StructNxLib.Common, so
        /// callers need that namespace to name it.
        /// </summary>
        public string GroupRef;
        public CIMTConGroup.EnMarginMode MarginMode;
        public CIMTConGroup.EnStopOutMode SoMode;
        public double Margin;
        public double StopOut;
        public ENABLE_DISABLE WD_CREDIT;
        public ENABLE_DISABLE CO_NEG_BALANCE;
        public ENABLE_DISABLE SO_HEDGED;
        public uint oMarginFreeMode;
        public En_FREE_MARGIN_PROFIT_MODE oMarginFreeModePL;
        public List<MTM_GRP_SYMBOL_INFO> lstSymbols;
    }

    public class MTM_GRP_SYMBOL_MARGIN
    {
        public string Group;
        /// <summary>
        /// MarginCall and StopOut are decimal here, while MTM_GRP_BRIEF and MTM_GRP_SYMBOL_ADD hold
        /// margin and stop-out as double, so values moving between them need an explicit
        /// conversion.
        /// </summary>
        public decimal MarginCall;
        public decimal StopOut;
        /// <summary>0 stop-out in percent, 1 in money.</summary>
        public int Perc_Money;
        /// <summary>
        /// WithdrawCredit and CompensateNeg take ENABLE_DISABLE values, 0 for off and 1 for on.
        /// </summary>
        public ENABLE_DISABLE WithdrawCredit;
        public ENABLE_DISABLE CompensateNeg;
    }

    public class MTM_GRP_SYMBOL_MARGIN_RATE
    {
        public string Group;
        public string Symbol;
        /// <summary>
        /// After Group and Symbol, the eighteen doubles carry the same names as the margin fields
        /// of MTM_GRP_SYMBOL_INFO.
        /// </summary>
        public double Currency_M;
        public double Liquidity_M;
        public double INITIAL_MK_B;
        public double INITIAL_MK_S;
        public double INITIAL_LM_B;
        public double INITIAL_LM_S;
        public double INITIAL_ST_B;
        public double INITIAL_ST_S;
        public double INITIAL_SL_B;
        public double INITIAL_SL_S;
        public double MAINTAIN_MK_B;
        public double MAINTAIN_MK_S;
        public double MAINTAIN_LM_B;
        public double MAINTAIN_LM_S;
        public double MAINTAIN_ST_B;
        public double MAINTAIN_ST_S;
        public double MAINTAIN_SL_B;
        public double MAINTAIN_SL_S;
    }

    public class MTM_GRP_SYMBOL_SPREAD
    {
        public string Group;
        public string Symbol;
        public int SpreadDiff;
        public int BalanceDiff;
        /// <summary>
        /// HedgedMargin, InitialMargin and MaintainMargin are decimal, whereas MTM_GRP_SYMBOL_INFO
        /// keeps MarginHedged, MarginInitial and MarginMaintenance as long; converting between them
        /// needs an explicit cast, and going to long drops any fraction.
        /// </summary>
        public decimal HedgedMargin;
        public decimal InitialMargin;
        public decimal MaintainMargin;
    }
}
