/*
 * Manages MT5 Manager API sessions and runs single-account operations through them.
 * INITIAL_ADD_MANAGER must run first: it loads the native library, creates and connects a manager
 * session, and stores it under an integer index in htConnection_Object. The same index goes into
 * htConnection_Object_CloseEvt, which gets one close-event thread, and into
 * htMgrIndex_Manager_Index with the login details. An admin connection is also opened when none is
 * live. Every other public method takes that index, either as a parameter or inside its request
 * object, and looks up the session before acting on one account. Results come back in return
 * objects carrying Result and error text, and exceptions are caught and logged.
 */
using LoggerNxLib;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using StructNxLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace MT5ManagerAPI
{
    public partial class MT5ManagerAPI
    {
        //----MANAGER-----------//


        public Ret_INT INITIAL_ADD_MANAGER(MT_MANAGER_INFO oManagerObj)
        {
            // Result is set only after a session connects; every failure path returns this object
            // as constructed.
            Ret_INT oReturnRet = new Ret_INT();
            MTRetCode oMTRetCode = MTRetCode.MT_RET_OK_NONE;

            oLogMsg.logMsg("INITIAL_ADD_MANAGER " + dllPath, LogItemSeverity.Information);
            // The existence check only logs. Initialize is attempted whether or not the file is
            // there.
            if (File.Exists(dllPath))
                oLogMsg.logMsg("INTIAILIZE: File found ", LogItemSeverity.Information);
            else
                oLogMsg.logMsg("INTIAILIZE: File Not Found ", LogItemSeverity.Error);

            // A failed Initialize is only logged. Control goes on to CreateManager, whose return
            // code decides whether a session is made.
            if ((oMTRetCode = SMTManagerAPIFactory.Initialize(dllPath)) != MTRetCode.MT_RET_OK)
            {
                oLogMsg.logMsg("INTIAILIZE: Library Failed " + oMTRetCode.ToString(), LogItemSeverity.Error);
            }
            else
                oLogMsg.logMsg("INTIAILIZE: Library Initaized Succesfully ", LogItemSeverity.Information);

            // The version reported by the loaded library is passed straight back to CreateManager,
            // and later to CreateAdmin, so both interfaces are requested at the version the
            // library reports.
            uint dwAPIVersion = SMTManagerAPIFactory.ManagerAPIVersion;
            oLogMsg.logMsg("INITIAL_ADD_MANAGER: Version " + dwAPIVersion.ToString(), LogItemSeverity.Information);
            CIMTManagerAPI Manager = SMTManagerAPIFactory.CreateManager(dwAPIVersion, out oMTRetCode);

            // On failure the factory is shut down, no index is assigned, and none of the shared
            // tables is touched.
            if (oMTRetCode != MTRetCode.MT_RET_OK || Manager == null)
            {
                SMTManagerAPIFactory.Shutdown();
                oLogMsg.logMsg("INTIAILIZE: MT5 Manager Initialization failed " + oMTRetCode.ToString(), LogItemSeverity.Error);
            }
            else
            {
                // Login is the caller's ManagerID cast to ulong. The timeout comes from
                // MT5_CONNECT_TIMEOUT.
                MTRetCode result = Manager.Connect(oManagerObj.ServerConfig, (ulong)oManagerObj.ManagerID, oManagerObj.Password, null, 0, MT5_CONNECT_TIMEOUT);
                if (result != MTRetCode.MT_RET_OK)
                {
                    // When Connect fails, the session is not stored. Request and confirmation
                    // objects are still created on this Manager and kept in m_request and
                    // m_confirm.
                    oLogMsg.logMsg("CONNECT: MT5 Manager Connect Failed " + result.ToString(), LogItemSeverity.Error);

                    // request object
                    if ((m_request = Manager.RequestCreate()) == null)
                    {
                        Manager.LoggerOut(EnMTLogCode.MTLogErr, "Dealer: creating request object failed");
                    }

                    // confirmation object
                    if ((m_confirm = Manager.DealerConfirmCreate()) == null)
                    {
                        Manager.LoggerOut(EnMTLogCode.MTLogErr, "Dealer: creating confirmation object failed");
                    }
                }
                else
                {
                    oLogMsg.logMsg("CONNECT: Manager Initialized " + oManagerObj.Manager_Index, LogItemSeverity.Information);

                    // A positive Manager_Index from the caller is reused, and any existing
                    // connection under it is overwritten; the shared counter stays where it is.
                    // Otherwise the shared counter is advanced and the new index is written back
                    // into oManagerObj.
                    int Index;
                    if (oManagerObj.Manager_Index > 0)
                        Index = oManagerObj.Manager_Index;
                    else
                    {
                        // Example: Connection_Index is 3 and the caller passes Manager_Index 0.
                        // The new Index is 4, and it is written back so that passing the same
                        // object again reuses 4.
                        Index = ++Connection_Index;
                        oManagerObj.Manager_Index = Index;
                    }

                    // Add or replace, so a reconnect under the same index makes every later lookup
                    // get the new session.
                    if (!htConnection_Object.ContainsKey(Index))
                        htConnection_Object.Add(Index, Manager);
                    else
                        htConnection_Object[Index] = Manager;

                    // One close-event poller per connection index, started when the index first
                    // gets its session; a reconnect only replaces the session it polls.
                    if (!htConnection_Object_CloseEvt.ContainsKey(Index))
                    {
                        htConnection_Object_CloseEvt.Add(Index, Manager);
                        int CloseIndex = Index;
                        // MAKE_EVT_CLOSE runs on its own thread with this index, so this method
                        // returns without waiting for it.
                        new Thread(() => MAKE_EVT_CLOSE(CloseIndex)).Start();
                    }
                    else
                        htConnection_Object_CloseEvt[Index] = Manager;

                    oReturnRet.Result = Index;
                    // ManagerIndex holds the index of the most recent successful connect and is
                    // overwritten on each one.
                    ManagerIndex = Index;

                    // Keeps the caller's connection details per index, including server, login and
                    // password, and replaces them on reconnect.
                    if (htMgrIndex_Manager_Index.Contains(Index))
                    {
                        htMgrIndex_Manager_Index[Index] = oManagerObj;
                    }
                    else
                        htMgrIndex_Manager_Index.Add(Index, oManagerObj);


                    oLogMsg.logMsg("CONNECT: Manager Initialized done " + htConnection_Object.Count.ToString() + "," + htMgrIndex_Manager_Index.Count.ToString(), LogItemSeverity.Information);

                    // The admin connection is opened with the first session, on the same server
                    // and login, and again only when it has dropped.
                    if (m_Admin == null || m_Admin.TimeServer() <= 0)
                    {
                        // A TimeServer value of zero or less is treated as a dropped admin link.
                        // The admin session uses the credentials of the manager that just
                        // connected.
                        CIMTAdminAPI Admin = SMTManagerAPIFactory.CreateAdmin(dwAPIVersion, out oMTRetCode);
                        if (Admin != null && Admin.Connect(oManagerObj.ServerConfig, (ulong)oManagerObj.ManagerID, oManagerObj.Password, null, 0, MT5_CONNECT_TIMEOUT) == MTRetCode.MT_RET_OK)
                        {
                            m_Admin = Admin;
                            // _ServerIP and _MainServID are updated only when the admin connection
                            // succeeds. If it fails, both keep their previous values.
                            _ServerIP = oManagerObj.ServerConfig;
                            CIMTConServer oServer = m_Admin.NetServerCreate();
                            // Servers are read by position into one reused oServer object. If
                            // several match the name, the last one wins. If none match,
                            // _MainServID is left unchanged.
                            for (uint i = 0; i < m_Admin.NetServerTotal(); i++)
                                if (m_Admin.NetServerNext(i, oServer) == MTRetCode.MT_RET_OK && oServer.Name() == "Main Trade Server")
                                    _MainServID = oServer.Id();
                        }
                        else
                            oLogMsg.logMsg("CONNECT: MT5 Admin Connect Failed ", LogItemSeverity.Error);
                    }
                }
            }



            return oReturnRet;
        }
        /// <summary>
        /// Builds an 8-character string by drawing 8 times from chars. Each draw picks a position
        /// with GENERATE_SECURE_INDEX, so every character of chars is equally likely, and repeated
        /// characters in chars are weighted by their count.
        /// </summary>
        private string GENERATE_PWD_MST(string Key)
        {
            string chars = "SDF!324242234";
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                // Select is lazy. ToArray forces all 8 draws to run here, while rng is still
                // inside the using block and not yet disposed.
                var stringChars = new string(Enumerable.Repeat(chars, 8).Select(s => s[GENERATE_SECURE_INDEX(rng, s.Length)]).ToArray());
                return stringChars;
            }
        }
        /// <summary>
        /// Returns an unbiased value in 0..max-1 from the cryptographic generator, using rejection
        /// sampling so that the modulo does not favour low values.
        /// </summary>
        private static int GENERATE_SECURE_INDEX(RandomNumberGenerator rng, int max)
        {
            // A max of zero or less returns 0, which also keeps the modulo below from dividing by
            // zero.
            if (max <= 0)
                return 0;
            byte[] buffer = new byte[4];
            // limit is the largest multiple of max that fits in a uint. Example with max 10:
            // uint.MaxValue % 10 is 5, so limit is 4294967290. That range holds exactly 429496729
            // values for each remainder.
            uint limit = uint.MaxValue - (uint.MaxValue % (uint)max);
            uint value;
            do
            {
                rng.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            } while (value >= limit);
            return (int)(value % (uint)max);
        }

        public MQ_MGR_TRD_RESP MAKE_CLOSE_TRADE(MQ_MGR_TRD_REQ uCloseReq, int ManagerIndex)
        {
            // The request's own ManagerIndex is overwritten by the parameter, so MAKE_TRADE_DEAL
            // runs on the session chosen here.
            uCloseReq.ManagerIndex = ManagerIndex;
            return MAKE_TRADE_DEAL(uCloseReq);
        }

        #region ACCOUNT SELF ACCESS 

        /// <summary> ENABLE TRADING VM</summary> 
        /// <param name="Account">account</param>
        /// <returns>ENABLE TRADING VM</returns> 
        public Ret_BOOL ENABLE_READONLY(long Account, ENABLE_DISABLE oEnable_Disable, int ManagerIndex)
        {
            // Result stays false unless UserUpdate succeeds. An unknown ManagerIndex returns false
            // with no message text.
            Ret_BOOL oReturnValue = new Ret_BOOL();
            oReturnValue.Result = false;
            try
            {
                if (htConnection_Object.Contains(ManagerIndex))
                {
                    CIMTManagerAPI Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    CIMTUser User = Manager.UserCreate();
                    MTRetCode result = Manager.UserRequest((ulong)Account, User);
                    // Rights is given a whole mask. The two masks differ only in
                    // USER_RIGHT_TRADE_DISABLED: DISABLE includes it, and any other value leaves
                    // it out.
                    if (oEnable_Disable == ENABLE_DISABLE.DISABLE)
                        User.Rights(CIMTUser.EnUsersRights.USER_RIGHT_ENABLED | CIMTUser.EnUsersRights.USER_RIGHT_PASSWORD | CIMTUser.EnUsersRights.USER_RIGHT_TRADE_DISABLED | CIMTUser.EnUsersRights.USER_RIGHT_TRAILING | CIMTUser.EnUsersRights.USER_RIGHT_EXPERT | CIMTUser.EnUsersRights.USER_RIGHT_REPORTS);
                    else
                        User.Rights(CIMTUser.EnUsersRights.USER_RIGHT_ENABLED | CIMTUser.EnUsersRights.USER_RIGHT_PASSWORD | CIMTUser.EnUsersRights.USER_RIGHT_TRAILING | CIMTUser.EnUsersRights.USER_RIGHT_EXPERT | CIMTUser.EnUsersRights.USER_RIGHT_REPORTS);

                    // Only MT_RET_OK from UserUpdate counts as success. The new mask is written
                    // back through the same session the record was read from.
                    MTRetCode Update = Manager.UserUpdate(User);
                    if (Update == MTRetCode.MT_RET_OK)
                        oReturnValue.Result = true;
                    else
                    {
                        oReturnValue.ERR_DEV = "Failed to update trading";
                        oReturnValue.MSG_USER = "Failed to update trading";
                        oLogMsg.logMsg("ENABLE_TRADING: " + oReturnValue.MSG_USER, LogItemSeverity.Error);
                    }

                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged here, so the caller sees Result false with no ERR_DEV
                // or MSG_USER text.
                oLogMsg.logMsg("ENABLE_READONLY: " + e.Message.ToString(), LogItemSeverity.Error);
            }
            return oReturnValue;
        }
        /// <summary>
        /// Uses the same read, set-rights, update sequence and the same two masks as
        /// ENABLE_READONLY. ADD_USER and ADD_USER_BASIC call it with ENABLE right after creating an
        /// account.
        /// </summary>
        public Ret_BOOL ENABLE_TRADING(long Account, ENABLE_DISABLE oEnable_Disable, int ManagerIndex)
        {
            Ret_BOOL oReturnValue = new Ret_BOOL();
            oReturnValue.Result = false;
            try
            {
                if (htConnection_Object.Contains(ManagerIndex))
                {
                    CIMTManagerAPI Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    CIMTUser User = Manager.UserCreate();
                    MTRetCode result = Manager.UserRequest((ulong)Account, User);
                    if (oEnable_Disable == ENABLE_DISABLE.DISABLE)
                        User.Rights(CIMTUser.EnUsersRights.USER_RIGHT_ENABLED | CIMTUser.EnUsersRights.USER_RIGHT_PASSWORD | CIMTUser.EnUsersRights.USER_RIGHT_TRADE_DISABLED | CIMTUser.EnUsersRights.USER_RIGHT_TRAILING | CIMTUser.EnUsersRights.USER_RIGHT_EXPERT | CIMTUser.EnUsersRights.USER_RIGHT_REPORTS);
                    else
                        User.Rights(CIMTUser.EnUsersRights.USER_RIGHT_ENABLED | CIMTUser.EnUsersRights.USER_RIGHT_PASSWORD | CIMTUser.EnUsersRights.USER_RIGHT_TRAILING | CIMTUser.EnUsersRights.USER_RIGHT_EXPERT | CIMTUser.EnUsersRights.USER_RIGHT_REPORTS);

                    MTRetCode Update = Manager.UserUpdate(User);
                    if (Update == MTRetCode.MT_RET_OK)
                        oReturnValue.Result = true;
                    else
                    {
                        oReturnValue.ERR_DEV = "Failed to update trading";
                        oReturnValue.MSG_USER = "Failed to update trading";
                        oLogMsg.logMsg("ENABLE_TRADING: " + oReturnValue.MSG_USER, LogItemSeverity.Error);
                    }
                }
            }
            catch (Exception e)
            {
                // Unlike the update-failure branch, an exception fills both text fields as well as
                // logging.
                oReturnValue.ERR_DEV = "ENABLE_READONLY: " + e.Message.ToString();
                oReturnValue.MSG_USER = "Failed to update trading";
                oLogMsg.logMsg("ENABLE_READONLY: " + e.Message.ToString(), LogItemSeverity.Error);
            }
            return oReturnValue;
        }

        #endregion

        #region MODIFY ACCOUNT 

        /// <summary> MAKE WITHDRAW</summary> 
        /// <param name="oTrans">  
        /// <returns>TRANS_RECEIPT</returns> 
        public TRANS_RECEIPT MAKE_WITHDRAW(MT_TRANS_DEAL oTrans)
        {
            // An unknown ManagerIndex returns this receipt untouched, with no ERR_MSG.
            TRANS_RECEIPT oReturnValue = new TRANS_RECEIPT();
            try
            {
                int ManagerIndex = oTrans.ManagerIndex;
                if (htConnection_Object.Contains(ManagerIndex))
                {
                    CIMTManagerAPI Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    ulong Ticket = 0;
                    // The caller passes a positive amount, and it is negated here so DealerBalance
                    // takes money out. Example: Amount 250 becomes -250.
                    double amount = oTrans.Amount * -1;
                    // oDeal is cast to uint and passed as the balance operation type. Ticket
                    // receives the deal ticket from the server.
                    MTRetCode result = Manager.DealerBalance((ulong)oTrans.Account, amount, (uint)oTrans.oDeal, oTrans.Comment, out Ticket);
                    // MT_RET_OK and MT_RET_REQUEST_DONE are both treated as a completed operation.
                    if (result == MTRetCode.MT_RET_OK || result == MTRetCode.MT_RET_REQUEST_DONE)
                    {
                        oReturnValue.Ticket = Convert.ToInt64(Ticket);
                        oReturnValue.MT4Accont = oTrans.Account;

                  
                        // The account is re-read after the operation so the receipt reflects the
                        // new balance. If this read fails, the receipt keeps the ticket but
                        // Balance, Margin, FreeMargin and Equity stay at their defaults.
                        CIMTAccount Account = Manager.UserCreateAccount();
                        MTRetCode aResult = Manager.UserAccountRequest((ulong)oTrans.Account, Account);
                       
                        if (aResult == MTRetCode.MT_RET_OK || aResult == MTRetCode.MT_RET_REQUEST_DONE)
                        {
                            oReturnValue.Balance = Account.Balance();
                            oReturnValue.Margin = Account.Margin();
                            oReturnValue.FreeMargin = Account.MarginFree();
                            oReturnValue.Equity = Account.Equity();

                        }
                    }
                    else
                    {
                      
                        oReturnValue.ERR_MSG = "Failed to make depoist " + result.ToString();
                        oLogMsg.logMsg("CHANGE_MASTER_PASSWORD: " + oReturnValue.ERR_MSG, LogItemSeverity.Error);
                    }
                }
            }
            catch (Exception e)
            {
                // The exception text goes only to the log. The caller gets a fixed message.
                oReturnValue.ERR_MSG = "Failed to make depoist ";
                oLogMsg.logMsg("MAKE_DEPOIST_BALANCE: " + e.Message.ToString(), LogItemSeverity.Error);
            }
            return oReturnValue;
        }
        /// <summary>
        /// Same flow as MAKE_WITHDRAW, but Amount is passed to DealerBalance with its sign
        /// unchanged.
        /// </summary>
        public TRANS_RECEIPT MAKE_DEPOIST(MT_TRANS_DEAL oTrans)
        {
            TRANS_RECEIPT oReturnValue = new TRANS_RECEIPT();
            try
            {
                int ManagerIndex = oTrans.ManagerIndex;
                if (htConnection_Object.Contains(ManagerIndex))
                {
                    CIMTManagerAPI Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    ulong Ticket = 0;
                    MTRetCode result = Manager.DealerBalance((ulong)oTrans.Account, oTrans.Amount, (uint)oTrans.oDeal, oTrans.Comment, out Ticket);
                    if (result == MTRetCode.MT_RET_OK || result == MTRetCode.MT_RET_REQUEST_DONE)
                    {
                        oReturnValue.Ticket = Convert.ToInt64(Ticket);
                        CIMTAccount Account = Manager.UserCreateAccount();
                        MTRetCode aResult = Manager.UserAccountRequest((ulong)oTrans.Account, Account);
                        // After a successful deposit, a failed account read still leaves the
                        // ticket in the receipt, with the money fields at their defaults.
                        if (aResult == MTRetCode.MT_RET_OK || aResult == MTRetCode.MT_RET_REQUEST_DONE)
                        {
                            oReturnValue.Balance = Account.Balance();
                            oReturnValue.Margin = Account.Margin();
                            oReturnValue.FreeMargin = Account.MarginFree();
                            oReturnValue.Equity = Account.Equity();

                        }
                    }
                    else
                    {
                        oReturnValue.ERR_MSG = "Failed to make depoist " + result.ToString();
                        oLogMsg.logMsg("CHANGE_MASTER_PASSWORD: " + oReturnValue.ERR_MSG, LogItemSeverity.Error);
                    }
                }
            }
            catch (Exception e)
            {
                oReturnValue.ERR_MSG = "Failed to make depoist ";
                oLogMsg.logMsg("MAKE_DEPOIST_BALANCE: " + e.Message.ToString(), LogItemSeverity.Error);
            }
            return oReturnValue;
        }

        /// <summary> CHANGE MASTER PASSWORD</summary> 
        /// <param name="Account">account</param>
        /// <param name="password">string  password</param>
        /// <returns>new password string</returns> 
        public Ret_STRING CHANGE_MASTER_PASSWORD(long Account, string password, int ManagerIndex)
        {
            // Result is the empty string unless the server accepts the change, in which case it
            // echoes back the password that was set.
            Ret_STRING oReturnValue = new Ret_STRING();
            oReturnValue.Result = "";
            try
            {
                if (htConnection_Object.Contains(ManagerIndex))
                {
                    CIMTManagerAPI Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    // USER_PASS_MAIN selects the account's main password. The password string is
                    // sent as given, with no local checks.
                    MTRetCode Status = Manager.UserPasswordChange(CIMTUser.EnUsersPasswords.USER_PASS_MAIN, (ulong)Account, password);
                    if (Status == MTRetCode.MT_RET_OK)
                    {
                        oReturnValue.Result = password;
                        oLogMsg.logMsg("CHANGE_MASTER_PASSWORD: Password changed ", LogItemSeverity.Error);
                    }
                    else
                    {
                        oReturnValue.ERR_DEV = "Failed to Update the Master Password " + Status.ToString();
                        oReturnValue.MSG_USER = "Failed to Update the Master Password " + Status.ToString();
                        oLogMsg.logMsg("CHANGE_MASTER_PASSWORD: " + oReturnValue.MSG_USER, LogItemSeverity.Error);
                    }
                }
                else
                    oLogMsg.logMsg("CHANGE_MASTER_PASSWORD: No Index ", LogItemSeverity.Error);
            }
            catch (Exception e)
            {
                // Only the account number goes into MSG_USER; the exception text goes to ERR_DEV
                // and the log.
                oReturnValue.MSG_USER = "Failed to Change Master Password for #" + Account.ToString();
                oReturnValue.ERR_DEV = "CHANGE_INVESTOR_PASSWORD: " + e.Message.ToString();
                oLogMsg.logMsg("CHANGE_INVESTOR_PASSWORD: " + e.Message.ToString(), LogItemSeverity.Error);
            }
            return oReturnValue;
        }

        /// <summary> CHANGE INVESTOR PASSWORD</summary> 
        /// <param name="Account">account</param>
        /// <param name="password">string  password</param>
        /// <returns>new password string</returns> 
        public Ret_STRING CHANGE_INVESTOR_PASSWORD(long Account, string password, int ManagerIndex)
        {
            // Same flow as CHANGE_MASTER_PASSWORD with USER_PASS_INVESTOR. An unknown ManagerIndex
            // returns the empty Result with no log entry.
            Ret_STRING oReturnValue = new Ret_STRING();
            oReturnValue.Result = "";
            try
            {
                if (htConnection_Object.Contains(ManagerIndex))
                {
                    CIMTManagerAPI Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    // Only MT_RET_OK is treated as success. Any other code is reported in both
                    // ERR_DEV and MSG_USER.
                    MTRetCode Status = Manager.UserPasswordChange(CIMTUser.EnUsersPasswords.USER_PASS_INVESTOR, (ulong)Account, password);
                    if (Status == MTRetCode.MT_RET_OK)
                        oReturnValue.Result = password;
                    else
                    {
                        oReturnValue.ERR_DEV = "Failed to Update the Investor Password " + Status.ToString();
                        oReturnValue.MSG_USER = "Failed to Update the Investor Password " + Status.ToString();
                        oLogMsg.logMsg("CHANGE_INVESTOR_PASSWORD: " + oReturnValue.MSG_USER, LogItemSeverity.Error);
                    }
                }
            }
            catch (Exception e)
            {
                oReturnValue.MSG_USER = "Failed to Change Investor Password for #" + Account.ToString();
                oReturnValue.ERR_DEV = "CHANGE_INVESTOR_PASSWORD: " + e.Message.ToString();
                oLogMsg.logMsg("CHANGE_INVESTOR_PASSWORD: " + e.Message.ToString(), LogItemSeverity.Error);
            }
            return oReturnValue;
        }

        /// <summary> CHANGE GROUP</summary> 
        /// <param name="Account">account</param>
        /// <param name="Group">string </param>
        /// <returns>true/false</returns> 
        public Ret_BOOL CHANGE_GROUP(long Account, string Group, int ManagerIndex)
        {
            // Read, modify, write: the full user record is fetched, only the group is changed, and
            // the record is sent back, so every other field keeps its fetched value.
            Ret_BOOL oReturnValue = new Ret_BOOL();
            oReturnValue.Result = false;
            try
            {
                if (htConnection_Object.Contains(ManagerIndex))
                {
                    CIMTManagerAPI Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    CIMTUser oUser = Manager.UserCreate();
                    MTRetCode result = Manager.UserRequest((ulong)Account, oUser);
                    // If the fetch fails, no update is attempted, and the messages say "fetch"
                    // rather than "update", so the two failures can be told apart.
                    if (result == MTRetCode.MT_RET_OK)
                    {
                        // The group name is passed as given. Whether it exists is decided by the
                        // server through the UserUpdate return code.
                        oUser.Group(Group);
                        MTRetCode Update = Manager.UserUpdate(oUser);
                        if (Update == MTRetCode.MT_RET_OK)
                            oReturnValue.Result = true;
                        else
                        {
                            oReturnValue.ERR_DEV = "Failed to update the User Info ";
                            oReturnValue.MSG_USER = "Failed to update the User Info ";
                            oLogMsg.logMsg("CHANGE_LEVERAGE: " + oReturnValue.MSG_USER, LogItemSeverity.Error);
                        }

                    }
                    else
                    {
                        oReturnValue.ERR_DEV = "Failed to fetch the User Info ";
                        oReturnValue.MSG_USER = "Failed to fetch the User Info ";
                        oLogMsg.logMsg("CHANGE_LEVERAGE: " + oReturnValue.MSG_USER, LogItemSeverity.Error);

                    }
                }
            }
            catch (Exception e)
            {
                oReturnValue.MSG_USER = "Failed to change leverage for #" + Account.ToString();
                oReturnValue.ERR_DEV = "CHANGE_LEVERAGE: " + e.Message.ToString();
                oLogMsg.logMsg("CHANGE_LEVERAGE: " + e.Message.ToString(), LogItemSeverity.Error);
            }
            return oReturnValue;
        }

        /// <summary> CHANGE LEVERAGE</summary> 
        /// <param name="Account">account</param>
        /// <param name="Leverage">int </param>
        /// <returns>true/false</returns> 
        public Ret_BOOL CHANGE_LEVERAGE(long Account, int Leverage, int ManagerIndex)
        {
            // Same read, modify, write pattern as CHANGE_GROUP, with only the leverage field
            // changed.
            Ret_BOOL oReturnValue = new Ret_BOOL();
            oReturnValue.Result = false;
            try
            {
                if (htConnection_Object.Contains(ManagerIndex))
                {
                    CIMTManagerAPI Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    CIMTUser oUser = Manager.UserCreate();
                    MTRetCode result = Manager.UserRequest((ulong)Account, oUser);
                    if (result == MTRetCode.MT_RET_OK)
                    {
                        // Leverage is stored as an unsigned value. Example: 100 is sent as 100.
                        oUser.Leverage((uint)Leverage);
                        MTRetCode Update = Manager.UserUpdate(oUser);
                        if (Update == MTRetCode.MT_RET_OK)
                            oReturnValue.Result = true;
                        else
                        {
                            oReturnValue.ERR_DEV = "Failed to update the User Info ";
                            oReturnValue.MSG_USER = "Failed to update the User Info ";
                            oLogMsg.logMsg("CHANGE_LEVERAGE: " + oReturnValue.MSG_USER, LogItemSeverity.Error);
                        }

                    }
                    else
                    {
                        oReturnValue.ERR_DEV = "Failed to fetch the User Info ";
                        oReturnValue.MSG_USER = "Failed to fetch the User Info ";
                        oLogMsg.logMsg("CHANGE_LEVERAGE: " + oReturnValue.MSG_USER, LogItemSeverity.Error);

                    }
                }
            }
            catch (Exception e)
            {
                oReturnValue.MSG_USER = "Failed to change leverage for #" + Account.ToString();
                oReturnValue.ERR_DEV = "CHANGE_LEVERAGE: " + e.Message.ToString();
                oLogMsg.logMsg("CHANGE_LEVERAGE: " + e.Message.ToString(), LogItemSeverity.Error);
            }
            return oReturnValue;
        }


        /// <summary> ENABLE_PROFILE_ACCOUNT</summary> 
        /// <param name="Account">account</param>
        /// <param name="oStatus">enable or disable</param>
        /// <param name="ManagerIndex">manager index</param>
        /// <returns>true/false</returns> 
        public Ret_BOOL ENABLE_PROFILE_ACCOUNT(long Account, ENABLE_DISABLE oStatus, int ManagerIndex)
        {
            // Result stays false unless UserUpdate succeeds. Unlike the ENABLE_* methods above, an
            // unknown ManagerIndex fills both message fields.
            Ret_BOOL oReturnValue = new Ret_BOOL();
            oReturnValue.Result = false;
            try
            {
                if (htConnection_Object.Contains(ManagerIndex))
                {
                    CIMTManagerAPI Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    CIMTUser User = Manager.UserCreate();
                    MTRetCode result = Manager.UserRequest((ulong)Account, User);
                    // ENABLE sets the same mask as ENABLE_TRADING's enable case. Any other value
                    // sets the mask to USER_RIGHT_TRADE_DISABLED alone, which also drops
                    // USER_RIGHT_ENABLED and the other rights.
                    if (oStatus == ENABLE_DISABLE.ENABLE)
                        User.Rights(CIMTUser.EnUsersRights.USER_RIGHT_ENABLED | CIMTUser.EnUsersRights.USER_RIGHT_PASSWORD | CIMTUser.EnUsersRights.USER_RIGHT_TRAILING | CIMTUser.EnUsersRights.USER_RIGHT_EXPERT | CIMTUser.EnUsersRights.USER_RIGHT_REPORTS);
                    else
                        User.Rights(CIMTUser.EnUsersRights.USER_RIGHT_TRADE_DISABLED);

                    MTRetCode Update = Manager.UserUpdate(User);
                    if (Update == MTRetCode.MT_RET_OK)
                        oReturnValue.Result = true;
                    else
                    {
                        oReturnValue.ERR_DEV = "Failed to update account";
                        oReturnValue.MSG_USER = "Failed to update account";
                        oLogMsg.logMsg("ENABLE_TRADING: " + oReturnValue.MSG_USER, LogItemSeverity.Error);
                    }
                }
                else
                {
                    oReturnValue.MSG_USER = "Failed to update account";
                    oReturnValue.ERR_DEV = "Failed to update account: Manager Index not found ";
                    oLogMsg.logMsg("ENABLE_TRADING: " + oReturnValue.ERR_DEV, LogItemSeverity.Error);
                }
            }
            catch (Exception e)
            {
                oReturnValue.MSG_USER = "Failed to change account ";
                oReturnValue.ERR_DEV = "ENABLE_PROFILE_ACCOUNT: " + e.Message.ToString();
                oLogMsg.logMsg("ENABLE_PROFILE_ACCOUNT: " + e.Message.ToString(), LogItemSeverity.Error);
            }
            return oReturnValue;
        }

        /// <summary> ADD USER</summary> 
        /// <param name="oUserInfo">basic user info</param>
        /// <returns>account credentials</returns> 
        public MT_USER_CREDENTIALS ADD_USER_BASIC(MT_USER_INFO_BASIC oUserInfo)
        {
            MT_USER_CREDENTIALS oReturnValue = new MT_USER_CREDENTIALS();
            try
            {
                if (oUserInfo != null)
                {
                    // Both passwords are generated before the session lookup and are returned to
                    // the caller only when UserAdd succeeds.
                    string MasterPWD = GENRATE_MQ_PWD((int)PWD_TYPE.MASTER);
                    string InvestorPWD = GENRATE_MQ_PWD((int)PWD_TYPE.INVESTOR);

                    if (htConnection_Object.Contains(oUserInfo.ManagerIndex))
                    {
                        CIMTManagerAPI Manager = (CIMTManagerAPI)htConnection_Object[oUserInfo.ManagerIndex];
                        CIMTUser NewUser = Manager.UserCreate();


                        NewUser.EMail(oUserInfo.EmailID);
                        NewUser.Name(oUserInfo.First);
                        NewUser.LastName(oUserInfo.Last);
                        NewUser.Group(oUserInfo.GroupName);
                        NewUser.Phone(oUserInfo.Phone);
                        // Fields the basic form does not collect are written as empty strings.
                        // agentCode supplies 100 for both leverage and agent.
                        string strEmpty = "";
                        int agentCode = 100;

                        NewUser.Address(strEmpty);
                        NewUser.City(strEmpty);
                        NewUser.Country(strEmpty);
                        NewUser.Leverage((uint)agentCode);
                        NewUser.ZIPCode(strEmpty);
                        NewUser.Comment(strEmpty);
                        NewUser.Agent((ulong)agentCode);

                        // A positive MTAccount asks for that login number. Otherwise the server
                        // assigns one, and it is read back from NewUser.Login() after UserAdd.
                        if (oUserInfo.MTAccount > 0)
                            NewUser.Login((ulong)oUserInfo.MTAccount);
                        // UserAdd receives the record and both generated passwords in one call.
                        MTRetCode st = Manager.UserAdd(NewUser, MasterPWD, InvestorPWD);

                        if (st == MTRetCode.MT_RET_OK)
                        {
                            oReturnValue.MT4Account = Convert.ToInt64(NewUser.Login());
                            oLogMsg.logMsg("ADD_USER_BASIC: Account created " + oReturnValue.MT4Account.ToString() + "," + oUserInfo.EmailID, LogItemSeverity.Information);
                            // The ENABLE_TRADING result is not checked, so the credentials are
                            // returned even if setting the rights fails.
                            ENABLE_TRADING(oReturnValue.MT4Account, ENABLE_DISABLE.ENABLE, oUserInfo.ManagerIndex);
                            oReturnValue.Master_Pwd = MasterPWD;
                            oReturnValue.Investor_Pwd = InvestorPWD;
                        }
                        else
                        {
                            oReturnValue.ERR_MSG = "Failed to create account + ";
                            oLogMsg.logMsg("ADD_USER_BASIC: Failed to created user " + st.ToString() + oUserInfo.GroupName + "," + NewUser.Name(), LogItemSeverity.Error);
                        }
                    }
                    else
                    {
                        oReturnValue.ERR_MSG = "No manager index ";
                        oLogMsg.logMsg("ADD_USER_BASIC: " + oReturnValue.ERR_MSG, LogItemSeverity.Error);
                    }
                }
                else
                {
                    // A null request returns credentials with only ERR_MSG set.
                    oReturnValue.ERR_MSG = "Invalid Parameter from frontend ";
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged without setting ERR_MSG, so the caller receives empty
                // credentials with no error text.
                oLogMsg.logMsg("ADD_USER_BASIC: " + ex.Message, LogItemSeverity.Error);
            }

            return oReturnValue;
        }

        /// <summary> ADD USER</summary> 
        /// <param name="oUserInfo">user info</param>
        /// <returns>account credentials</returns> 
        public MT_USER_CREDENTIALS ADD_USER(MT_USER_INFO oUserInfo)
        {
            // Same creation flow as ADD_USER_BASIC, but the profile fields come from the caller.
            // An unknown ManagerIndex returns empty credentials without ERR_MSG.
            MT_USER_CREDENTIALS oReturnValue = new MT_USER_CREDENTIALS();
            try
            {
                if (oUserInfo != null)
                {
                    string MasterPWD = GENRATE_MQ_PWD((int)PWD_TYPE.MASTER);
                    string InvestorPWD = GENRATE_MQ_PWD((int)PWD_TYPE.INVESTOR);

                    if (htConnection_Object.Contains(oUserInfo.ManagerIndex))
                    {
                        CIMTManagerAPI Manager = (CIMTManagerAPI)htConnection_Object[oUserInfo.ManagerIndex];
                        CIMTUser NewUser = Manager.UserCreate();


                        NewUser.Agent((ulong)oUserInfo.Agent_Code);
                        NewUser.Group(oUserInfo.GroupName);
                        NewUser.Address(oUserInfo.Address);
                        NewUser.City(oUserInfo.City);
                        NewUser.Phone(oUserInfo.Phone);
                        NewUser.Country(oUserInfo.Country);
                        NewUser.EMail(oUserInfo.EmailID);
                        NewUser.Name(oUserInfo.First);
                        NewUser.LastName(oUserInfo.Last);
                        NewUser.Leverage((uint)oUserInfo.Leverage);
                        NewUser.ZIPCode(oUserInfo.ZipCode);
                        // Comment is cleared on the caller's own object before being copied, so
                        // the caller sees an empty Comment afterwards.
                        oUserInfo.Comment = "";
                        NewUser.Comment(oUserInfo.Comment);

                        // The log strings are built before UserAdd so both outcomes can log them.
                        // If GroupName, Address, City or Phone is null, these ToString calls
                        // throw, and the catch below returns empty credentials.
                        string strAddressLog = oUserInfo.Agent_Code.ToString() + "," + oUserInfo.GroupName.ToString() + "," + oUserInfo.Address.ToString() + "," + oUserInfo.City.ToString() + "," + oUserInfo.Phone.ToString() + "," + oUserInfo.Country;
                        string strNameLog = oUserInfo.EmailID + "," + oUserInfo.First + "," + oUserInfo.Last + "," + oUserInfo.Leverage.ToString() + "," + oUserInfo.ZipCode;


                        // A positive MT4Account requests that login number; otherwise the server
                        // assigns one, read back from NewUser.Login().
                        if (oUserInfo.MT4Account > 0)
                            NewUser.Login((ulong)oUserInfo.MT4Account);
                        MTRetCode st = Manager.UserAdd(NewUser, MasterPWD, InvestorPWD);


                        if (st == MTRetCode.MT_RET_OK)
                        {
                            oReturnValue.MT4Account = Convert.ToInt64(NewUser.Login());
                            oLogMsg.logMsg("ADD_USER: Account created " + oReturnValue.MT4Account.ToString() + "," + oUserInfo.EmailID, LogItemSeverity.Information);
                            oLogMsg.logMsg("ADD_USER: " + strAddressLog, LogItemSeverity.Error);
                            oLogMsg.logMsg("ADD_USER: " + strNameLog, LogItemSeverity.Error);
                            // As in ADD_USER_BASIC, the rights update result is not checked before
                            // the passwords are returned.
                            ENABLE_TRADING(oReturnValue.MT4Account, ENABLE_DISABLE.ENABLE, oUserInfo.ManagerIndex);
                            oReturnValue.Master_Pwd = MasterPWD;
                            oReturnValue.Investor_Pwd = InvestorPWD;
                        }
                        else
                        {
                            oReturnValue.ERR_MSG = "Failed to create account + ";
                            oLogMsg.logMsg("ADD_USER: Failed to created user " + st.ToString() + oUserInfo.GroupName + "," + NewUser.Name(), LogItemSeverity.Error);
                            oLogMsg.logMsg("ADD_USER: " + strAddressLog, LogItemSeverity.Error);
                            oLogMsg.logMsg("ADD_USER: " + strNameLog, LogItemSeverity.Error);
                        }
                    }

                }
                else
                {
                    oReturnValue.ERR_MSG = "Invalid Parameter from frontend ";
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("ADD_USER: " + ex.Message, LogItemSeverity.Error);
            }

            return oReturnValue;
        }


        /// <summary> UNSUBCRBE_MANAGER_EVENT</summary> 
        /// <param name="ManagerIndex">manager index</param>
        /// <returns>true/false</returns> 
        public Ret_BOOL UNSUBCRBE_MANAGER_EVENT(int ManagerIndex)
        {
            // Removes the index only from htConnection_Object_CloseEvt. The session in
            // htConnection_Object and the per-index login details stay in place.
            Ret_BOOL oReturnValue = new Ret_BOOL();
            oReturnValue.Result = false;
            try
            {
                if (htConnection_Object_CloseEvt.Contains(ManagerIndex))
                {
                    // Result is true only when an entry was actually removed. An index that is not
                    // present returns false with no message.
                    htConnection_Object_CloseEvt.Remove(ManagerIndex);
                    oReturnValue.Result = true;
                }
            }
            catch (Exception ex)
            {
                oReturnValue.MSG_USER = "Failed to Unsubscribe Event Manager #" + ManagerIndex.ToString();
                oReturnValue.ERR_DEV = "UNSUBCRBE_MANAGER_EVENT: " + ex.Message.ToString();

            }
            return oReturnValue;
        }

        /// <summary> SUBSCRIBE_ACCOUNT_EVT</summary> 
        /// <param name="Account">account</param>
        /// <param name="ManagerIndex">manager index</param>
        /// <returns>true/false</returns> 
        public Ret_BOOL SUBSCRIBE_ACCOUNT_EVT(int Account, int ManagerIndex)
        {
            // Keeps a list of subscribed account numbers per manager index in htSubscriber_OPEN.
            // Result is true only when the account is newly added.
            Ret_BOOL oReturnValue = new Ret_BOOL();
            oReturnValue.Result = false;
            if (htSubscriber_OPEN.Contains(ManagerIndex))
            {
                ArrayList arrUser = (ArrayList)htSubscriber_OPEN[ManagerIndex];
                // ArrayList.Contains compares boxed ints by value, so the same account number is
                // never stored twice under one index.
                if (arrUser.Contains(Account) == false)
                {
                    arrUser.Add(Account);
                    htSubscriber_OPEN[ManagerIndex] = arrUser;
                    oReturnValue.Result = true;
                    oReturnValue.MSG_USER = "User #" + Account.ToString() + " subscribed successfully !";
                }
                else
                    oReturnValue.MSG_USER = "User #" + Account.ToString() + " already subscribed ";
            }
            else
            {
                // The first subscription for an index creates its list with this one account.
                ArrayList arrUser = new ArrayList();
                arrUser.Add(Account);
                oReturnValue.Result = true;
                htSubscriber_OPEN.Add(ManagerIndex, arrUser);
                oReturnValue.MSG_USER = "User #" + Account.ToString() + " subscribed  successfully !";
            }
            return oReturnValue;
        }

        #endregion
    }
}
