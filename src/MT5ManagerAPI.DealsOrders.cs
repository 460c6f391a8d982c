/*
 * Reads an account's deals and history orders from an MT5 manager connection over a time range and
 * maps them into the program's own record types. It also sends dealer trade requests and reads a
 * symbol's last bid. Every method looks up the CIMTManagerAPI in htConnection_Object by
 * ManagerIndex and returns an empty or default result when that index is absent. The range readers
 * parse both time strings with GET_TIME_FORMET, turn them into seconds after dtConstant, and stop
 * early if either string fails to parse. MAKE_TRADE_DEAL_v2 calls GET_DEAL_ALL after a successful
 * send to find the deal it made, and errors are logged through oLogMsg rather than thrown.
 */
using LoggerNxLib;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using StructNxLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace MT5ManagerAPI
{
    public partial class MT5ManagerAPI
    {
        /// <summary>
        /// Builds USER_DEAL records for every deal of the account in the range and totals them on
        /// the way. Balance and credit deals feed Deposit or Withdraw, and every other deal action
        /// feeds Commission and Profit. If the manager index is unknown, a time string is invalid
        /// or the request fails, the result has an empty lstDeal and zero totals. An exception
        /// mid-loop is logged, and the records added before it are kept.
        /// </summary>
        public USER_DEAL_ALL GET_USER_DEALS(long Account, string _StartTm, string _EndTm, int ManagerIndex)
        {
            USER_DEAL_ALL ret = new USER_DEAL_ALL();
            try
            {
                ret.lstDeal = new List<USER_DEAL>();
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {

                    CIMTManagerAPI managerApi = (CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    //get start and end datetime converted to Unix timestamp

                    bool IsValidData = false;
                    // IsValidData is reused for both parses, so the end time is parsed only when
                    // the start time parsed, and the request runs only when both did.
                    DateTime StartTm = GET_TIME_FORMET(_StartTm, ref IsValidData);
                    if (IsValidData)
                    {
                        DateTime EndTm = GET_TIME_FORMET(_EndTm, ref IsValidData);
                        if (IsValidData)
                        {
                            // The MT5 range is given in whole seconds after dtConstant, so a start
                            // one day after dtConstant becomes 86400. Convert.ToInt64 rounds any
                            // fractional second to the nearest whole number rather than truncating
                            // it.
                            TimeSpan StartTSpan = StartTm - dtConstant;
                            TimeSpan EndTSpan = EndTm - dtConstant;

                            //create buffer for deals
                            CIMTDealArray deals = managerApi.DealCreateArray();

                            //request deals by a login
                            MTRetCode res = managerApi.DealRequest((UInt64)Account, Convert.ToInt64(StartTSpan.TotalSeconds), Convert.ToInt64(EndTSpan.TotalSeconds), deals);
                            // Any return code other than OK, including no deals found, leaves the
                            // list empty without logging.
                            if (res == MTRetCode.MT_RET_OK)
                            {
                                CIMTDeal[] _deals = deals.ToArray();

                                for (int i = 0; i < _deals.Length; i++)
                                {
                                    CIMTDeal oDeal = _deals[i];
                                    USER_DEAL oDoneDeal = new USER_DEAL();
                                    oDoneDeal.Account = Account;
                                    oDoneDeal.Profit = oDeal.Profit();
                                    oDoneDeal.Symbol = "";

                                    // Balance and credit deals carry no symbol, price or volume,
                                    // so they get a reduced mapping. All other actions, not only
                                    // buy and sell, take the trade branch below.
                                    CIMTDeal.EnDealAction type = (CIMTDeal.EnDealAction)oDeal.Action();
                                    if ((type == CIMTDeal.EnDealAction.DEAL_BALANCE) || (type == CIMTDeal.EnDealAction.DEAL_CREDIT))
                                    {
                                        if (CIMTDeal.EnDealAction.DEAL_BALANCE == type)
                                        {
                                            oDoneDeal.oSubType = BALANCE_CREDIT.BALANCE;     //1 for Balance
                                            // A zero amount leaves oTransType at its default. It
                                            // still goes to the Deposit side below, where it adds
                                            // nothing.
                                            if (oDoneDeal.Profit != 0)
                                            {
                                                if (oDoneDeal.Profit > 0)
                                                    oDoneDeal.oTransType = DEPOIST_WITDRAW.DEPOIST;
                                                else
                                                    oDoneDeal.oTransType = DEPOIST_WITDRAW.WITDRAW;
                                            }

                                            // Withdraw accumulates the negative amounts as they
                                            // are, so it ends up zero or negative. For example,
                                            // deals of +100 and -40 give Deposit 100 and Withdraw
                                            // -40.
                                            if (oDoneDeal.Profit < 0)
                                                ret.Withdraw += oDoneDeal.Profit;
                                            else
                                                ret.Deposit += oDoneDeal.Profit;
                                        }
                                        if (CIMTDeal.EnDealAction.DEAL_CREDIT == type)
                                        {
                                            oDoneDeal.oSubType = BALANCE_CREDIT.CREDIT;     //2 for Credit
                                            if (oDoneDeal.Profit != 0)
                                            {
                                                if (oDoneDeal.Profit > 0)
                                                    oDoneDeal.oTransType = DEPOIST_WITDRAW.DEPOIST;
                                                else
                                                    oDoneDeal.oTransType = DEPOIST_WITDRAW.WITDRAW;
                                            }

                                            if (oDoneDeal.Profit < 0)
                                                ret.Withdraw += oDoneDeal.Profit;
                                            else
                                                ret.Deposit += oDoneDeal.Profit;
                                        }
                                        // The ids are narrowed from UInt64 with an unchecked cast,
                                        // so a value above Int64.MaxValue would come out negative.
                                        oDoneDeal.OrderID = (Int64)oDeal.Order();
                                        oDoneDeal.PositionID = (Int64)oDeal.PositionID();
                                        oDoneDeal.DealID = (Int64)oDeal.Deal();
                                        oDoneDeal.Comment = oDeal.Comment();

                                        // Deal time is seconds after dtConstant and is turned back
                                        // into a local display string, for example 90061 seconds
                                        // becomes the second day of dtConstant's calendar at
                                        // 01:01:01.
                                        double epoch_seconds = Convert.ToDouble(oDeal.Time());
                                        DateTime new_datetime = dtConstant.AddSeconds(epoch_seconds);
                                        oDoneDeal.Timestamp = new_datetime.ToString("yyyy-MM-dd HH:mm:ss");
                                    }
                                    else
                                    {
                                        oDoneDeal.oSubType = BALANCE_CREDIT.TRADE;
                                        oDoneDeal.oINT = DEAL_IN_OUT.IN;
                                        // Only ENTRY_OUT is marked OUT. ENTRY_IN and every other
                                        // entry flag keep the IN set just above.
                                        CIMTDeal.EnEntryFlag _Entry_Type = (CIMTDeal.EnEntryFlag)oDeal.Entry();
                                        if (_Entry_Type == CIMTDeal.EnEntryFlag.ENTRY_OUT)
                                            oDoneDeal.oINT = DEAL_IN_OUT.OUT;

                                        // Buy_Sell takes the raw action number, so the BUY_SELL_I
                                        // values must line up with the MT5 deal action numbers for
                                        // buy and sell to map correctly.
                                        oDoneDeal.Buy_Sell = (BUY_SELL_I)oDeal.Action();

                                        oDoneDeal.OrderID = (Int64)oDeal.Order();
                                        oDoneDeal.PositionID = (Int64)oDeal.PositionID();
                                        oDoneDeal.DealID = (Int64)oDeal.Deal();
                                        oDoneDeal.Comment = oDeal.Comment();

                                        oDoneDeal.Commission = oDeal.Commission();
                                        oDoneDeal.Price = Convert.ToDouble(oDeal.Price());
                                        oDoneDeal.Symbol = oDeal.Symbol();
                                        oDoneDeal.Volume = oDeal.Volume();

                                        double epoch_seconds = Convert.ToDouble(oDeal.Time());
                                        DateTime new_datetime = dtConstant.AddSeconds(epoch_seconds);

                                        oDoneDeal.Timestamp = new_datetime.ToString("yyyy-MM-dd HH:mm:ss");
                                        oDoneDeal.Commission = oDeal.Commission();
                                        oDoneDeal.SL = oDeal.PriceSL();
                                        oDoneDeal.TP = oDeal.PriceTP();
                                        ret.Swap += 0;
                                        // Only trade-branch deals reach these totals. Balance and
                                        // credit amounts never count toward Commission or Profit.
                                        ret.Commission += oDoneDeal.Commission;
                                        ret.Profit += oDoneDeal.Profit;
                                    }
                                    // Every deal is added whichever branch it took, so
                                    // lstDeal.Count equals the number of deals the server
                                    // returned.
                                    ret.lstDeal.Add(oDoneDeal);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_USER_DEALS: " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return ret;
        }
        /// <summary>
        /// Lists the account's history orders in the range as USER_ORD records with short field
        /// names, one per order returned. It has the same early exits and empty-list results as
        /// GET_USER_DEALS.
        /// </summary>
        public USER_ORD_ALL GET_USER_ORDS(long Account, string _StartTm, string _EndTm, int ManagerIndex)
        {
            USER_ORD_ALL ret = new USER_ORD_ALL();
            ret.lstOrd = new List<USER_ORD>();
            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI managerApi = (CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    //get start and end datetime converted to Unix timestamp
                    bool IsValidData = false;
                    DateTime StartTm = GET_TIME_FORMET(_StartTm, ref IsValidData);
                    if (IsValidData)
                    {
                        DateTime EndTm = GET_TIME_FORMET(_EndTm, ref IsValidData);
                        if (IsValidData)
                        {
                            // Here the seconds are cast to Int64, which truncates a fractional
                            // second. The deal readers round it instead.
                            TimeSpan StartTSpan = StartTm - dtConstant;
                            TimeSpan EndTSpan = EndTm - dtConstant;

                            CIMTOrderArray orders = managerApi.OrderCreateArray();
                            UInt64[] arrLogin = { (UInt64)Account };
                            // HistoryRequestByLogins takes an array of logins, and this call
                            // passes a one-element array holding only this account.
                            MTRetCode res = managerApi.HistoryRequestByLogins(arrLogin, (Int64)StartTSpan.TotalSeconds, (Int64)EndTSpan.TotalSeconds, orders);

                            if (res == MTRetCode.MT_RET_OK)
                            {
                                CIMTOrder[] _orders = orders.ToArray();
                                for (int i = 0; i < _orders.Length; i++)
                                {
                                    CIMTOrder oOrder = _orders[i];
                                    USER_ORD oUSER_ORD = new USER_ORD();
                                    oUSER_ORD.OId = (Int64)oOrder.Order();
                                    oUSER_ORD.S = oOrder.Symbol();
                                    oUSER_ORD.Pr = oOrder.PriceOrder();
                                    oUSER_ORD.TP = oOrder.PriceTP();
                                    oUSER_ORD.SL = oOrder.PriceSL();
                                    oUSER_ORD.VF = oOrder.VolumeCurrent();
                                    oUSER_ORD.V = oOrder.VolumeInitial();
                                    // State, Reason and Type are cast by number into the local
                                    // OrderState, PlacedType and OrderType enums, so those enums
                                    // must keep the MT5 numbering.
                                    oUSER_ORD.St = (OrderState)oOrder.State();
                                    oUSER_ORD.Pt = (PlacedType)oOrder.Reason();
                                    oUSER_ORD.BS = (OrderType)oOrder.Type();
                                    // Tm keeps the raw setup time in seconds; unlike the deal
                                    // readers, it is not turned into a date string.
                                    oUSER_ORD.Tm = oOrder.TimeSetup();

                                    ret.lstOrd.Add(oUSER_ORD);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_USER_ORDS: " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return ret;
        }
        /// <summary>
        /// Reads the account's order history in the range into USER_ORDER entries.
        /// </summary>
        public USER_ORDER_ALL GET_USER_ORDERS(long Account, string _StartTm, string _EndTm, int ManagerIndex)
        {

            // Uses the same request as GET_USER_ORDS but keeps account and position ids instead of
            // state, type and time.
            USER_ORDER_ALL ret = new USER_ORDER_ALL();
            ret.lstOrd = new List<USER_ORDER>();
            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI managerApi = (CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    //get start and end datetime converted to Unix timestamp
                    bool IsValidData = false;
                    DateTime StartTm = GET_TIME_FORMET(_StartTm, ref IsValidData);
                    if (IsValidData)
                    {
                        DateTime EndTm = GET_TIME_FORMET(_EndTm, ref IsValidData);
                        if (IsValidData)
                        {
                            TimeSpan StartTSpan = StartTm - dtConstant;
                            TimeSpan EndTSpan = EndTm - dtConstant;

                            CIMTOrderArray orders = managerApi.OrderCreateArray();
                            UInt64[] arrLogin = { (UInt64)Account };
                            MTRetCode res = managerApi.HistoryRequestByLogins(arrLogin, (Int64)StartTSpan.TotalSeconds, (Int64)EndTSpan.TotalSeconds, orders);

                            if (res == MTRetCode.MT_RET_OK)
                            {
                                CIMTOrder[] _orders = orders.ToArray();
                                for (int i = 0; i < _orders.Length; i++)
                                {

                                    CIMTOrder oOrder = _orders[i];
                                    USER_ORDER oUSER_ORD = new USER_ORDER();

                                    oUSER_ORD.Account = Account;
                                    oUSER_ORD.PosID = (Int64)oOrder.PositionID();
                                    oUSER_ORD.OrderID = (Int64)oOrder.Order();
                                    // Amount takes the order price, and VolumeFill and Volume take
                                    // the current and initial volumes as MT5 reports them.
                                    oUSER_ORD.Amount = oOrder.PriceOrder();
                                    oUSER_ORD.TP = oOrder.PriceTP();
                                    oUSER_ORD.SL = oOrder.PriceSL();
                                    oUSER_ORD.Symbol = oOrder.Symbol();
                                    oUSER_ORD.VolumeFill = oOrder.VolumeCurrent();
                                    oUSER_ORD.Volume = oOrder.VolumeInitial();
                                    ret.lstOrd.Add(oUSER_ORD);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_USER_ORDER: " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return ret;
        }
        /// <summary>
        /// Maps the account's deals in the range into CLOSED records. It keeps balance and credit
        /// deals, and buy and sell deals whose entry is IN or OUT. Other deal actions and other
        /// entry flags are dropped. ERR_COUNT becomes 1 only on a failed request other than
        /// not-found. Any exception triggers a reconnect attempt for the manager.
        /// </summary>
        public CLOSED_ALL GET_DEAL_ALL(long MT4Accont, string _StartTm, string _EndTm, int ManagerIndex)
        {
            CLOSED_ALL oCLOSED_ALL = new CLOSED_ALL();
            oCLOSED_ALL.lstCLOSE = new List<CLOSED>();
            // ERR_COUNT stays 0 when the account has no deals in the range, so callers can tell an
            // empty history from a failed fetch.
            oCLOSED_ALL.ERR_COUNT = 0;
            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI managerApi = (CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    //get start and end datetime converted to Unix timestamp
                    bool IsValidData = false;
                    DateTime StartTm = GET_TIME_FORMET(_StartTm, ref IsValidData);
                    if (IsValidData)
                    {
                        DateTime EndTm = GET_TIME_FORMET(_EndTm, ref IsValidData);
                        if (IsValidData)
                        {
                            TimeSpan StartTSpan = StartTm - dtConstant;
                            TimeSpan EndTSpan = EndTm - dtConstant;

                            CIMTDealArray deals = managerApi.DealCreateArray();
                            MTRetCode res = managerApi.DealRequest((ulong)MT4Accont, Convert.ToInt64(StartTSpan.TotalSeconds), Convert.ToInt64(EndTSpan.TotalSeconds), deals);

                            if (res == MTRetCode.MT_RET_OK)
                            {
                                CIMTDeal[] _deals = deals.ToArray();

                                for (int i = 0; i < _deals.Length; i++)
                                {
                                    CIMTDeal oDeal = _deals[i];
                                    CLOSED oTradeRecord = new CLOSED();

                                    CIMTDeal.EnDealAction type = (CIMTDeal.EnDealAction)oDeal.Action();
                                    // Balance and credit records carry the amount in Profit and
                                    // mark the kind in oBSFlag. Symbol, comment and prices are
                                    // blanked, and the lot is not set.
                                    if ((type == CIMTDeal.EnDealAction.DEAL_BALANCE) || (type == CIMTDeal.EnDealAction.DEAL_CREDIT))
                                    {
                                        UInt64 _OrderID = oDeal.Order();
                                        UInt64 _PositionID = oDeal.PositionID();
                                        UInt64 _DealID = oDeal.Deal();

                                        // Convert.ToInt32 throws OverflowException for an id above
                                        // Int32.MaxValue. That ends the loop in the catch below,
                                        // with the records added so far kept.
                                        oTradeRecord.Ticket = Convert.ToInt32(_OrderID);
                                        oTradeRecord.DealId = Convert.ToInt64(_DealID);
                                        oTradeRecord.PositionId = Convert.ToInt32(_PositionID);
                                        oTradeRecord.MT4Account = MT4Accont;
                                        oTradeRecord.Profit = oDeal.Profit();
                                        if (CIMTDeal.EnDealAction.DEAL_BALANCE == type)    // DEAL_BALANCE
                                            oTradeRecord.oBSFlag = BUY_SELL.Balance;
                                        if (CIMTDeal.EnDealAction.DEAL_CREDIT == type)    // DEAL_CREDIT
                                            oTradeRecord.oBSFlag = BUY_SELL.Credit;

                                        double epoch_seconds = Convert.ToDouble(oDeal.Time());

                                        // Timestamp keeps the raw seconds after dtConstant, while
                                        // trade records below also get a formatted Close_Time.
                                        oTradeRecord.Timestamp = epoch_seconds;
                                        oTradeRecord.Symbol = "";
                                        oTradeRecord.Comment = "";
                                        oTradeRecord.Open_Price = 0;
                                        oTradeRecord.Close_Price = 0;
                                        oCLOSED_ALL.lstCLOSE.Add(oTradeRecord);
                                    }

                                    if ((CIMTDeal.EnDealAction.DEAL_BUY == type) || (CIMTDeal.EnDealAction.DEAL_SELL == type))
                                    {
                                        CIMTDeal.EnEntryFlag _Entry_Type = (CIMTDeal.EnEntryFlag)oDeal.Entry();
                                        // Deals with any other entry flag fall through without
                                        // being added, so lstCLOSE can be shorter than the deal
                                        // array.
                                        if ((_Entry_Type == CIMTDeal.EnEntryFlag.ENTRY_IN) || (CIMTDeal.EnEntryFlag.ENTRY_OUT == _Entry_Type))
                                        {
                                            // Only exits are flagged Close. An ENTRY_IN deal keeps
                                            // whatever uTradeFlag a new CLOSED starts with.
                                            if (CIMTDeal.EnEntryFlag.ENTRY_OUT == _Entry_Type)
                                            {
                                                oTradeRecord.uTradeFlag = OPEN_CLOSE.Close;
                                            }

                                            UInt64 _OrderID = oDeal.Order();
                                            UInt64 _PositionID = oDeal.PositionID();
                                            UInt64 _DealID = oDeal.Deal();

                                            oTradeRecord.Ticket = Convert.ToInt32(_OrderID);
                                            oTradeRecord.DealId = Convert.ToInt64(_DealID);
                                            oTradeRecord.PositionId = Convert.ToInt32(_PositionID);
                                            // No swap amount is read for a deal, so Swap is 0, as
                                            // in the other deal lists.
                                            oTradeRecord.Swap = 0;
                                            oTradeRecord.MT4Account = MT4Accont;
                                            oTradeRecord.Profit = oDeal.Profit();
                                            oTradeRecord.Comment = oDeal.Comment();

                                            // MT5 deal volume is in ten-thousandths of a lot, so
                                            // 15000 becomes 1.5 lots. The value is rounded to two
                                            // decimals.
                                            double lots = Convert.ToDouble((int)oDeal.Volume()) / 10000;
                                            oTradeRecord.Lot = Math.Round(lots, 2);
                                            oTradeRecord.Commission = oDeal.Commission();

                                            double epoch_seconds = Convert.ToDouble(oDeal.Time());

                                            DateTime new_datetime = dtConstant.AddSeconds(epoch_seconds);
                                            oTradeRecord.Close_Time = new_datetime.ToString("yyyy-MM-dd HH:mm:ss");

                                            // Sell is the default, and only DEAL_BUY switches it,
                                            // which is correct here because only buy and sell
                                            // deals reach this point.
                                            oTradeRecord.oBSFlag = BUY_SELL.Sell;
                                            if (CIMTDeal.EnDealAction.DEAL_BUY == type)    // DEAL_BUY Open
                                                oTradeRecord.oBSFlag = BUY_SELL.Buy;

                                            // Open_Price is the deal's own price and Close_Price
                                            // is the position price the deal reports, whichever
                                            // side the deal is on.
                                            oTradeRecord.Open_Price = Convert.ToDouble(oDeal.Price());
                                            oTradeRecord.Close_Price = Convert.ToDouble(oDeal.PricePosition());
                                            oTradeRecord.Timestamp = epoch_seconds;
                                            oTradeRecord.Symbol = oDeal.Symbol();
                                            // MAKE_TRADE_DEAL_v2 matches its request comment
                                            // against this field.
                                            oTradeRecord.Open_Time = oDeal.Comment();

                                            oCLOSED_ALL.lstCLOSE.Add(oTradeRecord);
                                        }
                                    }

                                }
                            }
                            else
                            {
                                // Not-found just means no deals in the range, so it is neither
                                // counted nor logged.
                                if (res != MTRetCode.MT_RET_ERR_NOTFOUND)
                                {
                                    oCLOSED_ALL.ERR_COUNT = 1;
                                    oLogMsg.logMsg("GET_DEAL_ALL: Failed to fetch " + res.ToString(), LogItemSeverity.Error);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, not only a lost connection, re-adds the manager from the info
                // stored for this index. The records gathered before the exception are still
                // returned.
                if (htMgrIndex_Manager_Index.Contains(ManagerIndex))
                {

                    MT_MANAGER_INFO oInfo = (MT_MANAGER_INFO)htMgrIndex_Manager_Index[ManagerIndex];
                    Ret_INT oRet = INITIAL_ADD_MANAGER(oInfo);
                    if (oRet.Result > 0)
                        oLogMsg.logMsg("GET_DEAL_ALL: Reconnected " + ex.Message.ToString(), LogItemSeverity.Error);
                    else
                        oLogMsg.logMsg("GET_DEAL_ALL: Failed to reconnect " + ex.Message.ToString(), LogItemSeverity.Error);
                }

                // This line is logged for every caught exception, after any reconnect message.
                oLogMsg.logMsg("GET_CLOSED_ALL: " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return oCLOSED_ALL;
        }
        /// <summary>
        /// Calls GET_USER_INFO once per account, in list order, so ret[i] belongs to lstAccount[i].
        /// An exception stops the loop, and only the entries before it are returned.
        /// </summary>
        public List<MT_USER_INFO> GET_USER_INFO_ALL(List<long> lstAccount, int ManagerIndex)
        {
            List<MT_USER_INFO> ret = new List<MT_USER_INFO>();
            try
            {
                for (int i = 0; i < lstAccount.Count; i++)
                {
                    long _Account = lstAccount[i];
                    MT_USER_INFO oMT_USER_INFO = GET_USER_INFO(_Account, ManagerIndex);

                    ret.Add(oMT_USER_INFO);
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_USER_INFO_ALL: " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return ret;
        }

        /// <summary>
        /// Sends a dealer request for the account. oBSFlag 0 and 1 execute a buy or sell at once; 2
        /// to 5 (limit and stop types) and 6 and 7 are sent as TA_PENDING; 8 is sent as
        /// TA_DEALER_BALANCE.
        /// </summary>
        public MQ_MGR_TRD_RESP MAKE_TRADE_DEAL_v2(MQ_MGR_TRD_REQ oOrderReq)
        {
            // ERR_MSG stays empty unless DealerSend fails. A successful send whose deal is not
            // found afterwards also returns an empty ERR_MSG, with the other fields left at their
            // defaults.
            MQ_MGR_TRD_RESP ret = new MQ_MGR_TRD_RESP();
            ret.ERR_MSG = "";
            ret.Comment = "";
            try
            {
                if (htConnection_Object.ContainsKey(oOrderReq.ManagerIndex))
                {
                    // The same sink is registered and then handed to DealerSend with the request,
                    // and DealerAnswer is the request object that is filled and sent.
                    CIMTDealerSink oDealerSink = new CIMTDealerSink();
                    CIMTManagerAPI managerApi = (CIMTManagerAPI)htConnection_Object[oOrderReq.ManagerIndex];
                    CIMTConfirm DealerConfirm = managerApi.DealerConfirmCreate();
                    CIMTRequest DealerAnswer = managerApi.RequestCreate();
                    oDealerSink.OnDealerAnswer(DealerAnswer);
                    oDealerSink.OnDealerResult(DealerConfirm);
                    oDealerSink.RegisterSink();

                    // Clear comes first so that every field set below starts from an empty
                    // request.
                    DealerAnswer.Clear();
                    DealerAnswer.Login((ulong)oOrderReq.MT4Account);
                    // Immediate execution is the default action, and flags 2 to 8 overwrite it
                    // below. A flag outside 0 to 8 is sent with this action and no order type set.
                    DealerAnswer.Action(CIMTRequest.EnTradeActions.TA_DEALER_POS_EXECUTE);
                    DealerAnswer.Comment(oOrderReq.Comment);
                    if (oOrderReq.oBSFlag == 0)
                        DealerAnswer.Type(CIMTOrder.EnOrderType.OP_BUY);
                    if (oOrderReq.oBSFlag == 1)
                        DealerAnswer.Type(CIMTOrder.EnOrderType.OP_SELL);

                    if (oOrderReq.oBSFlag == 2)
                    {
                        DealerAnswer.Type(CIMTOrder.EnOrderType.OP_BUY_LIMIT); //OP_BUY_LIMIT
                        DealerAnswer.Action(CIMTRequest.EnTradeActions.TA_PENDING);
                    }
                    if (oOrderReq.oBSFlag == 3)
                    {
                        DealerAnswer.Type(CIMTOrder.EnOrderType.OP_SELL_LIMIT); //OP_SELL_LIMIT
                        DealerAnswer.Action(CIMTRequest.EnTradeActions.TA_PENDING);
                    }
                    if (oOrderReq.oBSFlag == 4)
                    {
                        DealerAnswer.Type(CIMTOrder.EnOrderType.OP_BUY_STOP); //OP_BUY_STOP
                        DealerAnswer.Action(CIMTRequest.EnTradeActions.TA_PENDING);
                    }
                    if (oOrderReq.oBSFlag == 5)
                    {
                        DealerAnswer.Type(CIMTOrder.EnOrderType.OP_SELL_STOP); //OP_SELL_STOP
                        DealerAnswer.Action(CIMTRequest.EnTradeActions.TA_PENDING);
                    }

                    if (oOrderReq.oBSFlag == 6)
                    {
                        DealerAnswer.Type(CIMTOrder.EnOrderType.OP_BUY_STOP_LIMIT); //OP_BUY_STOP_LIMIT
                        DealerAnswer.Action(CIMTRequest.EnTradeActions.TA_PENDING);
                    }
                    if (oOrderReq.oBSFlag == 7)
                    {
                        DealerAnswer.Type(CIMTOrder.EnOrderType.OP_SELL_STOP_LIMIT); //OP_SELL_STOP_LIMIT
                        DealerAnswer.Action(CIMTRequest.EnTradeActions.TA_PENDING);
                    }

                    // Flag 8 is sent as OP_CLOSE_BY with the dealer balance action, so the
                    // Position, volume and price fields below are set on it too.
                    if (oOrderReq.oBSFlag == 8)
                    {
                        DealerAnswer.Type(CIMTOrder.EnOrderType.OP_CLOSE_BY);
                        DealerAnswer.Action(CIMTRequest.EnTradeActions.TA_DEALER_BALANCE);
                    }

                    //Close Trade then add position
                    if (oOrderReq.OPEN_CLOSE == (byte)OPEN_CLOSE.Close)
                    {
                        // CounterTicket names the position to close, so an Open request never sets
                        // a position and opens a new one.
                        DealerAnswer.Position((ulong)oOrderReq.CounterTicket);
                    }

                    // Dividing by 100 and then multiplying by 100 returns the same double, so the
                    // volume is sent in the units the caller supplied, rounded to a whole unit.
                    double lots = oOrderReq.Volumne / 100;

                    lots *= 100;

                    // The volume is rounded to the nearest whole unit before the cast, so 99.6 is
                    // sent as 100 rather than truncated to 99.
                    DealerAnswer.Volume((ulong)Math.Round(lots));

                    DealerAnswer.Symbol(oOrderReq.Symbol);
                    DealerAnswer.PriceOrder(oOrderReq.OrderPrice);

                    //For Pending Order
                    if (oOrderReq.oBSFlag >= 6)
                    {
                        // Stop loss, take profit and trigger price are set only for flags 6 and
                        // up, so limit and stop orders (2 to 5) go out without them.
                        DealerAnswer.PriceSL(oOrderReq.StopLoss);
                        DealerAnswer.PriceTP(oOrderReq.TargetPrice);
                        DealerAnswer.PriceTrigger(oOrderReq.StopLimit);
                    }

                    UInt32 Result = 0;

                    // Result receives a value from the call but is not read afterwards; the deal
                    // id is read later from DealerAnswer.ResultDeal().
                    MTRetCode rc = managerApi.DealerSend(DealerAnswer, oDealerSink, out Result);
                    oLogMsg.logMsg("MAKE_TRADE_DEAL: " + rc.ToString() + "," + lots.ToString(), LogItemSeverity.Debug);
                    if (rc == MTRetCode.MT_RET_OK)
                    {
                        if ((oOrderReq.OPEN_CLOSE == (byte)OPEN_CLOSE.Open) || (oOrderReq.OPEN_CLOSE == (byte)OPEN_CLOSE.Close))
                        {
                            // Blocks the calling thread for two seconds before the deal lookup, so
                            // every successful Open or Close call takes at least that long.
                            Thread.Sleep(2000);
                            oLogMsg.logMsg("MAKE_TRADE_DEAL: " + oOrderReq.OPEN_CLOSE.ToString(), LogItemSeverity.Debug);

                            // The lookup window runs from two days before now to three days ahead,
                            // so a deal just made by this request falls inside it.
                            CLOSED_ALL oCLOSED_ALL = GET_DEAL_ALL(oOrderReq.MT4Account, (DateTime.Now.AddDays(-2)).ToString("yyyy-MM-dd hh:mm:ss"), (DateTime.Now.AddDays(3)).ToString("yyyy-MM-dd hh:mm:ss"), oOrderReq.ManagerIndex);
                            oLogMsg.logMsg("MAKE_TRADE_DEAL: " + oCLOSED_ALL.lstCLOSE.Count.ToString(), LogItemSeverity.Debug);

                            foreach (CLOSED oCLOSED in oCLOSED_ALL.lstCLOSE)
                            {
                                // Open_Time holds the deal comment, not a time; see the mapping in
                                // GET_DEAL_ALL. The deal must also be the one this request made, so
                                // an older deal with the same comment is not taken.
                                if (oCLOSED.Open_Time == oOrderReq.Comment && oCLOSED.DealId == (long)DealerAnswer.ResultDeal())
                                {
                                    // Both LastTimeStamp and OrderId take the deal's order ticket,
                                    // and Volume takes the lot from GET_DEAL_ALL, already divided
                                    // to lots.
                                    ret.Symbol = oCLOSED.Symbol;
                                    ret.Volume = oCLOSED.Lot;
                                    ret.MT4Account = oCLOSED.MT4Account;
                                    ret.OrderPrice = oCLOSED.Open_Price;
                                    ret.Comment = oCLOSED.Open_Time;
                                    ret.LastTimeStamp = oCLOSED.Ticket;
                                    ret.OrderId = oCLOSED.Ticket;
                                    ret.PL = oCLOSED.Profit;
                                    ret.DealId = oCLOSED.DealId;
                                    oLogMsg.logMsg("Open Trade confirm Ret: [" + oCLOSED.MT4Account.ToString() + ", Symbol -" + oCLOSED.Symbol + ", Counter-" + oOrderReq.CounterTicket.ToString() + ", Ticket -" + oCLOSED.Ticket.ToString() + ", Lot -" + oCLOSED.Lot.ToString() + "]", LogItemSeverity.Debug);
                                    break;
                                }
                            }
                            // This success line is logged even when no deal matched and ret stays
                            // unfilled.
                            oLogMsg.logMsg("Open Trade Success: [" + oOrderReq.MT4Account.ToString() + "," + oOrderReq.Symbol + "," +
                                oOrderReq.oBSFlag.ToString() + "," + oOrderReq.OrderPrice.ToString() + "]", LogItemSeverity.Debug);

                        }
                        else
                            oLogMsg.logMsg("Close Trade Success: [" + oOrderReq.MT4Account.ToString() + "," + oOrderReq.CounterTicket.ToString() + "," +
                                oOrderReq.Symbol + "," + oOrderReq.oBSFlag.ToString() + "," + oOrderReq.OrderPrice.ToString() + "]", LogItemSeverity.Debug);
                    }
                    else
                    {
                        // The failure text names the request's OPEN_CLOSE value and the MT5 return
                        // code, and the method returns normally without retrying.
                        ret.ERR_MSG = "Failed to " + oOrderReq.OPEN_CLOSE.ToString() + " trade " + rc.ToString();
                        oLogMsg.logMsg("MAKE_TRADE_DEAL: " + ret.ERR_MSG, LogItemSeverity.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("MAKE_TRADE_DEAL: " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return ret;
        }

        /// <summary>
        /// Only Bid and Sym are filled in, at the price of the feed account's group
        /// (MTDLLPATHINI.Feed, 758201 unless set). They are set only when the user lookup for that
        /// login returns OK; otherwise the quote keeps its default values.
        /// </summary>
        public MQ_SYMBOL_QUOTE GET_MQ_DATA_FEED(string Symbol, int ManagerIndex)
        {
            MQ_SYMBOL_QUOTE ret = new MQ_SYMBOL_QUOTE();
            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    // The tick sink is subscribed before the reads and unsubscribed after them. An
                    // exception in between skips the unsubscribe.
                    CIMTTickSink oTickSink = new CIMTTickSink();
                    CIMTManagerAPI mgr = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    MTTickShort _MTTickShort = new MTTickShort();
                    oTickSink.OnTick(Symbol, _MTTickShort);
                    oTickSink.RegisterSink();
                    mgr.TickSubscribe(oTickSink);

                    UInt64 login = FeedLogin;
                    CIMTUser user = mgr.UserCreate();

                    // The quote depends on the feed account: if that user cannot be read, no tick
                    // call is made and Bid and Sym keep their defaults.
                    MTRetCode retcode2 = mgr.UserRequest(login, user);
                    if (retcode2 == MTRetCode.MT_RET_OK)
                    {
                        string GROUP = user.Group();
                        MTTickShort mTTickShort = new MTTickShort();
                        MTTickStat mTTickStat = new MTTickStat();

                        // Each of these calls writes into the same out variables, so only the last
                        // call's values remain.
                        mgr.TickLastRaw(Symbol, out mTTickShort);
                        mgr.TickStat(Symbol, out mTTickStat);
                        mgr.TickLast(Symbol, out mTTickShort);

                        // The group-specific last tick overwrites the earlier results, so Bid is
                        // the price as seen by the feed account's group.
                        mgr.TickLast(Symbol, GROUP, out mTTickShort);

                        ret.Bid = mTTickShort.bid;
                        ret.Sym = Symbol;
                    }
                    mgr.TickUnsubscribe(oTickSink);
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_MQ_DATA_FEED " + ex.Message.ToString(), LogItemSeverity.Error);
            }
            return ret;
        }
    }
}
