// Stand-in for the trading server's client API (not the vendor's code): accounts, their money figures, online users, mail, exposure and summary.
using System;
using System.Collections.Generic;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;

namespace MetaQuotes.MT5CommonAPI
{
    /// <summary>
    /// A trading account's record. The first name is one value under two names: Name() and
    /// FirstName() read and write the same "Name" entry.
    /// </summary>
    public class CIMTUser : MTHolder
    {
        public enum EnUsersRights : ulong
        {
            USER_RIGHT_ENABLED = 1,
            USER_RIGHT_PASSWORD = 2,
            USER_RIGHT_TRADE_DISABLED = 4,
            USER_RIGHT_TRAILING = 32,
            USER_RIGHT_EXPERT = 64,
            USER_RIGHT_REPORTS = 256
        }

        public enum EnUsersPasswords : uint
        {
            USER_PASS_MAIN = 0,
            USER_PASS_INVESTOR = 1
        }

        public ulong Login() => Get<ulong>();
        public MTRetCode Login(ulong value) => Set(value);
        public string Name() => Get<string>();
        public MTRetCode Name(string value) => Set(value);
        public string FirstName() => Get<string>("Name");
        public MTRetCode FirstName(string value) => Set(value, "Name");
        public string LastName() => Get<string>();
        public MTRetCode LastName(string value) => Set(value);
        public string EMail() => Get<string>();
        public MTRetCode EMail(string value) => Set(value);
        public string Phone() => Get<string>();
        public MTRetCode Phone(string value) => Set(value);
        public string Address() => Get<string>();
        public MTRetCode Address(string value) => Set(value);
        public string City() => Get<string>();
        public MTRetCode City(string value) => Set(value);
        public string State() => Get<string>();
        public MTRetCode State(string value) => Set(value);
        public string ZIPCode() => Get<string>();
        public MTRetCode ZIPCode(string value) => Set(value);
        public string Country() => Get<string>();
        public MTRetCode Country(string value) => Set(value);
        public string Company() => Get<string>();
        public string Comment() => Get<string>();
        public MTRetCode Comment(string value) => Set(value);
        public string Group() => Get<string>();
        public MTRetCode Group(string value) => Set(value);
        public ulong Agent() => Get<ulong>();
        public MTRetCode Agent(ulong value) => Set(value);
        public uint Leverage() => Get<uint>();
        public MTRetCode Leverage(uint value) => Set(value);
        public EnUsersRights Rights() => Get<EnUsersRights>();
        public MTRetCode Rights(EnUsersRights value) => Set(value);
        public double Balance() => Get<double>();
        public double CommissionDaily() => Get<double>();
        public long Registration() => Get<long>();
        public long LastAccess() => Get<long>();
        public string LastIP() => Get<string>();
    }

    /// <summary>An account's money figures, built by the session from the stored user and its positions.</summary>
    public class CIMTAccount : MTHolder
    {
        public ulong Login() => Get<ulong>();
        public double Balance() => Get<double>();
        public double Credit() => Get<double>();
        public double Equity() => Get<double>();
        public double Floating() => Get<double>();
        public double Margin() => Get<double>();
        public double MarginFree() => Get<double>();
        public double MarginLevel() => Get<double>();
        public uint MarginLeverage() => Get<uint>();
    }

    /// <summary>One online connection: its login and the address it came from.</summary>
    public class CIMTOnline : MTHolder
    {
        public ulong Login() => Get<ulong>();
        public string Address() => Get<string>();
    }

    public class CIMTMail : MTHolder
    {
        public ulong ID() => Get<ulong>();
    }

    /// <summary>The clients' open volume of one symbol (lots), computed from the stored positions.</summary>
    public class CIMTExposure : MTHolder
    {
        public string Symbol() => Get<string>();
        public double VolumeClients() => Get<double>();
        public double VolumeCoverage() => Get<double>();
        public double VolumeNet() => Get<double>();
        public double PriceRate() => Get<double>();
    }

