// StructNxLib: the in-house transfer objects that MT5ManagerAPI takes and returns.
using System;
using System.Collections.Generic;

namespace StructNxLib
{
    /// <summary>
    /// MT4Accont is spelled as it stands, and TRANS_RECEIPT uses the same field name; all the money
    /// fields are double.
    /// </summary>
    public class MQ_ACCOUNT_INFO
    {
        public long MT4Accont;
        public double Balance;
        public double Equity;
        public double Margin;
        public double FreeMargin;
        public double Credit;
        public double Margin_Level;
        public string ERR_MSG;
    }

    public class MQ_MGR_ACCOUNT_INFO
    {
        public double Profit;
        public double Balance;
        public double Credit;
        public double Deposit;
        public double Withdraw;
    }

    public class MT_EXPOSURE
    {
        public string Symbol;
        public double Vol;
        public double Rate;
        public double Net;
        public double VolClnt;
    }

    public class MT_ONLINE_USERS
    {
        public long AC;
        public string Ip;
        public string NM;
        public string GP;
        public string Ct;
        public string CY;
        public double Bl;
        public double Eq;
    }

    /// <summary>
    /// The short field names stand as they are; AB, AE, ACr and the margin fields are double, LV is
    /// int, and oEA and oET take ENABLE_DISABLE, 0 for off and 1 for on.
    /// </summary>
    public class MT_USERS
    {
        public long AC;
        public string NF;
        public string E;
        public string P;
        public string A;
        public string C;
        public string Z;
        public string S;
        public string CY;
        public string Com;
        public string CM;
        public double ACo;
        public string GP;
        public string Re;
        public string LA;
        public string LIP;
        public double AB;
        public double AE;
        public int LV;
        public double AMf;
        public double AM;
        public double ACr;
        public double FPl;
        public ENABLE_DISABLE oEA;
        public ENABLE_DISABLE oET;
    }

    /// <summary>
    /// AE and AB are long here, unlike the double fields of the same names in MT_USERS, so they
    /// hold whole numbers only.
    /// </summary>
    public class MT_USER_ACC
    {
        public long AC;
        public string Ft;
        public long AE;
        public long AB;
    }

    public class MT_USER_ACC_SNAP
    {
        public List<MT_USER_ACC> lstAcc;
    }

    public class MT_USER_ALL
    {
        public List<MT_USER_INFO> lstUsers;
    }

    /// <summary>
    /// The example passes MT4Account and Master_Pwd from this object straight to VERIFY_ACCOUNT.
    /// </summary>
    public class MT_USER_CREDENTIALS
    {
        public long MT4Account;
        public string Master_Pwd;
        public string Investor_Pwd;
        public string ERR_MSG;
    }

    public class MT_USER_EDIT
    {
        public int MI;
        public long AC;
        public string NF;
        public string NL;
        public int LV;
        public string A;
        public string C;
        public string S;
        public string Z;
        public string E;
        public string P;
        public string CY;
        public ENABLE_DISABLE oEA;
        public ENABLE_DISABLE oET;
    }

    /// <summary>
    /// GET_USER_INFO fills this object; the example reads First, Last, EmailID, GroupName and
    /// Balance back after a deposit. Timestamp is a double, with Timestamp_Str as a separate text
    /// field.
    /// </summary>
    public class MT_USER_INFO
    {
        public int ManagerIndex;
        public long MT4Account;
        public string First;
        public string Last;
        public string EmailID;
        public string Phone;
        public string Address;
        public string City;
        public string ZipCode;
        public string State;
        public string Country;
        public string Comment;
        public double Commission;
        public string GroupName;
        public long Agent_Code;
        public int Leverage;
        public double Balance;
        public double Equity;
        public double Margin;
        public double Marginfree;
        public double Marginlevel;
        public double Credit;
        public ENABLE_DISABLE oEnable;
        public ENABLE_DISABLE oEnableTrade;
        public string Timestamp_Str;
        public double Timestamp;
    }

    /// <summary>
    /// ADD_USER_BASIC takes this; the example sets ManagerIndex to the index INITIAL_ADD_MANAGER
    /// returned and leaves MTAccount at its default of 0.
    /// </summary>
    public class MT_USER_INFO_BASIC
    {
        public int ManagerIndex;
        public long MTAccount;
        public string EmailID;
        public string First;
        public string Last;
        public string GroupName;
        public string Phone;
    }

    public class MQ_MGR_USERs_REQ
    {
        public int ManagerIndex;
        public List<string> lstGrp;
    }

    public class MQ_PROFILE_EXPOS
    {
        public string Sy;
        public double t_Sell_Vol;
        public double t_Sell_Pr;
        public double t_Buy_Vol;
        public double t_Buy_Pr;
        public double net_Vol;
        public double net_Pr;
        public double USD;
        public double Rate;
    }

    /// <summary>
    /// Pos_Count, Order_Count, User_Count and Online_Count are plain fields, not derived from the
    /// list lengths, so they stay 0 unless set.
    /// </summary>
    public class MTM_MGR_STAT
    {
        public int ManagerID;
        /// <summary>
        /// Holds the same row types that GET_MGR_POSs and GET_MGR_ORDS return.
        /// </summary>
        public List<MQ_ADM_POS> lstPos;
        public List<MQ_ADM_ORD> lstOrd;
        public List<MT_USERS> lstUsers;
        public int Pos_Count;
        public int Order_Count;
        public int User_Count;
        public int Online_Count;
    }

    /// <summary>
    /// MASTER is 0 and INVESTOR 1, so a default PWD_TYPE value selects MASTER.
    /// </summary>
    public enum PWD_TYPE
    {
        MASTER = 0,
        INVESTOR = 1
    }
}
