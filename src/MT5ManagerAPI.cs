/*
 * Keeps manager connections to an MT5 trading server and, on background threads, caches of
 * per-login open positions and recently active funded accounts. Public methods read those caches,
 * pick account passwords from fixed pools, and delete mail or accounts through a connection chosen
 * by manager index. htConnection_Object maps that index to a CIMTManagerAPI and is shared by every
 * connection-based method here. PROCESS_OPEN_POS refreshes ht_RT_User_POS every 10 seconds for
 * GET_USER_OPEN_RT, and UPLOAD_USERS replaces oAccSnap every 20 seconds. Any constructor starts
 * these loops, and failures are logged or swallowed so callers get empty or false results.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading;
using MetaQuotes.MT5ManagerAPI;
using MetaQuotes.MT5CommonAPI;
using LoggerNxLib;
using StructNxLib;

namespace MT5ManagerAPI
{
    public partial class MT5ManagerAPI
    {
        public MQTransHdlr Evt_Handler = null;
        public MT5ConnectHdlr Evt_Connect = null;
        public MT5ManagerHdlr Evt_Open_Close;
        public MT5TransArgs Evt_Trans;
        /// <summary>
        /// Logger behind every error path in the methods and loops below; each constructor assigns
        /// it before starting any thread, so the loops' catch blocks can always log.
        /// </summary>
        LoggerNxLib.LoggerNxLib oLogMsg = null;
        LoggerNxINI oLogger = null;
        Hashtable ht_Manager = new Hashtable();
        int Connection_Index = 100;
        int Connection_Index_Open = 100;
        int Connection_Index_Close = 100;

        UInt32 MT5_CONNECT_TIMEOUT = 50000;

        /// <summary>
        /// Maps a manager index to its CIMTManagerAPI connection; every method here that talks to
        /// the server looks the index up in this table and does nothing for an index it lacks.
        /// </summary>
        Hashtable htConnection_Object = new Hashtable();
        Hashtable htConnection_Object_CloseEvt = new Hashtable();
        Hashtable htConnection_Object_OpenEvt = new Hashtable();

        Hashtable htSubscriber_OPEN = new Hashtable();
        Hashtable htSubscriber_CLOSE = new Hashtable();

        Hashtable htMgrIndex_Manager_Index = new Hashtable();

        Hashtable ht_RL_MGrs_Pos = new Hashtable();
        /// <summary>
        /// Cache from login to that login's MQ_ADM_POS_AT; PROCESS_OPEN_POS replaces entries whole
        /// and removes logins with no open position, and GET_USER_OPEN_RT reads it.
        /// </summary>
        Hashtable ht_RT_User_POS = new Hashtable();

        /// <summary>
        /// Epoch base used to turn a server time in seconds into a DateTime, as in UPLOAD_USERS
        /// where TimeServer() seconds are added to it.
        /// </summary>
        DateTime dtConstant = new DateTime(1970, 1, 1, 0, 0, 0);
        DateTime dtConstant_API = new DateTime(2016, 1, 1, 0, 0, 0);

        private CIMTAdminAPI m_Admin = null;
        private CIMTManagerAPI m_ManagerObj = null;
        private CDealer m_dealer = null;
        private CIMTRequest m_request = null;
        private CIMTConfirm m_confirm = null;
        string _ServerIP = "";
        ulong _MainServID = 0;
        Queue quOrders = new Queue();
        Queue quConnect = new Queue();
        /// <summary>
        /// Starts at -1; UPLOAD_USERS skips every pass until this holds a value above zero that is
        /// also a key of htConnection_Object.
        /// </summary>
        int ManagerIndex = -1;
        Hashtable ht_Secu_Symbol_Full = new Hashtable();
        Hashtable ht_Secu_Symbol = new Hashtable();
        string dllPath = "";
        long VerifyConnect = 0;
        /// <summary>
        /// Default login used unless the first constructor is given a non-zero Feed value.
        /// </summary>
        ulong FeedLogin = 758201;

        /// <summary>
        /// Filled by each constructor with the same 39 manager rights, in the same order.
        /// </summary>
        ArrayList arrPermit = new ArrayList();

        Random random = new Random();

        /// <summary>
        /// Pools from which GENRATE_MQ_PWD picks account passwords. Order matters because an index
        /// is drawn, and every entry of each pool is reachable.
        /// </summary>
        System.Collections.ArrayList arrMaster_Pwd = new ArrayList();
        System.Collections.ArrayList arrInvestor_Pwd = new ArrayList();
        /// <summary>
        /// Replaced on every successful UPLOAD_USERS pass with the logins that scan collected.
        /// </summary>
        System.Collections.ArrayList arrUsers = new System.Collections.ArrayList();

        /// <summary>
        /// Latest account snapshot; the constructors give it an empty list so readers before the
        /// first scan see no accounts rather than null.
        /// </summary>
        MT_USER_ACC_SNAP oAccSnap = new MT_USER_ACC_SNAP();

        System.Collections.ArrayList arrList = new System.Collections.ArrayList();

        System.Collections.Hashtable ht_User_Symbols = new System.Collections.Hashtable();

        ArrayList arrRelayedDeals = new ArrayList();

        public MT5ManagerAPI(StructNxLib.LoggerNxINI oLoggerobj, StructNxLib.DBConfigNxINI oDBConfig, StructNxLib.MTDLLPATHINI oMTInfo, string LogName)
        {
            // Takes the library path and the Verify setting straight from the configuration
            // object.
            dllPath = oMTInfo.Path;
            VerifyConnect = oMTInfo.Verify;
            // A Feed of zero keeps the default FeedLogin, so only a non-zero value overrides it.
            if (oMTInfo.Feed != 0)
                FeedLogin = oMTInfo.Feed;
            oLogMsg = new LoggerNxLib.LoggerNxLib(oLoggerobj, oDBConfig, LogName);
            oLogMsg.logMsg("MT5ManagerAPI: Initialized " + this.dllPath + " , Verify account " + this.VerifyConnect.ToString(), LogItemSeverity.Information);
            oAccSnap.lstAcc = new List<MT_USER_ACC>();
            // The worker threads start before arrPermit and the password pools below are filled,
            // and they are foreground threads, so the two loops shown in this class keep the
            // process alive.
            new Thread(new ThreadStart(VERIFY_CONNECTION_Ver2)).Start();
            new Thread(new ThreadStart(PROCESS_OPEN_POS)).Start();
            new Thread(new ThreadStart(UPLOAD_USERS)).Start();
            new Thread(new ThreadStart(PROCESS_MGR_POS_ORD_ONLINE_USERS)).Start();
            arrPermit.Add(EN_MANAGER_RIGHT.EN_PUMP_MODE_USERS);
            arrPermit.Add(EN_MANAGER_RIGHT.EN_PUMP_MODE_POSITIONS);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_TRADE_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_TRADE_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_CHANGE_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_CHANGE_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_EMAIL_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_EMAIL_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_PERMISSIONS_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_PERMISSIONS_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_DATA_SECURITIES);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TYPE_SECURITIES);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_SECURITIES_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_SECURITIES_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TYPE_SYMBOLS);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_SYMBOLS_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_SYMBOLS_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_DATA_REPORTS);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_REPORTS_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_REPORTS_DOWNLOAD);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_DATA_COMMON);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_COMMON_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_COMMON_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_DATA_TRADES);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TRADES_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TRADES_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TRADES_SPLIT);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TRADES_MARGIN);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TRADES_PROCESS);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TRADES_DOWNLOAD);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_SERVER_DATA_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_SERVER_DATA_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_SERVER_LOGS_DOWNLOAD);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_GATEWAYS_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_MANAGER_CLIENTS_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_MANAGER_CLIENTS_SEND);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_MANAGER_CLIENTS_WRITE);

            // Seven master passwords, indexes 0 to 6 for GENRATE_MQ_PWD.
            arrMaster_Pwd.Add("<MASTER_PASSWORD_1>");
            arrMaster_Pwd.Add("<MASTER_PASSWORD_2>");
            arrMaster_Pwd.Add("<MASTER_PASSWORD_3>");
            arrMaster_Pwd.Add("<MASTER_PASSWORD_4>");
            arrMaster_Pwd.Add("<MASTER_PASSWORD_5>");
            arrMaster_Pwd.Add("<MASTER_PASSWORD_6>");
            arrMaster_Pwd.Add("<MASTER_PASSWORD_7>");

            // Six investor passwords, indexes 0 to 5.
            arrInvestor_Pwd.Add("<INVESTOR_PASSWORD_1>");
            arrInvestor_Pwd.Add("<INVESTOR_PASSWORD_2>");
            arrInvestor_Pwd.Add("<INVESTOR_PASSWORD_3>");
            arrInvestor_Pwd.Add("<INVESTOR_PASSWORD_4>");
            arrInvestor_Pwd.Add("<INVESTOR_PASSWORD_5>");
            arrInvestor_Pwd.Add("<INVESTOR_PASSWORD_6>");
        }
        public MT5ManagerAPI(StructNxLib.LoggerNxINI oLoggerobj, StructNxLib.DBConfigNxINI oDBConfig, string LogName,string dllPathConfig)
        {
            // Same setup as the first constructor, but the library path is passed in directly and
            // Verify and Feed keep their defaults.
            dllPath = dllPathConfig;
            oLogMsg = new LoggerNxLib.LoggerNxLib(oLoggerobj, oDBConfig, LogName);
            oLogMsg.logMsg("MT5ManagerAPI: Initialized ", LogItemSeverity.Information);
            oAccSnap.lstAcc = new List<MT_USER_ACC>();
            new Thread(new ThreadStart(VERIFY_CONNECTION_Ver2)).Start();
            new Thread(new ThreadStart(PROCESS_OPEN_POS)).Start();
            new Thread(new ThreadStart(UPLOAD_USERS)).Start();
            new Thread(new ThreadStart(PROCESS_MGR_POS_ORD_ONLINE_USERS)).Start();
            arrPermit.Add(EN_MANAGER_RIGHT.EN_PUMP_MODE_USERS);
            arrPermit.Add(EN_MANAGER_RIGHT.EN_PUMP_MODE_POSITIONS);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_TRADE_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_TRADE_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_CHANGE_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_CHANGE_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_EMAIL_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_EMAIL_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_PERMISSIONS_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_PERMISSIONS_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_DATA_SECURITIES);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TYPE_SECURITIES);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_SECURITIES_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_SECURITIES_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TYPE_SYMBOLS);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_SYMBOLS_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_SYMBOLS_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_DATA_REPORTS);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_REPORTS_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_REPORTS_DOWNLOAD);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_DATA_COMMON);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_COMMON_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_COMMON_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_DATA_TRADES);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TRADES_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TRADES_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TRADES_SPLIT);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TRADES_MARGIN);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TRADES_PROCESS);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TRADES_DOWNLOAD);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_SERVER_DATA_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_SERVER_DATA_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_SERVER_LOGS_DOWNLOAD);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_GATEWAYS_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_MANAGER_CLIENTS_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_MANAGER_CLIENTS_SEND);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_MANAGER_CLIENTS_WRITE);

            arrMaster_Pwd.Add("<MASTER_PASSWORD_1>");
            arrMaster_Pwd.Add("<MASTER_PASSWORD_2>");
            arrMaster_Pwd.Add("<MASTER_PASSWORD_3>");
            arrMaster_Pwd.Add("<MASTER_PASSWORD_4>");
            arrMaster_Pwd.Add("<MASTER_PASSWORD_5>");
            arrMaster_Pwd.Add("<MASTER_PASSWORD_6>");
            arrMaster_Pwd.Add("<MASTER_PASSWORD_7>");

            arrInvestor_Pwd.Add("<INVESTOR_PASSWORD_1>");
            arrInvestor_Pwd.Add("<INVESTOR_PASSWORD_2>");
            arrInvestor_Pwd.Add("<INVESTOR_PASSWORD_3>");
            arrInvestor_Pwd.Add("<INVESTOR_PASSWORD_4>");
            arrInvestor_Pwd.Add("<INVESTOR_PASSWORD_5>");
            arrInvestor_Pwd.Add("<INVESTOR_PASSWORD_6>");
        }
        public MT5ManagerAPI(StructNxLib.LoggerNxINI oLoggerobj, StructNxLib.DBConfigNxINI oDBConfig, string LogName)
        {
            // Same setup again with a fixed library path; VerifyConnect stays 0 and FeedLogin
            // keeps its default.
            dllPath = "C:\\Melririo\\MT5Library_N\\";
            oLogMsg = new LoggerNxLib.LoggerNxLib(oLoggerobj, oDBConfig, LogName);
            oLogMsg.logMsg("MT5ManagerAPI: Initialized ", LogItemSeverity.Information);
            oAccSnap.lstAcc = new List<MT_USER_ACC>();
            new Thread(new ThreadStart(VERIFY_CONNECTION_Ver2)).Start();
            new Thread(new ThreadStart(PROCESS_OPEN_POS)).Start();
            new Thread(new ThreadStart(UPLOAD_USERS)).Start();
            new Thread(new ThreadStart(PROCESS_MGR_POS_ORD_ONLINE_USERS)).Start();
            arrPermit.Add(EN_MANAGER_RIGHT.EN_PUMP_MODE_USERS);
            arrPermit.Add(EN_MANAGER_RIGHT.EN_PUMP_MODE_POSITIONS);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_TRADE_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_TRADE_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_CHANGE_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_CHANGE_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_EMAIL_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_EMAIL_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_PERMISSIONS_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_USER_DATA_PERMISSIONS_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_DATA_SECURITIES);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TYPE_SECURITIES);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_SECURITIES_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_SECURITIES_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TYPE_SYMBOLS);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_SYMBOLS_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_SYMBOLS_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_DATA_REPORTS);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_REPORTS_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_REPORTS_DOWNLOAD);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_DATA_COMMON);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_COMMON_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_COMMON_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_DATA_TRADES);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TRADES_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TRADES_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TRADES_SPLIT);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TRADES_MARGIN);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TRADES_PROCESS);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_DATA_TRADES_DOWNLOAD);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_SERVER_DATA_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_SERVER_DATA_WRITE);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_SERVER_LOGS_DOWNLOAD);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_GATEWAYS_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_MANAGER_CLIENTS_READ);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_MANAGER_CLIENTS_SEND);
            arrPermit.Add(EN_MANAGER_RIGHT.MT_MANAGER_CLIENTS_WRITE);

            arrMaster_Pwd.Add("<MASTER_PASSWORD_1>");
            arrMaster_Pwd.Add("<MASTER_PASSWORD_2>");
            arrMaster_Pwd.Add("<MASTER_PASSWORD_3>");
            arrMaster_Pwd.Add("<MASTER_PASSWORD_4>");
            arrMaster_Pwd.Add("<MASTER_PASSWORD_5>");
            arrMaster_Pwd.Add("<MASTER_PASSWORD_6>");
            arrMaster_Pwd.Add("<MASTER_PASSWORD_7>");

            arrInvestor_Pwd.Add("<INVESTOR_PASSWORD_1>");
            arrInvestor_Pwd.Add("<INVESTOR_PASSWORD_2>");
            arrInvestor_Pwd.Add("<INVESTOR_PASSWORD_3>");
            arrInvestor_Pwd.Add("<INVESTOR_PASSWORD_4>");
            arrInvestor_Pwd.Add("<INVESTOR_PASSWORD_5>");
            arrInvestor_Pwd.Add("<INVESTOR_PASSWORD_6>");
        }
        #region THREAD_EVENTS_PROCESS
        /// <summary>
        /// Endless loop that rebuilds the open-position cache: it fetches all positions for manager
        /// 2032, groups them by login, stores one MQ_ADM_POS_AT per login in ht_RT_User_POS, then
        /// removes logins that no longer have positions. An exception is logged and the loop waits
        /// the same 10 seconds before trying again.
        /// </summary>
        private void PROCESS_OPEN_POS()
        {
            while (true)
            {
                
                try
                {
                    MQ_MGR_DATA_REQ_BY_MID MReq = new MQ_MGR_DATA_REQ_BY_MID();
                    MReq.ManagerID = 2032;
                    // Built fresh each pass, so a position closed since the last pass disappears
                    // from its login's list.
                    Hashtable htOpenPos = new Hashtable();
                    List<MQ_ADM_POS> lstPos = GET_MGR_POSs(MReq);
                    for (int k = 0; k < lstPos.Count; k++)
                    {
                        MQ_ADM_POS oPos = lstPos[k];
                        // Groups by login: the first position of a login creates its list and
                        // later ones are appended, so 3 positions on login 5001 give one entry
                        // holding a list of 3.
                        if(!htOpenPos.Contains(oPos.L))
                        {
                            ArrayList arrPos = new ArrayList();
                            arrPos.Add(oPos);
                            htOpenPos.Add(oPos.L, arrPos);
                        }
                        else
                        {
                            ArrayList arrPos = (ArrayList)htOpenPos[oPos.L];
                            arrPos.Add(oPos);
                            htOpenPos[oPos.L] = arrPos;
                        }
                    }
                    foreach(DictionaryEntry de in htOpenPos)
                    {
                        long Key = (long)de.Key;
                        ArrayList arrPos = (ArrayList)de.Value;


                        // Each login gets a new MQ_ADM_POS_AT whose lstPos keeps the order
                        // GET_MGR_POSs returned.
                        MQ_ADM_POS_AT oUserPos = new MQ_ADM_POS_AT();
                        oUserPos.lstPos = new List<MQ_ADM_POS>();
                        oUserPos.Ac = Key;
                        for (int l = 0; l < arrPos.Count; l++)
                        {
                            MQ_ADM_POS oP = (MQ_ADM_POS)arrPos[l];
                            oUserPos.lstPos.Add(oP);
                        }
                        // The entry is replaced whole, so a reader gets either the previous or the
                        // new position list for a login, never a partial one.
                        if (!ht_RT_User_POS.Contains(oUserPos.Ac))
                            ht_RT_User_POS.Add(oUserPos.Ac, oUserPos);
                        else
                            ht_RT_User_POS[oUserPos.Ac] = oUserPos;
                    }
                    // A login with no open position left in this refresh is dropped from the cache.
                    foreach (object Key in new ArrayList(ht_RT_User_POS.Keys))
                        if (!htOpenPos.Contains(Key))
                            ht_RT_User_POS.Remove(Key);
                }
                catch (Exception ex)
                {
                    oLogMsg.logMsg("PROCESS_OPEN_POS " + ex.Message.ToString(), LogItemSeverity.Error);
                }
                // Ten-second pause between refreshes, so GET_USER_OPEN_RT can be up to about ten
                // seconds behind the server.
                Thread.Sleep(10 * 1000);
            }
        }
        /// <summary>
        /// Answers from the ht_RT_User_POS cache only, without calling the server. An unknown
        /// account, or one with no open positions at the last refresh, gets a new object with an
        /// empty lstPos, never null.
        /// </summary>
        public MQ_ADM_POS_AT GET_USER_OPEN_RT(Int64 Account, int ManagerIndex)
        {
            MQ_ADM_POS_AT oRet = new MQ_ADM_POS_AT();
            oRet.lstPos = new List<MQ_ADM_POS>();
            try
            {
                // The key is looked up as an Int64, so a match needs the cached key to be the same
                // boxed type.
                if(ht_RT_User_POS.Contains(Account))
                {
                    oRet = (MQ_ADM_POS_AT)ht_RT_User_POS[Account];
                    oLogMsg.logMsg("GET_USER_OPEN_RT: User Open position fetched for " + Account.ToString(), LogItemSeverity.Error);
                }
                else
                    oLogMsg.logMsg("GET_USER_OPEN_RT: No open position for " + Account.ToString(), LogItemSeverity.Error);
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_USER_OPEN_RT " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return oRet;
        }
        

        /// <summary>
        /// Endless loop that builds the account snapshot. It collects logins from six fixed groups
        /// that have a positive balance and were accessed within the last day, adds every login
        /// with an open position under manager 2032, passes the login-to-FirstName table to
        /// VALIDATE_RULES_PF_USERS_L, and publishes the result in oAccSnap. It does nothing until
        /// ManagerIndex names a known connection, and it repeats every 20 seconds.
        /// </summary>
        private void UPLOAD_USERS()
        {
            Console.WriteLine("Thread started ");

            // One day in seconds: 1 × 24 × 3600 = 86400.
            long TimeOut = 1 * 24 * 3600;

            // Group masks requested one by one; a login found in more than one group is stored
            // once.
            ArrayList arrGroups = new ArrayList();
            arrGroups.Add("demo\\comp\\demoKBComp-summit");
            arrGroups.Add("demo\\comp\\demoKBComp-summit-10point");
            arrGroups.Add("demo\\comp\\demoBIN-6004");
            arrGroups.Add("demo\\Pro");
            arrGroups.Add("demo\\ECN");
            arrGroups.Add("demo\\Standard");

            Console.WriteLine("Upload Users Started");
            while(true)
            {
                // Login to FirstName table, rebuilt from nothing on every pass.
                Hashtable htAct = new Hashtable();
                try
                {
                    if(ManagerIndex > 0)
                    {
                        if (htConnection_Object.ContainsKey(ManagerIndex))
                        {
                            MT_USER_ACC_SNAP oSnap = new MT_USER_ACC_SNAP();
                            oSnap.lstAcc = new List<MT_USER_ACC>();
                            CIMTManagerAPI oMgr = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
                            for (int g = 0; g < arrGroups.Count; g++)
                            {
                                string GroupMask = (string)arrGroups[g];

                                // A fresh user array per group; when a request does not return
                                // MT_RET_OK, that group is skipped and the rest of the pass goes
                                // on.
                                CIMTUserArray user_array = oMgr.UserCreateArray();
                                MTRetCode ret = oMgr.UserRequestArray(GroupMask, user_array);

                                if (ret == MTRetCode.MT_RET_OK)
                                {
                                    CIMTUser[] users = user_array.ToArray();
                                    for (int u = 0; u < users.Length; u++)
                                    {
                                        CIMTUser user = users[u];
                                        string FirstName = user.FirstName();
                                        Int64 Login = (long)user.Login();
                                        Int64 LastAccess = (Int64)user.LastAccess();
                                        double Balance = user.Balance();
                                        // Accounts with no recorded access or a balance of zero or
                                        // below are skipped here, though they can still come in
                                        // through the position list below.
                                        if (LastAccess > 0 && Balance > 0)
                                        {
                                            // Cutoff is server time minus one day, read again for
                                            // each user; with a server time of 1,000,000 the
                                            // cutoff is 913,600, so a LastAccess of 913,601 passes
                                            // and 913,600 does not.
                                            long Tm = m_Admin.TimeServer() - TimeOut;
                                            if (LastAccess > Tm)
                                            {
                                                // The first group that lists a login sets its
                                                // FirstName; later groups do not overwrite it.
                                                if (!htAct.Contains(Login))
                                                    htAct.Add(Login, FirstName);
                                            }
                                        }
                                    }
                                }
                            }
                            MQ_MGR_DATA_REQ_BY_MID oReq = new MQ_MGR_DATA_REQ_BY_MID();
                            oReq.ManagerID = 2032;
                            List<MQ_ADM_POS> lstPos = GET_MGR_POSs(oReq);
                            // Every login with an open position under manager 2032 is added even
                            // if it failed the activity or balance filter above. Its FirstName is
                            // read the same way, so the snapshot covers accounts with positions
                            // regardless of recent access.
                            for(int L=0;L<lstPos.Count;L++)
                            {
                                // Pauses 1 ms per position, so 500 positions add at least half a
                                // second to a pass.
                                Thread.Sleep(1);
                                MQ_ADM_POS oPos = lstPos[L];
                                Int64 LoginX = oPos.L;
                                if(!htAct.Contains(LoginX))
                                {
                                    // A login whose user request fails is left out of the
                                    // snapshot.
                                    CIMTUser user = oMgr.UserCreate();
                                    MTRetCode ret = oMgr.UserRequest((ulong)LoginX, user);
                                    if (ret == MTRetCode.MT_RET_OK)
                                    {
                                        string FirstName = user.FirstName();
                                        htAct.Add(LoginX, FirstName);

                                    }
                                }

                            }
                            // Filled by VALIDATE_RULES_PF_USERS_L through ref and printed below as
                            // the balance fetch count.
                            int Valid_Balance = 0;
                            arrUsers = new ArrayList(htAct.Keys);
                            oSnap = VALIDATE_RULES_PF_USERS_L(htAct, ManagerIndex,ref Valid_Balance);

                            Int64 dwSec = m_Admin.TimeServer();
                            DateTime dtx = dtConstant.AddSeconds(dwSec);
                            // The snapshot is published by swapping the field in one assignment,
                            // so readers see either the previous or the new snapshot.
                            oAccSnap = oSnap;
                            Console.WriteLine("User scanned " + htAct.Count.ToString() + ", Balance fetch " + Valid_Balance.ToString());
                        }
                    }
                }
                catch(Exception)
                {

                }
                // Twenty seconds between scans, so oAccSnap can be that far behind plus the length
                // of a scan.
                Thread.Sleep(20 * 1000);
            }
        }
        #endregion THREAD_EVENTS_PROCESS

        #region OTHER_FUNTIONS
        /// <summary>
        /// Returns an integer in [minValue, maxValue) from a cryptographic random source.
        /// </summary>
        private static int SecureNext(int minValue, int maxValue)
        {
            // An empty range returns minValue without drawing bytes. An empty pool gives
            // SecureNext(0, 0) and returns 0, so the indexer throws, the catch logs it, and the
            // default password is returned.
            if (maxValue <= minValue)
                return minValue;
            // Four random bytes give one unsigned 32-bit value; a new generator is created and
            // disposed on each call.
            byte[] buffer = new byte[4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(buffer);
            }
            uint value = BitConverter.ToUInt32(buffer, 0);
            // Maps the value into the range by remainder: for SecureNext(0, 7) and a value of 10,
            // 10 % 7 = 3, so index 3 is returned.
            return minValue + (int)(value % (uint)(maxValue - minValue));
        }
        /// <summary>
        /// Master_Investor 0 draws from the master pool and 1 from the investor pool; any other
        /// value returns the default password without drawing.
        /// </summary>
        public string GENRATE_MQ_PWD(int Master_Investor)
        {
            string Pwd = "<DEFAULT_PASSWORD>";
            try
            {
                if(Master_Investor == 0)
                {
                    // The upper bound equals the pool size, so with seven master passwords the
                    // index is 0 to 6.
                    int index = SecureNext(0, arrMaster_Pwd.Count);
                    Pwd = (string)arrMaster_Pwd[index];
                    Thread.Sleep(5);
                }
                if (Master_Investor == 1)
                {
                    int index = SecureNext(0, arrInvestor_Pwd.Count);
                    Pwd = (string)arrInvestor_Pwd[index];
                    Thread.Sleep(5);
                }
            }
            catch(Exception ex)
            {
                oLogMsg.logMsg("GENRATE_MQ_PWD " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return Pwd;
        }
        /// <summary>
        /// The Account argument is not used. Every mail message that the connection reports is
        /// deleted. Result is true once a message was deleted, and stays false for an empty mailbox.
        /// </summary>
        public Ret_BOOL DELETE_MESSAGE(Int64 Account, int ManagerIndex)
        {
            // Starts false and becomes true only after at least one MailDeleteId returns
            // MT_RET_OK; an unknown ManagerIndex returns false with no message or log entry.
            Ret_BOOL oRet = new Ret_BOOL();
            oRet.Result = false;
            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI oMgr = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    uint Total = oMgr.MailTotal();
                    // Total is read once before the loop, and each pass reads and deletes the first
                    // message left.
                    for (uint index = 0; index < Total; index++)
                    {
                        CIMTMail oMail = oMgr.MailCreate();
                        MTRetCode ret = oMgr.MailNext(0, oMail);
                        // A message that cannot be read or deleted is skipped and the loop goes
                        // on, so one failure does not stop the remaining deletions.
                        if (ret == MTRetCode.MT_RET_OK)
                        {
                            ulong lMsgID = oMail.ID();
                            MTRetCode ret1 = oMgr.MailDeleteId(lMsgID);
                            if (ret1 == MTRetCode.MT_RET_OK)
                            {
                                oRet.Result = true;
                            }
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                oRet.MSG_USER = "Failed to delete account ";
                oRet.ERR_DEV = "Failed to delete account " + ex.Message.ToString();
                oLogMsg.logMsg("DELETE_ACCOUNT " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return oRet;
        }
        /// <summary>
        /// Deletes one user through the connection for ManagerIndex. Result is true only when
        /// UserDelete returns MT_RET_OK; a failed delete sets both messages, an unknown index sets
        /// only ERR_DEV and logs it, and an exception sets both messages with its text.
        /// </summary>
        public Ret_BOOL DELETE_OPEN_ACCOUNT(Int64 Account, int ManagerIndex)
        {
            Ret_BOOL oRet = new Ret_BOOL();
            oRet.Result = false;
            try
            {
                if(htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI oMgr = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    // Account is converted to the unsigned login type, so a negative value does
                    // not name the same login; in an unchecked context -1 becomes
                    // 18446744073709551615.
                    MTRetCode ret = oMgr.UserDelete((ulong)Account);
                    if(ret == MTRetCode.MT_RET_OK)
                    {
                        oRet.Result = true;
                        oRet.MSG_USER = "Account is deleted succesfully ";
                    }
                    else
                    {
                        oRet.MSG_USER = "Failed to delete account "; 
                        oRet.ERR_DEV = "Failed to delete account ";
                    }
                }
                else
                {
                    // The missing connection is reported to the log and in ERR_DEV only; MSG_USER
                    // stays unset.
                    oRet.ERR_DEV = "Invalid Manager Index ";
                    oLogMsg.logMsg("DELETE_ACCOUNT " + oRet.ERR_DEV, LogItemSeverity.Error);
                }
            }
            catch (Exception ex)
            {
                oRet.MSG_USER = "Failed to delete account ";
                oRet.ERR_DEV = "Failed to delete account " + ex.Message.ToString();
                oLogMsg.logMsg("DELETE_ACCOUNT " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return oRet;
        }
        #endregion OTHER_FUNTIONS
    }
}
