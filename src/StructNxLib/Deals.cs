// StructNxLib: the in-house transfer objects that MT5ManagerAPI takes and returns.
using System;
using System.Collections.Generic;

namespace StructNxLib
{
    public class CLOSED
    {
    }

    public class CLOSED_ALL
    {
    }

    public class MQ_ADM_DEAL
    {
    }

    public class MQ_DEL_DEAL_PARAM
    {
    }

    public class MQ_INTERNAL_ACC_TRANSFER
    {
    }

    public class MQ_INTERNAL_ACC_TRANSFER_RESP
    {
    }

    public class MQ_MGR_CLOSED_POS_BY_USERID
    {
    }

    public class MQ_MGR_CLOSE_DEAL_INFO
    {
    }

    public class MQ_TRANS1
    {
    }

    public class MQ_USER_HISTORY
    {
    }

    public class MT_TRANS_DEAL
    {
    }

    public class TRANS_RECEIPT
    {
    }

    public class USER_DEAL
    {
    }

    public class USER_DEAL_ALL
    {
    }

    public class USER_TRANS_REQ
    {
    }

    public class TIMESTAMP_INFO
    {
    }

    public enum BALANCE_CREDIT
    {
    }

    public enum BUY_SELL_I
    {
    }

    public enum DEAL_IN_OUT
    {
    }

    public enum DEPOIST_WITDRAW
    {
    }

    public enum MT_DEAL
    {
        BALANCE = 2, DEAL_BALANCE = 2,
        CREDIT = 3
    }
}
