// StructNxLib: the in-house transfer objects that MT5ManagerAPI takes and returns.
using System;
using System.Collections.Generic;

namespace StructNxLib
{
    public class MQ_ADM_OHLC
    {
    }

    public class MQ_ADM_OHLC_ADD
    {
    }

    public class MQ_ADM_OHLC_DEL
    {
    }

    public class MQ_ADM_SECU
    {
    }

    public class MQ_ADM_SECU_INFO
    {
    }

    public class MQ_ADM_SECU_SYMBOL
    {
    }

    public class MQ_ADM_SEC_SYMBOLS
    {
    }

    public class MQ_ADM_SYMBOL
    {
    }

    public class MQ_ADM_SYMBOL_COM
    {
    }

    public class MQ_ADM_SYMBOL_COM_ADD
    {
    }

    public class MQ_ADM_SYMBOL_v2
    {
    }

    public class MQ_ADM_TICK
    {
    }

    public class MQ_SYMBOL
    {
    }

    public class MQ_SYMBOL_INFO
    {
    }

    public class MQ_SYMBOL_PROP
    {
    }

    public class MQ_SYMBOL_Q
    {
    }

    public class MQ_SYMBOL_QUOTE
    {
    }

    public class MQ_SYMBOL_SESSION_INFO
    {
    }

    public class MQ_SYMBOL_SESSION_INFO_WK
    {
    }

    public class MQ_SYMBOL_TICK
    {
    }

    public enum EnExpirationFlags
    {
    }

    public enum EnFillingFlags
    {
    }

    public enum EnOrderFlags
    {
    }

    public enum EnSwapMode
    {
    }
}
