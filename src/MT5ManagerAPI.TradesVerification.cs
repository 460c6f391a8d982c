/*
 * Sends trade and pending-order requests to the trading server through a manager connection found
 * in htConnection_Object by index, then reads the resulting deal back to fill a response object.
 * Each trade method follows the same order: create a confirm and a request on that connection,
 * register a dealer sink, clear and fill the request, call DealerSend, wait briefly, then search
 * the account's deals for the one whose comment and deal id match the request. The verification
 * methods check main or investor passwords, either through m_Admin or through an indexed
 * connection, and DELETE_ACCOUNT removes an account. Every method catches its own exceptions, logs
 * them and returns its response object rather than throwing.
 */
using System;
using LoggerNxLib;
using StructNxLib;
using MetaQuotes.MT5ManagerAPI;
using MetaQuotes.MT5CommonAPI;
using System.Threading;

namespace MT5ManagerAPI
{
    public partial class MT5ManagerAPI
    {
        /// <summary>
        /// Places a pending limit order for oNewObj.Login and, when the send succeeds and
        /// OPEN_CLOSE is Open or Close, fills the response from the matching deal found through
        /// GET_DEAL_ALL. Failures are only logged; the caller sees a response left at its defaults.
        /// </summary>
        public MTQ_NEW_ORDER_RESP MAKE_NEW_ORDER(MTQ_NEW_ORDER oNewObj)
        {
            // Created before the try so the same object is returned on every path, including an
            // unknown manager index or an exception.
            MTQ_NEW_ORDER_RESP oRes = new MTQ_NEW_ORDER_RESP();
            try
            {
                // An index with no stored connection skips everything and returns the empty
                // response without writing any log line.
                if (htConnection_Object.ContainsKey(oNewObj.MgrIndex))
                {
                    // A fresh sink, confirm and request are made on each call, so nothing here is
                    // shared between concurrent calls except the manager connection itself.
                    CIMTDealerSink m_dealer = new CIMTDealerSink();
                    CIMTManagerAPI oManager = (CIMTManagerAPI)htConnection_Object[oNewObj.MgrIndex];

                    CIMTConfirm confirm = oManager.DealerConfirmCreate();
                    CIMTRequest request = oManager.RequestCreate();
                    
                    // The request and confirm are handed to the sink before RegisterSink, and the
                    // sink is registered before DealerSend, which takes it as its callback target.
                    m_dealer.OnDealerAnswer(request);
                    m_dealer.OnDealerResult(confirm);

                    m_dealer.RegisterSink();

                    // Clear empties the request so only the fields set below go to the server.
                    request.Clear();
                    request.Login((ulong)oNewObj.Login);
                    request.Comment(oNewObj.Comment);

                    // Volume is sent in units of 1/10000 lot, so 0.5 lot becomes 5000, rounded to a
                    // whole unit.
                    double dblVol = oNewObj.Lot*10000;
                    // Math.Round before the cast keeps float error from dropping a unit: 0.3 lot
                    // gives 2999.9999… which rounds to 3000, while a plain cast would send 2999.
                    request.Volume((ulong)Math.Round(dblVol));
                    request.Symbol(oNewObj.Symbol);
                    request.PriceOrder(oNewObj.Price);
                    request.PriceDeviation(20);

                    // The trigger price is set to the same value as the order price.
                    request.PriceTrigger(oNewObj.Price);

                    // Every order from this method is a limit order on the side the caller asked
                    // for: a sell side gives a sell limit, any other a buy limit.
                    request.Type(oNewObj.ordType == BUY_SELL.SELL || oNewObj.ordType == BUY_SELL.SELL_LIMIT || oNewObj.ordType == BUY_SELL.SELL_STOP ? CIMTOrder.EnOrderType.OP_SELL_LIMIT : CIMTOrder.EnOrderType.OP_BUY_LIMIT);

                    // A dealer pending-order action, so the server places the order rather than
                    // executing it at once.
                    request.Action(CIMTRequest.EnTradeActions.TA_DEALER_ORD_PENDING);

                    // Return filling lets a partly filled order keep its remainder, and GTC keeps
                    // the order until it is cancelled.
                    request.TypeFill(CIMTOrder.EnOrderFilling.ORDER_FILL_RETURN);
                    request.TypeTime(CIMTOrder.EnOrderTime.ORDER_TIME_GTC);

                    uint nOrder = 0;
                    // DealerSend returns a code for the send; the deal and order numbers are read
                    // from the request afterwards.
                    MTRetCode result = oManager.DealerSend(request, m_dealer, out nOrder);

                    // Only MT_RET_OK leads to the deal lookup; any other code goes to the error
                    // log below.
                    if (result == MTRetCode.MT_RET_OK)
                    {
                        //open TRADE
                        if (oNewObj.OPEN_CLOSE == (byte)OPEN_CLOSE.Open || oNewObj.OPEN_CLOSE == (byte)OPEN_CLOSE.Close)
                        {
                            // Waits half a second after the send, so ResultDeal and the deal
                            // history below are read no sooner than 500 ms later.
                            Thread.Sleep(500);
                            // The deal number the server assigned to this request, used below to
                            // pick the right deal from the history.
                            ulong dealID = request.ResultDeal();
                            oLogMsg.logMsg("MAKE_NEW_ORDER: " + dealID.ToString(), LogItemSeverity.WARN);

                            long lgMT4Login = oNewObj.Login;
                            // The search window runs from two days before to three days after the
                            // local time now, both passed as formatted strings to GET_DEAL_ALL.
                            String sTimeFrom = DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd hh:mm:ss");
                            String sTimeTo = DateTime.Now.AddDays(3).ToString("yyyy-MM-dd hh:mm:ss");
                            // GET_DEAL_ALL returns every deal of the login in that window; the
                            // loop below keeps only the first match.
                            CLOSED_ALL oDEAL_ALL = GET_DEAL_ALL(lgMT4Login, sTimeFrom, sTimeTo, oNewObj.MgrIndex);
                            foreach (CLOSED d in oDEAL_ALL.lstCLOSE)
                            {
                                // The deal this request made, whose Open_Time (the deal comment)
                                // equals the request comment, fills the response. If none matches,
                                // oRes stays at its defaults.
                                if (d.Open_Time==oNewObj.Comment && d.DealId == (long)dealID)
                                {
                                    oRes.Symbol = d.Symbol;
                                    oRes.Lot = d.Lot;
                                    oRes.Login = d.MT4Account;

                                    oRes.Price = d.Open_Price;
                                    oRes.Comment = d.Open_Time;
                                    oRes.Ticket = d.Ticket;
                                        

                                    oLogMsg.logMsg("Open Trade confirm Ret: [" + d.MT4Account.ToString() + ", Symbol -" + d.Symbol + ", Counter-" + oNewObj.CounterTicket.ToString() + ", Ticket -" + d.Ticket.ToString() + ", Lot -" + d.Lot.ToString() + "]", LogItemSeverity.WARN);
                                    break;
                                }
                            }

                            // Logged after the loop whether or not a deal matched, so this line
                            // alone does not prove the response was filled.
                            oLogMsg.logMsg("Open Trade Success: [" + oNewObj.Login.ToString() + "," + oNewObj.Symbol + "," + oNewObj.ordType.ToString() + "," + oNewObj.Price.ToString() + "]", LogItemSeverity.WARN);

                        }
                        else
                        {
                            oLogMsg.logMsg("Close Trade Success: [" + oNewObj.Login.ToString() + "," + oNewObj.CounterTicket.ToString() + "," + oNewObj.Symbol + "," + oNewObj.ordType.ToString() + "," + oNewObj.Price.ToString() + "]", LogItemSeverity.WARN);

                        }

                    }
                    else
                    {

                        // Unlike the MAKE_TRADE_DEAL methods, no error text is placed in the
                        // response; the failure is visible only in the log.
                        oLogMsg.logMsg("MAKE_NEW_ORDER: Failed to " + oNewObj.OPEN_CLOSE.ToString() + " trade " + result.ToString(), LogItemSeverity.ERROR);

                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed cast of the stored connection, ends here and
                // the partly filled response is returned.
                oLogMsg.logMsg("MQ_MAKE_NEW_ORDER " + ex.Message.ToString(), LogItemSeverity.ERROR);

            }
            return oRes;
        }

        /// <summary>
        /// Executes a buy or sell at once for oOrderReq.MT4Account, optionally against an existing
        /// position, and reads the resulting deal straight from the server with DealRequest over a
        /// short window around server time. ERR_MSG carries the failure text when the send is
        /// refused.
        /// </summary>
        public MQ_MGR_TRD_RESP MAKE_TRADE_DEAL_v3(MQ_MGR_TRD_REQ oOrderReq)
        {
            MQ_MGR_TRD_RESP oRes = new MQ_MGR_TRD_RESP();
            // ERR_MSG and Comment start as empty strings, so a caller reading them gets "" rather
            // than null when nothing else sets them.
            oRes.ERR_MSG = "";
            oRes.Comment = "";
            try
            {
                if (htConnection_Object.ContainsKey(oOrderReq.ManagerIndex))
                {
                    CIMTDealerSink m_dealer = new CIMTDealerSink();
                    CIMTManagerAPI oManager = (CIMTManagerAPI)htConnection_Object[oOrderReq.ManagerIndex];

                    CIMTConfirm confirm = oManager.DealerConfirmCreate();
                    CIMTRequest request = oManager.RequestCreate();

                    m_dealer.OnDealerAnswer(request);
                    m_dealer.OnDealerResult(confirm);

                    m_dealer.RegisterSink();

                    request.Clear();
                    request.Login((ulong)oOrderReq.MT4Account);
                    // Position-execute action: the trade is carried out at once, not left as a
                    // pending order.
                    request.Action(CIMTRequest.EnTradeActions.TA_DEALER_POS_EXECUTE);
                    request.Comment(oOrderReq.Comment);
                    // oBSFlag 0 gives a buy and 1 a sell; any other value leaves the order type as
                    // Clear left it.
                    if (oOrderReq.oBSFlag == 0)
                        request.Type(CIMTOrder.EnOrderType.OP_BUY);
                    if (oOrderReq.oBSFlag == 1)
                        request.Type(CIMTOrder.EnOrderType.OP_SELL);

                    // For a close, the request is tied to the position numbered by CounterTicket,
                    // so the execution works against that position.
                    if (oOrderReq.OPEN_CLOSE == (byte)OPEN_CLOSE.Close)
                    {
                        request.Position((ulong)oOrderReq.CounterTicket);
                    }

                    double dblVol = oOrderReq.Volumne / 100;
                    dblVol = dblVol * 100;
                    // No factor of 10000 is applied here, unlike MAKE_NEW_ORDER, so Volumne goes
                    // to the server in whatever units it already carries, rounded to a whole
                    // number.
                    request.Volume((ulong)Math.Round(dblVol));

                    request.Symbol(oOrderReq.Symbol);
                    request.PriceOrder(oOrderReq.OrderPrice);
                    // Stop loss and take profit are taken from the request as given, for both open
                    // and close.
                    request.PriceSL(oOrderReq.StopLoss);
                    request.PriceTP(oOrderReq.TargetPrice);

                    uint nOrder = 0;
                    MTRetCode result = oManager.DealerSend(request, m_dealer, out nOrder);

                    if (result == MTRetCode.MT_RET_OK)
                    {
                        //open TRADE
                        if (oOrderReq.OPEN_CLOSE == (byte)OPEN_CLOSE.Open || oOrderReq.OPEN_CLOSE == (byte)OPEN_CLOSE.Close)
                        {
                            // Waits 100 ms after the send before asking for deals.
                            Thread.Sleep(100);
                            long lTimeServer = oManager.TimeServer();
                            // The window is 120 seconds either side of server time: with
                            // TimeServer 1,700,000,000 it runs from 1,699,999,880 to
                            // 1,700,000,120, so only deals made about now are fetched.
                            long lTimeFrom = (lTimeServer - (120));
                            long lTimeTo = (lTimeServer + (120));
                            CIMTDealArray deals = oManager.DealCreateArray();
                            // If this request fails, the response keeps its defaults but the
                            // success line below is still logged.
                            result = oManager.DealRequest((ulong)oOrderReq.MT4Account, lTimeFrom, lTimeTo, deals);
                            if (result == MTRetCode.MT_RET_OK)
                            {
                                Thread.Sleep(50);
                                CIMTDeal[] lstDeals = deals.ToArray();
                                for (int i = 0; i < lstDeals.Length; i++)
                                {
                                    CIMTDeal d = lstDeals[i];
                                    CIMTDeal.EnDealAction action = (CIMTDeal.EnDealAction)d.Action();
                                    // Only buy and sell deals are compared; other deal actions in
                                    // the window are passed over.
                                    if (action == CIMTDeal.EnDealAction.DEAL_BUY || CIMTDeal.EnDealAction.DEAL_SELL == action)
                                    {
                                        string sComment = d.Comment();

                                        // The deal must carry the caller's comment and be the one
                                        // this request made, so an older deal with the same
                                        // comment in the window is not taken.
                                        if (sComment == oOrderReq.Comment && d.Deal() == request.ResultDeal())
                                        {
                                            oRes.Symbol = d.Symbol();
                                            // Server volume is converted back to lots by dividing
                                            // by 10000: a deal volume of 150000 gives 15.0.
                                            oRes.Volume = Convert.ToDouble((int)d.Volume()) / 10000;
                                            oRes.MT4Account = oOrderReq.MT4Account;
                                            oRes.OrderPrice = Convert.ToDouble(d.Price());
                                            oRes.Comment = oOrderReq.Comment;

                                            DateTime dtOpen = dtConstant.AddSeconds(d.Time());
                                            // This variant leaves OpenTime empty and LastTimeStamp
                                            // at zero; the time of the deal is not returned.
                                            oRes.OpenTime = "";
                                            oRes.LastTimeStamp = 0;
                                            // The order, deal and position numbers come from the
                                            // server as unsigned values and are cast to the
                                            // response's signed types.
                                            oRes.OrderId = (int)d.Order();
                                            oRes.PL = d.Profit();
                                            oRes.DealId = (long)d.Deal();
                                            oRes.PositionId = (long)d.PositionID();
                                            break;
                                        }
                                    }
                                }
                            }

                            oLogMsg.logMsg("Open Trade Success: [" + oOrderReq.MT4Account.ToString() + "," + oOrderReq.Symbol + "," + oOrderReq.oBSFlag.ToString() + "," + oOrderReq.OrderPrice.ToString() + "]", LogItemSeverity.WARN);
                        }
                        else
                        {
                            //close TRADE
                            oLogMsg.logMsg("Close Trade Success: [" + oOrderReq.MT4Account.ToString() + "," + oOrderReq.CounterTicket.ToString() + "," + oOrderReq.Symbol + "," + oOrderReq.oBSFlag.ToString() + "," + oOrderReq.OrderPrice.ToString() + "]", LogItemSeverity.WARN);
                        }

                    }
                    else
                    {

                        // The text names the OPEN_CLOSE byte value and the server return code, and
                        // is both returned and logged.
                        oRes.ERR_MSG = "Failed to " + oOrderReq.OPEN_CLOSE.ToString() + " trade " + result.ToString();
                        oLogMsg.logMsg("MAKE_TRADE_DEAL: " + oRes.ERR_MSG, LogItemSeverity.ERROR);

                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("MAKE_TRADE_DEAL: " + ex.Message.ToString(), LogItemSeverity.ERROR);

            }
            return oRes;
        }

        /// <summary>
        /// Builds and sends the same immediate buy or sell as MAKE_TRADE_DEAL_v3, but finds the
        /// resulting deal through GET_DEAL_ALL over a wide date window instead of a direct
        /// DealRequest, and returns more deal fields.
        /// </summary>
        public MQ_MGR_TRD_RESP MAKE_TRADE_DEAL(MQ_MGR_TRD_REQ oOrderReq)
        {
            MQ_MGR_TRD_RESP oRes = new MQ_MGR_TRD_RESP();
            oRes.ERR_MSG = "";
            oRes.Comment = "";
            try
            {
                if (htConnection_Object.ContainsKey(oOrderReq.ManagerIndex))
                {
                    CIMTDealerSink m_dealer = new CIMTDealerSink();
                    CIMTManagerAPI oManager = (CIMTManagerAPI)htConnection_Object[oOrderReq.ManagerIndex];

                    CIMTConfirm confirm = oManager.DealerConfirmCreate();
                    CIMTRequest request = oManager.RequestCreate();

                    m_dealer.OnDealerAnswer(request);
                    m_dealer.OnDealerResult(confirm);

                    m_dealer.RegisterSink();

                    request.Clear();
                    request.Login((ulong)oOrderReq.MT4Account);
                    request.Action(CIMTRequest.EnTradeActions.TA_DEALER_POS_EXECUTE);
                    request.Comment(oOrderReq.Comment);
                    if (oOrderReq.oBSFlag == 0)
                        request.Type(CIMTOrder.EnOrderType.OP_BUY);
                    if (oOrderReq.oBSFlag == 1)
                        request.Type(CIMTOrder.EnOrderType.OP_SELL);
                    // For a close, CounterTicket names the position the execution works against.
                    if (oOrderReq.OPEN_CLOSE == (byte)OPEN_CLOSE.Close)
                    {
                        request.Position((ulong)oOrderReq.CounterTicket);
                    }

                    double dblVol = oOrderReq.Volumne / 100;
                    dblVol = dblVol * 100;
                    // Volumne is rounded and sent without the 10000 scaling that MAKE_NEW_ORDER
                    // applies.
                    request.Volume((ulong)Math.Round(dblVol));

                    request.Symbol(oOrderReq.Symbol);
                    request.PriceOrder(oOrderReq.OrderPrice);
                    request.PriceSL(oOrderReq.StopLoss);
                    request.PriceTP(oOrderReq.TargetPrice);

                    uint nOrder = 0;
                    MTRetCode result = oManager.DealerSend(request, m_dealer, out nOrder);

                    if (result == MTRetCode.MT_RET_OK)
                    {
                        //open TRADE
                        if (oOrderReq.OPEN_CLOSE == (byte)OPEN_CLOSE.Open || oOrderReq.OPEN_CLOSE == (byte)OPEN_CLOSE.Close)
                        {
                            // Waits 100 ms after the send before the history search.
                            Thread.Sleep(100);

                            long lgMT4Login = oOrderReq.MT4Account;
                            // The window spans two days back to three days ahead of local time
                            // now, far wider than the 240 seconds used in MAKE_TRADE_DEAL_v3.
                            String sTimeFrom = DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd hh:mm:ss");
                            String sTimeTo = DateTime.Now.AddDays(3).ToString("yyyy-MM-dd hh:mm:ss");
                            CLOSED_ALL oDEAL_ALL = GET_DEAL_ALL(lgMT4Login, sTimeFrom, sTimeTo, oOrderReq.ManagerIndex);
                            foreach (CLOSED d in oDEAL_ALL.lstCLOSE)
                            {
                                // GET_DEAL_ALL results expose the comment through Open_Time, which
                                // is why Open_Time is compared with the request comment. The deal
                                // must also be the one this request made.
                                if (d.Open_Time == oOrderReq.Comment && d.DealId == (long)request.ResultDeal())
                                {
                                    oRes.Symbol = d.Symbol;
                                    oRes.Volume = d.Lot;
                                    oRes.MT4Account = d.MT4Account;
                                    oRes.OrderPrice = d.Open_Price;
                                    oRes.Comment = d.Open_Time;

                                    // OpenTime is the text form of the deal's Timestamp, while
                                    // LastTimeStamp and OrderId both receive the deal's Ticket.
                                    oRes.OpenTime = d.Timestamp.ToString();
                                    oRes.LastTimeStamp = d.Ticket;
                                    oRes.OrderId = d.Ticket;
                                    oRes.PL = d.Profit;
                                    oRes.DealId = d.DealId;
                                    oRes.PositionId = d.PositionId;
                                    break;
                                }
                            }

                            // Logged whether or not a matching deal was found.
                            oLogMsg.logMsg("Open Trade Success: [" + oOrderReq.MT4Account.ToString() + "," + oOrderReq.Symbol + "," + oOrderReq.oBSFlag.ToString() + "," + oOrderReq.OrderPrice.ToString() + "]", LogItemSeverity.WARN);

                        }
                        else
                        {
                            //close TRADE
                            oLogMsg.logMsg("Close Trade Success: [" + oOrderReq.MT4Account.ToString() + "," + oOrderReq.CounterTicket.ToString() + "," + oOrderReq.Symbol + "," + oOrderReq.oBSFlag.ToString() + "," + oOrderReq.OrderPrice.ToString() + "]", LogItemSeverity.WARN);
                        }

                    }
                    else
                    {

                        // Failure text holds the OPEN_CLOSE byte and the return code; it goes into
                        // the response and the log.
                        oRes.ERR_MSG = "Failed to " + oOrderReq.OPEN_CLOSE.ToString() + " trade " + result.ToString();
                        oLogMsg.logMsg("MAKE_TRADE_DEAL: " + oRes.ERR_MSG, LogItemSeverity.ERROR);

                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("MAKE_TRADE_DEAL: " + ex.Message.ToString(), LogItemSeverity.ERROR);

            }
            return oRes;
        }
        /// <summary>
        /// Runs the same immediate execute as MAKE_TRADE_DEAL for two account numbers only, without
        /// stop loss or take profit, and after finding the matching deal calls EDIT_OPEN_TRADE to
        /// write the requested price and timestamp onto it.
        /// </summary>
        public MQ_MGR_TRD_RESP MAKE_TRADE_DEAL_Back(MQ_MGR_TRD_REQ oOrderReq)
        {
            MQ_MGR_TRD_RESP oRes = new MQ_MGR_TRD_RESP();
            oRes.ERR_MSG = "";
            oRes.Comment = "";
            try
            {

                // Any other account number skips the whole body and returns the response with
                // empty ERR_MSG and Comment and no log line.
                if (oOrderReq.MT4Account == 112255 || oOrderReq.MT4Account == 112266)
                {
                    if (htConnection_Object.ContainsKey(oOrderReq.ManagerIndex))
                    {
                        CIMTDealerSink m_dealer = new CIMTDealerSink();
                        CIMTManagerAPI oManager = (CIMTManagerAPI)htConnection_Object[oOrderReq.ManagerIndex];

                        CIMTConfirm confirm = oManager.DealerConfirmCreate();
                        CIMTRequest request = oManager.RequestCreate();

                        m_dealer.OnDealerAnswer(request);
                        m_dealer.OnDealerResult(confirm);

                        m_dealer.RegisterSink();

                        request.Clear();
                        request.Login((ulong)oOrderReq.MT4Account);
                        request.Action(CIMTRequest.EnTradeActions.TA_DEALER_POS_EXECUTE);
                        request.Comment(oOrderReq.Comment);
                        if (oOrderReq.oBSFlag == 0)
                            request.Type(CIMTOrder.EnOrderType.OP_BUY);
                        if (oOrderReq.oBSFlag == 1)
                            request.Type(CIMTOrder.EnOrderType.OP_SELL);
                        // Close requests are tied to the CounterTicket position, as in the other
                        // execute methods.
                        if (oOrderReq.OPEN_CLOSE == (byte)OPEN_CLOSE.Close)
                            request.Position((ulong)oOrderReq.CounterTicket);

                        double dblVol = oOrderReq.Volumne / 100;
                        dblVol = dblVol * 100;
                        // Volumne is rounded and sent without the 10000 scaling used by
                        // MAKE_NEW_ORDER.
                        request.Volume((ulong)Math.Round(dblVol));

                        request.Symbol(oOrderReq.Symbol);
                        request.PriceOrder(oOrderReq.OrderPrice);
                        


                        uint nOrder = 0;
                        MTRetCode result = oManager.DealerSend(request, m_dealer, out nOrder);
                        // Every send is logged with its return code and the volume sent, whether
                        // it succeeded or not.
                        oLogMsg.logMsg("MAKE_TRADE_DEAL: " + result.ToString() + ","+dblVol.ToString(), LogItemSeverity.WARN);
                        if (result == MTRetCode.MT_RET_OK)
                        {
                            //open TRADE

                            if (oOrderReq.OPEN_CLOSE == (byte)OPEN_CLOSE.Open || oOrderReq.OPEN_CLOSE == (byte)OPEN_CLOSE.Close)
                            {

                                // Waits 200 ms after the send before searching the deal history.
                                Thread.Sleep(200);

                                oLogMsg.logMsg("MAKE_TRADE_DEAL: "+ oOrderReq.OPEN_CLOSE.ToString(), LogItemSeverity.WARN);
                                long lgMT4Login = oOrderReq.MT4Account;
                                CLOSED_ALL oDEAL_ALL = GET_DEAL_ALL(lgMT4Login, DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd hh:mm:ss"), DateTime.Now.AddDays(3).ToString("yyyy-MM-dd hh:mm:ss"), oOrderReq.ManagerIndex);
                                // Logs how many deals GET_DEAL_ALL returned for the window, before
                                // any matching.
                                oLogMsg.logMsg("MAKE_TRADE_DEAL: " + oDEAL_ALL.lstCLOSE.Count.ToString(), LogItemSeverity.WARN);

                                foreach (CLOSED oPOS in oDEAL_ALL.lstCLOSE)
                                {
                                    if (oPOS.Open_Time == oOrderReq.Comment && oPOS.DealId == (long)request.ResultDeal())
                                    {
                                        oRes.Symbol = oPOS.Symbol;
                                        oRes.Volume = oPOS.Lot;
                                        oRes.MT4Account = oPOS.MT4Account;
                                        oRes.OrderPrice = oPOS.Open_Price;
                                        oRes.Comment = oPOS.Open_Time;                                        
                                        // Here LastTimeStamp takes the deal's Timestamp and
                                        // OrderId its Ticket, unlike MAKE_TRADE_DEAL which puts
                                        // Ticket in both.
                                        oRes.LastTimeStamp = oPOS.Timestamp;
                                        oRes.OrderId = oPOS.Ticket;
                                        oRes.PL = oPOS.Profit;
                                        oRes.DealId = oPOS.DealId;

                                        // Called only for the matched deal, after the response
                                        // fields are set, passing the caller's requested price and
                                        // timestamp along with the deal and ticket numbers.
                                        EDIT_OPEN_TRADE(oOrderReq.ManagerIndex, oPOS.DealId,oPOS.Ticket, oOrderReq.OrderPrice, (long)oOrderReq.Timestamp);

                                        oLogMsg.logMsg("Open Trade confirm Ret: [" + oPOS.MT4Account.ToString() + ", Symbol -" + oPOS.Symbol + ", Counter-" + oOrderReq.CounterTicket.ToString() + ", Ticket -" + oPOS.Ticket.ToString() + ", Lot -" + oPOS.Lot.ToString() + "]", LogItemSeverity.WARN);
                                        break;
                                    }
                                }

                                // Logged after the loop, matched or not.
                                oLogMsg.logMsg("Open Trade Success: [" + oOrderReq.MT4Account.ToString() + "," + oOrderReq.Symbol + "," + oOrderReq.oBSFlag.ToString() + "," + oOrderReq.OrderPrice.ToString() + "]", LogItemSeverity.WARN);
                            }
                            else
                            {
                                //close TRADE
                                oLogMsg.logMsg("Close Trade Success: [" + oOrderReq.MT4Account.ToString() + "," + oOrderReq.CounterTicket.ToString() + "," + oOrderReq.Symbol + "," + oOrderReq.oBSFlag.ToString() + "," + oOrderReq.OrderPrice.ToString() + "]", LogItemSeverity.WARN);
                            }

                        }
                        else
                        {

                            // Failure text holds the OPEN_CLOSE byte and the return code, returned
                            // and logged.
                            oRes.ERR_MSG = "Failed to " + oOrderReq.OPEN_CLOSE.ToString() + " trade " + result.ToString();
                            oLogMsg.logMsg("MAKE_TRADE_DEAL: " + oRes.ERR_MSG, LogItemSeverity.ERROR);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("MAKE_TRADE_DEAL: " + ex.Message.ToString(), LogItemSeverity.ERROR);

            }
            return oRes;
        }
        /// <summary>
        /// Checks a manager's main password through the m_Admin connection, checks its manager
        /// rights, then registers it through INITIAL_ADD_MANAGER. Result holds the value
        /// INITIAL_ADD_MANAGER returns when that is positive and -1 in every other case.
        /// </summary>
        public Ret_INT VERIFY_MANAGER(MT_LOGIN_ADM oLogin)
        {
            Ret_INT oRet = new Ret_INT();
            // -1 is the failure value; it is replaced only by a positive result from
            // INITIAL_ADD_MANAGER.
            oRet.Result = -1;
            try
            {
                long Account = oLogin.AC;
                string Password = oLogin.PWD;
                // The check runs on m_Admin, not on an indexed connection, so it does not need the
                // manager to be connected already.
                MTRetCode result = m_Admin.UserPasswordCheck(CIMTUser.EnUsersPasswords.USER_PASS_MAIN, (ulong)Account, Password);
                if (result == MTRetCode.MT_RET_OK)
                {
                    // A correct password is not enough; VALIDATE_MANAGER_RIGHT must also report
                    // true.
                    Ret_BOOL oValidate = VALIDATE_MANAGER_RIGHT(Account);
                    if (oValidate.Result)
                    {
                        // The new manager record takes the verified account and password, index 0,
                        // ENABLE status and _ServerIP as its server config.
                        MT_MANAGER_INFO oMgrInfo = new MT_MANAGER_INFO();
                        oMgrInfo.ManagerID = (int)Account;
                        oMgrInfo.Manager_Index = 0;
                        oMgrInfo.ServerCODE = "tetsing";
                        oMgrInfo.oStatus = ENABLE_DISABLE.ENABLE;
                        oMgrInfo.CreatedBy = 100;
                        oMgrInfo.Password = Password;
                        oMgrInfo.ServerConfig = _ServerIP;
                        oLogMsg.logMsg("Server " + _ServerIP, LogItemSeverity.ERROR);
                        Ret_INT oCreate = INITIAL_ADD_MANAGER(oMgrInfo);
                       

                        // If INITIAL_ADD_MANAGER returns zero or less, Result stays -1 and no
                        // message is set, so the caller gets -1 with empty messages.
                        if (oCreate.Result > 0)
                        {
                            oRet.Result = oCreate.Result;
                            oLogMsg.logMsg("VERIFY_MANAGER: Password is valid ", LogItemSeverity.ERROR);
                            oRet.MSG_USER = "Password is valid ";

                        }
                    }
                    else
                    {
                        // Missing manager rights give the same message as a wrong password, so the
                        // caller cannot tell the two apart.
                        oRet.MSG_USER = "Invalid password for manager ";
                        oRet.ERR_DEV = "Invalid password for manager " ;
                    }
                }
                else
                {
                    oRet.MSG_USER = "Invalid password for manager ";
                    oRet.ERR_DEV = "Invalid password for manager " ;
                }
            }
            catch (Exception ex)
            {
                oRet.MSG_USER = "Failed to verify manager ";
                // ERR_DEV carries the exception text for developers, while MSG_USER stays generic.
                oRet.ERR_DEV = "Failed to verify manager " + ex.Message.ToString();
                oLogMsg.logMsg("VERIFY_MANAGER " + ex.Message.ToString(), LogItemSeverity.ERROR);

            }
            return oRet;
        }
        /// <summary>
        /// Checks an admin's main password through m_Admin and then VALIDATE_ADMIN_RIGHT; Result is
        /// true only when both pass. ManagerIndex is not read by the body.
        /// </summary>
        public Ret_BOOL VERIFY_ADMIN(MT_LOGIN_ADM oLogin,int ManagerIndex)
        {
            Ret_BOOL oRet = new Ret_BOOL();
            oRet.Result = false;
            try
            {
                long Account = oLogin.AC;
                string Password = oLogin.PWD;
                // The password check uses m_Admin, the same connection VERIFY_MANAGER uses.
                MTRetCode result = m_Admin.UserPasswordCheck(CIMTUser.EnUsersPasswords.USER_PASS_MAIN, (ulong)Account, Password);
                if (result == MTRetCode.MT_RET_OK)
                {
                    // Rights are checked only after the password passes; a wrong password never
                    // reaches VALIDATE_ADMIN_RIGHT.
                    Ret_BOOL oValidate = VALIDATE_ADMIN_RIGHT(Account);
                    if (oValidate.Result)
                    {
                         oRet.Result = true;
                        oLogMsg.logMsg("VERIFY_ADMIN: Password is valid ", LogItemSeverity.ERROR);
                        oRet.MSG_USER = "Password is valid ";

                        
                    }
                    else
                    {
                        // Failing the rights check gives a credentials message, distinct from the
                        // wrong-password message below.
                        oRet.MSG_USER = "Invalid credentials for admin ";
                        oRet.ERR_DEV = "Invalid credentials for admin  " ;
                        oLogMsg.logMsg("VERIFY_ADMIN " + oRet.MSG_USER, LogItemSeverity.ERROR);
                    }
                }
                else
                {
                    oRet.MSG_USER = "Invalid password for admin ";
                    oRet.ERR_DEV = "Invalid password for admin " ;
                    oLogMsg.logMsg("VERIFY_ADMIN " + oRet.MSG_USER, LogItemSeverity.ERROR);
                }
            }
            catch (Exception ex)
            {
                oRet.MSG_USER = "Failed to verify admin ";
                oRet.ERR_DEV = "Failed to verify admin " + ex.Message.ToString();
                oLogMsg.logMsg("VERIFY_ADMIN " + ex.Message.ToString(), LogItemSeverity.ERROR);

            }
            return oRet;
        }
        /// <summary>
        /// Checks an account's main password on the connection stored at ManagerIndex; Result is
        /// true only when the server returns MT_RET_OK.
        /// </summary>
        public Ret_BOOL VERIFY_ACCOUNT(long Account, String Password, int ManagerIndex)
        {
            Ret_BOOL oRet = new Ret_BOOL();
            try
            {
                // Set inside the try, but as false is the default for bool the result is false on
                // every failure path as well.
                oRet.Result = false;
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI oManager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    // USER_PASS_MAIN checks the trading password; VERIFY_INVESTOR_ACCOUNT differs
                    // only in checking USER_PASS_INVESTOR.
                    MTRetCode result = oManager.UserPasswordCheck(CIMTUser.EnUsersPasswords.USER_PASS_MAIN, (ulong)Account, Password);
                    if (result == MTRetCode.MT_RET_OK)
                    {
                        oRet.Result = true;
                        oLogMsg.logMsg("VERIFY_ACCOUNT: Password is valid ", LogItemSeverity.ERROR);
                        oRet.MSG_USER = "Password is valid ";
                    }
                    else
                    {
                        oRet.MSG_USER = "Invalid password for account ";
                        oRet.ERR_DEV = "Invalid password for account " ;
                    }
                }
                else
                {
                    // An unknown index sets only ERR_DEV and a log line; MSG_USER is left unset.
                    oRet.ERR_DEV = "Invalid Manager Index ";
                    oLogMsg.logMsg("VERIFY_ACCOUNT " + oRet.ERR_DEV, LogItemSeverity.ERROR);
                }
            }
            catch (Exception ex)
            {
                oRet.MSG_USER = "Failed to verify account ";
                oRet.ERR_DEV = "Failed to verify account " + ex.Message.ToString();
                oLogMsg.logMsg("VERIFY_ACCOUNT " + ex.Message.ToString(), LogItemSeverity.ERROR);

            }
            return oRet;
        }
        /// <summary>
        /// Same as VERIFY_ACCOUNT but checks the investor password; its log lines use the
        /// VERIFY_ACCOUNT prefix, so the two cannot be told apart in the log.
        /// </summary>
        public Ret_BOOL VERIFY_INVESTOR_ACCOUNT(long Account, String Password, int ManagerIndex)
        {
            Ret_BOOL oRet = new Ret_BOOL();
            try
            {
                oRet.Result = false;
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI oManager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    // The investor password type is the only difference from VERIFY_ACCOUNT's
                    // server call.
                    MTRetCode result = oManager.UserPasswordCheck(CIMTUser.EnUsersPasswords.USER_PASS_INVESTOR, (ulong)Account, Password);
                    if (result == MTRetCode.MT_RET_OK)
                    {
                        oRet.Result = true;
                        oLogMsg.logMsg("VERIFY_ACCOUNT: Password is valid ", LogItemSeverity.ERROR);
                        oRet.MSG_USER = "Password is valid ";
                    }
                    else
                    {
                        oRet.MSG_USER = "Invalid password for account ";
                        oRet.ERR_DEV = "Invalid password for account " ;
                    }
                }
                else
                {
                    // An unknown index sets only ERR_DEV and logs; MSG_USER is left unset.
                    oRet.ERR_DEV = "Invalid Manager Index ";
                    oLogMsg.logMsg("VERIFY_ACCOUNT " + oRet.ERR_DEV, LogItemSeverity.ERROR);
                }
            }
            catch (Exception ex)
            {
                oRet.MSG_USER = "Failed to verify account ";
                oRet.ERR_DEV = "Failed to verify account " + ex.Message.ToString();
                oLogMsg.logMsg("VERIFY_ACCOUNT " + ex.Message.ToString(), LogItemSeverity.ERROR);

            }
            return oRet;
        }

        /// <summary>
        /// Deletes oReq.Account on the connection stored at oReq.ManagerIndex; Result is true only
        /// when UserDelete returns MT_RET_OK.
        /// </summary>
        public Ret_BOOL DELETE_ACCOUNT(MQ_MGR_DATA_REQ_BY_ID_MID oReq)
        {
            Ret_BOOL oRet = new Ret_BOOL();
            oRet.Result = false;
            try
            {
                if (htConnection_Object.ContainsKey(oReq.ManagerIndex))
                {
                    CIMTManagerAPI oManager = (CIMTManagerAPI)htConnection_Object[oReq.ManagerIndex];
                    // The account number is cast to ulong for the server call.
                    MTRetCode result = oManager.UserDelete((ulong)oReq.Account);

                    if (result == MTRetCode.MT_RET_OK)
                    {
                        oRet.Result = true;
                        oRet.MSG_USER = "Account is deleted succesfully ";
                    }
                    else
                    {
                        // The server return code is not included in either message, so the cause
                        // of a refused delete is not reported.
                        oRet.MSG_USER = "Failed to delete account ";
                        oRet.ERR_DEV = "Failed to delete account " ;

                    }

                }
                else
                {
                    // An unknown index sets ERR_DEV and logs it; no delete is attempted.
                    oRet.ERR_DEV = "Invalid Manager Index ";
                    oLogMsg.logMsg("DELETE_ACCOUNT " + oRet.ERR_DEV, LogItemSeverity.ERROR);
                }
            }
            catch (Exception ex)
            {
                oRet.MSG_USER = "Failed to delete account ";
                oRet.ERR_DEV = "Failed to delete account " + ex.Message.ToString();
                oLogMsg.logMsg("DELETE_ACCOUNT " + ex.Message.ToString(), LogItemSeverity.ERROR);

            }
            return oRet;
        }
    }
}
