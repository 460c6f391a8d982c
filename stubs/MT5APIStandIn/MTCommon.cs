// Stand-in for the trading server's client API (not the vendor's code): return codes, the
// library factory, the session that CIMTManagerAPI and CIMTAdminAPI share, the sink bases, and
// the one in-memory store behind every session of the process.
using System;
using System.Collections.Generic;
using MetaQuotes.MT5CommonAPI;

namespace MetaQuotes.MT5CommonAPI
{
    public enum MTRetCode : uint
    {
        MT_RET_OK = 0,
        MT_RET_OK_NONE = 1,
        MT_RET_ERROR = 2,
        MT_RET_ERR_PARAMS = 3,
        MT_RET_ERR_NOTFOUND = 13,
        MT_RET_REQUEST_DONE = 100
    }
}

namespace MetaQuotes.MT5ManagerAPI
{
    /// <summary>
    /// The store: one per process, shared by every manager and admin session. It starts empty;
    /// tests and the example seed it directly, everything else gets there through the sessions.
    /// Every access takes the Sync lock.
    /// </summary>
    public static partial class StandInServer
    {
        public static readonly object Sync = new object();

        /// <summary>Accounts by login, with their main and investor passwords.</summary>
        public static readonly List<CIMTUser> Users = new List<CIMTUser>();
        public static readonly Dictionary<ulong, string[]> Passwords = new Dictionary<ulong, string[]>();
        public static ulong NextLogin = 10000;

        /// <summary>Deals, open orders, orders that left the book, and open positions, each keyed by its ticket.</summary>
        public static readonly List<CIMTDeal> Deals = new List<CIMTDeal>();
        public static readonly List<CIMTOrder> Orders = new List<CIMTOrder>();
        public static readonly List<CIMTOrder> HistoryOrders = new List<CIMTOrder>();
        public static readonly List<CIMTPosition> Positions = new List<CIMTPosition>();
        public static ulong NextOrder = 1000;

        internal static readonly List<MTSession> Sessions = new List<MTSession>();
        internal static readonly List<CIMTDealSink> DealSinks = new List<CIMTDealSink>();
        public static readonly List<CIMTTickSink> TickSinks = new List<CIMTTickSink>();
        internal static readonly List<CIMTOrderSink> OrderSinks = new List<CIMTOrderSink>();

        /// <summary>Stores a copy of an account; a login of 0 gets the next free one, written back into user.</summary>
        public static MTRetCode AddUser(CIMTUser user, string mainPassword, string investorPassword)
        {
            lock (Sync)
            {
                ulong login = user.V<ulong>("Login");
                if (login == 0)
                {
                    while (FindUser(NextLogin) != null)
                        NextLogin++;
                    login = NextLogin++;
                    user.V("Login", login);
                }
                else if (FindUser(login) != null)
                    return MTRetCode.MT_RET_ERROR;
                if (user.V<long>("Registration") == 0)
                    user.V("Registration", TimeNow());
                Users.Add(user.Clone<CIMTUser>());
                Passwords[login] = new string[] { mainPassword, investorPassword };
                return MTRetCode.MT_RET_OK;
            }
        }

        /// <summary>
        /// Stores a copy of a deal under its own ticket (a trade deal's is its order's) or, when it has
        /// none, the next free one (written back into deal), and tells the deal sinks.
        /// </summary>
        internal static void AddDeal(CIMTDeal deal)
        {
            CIMTDeal stored;
            CIMTDealSink[] sinks;
            lock (Sync)
            {
                if (deal.V<ulong>("Deal") == 0)
                    deal.V("Deal", NewOrderTicket());
                if (deal.V<long>("Time") == 0)
                    deal.V("Time", TimeNow());
                stored = deal.Clone<CIMTDeal>();
                Deals.Add(stored);
                sinks = DealSinks.ToArray();
            }
            foreach (CIMTDealSink sink in sinks)
                sink.OnDealAdd(stored.Clone<CIMTDeal>());
        }

