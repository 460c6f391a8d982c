// StructNxLib: the in-house transfer objects that MT5ManagerAPI takes and returns.
using System;
using System.Collections.Generic;

namespace StructNxLib
{
    /// <summary>One closed (or, in GET_DEAL_ALL, opening/balance) trade row of an account's deal report.</summary>
    public class CLOSED
    {
        public int Ticket;
        public long DealId;
        public int PositionId;
        public long MT4Account;
        public string Symbol;
        public double Lot;
        public double Open_Price;
        public double Close_Price;
        /// <summary>The open time as text; GET_DEAL_ALL puts the deal comment here instead.</summary>
        public string Open_Time;
        public double Open_Time_Sec;
        public string Close_Time;
        /// <summary>Seconds since 1970 of the deal.</summary>
        public double Timestamp;
        public double Profit;
        public double Commission;
        public double Swap;
        public string Comment;
        public BUY_SELL oBSFlag;
        public OPEN_CLOSE uTradeFlag;
    }

    public class CLOSED_ALL
    {
        public List<CLOSED> lstCLOSE;
        public double P_L;
        public double Depoist;
        public double Withdraw;
        /// <summary>1 when the deal request failed with anything but "nothing found".</summary>
        public int ERR_COUNT;
    }

    /// <summary>One deal of a group report (GET_ADM_RPT_DEAL_GROUPS), with short field names.</summary>
    public class MQ_ADM_DEAL
    {
        public string Tm;
        public long L;
        public long Ord;
        public long Pos;
        public long Deal;
        public string Sy;
        /// <summary>The raw deal action number.</summary>
        public int Action;
        /// <summary>The raw deal entry number.</summary>
        public int In_Out;
        public ulong V;
        public double P;
        public double TP;
        public double SL;
        public double MA;
        public double MB;
        public double ML;
        public int Re;
        public double Co;
        public double Fee;
        public double Pr;
        public string Cm;
    }

    public class MQ_DEL_DEAL_PARAM
    {
        public int MID;
        public long DealID;
    }

    public class MQ_INTERNAL_ACC_TRANSFER
    {
        public long uSource_Account;
        public long uDest_Account;
        public double uAmount;
        public long uDealerId;
        public int uManagerIndex;
        public string uComment;
    }

    public class MQ_INTERNAL_ACC_TRANSFER_RESP
    {
        public bool Status;
        public string MSG_USER;
        public long uSource_Ticket;
        public long uDest_Ticket;
    }

    public class MQ_MGR_CLOSED_POS_BY_USERID
    {
        public MQ_MGR_ACCOUNT_INFO oAccount;
        public List<MQ_ADM_POS> lstPos;
    }

    public class MQ_MGR_CLOSE_DEAL_INFO
    {
        public long Account;
        public long Deal;
        public long Position;
        public double Price;
        /// <summary>Volume in 1/10000 lot.</summary>
        public long Qty;
        /// <summary>Seconds since 1970.</summary>
        public long Timestamp;
    }

    /// <summary>A balance or credit transaction relayed by the deal event.</summary>
    public class MQ_TRANS1
    {
        public long Login;
        public double Amount;
        /// <summary>1 for a balance deal, 2 for a credit deal.</summary>
        public int BAL_CREDIT;
    }

    public class MQ_USER_HISTORY
    {
        public List<USER_DEAL> lstDeal;
        public List<MQ_USER_POS> lstPos;
        /// <summary>Deposits (De), withdrawals (Wd, negative), commission, swap and trade profit totals.</summary>
        public double De;
        public double Wd;
        public double Com;
        public double Sw;
        public double PL;
    }

    /// <summary>A balance or credit operation to book through DealerBalance.</summary>
    public class MT_TRANS_DEAL
    {
        public long Account;
        public double Amount;
        public string Comment;
        public long DealerId;
        public int ManagerIndex;
        public MT_DEAL oDeal;
    }

    public class TRANS_RECEIPT
    {
        public long Ticket;
        public long MT4Accont;
        public double Balance;
        public double Margin;
        public double FreeMargin;
        public double Equity;
        public string ERR_MSG;
    }

    public class USER_DEAL
    {
        public long Account;
        public long OrderID;
        public long PositionID;
        public long DealID;
        public string Symbol;
        /// <summary>Volume in 1/10000 lot, as the server gives it.</summary>
        public ulong Volume;
        public double Price;
        public double SL;
        public double TP;
        public double Profit;
        public double Commission;
        public string Comment;
        /// <summary>Deal time as "yyyy-MM-dd HH:mm:ss".</summary>
        public string Timestamp;
        public BUY_SELL_I Buy_Sell;
        public BALANCE_CREDIT oSubType;
        public DEPOIST_WITDRAW oTransType;
        public DEAL_IN_OUT oINT;
    }

    public class USER_DEAL_ALL
    {
        public List<USER_DEAL> lstDeal;
        public double Deposit;
        public double Withdraw;
        public double Commission;
        public double Profit;
        public double Swap;
    }

    public class USER_TRANS_REQ
    {
        public long Account;
        public string dtFrom;
        public string dtTo;
    }

    public class TIMESTAMP_INFO
    {
        /// <summary>Seconds since 1970.</summary>
        public long Tm_Secs;
        public string Tm_Str;
    }

    /// <summary>What a deal row is: a trade (0), a balance (1) or a credit (2) operation.</summary>
    public enum BALANCE_CREDIT
    {
        NONE = 0, NA = 0, TRADE = 0,
        BALANCE = 1, BAL = 1,
        CREDIT = 2
    }

    /// <summary>Carries the server's raw deal action number (buy 0, sell 1 ...); no line names a member.</summary>
    public enum BUY_SELL_I
    {
    }

    /// <summary>Entry direction of a trade deal, numbered as the server's entry flags (IN 0, OUT 1); NONE for no direction.</summary>
    public enum DEAL_IN_OUT
    {
        NONE = -1,
        DEAL_IN = 0, IN = 0,
        DEAL_OUT = 1, OUT = 1
    }

    /// <summary>Direction of a balance or credit row; 0 (no name) for a zero amount, which is neither.</summary>
    public enum DEPOIST_WITDRAW
    {
        DEPOSIT = 1, DEPOIST = 1, DEP = 1,
        WITHDRAW = 2, WITDRAW = 2, WITHD = 2
    }

    /// <summary>The deal action passed to DealerBalance, numbered as the server's deal actions.</summary>
    public enum MT_DEAL
    {
        BALANCE = 2, DEAL_BALANCE = 2,
        CREDIT = 3
    }
}
