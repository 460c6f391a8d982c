/*
 * Builds lists and snapshots of MT5 trading accounts and users for the callers of the
 * MT5ManagerAPI class. Methods that need a manager connection look it up by ManagerIndex in
 * htConnection_Object, while group data comes from the shared m_Admin connection. Only MT_RET_OK
 * replies fill fields. Accounts come from a caller's hashtable, the class member arrUsers, a
 * request's group list, a manager's configured groups or every server group. On an exception most
 * methods log, empty their result and try to re-add the manager with the MT_MANAGER_INFO stored in
 * htMgrIndex_Manager_Index, while GET_ADM_GROUPS_ALL only logs.
 */
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using System;
using System.Collections;
using System.Collections.Generic;
using StructNxLib;

namespace MT5ManagerAPI
{
    public partial class MT5ManagerAPI
    {
        /// <summary>
        /// Builds an equity and balance snapshot for the accounts keyed in ht_Acc_User and reports
        /// through Index how many of them have equity at or below zero. Keys must be boxed Int64
        /// and values strings or null, because the unboxing casts below throw otherwise and control
        /// lands in the catch. If the connection is missing or the table is empty, Index keeps the
        /// value the caller passed in.
        /// </summary>
        public MT_USER_ACC_SNAP VALIDATE_RULES_PF_USERS_L(Hashtable ht_Acc_User, int ManagerIndex, ref int Index)
        {
            // The list is created before the try, so every return path hands back a non-null list,
            // even after the catch clears it.
            MT_USER_ACC_SNAP oSnapData = new MT_USER_ACC_SNAP();
            oSnapData.lstAcc = new List<MT_USER_ACC>();

            try
            {
                // Only accounts whose account request succeeded are counted. An account the server
                // rejects is still added to the snapshot but never counted.
                int iCount = 0; 
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI m_Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    foreach (DictionaryEntry entry in ht_Acc_User)
                    {
                        // Unboxing needs the exact boxed type, so a boxed int key makes this cast
                        // throw InvalidCastException.
                        Int64 Account = (Int64)entry.Key;
                        string sLbl = (string)entry.Value;

                        MT_USER_ACC acc = new MT_USER_ACC();
                        acc.AC = Account;
                        acc.Ft = sLbl;

                        // A fresh account object per login keeps one request's values from
                        // carrying into the next entry.
                        CIMTAccount oAcc = m_Manager.UserCreateAccount();
                        MTRetCode Ret_Acc = m_Manager.UserAccountRequest((ulong)acc.AC, oAcc);
                        if (Ret_Acc == MTRetCode.MT_RET_OK)
                        {
                            // The cast truncates toward zero, so equity 0.99 becomes 0 and -0.4
                            // also becomes 0. Both are counted below, and only equity of 1 or more
                            // escapes the count.
                            acc.AE = (Int64)oAcc.Equity();
                            acc.AB = (Int64)oAcc.Balance();
                            if (acc.AE <= 0)
                                iCount++;
                        }

                        oSnapData.lstAcc.Add(acc);
                        // Index is rewritten on every pass, so it holds the running count. If an
                        // exception stops the loop, the caller keeps the count reached so far.
                        Index = iCount;                        
                    }
                }
                else
                {
                    // A missing connection only prints to the console. The empty snapshot is
                    // returned without a reconnect attempt.
                    Console.WriteLine("No connection " );
                }                
            }
            catch (Exception ex)
            {
                // Any exception in the loop is logged and treated as a lost connection: the manager
                // is re-added from its stored info. The partly filled snapshot is emptied, and the
                // reconnect messages carry another method's name.
                oLogMsg.logMsg("VALIDATE_RULES_PF_USERS_L " + ex.Message.ToString(), LogItemSeverity.Error);
                oSnapData.lstAcc.Clear();
                if (htMgrIndex_Manager_Index.Contains(ManagerIndex))
                {
                    MT_MANAGER_INFO Manager_Info = (MT_MANAGER_INFO)htMgrIndex_Manager_Index[ManagerIndex];

                    Ret_INT retInt_Conn = INITIAL_ADD_MANAGER(Manager_Info);
                    if (retInt_Conn.Result > 0)
                        oLogMsg.logMsg("GET_USERS_BYGRP: Reconnected exception ", LogItemSeverity.Critical);
                    else
                        oLogMsg.logMsg("GET_USERS_BYGRP: Failed to reconnect exception", LogItemSeverity.Critical);
                }
            }
            return oSnapData;
        }

