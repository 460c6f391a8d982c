/*
 * Exercises the library's start-up and session handling against StandInServer. It covers the three
 * constructors and their background health check, the session indexes each library instance hands
 * out, and rebuilding a dropped session. It also covers the manager, admin and account password
 * checks. Most tests build their own library through TestServer.NewApi so their indexes start
 * fresh, while the rest use the shared session from TestServer.Api. The health-check test cuts
 * every connection, so it reconnects the shared session before it ends.
 */
using System;
using System.Threading;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using StructNxLib;
using Xunit;

namespace MT5ManagerAPI.Tests
{
    /// <summary>The library's start, its sessions and the credential checks.</summary>
    public class StartTests
    {
        [Fact]
        public void EachConstructorLogsAndStartsTheHealthCheck()
        {
            LoggerNxINI logger = new LoggerNxINI { Folder = TestServer.LogFolder };
            // The settings-object overload; its Verify value of 7 is the one the log check below
            // looks for.
            new MT5ManagerAPI(logger, new DBConfigNxINI(), new MTDLLPATHINI { Path = "lib", Verify = 7 }, "ctor1");
            new MT5ManagerAPI(logger, new DBConfigNxINI(), "ctor2", "lib");
            new MT5ManagerAPI(logger, new DBConfigNxINI(), "ctor3");
            Assert.Contains("Verify account 7", TestServer.Log("ctor1"));
            // The health check starts off the test thread, so each log is polled for up to five
            // seconds instead of being read once.
            foreach (string name in new[] { "ctor1", "ctor2", "ctor3" })
                Assert.True(TestServer.WaitFor(() => TestServer.Log(name).Contains("VERIFY_CONNECTION_Ver2: Initialized"), 5), name);
        }

        [Fact]
        public void SessionsGetNewIndexesAndAPositiveIndexIsReused()
        {
            MT5ManagerAPI api = TestServer.NewApi("sessions");
            // A fresh instance numbers its sessions from 101 and then 102; the VerifyManager test
            // below relies on the same numbering.
            Assert.Equal(101, TestServer.Connect(api));
            Assert.Equal(102, TestServer.Connect(api));
            MT_MANAGER_INFO again = TestServer.ManagerInfo();
            // Passing an index that is already live reconnects under that index instead of
            // allocating a new one, so the next fresh connect still gets 103.
            again.Manager_Index = 101;
            Assert.Equal(101, api.INITIAL_ADD_MANAGER(again).Result);
            Assert.True(api.VERIFY_MT_CONNECT(102).Result);
            Assert.Equal(103, TestServer.Connect(api));
        }

        [Fact]
        public void AWrongPasswordOpensNoSessionAndIsLogged()
        {
            MT5ManagerAPI api = TestServer.NewApi("badpassword");
            MT_MANAGER_INFO info = TestServer.ManagerInfo();
            info.Password = "wrong";
            Assert.Equal(0, api.INITIAL_ADD_MANAGER(info).Result);
            Assert.Contains("CONNECT: MT5 Manager Connect Failed", TestServer.Log("badpassword"));
            // 101 is the index a successful first connect would have had, so a false here shows no
            // session was opened.
            Assert.False(api.VERIFY_MT_CONNECT(101).Result);
        }

        [Fact]
        public void ALiveSessionAnswersWithTheServerClock()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Assert.True(TestServer.Api.VERIFY_MT_CONNECT(TestServer.Index).Result);
            // The server clock is read as Unix seconds; five seconds either side absorbs the delay
            // of the call.
            Assert.InRange(TestServer.Api.GET_SERVER_TIME(TestServer.Index), now - 5, now + 5);
            // No session has index 999, so both calls report it as missing: false and a zero time.
            Assert.False(TestServer.Api.VERIFY_MT_CONNECT(999).Result);
            Assert.Equal(0, TestServer.Api.GET_SERVER_TIME(999));
        }

