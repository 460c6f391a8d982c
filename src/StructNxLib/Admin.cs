// StructNxLib: the in-house transfer objects that MT5ManagerAPI takes and returns.
using System;
using System.Collections.Generic;

namespace StructNxLib
{
    /// <summary>A gateway with its trading account, groups, symbols, symbol translations and parameters.</summary>
    public class MQ_GATEWAY
    {
        public string Name;
        public string Module;
        public ENABLE_DISABLE Status;
        public ulong _trLogin;
        public string _trPass;
        public string _trServer;
        public List<string> lstGrp;
        public List<string> lstSymbol;
        public List<MQ_GW_TRANSLATE> lstTrans;
        public List<MQ_GW_PARAM> lstParam;
    }

    /// <summary>A gateway parameter, its value always as text.</summary>
    public class MQ_GW_PARAM
    {
        public string Name;
        public string Value;
    }

    public class MQ_GW_TRANSLATE
    {
        public string Source;
        public int Bid_MP;
        public int Ask_MP;
        public string Symbol;
    }

    public class MQ_LOG_REQ
    {
        public long Account;
    }

    /// <summary>A route to add or change; the server name is oRouting.Name + "_" + ManagerID.</summary>
    public class MQ_ROUTING_ADD
    {
        public int ManagerID;
        public MQ_ROUTING_GET oRouting;
    }

    /// <summary>A route condition with the server's raw enum numbers and its value as text.</summary>
    public class MQ_ROUTING_CONDITION_IN
    {
        public int oCondType;
        public int oCond;
        public int oCondRule;
        public string Value;
    }

    public class MQ_ROUTING_DEL
    {
        public int ManagerID;
        public string Name;
    }

    /// <summary>A route: action, status, request and order-type bits, dealer logins and conditions.</summary>
    public class MQ_ROUTING_GET
    {
        public string Name;
        public int oAction;
        public ENABLE_DISABLE oStatus;
        public int Value;
        public List<int> lstReq;
        public List<int> lstFlag;
        public List<MQ_ROUTING_CONDITION_IN> lstCondition;
        public List<long> lstLogin;
    }

    /// <summary>A network server; Grp carries its address.</summary>
    public class MQ_SERVINFO
    {
        public long ServID;
        public string Serv;
        public string Grp;
        public string CPU;
        public int CPU_Ttl;
        public int CPU_Usage;
        public int CPU_Cred;
    }

    public class MQ_USR_LOGS
    {
        public string Src;
        public string Msg;
        public string Tm;
    }

    /// <summary>Two free text parameters (GET_GRP_SYMBOL_INFO: group and symbol path).</summary>
    public class MT_PARAM
    {
        public string Reserve1;
        public string Reserve2;
    }

    /// <summary>A condition value's type; same numbers as CIMTConCondition.EnConditionType.</summary>
    public enum EN_CONDITION_TYPE
    {
        EN_COND_TIME = 1,
        EN_COND_BOOL = 2,
        EN_COND_COLOR = 3,
        EN_COND_DOUBLE = 4,
        EN_COND_INT = 5,
        EN_COND_LEVERAGE = 6,
        EN_COND_MONEY = 7,
        EN_COND_STRING = 8,
        EN_COND_UINT = 9,
        EN_COND_VOLUME = 10
    }
}
