/*
 * Reads trading data from MT5 server connections stored in htConnection_Object, keyed by manager
 * index, and copies it into StructNxLib result types. The results are pending orders and deals per
 * group, one account's closed trades with deposit and withdrawal totals, and a group's per-symbol
 * settings. Each public method looks up its connection, asks the server for an array of records
 * and converts each record field by field. Server times become text by adding their seconds to the
 * shared dtConstant, and time-range strings pass through GET_TIME_FORMET, whose success flag gates
 * the request. The methods with a catch block return an empty or partial result on failure, and
 * all of them except GET_DEAL_INFO also log the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LoggerNxLib;
namespace MT5ManagerAPI
{
    public partial class MT5ManagerAPI
    {
        /// <summary>
        /// Collects the server's orders for every group in lstGrp and appends them to one list in
        /// group order. An unknown ManagerIndex gives an empty list. A group whose request does not
        /// return MT_RET_OK is skipped with no log entry. A group listed twice contributes its
        /// orders twice. If any step throws, the message is logged and the orders gathered so far
        /// are returned, so the groups after the failure are missing.
        /// </summary>
        public List<StructNxLib.MQ_OPEN_POS> GET_USER_PENDING_POS_BY_GRP(List<string> lstGrp, int ManagerIndex)
        {
            List<StructNxLib.MQ_OPEN_POS> lst = new List<StructNxLib.MQ_OPEN_POS>();

            try
            {
                // Without a connection for ManagerIndex nothing is requested, and the empty list
                // is returned without a log entry.
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    // The stored connection object is cast to the manager interface. An object of
                    // another type there throws InvalidCastException, which the catch below logs.
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI m_Manager = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    for (int i = 0; i < lstGrp.Count; i++)
                    {
                        string Grp = lstGrp[i];

                        // Each group gets a fresh array that OrderRequestByGroup fills. The
                        // request's return code alone decides whether the array is read.
                        MetaQuotes.MT5CommonAPI.CIMTOrderArray orders = m_Manager.OrderCreateArray();

                        MetaQuotes.MT5CommonAPI.MTRetCode mtRetCodeRequest = m_Manager.OrderRequestByGroup(Grp, orders);

                        if (mtRetCodeRequest == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                        {
                            MetaQuotes.MT5CommonAPI.CIMTOrder[] ali_Orders = orders.ToArray();


                            for (int j = 0; j < ali_Orders.Length; j++)
                            {
                                MetaQuotes.MT5CommonAPI.CIMTOrder order = ali_Orders[j];

                                StructNxLib.MQ_OPEN_POS oPending = new StructNxLib.MQ_OPEN_POS();

                                oPending.Acc = (long)order.Login();
                                oPending.Cm = order.Comment();
                                oPending.Cr_P = order.PriceCurrent();
                                oPending.dtOp = new StructNxLib.TIMESTAMP_INFO();

                                // TimeSetup is a count of seconds after dtConstant. For example,
                                // 3600 becomes dtConstant plus one hour, which is then formatted
                                // as year-month-day hour:minute:second text.
                                double _dblTimeSpan = Convert.ToDouble(order.TimeSetup());
                                DateTime _dt = dtConstant.AddSeconds(_dblTimeSpan);
                                oPending.dtOp.Tm_Str = _dt.ToString("yyyy-MM-dd HH:mm:ss");


                                // The initial volume is narrowed to Int32, divided by 10000 and
                                // rounded to two places. So 15000 gives 1.5, and 12345 gives
                                // 1.2345, which rounds to 1.23. Values above Int32.MaxValue wrap
                                // in the default unchecked context.
                                double _Lt = Convert.ToDouble((Int32)order.VolumeInitial()) / 10000.0;
                                oPending.Lt = Math.Round(_Lt, 2);

                                // The order type number is cast through Int16 straight into
                                // BUY_SELL, so that enum's member values must match the server's
                                // numbering. A type with no matching member keeps its raw number.
                                oPending.oBS = (StructNxLib.BUY_SELL)(Int16)order.Type();
                                oPending.Op_P = order.PriceOrder();
                                oPending.SL_P = order.PriceSL();
                                oPending.TP_P = order.PriceTP();
                                oPending.Sy = order.Symbol();
                                oPending.Tkt = (long)order.Order();

                                oPending.Cr_P = order.PriceCurrent();

                                // Pending orders carry no profit in this result, so Pr is fixed at
                                // zero.
                                oPending.Pr = 0;
                                lst.Add(oPending);

                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_USER_PENDING_POS_BY_GRP: " + ex.Message.ToString(), StructNxLib.LogItemSeverity.ERRer);

            }


            return lst;
        }

        /// <summary>
        /// Returns deals for each group between two time strings, mapping balance and credit
        /// operations and trade deals into USER_DEAL records. Both strings must convert through
        /// GET_TIME_FORMET. If either fails, or ManagerIndex has no connection, the list comes back
        /// empty with only the first log line written. Deals from all groups are appended in group
        /// order, and a group repeated in lstGrp is fetched twice.
        /// </summary>
        public List<StructNxLib.USER_DEAL> GET_USER_DEAL_BY_GRP(List<string> lstGrp, string _StartTm, string _EndTm, int ManagerIndex)
        {
            List<StructNxLib.USER_DEAL> lst = new List<StructNxLib.USER_DEAL>();

            try
            {
                // This line is logged before the connection check, so every call writes it even
                // when nothing is fetched. A null lstGrp throws here and ends in the error log.
                oLogMsg.logMsg("GET_USER_DEAL_BY_GRP " + _StartTm + "," + _EndTm + "," + ManagerIndex.ToString() + ", " + lstGrp.Count.ToString(),
                    StructNxLib.LogItemSeverity.INFO); 
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI m_Manager = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    bool _Conv = false;
                    // GET_TIME_FORMET reports success through _Conv. The same flag is reused for
                    // the end time, so the second call's result alone gates the request.
                    DateTime StartTm = GET_TIME_FORMET(_StartTm, ref _Conv);

                    if (_Conv)
                    {
                        DateTime EndTm = GET_TIME_FORMET(_EndTm, ref _Conv);

                        if (_Conv)
                        {
                            // Both bounds become seconds after dtConstant, the form
                            // DealRequestByGroup takes. Convert.ToInt64 rounds any fractional part
                            // half to even, so 90.5 seconds becomes 90 and 91.5 becomes 92.
                            TimeSpan _ts_Start = StartTm - dtConstant;
                            TimeSpan _ts_End = EndTm - dtConstant;
                            for (int i = 0; i < lstGrp.Count; i++)
                            {
                                string Grp = lstGrp[i];
                                oLogMsg.logMsg("GET_USER_DEAL_BY_GRP " + Grp,
                                    StructNxLib.LogItemSeverity.INFO); 
                                MetaQuotes.MT5CommonAPI.CIMTDealArray deals = m_Manager.DealCreateArray();

                                // A failed request for one group is skipped, and the loop moves on
                                // to the next group.
                                MetaQuotes.MT5CommonAPI.MTRetCode mtRetCodeRequest = m_Manager.DealRequestByGroup(Grp, Convert.ToInt64(_ts_Start.TotalSeconds), Convert.ToInt64(_ts_End.TotalSeconds), deals);


                                if (mtRetCodeRequest == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                                {
                                    MetaQuotes.MT5CommonAPI.CIMTDeal[] ali_Deals = deals.ToArray();
                                    oLogMsg.logMsg("GET_USER_DEAL_BY_GRP - Count: " + ali_Deals.Length.ToString(),
                                        StructNxLib.LogItemSeverity.INFO);
                                    for (int j = 0; j < ali_Deals.Length; j++)
                                    {
                                        MetaQuotes.MT5CommonAPI.CIMTDeal dl = ali_Deals[j];

                                        StructNxLib.USER_DEAL oDeal = new StructNxLib.USER_DEAL();

                                        oDeal.Account = (long)dl.Login();
                                        oDeal.Profit = dl.Profit();
                                        // Symbol starts empty, so balance and credit records,
                                        // which never set it, carry an empty string rather than
                                        // null.
                                        oDeal.Symbol = "";
                                        MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction _DAction = (MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction)((int)dl.Action());


                                        // Balance and credit deals become cash movements: oSubType
                                        // names the kind, and the sign of Profit chooses deposit
                                        // or withdrawal. For example, a balance deal of 500 is BAL
                                        // and DEP, and a credit deal of -200 is CREDIT and WITHD.
                                        // A zero amount leaves oTransType at its default.
                                        if (_DAction == MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction.DEAL_BALANCE || _DAction == MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction.DEAL_CREDIT)
                                        {
                                            if (MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction.DEAL_BALANCE == _DAction)
                                            {
                                                oDeal.oSubType = StructNxLib.BALANCE_CREDIT.BAL;
                                                if (oDeal.Profit != 0.0)
                                                {
                                                    if (oDeal.Profit > 0)
                                                        oDeal.oTransType = StructNxLib.DEPOIST_WITDRAW.DEP;
                                                    else
                                                        oDeal.oTransType = StructNxLib.DEPOIST_WITDRAW.WITHD;
                                                }
                                            }
                                            if (MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction.DEAL_CREDIT == _DAction)
                                            {
                                                oDeal.oSubType = StructNxLib.BALANCE_CREDIT.CREDIT;
                                                if (oDeal.Profit != 0.0)
                                                {
                                                    if (oDeal.Profit > 0)
                                                        oDeal.oTransType = StructNxLib.DEPOIST_WITDRAW.DEP;
                                                    else
                                                        oDeal.oTransType = StructNxLib.DEPOIST_WITDRAW.WITHD;
                                                }
                                            }
                                            // These records copy only the identifiers, comment and
                                            // time. Price, volume, commission, SL and TP stay at
                                            // their defaults.
                                            oDeal.OrderID = (long)dl.Order();
                                            oDeal.PositionID = (long)dl.PositionID();
                                            oDeal.DealID = (long)dl.Deal();
                                            oDeal.Comment = dl.Comment();
                                            double _dblTimeSpan = Convert.ToDouble(dl.Time());
                                            DateTime _dt = dtConstant.AddSeconds(_dblTimeSpan);
                                            oDeal.Timestamp = _dt.ToString("yyyy-MM-dd HH:mm:ss");


                                        }
                                        else
                                        {
                                            // Every action other than balance or credit is treated
                                            // as a trade deal, including any other non-trade
                                            // action type the server reports.
                                            oDeal.oSubType = StructNxLib.BALANCE_CREDIT.NA;
                                            // Direction starts as IN and becomes OUT only for the
                                            // ENTRY_OUT flag, so every other entry flag is
                                            // reported as IN.
                                            oDeal.oINT = StructNxLib.DEAL_IN_OUT.IN;
                                            UInt32 _Entry = dl.Entry();
                                            MetaQuotes.MT5CommonAPI.CIMTDeal.EnEntryFlag _enF = (MetaQuotes.MT5CommonAPI.CIMTDeal.EnEntryFlag)((int)_Entry);
                                            if (_enF == MetaQuotes.MT5CommonAPI.CIMTDeal.EnEntryFlag.ENTRY_OUT)
                                                oDeal.oINT = StructNxLib.DEAL_IN_OUT.OUT;

                                            UInt32 _ACT = dl.Action();
                                            // The raw action number is cast through Int16 into
                                            // BUY_SELL_I, so that enum's values must line up with
                                            // the server's action numbering.
                                            oDeal.Buy_Sell = (StructNxLib.BUY_SELL_I)((Int16)_ACT);

                                            oDeal.OrderID = (long)dl.Order();
                                            oDeal.PositionID = (long)dl.PositionID();
                                            oDeal.DealID = (long)dl.Deal();
                                            oDeal.Comment = dl.Comment();


                                            oDeal.Commission = dl.Commission();
                                            oDeal.Price = Convert.ToDouble(dl.Price());
                                            oDeal.Symbol = dl.Symbol();
                                            // Volume is copied as the server gives it, without the
                                            // divide-by-10000 lot conversion used for orders and
                                            // closed deals.
                                            oDeal.Volume = dl.Volume();
                                            double _dblTimeSpan = Convert.ToDouble(dl.Time());
                                            DateTime _dt = dtConstant.AddSeconds(_dblTimeSpan);
                                            oDeal.Timestamp = _dt.ToString("yyyy-MM-dd HH:mm:ss");
                                            oDeal.Commission = dl.Commission();
                                            oDeal.SL = dl.PriceSL();
                                            oDeal.TP = dl.PriceTP();

                                        }

                                        lst.Add(oDeal);
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_USER_DEAL_BY_GRP: " + ex.Message.ToString(), StructNxLib.LogItemSeverity.ERRer);

            }

            return lst;
        }

        /// <summary>
        /// Builds a closed-trade summary for one account over a time range. Each closing buy or
        /// sell deal becomes a CLOSED entry, their profits are summed into P_L, and balance deals
        /// are split into deposit and withdrawal totals. Credit deals, opening deals and all other
        /// action types are ignored. lstCLOSE is created first, so callers get an empty list rather
        /// than null when the connection is missing, a time string fails to convert or the request
        /// fails.
        /// </summary>
        public StructNxLib.CLOSED_ALL GET_CLOSED_ALL(long MT4Accont, string _StartTm, string _EndTm, int ManagerIndex)
        {
            StructNxLib.CLOSED_ALL x = new StructNxLib.CLOSED_ALL();

            x.lstCLOSE = new List<StructNxLib.CLOSED>();

            try
            {

                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI m_Manager = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    // Running total of closing profits, copied to x.P_L only after the loop. For
                    // closing profits of 10 and -4 it ends at 6.
                    double P_L = 0;
                    bool _Conv = false;
                    DateTime StartTm = GET_TIME_FORMET(_StartTm, ref _Conv);

                    if (_Conv)
                    {
                        DateTime EndTm = GET_TIME_FORMET(_EndTm, ref _Conv);

                        if (_Conv)
                        {
                            TimeSpan _ts_Start = StartTm - dtConstant;
                            TimeSpan _ts_End = EndTm - dtConstant;

                            MetaQuotes.MT5CommonAPI.CIMTDealArray deals = m_Manager.DealCreateArray();

                            // The account number is widened to UInt64 for the login and sent with
                            // the two second counts. A negative account number would wrap to a
                            // very large login.
                            MetaQuotes.MT5CommonAPI.MTRetCode mtRetCodeRequest = m_Manager.DealRequest((UInt64)MT4Accont, Convert.ToInt64(_ts_Start.TotalSeconds), Convert.ToInt64(_ts_End.TotalSeconds), deals);


                            if (mtRetCodeRequest == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                            {
                                MetaQuotes.MT5CommonAPI.CIMTDeal[] ali_Deals = deals.ToArray();

                                for (int i = 0; i < ali_Deals.Length; i++)
                                {
                                    MetaQuotes.MT5CommonAPI.CIMTDeal dl = ali_Deals[i];

                                    StructNxLib.CLOSED y = new StructNxLib.CLOSED();

                                    MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction _DAction = (MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction)((int)dl.Action());


                                    // Only buy and sell deals can be closed trades. Every other
                                    // action falls to the balance check below.
                                    if (_DAction == MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction.DEAL_BUY || MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction.DEAL_SELL == _DAction)
                                    {
                                        UInt32 _Entry = dl.Entry();
                                        MetaQuotes.MT5CommonAPI.CIMTDeal.EnEntryFlag _enF = (MetaQuotes.MT5CommonAPI.CIMTDeal.EnEntryFlag)((int)_Entry);

                                        // Only deals flagged ENTRY_OUT count. Opening deals and
                                        // other entry flags are skipped without adding to P_L.
                                        if (MetaQuotes.MT5CommonAPI.CIMTDeal.EnEntryFlag.ENTRY_OUT == _enF)
                                        {
                                            P_L += dl.Profit();
                                            y.uTradeFlag = StructNxLib.OPEN_CLOSE.CLOSE;

                                            UInt64 _Order_ = dl.Order();
                                            UInt64 _PositionID = dl.PositionID();
                                            UInt64 _Deal = dl.Deal();
                                            // Convert.ToInt32 throws OverflowException for an
                                            // order or position number above Int32.MaxValue. The
                                            // catch below then logs it, the loop stops and P_L is
                                            // never copied, so x holds the entries added before
                                            // that deal with P_L at zero.
                                            y.Ticket = Convert.ToInt32(_Order_);
                                            y.PositionId = Convert.ToInt32(_PositionID);
                                            y.DealId = Convert.ToInt64(_Deal);


                                            // The position ID is passed as the deal ticket to
                                            // fetch the opening deal's price and time.
                                            // GET_DEAL_INFO_v2 returns a deal object whenever the
                                            // connection exists, even if its request fails, so the
                                            // price check below is what handles an empty result.
                                            MetaQuotes.MT5CommonAPI.CIMTDeal dlOpen = GET_DEAL_INFO_v2((int)_PositionID, MT4Accont, ManagerIndex);

                                            if (dlOpen != null)
                                            {
                                                y.Open_Price = dlOpen.Price();
                                                // A price of zero or less from that lookup falls
                                                // back to the position price recorded on the closing
                                                // deal.
                                                if (y.Open_Price <= 0)
                                                    y.Open_Price = dl.PricePosition();

                                                double _dblTimeSpan = Convert.ToDouble(dlOpen.Time());
                                                DateTime _dt = dtConstant.AddSeconds(_dblTimeSpan);
                                                y.Open_Time = _dt.ToString("yyyy-MM-dd HH:mm:ss");
                                                // Open_Time_Sec keeps the raw seconds after
                                                // dtConstant, while Open_Time holds the formatted
                                                // text.
                                                y.Open_Time_Sec = _dblTimeSpan;
                                            }



                                            y.MT4Account = MT4Accont;
                                            y.Profit = dl.Profit();

                                            y.Comment = dl.Comment();
                                            // Same lot conversion as for pending orders: a volume
                                            // of 2500 becomes 0.25 and 12345 becomes 1.23. Values
                                            // above Int32.MaxValue wrap before the division.
                                            double _Vol = Convert.ToDouble((Int32)dl.Volume()) / 10000.0;
                                            y.Lot = Math.Round(_Vol, 2);
                                            y.Commission = dl.Commission();



                                            double _dblCloseTimeSpan = Convert.ToDouble(dl.Time());
                                            DateTime _dtc = dtConstant.AddSeconds(_dblCloseTimeSpan);
                                            y.Close_Time = _dtc.ToString("yyyy-MM-dd HH:mm:ss");

                                            // Direction starts as SELL and becomes BUY only for a
                                            // DEAL_BUY action, so it follows the closing deal's
                                            // own action.
                                            y.oBSFlag = StructNxLib.BUY_SELL.SELL;
                                            if (_DAction == MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction.DEAL_BUY)
                                                y.oBSFlag = StructNxLib.BUY_SELL.BUY;

                                            y.Close_Price = Convert.ToDouble(dl.Price());

                                            // Timestamp keeps the close time as a number of
                                            // seconds after dtConstant, beside the text form in
                                            // Close_Time.
                                            y.Timestamp = Convert.ToDouble(_dblCloseTimeSpan);
                                            y.Symbol = dl.Symbol();

                                            x.lstCLOSE.Add(y);
                                        }
                                    }
                                    else
                                    {
                                        // Balance deals add to the totals by sign: +300 adds 300
                                        // to Depoist, -120 adds 120 to Withdraw, and zero changes
                                        // neither. Credit deals and other actions are dropped
                                        // here.
                                        if (MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction.DEAL_BALANCE == _DAction)
                                        {
                                            double _Prof = dl.Profit();
                                            if (_Prof > 0) x.Depoist += _Prof;

                                            if (_Prof < 0)
                                            {
                                                _Prof = -1.0 * _Prof;
                                                x.Withdraw += _Prof;
                                            }

                                        }
                                    }




                                }


                            }
                        }
                    }
                    // P_L is assigned inside the connection check. It is therefore also written,
                    // as zero, when a time string fails to convert or the request fails.
                    x.P_L = P_L;
                }

            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_CLOSED_ALL: " + ex.Message.ToString(), StructNxLib.LogItemSeverity.ERRer);

            }
            return x;
        }
        /// <summary>
        /// Fetches a single deal by ticket into a newly created deal object. The object is returned
        /// whatever DealRequest's return code is, so null means only that ManagerIndex has no
        /// connection. There is no catch here, so exceptions reach the caller; GET_CLOSED_ALL's
        /// handler catches them.
        /// </summary>
        public MetaQuotes.MT5CommonAPI.CIMTDeal GET_DEAL_INFO_v2(int DealId, long Account, int ManagerIndex)
        {
            MetaQuotes.MT5CommonAPI.CIMTDeal return_Deal = null;

            if (htConnection_Object.ContainsKey(ManagerIndex))
            {
                MetaQuotes.MT5ManagerAPI.CIMTManagerAPI m_Manager = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];

                MetaQuotes.MT5CommonAPI.CIMTDeal deal = m_Manager.DealCreate();
                return_Deal = deal;

                m_Manager.DealRequest((UInt64)DealId, deal);
            }

            return return_Deal;
        }
        /// <summary>
        /// Requests the account's deals in a window from 12000 below to 900 above the server's
        /// current time value and walks their order numbers. Result is set to false at the start,
        /// and no path shown changes it. Any exception is caught with no log entry.
        /// </summary>
        public StructNxLib.Ret_BOOL GET_DEAL_INFO(int DealId, long Account, int ManagerIndex)
        {
            StructNxLib.Ret_BOOL x = new StructNxLib.Ret_BOOL();
            x.Result = false;
            try
            {


                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI m_Manager = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    long st = m_Manager.TimeServer();
                    long Time_Start = st - 12000;
                    long Time_End = st + 900;
                    MetaQuotes.MT5CommonAPI.CIMTDealArray deals = m_Manager.DealCreateArray();

                    MetaQuotes.MT5CommonAPI.MTRetCode mtRetCodeRequest = m_Manager.DealRequest((UInt64)Account, Time_Start, Time_End, deals);


                    if (mtRetCodeRequest == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                    {
                        MetaQuotes.MT5CommonAPI.CIMTDeal[] ali_Deals = deals.ToArray();

                        for (int i = 0; i < ali_Deals.Length; i++)
                        {
                            MetaQuotes.MT5CommonAPI.CIMTDeal dl = ali_Deals[i];
                            int _OrderId = Convert.ToInt32(dl.Order());
                            if (_OrderId == 1132935)
                            {

                                int _PositionId = Convert.ToInt32(dl.PositionID());
                            }


                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return x;
        }

        /// <summary>
        /// Combines a symbol's base properties with one group's settings for that symbol.
        /// GET_MQ_SYMBOL_PROP runs first with MangerIndex, but the group and its symbol entry are
        /// read through m_Admin. When the group is not found or has no entry for the symbol's Path,
        /// the base properties are returned unchanged. If anything throws, the message is logged
        /// and x holds whatever was filled in before the throw.
        /// </summary>
        public StructNxLib.MQ_SYMBOL_PROP GET_MQ_GRP_SYMBOL_PROP(string Grp, string Symbol, int MangerIndex)
        {
            StructNxLib.MQ_SYMBOL_PROP x = new StructNxLib.MQ_SYMBOL_PROP();

            try
            {
                x = GET_MQ_SYMBOL_PROP(Symbol, MangerIndex);

                MetaQuotes.MT5CommonAPI.CIMTConGroup group = m_Admin.GroupCreate();

                MetaQuotes.MT5CommonAPI.MTRetCode res = m_Admin.GroupGet(Grp, group);

                // MT_RET_OK = 0,
                if (res == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                {
                    MetaQuotes.MT5CommonAPI.CIMTConGroupSymbol sGroup = m_Admin.GroupSymbolCreate();
                    // The group's symbol entry is looked up by x.Path from the base properties, so
                    // this step relies on GET_MQ_SYMBOL_PROP having filled Path.
                    MetaQuotes.MT5CommonAPI.MTRetCode resX = group.SymbolGet(x.Path, sGroup);

                    if (resX == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                    {
                        MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnTradeMode _TM = sGroup.TradeMode();
                        x.Trade_Mode = _TM;
                        MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExecutionMode _EM = sGroup.ExecMode();
                        x.Exec_Mode = _EM;
                        // Volume limits are cast from unsigned to long without scaling, unlike the
                        // lot conversions elsewhere in this class.
                        x.MinVol = (long)sGroup.VolumeMin();
                        x.MaxVol = (long)sGroup.VolumeMax();
                        x.Vol_Step = sGroup.VolumeStep();

                        x.SpreadBal = sGroup.SpreadDiffBalance();
                        x.SpreadDiff = sGroup.SpreadDiff();


                        // Each allowed filling mode is added as its own entry, and the combined
                        // entry is added only when all three bits are present. A symbol allowing
                        // FOK, IOC and RETURN yields four entries in this order: FOK, IOC, the
                        // combined entry, RETURN. One allowing only IOC yields just IOC.
                        MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags _FL = sGroup.FillFlags();
                        x.fillFlag = new List<StructNxLib.EnFillingFlags>();
                        if ((_FL & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_FOK) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_FOK)
                            x.fillFlag.Add(StructNxLib.EnFillingFlags.SYMBOL_FILLING_FOK);
                        if ((_FL & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_IOC) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_IOC)
                            x.fillFlag.Add(StructNxLib.EnFillingFlags.SYMBOL_FILLING_IOC);
                        if ((_FL & (MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_FOK | MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_IOC | MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_RETURN)) == (MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_FOK | MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_IOC | MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_RETURN))
                            x.fillFlag.Add(StructNxLib.EnFillingFlags.SYMBOL_FILLING_FOK_IOC_RETURN);
                        if ((_FL & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_RETURN) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_RETURN)
                            x.fillFlag.Add(StructNxLib.EnFillingFlags.SYMBOL_FILLING_RETURN);


                        // Expiration flags follow the same scheme. With all four bits set, the
                        // list gets GTC, the combined entry, SPECIFIED, FULL and DAY. Both
                        // combined checks use the same mask, so they are added together or not at
                        // all. SPECIFIED_DAY has no entry of its own.
                        MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags _E = sGroup.ExpirFlags();

                        x.expireFlags = new List<StructNxLib.EnExpirationFlags>();
                        if ((_E & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_GTC) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_GTC)
                            x.expireFlags.Add(StructNxLib.EnExpirationFlags.SYMBOL_EXPIRATION_GTC);
                        if ((_E & (MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_GTC| MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_DAY | MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_SPECIFIED | MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_SPECIFIED_DAY)) == (MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_GTC | MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_DAY | MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_SPECIFIED | MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_SPECIFIED_DAY))
                            x.expireFlags.Add(StructNxLib.EnExpirationFlags.SYMBOL_EXPIRATION_GTC_DAY_SPEC_SPEC_DAY);
                        if ((_E & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_SPECIFIED) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_SPECIFIED)
                            x.expireFlags.Add(StructNxLib.EnExpirationFlags.SYMBOL_EXPIRATION_SPECIFIED);
                        if ((_E & (MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_GTC | MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_DAY | MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_SPECIFIED | MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_SPECIFIED_DAY)) == (MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_GTC | MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_DAY | MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_SPECIFIED | MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_SPECIFIED_DAY))
                            x.expireFlags.Add(StructNxLib.EnExpirationFlags.FULL);
                        if ((_E & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_DAY) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.SYMBOL_EXPIRATION_DAY)
                            x.expireFlags.Add(StructNxLib.EnExpirationFlags.SYMBOL_EXPIRATION_DAY);

                        MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags _OF = sGroup.OrderFlags();
                        // Each order type the group allows adds one entry, in the fixed order of
                        // the checks below. An empty list means no bit matched.
                        x.ordFlag = new List<StructNxLib.EnOrderFlags>();

                        if ((_OF & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_MARKET) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_MARKET)
                            x.ordFlag.Add(StructNxLib.EnOrderFlags.SYMBOL_ORDER_MARKET);
                        if ((_OF & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_LIMIT) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_LIMIT)
                            x.ordFlag.Add(StructNxLib.EnOrderFlags.SYMBOL_ORDER_LIMIT);
                        if ((_OF & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_STOP) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_STOP)
                            x.ordFlag.Add(StructNxLib.EnOrderFlags.SYMBOL_ORDER_STOP);
                        if ((_OF & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_STOP_LIMIT) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_STOP_LIMIT)
                            x.ordFlag.Add(StructNxLib.EnOrderFlags.SYMBOL_ORDER_STOP_LIMIT);
                        if ((_OF & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_SL) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_SL)
                            x.ordFlag.Add(StructNxLib.EnOrderFlags.SYMBOL_ORDER_SL);
                        if ((_OF & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_TP) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_TP)
                            x.ordFlag.Add(StructNxLib.EnOrderFlags.SYMBOL_ORDER_TP);
                        if ((_OF & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_CLOSEBY) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_CLOSEBY)
                            x.ordFlag.Add(StructNxLib.EnOrderFlags.SYMBOL_ORDER_CLOSEBY);                                                


                        MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnSwapMode _SM = sGroup.SwapMode();
                        // Swap mode is stored as the enum member's name text, not its number.
                        x.Swap_type = _SM.ToString();
                        x.Swap_Long = sGroup.SwapLong();
                        x.Swap_Short = sGroup.SwapShort();

                        x.Swap_Monday = sGroup.SwapRateMonday();
                        x.Swap_Tuesday = sGroup.SwapRateTuesday();
                        x.Swap_Wednes = sGroup.SwapRateWednesday();
                        x.Swap_Thurs = sGroup.SwapRateThursday();
                        x.Swap_Friday = sGroup.SwapRateFriday();
                        x.Swap_Saturday = sGroup.SwapRateSaturday();

                        // Initial margin rates are read at indexes 0 through 7 and stored in pairs
                        // into buy and sell fields. The field that receives each index is fixed
                        // only by this ordering.
                        x.INITIAL_MK_B = sGroup.MarginRateInitial(0);
                        x.INITIAL_MK_S = sGroup.MarginRateInitial(1);
                        x.INITIAL_LM_B = sGroup.MarginRateInitial(2);
                        x.INITIAL_LM_S = sGroup.MarginRateInitial(3);
                        x.INITIAL_SL_B = sGroup.MarginRateInitial(4);
                        x.INITIAL_SL_S = sGroup.MarginRateInitial(5);
                        x.INITIAL_ST_B = sGroup.MarginRateInitial(6);
                        x.INITIAL_ST_S = sGroup.MarginRateInitial(7);

                        // Maintenance rates use the same eight indexes and the same field pairing
                        // as the initial rates.
                        x.MAINTAIN_MK_B = sGroup.MarginRateMaintenance(0);
                        x.MAINTAIN_MK_S = sGroup.MarginRateMaintenance(1);
                        x.MAINTAIN_LM_B = sGroup.MarginRateMaintenance(2);
                        x.MAINTAIN_LM_S = sGroup.MarginRateMaintenance(3);
                        x.MAINTAIN_SL_B = sGroup.MarginRateMaintenance(4);
                        x.MAINTAIN_SL_S = sGroup.MarginRateMaintenance(5);
                        x.MAINTAIN_ST_B = sGroup.MarginRateMaintenance(6);
                        x.MAINTAIN_ST_S = sGroup.MarginRateMaintenance(7);

                        x.Liquidity_M = sGroup.MarginRateLiquidity();
                        x.Currency_M = sGroup.MarginRateCurrency();
                      
                    }

                }



            }
            catch (Exception ex)
            {
                // The log label differs from the method name, so this method's errors appear under
                // GET_GRP_SYMBOL_PROP.
                oLogMsg.logMsg("GET_GRP_SYMBOL_PROP: " + ex.Message.ToString(), StructNxLib.LogItemSeverity.ERRer);

            }

            return x;
        }

    }
}