        /// <summary>Tells the order sinks of an order just booked; call it outside the lock.</summary>
        internal static void OrderAdded(CIMTOrder order)
        {
            CIMTOrderSink[] sinks;
            lock (Sync)
                sinks = OrderSinks.ToArray();
            foreach (CIMTOrderSink sink in sinks)
                sink.OnOrderAdd(order.Clone<CIMTOrder>());
        }

        /// <summary>
        /// Whether a group name fits a mask: masks are separated by commas, '*' stands for any run
        /// of characters, and a mask starting with '!' excludes what it fits. Case is ignored.
        /// </summary>
        internal static bool GroupMatches(string group, string mask)
        {
            bool fits = false;
            foreach (string part in (mask ?? "").Split(','))
            {
                string pattern = part.Trim();
                bool exclude = pattern.StartsWith("!");
                if (exclude)
                    pattern = pattern.Substring(1);
                if (pattern.Length == 0)
                    continue;
                string regex = "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*") + "$";
                if (System.Text.RegularExpressions.Regex.IsMatch(group ?? "", regex, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    if (exclude)
                        return false;
                    fits = true;
                }
            }
            return fits;
        }

        /// <summary>Copies the stored item at a position into target; not found past the end.</summary>
        internal static MTRetCode CopyAt<T>(List<T> list, uint pos, T target) where T : MTHolder
        {
            if (target == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (Sync)
            {
                if (pos >= list.Count)
                    return MTRetCode.MT_RET_ERR_NOTFOUND;
                target.Assign(list[(int)pos]);
                return MTRetCode.MT_RET_OK;
            }
        }

        /// <summary>Copies the first stored item that fits into target; not found when none does.</summary>
        internal static MTRetCode CopyFound<T>(List<T> list, Predicate<T> match, T target) where T : MTHolder
        {
            if (target == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (Sync)
            {
                T stored = list.Find(match);
                if (stored == null)
                    return MTRetCode.MT_RET_ERR_NOTFOUND;
                target.Assign(stored);
                return MTRetCode.MT_RET_OK;
            }
        }

        /// <summary>Stores a copy of item in place of the first stored item that fits, or at the end.</summary>
        internal static MTRetCode Replace<T>(List<T> list, Predicate<T> match, T item) where T : MTHolder
        {
            lock (Sync)
            {
                int pos = list.FindIndex(match);
                if (pos >= 0)
                    list[pos] = item.Clone<T>();
                else
                    list.Add(item.Clone<T>());
                return MTRetCode.MT_RET_OK;
            }
        }

        internal static CIMTUser FindUser(ulong login)
        {
            return Users.Find(u => u.V<ulong>("Login") == login);
        }

        /// <summary>Server time: whole seconds since 1970-01-01 by the machine clock.</summary>
        public static long TimeNow()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>Drops every open session, as a server restart would; each must connect again.</summary>
        public static void DropConnections()
        {
            List<MTSession> dropped;
            lock (Sync)
                dropped = new List<MTSession>(Sessions);
            foreach (MTSession session in dropped)
                session.Disconnect();
        }
    }

    public static class SMTManagerAPIFactory
    {
        public const uint ManagerAPIVersion = 1;

        /// <summary>There is no client library to load; any path is accepted.</summary>
        public static MTRetCode Initialize(string path) { return MTRetCode.MT_RET_OK; }
        public static MTRetCode Shutdown() { return MTRetCode.MT_RET_OK; }

        public static CIMTManagerAPI CreateManager(uint version, out MTRetCode res)
        {
            res = MTRetCode.MT_RET_OK;
            return new CIMTManagerAPI();
        }

        public static CIMTAdminAPI CreateAdmin(uint version, out MTRetCode res)
        {
            res = MTRetCode.MT_RET_OK;
            return new CIMTAdminAPI();
        }
    }

    /// <summary>
    /// What a manager and an admin connection share: both reach the same store. The calls are
    /// grouped by area in the other files of this folder.
    /// </summary>
    public abstract partial class MTSession
    {
        ulong m_login;
        bool m_connected;
        readonly List<CIMTManagerSink> m_sinks = new List<CIMTManagerSink>();

        /// <summary>Succeeds only for a stored login with that main password; any server string but an empty one is accepted.</summary>
        public MTRetCode Connect(string server, ulong login, string password, string password_cert, ulong pump_mode, uint timeout)
        {
            if (string.IsNullOrEmpty(server))
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (StandInServer.Sync)
            {
                string[] passwords;
                if (StandInServer.FindUser(login) == null || !StandInServer.Passwords.TryGetValue(login, out passwords) || passwords[0] != password)
                    return MTRetCode.MT_RET_ERROR;
                m_login = login;
                m_connected = true;
                if (!StandInServer.Sessions.Contains(this))
                    StandInServer.Sessions.Add(this);
            }
            foreach (CIMTManagerSink sink in m_sinks.ToArray())
                sink.OnConnect();
            return MTRetCode.MT_RET_OK;
        }

        public MTRetCode Disconnect()
        {
            bool was;
            lock (StandInServer.Sync)
            {
                was = m_connected;
                m_connected = false;
                StandInServer.Sessions.Remove(this);
            }
            if (was)
                foreach (CIMTManagerSink sink in m_sinks.ToArray())
                    sink.OnDisconnect();
            return MTRetCode.MT_RET_OK;
        }

        /// <summary>The server clock in seconds since 1970, or 0 when the session is not connected.</summary>
        public long TimeServer()
        {
            return m_connected ? StandInServer.TimeNow() : 0;
        }

        /// <summary>Tells the sink when this session connects or drops.</summary>
        public MTRetCode Subscribe(CIMTManagerSink sink)
        {
            if (sink == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            if (!m_sinks.Contains(sink))
                m_sinks.Add(sink);
            return MTRetCode.MT_RET_OK;
        }

        internal bool Connected { get { return m_connected; } }
        internal ulong Login { get { return m_login; } }
    }

    public class CIMTManagerAPI : MTSession
    {
    }

    public class CIMTAdminAPI : MTSession
    {
    }

    public abstract class CIMTManagerSink
    {
        public virtual void OnConnect() { }
        public virtual void OnDisconnect() { }
    }

    /// <summary>Told of every deal the store adds, once registered.</summary>
    public class CIMTDealSink
    {
        public MTRetCode RegisterSink()
        {
            lock (StandInServer.Sync)
                if (!StandInServer.DealSinks.Contains(this))
                    StandInServer.DealSinks.Add(this);
            return MTRetCode.MT_RET_OK;
        }

        public virtual void OnDealAdd(CIMTDeal deal) { }
    }

    /// <summary>Told of every order the store books, once registered.</summary>
    public class CIMTOrderSink
    {
        public MTRetCode RegisterSink()
        {
            lock (StandInServer.Sync)
                if (!StandInServer.OrderSinks.Contains(this))
                    StandInServer.OrderSinks.Add(this);
            return MTRetCode.MT_RET_OK;
        }

        public virtual void OnOrderAdd(CIMTOrder order) { }
    }

    /// <summary>Told of every tick the store adds, once registered.</summary>
    public class CIMTTickSink
    {
        public MTRetCode RegisterSink()
        {
            lock (StandInServer.Sync)
                if (!StandInServer.TickSinks.Contains(this))
                    StandInServer.TickSinks.Add(this);
            return MTRetCode.MT_RET_OK;
        }

        public virtual void OnTick(int feeder, MTTick tick) { }
        public virtual void OnTick(string symbol, MTTickShort tick) { }
        public virtual void OnTickStat(int feeder, MTTickStat tstat) { }
        public virtual void OnTickStat(MTTickStat tstat) { }
    }
}
