using System;
using System.Collections.Generic;
using System.Linq;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using StructNxLib;
using Xunit;

namespace MT5ManagerAPI.Tests
{
    /// <summary>Routing rules, gateways, network servers, restart and manager logs.</summary>
    public class AdminTests
    {
        /// <summary>
        /// Name of the stored route that new routes are copied from. SeedTemplate creates it and
        /// RouteRulesAndUnknownRoutes removes it for a while, so both rely on this one name.
        /// </summary>
        const string Template = "CMS_Prime2";

        /// <summary>The route ADD_MODIFY_ADM_ROUTING copies, with a dealer and a condition of its own.</summary>
        static void SeedTemplate()
        {
            // Every route test calls this, so the template is created only when no route of that
            // name is stored, and only under the server's lock.
            lock (StandInServer.Sync)
            {
                if (StandInServer.Routes.Exists(r => r.Name() == Template))
                    return;
                CIMTConRoute route = new CIMTConRoute();
                route.Name(Template);
                // ParamUInt 7 comes back as the Value of a route written from this template, which
                // shows that the copy keeps the template's parameter.
                route.ParamUInt(7);
                // The template's own dealer 90999 and its condition match nothing a test writes,
                // so the read-back lists show they are replaced rather than merged.
                CIMTConRouteDealer dealer = new CIMTConRouteDealer();
                dealer.Login(90999);
                route.DealerAdd(dealer);
                CIMTConCondition cond = new CIMTConCondition();
                cond.ValueInt(1);
                route.ConditionAdd(cond);
                StandInServer.Routes.Add(route);
            }
        }

        /// <summary>
        /// The condition type is stored as its int value, which is also how AssertRoute compares
        /// it.
        /// </summary>
        static MQ_ROUTING_CONDITION_IN Cond(EN_CONDITION_TYPE type, int cond, int rule, string value)
        {
            return new MQ_ROUTING_CONDITION_IN { oCondType = (int)type, oCond = cond, oCondRule = rule, Value = value };
        }

        /// <summary>
        /// The route name in the request is the bare name. The stored route comes back tagged as
        /// name, underscore and manager id, so "Dealing" for manager 9001 reads as "Dealing_9001".
        /// oAction is always 2, which AssertRoute expects back.
        /// </summary>
        static MQ_ROUTING_ADD Route(int manager, string name, ENABLE_DISABLE status, int[] req, int[] flags, long[] logins, params MQ_ROUTING_CONDITION_IN[] conds)
        {
            return new MQ_ROUTING_ADD
            {
                ManagerID = manager,
                oRouting = new MQ_ROUTING_GET { Name = name, oAction = 2, oStatus = status, lstReq = new List<int>(req), lstFlag = new List<int>(flags), lstLogin = new List<long>(logins), lstCondition = new List<MQ_ROUTING_CONDITION_IN>(conds) }
            };
        }

        /// <summary>
        /// lstReq is written as 1, 2, 4 but expected back as 4, 1, 2. Flags, dealer logins and
        /// conditions are expected in their written order.
        /// </summary>
        static void AssertRoute(MQ_ROUTING_GET route)
        {
            Assert.Equal("Dealing_9001", route.Name);
            Assert.Equal(2, route.oAction);
            Assert.Equal(ENABLE_DISABLE.ENABLE, route.oStatus);
            Assert.Equal(new[] { 4, 1, 2 }, route.lstReq);
            Assert.Equal(new[] { 1, 64 }, route.lstFlag);
            Assert.Equal(new long[] { 90001, 90002 }, route.lstLogin);
            Assert.Equal(2, route.lstCondition.Count);
            Assert.Equal(new object[] { (int)EN_CONDITION_TYPE.EN_COND_TIME, 3, 1, "3600" }, new object[] { route.lstCondition[0].oCondType, route.lstCondition[0].oCond, route.lstCondition[0].oCondRule, route.lstCondition[0].Value });
            Assert.Equal(new object[] { (int)EN_CONDITION_TYPE.EN_COND_STRING, 4, 2, "EURUSD" }, new object[] { route.lstCondition[1].oCondType, route.lstCondition[1].oCond, route.lstCondition[1].oCondRule, route.lstCondition[1].Value });
        }

