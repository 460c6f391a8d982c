// StructNxLib: the in-house transfer objects that MT5ManagerAPI takes and returns.
using System;
using System.Collections.Generic;

namespace StructNxLib
{
    public class MQ_ADM_ORD
    {
    }

    public class MQ_ADM_ORD_PARAM
    {
    }

    public class MQ_ADM_POD_PARAM
    {
    }

    public class MQ_ADM_POS
    {
    }

    public class MQ_ADM_POS_AT
    {
    }

    public class MQ_MGR_TRD_REQ
    {
    }

    public class MQ_MGR_TRD_RESP
    {
    }

    public class MQ_OPEN_POS
    {
    }

    public class MQ_OPEN_POS_INFO
    {
    }

    public class MQ_POSITION
    {
    }

    public class MQ_USER_POS
    {
    }

    public class MTQ_NEW_ORDER
    {
    }

    public class MTQ_NEW_ORDER_RESP
    {
    }

    public class OPENED
    {
    }

    public class OPENED_ALL
    {
    }

    public class USER_ORD
    {
    }

    public class USER_ORD_ALL
    {
    }

    public class USER_ORDER
    {
    }

    public class USER_ORDER_ALL
    {
    }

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
