/*
 * Shared fixture for every test class. It seeds StandInServer once per run with a manager login,
 * the main trade server and the template symbol, then opens one library session that most tests
 * share. Tests that need their own indexes or logs build another library through NewApi and
 * connect it with Connect. Both of those read the manager's details from ManagerInfo, which makes
 * sure seeding has run first. Each library writes a log under LogFolder that Log reads back, and
 * WaitFor polls for the effects of background work.
 */
using System;
using System.IO;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using StructNxLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MT5ManagerAPI.Tests
{
    /// <summary>
    /// Seeds the stand-in server once per run (a manager login with its rights and groups, the
    /// main trade server) and starts the library the way a back end does.
    /// </summary>
    public static class TestServer
    {
        public const ulong ManagerLogin = 1001;
        public const string ManagerPassword = "Mgr#Pass1";
        public const string Server = "localhost:443";
        /// <summary>
        /// The process id keeps the log folders of concurrent runs apart.
        /// </summary>
        public static readonly string LogFolder = Path.Combine(Path.GetTempPath(), "mt5api-tests-" + Environment.ProcessId);

        static MT5ManagerAPI s_api;
        static int s_index;

        /// <summary>One library and session shared by the tests that need no fresh state.</summary>
        public static MT5ManagerAPI Api { get { Start(); return s_api; } }
        public static int Index { get { Start(); return s_index; } }

        /// <summary>
        /// The s_api check lets seeding happen once; it runs under StandInServer.Sync because the
        /// lists it fills are shared.
        /// </summary>
        static void Start()
        {
            lock (StandInServer.Sync)
            {
                if (s_api != null)
                    return;
                AddManager(ManagerLogin, ManagerPassword, "*");
                CIMTConServer server = new CIMTConServer();
                server.Id(1);
                server.Name("Main Trade Server");
                StandInServer.NetServers.Add(server);
                // The template symbol that ADD_EDIT_MQ_ADM_SYMBOL copies, with its sessions.
                CIMTConSymbol template = new CIMTConSymbol();
                template.Symbol("EURUSD.09");
                template.Path("Forex\\EURUSD.09");
                template.Sector(CIMTConSymbol.EnSectors.SECTOR_CURRENCY);
                template.StopsLevel(10);
                template.SwapLong(-1.5);
                template.VolumeMin(100);
                template.FillFlags(CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_IOC);
                template.ExpirFlags(CIMTConSymbol.EnExpirationFlags.EXPIRATION_FLAG_ALL);
                template.OrderFlags((CIMTConSymbol.EnOrderFlags)127);
                // Sessions are given in minutes from midnight: quotes run 0 to 1440, the whole
                // day, and trading runs 60 to 1410, 1:00 to 23:30, on days 1 to 5 only.
                for (uint day = 1; day <= 5; day++)
                {
                    template.SessionQuoteAdd(day, Session(0, 1440));
                    template.SessionTradeAdd(day, Session(60, 1410));
                }
                StandInServer.Symbols.Add(template);
            }
            // The library is built and connected after the lock is released.
            s_api = NewApi("shared");
            // The returned session index is kept for every test that reads Index.
            s_index = s_api.INITIAL_ADD_MANAGER(new MT_MANAGER_INFO { ManagerID = (int)ManagerLogin, Password = ManagerPassword, ServerConfig = Server }).Result;
        }

        public static CIMTConSymbolSession Session(uint open, uint close)
        {
            CIMTConSymbolSession s = new CIMTConSymbolSession();
            s.Open(open);
            s.Close(close);
            return s;
        }

        /// <summary>A manager login with the password and admin rights, over the given groups.</summary>
        public static void AddManager(ulong login, string password, params string[] groups)
        {
            CIMTUser user = new CIMTUser();
            user.Login(login);
            user.Group("managers");
            // The investor password is the master password with "i" appended, which the
            // account-check test relies on.
            StandInServer.AddUser(user, password, password + "i");
            CIMTConManager manager = new CIMTConManager();
            manager.Login(login);
            // The test VerifyAdminNeedsThePasswordAndTheAdminRight expects this manager entry to
            // pass the admin check, which a plain user without one fails.
            manager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.USER_PASSWORD, CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED);
            manager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.MANAGER_ENABLED, CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED);
            foreach (string group in groups)
                manager.GroupAdd(group);
            lock (StandInServer.Sync)
                StandInServer.Managers.Add(manager);
        }

        public static MT5ManagerAPI NewApi(string logName)
        {
            // Each library writes its own log file, named after logName, inside LogFolder, where
            // Log reads it.
            return new MT5ManagerAPI(new LoggerNxINI { Folder = LogFolder }, new DBConfigNxINI(), new MTDLLPATHINI { Path = "", Verify = 0 }, logName);
        }

        public static MT_MANAGER_INFO ManagerInfo()
        {
            // Start runs first, so the manager exists before anyone connects with these details.
            Start();
            return new MT_MANAGER_INFO { ManagerID = (int)ManagerLogin, Password = ManagerPassword, ServerConfig = Server };
        }

        /// <summary>Connects the shared session again under its index, after a test dropped the connections.</summary>
        public static void RestoreShared()
        {
            MT_MANAGER_INFO info = ManagerInfo();
            // A positive Manager_Index reconnects under that index, so the shared session keeps
            // the index other tests already hold; the result is not checked.
            info.Manager_Index = s_index;
            s_api.INITIAL_ADD_MANAGER(info);
        }

        public static int Connect(MT5ManagerAPI api)
        {
            return api.INITIAL_ADD_MANAGER(ManagerInfo()).Result;
        }

        public static string Log(string logName)
        {
            // FileShare.ReadWrite lets the file open while the library still holds it for writing.
            string file = Path.Combine(LogFolder, logName + ".log");
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>Waits up to the given seconds for a condition that a background thread makes true.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            // The condition is checked before the deadline, so one that already holds returns at
            // once; otherwise it is polled every 50 ms, about 20 times a second, until it holds or
            // time runs out.
            DateTime until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                    return false;
                System.Threading.Thread.Sleep(50);
            }
            return true;
        }
    }
}