        [Fact]
        public void ARouteIsWrittenFromTheTemplateReadBackAndDeleted()
        {
            SeedTemplate();
            MT5ManagerAPI api = TestServer.Api;
            // Dealers 90001 and 90002 and the two conditions take the place of the template's
            // dealer and condition, while the template's parameter stays.
            Ret_BOOL added = api.ADD_MODIFY_ADM_ROUTING(Route(9001, "Dealing", ENABLE_DISABLE.ENABLE, new[] { 1, 2, 4 }, new[] { 1, 64 }, new long[] { 90001, 90002 },
                Cond(EN_CONDITION_TYPE.EN_COND_TIME, 3, 1, "3600"), Cond(EN_CONDITION_TYPE.EN_COND_STRING, 4, 2, "EURUSD")));
            Assert.True(added.Result);

            // Listing by manager id finds exactly one route, the one tagged _9001.
            List<MQ_ROUTING_GET> listed = api.GET_ADM_ROUTING(new MQ_MGR_DATA_REQ_BY_MID { ManagerID = 9001 });
            Assert.Single(listed);
            AssertRoute(listed[0]);
            Assert.Equal(7, listed[0].Value);
            AssertRoute(api.GET_ADM_ROUTING_TAG(new MQ_MGR_DATA_REQ_BY_TAG { ManagerID = 9001, Tag = "Dealing_9001" }));

            // What was read back writes the same route again.
            MQ_ROUTING_ADD again = new MQ_ROUTING_ADD { ManagerID = 9001, oRouting = listed[0] };
            // The read-back name already carries the _9001 suffix and the writer appends the
            // manager id itself, so the bare name is restored before writing again.
            again.oRouting.Name = "Dealing";
            Assert.True(api.ADD_MODIFY_ADM_ROUTING(again).Result);
            // The tag alone, with no manager id in the request, is enough to find the route.
            AssertRoute(api.GET_ADM_ROUTING_TAG(new MQ_MGR_DATA_REQ_BY_TAG { Tag = "Dealing_9001" }));

            // Deleting by manager id and bare name removes the route, so the listing for 9001
            // becomes empty.
            Assert.True(api.DEL_ADM_ROUTING(new MQ_ROUTING_DEL { ManagerID = 9001, Name = "Dealing" }).Result);
            Assert.Empty(api.GET_ADM_ROUTING(new MQ_MGR_DATA_REQ_BY_MID { ManagerID = 9001 }));

            // A route with no dealer logins is accepted as well. It is then deleted through its
            // full tag.
            Assert.True(api.ADD_MODIFY_ADM_ROUTING(Route(9002, "Dealing", ENABLE_DISABLE.ENABLE, new[] { 1 }, new[] { 1 }, new long[0])).Result);
            Assert.True(api.DEL_ADM_ROUTING_TAG(new MQ_MGR_DATA_REQ_BY_TAG { Tag = "Dealing_9002" }).Result);
            // A tag lookup that finds nothing still returns an object, with a null Name, instead
            // of null.
            Assert.Null(api.GET_ADM_ROUTING_TAG(new MQ_MGR_DATA_REQ_BY_TAG { Tag = "Dealing_9002" }).Name);
        }

