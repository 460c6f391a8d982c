// The example: seeds the stand-in server with one manager login, starts the library, opens an
// account, deposits into it and reads it back.
using System;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using StructNxLib;

namespace Example
{
    /// <summary>
    /// Runs the calls in a fixed order, each using the index or account the previous one produced,
    /// and prints what each returned.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            // Login 1001 and the first password given here are the same ManagerID and Password
            // that INITIAL_ADD_MANAGER is called with below.
            CIMTUser manager = new CIMTUser();
            manager.Login(1001);
            manager.Group("managers");
            StandInServer.AddUser(manager, "Manager#1", "Manager#1i");

            var api = new MT5ManagerAPI.MT5ManagerAPI(new LoggerNxINI { Folder = "logs" }, new DBConfigNxINI(), new MTDLLPATHINI { Path = "", Verify = 0 }, "example");
            // The session index returned here is passed into every call below, inside
            // MT_USER_INFO_BASIC for the account opening and as an argument elsewhere.
            int index = api.INITIAL_ADD_MANAGER(new MT_MANAGER_INFO { ManagerID = 1001, Password = "Manager#1", ServerConfig = "localhost:443" }).Result;
            Console.WriteLine("Session " + index + ", connected " + api.VERIFY_MT_CONNECT(index).Result);

            MT_USER_CREDENTIALS account = api.ADD_USER_BASIC(new MT_USER_INFO_BASIC { ManagerIndex = index, First = "Ada", Last = "Lovelace", EmailID = "ada@example.com", GroupName = "demo\\Standard", Phone = "555-0100" });
            // The account is checked with the master password that ADD_USER_BASIC handed back in
            // the credentials.
            Console.WriteLine("Account " + account.MT4Account + ", master password accepted " + api.VERIFY_ACCOUNT(account.MT4Account, account.Master_Pwd, index).Result);

            TRANS_RECEIPT receipt = api.MAKE_DEPOIST_BALANCE(account.MT4Account, 1500, "first deposit", index);
            Console.WriteLine("Deposit ticket " + receipt.Ticket + ", balance " + receipt.Balance + ", equity " + receipt.Equity);

            MT_USER_INFO info = api.GET_USER_INFO(account.MT4Account, index);
            Console.WriteLine("Read back: " + info.First + " " + info.Last + ", " + info.EmailID + ", group " + info.GroupName + ", balance " + info.Balance);
            // Environment.Exit ends the process with exit code 0 even if other foreground threads
            // are still running.
            Environment.Exit(0);
        }
    }
}
