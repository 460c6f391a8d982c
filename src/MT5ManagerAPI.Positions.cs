/*
 * Reads trade data for accounts through MT5 manager connections held in htConnection_Object, keyed
 * by ManagerIndex, and copies it into the program's own result types. Most public methods look up
 * the manager for the index, issue one or more position, order or deal requests, and fill a fresh
 * result object; when the index is unknown or a request fails, that object comes back with
 * defaults or empty lists. Deal ranges and timestamps are whole seconds counted from dtConstant,
 * and raw volumes are divided by 10000 to get lots. Exceptions are caught and logged through
 * oLogMsg, not rethrown, and two position lookups also try to re-add the manager with
 * INITIAL_ADD_MANAGER after a failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using StructNxLib;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;

namespace MT5ManagerAPI
{
  public partial class MT5ManagerAPI
  {
    /// <summary>
    /// Walks every network server known to the admin connection and asks for a restart of each one
    /// whose name equals "Main Trade Server" exactly. Result is true once at least one matching
    /// server has had a restart issued. It stays false when no server matches or none can be read.
    /// </summary>
    public Ret_BOOL MAKE_ADM_RESTART(int ManagerIndex)
    {
      Ret_BOOL oRet_Bool = new Ret_BOOL();
      // Starting at false means an empty server list, or no name match, reports failure.
      oRet_Bool.Result = false;
      try
      {

        MetaQuotes.MT5CommonAPI.CIMTConServer oArth = m_Admin.NetServerCreate();
        uint total = m_Admin.NetServerTotal();
        // Servers are read by index from 0 to NetServerTotal()-1, and a fresh config object is
        // created for each index. Indices whose NetServerNext call does not return MT_RET_OK are
        // skipped silently.
        for (uint i = 0; i < total; i++)
        {
          MetaQuotes.MT5CommonAPI.CIMTConServer oServer = m_Admin.NetServerCreate();
          MTRetCode retCode = m_Admin.NetServerNext(i, oServer);

          if (retCode == MTRetCode.MT_RET_OK)
          {
            string ServerName = oServer.Name();

            // Plain string equality, so case or spacing differences do not match.
            if (ServerName == "Main Trade Server")
            {
              m_Admin.NetServerRestart(oServer.Id());
              // Result is set right after the restart request is issued. If several servers share
              // the name, each of them gets a restart request.
              oRet_Bool.Result = true;
            }

          }
        }

      }
      catch (Exception ex)
      {
        // Result is not reset here, so an exception thrown after a restart was already issued
        // still returns true along with this message.
        oRet_Bool.MSG_USER = "Failed to fetch the groups ";
        oLogMsg.logMsg("GET_ADM_GROUPS " + ex.Message.ToString(), LogItemSeverity.Error_Level);
      }

      return oRet_Bool;
    }


    /// <summary>
    /// Reports whether the server holds an open position with the given ticket: Result is true only
    /// when PositionGetByTicket returns MT_RET_OK. An unknown ManagerIndex returns false without
    /// logging.
    /// </summary>
    public Ret_BOOL GET_OPENED_BY_TICKET(int Ticket, int ManagerIndex)
    {
      Ret_BOOL oRet = new Ret_BOOL();
      oRet.Result = false;
      try
      {
        if (htConnection_Object.ContainsKey(ManagerIndex))
        {
          CIMTManagerAPI oMan = (CIMTManagerAPI)htConnection_Object[ManagerIndex];

          CIMTPositionArray arr = oMan.PositionCreateArray();
          CIMTPosition res = oMan.PositionCreate();

          oMan.TimeServer();

          // The int ticket is cast to ulong without a range check, so a negative ticket wraps to a
          // very large value before the lookup.
          MTRetCode oResult = oMan.PositionGetByTicket((ulong)Ticket, res);
          if (oResult == MTRetCode.MT_RET_OK)
            oRet.Result = true;
        }
      }
      catch (Exception k)
      {

        // After any exception the method tries to rebuild the connection from the stored
        // MT_MANAGER_INFO for this index. The current call still returns false; only later calls
        // can use the new connection.
        if (htMgrIndex_Manager_Index.Contains(ManagerIndex))
        {
          //Reintiliasie .
          MT_MANAGER_INFO oMgrInfo = (MT_MANAGER_INFO)htMgrIndex_Manager_Index[ManagerIndex];
          Ret_INT resIni = INITIAL_ADD_MANAGER(oMgrInfo);
          // INITIAL_ADD_MANAGER signals success with a Result above zero, and zero or below is
          // logged as a failed reconnect.
          if (resIni.Result > 0)
            oLogMsg.logMsg("GET_OPENED_BY_USER: Reconnected " + k.Message.ToString(), LogItemSeverity.Error_Level);
          else
            oLogMsg.logMsg("GET_OPENED_BY_USER: Failed to reconnect " + k.Message.ToString(), LogItemSeverity.Error_Level);
        }
        // This line is logged on every exception, in addition to the reconnect outcome above.
        oLogMsg.logMsg("GET_OPENED_BY_USER: " + k.Message.ToString(), LogItemSeverity.Error_Level);
      }

      return oRet;
    }

    /// <summary>
    /// Lists the open positions of one account as OPENED items and sums their profit into P_L.
    /// lstOPEN is created up front, so callers get an empty list, not null, when the index is
    /// unknown, the request fails or the account has no positions.
    /// </summary>
    public OPENED_ALL GET_OPENED_BY_USER(long Account, int ManagerIndex)
    {
      OPENED_ALL oTrans_All = new OPENED_ALL();
      oTrans_All.lstOPEN = new List<OPENED>();
      try
      {
        if (htConnection_Object.ContainsKey(ManagerIndex))
        {
          CIMTManagerAPI oMan = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
          CIMTPositionArray arr = oMan.PositionCreateArray();
          oMan.TimeServer();

          // A non-OK code is logged and leaves the list empty. The catch block below handles only
          // exceptions, so a plain error code does not trigger a reconnect.
          MTRetCode oResult = oMan.PositionRequest((ulong)Account, arr);
          if (oResult == MTRetCode.MT_RET_OK)
          {
            CIMTPosition[] positions = arr.ToArray();
            if (positions != null)
            {
              for (int i = 0; i < positions.Length; i++)
              {
                CIMTPosition oPosition = positions[i];
                OPENED oTrans = new OPENED();
                oTrans.Lot = oPosition.Volume();
                // The raw volume from the server is scaled down by 10000 to express it in lots.
                oTrans.Lot = oTrans.Lot / 10000;
                oTrans.Open_Price = oPosition.PriceOpen();
                oTrans.Stop_Loss = oPosition.PriceSL();
                oTrans.Target_Price = oPosition.PriceTP();
                // Ticket and OrderId both take the position id, narrowed from ulong to int.
                oTrans.Ticket = (int)oPosition.Position();
                oTrans.MT4Account = Account;
                oTrans.Symbol = oPosition.Symbol();
                oTrans.OrderId = (int)oPosition.Position();

                oTrans.Open_Time_Sec = (int)oPosition.TimeCreate();
                // Open_Time holds the raw seconds as text, not a formatted date.
                oTrans.Open_Time = Convert.ToString(oTrans.Open_Time_Sec);
                uint Action = oPosition.Action();
                // The position action is cast through short straight into BUY_SELL, so the enum
                // values have to line up with the server's action codes.
                oTrans.BUY_SELL = (BUY_SELL)(short)Action;
                oTrans.Comment = oPosition.Comment();
                oTrans.Profit = oPosition.Profit();
                // P_L is the running sum of Profit over every position added to the list.
                oTrans_All.P_L = oTrans_All.P_L + oTrans.Profit;
                oTrans_All.lstOPEN.Add(oTrans);


              }
            }
          }
          else
            oLogMsg.logMsg("GET_OPENED: Failed to fetch open report: " + oResult.ToString(), LogItemSeverity.Error_Level);
        }
      }
      catch (Exception k)
      {
        if (htMgrIndex_Manager_Index.Contains(ManagerIndex))
        {
          //Reintiliasie .
          MT_MANAGER_INFO oMgrInfo = (MT_MANAGER_INFO)htMgrIndex_Manager_Index[ManagerIndex];
          Ret_INT resIni = INITIAL_ADD_MANAGER(oMgrInfo);
          if (resIni.Result > 0)
            oLogMsg.logMsg("GET_OPENED_BY_USER: Reconnected " + k.Message.ToString(), LogItemSeverity.Error_Level);
          else
            oLogMsg.logMsg("GET_OPENED_BY_USER: Failed to reconnect " + k.Message.ToString(), LogItemSeverity.Error_Level);
        }
        oLogMsg.logMsg("GET_OPENED_BY_USER: " + k.Message.ToString(), LogItemSeverity.Error_Level);
      }
      // If an exception stops the loop partway, the positions mapped so far are still returned.
      return oTrans_All;
    }


    /// <summary>
    /// Parses text of the form year-month-day, a space, then hour:minute:second into a DateTime.
    /// isVal tells the caller whether parsing worked. On failure it returns DateTime.Now, so
    /// callers must check isVal before using the value.
    /// </summary>
    private DateTime GET_TIME_FORMET(string Time_Str, ref bool isVal)
    {
      DateTime dtReturn = DateTime.Now;
      try
      {
        // Only the first two space-separated parts and the first three fields of each are read,
        // and extra parts are ignored. Fewer parts, or non-numeric fields, throw and end up in the
        // catch.
        string[] Time_Spl = Time_Str.Split(' ');
        string[] sp = Time_Spl[0].Split('-');

        int YEAR = Convert.ToInt32(sp[0]);
        int MONTH = Convert.ToInt32(sp[1]);
        int DATE = Convert.ToInt32(sp[2]);

        string[] sp1 = Time_Spl[1].Split(':');

        int HOUR = Convert.ToInt32(sp1[0]);
        int MIN = Convert.ToInt32(sp1[1]);
        int SEC = Convert.ToInt32(sp1[2]);

        // Out-of-range values such as month 13 or hour 24 make the DateTime constructor throw,
        // which is also caught. The result has an unspecified DateTimeKind.
        dtReturn = new DateTime(YEAR, MONTH, DATE, HOUR, MIN, SEC);
        isVal = true;
      }
      catch (Exception k)
      {
        // isVal is written on both paths, so its incoming value never leaks through.
        isVal = false;
        oLogMsg.logMsg("GET_TIME_FORMET: " + k.Message.ToString(), LogItemSeverity.Error_Level);
      }
      return dtReturn;
    }

    /// <summary>
    /// Finds the opening deal of a position: it requests the account's deals from the parsed open
    /// time up to the current server-side time and keeps a buy or sell deal with entry IN whose
    /// PositionID equals PosId. If the time string is invalid, the index is unknown or nothing
    /// matches, it returns the default-filled object.
    /// </summary>
    public MQ_MGR_CLOSE_DEAL_INFO GET_OPEN_DEAL_INFO(long Account, string Opentime_Str, long PosId, int ManagerIndex)
    {
      MQ_MGR_CLOSE_DEAL_INFO oClose_Deal = new MQ_MGR_CLOSE_DEAL_INFO();
      try
      {
        if (htConnection_Object.ContainsKey(ManagerIndex))
        {
          bool isVal = false;
          DateTime Opentime = GET_TIME_FORMET(Opentime_Str, ref isVal);
          if (isVal == true)
          {
            // The lower bound of the deal request is the open time expressed as seconds from
            // dtConstant.
            TimeSpan ts = Opentime - dtConstant;
            {
              DateTime oWrk_Time = DateTime.Now;
              oWrk_Time = oWrk_Time.ToUniversalTime();
              // The upper bound is the current UTC time shifted forward by 6 hours, again turned
              // into seconds from dtConstant.
              DateTime Mt5_Server = oWrk_Time.AddHours(6.00);
              TimeSpan ts1 = Mt5_Server - dtConstant;

              CIMTManagerAPI oMan = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
              CIMTDealArray arr = oMan.DealCreateArray();

              // TotalSeconds is a double, and Convert.ToInt64 rounds it to the nearest whole
              // second for the request.
              MTRetCode oResult = oMan.DealRequest((ulong)Account, Convert.ToInt64(ts.TotalSeconds), Convert.ToInt64(ts1.TotalSeconds), arr);
              if (oResult == MTRetCode.MT_RET_OK)
              {

                CIMTDeal[] deals = arr.ToArray();
                for (int i = 0; i < deals.Length; i++)
                {
                  CIMTDeal deal = deals[i];

                  CIMTDeal.EnDealAction en_ac = (CIMTDeal.EnDealAction)deal.Action();

                  // Balance, credit and other non-trade deals are skipped, so only real buy or
                  // sell fills can match.
                  if (en_ac == CIMTDeal.EnDealAction.DEAL_BUY || CIMTDeal.EnDealAction.DEAL_SELL == en_ac)
                  {
                    uint Entry = deal.Entry();
                    CIMTDeal.EnEntryFlag entryFlag = (CIMTDeal.EnEntryFlag)Entry;
                    long PositionID = (long)deal.PositionID();

                    // The loop does not stop at a match, so if several IN deals share the position
                    // id, the last one in the array fills the result.
                    if (entryFlag == CIMTDeal.EnEntryFlag.DEAL_ENTRY_IN && PositionID == PosId)
                    {
                      oClose_Deal.Account = Account;
                      oClose_Deal.Price = deal.Price();
                      oClose_Deal.Deal = (long)deal.Deal();
                      oClose_Deal.Position = (long)deal.Order();
                      oClose_Deal.Qty = (long)deal.Volume();
                      oClose_Deal.Timestamp = deal.Time();
                    }
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception k)
      {
        oLogMsg.logMsg("GET_CLOSE_DEAL: " + k.Message.ToString(), LogItemSeverity.Error_Level);
      }
      return oClose_Deal;
    }

    /// <summary>
    /// Finds the closing deal of a position. Unlike the method above, Opentime is already in
    /// seconds from dtConstant and is passed straight in as the lower bound. The upper bound is
    /// again UTC now plus 6 hours.
    /// </summary>
    public MQ_MGR_CLOSE_DEAL_INFO GET_CLOSE_DEAL_INFO(long Account, long Opentime, long PosId, int ManagerIndex)
    {
      MQ_MGR_CLOSE_DEAL_INFO oClose_Deal = new MQ_MGR_CLOSE_DEAL_INFO();
      try
      {
        if (htConnection_Object.ContainsKey(ManagerIndex))
        {

          DateTime oWrk_Time = DateTime.Now;
          oWrk_Time = oWrk_Time.ToUniversalTime();
          DateTime Mt5_Server = oWrk_Time.AddHours(6.00);
          TimeSpan ts1 = Mt5_Server - dtConstant;

          CIMTManagerAPI oMan = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
          CIMTDealArray arr = oMan.DealCreateArray();

          MTRetCode oResult = oMan.DealRequest((ulong)Account, Convert.ToInt64(Opentime), Convert.ToInt64(ts1.TotalSeconds), arr);
          if (oResult == MTRetCode.MT_RET_OK)
          {
            CIMTDeal[] deals = arr.ToArray();
            for (int i = 0; i < deals.Length; i++)
            {
              CIMTDeal deal = deals[i];

              CIMTDeal.EnDealAction en_ac = (CIMTDeal.EnDealAction)deal.Action();

              if (en_ac == CIMTDeal.EnDealAction.DEAL_BUY || CIMTDeal.EnDealAction.DEAL_SELL == en_ac)
              {
                uint Entry = deal.Entry();
                CIMTDeal.EnEntryFlag entryFlag = (CIMTDeal.EnEntryFlag)Entry;
                long PositionID = (long)deal.PositionID();

                // Only OUT deals of the position match, and the last match in the array wins. Qty
                // takes VolumeClosed, and Position echoes PosId back to the caller.
                if (CIMTDeal.EnEntryFlag.DEAL_ENTRY_OUT == entryFlag && PositionID == PosId)
                {
                  oClose_Deal.Account = Account;
                  oClose_Deal.Price = deal.Price();
                  oClose_Deal.Deal = (long)deal.Deal();
                  oClose_Deal.Position = PosId;
                  oClose_Deal.Qty = (long)deal.VolumeClosed();
                  oClose_Deal.Timestamp = deal.Time();
                }
              }
            }
          }
        }
      }
      catch (Exception k)
      {
        oLogMsg.logMsg("GET_CLOSE_DEAL: " + k.Message.ToString(), LogItemSeverity.Error_Level);
      }
      return oClose_Deal;
    }

    /// <summary>
    /// Builds an account history for a text time range. Every deal in the range is added to
    /// lstDeal, while balance and credit deals feed the deposit and withdrawal totals. Trade deals
    /// feed the commission and P/L totals and are folded, by position id, into per-position
    /// summaries in lstPos. If either time string fails to parse, no request is made and the empty
    /// lists are returned.
    /// </summary>
    public MQ_USER_HISTORY GET_USER_HISTORY(long Account, string _StartTm, string _EndTm, int ManagerIndex)
    {
      MQ_USER_HISTORY oUsrHist = new MQ_USER_HISTORY();
      oUsrHist.lstDeal = new List<USER_DEAL>();
      oUsrHist.lstPos = new List<MQ_USER_POS>();
      try
      {
        // htRepno_Position maps a position id to its MQ_USER_POS. IN deals create entries and OUT
        // deals update them, so the order of deals in the array matters.
        Hashtable htRepno_Position = new Hashtable();
        if (htConnection_Object.ContainsKey(ManagerIndex))
        {
          CIMTManagerAPI oMan = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
          bool isVal = false;
          DateTime StartTm = GET_TIME_FORMET(_StartTm, ref isVal);
          if (isVal == true)
          {
            DateTime EndTm = GET_TIME_FORMET(_EndTm, ref isVal);
            if (isVal == true)
            {

              TimeSpan ts = StartTm - dtConstant;
              TimeSpan ts1 = EndTm - dtConstant;
              CIMTDealArray arr = oMan.DealCreateArray();

              MTRetCode oResult = oMan.DealRequest((ulong)Account, Convert.ToInt64(ts.TotalSeconds), Convert.ToInt64(ts1.TotalSeconds), arr);

              if (oResult == MTRetCode.MT_RET_OK)
              {
                CIMTDeal[] deals = arr.ToArray();
                for (int i = 0; i < deals.Length; i++)
                {
                  CIMTDeal deal = deals[i];
                  USER_DEAL oDeal = new USER_DEAL();
                  oDeal.Account = Account;
                  oDeal.Profit = deal.Profit();
                  oDeal.Symbol = "";
                  CIMTDeal.EnDealAction oAction = (CIMTDeal.EnDealAction)deal.Action();


                  // Balance and credit deals carry their amount in Profit, and its sign picks
                  // deposit or withdrawal.
                  if (oAction == CIMTDeal.EnDealAction.DEAL_BALANCE || oAction == CIMTDeal.EnDealAction.DEAL_CREDIT)
                  {
                    if (CIMTDeal.EnDealAction.DEAL_BALANCE == oAction)
                    {
                      oDeal.oSubType = BALANCE_CREDIT.BALANCE;
                      // A zero amount leaves oTransType at its default and still adds 0 to De.
                      if (!(oDeal.Profit == 0.0))
                      {
                        if (oDeal.Profit > 0.00)
                          oDeal.oTransType = DEPOIST_WITDRAW.DEPOSIT;
                        else oDeal.oTransType = DEPOIST_WITDRAW.WITHDRAW;
                      }
                      // Wd gathers the negative amounts, so it stays zero or below. De gathers
                      // zero and positive amounts.
                      if (oDeal.Profit < 0)
                        oUsrHist.Wd += oDeal.Profit;
                      else
                        oUsrHist.De += oDeal.Profit;
                    }
                    if (CIMTDeal.EnDealAction.DEAL_CREDIT == oAction)
                    {
                      oDeal.oSubType = BALANCE_CREDIT.CREDIT;
                      if (!(oDeal.Profit == 0.0))
                      {
                        if (oDeal.Profit > 0.00)
                          oDeal.oTransType = DEPOIST_WITDRAW.DEPOSIT;
                        else oDeal.oTransType = DEPOIST_WITDRAW.WITHDRAW;
                      }

                      if (oDeal.Profit < 0)
                        oUsrHist.Wd += oDeal.Profit;
                      else
                        oUsrHist.De += oDeal.Profit;
                    }

                    oDeal.OrderID = (long)deal.Order();
                    oDeal.PositionID = (long)deal.PositionID();
                    oDeal.DealID = (long)deal.Deal();
                    oDeal.Comment = deal.Comment();
                    double daconvTime = Convert.ToDouble(deal.Time());
                    DateTime oDT = dtConstant.AddSeconds(daconvTime);
                    oDeal.Timestamp = oDT.ToString("yyyy-MM-dd HH:mm:ss");

                  }
                  else
                  {
                    // Trade deals: Buy_Sell and oPos.oBS come from the raw action code, and the
                    // entry flag decides whether the deal opens or closes a position summary.
                    oDeal.oSubType = BALANCE_CREDIT.NONE;
                    oDeal.oINT = DEAL_IN_OUT.NONE;
                    uint Entry = deal.Entry();
                    CIMTDeal.EnEntryFlag entryFlag = (CIMTDeal.EnEntryFlag)Entry;
                    oDeal.PositionID = (long)deal.PositionID();
                    uint Action = deal.Action();
                    oDeal.Buy_Sell = (BUY_SELL_I)(short)Action;

                    oDeal.OrderID = (long)deal.Order();
                    oDeal.DealID = (long)deal.Deal();
                    oDeal.Comment = deal.Comment();

                    // The volume is cast to int, divided by 10000 and rounded to 2 places. For
                    // example, a raw volume of 15000 gives 1.5, and 12345 gives 1.2345, which
                    // rounds to 1.23.
                    Double volume = Convert.ToDouble((int)deal.Volume()) / 10000;
                    double volume_round = Math.Round(volume, 2);
                    double fee = deal.Fee();

                    oDeal.Commission = deal.Commission();
                    // Com is the sum of commission over trade deals only. Balance and credit deals
                    // never reach this branch.
                    oUsrHist.Com = oUsrHist.Com + oDeal.Commission;

                    oDeal.Price = Convert.ToDouble(deal.Price());

                    oDeal.Symbol = deal.Symbol();
                    oDeal.Volume = deal.Volume();
                    double daconvTime = Convert.ToDouble(deal.Time());
                    DateTime oDT = dtConstant.AddSeconds(daconvTime);
                    oDeal.Timestamp = oDT.ToString("yyyy-MM-dd HH:mm:ss");

                    oDeal.Commission = deal.Commission();
                    oDeal.SL = deal.PriceSL();
                    oDeal.TP = deal.PriceTP();


                    oUsrHist.Sw = oUsrHist.Sw + 0;
                    // PL adds the Profit of every trade deal, both IN and OUT, but never balance
                    // or credit amounts.
                    oUsrHist.PL = oUsrHist.PL + oDeal.Profit;


                    if (entryFlag == CIMTDeal.EnEntryFlag.DEAL_ENTRY_OUT)
                    {
                      oDeal.oINT = DEAL_IN_OUT.OUT;
                      // An OUT deal whose position has no earlier IN deal in this range is kept in
                      // lstDeal but not added to any position summary.
                      if (htRepno_Position.Contains(oDeal.PositionID))
                      {
                        MQ_USER_POS oPos = (MQ_USER_POS)htRepno_Position[oDeal.PositionID];
                        if (oPos.LtC > 0)
                        {
                          // The close price is a lot-weighted average of all exits so far. For
                          // example, 1.0 lot closed at 1.10000 and then 0.5 lot at 1.10300 gives
                          // (1.1 + 0.5515) / 1.5 = 1.10100, and LtC becomes 1.5.
                          Double avg_close = (oPos.LtC * oPos.Cl + oDeal.Price * volume_round) / (oPos.LtC + volume_round);

                          avg_close = Math.Round(avg_close, 5);
                          oPos.Cl = avg_close;
                          oPos.LtC = oPos.LtC + volume_round;
                          oPos.dtCl.Tm_Str = oDeal.Timestamp;
                          oPos.Pr = oPos.Pr + oDeal.Profit;
                          oPos.Cm = oDeal.Comment;
                        }
                        else
                        {
                          // On the first exit, close time, close lots, close price and profit
                          // start from this deal alone. Later exits extend them in the branch
                          // above.
                          oPos.dtCl = new TIMESTAMP_INFO();
                          oPos.dtCl.Tm_Str = oDeal.Timestamp;
                          oPos.LtC = volume_round;
                          oPos.Cl = oDeal.Price;
                          oPos.Pr = oDeal.Profit;
                          oPos.Cm = oDeal.Comment;
                        }
                        // The updated summary is stored back under the same position id.
                        htRepno_Position[oDeal.PositionID] = oPos;
                      }
                    }
                    else if (entryFlag == CIMTDeal.EnEntryFlag.DEAL_ENTRY_IN)
                    {
                      // An IN deal always starts a fresh summary. A second IN for the same id
                      // replaces the existing entry, which drops any exits already folded into it.
                      MQ_USER_POS oPos = new MQ_USER_POS();
                      oPos.PosID = oDeal.PositionID;
                      oPos.oBS = (BUY_SELL_I)Action;
                      oPos.Op = oDeal.Price;

                      oPos.dtOp = new TIMESTAMP_INFO();
                      oPos.dtOp.Tm_Str = oDeal.Timestamp;
                      oPos.LtO = volume_round;

                      oPos.SL = oDeal.SL;
                      oPos.TP = oDeal.TP;
                      oPos.Sy = oDeal.Symbol;
                      oPos.Cm = oDeal.Comment;
                      oPos.Comm = 0;
                      oPos.Fe = fee;

                      if (!htRepno_Position.Contains(oPos.PosID))
                        htRepno_Position.Add(oPos.PosID, oPos);
                      else
                        htRepno_Position[oPos.PosID] = oPos;
                    }
                  }

                  oUsrHist.lstDeal.Add(oDeal);
                }
              }
            }
          }


          // Only positions with some closed lots in the range are listed, so positions that are
          // still fully open are left out. The order follows the Hashtable and is not guaranteed
          // to match deal order.
          foreach (DictionaryEntry oEntry in htRepno_Position)
          {
            MQ_USER_POS oPos = (MQ_USER_POS)oEntry.Value;
            if (oPos.LtC > 0)
              oUsrHist.lstPos.Add(oPos);
          }
        }
      }
      catch (Exception k)
      {
        oLogMsg.logMsg("GET_USER_HISTORY: " + k.Message.ToString(), LogItemSeverity.Error_Level);
      }
      // A mid-way exception still returns whatever lists and totals were built so far.
      return oUsrHist;

    }

    /// <summary>
    /// Collects one account's balance and margin figures, its pending orders and its open positions
    /// into a single MQ_OPEN_POS_INFO. Each of the three requests is independent, so one failing
    /// leaves only its own part at defaults or empty.
    /// </summary>
    public MQ_OPEN_POS_INFO GET_USER_OPEN_POS(long Account, int ManagerIndex)
    {
      MQ_OPEN_POS_INFO oPos = new MQ_OPEN_POS_INFO();
      try
      {
        // Both lists start empty, so callers get empty lists, not null, whenever a request fails
        // or the index is unknown.
        oPos.lstPos = new List<MQ_OPEN_POS>();
        oPos.lstPending = new List<MQ_OPEN_POS>();
        if (htConnection_Object.ContainsKey(ManagerIndex))
        {
          CIMTManagerAPI oMan = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
          CIMTAccount ouser = oMan.UserCreateAccount();
          MTRetCode ouser_ret = oMan.UserAccountRequest((ulong)Account, ouser);
          // Acc and the money fields are set only when the account request succeeds. Otherwise Acc
          // keeps its default even though the order and position requests still run.
          if (ouser_ret == MTRetCode.MT_RET_OK)
          {
            oPos.Acc = Account;
            oPos.Bal = ouser.Balance();
            oPos.Eq = ouser.Equity();
            oPos.Mr = ouser.Margin();
            oPos.MrF = ouser.MarginFree();
            oPos.Cr = ouser.Credit();
            oPos.MrL = ouser.MarginLevel();
          }

          // OrderRequestByLogins takes an array of logins, so the single account is wrapped in a
          // one-element array.
          ulong[] oLogins = new ulong[1];
          oLogins[0] = (ulong)Account;

          CIMTOrderArray oOrdPending = oMan.OrderCreateArray();
          {

            MTRetCode oResult_Order = oMan.OrderRequestByLogins(oLogins, oOrdPending);

            if (oResult_Order == MTRetCode.MT_RET_OK)
            {
              List<MQ_OPEN_POS> lstPosPending = new List<MQ_OPEN_POS>();
              CIMTOrder[] oArr = oOrdPending.ToArray();

              for (int i = 0; i < oArr.Length; i++)
              {
                CIMTOrder sc = oArr[i];
                MQ_OPEN_POS oPending = new MQ_OPEN_POS();

                oPending.Cm = sc.Comment();
                oPending.Cr_P = sc.PriceCurrent();
                oPending.dtOp = new TIMESTAMP_INFO();
                double Op_Time = Convert.ToDouble(sc.TimeSetup());
                DateTime oDT = dtConstant.AddSeconds(Op_Time);
                oPending.dtOp.Tm_Str = oDT.ToString("yyyy-MM-dd HH:mm:ss");
                // Pending lots come from the initial volume, scaled the same way as for positions:
                // 50000 becomes 5.0.
                double volume = Convert.ToDouble((int)sc.VolumeInitial()) / 10000;
                oPending.Lt = Math.Round(volume, 2);
                // The order type is cast through short into BUY_SELL, the same mapping used for
                // position actions.
                oPending.oBS = (BUY_SELL)(short)sc.Type();
                oPending.Op_P = sc.PriceOrder();
                oPending.SL_P = sc.PriceSL();
                oPending.TP_P = sc.PriceTP();
                oPending.Sy = sc.Symbol();
                oPending.Tkt = (long)sc.Order();
                oPending.Cr_P = sc.PriceCurrent();
                // Pending orders have no profit, so Pr is fixed at zero.
                oPending.Pr = 0.00;
                lstPosPending.Add(oPending);

              }
              // The list is replaced only on success, leaving the empty list from the start in
              // place otherwise.
              oPos.lstPending = lstPosPending;
            }
          }


          // Open positions are mapped like pending orders, except they use the creation time, the
          // current volume, the action code and the live profit.
          CIMTPositionArray positions = oMan.PositionCreateArray();
          MTRetCode oResult = oMan.PositionRequest((ulong)Account, positions);
          if (oResult == MTRetCode.MT_RET_OK)
          {
            List<MQ_OPEN_POS> lstPos = new List<MQ_OPEN_POS>();
            CIMTPosition[] arr = positions.ToArray();
            for (int i = 0; i < arr.Length; i++)
            {
              CIMTPosition sc = arr[i];
              MQ_OPEN_POS oPosition = new MQ_OPEN_POS();
              oPosition.Cm = sc.Comment();
              oPosition.Cr_P = sc.PriceCurrent();
              oPosition.dtOp = new TIMESTAMP_INFO();
              double Op_Time = Convert.ToDouble(sc.TimeCreate());
              DateTime oDT = dtConstant.AddSeconds(Op_Time);
              oPosition.dtOp.Tm_Str = oDT.ToString("yyyy-MM-dd HH:mm:ss");
              double volume = Convert.ToDouble((int)sc.Volume()) / 10000;
              oPosition.Lt = Math.Round(volume, 2);
              oPosition.oBS = (BUY_SELL)(short)sc.Action();
              oPosition.Op_P = sc.PriceOpen();
              oPosition.SL_P = sc.PriceSL();
              oPosition.TP_P = sc.PriceTP();
              oPosition.Sy = sc.Symbol();
              oPosition.Tkt = (long)sc.Position();
              oPosition.Cr_P = sc.PriceCurrent();
              oPosition.Pr = sc.Profit();
              lstPos.Add(oPosition);
            }
            oPos.lstPos = lstPos;
          }
        }
      }
      catch (Exception k)
      {
        oLogMsg.logMsg("GET_USER_RUNNING_POS: " + k.Message.ToString(), LogItemSeverity.Error_Level);
      }
      return oPos;
    }

    /// <summary>
    /// Gathers open positions for each group name in turn into one flat list, tagging each item
    /// with the owning login. A group that appears twice in lstGrp has its positions added twice.
    /// </summary>
    public List<MQ_OPEN_POS> GET_USER_POS_BY_GRP(List<string> lstGrp, int ManagerIndex)
    {
      List<MQ_OPEN_POS> lstPos = new List<MQ_OPEN_POS>();
      try
      {
        if (htConnection_Object.ContainsKey(ManagerIndex))
        {
          CIMTManagerAPI oMan = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
          for (int j = 0; j < lstGrp.Count; j++)
          {
            string strGrp = lstGrp[j];
            CIMTPositionArray positions = oMan.PositionCreateArray();

            // A group whose request fails is skipped with no log entry, and the remaining groups
            // are still processed.
            MTRetCode oResult = oMan.PositionRequestByGroup(strGrp, positions);
            if (oResult == MTRetCode.MT_RET_OK)
            {
              CIMTPosition[] arr = positions.ToArray();
              for (int i = 0; i < arr.Length; i++)
              {
                CIMTPosition sc = arr[i];
                MQ_OPEN_POS oPosition = new MQ_OPEN_POS();
                // Acc is taken from each position's login because one group can span many
                // accounts.
                oPosition.Acc = (long)sc.Login();
                oPosition.Cm = sc.Comment();
                oPosition.Cr_P = sc.PriceCurrent();
                oPosition.dtOp = new TIMESTAMP_INFO();
                double Op_Time = Convert.ToDouble(sc.TimeCreate());
                DateTime oDT = dtConstant.AddSeconds(Op_Time);
                oPosition.dtOp.Tm_Str = oDT.ToString("yyyy-MM-dd HH:mm:ss");
                double volume = Convert.ToDouble((int)sc.Volume()) / 10000;
                oPosition.Lt = Math.Round(volume, 2);
                oPosition.oBS = (BUY_SELL)(short)sc.Action();
                oPosition.Op_P = sc.PriceOpen();
                oPosition.SL_P = sc.PriceSL();
                oPosition.TP_P = sc.PriceTP();
                oPosition.Sy = sc.Symbol();
                oPosition.Tkt = (long)sc.Position();
                oPosition.Cr_P = sc.PriceCurrent();
                oPosition.Pr = sc.Profit();
                lstPos.Add(oPosition);
              }
            }
          }
        }
      }
      catch (Exception k)
      {
        oLogMsg.logMsg("GET_USER_POS_BY_GRP: " + k.Message.ToString(), LogItemSeverity.Error_Level);
      }
      // A null lstGrp or an exception partway returns the positions gathered before the failure,
      // which is an empty list if none were gathered.
      return lstPos;
    }

  }
}