        [Fact]
        public void RouteRulesAndUnknownRoutes()
        {
            SeedTemplate();
            MT5ManagerAPI api = TestServer.Api;
            // A second write changes the stored route: disabled, its dealers and conditions replaced.
            Assert.True(api.ADD_MODIFY_ADM_ROUTING(Route(9003, "Hedge", ENABLE_DISABLE.ENABLE, new[] { 1 }, new[] { 1 }, new long[] { 90003 }, Cond(EN_CONDITION_TYPE.EN_COND_INT, 1, 1, "5"))).Result);
            // Written as EN_DISABLED, the status is read back as DISABLE.
            Assert.True(api.ADD_MODIFY_ADM_ROUTING(Route(9003, "Hedge", ENABLE_DISABLE.EN_DISABLED, new[] { 8 }, new[] { 2 }, new long[] { 90004 })).Result);
            // A name with two underscores is not listed for the manager.
            Assert.True(api.ADD_MODIFY_ADM_ROUTING(Route(9003, "A_B", ENABLE_DISABLE.ENABLE, new[] { 1 }, new[] { 1 }, new long[0])).Result);
            // Assert.Single also fails if the rewrite had stored a second Hedge route.
            MQ_ROUTING_GET route = Assert.Single(api.GET_ADM_ROUTING(new MQ_MGR_DATA_REQ_BY_MID { ManagerID = 9003 }));
            Assert.Equal("Hedge_9003", route.Name);
            Assert.Equal(ENABLE_DISABLE.DISABLE, route.oStatus);
            Assert.Equal(new[] { 8 }, route.lstReq);
            Assert.Equal(new[] { 2 }, route.lstFlag);
            Assert.Equal(new long[] { 90004 }, route.lstLogin);
            // The second write carried no conditions, so the first write's integer condition is
            // gone.
            Assert.Empty(route.lstCondition);

            Assert.Empty(api.GET_ADM_ROUTING(new MQ_MGR_DATA_REQ_BY_MID { ManagerID = 9998 }));
            // For an unknown tag, both the name and the list fields come back null.
            MQ_ROUTING_GET none = api.GET_ADM_ROUTING_TAG(new MQ_MGR_DATA_REQ_BY_TAG { Tag = "Nothing_9998" });
            Assert.Null(none.Name);
            Assert.Null(none.lstReq);
            Assert.False(api.DEL_ADM_ROUTING(new MQ_ROUTING_DEL { ManagerID = 9998, Name = "Nothing" }).Result);
            Assert.False(api.DEL_ADM_ROUTING_TAG(new MQ_MGR_DATA_REQ_BY_TAG { Tag = "Nothing_9998" }).Result);

            // Without the template a new route is not written.
            CIMTConRoute template;
            // The template is taken out under the lock and kept in a local, so the finally block
            // can put the same object back for the other tests.
            lock (StandInServer.Sync)
            {
                template = StandInServer.Routes.Find(r => r.Name() == Template);
                StandInServer.Routes.Remove(template);
            }
            try
            {
                // With no template to copy, the write fails and nothing is stored for manager
                // 9004.
                Assert.False(api.ADD_MODIFY_ADM_ROUTING(Route(9004, "Dealing", ENABLE_DISABLE.ENABLE, new[] { 1 }, new[] { 1 }, new long[0])).Result);
                Assert.Empty(api.GET_ADM_ROUTING(new MQ_MGR_DATA_REQ_BY_MID { ManagerID = 9004 }));
            }
            finally
            {
                lock (StandInServer.Sync)
                    StandInServer.Routes.Add(template);
            }
        }

        /// <summary>
        /// Every gateway built here has the same name and module. Tests find their gateway by
        /// Module and rely on a later write with that name replacing it.
        /// </summary>
        static MQ_GATEWAY Gateway(ENABLE_DISABLE status, string[] groups, string[] symbols, MQ_GW_TRANSLATE[] trans, MQ_GW_PARAM[] pars)
        {
            return new MQ_GATEWAY
            {
                Name = "I9Gate", Module = "I9Module.dll", Status = status, _trLogin = 90010, _trPass = "I9#Pass", _trServer = "feed.example:443",
                lstGrp = new List<string>(groups), lstSymbol = new List<string>(symbols), lstTrans = new List<MQ_GW_TRANSLATE>(trans), lstParam = new List<MQ_GW_PARAM>(pars)
            };
        }

        [Fact]
        public void AGatewayIsWrittenAndListedBack()
        {
            MT5ManagerAPI api = TestServer.Api;
            // The translation has a negative bid value (-2), so the read-back shows the sign is
            // kept.
            MQ_GATEWAY written = Gateway(ENABLE_DISABLE.ENABLE, new[] { "real\\*", "demo\\*" }, new[] { "EURUSD", "GBPUSD" },
                new[] { new MQ_GW_TRANSLATE { Source = "EUR/USD", Bid_MP = -2, Ask_MP = 3, Symbol = "EURUSD" } },
                new[] { new MQ_GW_PARAM { Name = "Timeout", Value = "30" }, new MQ_GW_PARAM { Name = "Host", Value = "feed.example" } });
            Assert.True(api.ADD_MODIFY_ADM_GATEWAY(written).Result);

            // The gateway is looked up by module among those listed for manager 9001. Further
            // down, a request with no manager id lists it too.
            MQ_GATEWAY read = api.GET_ADM_GATEWAY(new MQ_MGR_DATA_REQ_BY_MID { ManagerID = 9001 }).Find(g => g.Module == "I9Module.dll");
            Assert.NotNull(read);
            Assert.Equal(ENABLE_DISABLE.ENABLE, read.Status);
            // The trade login comes back as an unsigned 64-bit value, so it is expected as 90010UL
            // for the boxed comparison to match.
            Assert.Equal(new object[] { 90010UL, "I9#Pass", "feed.example:443" }, new object[] { read._trLogin, read._trPass, read._trServer });
            Assert.Equal(written.lstGrp, read.lstGrp);
            Assert.Equal(written.lstSymbol, read.lstSymbol);
            MQ_GW_TRANSLATE map = Assert.Single(read.lstTrans);
            Assert.Equal(new object[] { "EUR/USD", -2, 3, "EURUSD" }, new object[] { map.Source, map.Bid_MP, map.Ask_MP, map.Symbol });
            // Parameters are compared as Name=Value strings, which also checks that they keep
            // their written order.
            Assert.Equal(new[] { "Timeout=30", "Host=feed.example" }, read.lstParam.ConvertAll(p => p.Name + "=" + p.Value));

            // A gateway of another name is written beside it, not over it.
            MQ_GATEWAY other = Gateway(ENABLE_DISABLE.DISABLE, new string[0], new string[0], new MQ_GW_TRANSLATE[0], new MQ_GW_PARAM[0]);
            (other.Name, other.Module) = ("I18Gate", "I18Module.dll");
            Assert.True(api.ADD_MODIFY_ADM_GATEWAY(other).Result);
            List<MQ_GATEWAY> all = api.GET_ADM_GATEWAY(new MQ_MGR_DATA_REQ_BY_MID());
            // Assert.Single with a predicate shows that each module appears exactly once in the
            // full list.
            Assert.Equal("I9Gate", Assert.Single(all, g => g.Module == "I9Module.dll").Name);
            Assert.Equal("I18Gate", Assert.Single(all, g => g.Module == "I18Module.dll").Name);
        }

