/*
 * Keeps the manager connections alive and edits manager records on the trade server. Two endless
 * watchdog loops walk a shallow snapshot of htConnection_Object. One probes each connection on a
 * fixed interval; the other waits for an entry in quConnect and then drops every connection. Both
 * rebuild connections through INITIAL_ADD_MANAGER, using the MT_MANAGER_INFO stored in
 * htMgrIndex_Manager_Index. The admin methods work on m_Admin: each fetches a manager record,
 * changes its groups or rights on that local object, and writes it back with ManagerUpdate.
 * Exceptions are caught and logged, and the Ret_BOOL or MTM_INFO built so far is returned.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections;

using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;

using StructNxLib;

namespace MT5ManagerAPI
{
    public partial class MT5ManagerAPI
    {
        /// <summary>
        /// Never returns, so the caller must give it its own thread. Each pass probes every
        /// connection in the snapshot. A connection that passes both the balance check and the
        /// server-time check is skipped with continue. Any other outcome falls through to the
        /// reconnect block: a failed check that leads to Disconnect, or an exception during the
        /// probe.
        /// </summary>
        public void VERIFY_CONNECTION_Ver2()
        {
            oLogMsg.logMsg("VERIFY_CONNECTION_Ver2: Initialized ", LogItemSeverity.ERROR);
            // 3 * 50000 = 150000 ms, so passes start about 150 seconds apart. The wait is added
            // after the reconnect retries, and it also runs after a pass that ended in an
            // exception.
            int intInterval = 3 * 50000;
            while (true)
            {
                try
                {
                    // Enumerating a shallow copy keeps this foreach valid even if
                    // htConnection_Object gains, loses or replaces entries during the pass. Such
                    // changes are only seen on the next pass.
                    Hashtable clone_htConn = (Hashtable)htConnection_Object.Clone();
                    foreach (DictionaryEntry oCons in clone_htConn)
                    {
                        int intCnId = (int)oCons.Key;
                        CIMTManagerAPI oManagerAPI = (CIMTManagerAPI)oCons.Value;
                        try
                        {
                            double AdminBalance = 0;
                            // VerifyConnect is the login whose trading account is fetched as a
                            // liveness probe through this connection.
                            ulong ulManager = (ulong)VerifyConnect;
                            // A fresh account object is created for every connection and pass, and
                            // UserAccountRequest fills it in.
                            CIMTAccount oAccount = oManagerAPI.UserCreateAccount();
                            MTRetCode enRes = oManagerAPI.UserAccountRequest(ulManager, oAccount);
                            if (enRes == MTRetCode.MT_RET_OK)
                            {
                                AdminBalance = oAccount.Balance();
                            }
                            else
                            {
                                // Logs the probe login together with AdminBalance, which is still
                                // 0 on this path because the request failed.
                                oLogMsg.logMsg("VERIFY_CONNECTION_Ver2: " + ulManager.ToString() + " " + AdminBalance.ToString(), LogItemSeverity.ERROR);
                            }
                            // A connection counts as healthy only if the account request succeeds
                            // and returns a positive balance, or no account to probe was configured
                            // (VerifyConnect 0). A failed request, or a balance of zero or less,
                            // sends the connection straight to Disconnect without checking the
                            // server time.
                            if (AdminBalance > 0 || VerifyConnect == 0)
                            {
                                // A positive server time is taken as proof that the link answers.
                                // Zero or a negative value leads to Disconnect and then to a
                                // reconnect.
                                long lRes = oManagerAPI.TimeServer();
                                if (lRes > 0)
                                {
                                    oLogMsg.logMsg("VERIFY_CONNECTION_Ver2: Connection alive #" + intCnId.ToString() + " " + lRes.ToString(), LogItemSeverity.ERROR);
                                    // Skips the reconnect block below, so healthy connections are
                                    // left untouched.
                                    continue;
                                }
                                else
                                {
                                    oLogMsg.logMsg("VERIFY_CONNECTION_Ver2: Connection broker #" + intCnId.ToString(), LogItemSeverity.ERROR);
                                    oManagerAPI.Disconnect();
                                }
                            }
                            else
                            {
                                oLogMsg.logMsg("VERIFY_CONNECTION_Ver2: Connection broker #" + intCnId.ToString(), LogItemSeverity.ERROR);
                                oManagerAPI.Disconnect();
                            }
                        }
                        catch (Exception)
                        {
                            // Reached on an exception from the account request, TimeServer or
                            // Disconnect. In every case execution goes on to the reconnect step.
                            oLogMsg.logMsg("VERIFY_CONNECTION_Ver2: Failed disconnect, proceeding #" + intCnId.ToString(), LogItemSeverity.ERROR);
                        }
                        // Only connection ids with stored login details can be rebuilt. Any other
                        // id is logged as broken and left as it is.
                        if (htMgrIndex_Manager_Index.Contains(intCnId))
                        {
                            MT_MANAGER_INFO oMgrInfo = (MT_MANAGER_INFO)htMgrIndex_Manager_Index[intCnId];
                            // Retry counter. A failure at intTry 0, 1, 2 or 3 sleeps and
                            // increments it, and a failure at 4 breaks out. That makes at most
                            // five INITIAL_ADD_MANAGER calls with four 5-second waits between
                            // them.
                            int intTry = 0;
                            while (true)
                            {
                                // A Result above zero counts as success. Otherwise ERR_DEV carries
                                // the reason that gets logged.
                                Ret_INT retInt = INITIAL_ADD_MANAGER(oMgrInfo);
                                if (retInt.Result > 0)
                                {
                                    oLogMsg.logMsg("VERIFY_CONNECTION_Ver2: Reconnection successful " + retInt.Result, LogItemSeverity.ERROR);
                                    break;
                                }
                                else
                                {
                                    oLogMsg.logMsg("VERIFY_CONNECTION_Ver2: Failed to reconnect " + retInt.ERR_DEV, LogItemSeverity.SYS);
                                    if (intTry > 3)
                                    {
                                        break;
                                    }
                                    // Waits 5 seconds before the next attempt. This blocks the
                                    // whole watchdog, so other connections in this pass wait too.
                                    Thread.Sleep(5 * 1000);
                                    intTry = intTry + 1;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception outside the per-connection try, for example from Clone or a
                    // cast of a table entry, ends the current pass early. The loop still sleeps
                    // and starts again.
                    oLogMsg.logMsg("VERIFY_CONNECTION_Ver2: " + ex.Message.ToString(), LogItemSeverity.ERROR);
                }
                Thread.Sleep(intInterval);
            }
        }

        /// <summary>
        /// Polls quConnect once a second for the life of the thread. Each item taken off the queue
        /// triggers one full cycle over the snapshot: every connection is disconnected, then
        /// rebuilt from its stored details. There is no health probe first.
        /// </summary>
        public void VERIFY_CONNECTION()
        {
            while (true)
            {
                try
                {
                    // Count is checked before Dequeue, so an empty queue just means another
                    // one-second sleep.
                    if (quConnect.Count > 0)
                    {
                        int intCnId = (int)quConnect.Dequeue();
                        Hashtable clone_htConn = (Hashtable)htConnection_Object.Clone();
                        // Works on a shallow copy for the same reason as the timed watchdog:
                        // reconnecting must not invalidate the enumerator over
                        // htConnection_Object.
                        foreach (DictionaryEntry oCons in clone_htConn)
                        {
                            int intConn = (int)oCons.Key;
                            CIMTManagerAPI oManager = (CIMTManagerAPI)oCons.Value;
                            try
                            {
                                // Disconnects unconditionally. An exception here is logged and the
                                // reconnect is still attempted.
                                oManager.Disconnect();
                            }
                            catch (Exception)
                            {
                                oLogMsg.logMsg("VERIFY_CONNECTION: Failed disconnect, proceeding #" + intConn.ToString(), LogItemSeverity.ERROR);
                            }
                            if (htMgrIndex_Manager_Index.Contains(intConn))
                            {
                                MT_MANAGER_INFO oMgrInfo = (MT_MANAGER_INFO)htMgrIndex_Manager_Index[intConn];
                                // Same retry rule as the timed watchdog: up to five attempts, 5
                                // seconds apart, for each connection that has stored details.
                                int intTry = 0;
                                while (true)
                                {
                                    Ret_INT retInt = INITIAL_ADD_MANAGER(oMgrInfo);
                                    if (retInt.Result > 0)
                                    {
                                        oLogMsg.logMsg("VERIFY_CONNECTION: Reconnection successful " + retInt.Result, LogItemSeverity.ERROR);
                                        break;
                                    }
                                    else
                                    {
                                        oLogMsg.logMsg("VERIFY_CONNECTION: Failed to reconnect " + retInt.ERR_DEV, LogItemSeverity.SYS);
                                        if (intTry > 3)
                                        {
                                            break;
                                        }
                                        Thread.Sleep(5 * 1000);
                                        intTry = intTry + 1;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    oLogMsg.logMsg("VERIFY_CONNECTION: " + ex.Message.ToString(), LogItemSeverity.ERROR);
                }
                // A queued request therefore waits up to one second plus the time of any cycle
                // already running.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Builds a manager record from a template. It fetches the record of ManagerRef and
        /// relabels it with the login Manager. It replaces the group list with lstGrp and grants
        /// every right in lstRight, then writes the result with ManagerUpdate. If lstRight is null,
        /// nothing is done and Result stays false. If lstGrp is null, the Count access throws, and
        /// the exception is logged before the record is written.
        /// </summary>
        public Ret_BOOL ADD_ADM_MANAGER(MGR_ADD_PERMIT oMgrPermit)
        {
            Ret_BOOL retBool = new Ret_BOOL();
            retBool.Result = false;
            try
            {
                if (oMgrPermit.lstRight != null)
                {
                    CIMTConManager oMgr = m_Admin.ManagerCreate();
                    MTRetCode enRet = m_Admin.ManagerGet((ulong)oMgrPermit.ManagerRef, oMgr);
                    if (enRet == MTRetCode.MT_RET_OK)
                    {
                        // Only the login of the fetched copy changes. Every other setting of the
                        // ManagerRef record carries over unless it is overwritten below.
                        oMgr.Login((ulong)oMgrPermit.Manager);


                        // Removes the template's groups so that the new record holds exactly
                        // lstGrp.
                        uint intTotal = oMgr.GroupTotal();
                        // Deletes from the highest index down so the indexes not yet visited stay
                        // in place. With three groups it deletes 2, then 1, then 0. With zero
                        // groups, i starts at -1 and the loop is skipped.
                        for (int i = (int)intTotal - 1; i >= 0; i--)
                        {
                            oMgr.GroupDelete((uint)i);
                        }

                        // Groups are appended in lstGrp order, exactly as given, with no check for
                        // duplicates.
                        for (int i = 0; i < oMgrPermit.lstGrp.Count; i++)
                        {
                            String group = oMgrPermit.lstGrp[i];
                            oMgr.GroupAdd(group);
                        }

                        // Result becomes true as soon as any single right is granted locally; a
                        // failed ManagerUpdate below turns it back to false.
                        for (int i = 0; i < oMgrPermit.lstRight.Count; i++)
                        {
                            EN_MANAGER_RIGHT enRight = oMgrPermit.lstRight[i];
                            // The cast depends on EN_MANAGER_RIGHT and EnManagerRights sharing
                            // numeric values. The same value is passed straight through to the
                            // server API.
                            CIMTConManager.EnManagerRights enRights = (CIMTConManager.EnManagerRights)enRight;
                            MTRetCode enResult = oMgr.Right(enRights, CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED);
                            if (enResult == MTRetCode.MT_RET_OK)
                            {
                                retBool.Result = true;
                                retBool.MSG_USER = "Manager Permission updated ";
                                oLogMsg.logMsg("ADD_ADM_MANAGER: Permit done " + enRights.ToString(), LogItemSeverity.ERROR);
                            }
                            else
                            {
                                // A right the API refuses is only logged. The remaining rights are
                                // still granted, and the record is still written.
                                oLogMsg.logMsg("ADD_ADM_MANAGER: " + enResult.ToString(), LogItemSeverity.SYS);
                            }
                        }
                        // Nothing reaches the server until this call. A failure replaces retBool
                        // with a new Ret_BOOL, which drops the success message and the Result set
                        // in the loop.
                        MTRetCode enAdd = m_Admin.ManagerUpdate(oMgr);
                        if (enAdd != MTRetCode.MT_RET_OK) retBool = new Ret_BOOL();

                    }
                    else
                    {
                        // The ManagerRef record could not be fetched, so nothing is created and
                        // Result stays false.
                        oLogMsg.logMsg("ADD_ADM_MANAGER: Manager details not found ", LogItemSeverity.ERROR);
                    }
                }
            }

            catch (Exception ex)
            {
                oLogMsg.logMsg("ADD_ADM_MANAGER: " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }
            return retBool;
        }

        /// <summary>
        /// Grants each right in lstRight on the fetched copy of the manager record and writes it back
        /// with ManagerUpdate. Result is true if at least one Right call returned MT_RET_OK and
        /// ManagerUpdate succeeded.
        /// </summary>
        public Ret_BOOL ADD_ADM_MANAGER_PERMISSION(MGR_ADD_PERMIT oMgrPermit)
        {
            Ret_BOOL retBool = new Ret_BOOL();
            retBool.Result = false;
            try
            {

                if (oMgrPermit.lstRight != null)
                {
                    CIMTConManager oMgr = m_Admin.ManagerCreate();
                    // Unlike ADD_ADM_MANAGER, this fetches the record of Manager itself. Its login
                    // and groups are left unchanged, and rights are only granted, never revoked.
                    MTRetCode enRet = m_Admin.ManagerGet((ulong)oMgrPermit.Manager, oMgr);
                    if (enRet == MTRetCode.MT_RET_OK)
                    {
                        for (int i = 0; i < oMgrPermit.lstRight.Count; i++)
                        {
                            EN_MANAGER_RIGHT enRight = oMgrPermit.lstRight[i];
                            CIMTConManager.EnManagerRights enRights = (CIMTConManager.EnManagerRights)enRight;
                            // The two-argument Right call sets the flag on the local copy. The
                            // one-argument form used in the VALIDATE methods reads it.
                            MTRetCode enResult = oMgr.Right(enRights, CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED);
                            if (enResult == MTRetCode.MT_RET_OK)
                            {
                                retBool.Result = true;
                                retBool.MSG_USER = "Manager Permission updated ";
                                oLogMsg.logMsg("ADD_ADM_MANAGER_PERMISSION: Permit done " + enRights.ToString(), LogItemSeverity.ERROR);
                            }
                            else
                            {
                                oLogMsg.logMsg("ADD_ADM_MANAGER_PERMISSION: " + enResult.ToString(), LogItemSeverity.SYS);
                            }
                        }
                        // Writes the local copy back. A failure replaces retBool with a new
                        // Ret_BOOL, so a right granted locally is not reported as done.
                        MTRetCode enAdd = m_Admin.ManagerUpdate(oMgr);
                        if (enAdd != MTRetCode.MT_RET_OK) retBool = new Ret_BOOL();
                    }
                    else
                    {
                        oLogMsg.logMsg("ADD_ADM_MANAGER_GROUP: Manager details not found ", LogItemSeverity.ERROR);
                    }
                }
            }

            catch (Exception ex)
            {
                oLogMsg.logMsg("ADD_ADM_MANAGER_GROUP: " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }
            return retBool;
        }

        /// <summary>
        /// Removes from the manager of Manager the first of its groups that appears in lstMgr. If
        /// lstMgr is null, nothing is done and Result stays false.
        /// </summary>
        public Ret_BOOL DEL_ADM_MANAGER_GROUP(MGR_ADD_GROUP oGrpAdd)
        {
            Ret_BOOL retBool = new Ret_BOOL();
            retBool.Result = false;
            try
            {
                if (oGrpAdd.lstMgr != null)
                {

                    // The names are copied into an ArrayList so Contains can test each existing
                    // group. The match is an exact, case-sensitive string comparison.
                    ArrayList arrGrp = new ArrayList();

                    for (int i = 0; i < oGrpAdd.lstMgr.Count; i++)
                    {
                        String item = oGrpAdd.lstMgr[i];
                        arrGrp.Add(item);
                    }

                    CIMTConManager oManager = m_Admin.ManagerCreate();
                    MTRetCode enRet = m_Admin.ManagerGet((uint)oGrpAdd.Manager, oManager);
                    if (enRet == MTRetCode.MT_RET_OK)
                    {
                        uint intTotal = oManager.GroupTotal();
                        // Walks the record's groups in server order. It stops at the first one
                        // listed in arrGrp, so one call removes at most one group. If lstMgr lists
                        // "A" and "B" and both exist, only the one stored first is deleted.
                        for (int i = 0; i < (long)intTotal; i++)
                        {
                            String strGrp = oManager.GroupNext((uint)i);
                            if (arrGrp.Contains(strGrp))
                            {
                                // Breaking right after the delete also means no later index is
                                // read after the list has shifted.
                                oManager.GroupDelete((uint)i);
                                break;
                            }
                        }

                        // ManagerUpdate runs even when no group matched, so Result true means the
                        // write succeeded, not that a group was removed.
                        MTRetCode enUpdate = m_Admin.ManagerUpdate(oManager);
                        if (enUpdate == MTRetCode.MT_RET_OK)
                        {
                            retBool.Result = true;
                            retBool.MSG_USER = "Manager Group beed deleted successfully";
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                oLogMsg.logMsg("ADD_ADM_MANAGER_GROUP: " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }

            return retBool;
        }

        /// <summary>
        /// Adds to the manager of Manager each group in lstMgr that it does not already hold, then
        /// writes the record back.
        /// </summary>
        public Ret_BOOL ADD_ADM_MANAGER_GROUP(MGR_ADD_GROUP oGrpAdd)
        {
            Ret_BOOL retBool = new Ret_BOOL();
            retBool.Result = false;
            try
            {
                if (oGrpAdd.lstMgr != null)
                {
                    // Working list of candidate names, built from lstMgr. Names already on the
                    // manager are struck from it below.
                    ArrayList arrGrp = new ArrayList();

                    for (int i = 0; i < oGrpAdd.lstMgr.Count; i++)
                    {
                        String item = oGrpAdd.lstMgr[i];
                        arrGrp.Add(item);
                    }

                    CIMTConManager oManager = m_Admin.ManagerCreate();
                    MTRetCode enRet = m_Admin.ManagerGet((uint)oGrpAdd.Manager, oManager);
                    if (enRet == MTRetCode.MT_RET_OK)
                    {
                        uint intTotal = oManager.GroupTotal();
                        for (int i = 0; i < (long)intTotal; i++)
                        {
                            String strGrp = oManager.GroupNext((uint)i);
                            // ArrayList.Remove drops only the first equal entry. Take lstMgr
                            // ["A","A"] where "A" already exists: one "A" is removed and the other
                            // is added again. A new name listed twice is also added twice.
                            if (arrGrp.Contains(strGrp))
                                arrGrp.Remove(strGrp);
                        }

                        // Skips adding when every requested group is already present. The record
                        // is still written, and Result then reports only that the write succeeded.
                        if (arrGrp.Count > 0)
                        {
                            for (int i = 0; i < arrGrp.Count; i++)
                            {
                                String item = (String)arrGrp[i];
                                oManager.GroupAdd(item);
                            }
                        }


                        MTRetCode enUpdate = m_Admin.ManagerUpdate(oManager);
                        if (enUpdate == MTRetCode.MT_RET_OK)
                        {
                            retBool.Result = true;
                            retBool.MSG_USER = "Manager Group been added";
                        }
                    }

                }
            }

            catch (Exception ex)
            {
                oLogMsg.logMsg("ADD_ADM_MANAGER_GROUP: " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }

            return retBool;
        }


        /// <summary>
        /// Reports whether the manager holds the USER_PASSWORD right. Result is true only when the
        /// flag reads exactly RIGHT_FLAGS_GRANTED. Any other flag, a failed fetch or an exception
        /// leaves it false.
        /// </summary>
        public Ret_BOOL VALIDATE_MANAGER_RIGHT(long ManagerID)
        {
            Ret_BOOL retBool = new Ret_BOOL();
            retBool.Result = false;

            try
            {
                CIMTConManager oManager = m_Admin.ManagerCreate();
                MTRetCode enRet = m_Admin.ManagerGet((uint)ManagerID, oManager);
                if (enRet == MTRetCode.MT_RET_OK)
                {
                    CIMTConManager.EnManagerRightFlags enRight2 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.USER_PASSWORD);
                    if (enRight2 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        retBool.Result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("VALIDATE_ADMIN_RIGHT: " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }
            return retBool;            
        }

        /// <summary>
        /// Scans all manager records by position and deletes the one whose login equals ManagerID.
        /// Result is set true as soon as a matching login is found and ManagerDelete is called; the
        /// return code of ManagerDelete is not inspected.
        /// </summary>
        public Ret_BOOL DELETE_MANAGER(long ManagerID)
        {
            Ret_BOOL retBool = new Ret_BOOL();
            retBool.Result = false;

            try
            {
                // The total is read once before the loop, and every index from 0 up to it is
                // fetched with ManagerNext.
                uint intTotal = m_Admin.ManagerTotal();
                for (int i = 0; i < (long)intTotal; i++)
                {
                    CIMTConManager oManager = m_Admin.ManagerCreate();
                    MTRetCode enNext = m_Admin.ManagerNext((uint)i, oManager);
                    if (enNext == MTRetCode.MT_RET_OK)
                    {
                        ulong ulManager = oManager.Login();
                        if ((long)ulManager == ManagerID)
                        {
                            m_Admin.ManagerDelete((uint)i);
                            retBool.Result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("DELETE_MANAGER: " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }
            return retBool;
        }

        /// <summary>
        /// Same check as VALIDATE_MANAGER_RIGHT, but on MANAGER_ENABLED. Result is true only when
        /// that flag reads RIGHT_FLAGS_GRANTED.
        /// </summary>
        public Ret_BOOL VALIDATE_ADMIN_RIGHT(long ManagerID)
        {
            Ret_BOOL retBool = new Ret_BOOL();
            retBool.Result = false;

            try
            {
                CIMTConManager oManager = m_Admin.ManagerCreate();
                MTRetCode enRet = m_Admin.ManagerGet((uint)ManagerID, oManager);
                if (enRet == MTRetCode.MT_RET_OK)
                {
                    CIMTConManager.EnManagerRightFlags enRight = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.MANAGER_ENABLED);
                    if (enRight == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        retBool.Result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("VALIDATE_ADMIN_RIGHT: " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }
            return retBool;
        }  

        /// <summary>
        /// Builds an MTM_INFO summary of one manager: its login, its groups in server order, a
        /// display name and the rights it holds from a fixed set. If the record cannot be fetched,
        /// the object comes back with empty lists and no login, name or server.
        /// </summary>
        public MTM_INFO GET_ADM_MANAGERS_BY_ID(long Manager)
        {
            MTM_INFO oMgr = new MTM_INFO();
            try
            {                
                // The lists are created before the fetch, so callers get non-null, possibly empty
                // lists even when the manager is missing or an exception is caught.
                oMgr.lstGrps = new System.Collections.Generic.List<string>();
                oMgr.lstPermit = new System.Collections.Generic.List<EN_MANAGER_RIGHT>();

                CIMTConManager oManager = m_Admin.ManagerCreate();
                MTRetCode enRet = m_Admin.ManagerGet((uint)Manager, oManager);
                if (enRet == MTRetCode.MT_RET_OK)
                {
                    // The login is taken from the fetched record rather than from the argument,
                    // and the user lookup below uses it.
                    oMgr.Manager = (long)oManager.Login();
                    uint intTotalGrp = oManager.GroupTotal();
                    for (int i = 0; i < (long)intTotalGrp; i++)
                    {
                        String strGrp = oManager.GroupNext((uint)i);
                        oMgr.lstGrps.Add(strGrp);
                    }

                    CIMTUser oUser = m_Admin.UserCreate();
                    // Looks up the trading user with the manager's login to get a name. If the
                    // request fails, Name is left unset, but the rights are still collected.
                    MTRetCode enReq = m_Admin.UserRequest((ulong)oMgr.Manager, oUser);
                    if (enReq == MTRetCode.MT_RET_OK)
                    {
                        // The name is first name, a single space, then last name, for example "Ann
                        // Lee".
                        oMgr.Name = oUser.FirstName() + " " + oUser.LastName();
                    }

                    // Each block below reads one right with the one-argument Right call. A right
                    // is added to lstPermit only when its flag is RIGHT_FLAGS_GRANTED, and
                    // lstPermit keeps the order of these checks.
                    CIMTConManager.EnManagerRightFlags enRight_1 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.MANAGER_ENABLED);
                    if (enRight_1 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        oMgr.lstPermit.Add(EN_MANAGER_RIGHT.MANAGER_ENABLED);
                    }

                    CIMTConManager.EnManagerRightFlags enRight_2 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.USER_PASSWORD);
                    if (enRight_2 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        oMgr.lstPermit.Add(EN_MANAGER_RIGHT.USER_PASSWORD);
                    }

                    CIMTConManager.EnManagerRightFlags enRight_3 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.USERS_CERT);
                    if (enRight_3 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        oMgr.lstPermit.Add(EN_MANAGER_RIGHT.USERS_CERT);
                    }

                    CIMTConManager.EnManagerRightFlags enRight_4 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.USER_2FA);
                    if (enRight_4 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        oMgr.lstPermit.Add(EN_MANAGER_RIGHT.USER_2FA);
                    }

                    CIMTConManager.EnManagerRightFlags enRight_s5 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.USER_OTP);
                    if (enRight_s5 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        oMgr.lstPermit.Add(EN_MANAGER_RIGHT.USER_OTP);
                    }

                    CIMTConManager.EnManagerRightFlags enRight_5 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.MARGIN_MODE);
                    if (enRight_5 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        oMgr.lstPermit.Add(EN_MANAGER_RIGHT.MARGIN_MODE);
                    }

                    CIMTConManager.EnManagerRightFlags enRight_6 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.MARGIN_MODE);
                    if (enRight_6 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        oMgr.lstPermit.Add(EN_MANAGER_RIGHT.MARGIN_MODE);
                    }

                    CIMTConManager.EnManagerRightFlags enRight_7 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.NEWS_CREATE);
                    if (enRight_7 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        oMgr.lstPermit.Add(EN_MANAGER_RIGHT.NEWS_CREATE);
                    }

                    CIMTConManager.EnManagerRightFlags enRight_8 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.ACCESS_GATEWAYS);
                    if (enRight_8 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        oMgr.lstPermit.Add(EN_MANAGER_RIGHT.ACCESS_GATEWAYS);
                    }

                    CIMTConManager.EnManagerRightFlags enRight_9 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.FEEDERS_MONITOR);
                    if (enRight_9 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        oMgr.lstPermit.Add(EN_MANAGER_RIGHT.FEEDERS_MONITOR);
                    }

                    CIMTConManager.EnManagerRightFlags enRight_10 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.MANAGE_ACCOUNT);
                    if (enRight_10 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        oMgr.lstPermit.Add(EN_MANAGER_RIGHT.MANAGE_ACCOUNT);
                    }

                    CIMTConManager.EnManagerRightFlags enRight_11 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.MANAGE_IB);
                    if (enRight_11 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        oMgr.lstPermit.Add(EN_MANAGER_RIGHT.MANAGE_IB);
                    }

                    CIMTConManager.EnManagerRightFlags enRight_12 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.ADMIN_PERMISSIONS);
                    if (enRight_12 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        oMgr.lstPermit.Add(EN_MANAGER_RIGHT.ADMIN_PERMISSIONS);
                    }

                    CIMTConManager.EnManagerRightFlags enRight_13 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.FEEDERS_CONFIG);
                    if (enRight_13 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        oMgr.lstPermit.Add(EN_MANAGER_RIGHT.FEEDERS_CONFIG);
                    }

                    CIMTConManager.EnManagerRightFlags enRight_14 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.ACCESS_TELEGRAM);
                    if (enRight_14 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        oMgr.lstPermit.Add(EN_MANAGER_RIGHT.ACCESS_TELEGRAM);
                    }

                    CIMTConManager.EnManagerRightFlags enRight_15 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.CUST_CHANGE_PHONE);
                    if (enRight_15 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        oMgr.lstPermit.Add(EN_MANAGER_RIGHT.CUST_CHANGE_PHONE);
                    }

                    CIMTConManager.EnManagerRightFlags enRight_17 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.CUST_CHANGE_COUNTRY);
                    if (enRight_17 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        oMgr.lstPermit.Add(EN_MANAGER_RIGHT.CUST_CHANGE_COUNTRY);
                    }

                    CIMTConManager.EnManagerRightFlags enRight_18 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.CUST_CHANGE_EMAIL);
                    if (enRight_18 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        oMgr.lstPermit.Add(EN_MANAGER_RIGHT.CUST_CHANGE_EMAIL);
                    }

                    CIMTConManager.EnManagerRightFlags enRight_16 = oManager.Right((CIMTConManager.EnManagerRights)EN_MANAGER_RIGHT.CUST_CHANGE_NAME);
                    if (enRight_16 == CIMTConManager.EnManagerRightFlags.RIGHT_FLAGS_GRANTED)
                    {
                        oMgr.lstPermit.Add(EN_MANAGER_RIGHT.CUST_CHANGE_NAME);
                    }

                    // A fixed label, set only when the manager record was fetched.
                    oMgr.Server = "Main Trade Server";

                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged here, and the partly filled MTM_INFO is still returned.
                oLogMsg.logMsg("GET_ADM_MANAGERS: " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }
            return oMgr;
        }
    }
}
