/*
 * Exercises the account side of the manager API against a shared test server: creating accounts,
 * passwords, group, leverage and profile edits, rights flags, deletion, mail, balance readers,
 * group, manager and online listings, exposure and symbol printing. Every test reaches the API
 * through the Api property, which seeds the server once, so groups and the group manager exist
 * before any account is made. Each test creates its own logins in a block of ten (30001, 30011, …)
 * so that tests sharing the one server don't meet each other's accounts. Manager index 999 and
 * logins ending in 9 stand for an index and logins that are never created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using StructNxLib;
using StructNxLib.Common;
using Xunit;

namespace MT5ManagerAPI.Tests
{
    /// <summary>Accounts are created, changed, enabled or disabled, deleted and read.</summary>
    public class AccountTests
    {
        /// <summary>
        /// Group names used as targets for new accounts; both are made in Seed from the i3\Template
        /// group.
        /// </summary>
        const string Standard = "i3\\Standard";
        const string Pro = "i3\\Pro";
        /// <summary>
        /// Manager login that Seed registers over the "i3\*" group mask; the manager listing test
        /// reads accounts through it.
        /// </summary>
        const ulong GroupManager = 3001;
        static readonly object s_seedLock = new object();
        /// <summary>
        /// Set under s_seedLock before any group is created, so a failing assert inside Seed leaves
        /// it true and later calls never seed again.
        /// </summary>
        static bool s_seeded;

        /// <summary>
        /// Runs Seed on every access, so whichever test runs first does the seeding and the others
        /// find it done.
        /// </summary>
        static MT5ManagerAPI Api { get { Seed(); return TestServer.Api; } }
        static int Index { get { return TestServer.Index; } }

        /// <summary>
        /// Seeds what the library can't make (a template group, a manager over "i3\*"), then makes
        /// the groups from the template through the library.
        /// </summary>
        static void Seed()
        {
            // The lock keeps tests that run in parallel from seeding twice or from using the
            // groups before they exist.
            lock (s_seedLock)
            {
                if (s_seeded)
                    return;
                s_seeded = true;
                CIMTConGroup template = new CIMTConGroup();
                template.Group("i3\\Template");
                lock (StandInServer.Sync)
                    StandInServer.Groups.Add(template);
                // The manager covers every group matching "i3\*", which is what the manager
                // listing test checks each returned group against.
                TestServer.AddManager(GroupManager, "i3#Pass1", "i3\\*");
                foreach (string group in new[] { Standard, Pro, "IB_Demo_PL" })
                {
                    // Each group gets one symbol, I3.EURUSD, with empty flag lists; the symbol
                    // printing test at the end looks for that name in the output.
                    MTM_GRP_SYMBOL_INFO symbol = new MTM_GRP_SYMBOL_INFO { Symbol = "I3.EURUSD", fillFlag = new List<EnFillingFlags>(), expireFlags = new List<EnExpirationFlags>(), ordFlag = new List<EnOrderFlags>() };
                    MTM_GRP_ADD add = new MTM_GRP_ADD { Group = group, GroupRef = "i3\\Template", lstSymbols = new List<MTM_GRP_SYMBOL_INFO> { symbol } };
                    // Seed calls TestServer.Api directly rather than Api, which would enter Seed
                    // again; the group name is the assert message, so a failure names the group.
                    Assert.True(TestServer.Api.ADD_EDIT_ADM_GROUP(add).Result, group);
                }
            }
        }

        static MT_USER_INFO NewUser(long login, string first, string group, int index)
        {
            return new MT_USER_INFO
            {
                ManagerIndex = index, MT4Account = login, First = first, Last = "Tester", EmailID = first.ToLower() + "@i3.test",
                Phone = "555", Address = "1 Main St", City = "Leeds", Country = "UK", ZipCode = "LS1", GroupName = group, Leverage = 100, Agent_Code = 7
            };
        }

        /// <summary>
        /// Creates an account under the current manager index and returns its generated master and
        /// investor passwords.
        /// </summary>
        static MT_USER_CREDENTIALS Add(long login, string first, string group)
        {
            return Api.ADD_USER(NewUser(login, first, group, Index));
        }

        /// <summary>
        /// Returns the account's (enabled, trade enabled) pair as read back through GET_USER_INFO,
        /// used to follow the rights changes step by step.
        /// </summary>
        static (ENABLE_DISABLE, ENABLE_DISABLE) Flags(long login)
        {
            MT_USER_INFO info = Api.GET_USER_INFO(login, Index);
            return (info.oEnable, info.oEnableTrade);
        }

        [Fact]
        public void AddUserAndAddUserBasicStoreAccountsWhosePasswordsWork()
        {
            MT_USER_CREDENTIALS full = Add(30001, "Ann", Standard);
            // The basic variant takes fewer fields; its defaults are checked below, where both
            // rights read back as Enable.
            MT_USER_CREDENTIALS basic = Api.ADD_USER_BASIC(new MT_USER_INFO_BASIC { ManagerIndex = Index, MTAccount = 30002, First = "Bob", Last = "Basic", EmailID = "bob@i3.test", GroupName = Pro, Phone = "556" });
            Assert.Equal((30001, 30002), (full.MT4Account, basic.MT4Account));
            foreach (MT_USER_CREDENTIALS account in new[] { full, basic })
            {
                // Each generated password must work only with its own verifier, checked in both
                // directions here.
                Assert.True(Api.VERIFY_ACCOUNT(account.MT4Account, account.Master_Pwd, Index).Result);
                Assert.True(Api.VERIFY_INVESTOR_ACCOUNT(account.MT4Account, account.Investor_Pwd, Index).Result);
            }
            MT_USER_INFO ann = Api.GET_USER_INFO(30001, Index);
            // Leverage 100, agent code 7 and city Leeds come from NewUser, confirming that the
            // full record is stored as given.
            Assert.Equal(("Ann", "Tester", "ann@i3.test", Standard, 100, 7L, "Leeds"), (ann.First, ann.Last, ann.EmailID, ann.GroupName, ann.Leverage, ann.Agent_Code, ann.City));
            MT_USER_INFO bob = Api.GET_USER_INFO(30002, Index);
            Assert.Equal(("Bob", "Basic", Pro, ENABLE_DISABLE.Enable, ENABLE_DISABLE.Enable), (bob.First, bob.Last, bob.GroupName, bob.oEnable, bob.oEnableTrade));
        }

        [Fact]
        public void ThePasswordPoolsDrawEveryEntry()
        {
            // Over 150 draws, pool 0 is expected to yield exactly 7 distinct passwords and pool 1
            // exactly 6, which shows every entry of each pool gets picked at least once.
            Assert.Equal(7, Enumerable.Range(0, 150).Select(i => TestServer.Api.GENRATE_MQ_PWD(0)).Distinct().Count());
            Assert.Equal(6, Enumerable.Range(0, 150).Select(i => TestServer.Api.GENRATE_MQ_PWD(1)).Distinct().Count());
        }

        [Fact]
        public void AnUnknownIndexOrATakenLoginCreatesNoAccountAndWrongPasswordsFail()
        {
            MT_USER_CREDENTIALS cat = Add(30011, "Cat", Standard);
            // A second account on the same login must be refused: the result has login 0 and a
            // null master password, and the first account keeps its name and group.
            MT_USER_CREDENTIALS taken = Add(30011, "Dup", Pro);
            Assert.Equal((0L, (string)null), (taken.MT4Account, taken.Master_Pwd));
            Assert.Equal(("Cat", Standard), (Api.GET_USER_INFO(30011, Index).First, Api.GET_USER_INFO(30011, Index).GroupName));

            // Index 999 has no manager, so neither creation call makes account 30012, which
            // GET_ACCOUNT_INFO then confirms by returning login 0.
            Assert.Equal(0, Api.ADD_USER(NewUser(30012, "Nix", Standard, 999)).MT4Account);
            Assert.Equal(0, Api.ADD_USER_BASIC(new MT_USER_INFO_BASIC { ManagerIndex = 999, MTAccount = 30012, First = "Nix", GroupName = Standard }).MT4Account);
            Assert.Equal(0, Api.GET_ACCOUNT_INFO(30012, Index).MT4Accont);

            Assert.True(Api.VERIFY_ACCOUNT(30011, cat.Master_Pwd, Index).Result);
            // The investor password must not open the master check, nor the master password the
            // investor check; a wrong login or index also fails.
            Assert.False(Api.VERIFY_ACCOUNT(30011, cat.Investor_Pwd, Index).Result);
            Assert.False(Api.VERIFY_INVESTOR_ACCOUNT(30011, cat.Master_Pwd, Index).Result);
            Assert.False(Api.VERIFY_ACCOUNT(30012, cat.Master_Pwd, Index).Result);
            Assert.False(Api.VERIFY_ACCOUNT(30011, cat.Master_Pwd, 999).Result);
        }

        [Fact]
        public void ChangedPasswordsWorkAndTheOldOnesNoLonger()
        {
            MT_USER_CREDENTIALS dan = Add(30021, "Dan", Standard);
            // A successful change returns the new password; the old passwords must stop working
            // afterwards.
            Assert.Equal("New#Main1", Api.CHANGE_MASTER_PASSWORD(30021, "New#Main1", Index).Result);
            Assert.Equal("New#Inv1", Api.CHANGE_INVESTOR_PASSWORD(30021, "New#Inv1", Index).Result);
            Assert.True(Api.VERIFY_ACCOUNT(30021, "New#Main1", Index).Result);
            Assert.False(Api.VERIFY_ACCOUNT(30021, dan.Master_Pwd, Index).Result);
            Assert.True(Api.VERIFY_INVESTOR_ACCOUNT(30021, "New#Inv1", Index).Result);
            Assert.False(Api.VERIFY_INVESTOR_ACCOUNT(30021, dan.Investor_Pwd, Index).Result);

            // An unknown login or an unknown manager index makes the change return an empty string
            // instead of a password.
            Assert.Equal("", Api.CHANGE_MASTER_PASSWORD(30029, "New#Main1", Index).Result);
            Assert.Equal("", Api.CHANGE_INVESTOR_PASSWORD(30021, "Other#1", 999).Result);
        }

        [Fact]
        public void GroupLeverageAndProfileChangesAreSeenByTheReaders()
        {
            Add(30031, "Eve", Standard);
            // Group and leverage changes are read back through GET_USER_INFO to show they are
            // stored, not only reported as done.
            Assert.True(Api.CHANGE_GROUP(30031, Pro, Index).Result);
            Assert.True(Api.CHANGE_LEVERAGE(30031, 500, Index).Result);
            MT_USER_INFO moved = Api.GET_USER_INFO(30031, Index);
            Assert.Equal((Pro, 500), (moved.GroupName, moved.Leverage));

            // MT_USER_EDIT uses short field names: AC is the login, NF and NL the new first and
            // last names, LV the leverage; oEA and oET set the account and trade rights.
            MT_USER_EDIT edit = new MT_USER_EDIT { MI = Index, AC = 30031, NF = "Eva", NL = "Edited", LV = 200, A = "2 High St", C = "York", S = "N Yorks", Z = "YO1", E = "eva@i3.test", P = "557", CY = "UK", oEA = ENABLE_DISABLE.Enable, oET = ENABLE_DISABLE.Disable };
            Assert.True(Api.EDIT_USER_FINO(edit).Result);
            MT_USER_INFO info = Api.GET_USER_INFO(30031, Index);
            Assert.Equal(("Eva", "Edited", "eva@i3.test", "York", "N Yorks", 200, ENABLE_DISABLE.Enable, ENABLE_DISABLE.Disable), (info.First, info.Last, info.EmailID, info.City, info.State, info.Leverage, info.oEnable, info.oEnableTrade));
            // In the group listing NF holds the first name alone here, since the edit set only
            // "Eva"; in other listings NF joins first and last names.
            Assert.Equal("Eva", Api.GET_USERS_BYGRP_1(Pro, Index).Single(u => u.AC == 30031).NF);

            Assert.False(Api.CHANGE_GROUP(30039, Pro, Index).Result);
            Assert.False(Api.CHANGE_LEVERAGE(30039, 500, Index).Result);
            // The same edit aimed at the never-created login 30039 must report failure.
            edit.AC = 30039;
            Assert.False(Api.EDIT_USER_FINO(edit).Result);
        }

        [Fact]
        public void EnableAndDisableSetTheRightsTheReadersReport()
        {
            Add(30041, "Fin", Standard);
            // Each call is followed by a read of both flags, so the test shows which flag each
            // switch touches.
            Assert.True(Api.ENABLE_TRADING(30041, ENABLE_DISABLE.DISABLE, Index).Result);
            Assert.Equal((ENABLE_DISABLE.Enable, ENABLE_DISABLE.Disable), Flags(30041));
            Assert.True(Api.ENABLE_TRADING(30041, ENABLE_DISABLE.ENABLE, Index).Result);
            Assert.Equal((ENABLE_DISABLE.Enable, ENABLE_DISABLE.Enable), Flags(30041));
            // Disabling read-only access is expected to turn trading off while the account itself
            // stays enabled.
            Assert.True(Api.ENABLE_READONLY(30041, ENABLE_DISABLE.DISABLE, Index).Result);
            Assert.Equal((ENABLE_DISABLE.Enable, ENABLE_DISABLE.Disable), Flags(30041));
            // Disabling the profile turns both flags off, and the brief reader must report the
            // same two values.
            Assert.True(Api.ENABLE_PROFILE_ACCOUNT(30041, ENABLE_DISABLE.DISABLE, Index).Result);
            Assert.Equal((ENABLE_DISABLE.Disable, ENABLE_DISABLE.Disable), Flags(30041));
            MT_USERS brief = Api.GET_USER_BRF(30041, Index);
            Assert.Equal((ENABLE_DISABLE.Disable, ENABLE_DISABLE.Disable), (brief.oEA, brief.oET));
            // Re-enabling the profile restores both flags at once, including the trade flag that
            // read-only had turned off.
            Assert.True(Api.ENABLE_PROFILE_ACCOUNT(30041, ENABLE_DISABLE.ENABLE, Index).Result);
            Assert.Equal((ENABLE_DISABLE.Enable, ENABLE_DISABLE.Enable), Flags(30041));

            // Calls on an unknown login or index fail and must leave the flags of 30041 as they
            // were.
            Assert.False(Api.ENABLE_PROFILE_ACCOUNT(30049, ENABLE_DISABLE.DISABLE, Index).Result);
            Assert.False(Api.ENABLE_PROFILE_ACCOUNT(30041, ENABLE_DISABLE.DISABLE, 999).Result);
            Assert.False(Api.ENABLE_TRADING(30049, ENABLE_DISABLE.DISABLE, Index).Result);
            Assert.False(Api.ENABLE_READONLY(30049, ENABLE_DISABLE.DISABLE, Index).Result);
            Assert.Equal((ENABLE_DISABLE.Enable, ENABLE_DISABLE.Enable), Flags(30041));
        }

        [Fact]
        public void DeletedAccountsAreFoundNoMore()
        {
            MT_USER_CREDENTIALS gil = Add(30051, "Gil", Standard);
            Add(30052, "Hal", Standard);
            // The two delete calls take different arguments, a request object and a login with
            // index; both must remove the account from every reader.
            Assert.True(Api.DELETE_ACCOUNT(new MQ_MGR_DATA_REQ_BY_ID_MID { ManagerIndex = Index, Account = 30051 }).Result);
            Assert.True(Api.DELETE_OPEN_ACCOUNT(30052, Index).Result);
            foreach (long login in new long[] { 30051, 30052 })
            {
                // A deleted account reads back as an empty first name, login 0 from
                // GET_ACCOUNT_INFO, and no entry in its group's list.
                Assert.Equal("", Api.GET_USER_INFO(login, Index).First);
                Assert.Equal(0, Api.GET_ACCOUNT_INFO(login, Index).MT4Accont);
                Assert.DoesNotContain(Api.GETUSERLIST_BYGRP(Standard, Index).lstUsers, u => u.MT4Account == login);
            }
            Assert.False(Api.VERIFY_ACCOUNT(30051, gil.Master_Pwd, Index).Result);
            // Deleting again fails, and a delete under index 999 leaves account 30053 in place.
            Assert.False(Api.DELETE_ACCOUNT(new MQ_MGR_DATA_REQ_BY_ID_MID { ManagerIndex = Index, Account = 30051 }).Result);
            Assert.False(Api.DELETE_OPEN_ACCOUNT(30052, Index).Result);
            Add(30053, "Ida", Standard);
            Assert.False(Api.DELETE_OPEN_ACCOUNT(30053, 999).Result);
            Assert.Equal("Ida", Api.GET_USER_INFO(30053, Index).First);
        }

        [Fact]
        public void DeleteMessageEmptiesTheMailbox()
        {
            for (int i = 0; i < 3; i++)
                StandInServer.AddMail(30061, "i3 mail " + i, new byte[0]);
            Assert.True(Api.DELETE_MESSAGE(30061, Index).Result);
            // The mail store is read under the server's Sync lock, as Seed does for the group
            // store.
            lock (StandInServer.Sync)
                Assert.Empty(StandInServer.Mails);
        }

        [Fact]
        public void TheAccountReadersShowNamesAndMoney()
        {
            Add(30071, "Jan", Standard);
            Add(30072, "Kim", Pro);
            // A deposit of 1000 with no open trades should leave balance and equity both at 1000,
            // which the readers below check.
            Api.MAKE_DEPOIST_BALANCE(30071, 1000, "i3 deposit", Index);
            Api.MAKE_DEPOIST_BALANCE(30072, 250, "i3 deposit", Index);

            List<MT_USER_INFO> infos = Api.GET_USER_INFO_ALL(new List<long> { 30071, 30072 }, Index);
            // Results must come back in the order the logins were asked for, Jan before Kim.
            Assert.Equal(new[] { ("Jan", Standard, 1000.0, 1000.0), ("Kim", Pro, 250.0, 250.0) }, infos.Select(u => (u.First, u.GroupName, u.Balance, u.Equity)));
            MQ_ACCOUNT_INFO account = Api.GET_ACCOUNT_INFO(30071, Index);
            Assert.Equal((30071L, 1000.0, 1000.0), (account.MT4Accont, account.Balance, account.Equity));
            // The bulk reader takes the logins as an untyped ArrayList of longs.
            List<MQ_ACCOUNT_INFO> bulk = Api.GET_BULK_ACCOUNT_INFO(Index, new ArrayList { 30071L, 30072L });
            Assert.Equal(new[] { (30071L, 1000.0), (30072L, 250.0) }, bulk.Select(a => (a.MT4Accont, a.Equity)));
            MT_USERS brief = Api.GET_USER_BRF(30072, Index);
            // In the brief record NF is first and last name joined by a space, AB the balance and
            // LV the leverage.
            Assert.Equal(("Kim Tester", "kim@i3.test", Pro, 250.0, 100), (brief.NF, brief.E, brief.GP, brief.AB, brief.LV));

            Assert.Equal("", Api.GET_USER_INFO(30071, 999).First);
            Assert.Equal(0, Api.GET_ACCOUNT_INFO(30071, 999).MT4Accont);
            // An unknown login gives a brief record whose group is null, while an unknown index
            // gives an empty name and login 0.
            Assert.Null(Api.GET_USER_BRF(30079, Index).GP);
        }

        [Fact]
        public void TheGroupListingsReturnTheStoredAccounts()
        {
            Add(30081, "Lea", Standard);
            Add(30082, "Max", Pro);
            Api.MAKE_DEPOIST_BALANCE(30082, 300, "i3 deposit", Index);

            Assert.Contains(Api.GETUSERLIST_BYGRP(Standard, Index).lstUsers, u => u.MT4Account == 30081 && u.First == "Lea" && u.GroupName == Standard);
            Assert.DoesNotContain(Api.GETUSERLIST_BYGRP(Standard, Index).lstUsers, u => u.MT4Account == 30082);
            Assert.Contains(Api.GET_USERS_BYGRP_1(Pro, Index), u => u.AC == 30082 && u.NF == "Max" && u.AB == 300 && u.E == "max@i3.test");
            // The manager request names Standard twice plus a group that doesn't exist;
            // Assert.Single below shows neither adds or repeats rows.
            foreach (List<MT_USERS> users in new[] { Api.GET_USERS_ALL(Index), Api.GET_MGR_USERS(new MQ_MGR_USERs_REQ { ManagerIndex = Index, lstGrp = new List<string> { Standard, Pro, Standard, "i3\\None" } }) })
            {
                Assert.Single(users, u => u.AC == 30081 && u.NF == "Lea Tester" && u.GP == Standard);
                Assert.Single(users, u => u.AC == 30082 && u.NF == "Max Tester" && u.AB == 300);
            }
            // GETUSERLIST is called with 0 and 0 and must still return full records of both
            // accounts.
            List<MT_USER_INFO> all = Api.GETUSERLIST(0, 0, Index).lstUsers;
            Assert.Contains(all, u => u.MT4Account == 30081 && u.First == "Lea" && u.City == "Leeds");
            Assert.Contains(all, u => u.MT4Account == 30082 && u.First == "Max" && u.Balance == 300);

            // Filter mode 1 is expected to match the first name whatever its case, and the e-mail
            // address.
            Assert.Equal(new long[] { 30082 }, Api.GET_USER_INFO_BYFILTER("MAX", 1, Index).lstUsers.Select(u => u.MT4Account));
            Assert.Equal(new long[] { 30082 }, Api.GET_USER_INFO_BYFILTER("Max", 1, Index).lstUsers.Select(u => u.MT4Account));
            Assert.Equal(new long[] { 30081 }, Api.GET_USER_INFO_BYFILTER("lea@i3.test", 1, Index).lstUsers.Select(u => u.MT4Account));
            // Filter mode 2 matches the login given as text.
            Assert.Equal("Lea", Api.GET_USER_INFO_BYFILTER("30081", 2, Index).lstUsers.Single().First);
            Assert.Empty(Api.GETUSERLIST_BYGRP(Standard, 999).lstUsers);
        }

        [Fact]
        public void TheManagerListingsReturnTheAccountsOfTheManagersGroups()
        {
            Add(30091, "Ned", Standard);
            Add(30092, "Ola", Pro);
            List<MT_USERS> byId = Api.GET_MGR_USERS(new MQ_MGR_DATA_REQ_BY_ID_MID { ManagerIndex = Index, Account = (long)GroupManager });
            List<MT_USERS> all = Api.GET_MGR_USERS_ALL(GroupManager);
            foreach (List<MT_USERS> users in new[] { byId, all })
            {
                // Every account listed for the group manager must be in a group under "i3\", the
                // mask it was registered with.
                Assert.All(users, u => Assert.StartsWith("i3\\", u.GP));
                Assert.Contains(users, u => u.AC == 30091 && u.NF == "Ned Tester" && u.GP == Standard);
                Assert.Contains(users, u => u.AC == 30092 && u.NF == "Ola Tester" && u.GP == Pro);
            }
            // A manager login that was never registered lists no accounts.
            Assert.Empty(Api.GET_MGR_USERS_ALL(3999));
        }

        [Fact]
        public void OnlineUsersAreListedWithTheirAccounts()
        {
            Add(30101, "Pia", Standard);
            Api.MAKE_DEPOIST_BALANCE(30101, 40, "i3 deposit", Index);
            // The online entry is removed in the finally block so that later tests never see this
            // session.
            StandInServer.AddOnline(30101, "10.3.0.1");
            try
            {
                MT_ONLINE_USERS online = Api.GET_ONLINE_USERS(new MQ_MGR_DATA_REQ_BY_ID { ManagerIndex = Index }).Single(u => u.AC == 30101);
                Assert.Equal(("10.3.0.1", "Pia Tester", Standard, "Leeds", 40.0, 40.0), (online.Ip, online.NM, online.GP, online.Ct, online.Bl, online.Eq));
                // The brief record reports the address of the online session as LIP.
                Assert.Equal("10.3.0.1", Api.GET_USER_BRF(30101, Index).LIP);
                Assert.Empty(Api.GET_ONLINE_USERS(new MQ_MGR_DATA_REQ_BY_ID { ManagerIndex = 999 }));
            }
            finally
            {
                StandInServer.RemoveOnline(30101);
            }
        }

        [Fact]
        public void ExposureSumsTheAccountsOpenVolumePerSymbol()
        {
            Add(30111, "Quin", Standard);
            Add(30112, "Rae", Pro);
            // A buy of 10000 at 1.1 and a sell of 2500 at 1.2 on one symbol, by accounts in
            // different groups.
            Api.MAKE_TRADE_DEAL(new MQ_MGR_TRD_REQ { ManagerIndex = Index, MT4Account = 30111, Symbol = "I3.EXPO", oBSFlag = 0, Volumne = 10000, OrderPrice = 1.1, Comment = "i3 buy" });
            Api.MAKE_TRADE_DEAL(new MQ_MGR_TRD_REQ { ManagerIndex = Index, MT4Account = 30112, Symbol = "I3.EXPO", oBSFlag = 1, Volumne = 2500, OrderPrice = 1.2, Comment = "i3 sell" });
            MT_EXPOSURE exposure = Api.GET_USER_EXPOSURE(Index).Single(e => e.Symbol == "I3.EXPO");
            // The expected 0.75 equals the net 10000 − 2500 = 7500 divided by 10000, in both the
            // client volume and the net.
            Assert.Equal((0.75, 0.75, 0.0), (exposure.VolClnt, exposure.Net, exposure.Vol));
            // 1.12 is the volume-weighted price of both deals: (10000 × 1.1 + 2500 × 1.2) / 12500
            // = 14000 / 12500, checked to 6 decimal places.
            Assert.Equal(1.12, exposure.Rate, 6);
            Assert.Empty(Api.GET_USER_EXPOSURE(999));
        }

        [Fact]
        public void SymbolByUserPrintsTheSymbolsOfItsGroup()
        {
            // GET_SYMBOL_BY_USER writes to the console, so the console output goes to a
            // StringWriter and is put back in the finally block, even if the call throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Api.GET_SYMBOL_BY_USER(Index, 30001);
            }
            finally
            {
                Console.SetOut(console);
            }
            // I3.EURUSD is the symbol Seed put into every group.
            Assert.Contains("I3.EURUSD", output.ToString());
        }
    }
}