        [Fact]
        public void AGatewayRewriteReplacesItsListsAndANullListWritesNothing()
        {
            MT5ManagerAPI api = TestServer.Api;
            // The first write stores an enabled gateway with one group, one symbol and one
            // parameter.
            Assert.True(api.ADD_MODIFY_ADM_GATEWAY(Gateway(ENABLE_DISABLE.ENABLE, new[] { "real\\*" }, new[] { "EURUSD" }, new MQ_GW_TRANSLATE[0], new[] { new MQ_GW_PARAM { Name = "A", Value = "1" } })).Result);
            // The second write uses the same name, disables the gateway and brings empty symbol
            // and parameter lists. These must empty the stored lists, not leave the old entries.
            Assert.True(api.ADD_MODIFY_ADM_GATEWAY(Gateway(ENABLE_DISABLE.DISABLE, new[] { "demo\\*" }, new string[0], new MQ_GW_TRANSLATE[0], new MQ_GW_PARAM[0])).Result);
            MQ_GATEWAY broken = Gateway(ENABLE_DISABLE.ENABLE, new[] { "x\\*" }, new string[0], new MQ_GW_TRANSLATE[0], new MQ_GW_PARAM[0]);
            // A null symbol list makes the write fail. The checks below show it changed nothing:
            // the status stays DISABLE and the groups stay those of the second write.
            broken.lstSymbol = null;
            Assert.False(api.ADD_MODIFY_ADM_GATEWAY(broken).Result);

            // FindAll followed by Assert.Single shows that the rewrites updated one gateway
            // instead of adding copies.
            MQ_GATEWAY read = Assert.Single(api.GET_ADM_GATEWAY(new MQ_MGR_DATA_REQ_BY_MID()).FindAll(g => g.Module == "I9Module.dll"));
            Assert.Equal(ENABLE_DISABLE.DISABLE, read.Status);
            Assert.Equal(new[] { "demo\\*" }, read.lstGrp);
            Assert.Empty(read.lstSymbol);
            Assert.Empty(read.lstParam);
        }

        [Fact]
        public void TheServersAreListed()
        {
            // The entry is added only when no server with id 9001 is stored, and under the lock;
            // otherwise Assert.Single below would see two.
            lock (StandInServer.Sync)
                if (!StandInServer.NetServers.Exists(s => s.Id() == 9001))
                {
                    CIMTConServer server = new CIMTConServer();
                    server.Id(9001);
                    server.Name("I9 History Server");
                    server.Address("history.example:443");
                    server.CPU("I9 CPU");
                    server.CPUTotal(8);
                    server.CPUUsageMax(80);
                    server.CPUUsageCritical(95);
                    StandInServer.NetServers.Add(server);
                }
            List<MQ_SERVINFO> servers = TestServer.Api.GET_ADM_SERVERS();
            Assert.Contains(servers, s => s.ServID == 1 && s.Serv == "Main Trade Server");
            MQ_SERVINFO mine = Assert.Single(servers, s => s.ServID == 9001);
            // The listing maps Name to Serv, Address to Grp, CPU to CPU, CPUTotal to CPU_Ttl,
            // CPUUsageMax to CPU_Usage and CPUUsageCritical to CPU_Cred.
            Assert.Equal(new object[] { "I9 History Server", "history.example:443", "I9 CPU", 8, 80, 95 }, new object[] { mine.Serv, mine.Grp, mine.CPU, mine.CPU_Ttl, mine.CPU_Usage, mine.CPU_Cred });
        }

