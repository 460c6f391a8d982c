// StructNxLib: the in-house transfer objects that MT5ManagerAPI takes and returns.
namespace StructNxLib
{
    public class Ret_BOOL
    {
        public bool Result;
        public string MSG_USER;
        public string ERR_DEV;
    }

    public class Ret_INT
    {
        public int Result;
        public string MSG_USER;
        public string ERR_DEV;
    }

    public class Ret_STRING
    {
        public string Result;
        public string MSG_USER;
        public string ERR_DEV;
    }

    public enum LogItemSeverity
    {
        Debug, Verbose, INFO, INFORM, INFORMATION, Information, Standard, NOTICE, Create, SYS,
        WARN, Warning, Error, ERROR, ERRer, Error_Level, Exception, Critical
    }

    public enum ENABLE_DISABLE
    {
        DISABLE = 0, Disable = 0, EN_DISABLED = 0,
        ENABLE = 1, Enable = 1, Enabled = 1
    }

    /// <summary>Where the log files go: LoggerNxLib writes one file per LogName into Folder.</summary>
    public class LoggerNxINI
    {
        public string Folder;
    }

    public class DBConfigNxINI
    {
    }

    /// <summary>
    /// The server client library's path, the account whose balance the health check reads, and
    /// the account whose group prices GET_MQ_DATA_FEED (0 keeps the built-in one).
    /// </summary>
    public class MTDLLPATHINI
    {
        public string Path;
        public long Verify;
        public ulong Feed;
    }

    public class MT_MANAGER_INFO
    {
        public int ManagerID;
        public string Password;
        public string ServerConfig;
        public string ServerCODE;
        public int Manager_Index;
        public ENABLE_DISABLE oStatus;
        public int CreatedBy;
    }

    public class MT_LOGIN_ADM
    {
        public long AC;
        public string PWD;
    }

    public class MQ_MGR_DATA_REQ_BY_ID
    {
        public int ManagerIndex;
    }

    public class MQ_MGR_DATA_REQ_BY_ID_MID
    {
        public int ManagerIndex;
        public long Account;
    }

    public class MQ_MGR_DATA_REQ_BY_MID
    {
        public int ManagerID;
    }

    public class MQ_MGR_DATA_REQ_BY_TAG
    {
        public int ManagerID;
        public string Tag;
    }
}