    /// <summary>The clients' positions of one symbol summed up, computed from the stored positions.</summary>
    public class CIMTSummary : MTHolder
    {
        public string Symbol() => Get<string>();
        public uint PositionClients() => Get<uint>();
        public ulong VolumeBuyClients() => Get<ulong>();
        public double PriceBuyClients() => Get<double>();
        public ulong VolumeSellClients() => Get<ulong>();
        public double PriceSellClients() => Get<double>();
        public double VolumeNet() => Get<double>();
        public double ProfitClients() => Get<double>();
        public double ProfitUncovered() => Get<double>();
    }

    public class CIMTUserArray : MTHolderArray<CIMTUser>
    {
    }

    public class CIMTAccountArray : MTHolderArray<CIMTAccount>
    {
    }
}

namespace MetaQuotes.MT5ManagerAPI
{
    public static partial class StandInServer
    {
        /// <summary>The mailbox, in arrival order; every mail has a unique ID.</summary>
        public static readonly List<CIMTMail> Mails = new List<CIMTMail>();
        public static ulong NextMail = 1;

        /// <summary>Client terminals that are online (they cannot connect through this API, so tests seed them).</summary>
        internal static readonly List<CIMTOnline> OnlineClients = new List<CIMTOnline>();

        /// <summary>Puts a mail into the mailbox and returns its ID.</summary>
        public static ulong AddMail(ulong from, string subject, byte[] body)
        {
            lock (Sync)
            {
                CIMTMail mail = new CIMTMail();
                ulong id = NextMail++;
                mail.V("ID", id);
                mail.V("From", from);
                mail.V("Subject", subject);
                mail.V("Body", body);
                Mails.Add(mail);
                return id;
            }
        }

        /// <summary>
        /// Marks a client login as online from an address (replaces an earlier entry of that
        /// login); the address becomes the account's last IP.
        /// </summary>
        public static void AddOnline(ulong login, string address)
        {
            lock (Sync)
            {
                OnlineClients.RemoveAll(o => o.V<ulong>("Login") == login);
                Users.Find(u => u.V<ulong>("Login") == login)?.V("LastIP", address);
                CIMTOnline online = new CIMTOnline();
                online.V("Login", login);
                online.V("Address", address);
                OnlineClients.Add(online);
            }
        }

        /// <summary>Marks a client login as gone offline.</summary>
        public static void RemoveOnline(ulong login)
        {
            lock (Sync)
                OnlineClients.RemoveAll(o => o.V<ulong>("Login") == login);
        }

        /// <summary>
        /// The online list: the seeded client connections, then the logins of the connected
        /// sessions of this process (without an address); each login once.
        /// </summary>
        internal static List<CIMTOnline> OnlineList()
        {
            lock (Sync)
            {
                List<CIMTOnline> list = new List<CIMTOnline>();
                HashSet<ulong> seen = new HashSet<ulong>();
                foreach (CIMTOnline client in OnlineClients)
                    if (seen.Add(client.V<ulong>("Login")))
                        list.Add(client.Clone<CIMTOnline>());
                foreach (MTSession session in Sessions)
                {
                    if (!session.Connected || !seen.Add(session.Login))
                        continue;
                    CIMTOnline online = new CIMTOnline();
                    online.V("Login", session.Login);
                    online.V("Address", "");
                    list.Add(online);
                }
                return list;
            }
        }

        /// <summary>
        /// An account's figures from the stored user and its stored positions: equity = balance +
        /// credit + the positions' profit; margin = the positions' stored margin. Null when the
        /// login is unknown.
        /// </summary>
        internal static CIMTAccount BuildAccount(ulong login)
        {
            lock (Sync)
            {
                CIMTUser user = FindUser(login);
                if (user == null)
                    return null;
                double profit = 0;
                double margin = 0;
                foreach (CIMTPosition position in Positions)
                {
                    if (position.V<ulong>("Login") != login)
                        continue;
                    profit += position.V<double>("Profit");
                    margin += position.V<double>("Margin");
                }
                double balance = user.V<double>("Balance");
                double credit = user.V<double>("Credit");
                double equity = balance + credit + profit;
                CIMTAccount account = new CIMTAccount();
                account.V("Login", login);
                account.V("Balance", balance);
                account.V("Credit", credit);
                account.V("Floating", profit);
                account.V("Equity", equity);
                account.V("Margin", margin);
                account.V("MarginFree", equity - margin);
                account.V("MarginLevel", margin > 0 ? equity / margin * 100 : 0.0);
                account.V("MarginLeverage", user.V<uint>("Leverage"));
                return account;
            }
        }