        /// <summary>
        /// Builds the same snapshot as VALIDATE_RULES_PF_USERS_L, but for the logins held in the
        /// class member arrUsers, with no label and no count. The methods below declare a local
        /// with the same name, which hides the member there. Elements must be boxed Int64 for the
        /// cast below.
        /// </summary>
        public MT_USER_ACC_SNAP VALIDATE_RULES_PF_USERS(int ManagerIndex)
        {
            MT_USER_ACC_SNAP oSnapData = new MT_USER_ACC_SNAP();
            oSnapData.lstAcc = new List<MT_USER_ACC>();

            try
            {                
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI m_Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];                   

                    for (int i = 0; i < arrUsers.Count; i++)
                    {
                        Int64 Account = (Int64)arrUsers[i];

                        MT_USER_ACC acc = new MT_USER_ACC();
                        acc.AC = Account;

                        CIMTAccount oAcc = m_Manager.UserCreateAccount();
                        MTRetCode Ret_Acc = m_Manager.UserAccountRequest((ulong)acc.AC, oAcc);
                        // A failed request leaves AE and AB unset, but the account is still added
                        // with its login.
                        if (Ret_Acc == MTRetCode.MT_RET_OK)
                        {
                            acc.AE = (Int64)oAcc.Equity();
                            acc.AB = (Int64)oAcc.Balance();
                        }

                        oSnapData.lstAcc.Add(acc);
                    }
                }                 
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("VALIDATE_RULES_PF_USERS " + ex.Message.ToString(), LogItemSeverity.Error);
                // Clearing returns an empty snapshot rather than a partial one. After that the
                // manager is re-added from its stored MT_MANAGER_INFO.
                oSnapData.lstAcc.Clear();
                if (htMgrIndex_Manager_Index.Contains(ManagerIndex))
                {
                    MT_MANAGER_INFO Manager_Info = (MT_MANAGER_INFO)htMgrIndex_Manager_Index[ManagerIndex];

                    Ret_INT retInt_Conn = INITIAL_ADD_MANAGER(Manager_Info);
                    if (retInt_Conn.Result > 0)
                        oLogMsg.logMsg("GET_USERS_BYGRP: Reconnected exception ", LogItemSeverity.Critical);
                    else
                        oLogMsg.logMsg("GET_USERS_BYGRP: Failed to reconnect exception", LogItemSeverity.Critical);
                }
            }
                return oSnapData;
        }

        /// <summary>
        /// Lists users with their account figures for the groups named in oReq.lstGrp, read through
        /// the connection at oReq.ManagerIndex. Groups are first checked on m_Admin, so a name the
        /// admin side does not know is dropped silently. A null list yields an empty result.
        /// </summary>
        public List<MT_USERS> GET_MGR_USERS(MQ_MGR_USERs_REQ oReq)
        {
            List<MT_USERS> arrUsers = new List<MT_USERS>();
            int ManagerIndex = oReq.ManagerIndex;
            try
            {
                ArrayList arrGrp = new ArrayList();

                //Check for possible errors that the specified groups may be invalid
                CIMTConGroup oGrp = m_Admin.GroupCreate();
                if (oReq.lstGrp != null)
                {
                    for (int i = 0; i < oReq.lstGrp.Count; i++)
                    {
                        string sGrp = oReq.lstGrp[i];

                        MTRetCode rGrpCode = m_Admin.GroupGet(sGrp, oGrp);
                        if (rGrpCode == MTRetCode.MT_RET_OK)
                        {
                            // Duplicate names are skipped while first-seen order is kept. For
                            // example, ["A","B","A"] gives ["A","B"], so a repeated group does not
                            // list its users twice.
                            if (!arrGrp.Contains(sGrp))
                                arrGrp.Add(sGrp);
                        }
                    }
                }

                // Group checks run before the connection lookup, so with no connection the admin
                // lookups still happen and an empty list is returned.
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI m_Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    for (int i = 0; i < arrGrp.Count; i++)
                    {
                        string sGrp = (string)arrGrp[i];

                        CIMTUserArray oArrUsers = m_Manager.UserCreateArray();
                        // Each group is fetched separately. A failure is logged and the loop goes
                        // on, so the result can hold some groups and miss others.
                        MTRetCode Ret_Users = m_Manager.UserRequestArray(sGrp, oArrUsers);
                        if (Ret_Users == MTRetCode.MT_RET_OK)
                        {
                            CIMTUser[] oArrUser = oArrUsers.ToArray();
                            for (int u = 0; u < oArrUser.Length; u++)
                            {
                                CIMTUser oUser = oArrUser[u];

                                MT_USERS acc = new MT_USERS();
                                // The separator is added even when a name part is empty, so "John"
                                // and "" give "John ".
                                acc.NF = oUser.FirstName() + " " + oUser.LastName();
                                acc.E = oUser.EMail();
                                acc.P = oUser.Phone();
                                acc.A = oUser.Address();
                                acc.C = oUser.City();
                                acc.Z = oUser.ZIPCode();
                                acc.S = oUser.State();
                                acc.CY = oUser.Country();
                                acc.ACo = oUser.CommissionDaily();
                                acc.GP = oUser.Group();
                                acc.AC = (Int64)oUser.Login();

                                Int64 Timestamp = oUser.Registration();
                                // Server times are treated as seconds added to dtConstant. For
                                // example, 90 gives dtConstant plus 1 minute 30 seconds.
                                DateTime Time_Loc = dtConstant.AddSeconds(Timestamp);
                                acc.Re = Time_Loc.ToString("yyyy.MM.dd HH:mm:ss.fff");

                                Int64 Timestamp_1 = oUser.LastAccess();
                                DateTime Time_Loc_1 = dtConstant.AddSeconds(Timestamp_1);
                                acc.LA = Time_Loc_1.ToString("yyyy.MM.dd HH:mm:ss.fff");


                                // The user record and the account state come from two requests. If
                                // the second fails, the user is still listed with only the profile
                                // fields filled.
                                CIMTAccount oAcc = m_Manager.UserCreateAccount();
                                MTRetCode Ret_Acc = m_Manager.UserAccountRequest((ulong)acc.AC, oAcc);
                                if (Ret_Acc == MTRetCode.MT_RET_OK)
                                {
                                    // Values are stored with their fractions here, unlike
                                    // GET_USERS_ALL, which truncates them to whole numbers first.
                                    acc.AE = oAcc.Equity();
                                    acc.AB = oAcc.Balance();
                                    acc.LV = (int)oAcc.MarginLeverage();
                                    acc.AMf = oAcc.MarginFree();
                                    acc.AM = oAcc.Margin();
                                    acc.ACr = oAcc.Credit();
                                    acc.FPl = oAcc.Floating();
                                }

                                arrUsers.Add(acc);
                            }
                        }
                        else
                        {
                            oLogMsg.logMsg("GET_ALL_USERS: Error no user found - " + Ret_Users.ToString(), LogItemSeverity.Critical);
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_MGR_USERS " + ex.Message.ToString(), LogItemSeverity.Error);
                // Clearing means a failure on any user discards the users already gathered from
                // earlier groups.
                arrUsers.Clear();
                if (htMgrIndex_Manager_Index.Contains(ManagerIndex))
                {
                    MT_MANAGER_INFO Manager_Info = (MT_MANAGER_INFO)htMgrIndex_Manager_Index[ManagerIndex];

                    Ret_INT retInt_Conn = INITIAL_ADD_MANAGER(Manager_Info);
                    if (retInt_Conn.Result > 0)
                        oLogMsg.logMsg("GET_USERS_BYGRP: Reconnected exception ", LogItemSeverity.Critical);
                    else
                        oLogMsg.logMsg("GET_USERS_BYGRP: Failed to reconnect exception", LogItemSeverity.Critical);
                }
            }
            return arrUsers;
        }

        /// <summary>
        /// Overload that takes its groups from the manager configuration of login oReq.Account
        /// instead of a caller list. If ManagerGet fails, no groups are collected and an empty list
        /// comes back with nothing logged.
        /// </summary>
        public List<MT_USERS> GET_MGR_USERS(MQ_MGR_DATA_REQ_BY_ID_MID oReq)
        {
            List<MT_USERS> arrUsers = new List<MT_USERS>();
            int ManagerIndex = oReq.ManagerIndex;
            try
            {
                ArrayList arrGrp = new ArrayList();

                CIMTConManager oMgr = m_Admin.ManagerCreate();
                MTRetCode rMgrRECode = m_Admin.ManagerGet((ulong)oReq.Account, oMgr);
                if (rMgrRECode == MTRetCode.MT_RET_OK)
                {
                    uint iTotalGrp = oMgr.GroupTotal();                    

                    // Groups are read by position from 0 to GroupTotal() minus one. Duplicates are
                    // dropped while order is kept.
                    for (uint i = 0; i< iTotalGrp; i++)
                    {
                        string sGrp = oMgr.GroupNext(i);
                        if (!arrGrp.Contains(sGrp))
                            arrGrp.Add(sGrp);
                    }
                }

                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI m_Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    for (int i = 0; i < arrGrp.Count; i++)
                    {
                        string sGrp = (string)arrGrp[i];

                        CIMTUserArray oArrUsers = m_Manager.UserCreateArray();
                        MTRetCode Ret_Users = m_Manager.UserRequestArray(sGrp, oArrUsers);
                        // The mapping below matches the other overload field for field, so a
                        // change to one output format needs the same change here.
                        if (Ret_Users == MTRetCode.MT_RET_OK)
                        {
                            CIMTUser[] oArrUser = oArrUsers.ToArray();
                            for (int u = 0; u < oArrUser.Length; u++)
                            {
                                CIMTUser oUser = oArrUser[u];

                                MT_USERS acc = new MT_USERS();
                                acc.NF = oUser.FirstName() + " " + oUser.LastName();
                                acc.E = oUser.EMail();
                                acc.P = oUser.Phone();
                                acc.A = oUser.Address();
                                acc.C = oUser.City();
                                acc.Z = oUser.ZIPCode();
                                acc.S = oUser.State();
                                acc.CY = oUser.Country();
                                acc.ACo = oUser.CommissionDaily();
                                acc.GP = oUser.Group();
                                acc.AC = (Int64)oUser.Login();

                                Int64 Timestamp = oUser.Registration();
                                DateTime Time_Loc = dtConstant.AddSeconds(Timestamp);
                                acc.Re = Time_Loc.ToString("yyyy.MM.dd HH:mm:ss.fff");

                                Int64 Timestamp_1 = oUser.LastAccess();
                                DateTime Time_Loc_1 = dtConstant.AddSeconds(Timestamp_1);
                                acc.LA = Time_Loc_1.ToString("yyyy.MM.dd HH:mm:ss.fff");


                                CIMTAccount oAcc = m_Manager.UserCreateAccount();
                                MTRetCode Ret_Acc = m_Manager.UserAccountRequest((ulong)acc.AC, oAcc);
                                if (Ret_Acc == MTRetCode.MT_RET_OK)
                                {
                                    acc.AE = oAcc.Equity();
                                    acc.AB = oAcc.Balance();
                                    acc.LV = (int)oAcc.MarginLeverage();
                                    acc.AMf = oAcc.MarginFree();
                                    acc.AM = oAcc.Margin();
                                    acc.ACr = oAcc.Credit();
                                    acc.FPl = oAcc.Floating();
                                }

                                arrUsers.Add(acc);
                            }
                        }
                        else
                        {
                            oLogMsg.logMsg("GET_ALL_USERS: Error no user found - " + Ret_Users.ToString(), LogItemSeverity.Critical);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_MGR_USERS " + ex.Message.ToString(), LogItemSeverity.Error);
                arrUsers.Clear();
                if (htMgrIndex_Manager_Index.Contains(ManagerIndex))
                {
                    MT_MANAGER_INFO Manager_Info = (MT_MANAGER_INFO)htMgrIndex_Manager_Index[ManagerIndex];

                    Ret_INT retInt_Conn = INITIAL_ADD_MANAGER(Manager_Info);
                    if (retInt_Conn.Result > 0)
                        oLogMsg.logMsg("GET_USERS_BYGRP: Reconnected exception ", LogItemSeverity.Critical);
                    else
                        oLogMsg.logMsg("GET_USERS_BYGRP: Failed to reconnect exception", LogItemSeverity.Critical);
                }
            }
            return arrUsers;
        }

        /// <summary>
        /// Lists every user on the server by walking all groups known to m_Admin and requesting
        /// each group's users on the chosen connection. A group that cannot be read by index is
        /// skipped silently. A group whose user request fails is logged and skipped.
        /// </summary>
        public List<MT_USERS> GET_USERS_ALL(int ManagerIndex)
        {
            List<MT_USERS> arrUsers = new List<MT_USERS>();

            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI m_Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    uint iTotalGRP = m_Admin.GroupTotal();

                    for (uint i = 0; i < iTotalGRP; i++)
                    {
                        // A new group object is made per index, so each GroupNext call fills its
                        // own object.
                        CIMTConGroup oGrp = m_Admin.GroupCreate();
                        MTRetCode rGrpCode = m_Admin.GroupNext(i, oGrp);
                        if (rGrpCode == MTRetCode.MT_RET_OK)
                        {
                            string sGrp = oGrp.Group();
                            CIMTUserArray oArrUsers = m_Manager.UserCreateArray();
                            MTRetCode Ret_Users = m_Manager.UserRequestArray(sGrp, oArrUsers);
                            if (Ret_Users == MTRetCode.MT_RET_OK)
                            {
                                CIMTUser[] oArrUser = oArrUsers.ToArray();
                                for (int u = 0; u < oArrUser.Length; u++)
                                {
                                    CIMTUser oUser = oArrUser[u];

                                    MT_USERS acc = new MT_USERS();
                                    acc.NF = oUser.FirstName() + " " + oUser.LastName();
                                    acc.E = oUser.EMail();
                                    acc.P = oUser.Phone();
                                    acc.A = oUser.Address();
                                    acc.C = oUser.City();
                                    acc.Z = oUser.ZIPCode();
                                    acc.S = oUser.State();
                                    acc.CY = oUser.Country();
                                    acc.ACo = oUser.CommissionDaily();
                                    acc.GP = oUser.Group();
                                    acc.AC = (Int64)oUser.Login();

                                    Int64 Timestamp = oUser.Registration();
                                    DateTime Time_Loc = dtConstant.AddSeconds(Timestamp);
                                    acc.Re = Time_Loc.ToString("yyyy.MM.dd HH:mm:ss.fff");
                                    
                                    Int64 Timestamp_1 = oUser.LastAccess();
                                    DateTime Time_Loc_1 = dtConstant.AddSeconds(Timestamp_1);
                                    acc.LA = Time_Loc_1.ToString("yyyy.MM.dd HH:mm:ss.fff");


                                    CIMTAccount oAcc = m_Manager.UserCreateAccount();
                                    MTRetCode Ret_Acc = m_Manager.UserAccountRequest((ulong)acc.AC, oAcc);
                                    if (Ret_Acc == MTRetCode.MT_RET_OK)
                                    {
                                        // Casting to Int64 truncates toward zero, so equity
                                        // 1050.75 is stored as 1050 and -20.9 as -20. Only the
                                        // floating profit below keeps its fraction.
                                        acc.AE = (Int64)oAcc.Equity();
                                        acc.AB = (Int64)oAcc.Balance();
                                        acc.LV = (int)oAcc.MarginLeverage();
                                        acc.AMf = (Int64)oAcc.MarginFree();
                                        acc.AM = (Int64)oAcc.Margin();
                                        acc.ACr = (Int64)oAcc.Credit();
                                        acc.FPl = oAcc.Floating();
                                    }

                                    arrUsers.Add(acc);
                                }
                            }
                            else
                            {
                                oLogMsg.logMsg("GET_ALL_USERS: Error no user found - " + Ret_Users.ToString(), LogItemSeverity.Critical);
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_USERS_ALL " + ex.Message.ToString(), LogItemSeverity.Error);
                // As in the other reconnecting methods, users already gathered from earlier groups
                // are discarded on any error.
                arrUsers.Clear();
                if (htMgrIndex_Manager_Index.Contains(ManagerIndex))
                {
                    MT_MANAGER_INFO Manager_Info = (MT_MANAGER_INFO)htMgrIndex_Manager_Index[ManagerIndex];

                    Ret_INT retInt_Conn = INITIAL_ADD_MANAGER(Manager_Info);
                    if (retInt_Conn.Result > 0)
                        oLogMsg.logMsg("GET_USERS_BYGRP: Reconnected exception ", LogItemSeverity.Critical);
                    else
                        oLogMsg.logMsg("GET_USERS_BYGRP: Failed to reconnect exception", LogItemSeverity.Critical);
                }
            }

            return arrUsers;
        }

        /// <summary>
        /// Reads the account states for one group in a single request, then fetches each login's
        /// user record to add the profile fields. An account enters the list only when its user
        /// request succeeds, so the output can be shorter than the group.
        /// </summary>
        public MT_USER_ALL GETUSERLIST_BYGRP(string Group, int ManagerIndex)
        {
            MT_USER_ALL oAllUsers = new MT_USER_ALL();
            oAllUsers.lstUsers = new List<MT_USER_INFO>();

            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI m_Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    CIMTAccountArray oArrAccs = m_Manager.UserCreateAccountArray();
                    // Unlike the other methods, a non-OK reply here triggers a reconnect attempt,
                    // not only an exception.
                    MTRetCode Ret_Acc = m_Manager.UserAccountRequestArray(Group, oArrAccs);
                    if (Ret_Acc == MTRetCode.MT_RET_OK)
                    {
                        CIMTAccount[] oArrAcc = oArrAccs.ToArray();
                        for (int i = 0; i < oArrAcc.Length; i++)
                        {
                            CIMTAccount oAcc = oArrAcc[i];

                            MT_USER_INFO oUserInfo = new MT_USER_INFO();
                            oUserInfo.MT4Account = (Int64)oAcc.Login();
                            oUserInfo.Balance = oAcc.Balance();
                            oUserInfo.Equity = oAcc.Equity();
                            oUserInfo.Margin = oAcc.Margin();
                            oUserInfo.Marginfree = oAcc.MarginFree();
                            oUserInfo.Marginlevel = oAcc.MarginLevel();
                            // This leverage is overwritten by the user's leverage below. Accounts
                            // are listed only when the user request succeeds, so the stored value
                            // always comes from the user record.
                            oUserInfo.Leverage = (int)oAcc.MarginLeverage();

                            CIMTUser oUser = m_Manager.UserCreate();
                            MTRetCode Ret_User = m_Manager.UserRequest(oAcc.Login(), oUser);
                            if (Ret_User == MTRetCode.MT_RET_OK)
                            {
                                oUserInfo.First = oUser.Name();
                                oUserInfo.EmailID = oUser.EMail();
                                oUserInfo.Phone = oUser.Phone();
                                oUserInfo.Address = oUser.Address();
                                oUserInfo.City = oUser.City();
                                oUserInfo.ZipCode = oUser.ZIPCode();
                                oUserInfo.State = oUser.State();
                                oUserInfo.Country = oUser.Country();
                                oUserInfo.Comment = oUser.Comment();
                                oUserInfo.Commission = oUser.CommissionDaily();
                                oUserInfo.GroupName = oUser.Group();
                                oUserInfo.Agent_Code = (int)oUser.Agent();
                                oUserInfo.Leverage = (int)oUser.Leverage();

                                // The registration time is kept twice: as formatted text offset
                                // from dtConstant and as raw seconds in a double, so 90 becomes
                                // 90.0.
                                Int64 Timestamp = (int)oUser.Registration();
                                DateTime Time_Loc = dtConstant.AddSeconds(Timestamp);
                                oUserInfo.Timestamp_Str = Time_Loc.ToString("yyyy.MM.dd HH:mm:ss.fff");
                                oUserInfo.Timestamp = Convert.ToDouble(Timestamp);

                                oAllUsers.lstUsers.Add(oUserInfo);
                            }
                        }
                    }
                    else
                    {
                        if (htMgrIndex_Manager_Index.Contains(ManagerIndex))
                        {
                            MT_MANAGER_INFO Manager_Info = (MT_MANAGER_INFO)htMgrIndex_Manager_Index[ManagerIndex];

                            Ret_INT retInt_Conn = INITIAL_ADD_MANAGER(Manager_Info);
                            if (retInt_Conn.Result > 0)
                                oLogMsg.logMsg("GETUSERLIST_BYGRP: Reconnected " + Manager_Info.ManagerID.ToString() + "," + Manager_Info.ServerConfig, LogItemSeverity.Critical);
                            else
                                oLogMsg.logMsg("GETUSERLIST_BYGRP: Failed to reconnect " + ManagerIndex.ToString(), LogItemSeverity.Critical);
                        }

                        // This message is logged whether or not the reconnect worked, and the
                        // result stays empty for this call.
                        oLogMsg.logMsg("GETUSERLIST_BYGRP: Failed to fetch User info ", LogItemSeverity.Critical);
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GETUSERLIST_BYGRP " + ex.Message.ToString(), LogItemSeverity.Error);
                // Clearing discards the accounts already added before the error.
                oAllUsers.lstUsers.Clear();
                if (htMgrIndex_Manager_Index.Contains(ManagerIndex))
                {
                    MT_MANAGER_INFO Manager_Info = (MT_MANAGER_INFO)htMgrIndex_Manager_Index[ManagerIndex];

                    Ret_INT retInt_Conn = INITIAL_ADD_MANAGER(Manager_Info);
                    if (retInt_Conn.Result > 0)
                        oLogMsg.logMsg("GETUSERLIST_BYGRP: Reconnected exception ", LogItemSeverity.Critical);
                    else
                        oLogMsg.logMsg("GETUSERLIST_BYGRP: Failed to reconnect exception", LogItemSeverity.Critical);
                }                
            }
            return oAllUsers;
            }

        /// <summary>
        /// Summarises every group from m_Admin: name, currency, company, server name, margin mode
        /// and margin levels. A group is listed only when both GroupNext and the lookup of its
        /// server succeed.
        /// </summary>
        public List<MTM_GRP_INFO> GET_ADM_GROUPS_ALL(int ManagerIndex)
        {
            List<MTM_GRP_INFO> arrGrps = new List<MTM_GRP_INFO>();

            try
            {
                uint iTotalGRP = m_Admin.GroupTotal();

                for (uint i = 0; i < iTotalGRP; i++)
                {
                    CIMTConGroup oGrp = m_Admin.GroupCreate();
                    MTRetCode rGrpCode = m_Admin.GroupNext(i, oGrp);
                    if (rGrpCode == MTRetCode.MT_RET_OK)
                    {
                        MTM_GRP_INFO oGrp_Info = new MTM_GRP_INFO();
                        oGrp_Info.Group = oGrp.Group();
                        oGrp_Info.Currency = oGrp.Currency();
                        oGrp_Info.Company = oGrp.Company();

                        CIMTConServer oSvr_Inf = m_Admin.NetServerCreate();
                        ulong Svr_Index = oGrp.Server();
                        MTRetCode rSVR = m_Admin.NetServerGet(Svr_Index, oSvr_Inf);
                        if (rSVR == MTRetCode.MT_RET_OK)
                        {
                            oGrp_Info.Server = oSvr_Inf.Name();

                            CIMTConGroup.EnMarginMode MarginMode = oGrp.MarginMode();
                            oGrp_Info.Mode = MarginMode;
                            // Type defaults to "Netting" and changes only for hedge mode. EXCHANGE
                            // gives "Stock Exchange" and "Netting", HEDGE gives "Retail Forex" and
                            // "Hedged", and any other mode gives "Retail Forex" and "Netting".
                            oGrp_Info.Type = "Netting";
                            if (oGrp_Info.Mode == EN_MARGIN_MODE.EXCHANGE)
                                oGrp_Info.RiskMgr = "Stock Exchange";
                            else
                            {
                                oGrp_Info.RiskMgr = "Retail Forex";
                                if (oGrp_Info.Mode == EN_MARGIN_MODE.HEDGE)
                                    oGrp_Info.Type = "Hedged";
                            }                                          
                            
                            double Margin_Call = oGrp.MarginCall();
                            double Stop_Out = oGrp.MarginStopOut();
                            // Only the stop-out number gets the percent sign, so 100 and 50 give
                            // "100 / 50%". ToString uses the current culture, so 50.5 may show as
                            // "50,5".
                            string Margin = Margin_Call.ToString() + " / " + Stop_Out.ToString() + "%";
                            oGrp_Info.Margin = Margin;
                            oGrp_Info.Currency = oGrp.Currency();

                            arrGrps.Add(oGrp_Info);
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                    
            }
            catch (Exception ex)
            {
				// Errors here are only logged: there is no reconnect, and groups gathered before
				// the error are still returned.
				oLogMsg.logMsg("GET_ADM_GROUPS_ALL: " + ex.Message.ToString(), LogItemSeverity.Critical);
            }                

                return arrGrps;
            }

    }
}
