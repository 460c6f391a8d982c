// StructNxLib: the in-house transfer objects that MT5ManagerAPI takes and returns.
using System;
using System.Collections.Generic;

namespace StructNxLib
{
    /// <summary>
    /// Plain data holders with public fields and no behaviour: order, position, trade-request and
    /// trade-response records, wrappers that collect them in lists, and the enums they use. Nothing
    /// here validates, converts or fills a field. Reference fields, including every list, start as
    /// null until a caller assigns them, so a reader of an unfilled wrapper must check for null
    /// before iterating.
    /// </summary>
    public class MQ_ADM_ORD
    {
        public long L;
        public long Ord;
        public string Sy;
        public int BS;
        public ulong V;
        public double P;
        public double SL;
        public double TP;
        public string Cm;
        public string TmS;
    }

    public class MQ_ADM_ORD_PARAM
    {
        public string Sym;
        public string St;
        public string Ct;
        public string Grp;
    }

    public class MQ_ADM_POD_PARAM
    {
        public long Account;
        public int ManagerIndex;
        public string dtFrom;
        public string dtTo;
    }

    public class MQ_ADM_POS
    {
        public long L;
        public long Pos;
        public long Ord;
        public long Del;
        public string Sy;
        public int BS;
        public ulong V;
        public ulong Vc;
        public double P;
        public double PC;
        public double SL;
        public double TP;
        public double Pr;
        public double Com;
        public double Fe;
        public string Cm;
        public string TmO;
        public string TmC;
    }

    public class MQ_ADM_POS_AT
    {
        public long Ac;
        /// <summary>
        /// Starts null; an account with no positions can arrive with this unset instead of empty.
        /// </summary>
        public List<MQ_ADM_POS> lstPos;
    }

    public class MQ_MGR_TRD_REQ
    {
        public int ManagerIndex;
        public long MT4Account;
        public string Symbol;
        public int oBSFlag;
        /// <summary>
        /// A byte with the same name as the OPEN_CLOSE enum. Assigning the enum needs a cast, for
        /// example (byte)OPEN_CLOSE.CLOSE gives 1.
        /// </summary>
        public byte OPEN_CLOSE;
        public long CounterTicket;
        public double Volumne;
        public double OrderPrice;
        public double StopLoss;
        public double TargetPrice;
        public double StopLimit;
        public string Comment;
        public double Timestamp;
    }

    public class MQ_MGR_TRD_RESP
    {
        public long MT4Account;
        public string Symbol;
        public double Volume;
        public double OrderPrice;
        public int OrderId;
        public long DealId;
        public long PositionId;
        public double PL;
        public string OpenTime;
        public double LastTimeStamp;
        public string Comment;
        public string ERR_MSG;
    }

    public class MQ_OPEN_POS
    {
        public long Acc;
        public long Tkt;
        public string Sy;
        /// <summary>
        /// The BUY_SELL enum also holds the pending, Balance and Credit values, so this field is
        /// not limited to 0 or 1.
        /// </summary>
        public BUY_SELL oBS;
        public double Lt;
        public double Op_P;
        public double Cr_P;
        public double SL_P;
        public double TP_P;
        public double Pr;
        public TIMESTAMP_INFO dtOp;
        public string Cm;
    }

    public class MQ_OPEN_POS_INFO
    {
        public long Acc;
        public double Bal;
        public double Cr;
        public double Eq;
        public double Mr;
        public double MrF;
        public double MrL;
        /// <summary>
        /// Open and pending entries share the MQ_OPEN_POS type and its fields. Which list an entry
        /// sits in is the only thing that separates them.
        /// </summary>
        public List<MQ_OPEN_POS> lstPos;
        public List<MQ_OPEN_POS> lstPending;
    }