        [Fact]
        public void TheHealthCheckRebuildsADroppedSession()
        {
            MT5ManagerAPI api = TestServer.NewApi("healthcheck");
            int index = TestServer.Connect(api);
            // DropConnections cuts every session on StandInServer, the shared one included, which
            // is why RestoreShared runs at the end.
            StandInServer.DropConnections();
            Assert.False(api.VERIFY_MT_CONNECT(index).Result);
            // The health check runs on a background thread so its loop cannot keep the test
            // process alive; the test then waits up to ten seconds for the session to answer
            // again.
            new Thread(api.VERIFY_CONNECTION_Ver2) { IsBackground = true }.Start();
            Assert.True(TestServer.WaitFor(() => api.VERIFY_MT_CONNECT(index).Result, 10));
            TestServer.RestoreShared();
        }

        [Fact]
        public void VerifyManagerOpensASessionForAManagerWithThePasswordRight()
        {
            MT5ManagerAPI api = TestServer.NewApi("verifymanager");
            TestServer.Connect(api);
            Ret_INT ok = api.VERIFY_MANAGER(new MT_LOGIN_ADM { AC = (long)TestServer.ManagerLogin, PWD = TestServer.ManagerPassword });
            // On success VERIFY_MANAGER opens another session and returns its index: 102, because
            // Connect already took 101.
            Assert.Equal(102, ok.Result);
            Assert.True(api.VERIFY_MT_CONNECT(ok.Result).Result);

            Ret_INT wrong = api.VERIFY_MANAGER(new MT_LOGIN_ADM { AC = (long)TestServer.ManagerLogin, PWD = "nope" });
            // A wrong password yields -1 and a user message that ends in a space.
            Assert.Equal(-1, wrong.Result);
            Assert.Equal("Invalid password for manager ", wrong.MSG_USER);
        }

        [Fact]
        public void VerifyAdminNeedsThePasswordAndTheAdminRight()
        {
            CIMTUser plain = new CIMTUser();
            plain.Login(1002);
            StandInServer.AddUser(plain, "Plain#1", "Plain#1i");
            MT_LOGIN_ADM admin = new MT_LOGIN_ADM { AC = (long)TestServer.ManagerLogin, PWD = TestServer.ManagerPassword };
            Assert.True(TestServer.Api.VERIFY_ADMIN(admin, TestServer.Index).Result);
            // User 1002 has the right password but no manager entry, so the admin check fails for
            // want of the right.
            Assert.False(TestServer.Api.VERIFY_ADMIN(new MT_LOGIN_ADM { AC = 1002, PWD = "Plain#1" }, TestServer.Index).Result);
            Ret_BOOL wrong = TestServer.Api.VERIFY_ADMIN(new MT_LOGIN_ADM { AC = (long)TestServer.ManagerLogin, PWD = "x" }, TestServer.Index);
            Assert.False(wrong.Result);
            Assert.Equal("Invalid password for admin ", wrong.MSG_USER);
        }

        [Fact]
        public void AccountPasswordsAreCheckedOnTheSession()
        {
            MT5ManagerAPI api = TestServer.Api;
            int index = TestServer.Index;
            Assert.True(api.VERIFY_ACCOUNT((long)TestServer.ManagerLogin, TestServer.ManagerPassword, index).Result);
            // AddManager sets each manager's investor password to the master password plus "i", so
            // the master password alone fails the investor check below.
            Assert.True(api.VERIFY_INVESTOR_ACCOUNT((long)TestServer.ManagerLogin, TestServer.ManagerPassword + "i", index).Result);
            Ret_BOOL wrong = api.VERIFY_INVESTOR_ACCOUNT((long)TestServer.ManagerLogin, TestServer.ManagerPassword, index);
            Assert.False(wrong.Result);
            Assert.Equal("Invalid password for account ", wrong.MSG_USER);
            Ret_BOOL unknown = api.VERIFY_ACCOUNT((long)TestServer.ManagerLogin, TestServer.ManagerPassword, 999);
            Assert.False(unknown.Result);
            // An unknown session index is reported in ERR_DEV, not in MSG_USER.
            Assert.Equal("Invalid Manager Index ", unknown.ERR_DEV);
        }
    }
}
