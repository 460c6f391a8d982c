/*
 * Keeps per-manager snapshots of positions, orders and users in the shared table ht_RL_MGrs_Pos,
 * and reaches the MT5 server to delete deals, walk summary and exposure entries, and edit routes.
 * LOGIN_MGR registers an empty record for a manager, and the endless
 * PROCESS_MGR_POS_ORD_ONLINE_USERS loop refills each registered record from GET_MGR_POSs,
 * GET_MGR_USERS and GET_MGR_ORDS. GET_MGR_USER_POS_ORD_ONLINE reads a record back, and LOGOUT_MGR
 * removes it. Connection methods take a CIMTManagerAPI from htConnection_Object by manager index,
 * while the routing methods work on named routes through m_Admin. Every public method catches and
 * logs its own exceptions instead of passing them to the caller.
 */
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using StructNxLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
namespace MT5ManagerAPI
{
    public partial class MT5ManagerAPI
    {
        public Ret_BOOL DELETE_DEAL(MQ_DEL_DEAL_PARAM oParam)
        {
            // Result starts false and becomes true only when the server returns MT_RET_OK, so an
            // unknown MID, a failed delete and an exception all give false.
            Ret_BOOL oR = new Ret_BOOL();
            oR.Result = false;
            try
            {
                // The MID key picks the open manager connection. With no matching key, nothing is
                // sent to the server and only ERR_DEV is set, leaving MSG_USER empty.
                if (htConnection_Object.ContainsKey(oParam.MID))
                {
                    CIMTManagerAPI oManager = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[oParam.MID];
                    // DealID is cast to UInt64 because the manager API identifies deals by
                    // unsigned 64-bit tickets.
                    MTRetCode oC = oManager.DealDelete((UInt64)oParam.DealID);
                    if (oC == MTRetCode.MT_RET_OK)
                    {
                        oR.Result = true;
                        oR.MSG_USER = "Account is deleted succesfully ";
                    }
                    else
                    {
                        oR.MSG_USER = "Failed to delete account ";
                        oR.ERR_DEV = "Failed to delete account ";
                    }
                }
                else
                {
                    oR.ERR_DEV = "Invalid Manager Index ";
                    oLogMsg.logMsg("DELETE_DEAL " + oR.ERR_DEV, LogItemSeverity.Error);
                }
            }
            catch (Exception ee)
            {
                oR.MSG_USER = "Failed to delete account ";
                oR.ERR_DEV = "Failed to delete account " + ee.Message.ToString();
                oLogMsg.logMsg("DELETE_DEAL " + ee.Message.ToString(), LogItemSeverity.Error);
            }

            return oR;
        }
        void PROCESS_MGR_POS_ORD_ONLINE_USERS()
        {
            // This loop has no exit. An exception is logged and ends only the current round; the
            // next round starts after the usual wait.
            while (true)
            {
                try
                {
                    // The loop walks a shallow clone so that LOGIN_MGR and LOGOUT_MGR can add or
                    // remove entries in the live table during a round without breaking this
                    // enumeration. A manager added mid-round is first picked up in the next round.
                    Hashtable htManagers = (Hashtable)ht_RL_MGrs_Pos.Clone();
                    oLogMsg.logMsg("PROCESS_MGR_POS_ORD_ONLINE_USERS: Manager " + htManagers.Count.ToString(), LogItemSeverity.Debug);
                    foreach (DictionaryEntry de in htManagers)
                    {
                        int ManagerID = (int)de.Key;
                        MTM_MGR_STAT oRecord = (MTM_MGR_STAT)de.Value;
                        oLogMsg.logMsg("PROCESS_MGR_POS_ORD_ONLINE_USERS: Request for " + ManagerID.ToString(), LogItemSeverity.Debug);
                        MQ_MGR_DATA_REQ_BY_MID oReq = new MQ_MGR_DATA_REQ_BY_MID();
                        oReq.ManagerID = ManagerID;
                        // Positions and orders share the same by-manager request, oReq. Users are
                        // fetched through the separate request built below.
                        oRecord.lstPos = GET_MGR_POSs(oReq);
                        oRecord.Pos_Count = oRecord.lstPos.Count;
                        oLogMsg.logMsg("PROCESS_MGR_POS_ORD_ONLINE_USERS: Positon count " + oRecord.Pos_Count.ToString(), LogItemSeverity.Debug);
                        MQ_MGR_DATA_REQ_BY_ID_MID oReq2 = new MQ_MGR_DATA_REQ_BY_ID_MID();
                        oReq2.ManagerIndex = 101;
                        // The manager ID is passed as the Account of the user request, together
                        // with the fixed ManagerIndex set just above.
                        oReq2.Account = ManagerID;
                        oRecord.lstUsers = GET_MGR_USERS(oReq2);
                        oRecord.User_Count = oRecord.lstUsers.Count;
                        oLogMsg.logMsg("PROCESS_MGR_POS_ORD_ONLINE_USERS: User count " + oRecord.User_Count.ToString(), LogItemSeverity.Debug);
                        oRecord.lstOrd = GET_MGR_ORDS(oReq);
                        oRecord.Order_Count = oRecord.lstOrd.Count;
                        oLogMsg.logMsg("PROCESS_MGR_POS_ORD_ONLINE_USERS: Order count " + oRecord.Order_Count.ToString(), LogItemSeverity.Debug);
                        // The record is written back only if the manager is still in the live
                        // table. A manager logged out while its data was being fetched is
                        // therefore not re-added by this loop.
                        lock (ht_RL_MGrs_Pos.SyncRoot)
                        if (ht_RL_MGrs_Pos.Contains(ManagerID))
                        {
                            ht_RL_MGrs_Pos[ManagerID] = oRecord;
                            oLogMsg.logMsg("PROCESS_MGR_POS_ORD_ONLINE_USERS: Data Updated ", LogItemSeverity.Debug);
                        }
                        // The short pause between managers spaces out the server calls within a
                        // round. For example, with 5 managers a round takes at least 0.5 s of
                        // sleeping plus the fetch time, followed by the 10 s wait.
                        Thread.Sleep(100);
                    }
                }
                catch (Exception ee)
                {
                    oLogMsg.logMsg("PROCESS_POS_ORD_ONLINE_USERS: " + ee.Message.ToString(), LogItemSeverity.Error);
                }
                Thread.Sleep(10000);
            }

        }
        /// <summary>
        /// Returns the latest snapshot built by the background loop. The counts stay zero until
        /// that loop has finished at least one round for this manager.
        /// </summary>
        public MTM_MGR_STAT GET_MGR_USER_POS_ORD_ONLINE(MQ_MGR_DATA_REQ_BY_MID oParam)
        {
            // This empty record, with zero counts and empty lists, is what callers receive when
            // the manager is not registered or when the lookup throws.
            MTM_MGR_STAT oRecord = new MTM_MGR_STAT();
            oRecord.ManagerID = oParam.ManagerID;
            oRecord.lstOrd = new List<MQ_ADM_ORD>();
            oRecord.lstPos = new List<MQ_ADM_POS>();
            oRecord.lstUsers = new List<MT_USERS>();
            oRecord.Online_Count = 0;
            oRecord.User_Count = 0;
            oRecord.Order_Count = 0;
            oRecord.Pos_Count = 0;
            try
            {
                if (ht_RL_MGrs_Pos.Contains(oParam.ManagerID))
                {
                    oRecord = (MTM_MGR_STAT)ht_RL_MGrs_Pos[oParam.ManagerID];
                    oLogMsg.logMsg("GET_MGR_USER_POS_ORD_ONLINE: Data feen confirmed ", LogItemSeverity.Error);
                }
                else
                    oLogMsg.logMsg("GET_MGR_USER_POS_ORD_ONLINE: No Manager " + oParam.ManagerID.ToString(), LogItemSeverity.Error);
            }
            catch (Exception ee)
            {
                oLogMsg.logMsg("GET_MGR_USER_POS_ORD_ONLINE: " + ee.Message.ToString(), LogItemSeverity.Error);
            }
            return oRecord;
        }
        public void LOGIN_MGR(MQ_MGR_DATA_REQ_BY_MID oParam)
        {
            try
            {
                // A fresh empty record gives GET_MGR_USER_POS_ORD_ONLINE something to return right
                // after login, before the background loop has filled it in.
                MTM_MGR_STAT oRecord = new MTM_MGR_STAT();
                oRecord.ManagerID = oParam.ManagerID;
                oRecord.lstOrd = new List<MQ_ADM_ORD>();
                oRecord.lstPos = new List<MQ_ADM_POS>();
                oRecord.lstUsers = new List<MT_USERS>();
                oRecord.Online_Count = 0;
                oRecord.User_Count = 0;
                oRecord.Order_Count = 0;
                oRecord.Pos_Count = 0;
                lock (ht_RL_MGrs_Pos.SyncRoot)
                if (!ht_RL_MGrs_Pos.Contains(oParam.ManagerID))
                {
                    ht_RL_MGrs_Pos.Add(oParam.ManagerID, oRecord);
                    oLogMsg.logMsg("LOGIN_MGR: Manager been added ", LogItemSeverity.Error);
                }
            }
            catch (Exception ee)
            {
                oLogMsg.logMsg("LOGIN_MGR " + ee.Message.ToString(), LogItemSeverity.Error);
            }

        }
        public void LOGOUT_MGR(MQ_MGR_DATA_REQ_BY_MID oParam)
        {
            try
            {
                lock (ht_RL_MGrs_Pos.SyncRoot)
                if (ht_RL_MGrs_Pos.Contains(oParam.ManagerID))
                {
                    ht_RL_MGrs_Pos.Remove(oParam.ManagerID);
                    oLogMsg.logMsg("LOGIN_MGR: Manager been logout ", LogItemSeverity.Error);
                }

            }
            catch (Exception ee)
            {
                oLogMsg.logMsg("LOGOUT_MGR " + ee.Message.ToString(), LogItemSeverity.Error);
            }

        }
        /// <summary>
        /// Walks every summary entry on the given manager connection. An unknown ManagerIndex makes
        /// the method return without contacting the server.
        /// </summary>
        public void GET_MGR_SUMMARY(MQ_MGR_DATA_REQ_BY_ID oParam)
        {
            try
            {
                if (htConnection_Object.ContainsKey(oParam.ManagerIndex))
                {
                    CIMTManagerAPI oManager = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[oParam.ManagerIndex];
                    UInt32 iTotal = oManager.SummaryTotal();
                    // Entries are addressed by position, from 0 to SummaryTotal minus 1. Each
                    // index gets a new CIMTSummary that SummaryNext fills in, and entries that do
                    // not return MT_RET_OK are skipped.
                    for (UInt32 i = 0; i < iTotal; i++)
                    {
                        CIMTSummary oSummary = oManager.SummaryCreate();
                        MTRetCode oRet = oManager.SummaryNext(i, oSummary);
                        if (oRet == MTRetCode.MT_RET_OK)
                        {
                            String sSymbol = oSummary.Symbol();
                            Double t_Vol_Opn = oSummary.VolumeNet();

                            UInt32 iCients = oSummary.PositionClients();
                            //sell and buy
                            UInt64 t_Vol_Sell = oSummary.VolumeBuyClients();
                            Double t_Pr_Sell = oSummary.PriceBuyClients();

                            UInt64 t_Vol_Buy = oSummary.VolumeSellClients();
                            Double t_Pr_Buy = oSummary.PriceSellClients();

                            Double t_Vol = oSummary.VolumeNet();
                            Double t_Profit_Clnt = oSummary.ProfitClients();
                            Double t_Profit_Unc = oSummary.ProfitUncovered();
                        }
                    }

                    

                }
            }
            catch (Exception ee)
            {
                oLogMsg.logMsg("GET_MGR_SUMMARY " + ee.Message.ToString(), LogItemSeverity.Error);

            }
        }
        /// <summary>
        /// Walks the exposure entries on the given connection in the same way as GET_MGR_SUMMARY,
        /// reading each entry's symbol and net volume. An unknown ManagerIndex does nothing.
        /// </summary>
        public void GET_MGR_EXPOSURE(MQ_MGR_DATA_REQ_BY_ID oParam)
        {
            try
            {
                if (htConnection_Object.ContainsKey(oParam.ManagerIndex))
                {
                    CIMTManagerAPI oManager = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[oParam.ManagerIndex];
                    UInt32 iTotal = oManager.ExposureTotal();
                    for (UInt32 i = 0; i < iTotal; i++)
                    {
                        CIMTExposure oEx = oManager.ExposureCreate();
                        MTRetCode oRet = oManager.ExposureNext(i, oEx);
                        if (oRet == MTRetCode.MT_RET_OK)
                        {
                            string sSymbol = oEx.Symbol();
                            double net_Vol = oEx.VolumeNet();
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                oLogMsg.logMsg("GET_MGR_SUMMARY " + ee.Message.ToString(), LogItemSeverity.Error);

            }
        }
        public List<MQ_PROFILE_EXPOS> GET_MQ_USER_EXPOS(MQ_MGR_DATA_REQ_BY_ID_MID oReq)
        {
            // Returns a list holding exactly one record whose symbol, volumes, prices, rate and
            // USD values are the constants set below. The request argument is not read.
            List<MQ_PROFILE_EXPOS> lst = new List<MQ_PROFILE_EXPOS>();
            try
            {
                MQ_PROFILE_EXPOS oEx = new MQ_PROFILE_EXPOS();
                oEx.Sy = "TEST";
                oEx.t_Sell_Vol = 100;
                oEx.t_Sell_Pr = 1.89811;
                oEx.net_Vol = 0.8;
                oEx.t_Buy_Vol = 90;
                oEx.t_Buy_Pr = 1.81918;
                oEx.USD = 0.8191;
                oEx.Rate = 0.0111;
                oEx.net_Pr = 1.99101;
                lst.Add(oEx);

            }
            catch (Exception ee)
            {
                oLogMsg.logMsg("GET_MQ_USER_EXPOS " + ee.Message.ToString(), LogItemSeverity.Error);
            }
            return lst;
        }
        public Ret_BOOL DEL_ADM_ROUTING(MQ_ROUTING_DEL oRouteDel)
        {
            Ret_BOOL oRet = new Ret_BOOL();
            oRet.Result = false;
            try
            {
                // The server-side route name is the requested name joined to the manager ID. For
                // example, Name "Gold" and ManagerID 12 give "Gold_12". ADD_MODIFY_ADM_ROUTING
                // builds names the same way, so the two methods match each other's routes.
                string sName = oRouteDel.Name + "_" + oRouteDel.ManagerID.ToString();
                CIMTConRoute oRoute = m_Admin.RouteCreate();
                // The route is first loaded so that deletion is only attempted for a name that
                // exists. A missing route and a failed delete both leave Result false, without a
                // log entry.
                MTRetCode res1 = m_Admin.RouteGet(sName, oRoute);
                if (res1 == MTRetCode.MT_RET_OK)
                {
                    MTRetCode res2 = m_Admin.RouteDelete(sName);
                    if (res2 == MTRetCode.MT_RET_OK)
                    {
                        oRet.Result = true;
                        oLogMsg.logMsg("DEL_ADM_ROUTING: Routing " + sName + "deleted successfully ", LogItemSeverity.Error);
                    }
                }
            }
            catch (Exception ee)
            {
                oLogMsg.logMsg("DEL_ADM_ROUTING " + ee.Message.ToString(), LogItemSeverity.Error);
            }
            return oRet;
        }
        public Ret_BOOL DEL_ADM_ROUTING_TAG(MQ_MGR_DATA_REQ_BY_TAG oRouteDel)
        {
            Ret_BOOL oRet = new Ret_BOOL();
            oRet.Result = false;
            try
            {

                CIMTConRoute oRoute = m_Admin.RouteCreate();
                // Here the tag is used as the complete route name, with no manager suffix. This
                // allows deleting routes whose names do not follow the name_manager pattern.
                MTRetCode res1 = m_Admin.RouteGet(oRouteDel.Tag, oRoute);
                if (res1 == MTRetCode.MT_RET_OK)
                {
                    MTRetCode res2 = m_Admin.RouteDelete(oRouteDel.Tag);
                    if (res2 == MTRetCode.MT_RET_OK)
                    {
                        oRet.Result = true;
                        oLogMsg.logMsg("DEL_ADM_ROUTING_TAG: Routing " + oRouteDel.Tag + "deleted successfully ", LogItemSeverity.Error);
                    }
                }
            }
            catch (Exception ee)
            {
                oLogMsg.logMsg("DEL_ADM_ROUTING " + ee.Message.ToString(), LogItemSeverity.Error);

            }
            return oRet;
        }
        public Ret_BOOL ADD_MODIFY_ADM_ROUTING(MQ_ROUTING_ADD oRouting)
        {
            Ret_BOOL oRet = new Ret_BOOL();
            oRet.Result = false;
            try
            {
                oLogMsg.logMsg("ADD_MODIFY_ADM_ROUTING: TESTING ", LogItemSeverity.Debug);
                // The route name is built the same way as in DEL_ADM_ROUTING. For example, "Gold"
                // with manager 12 gives "Gold_12".
                string sName = oRouting.oRouting.Name + "_" + oRouting.ManagerID.ToString();
                CIMTConRoute oRoute = m_Admin.RouteCreate();
                bool bLoaded = false;
                MTRetCode oRoutingRet = m_Admin.RouteGet(sName, oRoute);
                // bLoaded is set whenever oRoute holds a loaded route, whether existing or copied.
                // It means there is something to write back, not that the route is new.
                if (oRoutingRet == MTRetCode.MT_RET_OK)
                    bLoaded = true;
                else
                {
                    // When no route of that name exists, the named template route is loaded into
                    // oRoute and renamed. The new route therefore inherits every setting not
                    // overwritten below. If the template also fails to load, the method returns
                    // false without writing anything.
                    string sTemplate = "CMS_Prime2";
                    //Prom a copy 
                    oRoutingRet = m_Admin.RouteGet(sTemplate, oRoute);
                    if (oRoutingRet == MTRetCode.MT_RET_OK)
                    {
                        bLoaded = true;
                        oRoute.Name(sName);

                    }
                }
                if (bLoaded)
                {
                    //Action Config
                    MetaQuotes.MT5CommonAPI.CIMTConRoute.EnRouteAction oAct = (MetaQuotes.MT5CommonAPI.CIMTConRoute.EnRouteAction)oRouting.oRouting.oAction;
                    // The integer action from the request is cast directly to the MT5 route action
                    // enum, so its values must match that enum's numbering.
                    oRoute.Action(oAct);

                    // The route is enabled unless the request status is exactly EN_DISABLED.
                    MetaQuotes.MT5CommonAPI.CIMTConRoute.EnRouteMode oMode = MetaQuotes.MT5CommonAPI.CIMTConRoute.EnRouteMode.CONROUTE_MODE_ENABLED;
                    if (oRouting.oRouting.oStatus == ENABLE_DISABLE.EN_DISABLED)
                        oMode = MetaQuotes.MT5CommonAPI.CIMTConRoute.EnRouteMode.CONROUTE_MODE_DISABLED;

                    int iReq = 0; int iType = 0;
                    CIMTConRoute.EnRouteFlags[] oR = new MetaQuotes.MT5CommonAPI.CIMTConRoute.EnRouteFlags[oRouting.oRouting.lstReq.Count];
                    for (int i = 0; i < oRouting.oRouting.lstReq.Count; i++)
                    {
                        MetaQuotes.MT5CommonAPI.CIMTConRoute.EnRouteFlags oReq = (MetaQuotes.MT5CommonAPI.CIMTConRoute.EnRouteFlags)oRouting.oRouting.lstReq[i];
                        oR[i] = oReq;
                        // Adding the flag values works as a bitwise OR only when each flag appears
                        // once. For example, values 1 and 4 give 5. An empty lstReq leaves iReq at
                        // 0, which sets no request flags.
                        iReq = oR.Sum(x => (int)x);
                    }
                    oRoute.Mode(oMode);
                    oRoute.Request((CIMTConRoute.EnRouteFlags)iReq);


                    CIMTConRoute.EnTypeFlags[] oT = new MetaQuotes.MT5CommonAPI.CIMTConRoute.EnTypeFlags[oRouting.oRouting.lstFlag.Count];
                    for (int i = 0; i < oRouting.oRouting.lstFlag.Count; i++)
                    {
                        MetaQuotes.MT5CommonAPI.CIMTConRoute.EnTypeFlags oFlag = (MetaQuotes.MT5CommonAPI.CIMTConRoute.EnTypeFlags)oRouting.oRouting.lstFlag[i];
                        oT[i] = oFlag;
                        // Type flags are combined in the same way as request flags. For example,
                        // values 2 and 8 give 10, and an empty lstFlag gives 0.
                        iType = oT.Sum(x => (int)x);
                    }
                    oRoute.Type((CIMTConRoute.EnTypeFlags)iType);

                    // iFirst is never advanced, so each pass removes the first dealer until none
                    // remain. The dealer list is then rebuilt from lstLogin alone, replacing the
                    // template's or old dealers.
                    uint iFirst = 0;
                    while (oRoute.DealerTotal() != 0)
                    {
                        CIMTConRouteDealer oDealer = m_Admin.RouteDealerCreate();
                        MTRetCode oDealerDel = oRoute.DealerNext(iFirst, oDealer);
                        if (oDealerDel == MTRetCode.MT_RET_OK)
                        {
                            oRoute.DealerDelete(iFirst);
                        }
                    }
                    // Each login in lstLogin becomes one dealer on the route, added in list order.
                    for (int i = 0; i < oRouting.oRouting.lstLogin.Count; i++)
                    {
                        Int64 iLogin = oRouting.oRouting.lstLogin[i];
                        CIMTConRouteDealer oDealer = m_Admin.RouteDealerCreate();
                        oDealer.Login((UInt64)iLogin);
                        MTRetCode res1 = oRoute.DealerAdd(oDealer);
                    }
                    CIMTConCondition oRC = m_Admin.RouteConditionCreate();
                    // j stays 0, so, like the dealer loop above, each pass removes the first
                    // condition until none remain. Conditions from the template or the old route
                    // are therefore replaced entirely by lstCondition.
                    UInt32 j = 0;
                    //Clean
                    while (oRoute.ConditionTotal() != 0)
                    {
                        CIMTConCondition oCondDel = m_Admin.RouteConditionCreate();
                        MTRetCode res1 = oRoute.ConditionNext(j, oRC);
                        if (res1 == MTRetCode.MT_RET_OK)
                        {
                            CIMTConCondition.EnConditionRule oRule = oRC.Rule();
                            MTRetCode res2 = oRoute.ConditionDelete(j);
                        }
                    }


                    for (int k = 0; k < oRouting.oRouting.lstCondition.Count; k++)
                    {
                        MQ_ROUTING_CONDITION_IN oCond = oRouting.oRouting.lstCondition[k];
                        CIMTConCondition oConC = m_Admin.RouteConditionCreate();

                        // The condition and rule integers are cast straight to the MT5 enums.
                        // oCondType then selects which typed setter receives the string Value.
                        oConC.Condition((CIMTConCondition.EnRouteCondition)oCond.oCond);
                        oConC.Rule((CIMTConCondition.EnConditionRule)oCond.oCondRule);
                        EN_CONDITION_TYPE oCondT = (EN_CONDITION_TYPE)oCond.oCondType;
                        //EN_CONDITION_TYPE.EN_COND_TIME, ValueTime (value);
                        if (oCondT == EN_CONDITION_TYPE.EN_COND_TIME)
                        {
                            // The Convert calls throw on text they cannot parse, for example "abc"
                            // for a number, or any text other than true or false for a boolean.
                            // The exception skips RouteUpdate, so the route is left unchanged on
                            // the server and Result stays false.
                            UInt32 value = Convert.ToUInt32(oCond.Value);
                            oConC.ValueTime(value);
                        }
                        //EN_CONDITION_TYPE.EN_COND_BOOL, ValueBool (Convert.ToBoolean(value));
                        if (oCondT == EN_CONDITION_TYPE.EN_COND_BOOL)
                        {
                            Boolean value = Convert.ToBoolean(oCond.Value);
                            oConC.ValueBool(value);
                        }
                        //EN_CONDITION_TYPE.EN_COND_COLOR, ValueColor(Convert.ToUInt32(value));
                        if (oCondT == EN_CONDITION_TYPE.EN_COND_COLOR)
                        {
                            UInt32 value = Convert.ToUInt32(oCond.Value);
                            oConC.ValueColor(value);
                        }
                        //EN_CONDITION_TYPE.EN_COND_DOUBLE, ValueDouble(Convert.ToDouble(value));
                        if (oCondT == EN_CONDITION_TYPE.EN_COND_DOUBLE)
                        {
                            Double value = Convert.ToDouble(oCond.Value);
                            oConC.ValueDouble(value);
                        }
                        //EN_CONDITION_TYPE.EN_COND_INT, ValueInt (Convert.ToInt64(value));
                        if (oCondT == EN_CONDITION_TYPE.EN_COND_INT)
                        {
                            Int64 value = Convert.ToInt64(oCond.Value);
                            oConC.ValueInt(value);
                        }
                        //EN_CONDITION_TYPE.EN_COND_LEVERAGE, ValueLeverage(Convert.ToInt64(value));
                        if (oCondT == EN_CONDITION_TYPE.EN_COND_LEVERAGE)
                        {
                            Int64 value = Convert.ToInt64(oCond.Value);
                            oConC.ValueLeverage(value);
                        }
                        //EN_CONDITION_TYPE.EN_COND_MONEY, ValueMoney(Convert.ToDouble(value));
                        if (oCondT == EN_CONDITION_TYPE.EN_COND_MONEY)
                        {
                            Double value = Convert.ToDouble(oCond.Value);
                            oConC.ValueMoney(value);
                        }
                        //EN_CONDITION_TYPE.EN_COND_STRING, ValueString(value);
                        if (oCondT == EN_CONDITION_TYPE.EN_COND_STRING)
                        {
                            String value = oCond.Value;
                            oConC.ValueString(value);
                        }
                        //EN_CONDITION_TYPE.EN_COND_UINT, ValueUInt(Convert.ToUInt64(value));
                        if (oCondT == EN_CONDITION_TYPE.EN_COND_UINT)
                        {
                            UInt64 value = Convert.ToUInt64(oCond.Value);
                            oConC.ValueUInt(value);
                        }
                        //EN_CONDITION_TYPE.EN_COND_VOLUME, ValueVolume(Convert.ToUInt64(value));
                        if (oCondT == EN_CONDITION_TYPE.EN_COND_VOLUME)
                        {
                            UInt64 value = Convert.ToUInt64(oCond.Value);
                            oConC.ValueVolume(value);
                        }
                        oRoute.ConditionAdd(oConC);
                    }
                    // RouteUpdate writes the whole edited route in a single call. This covers both
                    // an existing route and a copy renamed from the template, and nothing reaches
                    // the server before this step.
                    MTRetCode oFin = m_Admin.RouteUpdate(oRoute);
                    if (oFin == MTRetCode.MT_RET_OK)
                    {
                        // This success message and the failure message below go to the console
                        // rather than to oLogMsg.
                        Console.WriteLine("ADD_MODIFY_ADM_ROUTING: Routing " + sName + " been added ", LogItemSeverity.Debug);
                        oRet.Result = true;
                        oRet.MSG_USER = "Routing been configured ";
                    }
                    else
                        Console.WriteLine("ADD_MODIFY_ADM_ROUTING: Failed to add " + oFin.ToString(), LogItemSeverity.Error);
                }
            }
            catch (Exception ee)
            {
                oLogMsg.logMsg("ADD_MODIFY_ADM_ROUTING " + ee.Message.ToString(), LogItemSeverity.Error);
            }
            return oRet;
        }

    }
}
