/*
 * Reads the open positions and pending orders of every account in a manager's groups, and rewrites
 * the price and times of a booked deal and its order. The two readers look the manager up through
 * m_Admin to get its group list, then query the session stored in htConnection_Object under the
 * class's ManagerIndex member, one group at a time, and flatten each record into a short-named
 * row. EDIT_OPEN_TRADE takes the session index as a parameter instead. Each method catches any
 * exception and logs it through oLogMsg, so a failure part way returns the rows gathered so far
 * or, for EDIT_OPEN_TRADE, an ERR_DEV text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using StructNxLib;

namespace MT5ManagerAPI
{
    public partial class MT5ManagerAPI
    {
        /// <summary>
        /// Open positions of every account in the manager's groups, read through the most recently
        /// connected session. An unknown manager or no session gives an empty list; a position in
        /// two of the manager's groups is listed once.
        /// </summary>
        public List<MQ_ADM_POS> GET_MGR_POSs(MQ_MGR_DATA_REQ_BY_MID oReq)
        {
            List<MQ_ADM_POS> lstPos = new List<MQ_ADM_POS>();
            try
            {
                CIMTConManager oMgr = m_Admin.ManagerCreate();
                // A failed manager lookup or no session under ManagerIndex skips the whole read
                // without logging, so the caller gets an empty list that looks the same as a
                // manager with no positions.
                if (m_Admin.ManagerGet((ulong)oReq.ManagerID, oMgr) == MTRetCode.MT_RET_OK && htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI oManager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    // htSeen is shared across the whole group loop, so the first group to return a
                    // position keeps it: if groups 0 and 1 both return position 55, only the row
                    // read under group 0 is added.
                    Hashtable htSeen = new Hashtable();
                    for (uint g = 0; g < oMgr.GroupTotal(); g++)
                    {
                        CIMTPositionArray oPositions = oManager.PositionCreateArray();
                        // A failed group request skips only that group; positions from the other
                        // groups are still collected.
                        if (oManager.PositionRequestByGroup(oMgr.GroupNext(g), oPositions) != MTRetCode.MT_RET_OK)
                            continue;
                        foreach (CIMTPosition oPosition in oPositions.ToArray())
                        {
                            if (htSeen.Contains(oPosition.Position()))
                                continue;
                            htSeen.Add(oPosition.Position(), null);
                            MQ_ADM_POS oPos = new MQ_ADM_POS();
                            oPos.L = (long)oPosition.Login();
                            oPos.Pos = (long)oPosition.Position();
                            oPos.Sy = oPosition.Symbol();
                            // BS is the raw action number cast to int, with no mapping to a named
                            // buy or sell value.
                            oPos.BS = (int)oPosition.Action();
                            oPos.V = oPosition.Volume();
                            oPos.P = oPosition.PriceOpen();
                            oPos.PC = oPosition.PriceCurrent();
                            oPos.SL = oPosition.PriceSL();
                            oPos.TP = oPosition.PriceTP();
                            oPos.Pr = oPosition.Profit();
                            oPos.Cm = oPosition.Comment();
                            // The server's creation time is added in seconds to dtConstant, so a
                            // TimeCreate of 90 gives dtConstant plus 1 minute 30 seconds,
                            // formatted with dots in the date and milliseconds at the end.
                            oPos.TmO = dtConstant.AddSeconds(oPosition.TimeCreate()).ToString("yyyy.MM.dd HH:mm:ss.fff");
                            lstPos.Add(oPos);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_MGR_POSs " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return lstPos;
        }

        /// <summary>
        /// Pending orders of every account in the manager's groups, read the same way as
        /// GET_MGR_POSs.
        /// </summary>
        public List<MQ_ADM_ORD> GET_MGR_ORDS(MQ_MGR_DATA_REQ_BY_MID oReq)
        {
            List<MQ_ADM_ORD> lstOrd = new List<MQ_ADM_ORD>();
            try
            {
                CIMTConManager oMgr = m_Admin.ManagerCreate();
                if (m_Admin.ManagerGet((ulong)oReq.ManagerID, oMgr) == MTRetCode.MT_RET_OK && htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI oManager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    // Orders are deduplicated by ticket across groups, the same way positions are
                    // above.
                    Hashtable htSeen = new Hashtable();
                    for (uint g = 0; g < oMgr.GroupTotal(); g++)
                    {
                        CIMTOrderArray oOrders = oManager.OrderCreateArray();
                        if (oManager.OrderRequestByGroup(oMgr.GroupNext(g), oOrders) != MTRetCode.MT_RET_OK)
                            continue;
                        foreach (CIMTOrder oOrder in oOrders.ToArray())
                        {
                            if (htSeen.Contains(oOrder.Order()))
                                continue;
                            htSeen.Add(oOrder.Order(), null);
                            MQ_ADM_ORD oOrd = new MQ_ADM_ORD();
                            oOrd.L = (long)oOrder.Login();
                            oOrd.Ord = (long)oOrder.Order();
                            oOrd.Sy = oOrder.Symbol();
                            oOrd.BS = (int)oOrder.Type();
                            oOrd.V = oOrder.VolumeCurrent();
                            oOrd.P = oOrder.PriceOrder();
                            oOrd.SL = oOrder.PriceSL();
                            oOrd.TP = oOrder.PriceTP();
                            oOrd.Cm = oOrder.Comment();
                            // TimeSetup is converted to text the same way as the position creation
                            // time above.
                            oOrd.TmS = dtConstant.AddSeconds(oOrder.TimeSetup()).ToString("yyyy.MM.dd HH:mm:ss.fff");
                            lstOrd.Add(oOrd);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_MGR_ORDS " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return lstOrd;
        }

        /// <summary>
        /// Rewrites a booked trade with the caller's price and time: the deal's price and time, and
        /// the order's price and setup and done times. Result is true only when the deal update is
        /// accepted.
        /// </summary>
        public Ret_BOOL EDIT_OPEN_TRADE(int ManagerIndex, long DealId, int Ticket, double Price, long TimeStamp_Sec)
        {
            Ret_BOOL oRet = new Ret_BOOL();
            oRet.Result = false;
            try
            {
                // ManagerIndex here is the parameter, which hides the class member of the same
                // name that GET_MGR_POSs and GET_MGR_ORDS use.
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI oManager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    CIMTDeal oDeal = oManager.DealCreate();
                    // A deal that cannot be read leaves Result false, yet the order below is still
                    // looked up and rewritten.
                    if (oManager.DealRequest((ulong)DealId, oDeal) == MTRetCode.MT_RET_OK)
                    {
                        oDeal.Price(Price);
                        // The one TimeStamp_Sec value becomes the deal time and both the order's
                        // setup and done times.
                        oDeal.Time(TimeStamp_Sec);
                        oRet.Result = oManager.DealUpdate(oDeal) == MTRetCode.MT_RET_OK;
                    }
                    CIMTOrder oOrder = oManager.OrderCreate();
                    if (oManager.OrderRequest((ulong)Ticket, oOrder) == MTRetCode.MT_RET_OK)
                    {
                        oOrder.PriceOrder(Price);
                        oOrder.TimeSetup(TimeStamp_Sec);
                        oOrder.TimeDone(TimeStamp_Sec);
                        // An order that is missing or rejected leaves Result and ERR_DEV as the
                        // deal step set them.
                        oManager.OrderUpdate(oOrder);
                    }
                    if (!oRet.Result)
                        oRet.ERR_DEV = "Failed to update deal " + DealId.ToString();
                }
                else
                    oRet.ERR_DEV = "Invalid Manager Index ";
            }
            catch (Exception ex)
            {
                // An exception after a successful DealUpdate, for example in OrderRequest, returns
                // Result true with ERR_DEV also filled, so callers see both.
                oRet.ERR_DEV = "EDIT_OPEN_TRADE " + ex.Message.ToString();
                oLogMsg.logMsg("EDIT_OPEN_TRADE " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return oRet;
        }
    }
}