        /// <summary>The open positions grouped by symbol, symbols in name order.</summary>
        static SortedDictionary<string, List<CIMTPosition>> PositionsBySymbol()
        {
            SortedDictionary<string, List<CIMTPosition>> bySymbol = new SortedDictionary<string, List<CIMTPosition>>(StringComparer.Ordinal);
            foreach (CIMTPosition position in Positions)
            {
                string symbol = position.V<string>("Symbol");
                List<CIMTPosition> list;
                if (!bySymbol.TryGetValue(symbol, out list))
                    bySymbol[symbol] = list = new List<CIMTPosition>();
                list.Add(position);
            }
            return bySymbol;
        }

        /// <summary>
        /// The clients' exposure per symbol: net volume in lots (buys minus sells); there are no
        /// coverage accounts, so the coverage volume is 0 and the net volume is the clients'. The
        /// rate is the volume-weighted current price of the symbol's positions (open price where
        /// no current price is stored).
        /// </summary>
        internal static List<CIMTExposure> Exposures()
        {
            lock (Sync)
            {
                List<CIMTExposure> list = new List<CIMTExposure>();
                foreach (KeyValuePair<string, List<CIMTPosition>> pair in PositionsBySymbol())
                {
                    double net = 0;
                    double priced = 0;
                    double volume = 0;
                    foreach (CIMTPosition position in pair.Value)
                    {
                        double lots = position.V<ulong>("Volume") / 10000.0;
                        net += position.V<uint>("Action") == 1 ? -lots : lots;
                        double price = position.V<double>("PriceCurrent");
                        if (price == 0)
                            price = position.V<double>("PriceOpen");
                        priced += price * lots;
                        volume += lots;
                    }
                    CIMTExposure exposure = new CIMTExposure();
                    exposure.V("Symbol", pair.Key);
                    exposure.V("VolumeClients", net);
                    exposure.V("VolumeCoverage", 0.0);
                    exposure.V("VolumeNet", net);
                    exposure.V("PriceRate", volume > 0 ? priced / volume : 0.0);
                    list.Add(exposure);
                }
                return list;
            }
        }

        /// <summary>
        /// The clients' positions per symbol: count, buy and sell volumes (1/10000 lot) with their
        /// volume-weighted open prices, net volume in lots (buys minus sells) and the summed
        /// profit; nothing is covered, so the uncovered profit is the clients' profit.
        /// </summary>
        internal static List<CIMTSummary> Summaries()
        {
            lock (Sync)
            {
                List<CIMTSummary> list = new List<CIMTSummary>();
                foreach (KeyValuePair<string, List<CIMTPosition>> pair in PositionsBySymbol())
                {
                    ulong buyVolume = 0;
                    ulong sellVolume = 0;
                    double buyPriced = 0;
                    double sellPriced = 0;
                    double profit = 0;
                    foreach (CIMTPosition position in pair.Value)
                    {
                        ulong volume = position.V<ulong>("Volume");
                        double price = position.V<double>("PriceOpen");
                        if (position.V<uint>("Action") == 1)
                        {
                            sellVolume += volume;
                            sellPriced += price * volume;
                        }
                        else
                        {
                            buyVolume += volume;
                            buyPriced += price * volume;
                        }
                        profit += position.V<double>("Profit");
                    }
                    CIMTSummary summary = new CIMTSummary();
                    summary.V("Symbol", pair.Key);
                    summary.V("PositionClients", (uint)pair.Value.Count);
                    summary.V("VolumeBuyClients", buyVolume);
                    summary.V("PriceBuyClients", buyVolume > 0 ? buyPriced / buyVolume : 0.0);
                    summary.V("VolumeSellClients", sellVolume);
                    summary.V("PriceSellClients", sellVolume > 0 ? sellPriced / sellVolume : 0.0);
                    summary.V("VolumeNet", ((double)buyVolume - sellVolume) / 10000.0);
                    summary.V("ProfitClients", profit);
                    summary.V("ProfitUncovered", profit);
                    list.Add(summary);
                }
                return list;
            }
        }
    }

