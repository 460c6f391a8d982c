// StructNxLib: the in-house transfer objects that MT5ManagerAPI takes and returns.
using System;
using System.Collections.Generic;

namespace StructNxLib
{
    public class GROUP_ALL
    {
    }

    public class GROUP_INFO
    {
    }

    public class GROUP_INFO_ALL
    {
    }

    public class MGR_ADD_GROUP
    {
    }

    public class MGR_ADD_PERMIT
    {
    }

    public class MQ_GRP_SYMBOL_INFO
    {
    }

    public class MQ_MGR_GRP_SYMBOL
    {
    }

    public class MTM_GRP_BRIEF
    {
    }

    public class MTM_GRP_COMMISSION
    {
    }

    public class MTM_GRP_COMMISSION_ADD
    {
    }

    public class MTM_GRP_COMMISSION_DEL
    {
    }

    public class MTM_GRP_COMM_TIER
    {
    }

    public class MTM_GRP_INFO
    {
    }

    public class MTM_GRP_SYMBOL_ADD
    {
    }

    public class MTM_GRP_SYMBOL_INFO
    {
    }

    public class MTM_INFO
    {
    }

    public enum EN_MANAGER_RIGHT
    {
    }

    public enum EN_MARGIN_MODE
    {
    }

    public enum En_FREE_MARGIN_PROFIT_MODE
    {
    }
}

// The request objects of the group symbol settings calls.
namespace StructNxLib.Common
{
    public class MGR_GRP_SYMBOL_SWAP
    {
    }

    public class MTM_GRP_ADD
    {
    }

    public class MTM_GRP_SYMBOL_MARGIN
    {
    }

    public class MTM_GRP_SYMBOL_MARGIN_RATE
    {
    }

    public class MTM_GRP_SYMBOL_SPREAD
    {
    }
}
