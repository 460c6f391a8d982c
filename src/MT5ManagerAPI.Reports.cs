/*
 * Reads deal history, chart bars and ticks from an MT5 server through the Manager API and reshapes
 * them into report structures. It also sends chart bar deletions, bar updates and single ticks
 * back to the server. Most methods convert between DateTime and a count of seconds after the
 * dtConstant field in both directions, and format returned times as "yyyy.MM.dd HH:mm:ss.fff".
 * Most calls go through the m_Admin connection. GET_MGR_POS_USERID_HIS_ALT and ADD_TICK instead
 * look up a CIMTManagerAPI in htConnection_Object by ManagerIndex. Each method catches every
 * exception, logs it through oLogMsg and returns its result object as far as it was built, so a
 * failure shows as an empty or default result rather than a thrown exception.
 */
using LoggerNxLib;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using StructNxLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MT5ManagerAPI
{
    public partial class MT5ManagerAPI
    {
        #region HISROTY POSITION
        /// <summary>
        /// Builds one account's history for the window from oParam.dtFrom to oParam.dtTo, with
        /// closed trade positions and balance or credit deals, plus account totals. It uses the
        /// m_Admin connection. On any exception it logs and returns whatever was filled in so far,
        /// so a caller cannot tell a partial result from a complete one.
        /// </summary>
        public MQ_MGR_CLOSED_POS_BY_USERID GET_MGR_POS_USERID_HIS(MQ_ADM_POD_PARAM oParam)
        {
            // The result object and its list are created before the try. Even a failure at the
            // first step therefore returns a non-null object with a fresh account object and an
            // empty lstPos.
            MQ_MGR_CLOSED_POS_BY_USERID oRetObj = new MQ_MGR_CLOSED_POS_BY_USERID();
            oRetObj.oAccount = new MQ_MGR_ACCOUNT_INFO();
            oRetObj.lstPos = new List<MQ_ADM_POS>();
            try
            {
                // Trade deals are grouped by position ID. Position lists each ID once in
                // first-seen order, and HtPosition maps the ID to its merged row. DealPosition and
                // HtDealPosition do the same for balance and credit deals, keyed by deal ticket.
                // The keys are boxed UInt64 values, which Hashtable and ArrayList.Contains compare
                // by value.
                ArrayList Position = new ArrayList();
                Hashtable HtPosition = new Hashtable();
                ArrayList DealPosition = new ArrayList();
                Hashtable HtDealPosition = new Hashtable();

                // Convert.ToDateTime accepts whatever oParam carries. A value it cannot convert
                // throws, and the catch then returns the empty result.
                DateTime dtFrom = Convert.ToDateTime(oParam.dtFrom);
                DateTime dtTo = Convert.ToDateTime(oParam.dtTo);

                // The window ends are sent as whole seconds after dtConstant, and the Int64 cast
                // drops any fraction. For example, 10.9 seconds past dtConstant is sent as 10.
                TimeSpan ts = dtFrom - dtConstant;
                TimeSpan te = dtTo - dtConstant;

                // DealRequest fills oDealArray with the account's deals in the window. Any return
                // code other than MT_RET_OK leaves lstPos empty and writes no log entry.
                CIMTDealArray oDealArray = m_Admin.DealCreateArray();
                MTRetCode oRetCode = m_Admin.DealRequest((ulong)oParam.Account,
                                                    (Int64)ts.TotalSeconds,
                                                    (Int64)te.TotalSeconds,
                                                    oDealArray);
                if (oRetCode == MTRetCode.MT_RET_OK)
                {
                    CIMTDeal[] oDealArr = oDealArray.ToArray();
                    for (int i = 0; i < oDealArr.Length; i++)
                    {
                        CIMTDeal oDealData = oDealArr[i];
                        // The action picks the branch. Balance and credit deals go to the per-deal
                        // table, buy and sell deals are merged per position, and deals with any
                        // other action are skipped entirely.
                        CIMTDeal.EnDealAction oAction = (CIMTDeal.EnDealAction)oDealData.Action();
                        // Balance and credit deals have no buy/sell position to group under, so
                        // each one is kept as its own row, keyed by deal ticket.
                        if (oAction == CIMTDeal.EnDealAction.DEAL_BALANCE || oAction == CIMTDeal.EnDealAction.DEAL_CREDIT)
                        {
                            UInt64 DealID = oDealData.Deal();
                            MQ_ADM_POS oPosOi = new MQ_ADM_POS();
                            oPosOi.Cm = oDealData.Comment();
                            oPosOi.Pr = oDealData.Profit();
                            // Deal time is seconds after dtConstant. It is narrowed to int and
                            // added back to dtConstant to rebuild a DateTime, so a deal 90 seconds
                            // after dtConstant prints as dtConstant plus 1 minute 30 seconds.
                            // Balance and credit rows keep this time in TmO.
                            int t = (int)oDealData.Time();
                            DateTime dt = this.dtConstant.AddSeconds((double)t);
                            oPosOi.TmO = dt.ToString("yyyy.MM.dd HH:mm:ss.fff");
                            oPosOi.Pos = (long)oDealData.PositionID();
                            oPosOi.Ord = (long)oDealData.Order();
                            oPosOi.Del = (long)oDealData.Deal();
                            oPosOi.Com = oDealData.Commission();
                            oPosOi.Fe = oDealData.Fee();
                            // BS holds the raw action value. The totals loops below read it to
                            // tell balance rows from credit rows.
                            oPosOi.BS = ((int)oAction);

                            // If the same deal ticket appears twice, only the first copy is kept,
                            // in both the list and the table.
                            if (!DealPosition.Contains(DealID))
                                DealPosition.Add(DealID);

                            if (!HtDealPosition.Contains(DealID))
                                HtDealPosition.Add(DealID, oPosOi);
                        }

                        // Each buy or sell deal is merged into the row for its PositionID, so
                        // several deals of one position become a single row.
                        if (oAction == CIMTDeal.EnDealAction.DEAL_BUY || oAction == CIMTDeal.EnDealAction.DEAL_SELL)
                        {
                            // The first deal seen for a position creates the row and fixes Sy,
                            // Del, L, SL, TP, Pos and Ord from that deal. Later deals only update
                            // the entry and exit fields.
                            UInt64 Position_ID = oDealData.PositionID();
                            if (!HtPosition.Contains(Position_ID))
                            {
                                MQ_ADM_POS oPosi = new MQ_ADM_POS();

                                oPosi.Sy = oDealData.Symbol();
                                oPosi.Com = oDealData.Commission();
                                oPosi.Del = (long)oDealData.Deal();
                                oPosi.L = (long)oDealData.Login();
                                oPosi.SL = oDealData.PriceSL();
                                oPosi.TP = oDealData.PriceTP();
                                oPosi.Pos = (long)oDealData.PositionID();
                                oPosi.Ord = (long)oDealData.Order();

                                CIMTOrder pOrder = m_Admin.OrderCreate();
                                m_Admin.OrderRequest((UInt64)oPosi.Ord, pOrder);

                                // If the first deal seen for a position is ENTRY_OUT, the row gets
                                // close data only, and V, P, TmO and BS keep the defaults of
                                // MQ_ADM_POS. An entry flag other than ENTRY_IN and ENTRY_OUT
                                // creates the row but fills neither set of fields.
                                uint flag = oDealData.Entry();

                                if (!Position.Contains(Position_ID))
                                    Position.Add(Position_ID);

                                CIMTDeal.EnEntryFlag OpenClose = (CIMTDeal.EnEntryFlag)flag;
                                if (OpenClose == CIMTDeal.EnEntryFlag.ENTRY_IN)
                                {
                                    // The entry deal overwrites Com and Fe with its own values, so
                                    // the row ends up with the entry deal's commission and fee
                                    // even when another deal created it.
                                    oPosi.V = (oDealData).Volume();
                                    oPosi.BS = ((int)oAction);
                                    oPosi.Fe = oDealData.Fee();
                                    oPosi.Com = oDealData.Commission();

                                    oPosi.Cm = oDealData.Comment();
                                    oPosi.P = oDealData.Price();
                                    int t = (int)oDealData.Time();
                                    DateTime dt = this.dtConstant.AddSeconds((double)t);
                                    oPosi.TmO = dt.ToString("yyyy.MM.dd HH:mm:ss.fff");
                                }
                                // ENTRY_OUT sets close price, time and profit. With partial
                                // closes, later closing deals add their closed volume and profit,
                                // and the close price and time are the last closing deal's.
                                if (CIMTDeal.EnEntryFlag.ENTRY_OUT == OpenClose)
                                {
                                    // Vc and Pr are assigned here rather than added, because this
                                    // deal is the first one for the row.
                                    oPosi.Vc = oDealData.VolumeClosed();
                                    oPosi.PC = oDealData.Price();
                                    int t = (int)oDealData.Time();
                                    DateTime dt = this.dtConstant.AddSeconds((double)t);
                                    oPosi.TmC = dt.ToString("yyyy.MM.dd HH:mm:ss.fff");
                                    oPosi.Pr = oDealData.Profit();
                                }
                                // Add cannot meet an existing key here, since this branch runs
                                // only when HtPosition lacks Position_ID.
                                HtPosition.Add(Position_ID, oPosi);
                            }
                            else
                            {
                                // This branch handles a position already seen. A second ENTRY_IN
                                // deal overwrites the entry fields, so a position with two entry
                                // deals keeps the last one's volume and price rather than their
                                // sum.
                                MQ_ADM_POS oPosi1 = (MQ_ADM_POS)HtPosition[Position_ID];
                                uint flag1 = oDealData.Entry();
                                CIMTDeal.EnEntryFlag OpenClose = (CIMTDeal.EnEntryFlag)flag1;
                                if (OpenClose == CIMTDeal.EnEntryFlag.ENTRY_IN)
                                {
                                    oPosi1.V = (oDealData).Volume();
                                    oPosi1.BS = ((int)oAction);
                                    oPosi1.Fe = oDealData.Fee();
                                    oPosi1.Com = oDealData.Commission();
                                    oPosi1.Cm = oDealData.Comment();
                                    oPosi1.P = oDealData.Price();
                                    int t = (int)oDealData.Time();
                                    DateTime dt = this.dtConstant.AddSeconds((double)t);
                                    oPosi1.TmO = dt.ToString("yyyy.MM.dd HH:mm:ss.fff");
                                }
                                if (CIMTDeal.EnEntryFlag.ENTRY_OUT == OpenClose)
                                {
                                    // For example, closing deals of 0.3 and 0.2 lots with profits
                                    // 15 and -5 give Vc 0.5 and Pr 10. PC and TmC come from
                                    // whichever of the two was later in the array.
                                    oPosi1.Vc += oDealData.VolumeClosed();
                                    oPosi1.PC = oDealData.Price();
                                    int t = (int)oDealData.Time();
                                    DateTime dt = this.dtConstant.AddSeconds((double)t);
                                    oPosi1.TmC = dt.ToString("yyyy.MM.dd HH:mm:ss.fff");
                                    oPosi1.Pr += oDealData.Profit();
                                }
                                HtPosition[Position_ID] = oPosi1;
                            }

                        }

                    }

                    // Sort orders the boxed position IDs ascending, so trade rows leave in
                    // position-ID order, not in deal order.
                    Position.Sort();
                    for (int i = 0; i < Position.Count; i++)
                    {
                        // The cast unboxes the stored value. It holds because only UInt64 values
                        // are ever added to Position.
                        UInt64 nIndex = (UInt64)Position[i];

                        if (HtPosition.Contains(nIndex))
                        {
                            MQ_ADM_POS oPosi = (MQ_ADM_POS)HtPosition[nIndex];
                            if (oPosi.BS <= (int)CIMTDeal.EnDealAction.DEAL_SELL)
                                oRetObj.oAccount.Profit += oPosi.Pr;
                            // Values 2 and 3 are only reached through balance and credit rows;
                            // trade rows stay at 0 or 1. Amounts of zero or less go into Withdraw,
                            // which therefore holds a negative sum. For example, rows of +100 and
                            // -40 give Deposit 100 and Withdraw -40.
                            if (oPosi.BS == (int)CIMTDeal.EnDealAction.DEAL_BALANCE)
                            {
                                oRetObj.oAccount.Balance += oPosi.Pr;
                                if (oPosi.Pr > 0)
                                    oRetObj.oAccount.Deposit += oPosi.Pr;
                                else
                                    oRetObj.oAccount.Withdraw += oPosi.Pr;
                            }
                            if (oPosi.BS == (int)CIMTDeal.EnDealAction.DEAL_CREDIT)
                            {
                                oRetObj.oAccount.Credit += oPosi.Pr;
                                if (oPosi.Pr > 0)
                                    oRetObj.oAccount.Deposit += oPosi.Pr;
                                else
                                    oRetObj.oAccount.Withdraw += oPosi.Pr;
                            }


                            // Every row in HtPosition is added. A position with only an entry deal
                            // in the window therefore also appears, with Vc, PC and TmC left
                            // unset.
                            oRetObj.lstPos.Add(oPosi);
                        }
                    }

                    // Balance and credit rows come after all trade rows in lstPos, sorted by
                    // deal ticket. They never share one time-ordered list with the trade rows.
                    DealPosition.Sort();
                    for (int j = 0; j < DealPosition.Count; j++)
                    {
                        // The unboxing cast holds because DealPosition only ever receives UInt64
                        // deal tickets.
                        UInt64 nIndex = (UInt64)DealPosition[j];

                        if (HtDealPosition.Contains(nIndex))
                        {
                            MQ_ADM_POS oPosi = (MQ_ADM_POS)HtDealPosition[nIndex];
                            // Rows in this table always carry a balance or credit action in BS, so
                            // Profit stays a sum over trade rows.
                            if (oPosi.BS <= (int)CIMTDeal.EnDealAction.DEAL_SELL)
                                oRetObj.oAccount.Profit += oPosi.Pr;

                            if (oPosi.BS == (int)CIMTDeal.EnDealAction.DEAL_BALANCE)
                            {
                                // Balance and Credit are net sums for the window. Deposit and
                                // Withdraw split the same amounts by sign across both kinds, so
                                // Deposit plus Withdraw always equals Balance plus Credit.
                                oRetObj.oAccount.Balance += oPosi.Pr;
                                if (oPosi.Pr > 0)
                                    oRetObj.oAccount.Deposit += oPosi.Pr;
                                else
                                    oRetObj.oAccount.Withdraw += oPosi.Pr;
                            }
                            if (oPosi.BS == (int)CIMTDeal.EnDealAction.DEAL_CREDIT)
                            {
                                oRetObj.oAccount.Credit += oPosi.Pr;
                                if (oPosi.Pr > 0)
                                    oRetObj.oAccount.Deposit += oPosi.Pr;
                                else
                                    oRetObj.oAccount.Withdraw += oPosi.Pr;
                            }
                            oRetObj.lstPos.Add(oPosi);
                        }
                    }

                }


            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_ADM_RPT_POS_GROUPS " + ex.Message.ToString(), LogItemSeverity.Create);
            }
            return oRetObj;
        }


        /// <summary>
        /// Same as GET_MGR_POS_USERID_HIS, except it runs on the manager connection chosen by
        /// oParam.ManagerIndex. Balance and credit rows also carry no commission or fee here.
        /// </summary>
        public MQ_MGR_CLOSED_POS_BY_USERID GET_MGR_POS_USERID_HIS_ALT(MQ_ADM_POD_PARAM oParam)
        {
            MQ_MGR_CLOSED_POS_BY_USERID oRetObj = new MQ_MGR_CLOSED_POS_BY_USERID();
            oRetObj.oAccount = new MQ_MGR_ACCOUNT_INFO();
            oRetObj.lstPos = new List<MQ_ADM_POS>();
            try
            {
                ArrayList Position = new ArrayList();
                Hashtable HtPosition = new Hashtable();
                ArrayList DealPosition = new ArrayList();
                Hashtable HtDealPosition = new Hashtable();

                DateTime dtFrom = Convert.ToDateTime(oParam.dtFrom);
                DateTime dtTo = Convert.ToDateTime(oParam.dtTo);

                TimeSpan ts = dtFrom - dtConstant;
                TimeSpan te = dtTo - dtConstant;

                // When ManagerIndex is not a key in htConnection_Object, nothing is requested or
                // logged, and the caller gets the empty result.
                if (htConnection_Object.ContainsKey(oParam.ManagerIndex))
                {
                    // The stored object is cast to CIMTManagerAPI. Any other type under that key
                    // throws InvalidCastException, which the catch logs.
                    CIMTManagerAPI m_ManagerAPI = (CIMTManagerAPI)htConnection_Object[oParam.ManagerIndex];

                    CIMTDealArray oDealArray = m_ManagerAPI.DealCreateArray();
                    // From here on the steps match GET_MGR_POS_USERID_HIS one for one, with
                    // m_ManagerAPI in place of m_Admin. The two must be changed together to keep
                    // returning the same shape and totals.
                    MTRetCode oRetCode = m_ManagerAPI.DealRequest((ulong)oParam.Account,
                                                        (Int64)ts.TotalSeconds,
                                                        (Int64)te.TotalSeconds,
                                                        oDealArray);
                    if (oRetCode == MTRetCode.MT_RET_OK)
                    {
                        CIMTDeal[] oDealArr = oDealArray.ToArray();
                        for (int i = 0; i < oDealArr.Length; i++)
                        {
                            CIMTDeal oDealData = oDealArr[i];
                            CIMTDeal.EnDealAction oAction = (CIMTDeal.EnDealAction)oDealData.Action();
                            if (oAction == CIMTDeal.EnDealAction.DEAL_BALANCE || oAction == CIMTDeal.EnDealAction.DEAL_CREDIT)
                            {
                                UInt64 DealID = oDealData.Deal();
                                MQ_ADM_POS oPosOi = new MQ_ADM_POS();
                                oPosOi.Cm = oDealData.Comment();
                                oPosOi.Pr = oDealData.Profit();
                                int t = (int)oDealData.Time();
                                DateTime dt = this.dtConstant.AddSeconds((double)t);
                                oPosOi.TmO = dt.ToString("yyyy.MM.dd HH:mm:ss.fff");
                                oPosOi.Pos = (long)oDealData.PositionID();
                                oPosOi.Ord = (long)oDealData.Order();
                                oPosOi.Del = (long)oDealData.Deal();
                                // Commission and fee are not copied for balance and credit rows
                                // in this variant.
                                oPosOi.BS = ((int)oAction);

                                // A repeated deal ticket keeps only its first copy, the same as in
                                // the m_Admin variant.
                                if (!DealPosition.Contains(DealID))
                                    DealPosition.Add(DealID);

                                if (!HtDealPosition.Contains(DealID))
                                    HtDealPosition.Add(DealID, oPosOi);
                            }

                            if (oAction == CIMTDeal.EnDealAction.DEAL_BUY || oAction == CIMTDeal.EnDealAction.DEAL_SELL)
                            {
                                UInt64 Position_ID = oDealData.PositionID();
                                // As in the m_Admin variant, the first deal of a position fixes
                                // the identifying fields, and later deals update only entry or
                                // exit data.
                                if (!HtPosition.Contains(Position_ID))
                                {
                                    MQ_ADM_POS oPosi = new MQ_ADM_POS();

                                    oPosi.Sy = oDealData.Symbol();
                                    oPosi.Com = oDealData.Commission();
                                    oPosi.Del = (long)oDealData.Deal();
                                    oPosi.L = (long)oDealData.Login();
                                    oPosi.SL = oDealData.PriceSL();
                                    oPosi.TP = oDealData.PriceTP();
                                    oPosi.Pos = (long)oDealData.PositionID();
                                    oPosi.Ord = (long)oDealData.Order();

                                    CIMTOrder pOrder = m_ManagerAPI.OrderCreate();
                                    m_ManagerAPI.OrderRequest((UInt64)oPosi.Ord, pOrder);

                                    uint flag = oDealData.Entry();

                                    if (!Position.Contains(Position_ID))
                                        Position.Add(Position_ID);

                                    CIMTDeal.EnEntryFlag OpenClose = (CIMTDeal.EnEntryFlag)flag;
                                    if (OpenClose == CIMTDeal.EnEntryFlag.ENTRY_IN)
                                    {
                                        oPosi.V = (oDealData).Volume();
                                        oPosi.BS = ((int)oAction);
                                        oPosi.Fe = oDealData.Fee();
                                        oPosi.Com = oDealData.Commission();

                                        oPosi.Cm = oDealData.Comment();
                                        oPosi.P = oDealData.Price();
                                        int t = (int)oDealData.Time();
                                        DateTime dt = this.dtConstant.AddSeconds((double)t);
                                        oPosi.TmO = dt.ToString("yyyy.MM.dd HH:mm:ss.fff");
                                    }
                                    if (CIMTDeal.EnEntryFlag.ENTRY_OUT == OpenClose)
                                    {
                                        oPosi.Vc = oDealData.VolumeClosed();
                                        oPosi.PC = oDealData.Price();
                                        int t = (int)oDealData.Time();
                                        DateTime dt = this.dtConstant.AddSeconds((double)t);
                                        oPosi.TmC = dt.ToString("yyyy.MM.dd HH:mm:ss.fff");
                                        oPosi.Pr = oDealData.Profit();
                                    }
                                    HtPosition.Add(Position_ID, oPosi);
                                }
                                else
                                {
                                    MQ_ADM_POS oPosi1 = (MQ_ADM_POS)HtPosition[Position_ID];
                                    uint flag1 = oDealData.Entry();
                                    CIMTDeal.EnEntryFlag OpenClose = (CIMTDeal.EnEntryFlag)flag1;
                                    if (OpenClose == CIMTDeal.EnEntryFlag.ENTRY_IN)
                                    {
                                        oPosi1.V = (oDealData).Volume();
                                        oPosi1.BS = ((int)oAction);
                                        oPosi1.Fe = oDealData.Fee();
                                        oPosi1.Com = oDealData.Commission();
                                        oPosi1.Cm = oDealData.Comment();
                                        oPosi1.P = oDealData.Price();
                                        int t = (int)oDealData.Time();
                                        DateTime dt = this.dtConstant.AddSeconds((double)t);
                                        oPosi1.TmO = dt.ToString("yyyy.MM.dd HH:mm:ss.fff");
                                    }
                                    if (CIMTDeal.EnEntryFlag.ENTRY_OUT == OpenClose)
                                    {
                                        oPosi1.Vc += oDealData.VolumeClosed();
                                        oPosi1.PC = oDealData.Price();
                                        int t = (int)oDealData.Time();
                                        DateTime dt = this.dtConstant.AddSeconds((double)t);
                                        oPosi1.TmC = dt.ToString("yyyy.MM.dd HH:mm:ss.fff");
                                        oPosi1.Pr += oDealData.Profit();
                                    }
                                    HtPosition[Position_ID] = oPosi1;
                                }

                            }

                        }

                        // Output order matches the m_Admin variant: trade rows in ascending
                        // position ID, then balance and credit rows in ascending deal ticket.
                        Position.Sort();
                        for (int l = 0; l < Position.Count; l++)
                        {
                            UInt64 nIndex = (UInt64)Position[l];

                            if (HtPosition.Contains(nIndex))
                            {
                                MQ_ADM_POS oPosi = (MQ_ADM_POS)HtPosition[nIndex];
                                if (oPosi.BS <= (int)CIMTDeal.EnDealAction.DEAL_SELL)
                                    oRetObj.oAccount.Profit += oPosi.Pr;
                                if (oPosi.BS == (int)CIMTDeal.EnDealAction.DEAL_BALANCE)
                                {
                                    oRetObj.oAccount.Balance += oPosi.Pr;
                                    if (oPosi.Pr > 0)
                                        oRetObj.oAccount.Deposit += oPosi.Pr;
                                    else
                                        oRetObj.oAccount.Withdraw += oPosi.Pr;
                                }
                                if (oPosi.BS == (int)CIMTDeal.EnDealAction.DEAL_CREDIT)
                                {
                                    oRetObj.oAccount.Credit += oPosi.Pr;
                                    if (oPosi.Pr > 0)
                                        oRetObj.oAccount.Deposit += oPosi.Pr;
                                    else
                                        oRetObj.oAccount.Withdraw += oPosi.Pr;
                                }


                                oRetObj.lstPos.Add(oPosi);
                            }
                        }

                        DealPosition.Sort();
                        for (int j = 0; j < DealPosition.Count; j++)
                        {
                            UInt64 nIndex = (UInt64)DealPosition[j];

                            if (HtDealPosition.Contains(nIndex))
                            {
                                MQ_ADM_POS oPosi = (MQ_ADM_POS)HtDealPosition[nIndex];
                                if (oPosi.BS <= (int)CIMTDeal.EnDealAction.DEAL_SELL)
                                    oRetObj.oAccount.Profit += oPosi.Pr;

                                if (oPosi.BS == (int)CIMTDeal.EnDealAction.DEAL_BALANCE)
                                {
                                    oRetObj.oAccount.Balance += oPosi.Pr;
                                    if (oPosi.Pr > 0)
                                        oRetObj.oAccount.Deposit += oPosi.Pr;
                                    else
                                        oRetObj.oAccount.Withdraw += oPosi.Pr;
                                }
                                if (oPosi.BS == (int)CIMTDeal.EnDealAction.DEAL_CREDIT)
                                {
                                    oRetObj.oAccount.Credit += oPosi.Pr;
                                    if (oPosi.Pr > 0)
                                        oRetObj.oAccount.Deposit += oPosi.Pr;
                                    else
                                        oRetObj.oAccount.Withdraw += oPosi.Pr;
                                }
                                oRetObj.lstPos.Add(oPosi);
                            }
                        }

                    }

                }


            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_ADM_RPT_POS_GROUPS " + ex.Message.ToString(), LogItemSeverity.Create);
            }
            return oRetObj;
        }
        #endregion

        #region HISTORY POSITION
        /// <summary>
        /// Returns every deal of the group in oParamObj.Grp between St and Ct as one flat
        /// MQ_ADM_DEAL per deal, with no grouping or totals and an optional symbol filter. The list
        /// is empty when either time fails GET_TIME_FORMET, the request returns a code other than
        /// MT_RET_OK, or an exception is caught before the first row.
        /// </summary>
        public List<MQ_ADM_DEAL> GET_ADM_RPT_DEAL_GROUPS(MQ_ADM_ORD_PARAM oParamObj)
        {
            List<MQ_ADM_DEAL> oRetObj = new List<MQ_ADM_DEAL>();
            try
            {
                string strSymbol = oParamObj.Sym;
                bool Result = false;
                // GET_TIME_FORMET reports through Result whether it could read the text. The same
                // flag is reused for Ct, so the request runs only if both reads succeeded.
                DateTime dtFrom = GET_TIME_FORMET(oParamObj.St,ref Result);
                if (Result)
                {
                    DateTime dtTo = GET_TIME_FORMET(oParamObj.Ct, ref Result);
                    if (Result)
                    {
                        TimeSpan ts = dtFrom - dtConstant;
                        TimeSpan te = dtTo - dtConstant;

                        CIMTDealArray oDealArray = m_Admin.DealCreateArray();
                        // DealRequestByGroup takes Grp as given and the window as seconds after
                        // dtConstant, the same conversion as the per-account requests.
                        MTRetCode oRetCode = m_Admin.DealRequestByGroup(oParamObj.Grp, 
                                                            (Int64)ts.TotalSeconds, 
                                                            (Int64)te.TotalSeconds, 
                                                            oDealArray);
                        if (oRetCode == MTRetCode.MT_RET_OK)
                        {
                            CIMTDeal[] oDealArr = oDealArray.ToArray();
                            for (int i = 0; i < oDealArr.Length; i++)
                            {
                                CIMTDeal oDealData = oDealArr[i];
                                MQ_ADM_DEAL oDealInfo = new MQ_ADM_DEAL();

                                int t = (int)oDealData.Time();
                                DateTime dt = this.dtConstant.AddSeconds((double)t);
                                oDealInfo.Tm = dt.ToString("yyyy.MM.dd HH:mm:ss.fff");

                                oDealInfo.L = (long)oDealData.Login();
                                oDealInfo.Ord = (long)oDealData.Order();
                                oDealInfo.Pos = (long)oDealData.PositionID();
                                oDealInfo.Deal = (long)oDealData.Deal();
                                oDealInfo.Sy = oDealData.Symbol();
                                // Action, entry flag and reason are passed on as raw integers, so
                                // the caller must map them to names itself.
                                oDealInfo.Action = (int)oDealData.Action();
                                oDealInfo.In_Out = (int)oDealData.Entry();
                                oDealInfo.V = (oDealData).Volume();
                                oDealInfo.P = (oDealData).Price();
                                oDealInfo.TP = oDealData.PriceTP();
                                oDealInfo.SL = oDealData.PriceSL();
                                oDealInfo.MA = oDealData.MarketAsk();
                                oDealInfo.MB = oDealData.MarketBid();
                                oDealInfo.ML = oDealData.MarketLast();
                                oDealInfo.Re = (int)oDealData.Reason();
                                oDealInfo.Co = oDealData.Commission();
                                oDealInfo.Fee = oDealData.Fee();
                                oDealInfo.Pr = oDealData.Profit();
                                oDealInfo.Cm = oDealData.Comment();
                                // An empty Sym keeps every deal. Otherwise only deals whose symbol
                                // matches Sym ignoring letter case are kept, so "abc" matches
                                // "ABC". The filter runs after each row is built. Sym must be
                                // non-null when the array has deals, because ToUpper on null
                                // throws and the catch returns the list as built so far.
                                if ((strSymbol.ToUpper().Length > 0) && (oDealInfo.Sy.ToUpper() != strSymbol.ToUpper()))
                                {
                                    continue;
                                }
                                oRetObj.Add(oDealInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_ADM_RPT_ORD_DEALS " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return oRetObj;
        }
        #endregion

        #region DELETE OHLC
        /// <summary>
        /// Deletes the bars of symbol Sy at each time in lstDel with a single ChartDelete call.
        /// Result stays -1 unless that call returns MT_RET_OK. On success Result is the number of
        /// times sent, not a count reported back by the server.
        /// </summary>
        public Ret_INT DEL_ADM_RPT_CHART_OHLC(MQ_ADM_OHLC_DEL oDelReq)
        {
            Ret_INT oRetObj = new Ret_INT();
            oRetObj.Result = -1;
            try
            {
                string strSymbol = oDelReq.Sy;

                // A null lstDel returns Result -1 with neither ERR_DEV nor a log entry.
                if (oDelReq.lstDel != null)
                {
                    // Each time string becomes whole seconds after dtConstant, at the same index
                    // it had in lstDel.
                    Int64[] times = new Int64[oDelReq.lstDel.Count];
                    bool Result = false;

                    for (int i = 0; i < oDelReq.lstDel.Count; i++)
                    {
                        string StrTime = oDelReq.lstDel[i];

                        DateTime dt = Convert.ToDateTime(StrTime);
                        TimeSpan ts = dt - this.dtConstant;
                        Int64 nTime = (Int64)ts.TotalSeconds;
                        times[i] = nTime;
                        // Result turns true as soon as one time converts, so it is false only for
                        // an empty list. A string that fails to convert throws, and the catch
                        // returns with Result -1.
                        Result = true;
                    }

                    if (Result)
                    {
                        // One return code covers the whole batch. On any code other than
                        // MT_RET_OK, Result stays -1 and only ERR_DEV is set.
                        MTRetCode retCode = m_Admin.ChartDelete(strSymbol, times);
                        if (retCode == MTRetCode.MT_RET_OK)
                        {
                            oRetObj.Result = oDelReq.lstDel.Count;
                            oRetObj.MSG_USER = "OHLC deleted " + oDelReq.lstDel.Count.ToString();
                            this.oLogMsg.logMsg("DEL_ADM_RPT_CHART_OHLC: Successfully deleted ", LogItemSeverity.Create);
                        }
                        else
                        {
                            oRetObj.ERR_DEV = "Failed to add, in valid data point ";
                            this.oLogMsg.logMsg("DEL_ADM_RPT_CHART_OHLC: " + oRetObj.ERR_DEV, LogItemSeverity.Error);
                        }
                    }
                    else
                    {
                        oRetObj.ERR_DEV = "Failed to delete, no data point ";
                        this.oLogMsg.logMsg("DEL_ADM_RPT_CHART_OHLC: " + oRetObj.ERR_DEV, LogItemSeverity.Error);
                    }

                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("DEL_ADM_RPT_CHART_OHLC " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return oRetObj;
        }

        /// <summary>
        /// Writes the bars in lst to the chart of symbol Sy with a single ChartUpdate call. Result
        /// is the bar count on success and -1 otherwise. A null or empty list is reported through
        /// ERR_DEV without calling the server.
        /// </summary>
        public Ret_INT ADD_ADM_RPT_CHART_OHlC(MQ_ADM_OHLC_ADD oParamObj)
        {
            Ret_INT oRetObj = new Ret_INT();
            oRetObj.Result = -1;
            try
            {
                string strSymbol = oParamObj.Sy;
                if (oParamObj.lst != null)
                {
                    // The array is sized to the list up front, so slot i holds the bar built from
                    // lst[i].
                    MTChartBar[] nBar = new MTChartBar[oParamObj.lst.Count];

                    if (oParamObj.lst.Count > 0)
                    {

                        for (int i = 0; i < oParamObj.lst.Count; i++)
                        {
                            MQ_ADM_OHLC oOHLC = oParamObj.lst[i];
                            // Only low, volume, open, close, high and datetime are set here. Other
                            // MTChartBar fields, such as tick_volume, are sent with their default
                            // values.
                            MTChartBar bar = new MTChartBar();
                            bar.low = oOHLC.L;
                            bar.volume = (UInt64)oOHLC.V;
                            bar.open = oOHLC.O;
                            bar.close = oOHLC.C;
                            bar.high = oOHLC.H;
                            // A Tm that Convert.ToDateTime cannot parse throws and ends the loop
                            // in the catch, so none of the bars is sent, not even those already
                            // built.
                            DateTime dt = Convert.ToDateTime(oOHLC.Tm);
                            bar.datetime = (Int64)((dt - this.dtConstant).TotalSeconds);
                            // Each bar is logged before sending, so a long list writes one log
                            // line per bar.
                            oLogMsg.logMsg("ADD_ADM_RPT_CHART_OHlC " + bar.low.ToString() + "," + bar.open.ToString() + "," + bar.close.ToString() + "," + bar.high.ToString() + "," + bar.datetime.ToString(), LogItemSeverity.Create);
                            nBar[i] = bar;
                        }

                        // One ChartUpdate carries every bar, so a rejection leaves Result at -1
                        // for the whole list.
                        MTRetCode retCode = m_Admin.ChartUpdate(strSymbol, nBar);
                        if (retCode == MTRetCode.MT_RET_OK)
                        {
                            oRetObj.Result = nBar.Count();
                            this.oLogMsg.logMsg("ADD_ADM_RPT_CHART_OHlC: Successfully added ", LogItemSeverity.Create);
                            oRetObj.Result = oParamObj.lst.Count;
                        }
                        else
                        {
                            oRetObj.ERR_DEV = "Failed to add, in valid data point ";
                            this.oLogMsg.logMsg("ADD_ADM_RPT_CHART_OHlC: Failed to add ", LogItemSeverity.Error);
                        }
                    }
                    else
                    {
                        oRetObj.ERR_DEV = "No data found ";
                        this.oLogMsg.logMsg("ADD_ADM_RPT_CHART_OHlC: Failed to add ", LogItemSeverity.Error);
                    }
                }
                else
                {
                    oRetObj.ERR_DEV = "Invald data structure ";
                    this.oLogMsg.logMsg("ADD_ADM_RPT_CHART_OHlC: No data not found ", LogItemSeverity.Error);
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("ADD_ADM_RPT_CHART_OHlC " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return oRetObj;
        }

        /// <summary>
        /// Returns the bars of Sym between St and Ct from ChartRequest, one MQ_ADM_OHLC per bar in
        /// the order the array holds them. A time that GET_TIME_FORMET rejects gives an empty list.
        /// </summary>
        public List<MQ_ADM_OHLC> GET_ADM_RPT_CHART_OHlC(MQ_ADM_ORD_PARAM oParamObj)
        {
            List<MQ_ADM_OHLC> oRetObj = new List<MQ_ADM_OHLC>();
            try
            {
                bool Result = false;
                DateTime dtFrom = GET_TIME_FORMET(oParamObj.St,ref Result); ;
                if (Result)
                {
                    DateTime dtTo = GET_TIME_FORMET(oParamObj.Ct, ref Result);
                    if (Result)
                    {
                        TimeSpan ts = dtFrom - this.dtConstant;
                        TimeSpan te = dtTo - this.dtConstant;
                        MTRetCode retCode = MTRetCode.MT_RET_OK;
                        // The loop reads only arBars. If that array is null, its Length throws and
                        // the catch returns an empty list.
                        MTChartBar[] arBars = m_Admin.ChartRequest(oParamObj.Sym, (Int64)ts.TotalSeconds, (Int64)te.TotalSeconds, out retCode);

                        for (int i = 0; i < arBars.Length; i++)
                        {
                            MTChartBar tBar = arBars[i];
                            MQ_ADM_OHLC oChart = new MQ_ADM_OHLC();
                            oChart.C = tBar.close;
                            oChart.H = tBar.high;
                            oChart.O = tBar.open;
                            oChart.L = tBar.low;
                            oChart.V = tBar.volume;
                            // TV carries tick_volume alongside the volume kept in V.
                            oChart.TV = tBar.tick_volume;

                            // Bar time is seconds after dtConstant, narrowed to int and added back
                            // to dtConstant before formatting.
                            int t = (int)tBar.datetime;
                            DateTime dt = this.dtConstant.AddSeconds((double)t);
                            oChart.Tm = dt.ToString("yyyy.MM.dd HH:mm:ss.fff");
                            oRetObj.Add(oChart);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_ADM_RPT_CHART_OHlC " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return oRetObj;
        }


        /// <summary>
        /// Returns the ticks of Sym between St and Ct from TickRequest as MQ_ADM_TICK rows with
        /// ask, bid, last, volume and a formatted time. It follows the same steps as
        /// GET_ADM_RPT_CHART_OHlC, and a rejected time gives an empty list.
        /// </summary>
        public List<MQ_ADM_TICK> GET_ADM_RPT_CHART_TICK(MQ_ADM_ORD_PARAM oParamObj)
        {
            List<MQ_ADM_TICK> oRetObj = new List<MQ_ADM_TICK>();
            try
            {
                bool Result = false;

                DateTime dtFrom = GET_TIME_FORMET(oParamObj.St, ref Result); ;
                if (Result)
                {
                    DateTime dtTo = GET_TIME_FORMET(oParamObj.Ct, ref Result);
                    if (Result)
                    {
                        TimeSpan ts = dtFrom - this.dtConstant;
                        TimeSpan te = dtTo - this.dtConstant;

                        MTRetCode retCode = MTRetCode.MT_RET_OK;
                        MTTickShort[] arTicks = m_Admin.TickRequest(oParamObj.Sym, (Int64)ts.TotalSeconds, (Int64)te.TotalSeconds, out retCode);

                        for (int i = 0; i < arTicks.Length; i++)
                        {
                            MTTickShort tTick = arTicks[i];
                            MQ_ADM_TICK oTick = new MQ_ADM_TICK();
                            oTick.A = tTick.ask;
                            oTick.B = tTick.bid;
                            oTick.L = tTick.last;
                            oTick.V = tTick.volume;
                            // Tick time goes through the same seconds-after-dtConstant conversion
                            // as bar time. No sub-second part of the tick is used, so ticks within
                            // one second print the same time text.
                            int t = (int)tTick.datetime;
                            DateTime dt = this.dtConstant.AddSeconds((double)t);
                            oTick.dt = dt.ToString("yyyy.MM.dd HH:mm:ss.fff");
                            oRetObj.Add(oTick);
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_ADM_RPT_SYM_CHART " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return oRetObj;
        }
        #endregion

        /// <summary>
        /// Sends one price tick for a symbol through the manager connection chosen by ManagerIndex.
        /// Result is true only when TickAdd returns MT_RET_OK. A missing ManagerIndex returns false
        /// with no message and no log entry.
        /// </summary>
        public Ret_BOOL ADD_TICK(MQ_SYMBOL_TICK oSymbolTick)
        {
            Ret_BOOL oRetObj = new Ret_BOOL();
            oRetObj.Result = false;
            try
            {
                if (htConnection_Object.ContainsKey(oSymbolTick.ManagerIndex))
                {
                    CIMTManagerAPI m_ManagerAPI = (CIMTManagerAPI)htConnection_Object[oSymbolTick.ManagerIndex];

                    MTTick tick = new MTTick();

                    tick.symbol = oSymbolTick.Symbol;
                    tick.ask = oSymbolTick.ASK;
                    tick.bid = oSymbolTick.BID;
                    tick.last = oSymbolTick.LTP;
                    // Volume is always sent as 0 and bank as a fixed string. Only the ask and bid
                    // flags are set, so last is filled in but carries no flag of its own.
                    tick.volume = 0;
                    tick.bank = "ee";
                    tick.flags = MTTick.EnTickFlags.TICK_FLAG_ASK | MTTick.EnTickFlags.TICK_FLAG_BID;

                    // The symbol is passed twice, once as the first argument and once inside tick.
                    // A code other than MT_RET_OK leaves Result false and sets only MSG_USER.
                    MTRetCode res = m_ManagerAPI.TickAdd(tick.symbol, tick);
                    if (res == MTRetCode.MT_RET_OK)
                    {
                        oRetObj.MSG_USER = "Symbol Tick addedd successfully ";
                        oRetObj.Result = true;
                    }
                    else
                        oRetObj.MSG_USER = "Failed to put tick";
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("ADD_TICK " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return oRetObj;
        }

    }
}
