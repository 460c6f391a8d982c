/*
 * Runs money and account operations against an MT5 server through manager connections looked up by
 * index in htConnection_Object, and relays dealer callbacks as this class's own events. The update
 * methods pull deals or orders for an account over a window around the server time, then change
 * prices or times and write them back. INITIALIZE_TRADE_EVT starts a CDealer and attaches the
 * Evt_MT5* and Evt_Connection handlers, which turn raw deals, orders and transactions into
 * MQ_POSITION or MQ_TRANS1 values and raise Evt_Open_Close, Evt_Handler or Evt_Connect. The
 * deposit and withdraw wrappers only build an MT_TRANS_DEAL and hand it to MAKE_DEPOIST. The user
 * queries walk every group's accounts and merge account figures with user records.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using StructNxLib;
using LoggerNxLib;

using MetaQuotes.MT5ManagerAPI;
using MetaQuotes.MT5CommonAPI;
namespace MT5ManagerAPI
{
    public partial class MT5ManagerAPI
    {
        /// <summary>
        /// Finds the account's deal whose id equals Ticket among the deals in a window around
        /// server time, sets that deal's price to OrderPrice and its time to TimeStamp_Sec, and
        /// writes it back with DealUpdate. Result is true only when a matching deal's update
        /// returns MT_RET_OK. If ManagerIndex has no connection or the deal request fails, the
        /// result stays false with no message. Lot and Flag take no part in the update.
        /// </summary>
        public Ret_BOOL UPDATE_ADM_BALANCE_DEAL_INFO(long Account,int Ticket,double OrderPrice, ulong Lot,
         int ManagerIndex, int Flag, long TimeStamp_Sec)
        {
            Ret_BOOL _RetBOOL = new Ret_BOOL();
            _RetBOOL.Result = false;
            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex) == true)
                {
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI man = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    double serverdate = man.TimeServer();
                    // The window runs from 86,400,000 below the server time to 600,000 above it;
                    // with TimeServer returning T, DealRequest receives T - 86400000 and T +
                    // 600000, so deals outside that range are never matched.
                    double serverday = serverdate - 86400000.00;
                    serverdate += 600000.00;
                    CIMTDealArray CIMTDealArrayObj = man.DealCreateArray();
                    MetaQuotes.MT5CommonAPI.MTRetCode _DealRetCode = man.DealRequest((ulong)Account, Convert.ToInt64(serverday), Convert.ToInt64(serverdate), CIMTDealArrayObj);
                    if (_DealRetCode == MTRetCode.MT_RET_OK)
                    {
                        CIMTDeal[] CIMTDeal_List = CIMTDealArrayObj.ToArray();
                        for (int i = 0; i < CIMTDeal_List.Length; i++)
                        {
                            CIMTDeal objCIMTDeal = CIMTDeal_List[i];
                            // Deal ids are compared as int, so an id above int.MaxValue makes
                            // Convert.ToInt32 throw OverflowException, which the catch below turns
                            // into a failed result carrying the exception text.
                            int _TicketTemp = Convert.ToInt32(objCIMTDeal.Deal());
                            if (_TicketTemp == Ticket)
                            {
                                objCIMTDeal.Price(OrderPrice);
                                objCIMTDeal.Time(TimeStamp_Sec);
                                // The loop does not stop after a match, so every deal with the
                                // same id is updated, and Result reflects whether any update
                                // succeeded.
                                MTRetCode _retCode=man.DealUpdate(objCIMTDeal);
                                if(_retCode == MTRetCode.MT_RET_OK)
                                {//success
                                    _RetBOOL.MSG_USER = "Deal updated successfully ";
                                    _RetBOOL.Result = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The same text goes to both MSG_USER and ERR_DEV, and Result remains false unless
                // an update had already succeeded before the exception.
                _RetBOOL.MSG_USER = "Update deal info " + ex.Message.ToString();
                _RetBOOL.ERR_DEV = "Update deal info " + ex.Message.ToString();
            }
            return _RetBOOL;
        }

        /// <summary>
        /// For each of the account's deals in the same window as above that names an order, fetches
        /// that order and, when the order's TimeDone is later than the deal time, sets the order's
        /// done, setup and expiration times to the deal time and saves it with OrderUpdate. Result
        /// becomes true once any such update succeeds and is never set back to false.
        /// </summary>
        public Ret_BOOL UPDATE_DEALINFO_SAME_TO_ORDER(long Account, int ManagerIndex)
        {
            Ret_BOOL _RetBOOL = new Ret_BOOL();
            _RetBOOL.Result = false;
            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex) == true)
                {
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI man = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    double serverdate = man.TimeServer();
                    double serverday = serverdate - 86400000.00;
                    serverdate += 600000.00;
                    MetaQuotes.MT5CommonAPI.CIMTDealArray CIMTDealArrayObj = man.DealCreateArray();
                    MetaQuotes.MT5CommonAPI.MTRetCode _DealRetCode = man.DealRequest((ulong)Account, Convert.ToInt64(serverday), Convert.ToInt64(serverdate), CIMTDealArrayObj);
                    if (_DealRetCode == MTRetCode.MT_RET_OK)
                    {
                        CIMTDeal[] CIMTDeal_List = CIMTDealArrayObj.ToArray();

                        for (int i = 0; i < CIMTDeal_List.Length; i++)
                        {
                            CIMTDeal objCIMTDeal = CIMTDeal_List[i];
                            // Order, position and deal ids pass through Convert.ToInt64 before the
                            // ulong cast, so an id above long.MaxValue throws and ends the whole
                            // scan in the catch below.
                            ulong Ticket = (ulong)Convert.ToInt64(objCIMTDeal.Order());
                            ulong Position = (ulong)Convert.ToInt64(objCIMTDeal.PositionID());
                            ulong Deal = (ulong)Convert.ToInt64(objCIMTDeal.Deal());

                            // Deals with order 0 are skipped because there is no order to request
                            // for them.
                            if (Ticket != 0)
                            {
                                long DealTime = objCIMTDeal.Time();
                                CIMTOrderArray CIMTOrderArrayObj = man.OrderCreateArray();
                                MetaQuotes.MT5CommonAPI.CIMTOrder orderObj = man.OrderCreate();

                                // Each order is requested on its own by ticket into a freshly
                                // created order object; a failed request skips that deal and the
                                // loop goes on.
                                MTRetCode _OrderRetCode = man.OrderRequest(Ticket, orderObj);

                                if (_OrderRetCode == MTRetCode.MT_RET_OK)
                                {
                                    long _TimeDone = orderObj.TimeDone();
                                    long _TimeExpiration = orderObj.TimeExpiration();
                                    long _TimeSetup = orderObj.TimeSetup();

                                    // Example: deal time 1000 and order TimeDone 1005 give a
                                    // difference of 5, so the order is rewritten; TimeDone 1000 or
                                    // earlier gives 0 or less and the order is left as it is.
                                    long _DiffSeconds = _TimeDone - DealTime;
                                    if (_DiffSeconds > 0)
                                    {

                                        DateTime _DealTime = dtConstant.AddSeconds(DealTime);
                                        DateTime _DateDone = dtConstant.AddSeconds(_TimeDone);
                                        DateTime _DateExp = dtConstant.AddSeconds(_TimeExpiration);
                                        DateTime _DateSetup = dtConstant.AddSeconds(_TimeSetup);


                                        // All three order times get the same deal time, so after
                                        // the update setup, done and expiration coincide with the
                                        // deal.
                                        orderObj.TimeDone(DealTime);
                                        orderObj.TimeSetup(DealTime);
                                        orderObj.TimeExpiration(DealTime);

                                        MTRetCode _retCode = man.OrderUpdate(orderObj);
                                        if (_retCode == MTRetCode.MT_RET_OK)
                                        {
                                            _RetBOOL.Result = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception )
            {
            }
            // Any exception is discarded without logging, so callers only see Result, which keeps
            // whatever value it had when the exception struck.
            return _RetBOOL;
        }

        /// <summary>
        /// Copies the price of deal MasterDealNo onto deal SlaveDealNo and saves the slave with
        /// DealUpdate. The master is fetched first and the slave only if that succeeds; each
        /// failing step sets ERR_DEV to the step and MSG_USER to that text plus the returned
        /// MTRetCode, so the caller can tell which fetch or the update failed.
        /// </summary>
        public Ret_BOOL UPDATE_DEAL_BYREFER(int MasterDealNo, int SlaveDealNo, int ManagerIndex)
        {
            Ret_BOOL _RetBOOL = new Ret_BOOL();
            _RetBOOL.Result = false;
            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex) == true)
                {
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI man = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    CIMTDeal objMasterDeal = man.DealCreate();
                    CIMTDeal objSlaveDeal = man.DealCreate();


                    // Deal numbers arrive as int and are cast to ulong, so a negative number
                    // becomes a very large id and the request fails rather than throwing.
                    MTRetCode _MasterRetCode = man.DealRequest((ulong)MasterDealNo, objMasterDeal);
                    if (_MasterRetCode == MTRetCode.MT_RET_OK)
                    {//success
                        MTRetCode _SlaveRetCode = man.DealRequest((ulong)SlaveDealNo, objSlaveDeal);
                        if (_SlaveRetCode == MTRetCode.MT_RET_OK)
                        {//success
                            // Only the price is copied; every other field of the slave deal keeps
                            // its fetched value.
                            objSlaveDeal.Price(objMasterDeal.Price());
                            MTRetCode _retCode = man.DealUpdate(objSlaveDeal);
                            if (_retCode == MTRetCode.MT_RET_OK)
                            {//success
                                _RetBOOL.MSG_USER = "Deal updated successfully ";
                                _RetBOOL.Result = true;
                            }
                            else
                            {
                                _RetBOOL.ERR_DEV = "Failed to update deal ";
                                _RetBOOL.MSG_USER = _RetBOOL.ERR_DEV + " " + _retCode.ToString();
                            }
                        }
                        else
                        {
                            _RetBOOL.ERR_DEV = "Failed to Fetch Slave deal ";
                            _RetBOOL.MSG_USER = _RetBOOL.ERR_DEV + " " + _SlaveRetCode.ToString();
                        }

                    }
                    else
                    {
                        _RetBOOL.ERR_DEV = "Failed to Fetch Master deal ";
                        _RetBOOL.MSG_USER = _RetBOOL.ERR_DEV + " " + _MasterRetCode.ToString();
                    }
                }
                else
                {
                    _RetBOOL.ERR_DEV = "Invalid Manager Index ";
                    // A missing connection is logged, but MSG_USER is left unset and Result stays
                    // false.
                    oLogMsg.logMsg("VERIFY_ACCOUNT " + _RetBOOL.ERR_DEV, LogItemSeverity.ERROR);
                }
            }
            catch (Exception ex)
            {
                _RetBOOL.MSG_USER = "Failed to verify account ";
                _RetBOOL.ERR_DEV = "Failed to verify account " + ex.Message.ToString();
                oLogMsg.logMsg("VERIFY_ACCOUNT " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }
            return _RetBOOL;
        }
        /// <summary>
        /// Returns the server's TimeServer value for the given connection, or 0 when the index has
        /// no connection or the call throws, so a 0 result marks failure.
        /// </summary>
        public double GET_SERVER_TIME(int ManagerIndex)
        {
            double serverTime = 0;
            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex) == true)
                {
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI man = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    serverTime = man.TimeServer();

                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_SERVER_TIME " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }
            return serverTime;
        }
        public void FireAPIRequest()
        {
            try
            {

            }
            catch (Exception)
            {

            }

        }
        public double GET_ECO_NEWS_TIME(int ManagerIndex)
        {
            double serverTime = 0;
            try
            {
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_SERVER_TIME " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }
            return serverTime;
        }
        /// <summary>
        /// Wraps a transaction in MQTransArgs and raises Evt_Handler with a new object as sender;
        /// with no subscribers nothing is raised and the transaction is dropped.
        /// </summary>
        private void OnTRANS_Evt(MQ_TRANS1 oTrans)
        {
            MQTransArgs args = new MQTransArgs(oTrans);
            if (Evt_Handler != null)
                Evt_Handler(new object(), args);
        }
       

        
        /// <summary>
        /// Handles a transaction callback from the dealer: it logs the deal id, profit and login,
        /// and the first time a deal id arrives it tags balance and credit deals and relays the
        /// transaction through OnTRANS_Evt.
        /// </summary>
        public void Evt_MT5Trans(object sender, MT5TransArgs uMT5Args)
        {
            MQ_TRANS1 _MqTrans = new MQ_TRANS1();
            ulong IDVal = uMT5Args.deal.Deal();
            // The deal's profit is taken as the transaction amount, which is how balance and
            // credit operations carry their sum.
            _MqTrans.Amount = uMT5Args.deal.Profit();
            _MqTrans.Login = (long)uMT5Args.deal.Login();
            oLogMsg.logMsg("Evt_MT5Trans " + IDVal.ToString() + ", " + _MqTrans.Amount.ToString() + "," + _MqTrans.Login.ToString(), LogItemSeverity.INFORMATION);
            
            // arrRelayedDeals remembers every deal id already relayed, so a repeated transaction
            // event for the same deal raises Evt_Handler only once. The id is also logged before
            // this check, so duplicate events still show in the log.
            if (arrRelayedDeals.Contains(IDVal) == false)
            {
                arrRelayedDeals.Add(IDVal);
                MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction enDealActionObj = (MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction)uMT5Args.deal.Action();
                // BAL_CREDIT is set to 1 for a balance deal and 2 for a credit deal; deals of any
                // other action keep the default value of MQ_TRANS1 and are still relayed.
                if (enDealActionObj == MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction.DEAL_BALANCE)
                    _MqTrans.BAL_CREDIT = 1;
                if (enDealActionObj == MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction.DEAL_CREDIT)
                    _MqTrans.BAL_CREDIT = 2;
                oLogMsg.logMsg("Evt_MT5Trans: Trigger done ", LogItemSeverity.INFORMATION);
                OnTRANS_Evt(_MqTrans);
            }
        }
		/// <summary>
		/// Handles an order callback from the dealer by mapping the order into an MQ_POSITION and
		/// logging its order price, trigger price, activation price and the order's printed form.
		/// </summary>
		public void Evt_MT5Trade(object sender, MT5OrderArgs uMT5Args)
        {
            MetaQuotes.MT5CommonAPI.CIMTOrder cIMTOrder = uMT5Args.order;

            MQ_POSITION _mq_position = new MQ_POSITION();
            _mq_position.Symbol = cIMTOrder.Symbol();
            _mq_position.Account = (long)cIMTOrder.Login();
            _mq_position.Lot = cIMTOrder.VolumeCurrent();
            // Volume is rounded to two decimals with Math.Round's default midpoint rule, so 0.126
            // becomes 0.13 while 0.125 becomes 0.12.
            _mq_position.Lot = Math.Round(_mq_position.Lot, 2);
            _mq_position.Price = cIMTOrder.PriceOrder();
            double PriceTrigger = cIMTOrder.PriceTrigger(); ;
            double ActivationPrice = cIMTOrder.ActivationPrice();


            _mq_position.StopLoss = cIMTOrder.PriceSL();
            _mq_position.TakeProfit = cIMTOrder.PriceTP();
            // Order and position ids must fit in int, or Convert.ToInt32 throws OverflowException;
            // this handler has no catch, so the exception leaves it and reaches whatever raised
            // the event.
            _mq_position.Ticket = Convert.ToInt32(cIMTOrder.Order());
            _mq_position.CounterTicket = Convert.ToInt32(cIMTOrder.PositionID());
            _mq_position.Position = (long)cIMTOrder.PositionID();
            _mq_position.Order = (long)cIMTOrder.Order();
            _mq_position.oOpenClose = OPEN_CLOSE.OPEN;
            // Any nonzero position id marks the order as a close; only a position id of 0 leaves
            // it as an open.
            if (_mq_position.CounterTicket > 0)
                _mq_position.oOpenClose = OPEN_CLOSE.CLOSE;

            // The order type number is cast straight into BUY_SELL, so the type is read through
            // that enum's numbering.
            _mq_position.oBuy_Sell = (BUY_SELL)(short)cIMTOrder.Type();
            if (_mq_position.oBuy_Sell == BUY_SELL.BUY_LIMIT || _mq_position.oBuy_Sell == BUY_SELL.BUY_STOP)
            {
                // For a buy limit or buy stop, the handler waits 150 ms and then asks
                // GET_OPENED_BY_TICKET about the ticket; if that reports success, the pending type
                // is replaced by BUY. The wait blocks the thread raising the event for that time.
                Thread.Sleep(150);
                var _RetBOOL = GET_OPENED_BY_TICKET(_mq_position.Ticket, ManagerIndex);
                if (_RetBOOL.Result == true)
                    _mq_position.oBuy_Sell = BUY_SELL.BUY;
            }
            if (_mq_position.oBuy_Sell == BUY_SELL.SELL_LIMIT || _mq_position.oBuy_Sell == BUY_SELL.SELL_STOP)
            {
                Thread.Sleep(150);
                var _RetBOOL = GET_OPENED_BY_TICKET(_mq_position.Ticket, ManagerIndex);
                if (_RetBOOL.Result == true)
                    _mq_position.oBuy_Sell = BUY_SELL.SELL;

            }

            _mq_position.uTimestamp = new TIMESTAMP_INFO();
            // The timestamp is the order's TimeDone, truncated to whole units by the cast to long.
            double serverTime = uMT5Args.order.TimeDone();
            _mq_position.uTimestamp.Tm_Secs = (long)serverTime;
            oLogMsg.logMsg("Evt_MT5Trade " + _mq_position.Price.ToString() + "," + PriceTrigger.ToString() + "," + ActivationPrice.ToString(), LogItemSeverity.INFORMATION);
            oLogMsg.logMsg(cIMTOrder.Print(), LogItemSeverity.INFORMATION);

        }
		
        /// <summary>
        /// Logs the connection status, pushes a 1 onto quConnect and raises Evt_Connect with the
        /// same MakeConnect value and a fixed message. The enqueue happens before the event and
        /// whether or not anyone subscribes, so quConnect gains one entry for every connection
        /// callback.
        /// </summary>
        public void Evt_Connection(object sender, MT5ConnectArgs uMT5ConnectArgs)
        {
            oLogMsg.logMsg("Evt_Connection: Connection Status - " + uMT5ConnectArgs.MakeConnect.ToString(), LogItemSeverity.INFORMATION);
            quConnect.Enqueue(1);
            MT5ConnectArgs MT5_args = new MT5ConnectArgs(uMT5ConnectArgs.MakeConnect, "MT5 Server disconnected ");
            if (Evt_Connect != null)
                Evt_Connect(new object(), MT5_args);
        }

        
        /// <summary>
        /// Handles a deal callback from the dealer: it maps the deal into an MQ_POSITION, settles
        /// open or close and buy or sell, and raises Evt_Open_Close for buy and sell deals only.
        /// </summary>
        public void Evt_MT5Deal(object sender, MT5DealArgs uMT5Args)
        {
            MetaQuotes.MT5CommonAPI.CIMTDeal cIMTDeal = uMT5Args.deal;

            MQ_POSITION _mq_position = new MQ_POSITION();
            _mq_position.Symbol = cIMTDeal.Symbol();
            _mq_position.Account = (long)cIMTDeal.Login();
            _mq_position.Comment = cIMTDeal.Comment();
            _mq_position.Lot = Math.Round(_mq_position.Lot, 2);



            _mq_position.Position = (long)cIMTDeal.PositionID();
            _mq_position.Deal = (long)cIMTDeal.Deal();
            _mq_position.Order = (long)cIMTDeal.Order();
            _mq_position.StopLoss = cIMTDeal.PriceSL();
            _mq_position.TakeProfit = cIMTDeal.PriceTP();
            _mq_position.Ticket = Convert.ToInt32(cIMTDeal.Order());
            _mq_position.CounterTicket = Convert.ToInt32(cIMTDeal.PositionID());


            _mq_position.oOpenClose = OPEN_CLOSE.OPEN;
            if (_mq_position.CounterTicket > 0)
                _mq_position.oOpenClose = OPEN_CLOSE.CLOSE;


            // The deal's action number is cast into BUY_SELL the same way Evt_MT5Trade casts the
            // order type, and Lot, Price and Profit are then read from the deal.
            _mq_position.oBuy_Sell = (BUY_SELL)(short)cIMTDeal.Action();
            _mq_position.Price = cIMTDeal.Price();
            _mq_position.Lot = cIMTDeal.Volume();
            _mq_position.Profit = cIMTDeal.Profit();
            // Limit and stop values get the same 150 ms wait and GET_OPENED_BY_TICKET check as in
            // Evt_MT5Trade, turning into BUY or SELL only when that check reports success.
            if (_mq_position.oBuy_Sell == BUY_SELL.BUY_LIMIT || _mq_position.oBuy_Sell == BUY_SELL.BUY_STOP)
            {
                Thread.Sleep(150);
                var _RetBOOL = GET_OPENED_BY_TICKET(_mq_position.Ticket, ManagerIndex);
                if (_RetBOOL.Result == true)
                    _mq_position.oBuy_Sell = BUY_SELL.BUY;
            }
            if (_mq_position.oBuy_Sell == BUY_SELL.SELL_LIMIT || _mq_position.oBuy_Sell == BUY_SELL.SELL_STOP)
            {
                Thread.Sleep(150);
                var _RetBOOL = GET_OPENED_BY_TICKET(_mq_position.Ticket, ManagerIndex);
                if (_RetBOOL.Result == true)
                    _mq_position.oBuy_Sell = BUY_SELL.SELL;

            }
            uint Entry = cIMTDeal.Entry();
            // The entry flag overrides the open or close chosen from the position id: ENTRY_OUT
            // forces CLOSE and ENTRY_IN forces OPEN, while any other flag keeps the earlier
            // choice.
            MetaQuotes.MT5CommonAPI.CIMTDeal.EnEntryFlag enEntryFlagObj = (CIMTDeal.EnEntryFlag)Entry;
            if (MetaQuotes.MT5CommonAPI.CIMTDeal.EnEntryFlag.ENTRY_OUT == enEntryFlagObj)
                _mq_position.oOpenClose = OPEN_CLOSE.CLOSE;
            if (enEntryFlagObj == MetaQuotes.MT5CommonAPI.CIMTDeal.EnEntryFlag.ENTRY_IN)
                _mq_position.oOpenClose = OPEN_CLOSE.OPEN;

            _mq_position.uTimestamp = new TIMESTAMP_INFO();
            double _dblSeverTime = cIMTDeal.Time();
            _mq_position.uTimestamp.Tm_Secs = (long)_dblSeverTime;

            MT5TradeArgs MT5_args = new MT5TradeArgs(_mq_position);

            // Only BUY and SELL are forwarded, so other action values, and limit or stop values
            // that the ticket check did not convert, raise nothing.
            if (_mq_position.oBuy_Sell == BUY_SELL.BUY || _mq_position.oBuy_Sell == BUY_SELL.SELL)
            {
                if (Evt_Open_Close != null)
                    Evt_Open_Close(new object(), MT5_args);
            }


        }
        /// <summary>
        /// Creates the CDealer, runs Initialize, RequestCreate, ConfirmCreate and Start in that
        /// order, and only then attaches the four handlers. Each step that fails returns at once
        /// with Result false and a MSG_USER naming the step, so no handlers are attached unless
        /// Start succeeds. ServerConfig, ManagerID and Password come from oMT4ManagerObj.
        /// </summary>
        public Ret_BOOL INITIALIZE_TRADE_EVT(MT_MANAGER_INFO oMT4ManagerObj)
        {
            Ret_BOOL oRet_BOOL = new Ret_BOOL();
            oRet_BOOL.Result = false;
            try
            {
                // The new CDealer replaces any earlier value in m_dealer.
                m_dealer = new CDealer();
                if (!m_dealer.Initialize(this))
                {
                    oRet_BOOL.MSG_USER = "Failed to Initialize dll ";
                    return oRet_BOOL;
                }
                // m_request and m_confirm are fields that keep the created request and confirm
                // objects; a null from either creation stops the start-up before Start is tried.
                if ((m_request = m_dealer.RequestCreate()) == null)
                {
                    oRet_BOOL.MSG_USER = "Failed to make request create ";
                    return oRet_BOOL;
                }
                if ((m_confirm = m_dealer.ConfirmCreate()) == null)
                {
                    oRet_BOOL.MSG_USER = "Failed to make confirm create ";
                    return oRet_BOOL;
                }
                string _ServerConfig = oMT4ManagerObj.ServerConfig;
                string strPassword =  oMT4ManagerObj.Password;
                ulong ulLogin = (ulong)oMT4ManagerObj.ManagerID; 

                if (!m_dealer.Start(_ServerConfig, ulLogin, strPassword))
                {
                    oRet_BOOL.MSG_USER = "Failed to start the service";
                    return oRet_BOOL;
                }

                // Attaching after Start means no callbacks reach these handlers during start-up.
                m_dealer.Evt_Order += Evt_MT5Trade;
                m_dealer.Evt_Trans += Evt_MT5Trans;
                m_dealer.Evt_Deal += Evt_MT5Deal;
                m_dealer.Evt_Connect += Evt_Connection;

                oRet_BOOL.Result = true;
                oRet_BOOL.MSG_USER = "Event Initialized successfully ";
            }
            catch (Exception ex)
            {
                // An exception is logged but MSG_USER is left unset, so the caller sees only
                // Result false.
                oLogMsg.logMsg("INITIALIZE_TRADE_EVT " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }
            return oRet_BOOL;
        }

        /// <summary>
        /// Builds a credit operation with Amount unchanged and passes it to MAKE_DEPOIST. An
        /// exception is logged and a fresh TRANS_RECEIPT is returned in place of MAKE_DEPOIST's
        /// result.
        /// </summary>
        public TRANS_RECEIPT MAKE_DEPOIST_CREDIT(long MT4Account, double Amount, string Comment, int ManagerIndex)
        {
            TRANS_RECEIPT oTRANS_RECEIPT = new TRANS_RECEIPT();
            try
            {
                MT_TRANS_DEAL uMT_TRANS_DEAL = new MT_TRANS_DEAL();
                uMT_TRANS_DEAL.Account = MT4Account;
                uMT_TRANS_DEAL.Amount = Amount;
                uMT_TRANS_DEAL.Comment = Comment;
                uMT_TRANS_DEAL.ManagerIndex = ManagerIndex;
                uMT_TRANS_DEAL.oDeal = MT_DEAL.CREDIT;
                oTRANS_RECEIPT = MAKE_DEPOIST(uMT_TRANS_DEAL);
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("MAKE_DEPOIST_BALANCE " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }
            return oTRANS_RECEIPT;
        }
        /// <summary>
        /// Same as the credit deposit but with MT_DEAL.BALANCE; Amount passes unchanged, so its
        /// sign decides the direction.
        /// </summary>
        public TRANS_RECEIPT MAKE_DEPOIST_BALANCE(long MT4Account, double Amount, string Comment, int ManagerIndex)
        {
            TRANS_RECEIPT oTRANS_RECEIPT = new TRANS_RECEIPT();
            try
            {
                MT_TRANS_DEAL uMT_TRANS_DEAL = new MT_TRANS_DEAL();
                uMT_TRANS_DEAL.Account = MT4Account;
                uMT_TRANS_DEAL.Amount = Amount;
                uMT_TRANS_DEAL.Comment = Comment;
                uMT_TRANS_DEAL.ManagerIndex = ManagerIndex;
                uMT_TRANS_DEAL.oDeal = MT_DEAL.BALANCE;
                oTRANS_RECEIPT = MAKE_DEPOIST(uMT_TRANS_DEAL);
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("MAKE_DEPOIST_BALANCE " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }
            return oTRANS_RECEIPT;
        }

        /// <summary>
        /// Withdraws by sending a balance operation with the amount negated to MAKE_DEPOIST; a
        /// negative Amount therefore turns into a positive operation.
        /// </summary>
        public TRANS_RECEIPT MAKE_WITHDRAW_BALANCE(long MT4Account, double Amount, string Comment, int ManagerIndex)
        {
            TRANS_RECEIPT oTRANS_RECEIPT = new TRANS_RECEIPT();
            try
            {
                MT_TRANS_DEAL uMT_TRANS_DEAL = new MT_TRANS_DEAL();
                uMT_TRANS_DEAL.Account = MT4Account;
                // Example: Amount 100 is sent as -100, and Amount -50 is sent as 50.
                uMT_TRANS_DEAL.Amount = Amount * -1;
                uMT_TRANS_DEAL.Comment = Comment;
                uMT_TRANS_DEAL.ManagerIndex = ManagerIndex;
                uMT_TRANS_DEAL.oDeal = MT_DEAL.BALANCE;
                oTRANS_RECEIPT = MAKE_DEPOIST(uMT_TRANS_DEAL);
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("MAKE_WITHDRAW_BALANCE " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }
            return oTRANS_RECEIPT;
        }
		/// <summary>
		/// Builds exactly the same negated balance operation as MAKE_WITHDRAW_BALANCE; only the log
		/// tag differs.
		/// </summary>
		public TRANS_RECEIPT MAKE_WITHDRAW_BALANCE_TRADER(long MT4Account, double Amount, string Comment, int ManagerIndex)
        {
            TRANS_RECEIPT oTRANS_RECEIPT = new TRANS_RECEIPT();
            try
            {
                MT_TRANS_DEAL uMT_TRANS_DEAL = new MT_TRANS_DEAL();
                uMT_TRANS_DEAL.Account = MT4Account;
                uMT_TRANS_DEAL.Amount = Amount * -1;
                uMT_TRANS_DEAL.Comment = Comment;
                uMT_TRANS_DEAL.ManagerIndex = ManagerIndex;
                uMT_TRANS_DEAL.oDeal = MT_DEAL.BALANCE;
                oTRANS_RECEIPT = MAKE_DEPOIST(uMT_TRANS_DEAL);
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("MAKE_WITHDRAW_BALANCE_TRADER " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }
            return oTRANS_RECEIPT;
        }
        /// <summary>
        /// Builds exactly the same negated balance operation as MAKE_WITHDRAW_BALANCE; only the log
        /// tag differs.
        /// </summary>
        public TRANS_RECEIPT MAKE_WITHDRAW_BALANCE_INVESTER(long MT4Account, double Amount, string Comment, int ManagerIndex)
        {
            TRANS_RECEIPT oTRANS_RECEIPT = new TRANS_RECEIPT();
            try
            {
                MT_TRANS_DEAL uMT_TRANS_DEAL = new MT_TRANS_DEAL();
                uMT_TRANS_DEAL.Account = MT4Account;
                uMT_TRANS_DEAL.Amount = Amount * -1;
                uMT_TRANS_DEAL.Comment = Comment;
                uMT_TRANS_DEAL.ManagerIndex = ManagerIndex;
                uMT_TRANS_DEAL.oDeal = MT_DEAL.BALANCE;
                oTRANS_RECEIPT = MAKE_DEPOIST(uMT_TRANS_DEAL);
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("MAKE_WITHDRAW_BALANCE_INVESTER " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }
            return oTRANS_RECEIPT;
        }
        /// <summary>
        /// Withdraws credit by sending a negated MT_DEAL.CREDIT operation to MAKE_DEPOIST; Amount
        /// 100 is sent as -100.
        /// </summary>
        public TRANS_RECEIPT MAKE_WITHDRAW_CREDIT(long MT4Account, double Amount, string Comment, int ManagerIndex)
        {
            TRANS_RECEIPT oTRANS_RECEIPT = new TRANS_RECEIPT();
            try
            {
                MT_TRANS_DEAL uMT_TRANS_DEAL = new MT_TRANS_DEAL();
                uMT_TRANS_DEAL.Account = MT4Account;
                uMT_TRANS_DEAL.Amount = Amount * -1;
                uMT_TRANS_DEAL.Comment = Comment;
                uMT_TRANS_DEAL.ManagerIndex = ManagerIndex;
                uMT_TRANS_DEAL.oDeal = MT_DEAL.CREDIT;
                oTRANS_RECEIPT = MAKE_DEPOIST(uMT_TRANS_DEAL);
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("MAKE_WITHDRAW_BALANCE " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }
            return oTRANS_RECEIPT;
        }
        /// <summary>
        /// Builds exactly the same negated balance operation as MAKE_WITHDRAW_BALANCE.
        /// </summary>
        public TRANS_RECEIPT MAKE_WITHDRAW_BALANCE_INSTANT(long MT4Account, double Amount, string Comment, int ManagerIndex)
        {
            TRANS_RECEIPT oTRANS_RECEIPT = new TRANS_RECEIPT();
            try
            {
                MT_TRANS_DEAL uMT_TRANS_DEAL = new MT_TRANS_DEAL();
                uMT_TRANS_DEAL.Account = MT4Account;
                uMT_TRANS_DEAL.Amount = Amount * -1;
                uMT_TRANS_DEAL.Comment = Comment;
                uMT_TRANS_DEAL.ManagerIndex = ManagerIndex;
                uMT_TRANS_DEAL.oDeal = MT_DEAL.BALANCE;
                oTRANS_RECEIPT = MAKE_DEPOIST(uMT_TRANS_DEAL);
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("MAKE_WITHDRAW_BALANCE " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }
            return oTRANS_RECEIPT;
        }
        /// <summary>
        /// SerachType 2 looks up the single account whose number is given in Value. SerachType 1
        /// scans every group and keeps the users whose name or email contains Value, in any
        /// case. Any other SerachType returns an empty list.
        /// </summary>
        public MT_USER_ALL GET_USER_INFO_BYFILTER(string Value, int SerachType, int ManagerIndex)//1:GroupName, 2:MT4Account
        {
            MT_USER_ALL oMT_USER_ALL = new MT_USER_ALL();
            oMT_USER_ALL.lstUsers = new List<MT_USER_INFO>();
            try
            {
                // Without a connection for ManagerIndex the empty list is returned with nothing
                // logged.
                if (htConnection_Object.ContainsKey(ManagerIndex) == true)
                {
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI man = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    if (SerachType == 2)
                    {
                        // A Value that is not a whole number makes Convert.ToInt64 throw; the
                        // catch logs it and the empty list is returned.
                        long Account = Convert.ToInt64(Value);
                        MT_USER_INFO _MTUserInfo = GET_USER_INFO(Account, ManagerIndex);
                        // Whatever GET_USER_INFO returns is added, so a lookup for an unknown
                        // account still gives a list with one entry.
                        oMT_USER_ALL.lstUsers.Add(_MTUserInfo);
                    }
                    if (SerachType == 1)
                    {

                        // Groups are read by position from 0 to GroupTotal - 1; a group that fails
                        // GroupNext or whose account request fails is logged and skipped, and the
                        // scan goes on with the next group.
                        uint total_groups = man.GroupTotal();
                        for (uint g_index = 0; g_index < total_groups; g_index++)
                        {
                            CIMTConGroup _CIMTConGroup = man.GroupCreate();
                            MTRetCode _ReturnCode = man.GroupNext(g_index, _CIMTConGroup);
                            if (_ReturnCode == MTRetCode.MT_RET_OK)
                            {
                                string GroupName = _CIMTConGroup.Group();
                                CIMTAccountArray CIMTAccountArrayObj = man.UserCreateAccountArray();
                                MetaQuotes.MT5CommonAPI.MTRetCode _UserAccountCode = man.UserAccountRequestArray(GroupName, CIMTAccountArrayObj);
                                if (_UserAccountCode == MTRetCode.MT_RET_OK)
                                {
                                    var _axAccounts = CIMTAccountArrayObj.ToArray();
                                    for (int i = 0; i < _axAccounts.Length; i++)
                                    {
                                        var _accountObj = _axAccounts[i];
                                        MT_USER_INFO _MTUserInfo = new MT_USER_INFO();
                                        // Money and margin figures come from the account record
                                        // and are filled before the user record is fetched; the
                                        // user is added only if that fetch succeeds and the name
                                        // or email matches.
                                        _MTUserInfo.MT4Account = (long)_accountObj.Login();
                                        _MTUserInfo.Balance = _accountObj.Balance();
                                        _MTUserInfo.Equity = _accountObj.Equity();
                                        _MTUserInfo.Margin = _accountObj.Margin();
                                        _MTUserInfo.Marginfree = _accountObj.MarginFree();
                                        _MTUserInfo.Marginlevel = _accountObj.MarginLevel();
                                        _MTUserInfo.Leverage = (int)_accountObj.MarginLeverage();

                                        MetaQuotes.MT5CommonAPI.CIMTUser CIMTUserObj = man.UserCreate();
                                        MTRetCode _ret = man.UserRequest(_accountObj.Login(), CIMTUserObj);
                                        if (_ret == MTRetCode.MT_RET_OK)
                                        {
                                            _MTUserInfo.First = CIMTUserObj.Name();

                                            string _First = _MTUserInfo.First.ToUpper();
                                            string _UpperEmail = (CIMTUserObj.EMail() ?? string.Empty).ToUpper();
                                            // Value is upper-cased like the stored fields, so the
                                            // match ignores case. An empty Value matches every
                                            // user, because IndexOf returns 0 for an empty string.
                                            if (_First.IndexOf(Value.ToUpper()) > -1 || _UpperEmail.IndexOf(Value.ToUpper()) > -1)
                                            {
                                                _MTUserInfo.EmailID = CIMTUserObj.EMail();
                                                _MTUserInfo.Phone = CIMTUserObj.Phone();
                                                _MTUserInfo.Address = CIMTUserObj.Address();
                                                _MTUserInfo.City = CIMTUserObj.City();
                                                _MTUserInfo.ZipCode = CIMTUserObj.ZIPCode();
                                                _MTUserInfo.State = CIMTUserObj.State();
                                                _MTUserInfo.Country = CIMTUserObj.Country();
                                                _MTUserInfo.Comment = CIMTUserObj.Comment();

                                                _MTUserInfo.Commission = CIMTUserObj.CommissionDaily();
                                                _MTUserInfo.GroupName = CIMTUserObj.Group();
                                                _MTUserInfo.Agent_Code = (long)CIMTUserObj.Agent();
                                                // Leverage is set again from the user record,
                                                // replacing the account's margin leverage set above.
                                                _MTUserInfo.Leverage = (int)CIMTUserObj.Leverage();
                                                long Register = CIMTUserObj.Registration();
                                                // Registration is read as seconds added to
                                                // dtConstant, formatted as yyyy.MM.dd HH:mm:ss.fff,
                                                // and also kept raw in Timestamp.
                                                DateTime RegDate = dtConstant.AddSeconds(Register);
                                                _MTUserInfo.Timestamp_Str = RegDate.ToString("yyyy.MM.dd HH:mm:ss.fff");
                                                _MTUserInfo.Timestamp = Convert.ToDouble(Register);

                                                oMT_USER_ALL.lstUsers.Add(_MTUserInfo);
                                            }

                                        }
                                    }
                                }
                                else
                                {
                                    oLogMsg.logMsg("GET_USER_INFO_BYFILTER_EMAIL_NAME: User Request ", LogItemSeverity.ERROR);
                                }
                            }
                            else
                            {
                                oLogMsg.logMsg("GET_USER_INFO_BYFILTER_EMAIL_NAME: Group Next ", LogItemSeverity.ERROR);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_USER_INFO_BYFILTER_EMAIL_NAME :" + ex.Message.ToString(), LogItemSeverity.ERROR);
            }
            return oMT_USER_ALL;
        }

        /// <summary>
        /// Returns every user of every group, merging each account's money and margin figures with
        /// its user record in the same way as the name and email search, but with no filter. UserId
        /// and DealerId take no part in the selection.
        /// </summary>
        public MT_USER_ALL GETUSERLIST(int UserId, int DealerId, int ManagerIndex)
        {
            MT_USER_ALL oMT_USER_ALL = new MT_USER_ALL();
            oMT_USER_ALL.lstUsers = new List<MT_USER_INFO>();
            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex) == true)
                {
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI man = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    // Groups are walked by position; a failed GroupNext or account request is
                    // logged and that group skipped, so the list can miss whole groups while still
                    // returning normally.
                    uint total_groups = man.GroupTotal();
                    for (uint g_index = 0; g_index < total_groups; g_index++)
                    {
                        CIMTConGroup _CIMTConGroup = man.GroupCreate();
                        MTRetCode _ReturnCode = man.GroupNext(g_index, _CIMTConGroup);
                        if (_ReturnCode == MTRetCode.MT_RET_OK)
                        {
                            string Group = _CIMTConGroup.Group();
                            CIMTAccountArray CIMTAccountArrayObj = man.UserCreateAccountArray();
                            MetaQuotes.MT5CommonAPI.MTRetCode _UserAccountCode = man.UserAccountRequestArray(Group, CIMTAccountArrayObj);
                            if (_UserAccountCode == MTRetCode.MT_RET_OK)
                            {
                                var _axAccounts = CIMTAccountArrayObj.ToArray();
                                for (int i = 0; i < _axAccounts.Length; i++)
                                {
                                    var _accountObj = _axAccounts[i];
                                    MT_USER_INFO _MTUserInfo = new MT_USER_INFO();
                                    _MTUserInfo.MT4Account = (long)_accountObj.Login();
                                    _MTUserInfo.Balance = _accountObj.Balance();
                                    _MTUserInfo.Equity = _accountObj.Equity();
                                    _MTUserInfo.Margin = _accountObj.Margin();
                                    _MTUserInfo.Marginfree = _accountObj.MarginFree();
                                    _MTUserInfo.Marginlevel = _accountObj.MarginLevel();
                                    _MTUserInfo.Leverage = (int)_accountObj.MarginLeverage();

                                    MetaQuotes.MT5CommonAPI.CIMTUser CIMTUserObj = man.UserCreate();
                                    // A user whose record request fails is left out entirely, even
                                    // though the account figures were already read.
                                    MTRetCode _ret = man.UserRequest(_accountObj.Login(), CIMTUserObj);
                                    if (_ret == MTRetCode.MT_RET_OK)
                                    {
                                        _MTUserInfo.First = CIMTUserObj.Name();
                                        _MTUserInfo.EmailID = CIMTUserObj.EMail();
                                        _MTUserInfo.Phone = CIMTUserObj.Phone();
                                        _MTUserInfo.Address = CIMTUserObj.Address();
                                        _MTUserInfo.City = CIMTUserObj.City();
                                        _MTUserInfo.ZipCode = CIMTUserObj.ZIPCode();
                                        _MTUserInfo.State = CIMTUserObj.State();
                                        _MTUserInfo.Country = CIMTUserObj.Country();
                                        _MTUserInfo.Comment = CIMTUserObj.Comment();

                                        _MTUserInfo.Commission = CIMTUserObj.CommissionDaily();
                                        _MTUserInfo.GroupName = CIMTUserObj.Group();
                                        _MTUserInfo.Agent_Code = (long)CIMTUserObj.Agent();
                                        _MTUserInfo.Leverage = (int)CIMTUserObj.Leverage();
                                        long Register = CIMTUserObj.Registration();
                                        DateTime RegDate = dtConstant.AddSeconds(Register);
                                        _MTUserInfo.Timestamp_Str = RegDate.ToString("yyyy.MM.dd HH:mm:ss.fff");
                                        _MTUserInfo.Timestamp = Convert.ToDouble(Register);

                                        oMT_USER_ALL.lstUsers.Add(_MTUserInfo);
                                    }
                                }
                            }
                            else
                            {
                                // Exceptions from any step end the walk, and the catch below
                                // returns the users collected up to that point.
                                oLogMsg.logMsg("GETUSERLIST: User Request ", LogItemSeverity.ERROR);
                            }
                        }
                        else
                        {
                            oLogMsg.logMsg("GETUSERLIST: Group Next ", LogItemSeverity.ERROR);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GETUSERLIST :" + ex.Message.ToString(), LogItemSeverity.ERROR);
            }
            return oMT_USER_ALL;
        }
    }
}