    public class MQ_POSITION
    {
        public long Account;
        public int Ticket;
        public int CounterTicket;
        public long Order;
        public long Position;
        public long Deal;
        public string Symbol;
        public BUY_SELL oBuy_Sell;
        /// <summary>
        /// Holds the same 0/1 values that MQ_MGR_TRD_REQ and MTQ_NEW_ORDER carry as a raw byte.
        /// </summary>
        public OPEN_CLOSE oOpenClose;
        public double Lot;
        public double Price;
        public double StopLoss;
        public double TakeProfit;
        public double Profit;
        public string Comment;
        public TIMESTAMP_INFO uTimestamp;
    }

    public class MQ_USER_POS
    {
        public long PosID;
        public string Sy;
        public BUY_SELL_I oBS;
        public double Op;
        public double Cl;
        public double LtO;
        public double LtC;
        public double SL;
        public double TP;
        public double Pr;
        public double Comm;
        public double Fe;
        public TIMESTAMP_INFO dtOp;
        public TIMESTAMP_INFO dtCl;
        public string Cm;
    }

    public class MTQ_NEW_ORDER
    {
        public int MgrIndex;
        public long Login;
        public string Symbol;
        public BUY_SELL ordType;
        public byte OPEN_CLOSE;
        public long CounterTicket;
        public double Lot;
        public double Price;
        public string Comment;
    }

    public class MTQ_NEW_ORDER_RESP
    {
        public long Login;
        public int Ticket;
        public string Symbol;
        public double Lot;
        public double Price;
        public string Comment;
    }

    public class OPENED
    {
        public long MT4Account;
        public int Ticket;
        public int OrderId;
        public string Symbol;
        public BUY_SELL BUY_SELL;
        public double Lot;
        public double Open_Price;
        public double Stop_Loss;
        public double Target_Price;
        public double Profit;
        public int Open_Time_Sec;
        public string Open_Time;
        public string Comment;
    }

    public class OPENED_ALL
    {
        /// <summary>
        /// Nothing here derives this from the Profit values in lstOPEN, so whoever fills the object
        /// must keep the two consistent.
        /// </summary>
        public double P_L;
        public List<OPENED> lstOPEN;
    }

    public class USER_ORD
    {
        public long OId;
        public string S;
        public OrderType BS;
        public OrderState St;
        public PlacedType Pt;
        public ulong V;
        public ulong VF;
        public double Pr;
        public double SL;
        public double TP;
        public long Tm;
    }

    public class USER_ORD_ALL
    {
        public List<USER_ORD> lstOrd;
    }

    public class USER_ORDER
    {
        public long Account;
        public long OrderID;
        public long PosID;
        public string Symbol;
        public ulong Volume;
        public ulong VolumeFill;
        public double Amount;
        public double SL;
        public double TP;
    }

    public class USER_ORDER_ALL
    {
        public List<USER_ORDER> lstOrd;
    }

    /// <summary>
    /// Each upper-case and mixed-case pair is one value under two names, so (BUY_SELL)1 ==
    /// BUY_SELL.Sell and BUY_SELL.SELL == BUY_SELL.Sell are both true. For an aliased value,
    /// ToString may return either name, so comparing or persisting by name is not reliable; compare
    /// the numbers instead. Values 2 to 5 are pending types, and 6 and 7 are the Balance and Credit
    /// entries.
    /// </summary>
    public enum BUY_SELL
    {
        BUY = 0, Buy = 0,
        SELL = 1, Sell = 1,
        BUY_LIMIT = 2,
        SELL_LIMIT = 3,
        BUY_STOP = 4,
        SELL_STOP = 5,
        Balance = 6,
        Credit = 7
    }

    /// <summary>
    /// Like BUY_SELL, each value has two names. ToString on 0 may return OPEN or Open, so parsing
    /// the text back should not depend on which case comes out.
    /// </summary>
    public enum OPEN_CLOSE
    {
        OPEN = 0, Open = 0,
        CLOSE = 1, Close = 1
    }

    public enum OrderState
    {
    }

    public enum OrderType
    {
    }

    public enum PlacedType
    {
    }
}