        [Fact]
        public void TheManagerLogLinesAboutAnAccountAreReturned()
        {
            // The records are stamped one minute before the server's current time. The same value
            // is formatted below to check the returned time string.
            long now = StandInServer.TimeNow();
            // Only two of the four lines belong to 90100: those that begin with the login, either
            // bare before a colon or in quotes. A line that names 90100 only after another quoted
            // login is left out, and so is the line for 90101.
            lock (StandInServer.Sync)
                foreach (string message in new[] { "90100: balance changed", "'90100' group changed", "'1001': changed account 90100", "90101: balance changed" })
                    StandInServer.Logs.Add(new MTLogRecord { datetime = now - 60, source = "1001", message = message });

            List<MQ_USR_LOGS> logs = TestServer.Api.GET_USR_LOGS(new MQ_LOG_REQ { Account = 90100 });
            Assert.Equal(new[] { "90100: balance changed", "'90100' group changed" }, logs.ConvertAll(l => l.Msg));
            Assert.Equal("1001", logs[0].Src);
            // Times come back as UTC text in the form yyyy-MM-dd HH:mm:ss.
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(now - 60).UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss"), logs[0].Tm);
            // An account with no journal lines gives an empty list, not null.
            Assert.Empty(TestServer.Api.GET_USR_LOGS(new MQ_LOG_REQ { Account = 90102 }));

            // The server journals each change a session makes to an account.
            foreach (long login in new long[] { 90110, 90111 })
                TestServer.Api.ADD_USER_BASIC(new MT_USER_INFO_BASIC { ManagerIndex = TestServer.Index, MTAccount = login, First = "I9", GroupName = "i9\\logs" });
            // These changes go through the shared session, and the journal lines they produce
            // carry "1001" as their source, as the checks below require.
            TestServer.Api.MAKE_DEPOIST_BALANCE(90110, 500, "i9 deposit", TestServer.Index);
            TestServer.Api.CHANGE_MASTER_PASSWORD(90111, "I9#New1", TestServer.Index);
            List<MQ_USR_LOGS> paid = TestServer.Api.GET_USR_LOGS(new MQ_LOG_REQ { Account = 90110 });
            List<MQ_USR_LOGS> moved = TestServer.Api.GET_USR_LOGS(new MQ_LOG_REQ { Account = 90111 });
            // Every journal line for such an account starts with the login, a colon and a space:
            // seven characters for a five-digit login.
            Assert.All(paid, l => Assert.Equal(("1001", "90110: "), (l.Src, l.Msg.Substring(0, 7))));
            Assert.All(moved, l => Assert.Equal(("1001", "90111: "), (l.Src, l.Msg.Substring(0, 7))));
            // The deal number after the prefix is not set by the test, so the deposit line is
            // matched only by its prefix.
            Assert.Contains(paid, l => l.Msg.StartsWith("90110: Balance 500, deal #"));
            Assert.Contains(moved, l => l.Msg == "90111: USER_PASS_MAIN password changed");
        }

        [Fact]
        public void TheMainTradeServerRestartsAndDropsTheSessions()
        {
            // The restart is called from a fresh session opened under its own name.
            MT5ManagerAPI api = TestServer.NewApi("i9restart");
            int index = TestServer.Connect(api);
            CIMTConServer main;
            // Without the main trade server entry the restart must fail. The entry is removed
            // under the lock.
            lock (StandInServer.Sync)
            {
                main = StandInServer.NetServers.Find(s => s.Name() == "Main Trade Server");
                StandInServer.NetServers.Remove(main);
            }
            try
            {
                Assert.False(api.MAKE_ADM_RESTART(index).Result);
            }
            finally
            {
                // The entry is reinserted at the front of the list. The finally block puts it back
                // even if the assertion fails, because other tests list this server.
                lock (StandInServer.Sync)
                    StandInServer.NetServers.Insert(0, main);
            }
            // A failed restart leaves the session connected.
            Assert.True(api.VERIFY_MT_CONNECT(index).Result);

            try
            {
                // A successful restart drops the session it was called from.
                Assert.True(api.MAKE_ADM_RESTART(index).Result);
                Assert.False(api.VERIFY_MT_CONNECT(index).Result);
            }
            finally
            {
                // RestoreShared runs whether or not the assertions pass, so the shared session the
                // other tests use is connected again. The last two checks confirm this.
                TestServer.RestoreShared();
            }
            Assert.True(TestServer.Api.VERIFY_MT_CONNECT(TestServer.Index).Result);
            Assert.NotEmpty(TestServer.Api.GET_ADM_SERVERS());
        }
    }
}
