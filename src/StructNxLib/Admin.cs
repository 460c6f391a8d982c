// StructNxLib: the in-house transfer objects that MT5ManagerAPI takes and returns.
using System;
using System.Collections.Generic;

namespace StructNxLib
{
    public class MQ_GATEWAY
    {
    }

    public class MQ_GW_PARAM
    {
    }

    public class MQ_GW_TRANSLATE
    {
    }

    public class MQ_LOG_REQ
    {
    }

    public class MQ_ROUTING_ADD
    {
    }

    public class MQ_ROUTING_CONDITION_IN
    {
    }

    public class MQ_ROUTING_DEL
    {
    }

    public class MQ_ROUTING_GET
    {
    }

    public class MQ_SERVINFO
    {
    }

    public class MQ_USR_LOGS
    {
    }

    public class MT_PARAM
    {
    }

    public enum EN_CONDITION_TYPE
    {
    }
}
