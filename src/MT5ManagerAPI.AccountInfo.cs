/*
 * Reads and edits trader accounts on MT5 manager connections and reports their new deals as open
 * and close events. Each request method looks up a CIMTManagerAPI in htConnection_Object by
 * manager index. If the index is absent or a call throws, the method returns its default-filled
 * result, at most writing a log line. MAKE_EVT_CLOSE loops over one connection from
 * htConnection_Object_CloseEvt, polls deals for each login listed in htSubscriber_OPEN and raises
 * Evt_Open_Close. UNSUBSCRIBE_ACCOUNT_EVT removes logins from that same list. Server times become
 * text by adding their seconds to dtConstant.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using StructNxLib;
using System.Threading;
using System.IO;
using LoggerNxLib;
using MetaQuotes.MT5ManagerAPI;
using MetaQuotes.MT5CommonAPI;

namespace MT5ManagerAPI
{
    public partial class MT5ManagerAPI
    {
        /// <summary>
        /// Removes the login from this manager index's subscriber list, which the polling loop
        /// rereads on every pass. Result is true only if the login was present. An unknown manager
        /// index returns false with MSG_USER left unset. A known index without the login returns
        /// false with a message.
        /// </summary>
        public StructNxLib.Ret_BOOL UNSUBSCRIBE_ACCOUNT_EVT(int Account, int ManagerIndex)
        {
            StructNxLib.Ret_BOOL oResult = new Ret_BOOL();
            oResult.Result = false;

            if (htSubscriber_OPEN.Contains(ManagerIndex))
            {
                ArrayList arrUser = (ArrayList)htSubscriber_OPEN[ManagerIndex];
                if (arrUser.Contains(Account))
                {
                    arrUser.Remove(Account);
                    // The ArrayList was changed in place, so this assignment stores the same
                    // object the entry already held.
                    htSubscriber_OPEN[ManagerIndex] = arrUser;
                    oResult.Result = true;
                    oResult.MSG_USER = "User #" + Account.ToString() + " unsubscribed successfully !";
                }
                else
                    oResult.MSG_USER = "User #" + Account.ToString() + " cannot unsubscribe";
            }
            return oResult;
        }
        /// <summary>
        /// Blocks its caller and returns only once this index is missing from a non-null
        /// htConnection_Object_CloseEvt. While that table is null, it keeps sleeping and checking.
        /// </summary>
        private void MAKE_EVT_CLOSE(int ConnectionIndex_Close)
        {
            // usrTimes holds, per login, the server-time second where the next query window
            // starts. A login with no entry starts at the current server time, so deals dated
            // before its first poll are never reported.
            Hashtable usrTimes = new Hashtable();
            // The last deal ticket reported per account, so a deal seen again in an overlapping
            // window is not reported twice.
            Hashtable usrDeals = new Hashtable();
            // Each pass polls every subscribed login once, then sleeps 100 ms. usrTimes and
            // usrDeals live for the whole loop. An exception partway through the list skips the
            // remaining logins until the next pass.
            while (true)
            {
                try
                {
                    if (htConnection_Object_CloseEvt != null)
                    {
                        if (htConnection_Object_CloseEvt.Contains(ConnectionIndex_Close))
                        {
                            // The event path reads its manager from htConnection_Object_CloseEvt,
                            // not from the htConnection_Object used by the request methods.
                            MetaQuotes.MT5ManagerAPI.CIMTManagerAPI oMgr = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object_CloseEvt[ConnectionIndex_Close];

                            if (htSubscriber_OPEN.Contains(ConnectionIndex_Close))
                            {
                                // The list is fetched again on every pass, so logins added or
                                // removed take effect on the next pass.
                                ArrayList arrUser = (ArrayList)htSubscriber_OPEN[ConnectionIndex_Close];
                                for (int i = 0; i < arrUser.Count; i++)
                                {
                                    int Account = (int)arrUser[i];

                                    // The window is always From to From + 120 seconds. Example: a
                                    // stored From of 1000 queries deals timed 1000 through 1120.
                                    long From = 0;
                                    long To = 0;
                                    if (usrTimes.Contains(Account))
                                    {
                                        From = (long)usrTimes[Account];
                                        To = From + 120;
                                    }
                                    else
                                    {
                                        From = oMgr.TimeServer();
                                        To = From + 120;
                                    }
                                    MetaQuotes.MT5CommonAPI.CIMTDealArray oDeals = oMgr.DealCreateArray();
                                    MetaQuotes.MT5CommonAPI.MTRetCode oDealRet = oMgr.DealRequest((ulong)Account, Convert.ToInt64(From), Convert.ToInt64(To), oDeals);
                                    // Whether deals is null or just empty, the next From is reset
                                    // to the current server time.
                                    MetaQuotes.MT5CommonAPI.CIMTDeal[] deals = oDeals.ToArray();

                                    if (deals != null)
                                    {
                                        for (int j = 0; j < deals.Length; j++)
                                        {
                                            MetaQuotes.MT5CommonAPI.CIMTDeal oDeal = deals[j];
                                            // A deal whose ticket is at or below the last one
                                            // stored for this login is skipped. Each reported deal
                                            // then overwrites that stored ticket. Example: with
                                            // 500 stored and deals 499, 500, 501 returned, only
                                            // 501 is reported, and 501 becomes the stored value.
                                            if (usrDeals.Contains(Account) && oDeal.Deal() <= (ulong)usrDeals[Account])
                                                continue;
                                            usrDeals[Account] = oDeal.Deal();

                                            StructNxLib.MQ_POSITION oTrade = new StructNxLib.MQ_POSITION();
                                            oTrade.Account = (long)oDeal.Login();
                                            oTrade.Ticket = (int)oDeal.Order();
                                            // The raw volume is cast to int, divided by 10000 and
                                            // rounded to two places. A volume of 15000 gives 1.5,
                                            // and 1234 gives 0.1234, reported as 0.12.
                                            double lot = Convert.ToDouble((int)oDeal.Volume()) / 10000.0;
                                            oTrade.Lot = Math.Round(lot, 2);
                                            ulong position = oDeal.PositionID();
                                            uint uEntry = oDeal.Entry();
                                            // Only an ENTRY_OUT deal counts as a close, and it
                                            // carries the position ID in CounterTicket. Every
                                            // other entry value is reported as an open, with
                                            // CounterTicket left unset.
                                            if (uEntry == (uint)CIMTDeal.EnEntryFlag.ENTRY_OUT) //close
                                            {
                                                oTrade.oOpenClose = StructNxLib.OPEN_CLOSE.Close;
                                                oTrade.CounterTicket = Convert.ToInt32(position);
                                            }
                                            else
                                                oTrade.oOpenClose = StructNxLib.OPEN_CLOSE.Open;
                                            // Tm_Secs keeps the raw deal seconds. Tm_Str is
                                            // dtConstant plus those seconds, formatted with
                                            // milliseconds.
                                            oTrade.uTimestamp = new TIMESTAMP_INFO();
                                            oTrade.uTimestamp.Tm_Secs = oDeal.Time();

                                            uint uAction = oDeal.Action();
                                            // The deal action number is cast directly to BUY_SELL,
                                            // so the mapping holds only if both enums share
                                            // numbering. StopLoss and TakeProfit are always
                                            // reported as 0.
                                            oTrade.oBuy_Sell = (StructNxLib.BUY_SELL)uAction;

                                            oTrade.Symbol = oDeal.Symbol();
                                            oTrade.StopLoss = 0.0;
                                            oTrade.TakeProfit = 0.0;
                                            oTrade.Profit = oDeal.Profit();
                                            oTrade.Price = oDeal.Price();

                                            DateTime dtTime = dtConstant.AddSeconds(oTrade.uTimestamp.Tm_Secs);
                                            oTrade.uTimestamp.Tm_Str = dtTime.ToString("yyyy.MM.dd HH:mm:ss.fff");

                                            MT5TradeArgs oArg = new MT5TradeArgs(oTrade);
                                            // The event is raised synchronously on this polling
                                            // thread, with a new object as sender. A handler that
                                            // throws is caught below and ends the current pass.
                                            if (Evt_Open_Close != null)
                                                Evt_Open_Close(new object(), oArg);

                                        }
                                        // The next start is the current server time, not the last
                                        // deal's time, so the window moves forward whether or not
                                        // deals were found.
                                        From = oMgr.TimeServer();
                                    }
                                    else
                                        From = oMgr.TimeServer();
                                    // The next window is pulled back 3 seconds from server time so
                                    // that deals stamped just before the clock read are not
                                    // missed. A deal seen again in the overlap is skipped by its
                                    // ticket.
                                    From = From - 3;
                                    // The new start replaces any earlier one, so each login's
                                    // window tracks server time from one pass to the next.
                                    if (usrTimes.Contains(Account))
                                        usrTimes[Account] = From;
                                    else
                                        usrTimes.Add(Account, From);
                                }
                            }
                        }
                        else
                            return;
                    }
                }
                catch (Exception oe)
                {
                    // Logging and carrying on keeps the loop alive after any failure, including a
                    // failed server request or a cast error.
                    oLogMsg.logMsg("MAKE_EVT_CLOSE: " + oe.Message.ToString(), LogItemSeverity.ERROR);
                }
                Thread.Sleep(100);
            }
        }
        /// <summary>
        /// Requests account state for each login in arrUsers, in order. Each element must be a
        /// boxed long, because the unboxing cast throws for any other type. A throw stops the loop
        /// and returns the accounts gathered so far. A failed request is logged with its code and
        /// skipped.
        /// </summary>
        public List<StructNxLib.MQ_ACCOUNT_INFO> GET_BULK_ACCOUNT_INFO(int ManagerIndex, ArrayList arrUsers)
        {
            List<StructNxLib.MQ_ACCOUNT_INFO> oMQUsrs = new List<StructNxLib.MQ_ACCOUNT_INFO>();
            try
            {                
                if (htConnection_Object.Contains(ManagerIndex))
                {
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI oMgr = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    for (int i=0;i<arrUsers.Count;i++)
                    {
                        long Account = (long)arrUsers[i];
                        ulong uAcc = (ulong)Account;
                        MetaQuotes.MT5CommonAPI.CIMTAccount oUsr = oMgr.UserCreateAccount();
                        MetaQuotes.MT5CommonAPI.MTRetCode oUsrRet = oMgr.UserAccountRequest(uAcc, oUsr);
                        if (oUsrRet == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                        {
                            StructNxLib.MQ_ACCOUNT_INFO oMQUsr = new MQ_ACCOUNT_INFO();
                            oMQUsr.MT4Accont = Account;
                            oMQUsr.Balance = oUsr.Balance();
                            // An account with a zero balance is left out entirely, so the result
                            // can be shorter than the number of successful requests.
                            if (oMQUsr.Balance != 0)
                            {
                                oMQUsr.Equity = oUsr.Equity();
                                oMQUsr.Margin = oUsr.Margin();
                                oMQUsr.FreeMargin = oUsr.MarginFree();
                                oMQUsr.Credit = oUsr.Credit();
                                oMQUsr.Margin_Level = oUsr.MarginLevel();
                                oMQUsrs.Add(oMQUsr);
                            }
                        }
                        else
                            oLogMsg.logMsg("GET_ACCOUNT_INFO: Failed to fetch " + oUsrRet.ToString()  + " " + Account.ToString(), LogItemSeverity.ERROR);
                    }
                }
            }
            catch (Exception e)
            {
                oLogMsg.logMsg("GET_BULK_ACCOUNT_INFO " + e.Message.ToString(), LogItemSeverity.ERROR);
            }
            return oMQUsrs;
        }
        /// <summary>
        /// By default the result has MT4Accont 0 and an empty ERR_MSG. MT4Accont holds the login
        /// only after a successful request, so callers can test it. An unknown manager index keeps
        /// the defaults with no message. A failed request fills ERR_MSG and logs the code.
        /// </summary>
        public StructNxLib.MQ_ACCOUNT_INFO GET_ACCOUNT_INFO(long Account, int ManagerIndex)
        {
            StructNxLib.MQ_ACCOUNT_INFO oMQUsr = new MQ_ACCOUNT_INFO();
            try
            {
                oMQUsr.ERR_MSG = "";
                oMQUsr.MT4Accont = 0;
                if (htConnection_Object.Contains(ManagerIndex))
                {
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI oMgr = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    MetaQuotes.MT5CommonAPI.CIMTAccount oUsr = oMgr.UserCreateAccount();
                    MetaQuotes.MT5CommonAPI.MTRetCode oUsrRet = oMgr.UserAccountRequest((ulong)Account, oUsr);
                    if (oUsrRet == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                    {
                        oMQUsr.MT4Accont = Account;
                        oMQUsr.Balance = oUsr.Balance();
                        oMQUsr.Equity = oUsr.Equity();
                        oMQUsr.Margin = oUsr.Margin();
                        oMQUsr.FreeMargin = oUsr.MarginFree();
                        oMQUsr.Credit = oUsr.Credit();
                        oMQUsr.Margin_Level = oUsr.MarginLevel();
                    }
                    else
                    {
                        oMQUsr.ERR_MSG = "Failed to get account information " + oUsrRet.ToString();
                        oLogMsg.logMsg("GET_ACCOUNT_INFO: Failed to fetch " + oUsrRet.ToString(), LogItemSeverity.ERROR);
                    }
                }
            }
            catch (Exception)
            {
                oLogMsg.logMsg("GET_ACCOUNT_INFO: Failed to fetch Account info ", LogItemSeverity.ERROR);
            }
            return oMQUsr;
        }
        /// <summary>
        /// Requests both the user and the account record, but only the user request's code decides
        /// success. The account fields are read from oAcc whatever oAccRet was. On any failure,
        /// First stays an empty string and the other fields keep their defaults.
        /// </summary>
        public MT_USER_INFO GET_USER_INFO(long MT4Account, int ManagerIndex)
        {
            MT_USER_INFO oUsrInfo = new MT_USER_INFO();
            oUsrInfo.First = "";
            try
            {
                if (htConnection_Object.Contains(ManagerIndex))
                {
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI oMgr = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    MetaQuotes.MT5CommonAPI.CIMTUser oUsr = oMgr.UserCreate();
                    // Convert.ToUInt64 throws on a negative login. The catch below logs this and
                    // returns the defaults.
                    MetaQuotes.MT5CommonAPI.MTRetCode oUsrRet = oMgr.UserRequest(Convert.ToUInt64(MT4Account), oUsr);

                    MetaQuotes.MT5CommonAPI.CIMTAccount oAcc = oMgr.UserCreateAccount();
                    MetaQuotes.MT5CommonAPI.MTRetCode oAccRet = oMgr.UserAccountRequest(Convert.ToUInt64(MT4Account), oAcc);
                    if (oUsrRet == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                    {
                        oUsrInfo.First = oUsr.FirstName();
                        oUsrInfo.Last = oUsr.LastName();
                        oUsrInfo.EmailID = oUsr.EMail();
                        oUsrInfo.Phone = oUsr.Phone();
                        oUsrInfo.Address = oUsr.Address();
                        oUsrInfo.City = oUsr.City();
                        oUsrInfo.ZipCode = oUsr.ZIPCode();
                        oUsrInfo.State = oUsr.State();
                        oUsrInfo.Balance = oAcc.Balance();
                        oUsrInfo.Equity = oAcc.Equity();
                        oUsrInfo.Margin = oAcc.Margin();
                        oUsrInfo.Marginfree = oAcc.MarginFree();
                        oUsrInfo.Marginlevel = oAcc.MarginLevel();
                        oUsrInfo.Credit = oAcc.Credit();

                        oUsrInfo.MT4Account = MT4Account;

                        // Maps exact Rights values to the two flags. 355, 353 and 257 enable both.
                        // 4 disables both. 352 enables trading only. 359 and 357 enable the
                        // account only. Any other value leaves both flags at their defaults.
                        int iRights = (int)oUsr.Rights();
                        if (iRights == 355 | iRights == 353 | iRights == 257)
                        {
                            oUsrInfo.oEnable = StructNxLib.ENABLE_DISABLE.Enable;
                            oUsrInfo.oEnableTrade = StructNxLib.ENABLE_DISABLE.Enable;
                        }
                        if (iRights == 4)
                        {
                            oUsrInfo.oEnable = StructNxLib.ENABLE_DISABLE.Disable;
                            oUsrInfo.oEnableTrade = StructNxLib.ENABLE_DISABLE.Disable;
                        }
                        if (iRights == 352)
                        {
                            oUsrInfo.oEnable = StructNxLib.ENABLE_DISABLE.Disable;
                            oUsrInfo.oEnableTrade = StructNxLib.ENABLE_DISABLE.Enable;
                        }
                        if (iRights == 359 | iRights == 357)
                        {
                            oUsrInfo.oEnable = StructNxLib.ENABLE_DISABLE.Enable;
                            oUsrInfo.oEnableTrade = StructNxLib.ENABLE_DISABLE.Disable;
                        }
                        oUsrInfo.Country = oUsr.Country();

                        oUsrInfo.Comment = oUsr.Comment();
                        oUsrInfo.Commission = oUsr.CommissionDaily();
                        oUsrInfo.GroupName = oUsr.Group();
                        // MT4Account is set again from the login the server returned, replacing
                        // the requested value stored above.
                        oUsrInfo.MT4Account = Convert.ToInt64(oUsr.Login());

                        oUsrInfo.Agent_Code = Convert.ToInt64(oUsr.Agent());
                        oUsrInfo.Leverage = Convert.ToInt32(oUsr.Leverage());

                        // Timestamp keeps the raw registration seconds as a double, next to
                        // Timestamp_Str, which is that count added to dtConstant.
                        long timestamp = oUsr.Registration();
                        DateTime dt = this.dtConstant.AddSeconds(Convert.ToDouble(timestamp));
                        oUsrInfo.Timestamp_Str = dt.ToString("yyyy.MM.dd HH:mm:ss.fff");
                        oUsrInfo.Timestamp = Convert.ToDouble(timestamp);
                    }
                    else
                        oLogMsg.logMsg("GET_USER_INFO: " + oUsrRet.ToString() + " " + MT4Account.ToString(), LogItemSeverity.ERROR);
                }
                else
                {
                    oLogMsg.logMsg("GET_USER_INFO: Invalid Manager Index ", LogItemSeverity.ERROR);
                }
            }
            catch (Exception)
            {
                oLogMsg.logMsg("GET_USER_INFO: Failed to fetch User info ", LogItemSeverity.ERROR);
            }
            return oUsrInfo;
        }
        /// <summary>
        /// Writes the symbol paths of the group named in strGroup to the console only; the account
        /// parameter is not used. A missing manager index is cast from null, and the next call then
        /// fails and is silently caught.
        /// </summary>
        public void GET_SYMBOL_BY_USER(int ManagerIndex, Int64 account)
        {
            try
            {
                MetaQuotes.MT5ManagerAPI.CIMTManagerAPI oMgr = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];
                String strGroup = "IB_Demo_PL";
                {
                    var groupObj = oMgr.GroupCreate();
                    var groupRes = oMgr.GroupRequest(strGroup, groupObj);
                    if (groupRes == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                    {
                        uint cnt = groupObj.SymbolTotal();
                        // Walks group symbol entries by index from 0 up to SymbolTotal. An entry
                        // whose SymbolNext fails is skipped without output.
                        for (uint i = 0; i < cnt; i++)
                        {
                            var groupSymbolObj = oMgr.GroupSymbolCreate();
                            var gsRet = groupObj.SymbolNext(i, groupSymbolObj);
                            if (gsRet == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                            {
                                Console.WriteLine(groupSymbolObj.Path());
                            }
                        }
                    }

                }
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Lists every online session the manager reports, adding name, group, location, balance
        /// and equity through UserGet and UserAccountGet. A session whose user lookup fails is left
        /// out. A failed account lookup still adds the session, with balance and equity at their
        /// defaults. Only ManagerIndex is read from oParam.
        /// </summary>
        public List<StructNxLib.MT_ONLINE_USERS> GET_ONLINE_USERS(StructNxLib.MQ_MGR_DATA_REQ_BY_ID oParam)
        {
            List<StructNxLib.MT_ONLINE_USERS> oOnlineUsers = new List<StructNxLib.MT_ONLINE_USERS>();
            try
            {
                if (htConnection_Object.ContainsKey(oParam.ManagerIndex))
                {
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI oMgr = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[oParam.ManagerIndex];

                    uint uOnlineCnt = oMgr.OnlineTotal();
                    // The count is read once before the loop. Entries are indexed from 0, and any
                    // entry whose OnlineNext fails is skipped.
                    for (uint u = 0; u < uOnlineCnt; u++)
                    {
                        MetaQuotes.MT5CommonAPI.CIMTOnline oOnline = oMgr.OnlineCreate();
                        MetaQuotes.MT5CommonAPI.MTRetCode oRes = oMgr.OnlineNext(u, oOnline);

                        if (oRes == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                        {
                            StructNxLib.MT_ONLINE_USERS oUser = new MT_ONLINE_USERS();
                            oUser.AC = (long)oOnline.Login();
                            oUser.Ip = oOnline.Address();

                            var oUsr = oMgr.UserCreate();
                            MetaQuotes.MT5CommonAPI.MTRetCode oRetCode = oMgr.UserGet((ulong)oUser.AC, oUsr);
                            if (oRetCode == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                            {
                                
                                // NM is the first and last name joined by one space, so an empty
                                // first name leaves a leading space.
                                oUser.NM = oUsr.FirstName();
                                string LastName = oUsr.LastName();
                                oUser.NM = oUser.NM + " " + LastName;
                                oUser.GP = oUsr.Group();
                                oUser.Ct = oUsr.City();
                                oUser.CY = oUsr.Country();

                                var oAcc = oMgr.UserCreateAccount();
                                MetaQuotes.MT5CommonAPI.MTRetCode oRetCodeAcc = oMgr.UserAccountGet((ulong)oUser.AC, oAcc);
                                if (oRetCodeAcc == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                                {
                                    oUser.Bl = oAcc.Balance();
                                    oUser.Eq = oAcc.Equity();                                
                                }
                                oOnlineUsers.Add(oUser);
                            }
                        }                        
                    }
                }
            }
            catch (Exception e)
            {
                oLogMsg.logMsg("GET_ONLINE_USERS: " + e.Message.ToString(), LogItemSeverity.ERROR);
            }
            return oOnlineUsers;
        }
        /// <summary>
        /// Fetches every account in the group with one array request, then makes one user request
        /// per account. Only accounts whose user request succeeds are returned. A failed group
        /// request returns an empty list. Any exception is swallowed without a log line, and the
        /// list built so far is returned.
        /// </summary>
        public List<StructNxLib.MT_USERS> GET_USERS_BYGRP_1(string Group, int ManagerIndex)
        {
            List<StructNxLib.MT_USERS> oUsers = new List<MT_USERS>();
            try
            {
                oLogMsg.logMsg("GET_USERS_BYGRP: " + Group, LogItemSeverity.ERROR);
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI oMgr = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    MetaQuotes.MT5CommonAPI.CIMTAccountArray oAccounts = oMgr.UserCreateAccountArray();
                    MetaQuotes.MT5CommonAPI.MTRetCode oRetCode = oMgr.UserAccountRequestArray(Group, oAccounts);
                    if (oRetCode == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                    {
                        MetaQuotes.MT5CommonAPI.CIMTAccount[] oList = oAccounts.ToArray();
                        oLogMsg.logMsg("GET_USERS_BYGRP Count: " + oList.Length.ToString(), LogItemSeverity.ERROR);
                        for (int u = 0; u < oList.Length; u++)
                        {
                            MetaQuotes.MT5CommonAPI.CIMTAccount oAccount = oList[u];                            
                            StructNxLib.MT_USERS oUser = new StructNxLib.MT_USERS();
                            oUser.AC = (long)oAccount.Login();
                            oUser.AB = oAccount.Balance();
                            oUser.AE = oAccount.Equity();
                            // Leverage comes from the account record's margin leverage, cast to
                            // int.
                            oUser.LV = (int)oAccount.MarginLeverage();

                            MetaQuotes.MT5CommonAPI.CIMTUser oUs = oMgr.UserCreate();
                            var oRetcodes = oMgr.UserRequest(oAccount.Login(), oUs);
                            if (oRetcodes == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                            {
                                oUser.NF = oUs.Name();

                                oUser.LA = oUs.LastName();
                                oUser.E = oUs.EMail();
                                oUser.P = oUs.Phone();
                                oUser.A = oUs.Address();
                                oUser.C = oUs.City();
                                oUser.Z = oUs.ZIPCode();
                                oUser.S = oUs.State();
                                oUser.CY = oUs.Country();
                                oUser.ACo = oUs.CommissionDaily();
                                oUser.GP = oUs.Group();

                                // Re is dtConstant plus the registration seconds, formatted with
                                // milliseconds. In this method, LA holds the last name.
                                long lt = (int)oUs.Registration();
                                DateTime dtUser = this.dtConstant.AddSeconds(Convert.ToDouble(lt));
                                oUser.Re = dtUser.ToString("yyyy.MM.dd HH:mm:ss.fff");
                                oUsers.Add(oUser);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return oUsers;
        }
        /// <summary>
        /// Copies one MT_EXPOSURE per exposure entry the manager reports, indexing from 0 up to a
        /// count read once. Entries whose ExposureNext fails are skipped. On an exception the
        /// message is logged and the partial list is returned.
        /// </summary>
        public List<StructNxLib.MT_EXPOSURE> GET_USER_EXPOSURE(int ManagerIndex)
        {
            List<StructNxLib.MT_EXPOSURE> oExpUsers = new List<StructNxLib.MT_EXPOSURE>();
            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI oMgr = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    uint uExpCnt = oMgr.ExposureTotal();
                    for (uint u = 0; u < uExpCnt; u++)
                    {
                        MetaQuotes.MT5CommonAPI.CIMTExposure oExp = oMgr.ExposureCreate();
                        MetaQuotes.MT5CommonAPI.MTRetCode oRes = oMgr.ExposureNext(u, oExp);
                        if (oRes == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                        {
                            StructNxLib.MT_EXPOSURE oExpUser = new MT_EXPOSURE();
                            oExpUser.Vol = oExp.VolumeCoverage();
                            oExpUser.Rate = oExp.PriceRate();
                            oExpUser.Net = oExp.VolumeNet();
                            oExpUser.VolClnt = oExp.VolumeClients();
                            oExpUser.Symbol = oExp.Symbol();
                            oExpUsers.Add(oExpUser);
                        }
                    }
                }
            }
            catch (Exception oe)
            {
                oLogMsg.logMsg("GET_USER_EXPOSURE: " + oe.Message.ToString(), LogItemSeverity.ERROR);
            }
            return oExpUsers;
        }
        /// <summary>
        /// Builds a brief user record from UserGet, then adds amounts from UserAccountRequest. A
        /// missing user leaves the record at its defaults and logs the code. Convert.ToInt64 rounds
        /// amounts to whole numbers, with halves going to the even neighbour: 10.5 becomes 10 and
        /// 11.5 becomes 12. FPl keeps the floating value as returned.
        /// </summary>
        public MT_USERS GET_USER_BRF(long Account, int ManagerIndex)
        {
            MT_USERS oUser = new MT_USERS();
            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI oMgr = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex]; 
                    {
                        MetaQuotes.MT5CommonAPI.CIMTUser oUsr = oMgr.UserCreate();
                        MetaQuotes.MT5CommonAPI.MTRetCode oUsrRet = oMgr.UserGet(Convert.ToUInt64(Account), oUsr);
                        if (oUsrRet == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                        {
                            oUser.NF = oUsr.FirstName() + " " + oUsr.LastName();
                            oUser.E = oUsr.EMail();
                            oUser.P = oUsr.Phone();
                            oUser.A = oUsr.Address();
                            oUser.C = oUsr.City();
                            oUser.Z = oUsr.ZIPCode();
                            oUser.S = oUsr.State();
                            oUser.CY = oUsr.Country();
                            oUser.Com = oUsr.Company();
                            oUser.ACo = oUsr.CommissionDaily();
                            oUser.GP = oUsr.Group();

                            oUser.AC = (long)oUsr.Login();

                            // Registration and last access are turned into int seconds before
                            // being added to dtConstant. In this method, LA holds the last-access
                            // text rather than a name.
                            long lt = Convert.ToInt32(oUsr.Registration());
                            DateTime dtUser = this.dtConstant.AddSeconds(Convert.ToDouble(lt));
                            oUser.Re = dtUser.ToString("yyyy.MM.dd HH:mm:ss.fff");

                            long llt = Convert.ToInt32(oUsr.LastAccess());
                            DateTime dtLastUser = this.dtConstant.AddSeconds(Convert.ToDouble(llt));
                            oUser.LA = dtLastUser.ToString("yyyy.MM.dd HH:mm:ss.fff");
                            oUser.LIP = oUsr.LastIP();

                            // Com was first set from Company() and is now overwritten by
                            // Comment(), so it ends up holding the comment. CM keeps the company.
                            oUser.CM = oUsr.Company();
                            oUser.Com = oUsr.Comment();

                            // Only 355, 4 and 359 are mapped here. Any other Rights value,
                            // including 352, leaves oEA and oET at their defaults.
                            int iRights = (int)oUsr.Rights();
                            if (iRights == 355)
                            {
                                oUser.oEA = StructNxLib.ENABLE_DISABLE.Enable;
                                oUser.oET = StructNxLib.ENABLE_DISABLE.Enable;
                            }
                            if (iRights == 4)
                            {
                                oUser.oEA = StructNxLib.ENABLE_DISABLE.Disable;
                                oUser.oET = StructNxLib.ENABLE_DISABLE.Disable;
                            }
                            if (iRights == 359)
                            {
                                oUser.oEA = StructNxLib.ENABLE_DISABLE.Enable;
                                oUser.oET = StructNxLib.ENABLE_DISABLE.Disable;
                            }

                            var oAcc = oMgr.UserCreateAccount();
                            MetaQuotes.MT5CommonAPI.MTRetCode oAccRet = oMgr.UserAccountRequest(Convert.ToUInt64(oUser.AC), oAcc);
                            if (oAccRet == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                            {
                                oUser.AE = Convert.ToInt64(oAcc.Equity());
                                oUser.AB = Convert.ToInt64(oAcc.Balance());
                                oUser.LV = Convert.ToInt32(oAcc.MarginLeverage());
                                oUser.AMf = Convert.ToInt64(oAcc.MarginFree());
                                oUser.AM = Convert.ToInt64(oAcc.Margin());
                                oUser.ACr = Convert.ToInt64(oAcc.Credit());
                                oUser.FPl = oAcc.Floating();
                            }                            
                        }
                        else
                        {
                            oLogMsg.logMsg("GET_ALL_USERS: Error no user found - " + oUsrRet.ToString(), LogItemSeverity.ERROR);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // On any exception, the manager info stored for this index is passed to
                // INITIAL_ADD_MANAGER to rebuild the connection. A positive Result counts as
                // reconnected. The record returned can be partly filled.
                if (htMgrIndex_Manager_Index.Contains(ManagerIndex))
                {
                    StructNxLib.MT_MANAGER_INFO oMngr = (StructNxLib.MT_MANAGER_INFO)htMgrIndex_Manager_Index[ManagerIndex];
                    StructNxLib.Ret_INT oResRe = INITIAL_ADD_MANAGER(oMngr);
                    if (oResRe.Result > 0)
                        oLogMsg.logMsg("GET_USERS_BYGRP: Reconnected exception ", LogItemSeverity.ERROR);
                    else
                        oLogMsg.logMsg("GET_USERS_BYGRP: Failed to reconnect exception", LogItemSeverity.ERROR);
                }
            }
            return oUser;
        }
        /// <summary>
        /// Loads the user, overwrites name, leverage, address and contact fields from oUser, sets
        /// Rights from the two flags and writes the record back. Result is true only when
        /// UserUpdate succeeds. A null oUser, an unknown MI or a failed UserRequest returns false
        /// with no message.
        /// </summary>
        public StructNxLib.Ret_BOOL EDIT_USER_FINO(MT_USER_EDIT oUser)
        {
            StructNxLib.Ret_BOOL oResult = new Ret_BOOL();
            oResult.Result = false;
            try
            {
                oLogMsg.logMsg("EDIT_USER_INFO In function ", LogItemSeverity.INFORM);
                if (oUser != null)
                {
                    int MIndex = oUser.MI;
                    if (htConnection_Object.ContainsKey(MIndex))
                    {
                        MetaQuotes.MT5ManagerAPI.CIMTManagerAPI oMgr = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[MIndex];

                        MetaQuotes.MT5CommonAPI.CIMTUser oUsrs = oMgr.UserCreate();
                        MetaQuotes.MT5CommonAPI.MTRetCode oRet = oMgr.UserRequest((ulong)oUser.AC, oUsrs);
                        if (oRet == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                        {                       
                            oUsrs.FirstName(oUser.NF);
                            oUsrs.LastName(oUser.NL);                            
                            oUsrs.Leverage((uint)oUser.LV);                            
                            oUsrs.Address(oUser.A);                            
                            oUsrs.City(oUser.C);                            
                            oUsrs.State(oUser.S);
                            oUsrs.ZIPCode(oUser.Z);                            
                            oUsrs.EMail(oUser.E);                            
                            oUsrs.Phone(oUser.P);                            
                            oUsrs.Country(oUser.CY);

                            // Each flag pair is written as a raw Rights value that GET_USER_INFO
                            // maps back: both enabled gives 355, both disabled 4, account only
                            // 359, trading only 352. If either flag holds neither value, Rights
                            // keeps the value loaded from the server.
                            if (oUser.oEA == StructNxLib.ENABLE_DISABLE.Enable && oUser.oET == StructNxLib.ENABLE_DISABLE.Enable)
                            {
                                var oUsrRight = (MetaQuotes.MT5CommonAPI.CIMTUser.EnUsersRights)(ulong)355;
                                oUsrs.Rights(oUsrRight);
                            }
                            if (oUser.oEA == StructNxLib.ENABLE_DISABLE.Disable && oUser.oET == StructNxLib.ENABLE_DISABLE.Disable)
                            {
                                var oUsrRights = (MetaQuotes.MT5CommonAPI.CIMTUser.EnUsersRights)(ulong)4;
                                oUsrs.Rights(oUsrRights);
                            }
                            if (oUser.oEA == StructNxLib.ENABLE_DISABLE.Enable && oUser.oET == StructNxLib.ENABLE_DISABLE.Disable)
                            {
                                var oUsrRight = (MetaQuotes.MT5CommonAPI.CIMTUser.EnUsersRights)(ulong)359;
                                oUsrs.Rights(oUsrRight);
                            }
                            if (oUser.oEA == StructNxLib.ENABLE_DISABLE.Disable && oUser.oET == StructNxLib.ENABLE_DISABLE.Enable)
                            {
                                var oUsrRight = (MetaQuotes.MT5CommonAPI.CIMTUser.EnUsersRights)(ulong)352;
                                oUsrs.Rights(oUsrRight);
                            }

                            // The setters above only change the local oUsrs. UserUpdate submits
                            // the whole record, and its return code alone sets Result and
                            // MSG_USER.
                            var oUsrUpdt = oMgr.UserUpdate(oUsrs);
                            if (oUsrUpdt == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                            {
                                oResult.Result = true;
                                oResult.MSG_USER = "User updated successfully ";
                            }
                            else
                            {
                                oResult.Result = false;
                                oResult.MSG_USER = "Failed to update user";
                            }                           
                        }
                    }
                }
            }
            catch (Exception e)
            {
                oLogMsg.logMsg("EDIT_USER_FINO: " + e.Message.ToString(), LogItemSeverity.ERROR);
            }
            return oResult;
        }
        
        /// <summary>
        /// Returns the class-level oAccSnap as it stands and ignores ManagerIndex.
        /// VALIDATE_RULES_PF_USER_ALL builds a local snapshot of the same name and does not store
        /// it in that field.
        /// </summary>
        public StructNxLib.MT_USER_ACC_SNAP GET_VALIDATED_RULES_PF_USERS(int ManagerIndex)
        {
            return oAccSnap;
        }
        /// <summary>
        /// Result is true only if the connection reports a server time above zero. A zero or
        /// negative time, or a throw, sets ERR_DEV. An unknown index returns false with no message.
        /// </summary>
        public StructNxLib.Ret_BOOL VERIFY_MT_CONNECT(int ManagerIndex)
        {
            StructNxLib.Ret_BOOL oRes = new Ret_BOOL();
            oRes.Result = false;
            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI oMgr = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    long TimeServer = oMgr.TimeServer();
                    if (TimeServer > 0)
                        oRes.Result = true;
                    else
                        oRes.ERR_DEV = "Manager got disconnected ";
                }
            }
            catch (Exception)
            {
                oRes.ERR_DEV = "Manager got disconnected ";
            }
            return oRes;
        }
        /// <summary>
        /// Builds one entry for every login in the class-level arrUsers, with equity and balance
        /// truncated to whole numbers. A failed request still adds the login, with 0 values. Any
        /// exception is logged, empties the snapshot and triggers the same reconnect used in
        /// GET_USER_BRF.
        /// </summary>
        public StructNxLib.MT_USER_ACC_SNAP VALIDATE_RULES_PF_USER_ALL(int ManagerIndex)
        {
            StructNxLib.MT_USER_ACC_SNAP oAccSnap = new MT_USER_ACC_SNAP();
            oAccSnap.lstAcc = new List<MT_USER_ACC>();
            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI oMgr = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    // Each element of arrUsers is unboxed as long. An element of any other type
                    // throws, which empties the snapshot built so far.
                    for (int i = 0; i < arrUsers.Count; i++)
                    {
                        long Acc = (long)arrUsers[i];
                        StructNxLib.MT_USER_ACC oAccount = new MT_USER_ACC();
                        oAccount.AC = Acc;
                        {
                            var oAcc = oMgr.UserCreateAccount();
                            MetaQuotes.MT5CommonAPI.MTRetCode oAccRet = oMgr.UserAccountRequest((ulong)oAccount.AC, oAcc);
                            if (oAccRet == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                            {
                                // The casts truncate toward zero: equity 99.9 becomes 99, and a
                                // balance of -5.7 becomes -5.
                                oAccount.AE = (long)oAcc.Equity();
                                oAccount.AB = (long)oAcc.Balance();
                            }
                        }
                        oAccSnap.lstAcc.Add(oAccount);
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("VALIDATE_RULES_PF_USER_ALL " + ex.Message.ToString(), LogItemSeverity.ERROR);
                oAccSnap.lstAcc.Clear();
                if (htMgrIndex_Manager_Index.Contains(ManagerIndex))
                {
                    StructNxLib.MT_MANAGER_INFO oMngr = (StructNxLib.MT_MANAGER_INFO)htMgrIndex_Manager_Index[ManagerIndex];
                    StructNxLib.Ret_INT oResRe = INITIAL_ADD_MANAGER(oMngr);
                    if (oResRe.Result > 0)
                        oLogMsg.logMsg("GET_USERS_BYGRP: Reconnected exception ", LogItemSeverity.ERROR);
                    else
                        oLogMsg.logMsg("GET_USERS_BYGRP: Failed to reconnect exception", LogItemSeverity.ERROR);
                }               
            }
            return oAccSnap;
        }
    }
}
