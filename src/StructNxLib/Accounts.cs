// StructNxLib: the in-house transfer objects that MT5ManagerAPI takes and returns.
using System;
using System.Collections.Generic;

namespace StructNxLib
{
    public class MQ_ACCOUNT_INFO
    {
    }

    public class MQ_MGR_ACCOUNT_INFO
    {
    }

    public class MT_EXPOSURE
    {
    }

    public class MT_ONLINE_USERS
    {
    }

    public class MT_USERS
    {
    }

    public class MT_USER_ACC
    {
    }

    public class MT_USER_ACC_SNAP
    {
    }

    public class MT_USER_ALL
    {
    }

    public class MT_USER_CREDENTIALS
    {
    }

    public class MT_USER_EDIT
    {
    }

    public class MT_USER_INFO
    {
    }

    public class MT_USER_INFO_BASIC
    {
    }

    public class MQ_MGR_USERs_REQ
    {
    }

    public class MQ_PROFILE_EXPOS
    {
    }

    public class MTM_MGR_STAT
    {
    }

    public enum PWD_TYPE
    {
        MASTER = 0,
        INVESTOR = 1
    }
}