    public abstract partial class MTSession
    {
        public CIMTUser UserCreate() { return new CIMTUser(); }
        public CIMTUserArray UserCreateArray() { return new CIMTUserArray(); }
        public CIMTAccount UserCreateAccount() { return new CIMTAccount(); }
        public CIMTAccountArray UserCreateAccountArray() { return new CIMTAccountArray(); }
        public CIMTOnline OnlineCreate() { return new CIMTOnline(); }
        public CIMTMail MailCreate() { return new CIMTMail(); }
        public CIMTExposure ExposureCreate() { return new CIMTExposure(); }
        public CIMTSummary SummaryCreate() { return new CIMTSummary(); }

        /// <summary>Stores a new account with its two passwords; a login of 0 gets the next free one, written back into user.</summary>
        public MTRetCode UserAdd(CIMTUser user, string master_password, string investor_password)
        {
            if (user == null || string.IsNullOrEmpty(master_password))
                return MTRetCode.MT_RET_ERR_PARAMS;
            return Journal(StandInServer.AddUser(user, master_password, investor_password), user.V<ulong>("Login"), "account added");
        }

        /// <summary>Replaces the stored account of user's login; passwords, balance and credit stay as stored.</summary>
        public MTRetCode UserUpdate(CIMTUser user)
        {
            if (user == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (StandInServer.Sync)
            {
                ulong login = user.V<ulong>("Login");
                int index = StandInServer.Users.FindIndex(u => u.V<ulong>("Login") == login);
                if (index < 0)
                    return MTRetCode.MT_RET_ERR_NOTFOUND;
                CIMTUser stored = StandInServer.Users[index];
                CIMTUser copy = user.Clone<CIMTUser>();
                copy.V("Balance", stored.V<double>("Balance"));
                copy.V("Credit", stored.V<double>("Credit"));
                StandInServer.Users[index] = copy;
                return Journal(MTRetCode.MT_RET_OK, login, "account changed");
            }
        }

        /// <summary>Removes the account and its passwords.</summary>
        public MTRetCode UserDelete(ulong login)
        {
            lock (StandInServer.Sync)
            {
                int removed = StandInServer.Users.RemoveAll(u => u.V<ulong>("Login") == login);
                if (removed == 0)
                    return MTRetCode.MT_RET_ERR_NOTFOUND;
                StandInServer.Passwords.Remove(login);
                return Journal(MTRetCode.MT_RET_OK, login, "account deleted");
            }
        }

        /// <summary>Copies the stored account into user.</summary>
        public MTRetCode UserRequest(ulong login, CIMTUser user)
        {
            return StandInServer.CopyFound(StandInServer.Users, u => u.Login() == login, user);
        }

        /// <summary>The same store as UserRequest: there is no separate local copy.</summary>
        public MTRetCode UserGet(ulong login, CIMTUser user)
        {
            return UserRequest(login, user);
        }

        /// <summary>Fills users with copies of every account whose group fits the mask (an empty result is OK).</summary>
        public MTRetCode UserRequestArray(string group, CIMTUserArray users)
        {
            if (group == null || users == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (StandInServer.Sync)
            {
                users.m_items.Clear();
                foreach (CIMTUser user in StandInServer.Users)
                    if (StandInServer.GroupMatches(user.V<string>("Group"), group))
                        users.m_items.Add(user.Clone<CIMTUser>());
                return MTRetCode.MT_RET_OK;
            }
        }

        /// <summary>Checks one of an account's passwords: not found 13, wrong password ERROR.</summary>
        public MTRetCode UserPasswordCheck(CIMTUser.EnUsersPasswords type, ulong login, string password)
        {
            lock (StandInServer.Sync)
            {
                string[] passwords;
                if (StandInServer.FindUser(login) == null || !StandInServer.Passwords.TryGetValue(login, out passwords))
                    return MTRetCode.MT_RET_ERR_NOTFOUND;
                int which = type == CIMTUser.EnUsersPasswords.USER_PASS_INVESTOR ? 1 : 0;
                return passwords[which] != null && passwords[which] == password ? MTRetCode.MT_RET_OK : MTRetCode.MT_RET_ERROR;
            }
        }

        /// <summary>Sets one of an account's passwords; the other one stays.</summary>
        public MTRetCode UserPasswordChange(CIMTUser.EnUsersPasswords type, ulong login, string password)
        {
            if (string.IsNullOrEmpty(password))
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (StandInServer.Sync)
            {
                if (StandInServer.FindUser(login) == null)
                    return MTRetCode.MT_RET_ERR_NOTFOUND;
                string[] passwords;
                if (!StandInServer.Passwords.TryGetValue(login, out passwords))
                    StandInServer.Passwords[login] = passwords = new string[2];
                passwords[type == CIMTUser.EnUsersPasswords.USER_PASS_INVESTOR ? 1 : 0] = password;
                return Journal(MTRetCode.MT_RET_OK, login, type + " password changed");
            }
        }

        /// <summary>The account's money figures now (see StandInServer.BuildAccount); 13 for an unknown login.</summary>
        public MTRetCode UserAccountRequest(ulong login, CIMTAccount account)
        {
            if (account == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            CIMTAccount built = StandInServer.BuildAccount(login);
            if (built == null)
                return MTRetCode.MT_RET_ERR_NOTFOUND;
            account.Assign(built);
            return MTRetCode.MT_RET_OK;
        }

        /// <summary>The same figures as UserAccountRequest: there is no separate local copy.</summary>
        public MTRetCode UserAccountGet(ulong login, CIMTAccount account)
        {
            return UserAccountRequest(login, account);
        }

        /// <summary>Fills accounts with the figures of every account whose group fits the mask (an empty result is OK).</summary>
        public MTRetCode UserAccountRequestArray(string group, CIMTAccountArray accounts)
        {
            if (group == null || accounts == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (StandInServer.Sync)
            {
                accounts.m_items.Clear();
                foreach (CIMTUser user in StandInServer.Users)
                    if (StandInServer.GroupMatches(user.V<string>("Group"), group))
                        accounts.m_items.Add(StandInServer.BuildAccount(user.V<ulong>("Login")));
                return MTRetCode.MT_RET_OK;
            }
        }

        public uint OnlineTotal()
        {
            return (uint)StandInServer.OnlineList().Count;
        }

        public MTRetCode OnlineNext(uint pos, CIMTOnline online)
        {
            return StandInServer.CopyAt(StandInServer.OnlineList(), pos, online);
        }

        public uint MailTotal()
        {
            lock (StandInServer.Sync)
                return (uint)StandInServer.Mails.Count;
        }

        public MTRetCode MailNext(uint pos, CIMTMail mail)
        {
            return StandInServer.CopyAt(StandInServer.Mails, pos, mail);
        }

        public MTRetCode MailDeleteId(ulong id)
        {
            lock (StandInServer.Sync)
                return StandInServer.Mails.RemoveAll(m => m.V<ulong>("ID") == id) > 0 ? MTRetCode.MT_RET_OK : MTRetCode.MT_RET_ERR_NOTFOUND;
        }

        public uint ExposureTotal()
        {
            return (uint)StandInServer.Exposures().Count;
        }

        public MTRetCode ExposureNext(uint pos, CIMTExposure exposure)
        {
            return StandInServer.CopyAt(StandInServer.Exposures(), pos, exposure);
        }

        public uint SummaryTotal()
        {
            return (uint)StandInServer.Summaries().Count;
        }

        public MTRetCode SummaryNext(uint pos, CIMTSummary summary)
        {
            return StandInServer.CopyAt(StandInServer.Summaries(), pos, summary);
        }
    }
}
