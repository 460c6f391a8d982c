/*
 * Reads symbol settings from MetaTrader 5 manager connections and turns them into the program's
 * own records, and also builds and serves a set of symbol groups taken from the symbols' paths.
 * The single-symbol readers (GET_MQ_SYMBOL_PROP, GET_MQ_SYMBOL_QUOTE, GET_MQ_SYMBOL_INT,
 * GET_MQ_SYMBOL_INFO) and GET_MQ_SYMBOL look up a CIMTManagerAPI in htConnection_Object by
 * ManagerIndex and return a default-filled record or an empty list when the index is absent.
 * GET_MQ_ADM_SYMBOLS reads every symbol through m_Admin and refills the shared tables
 * ht_Secu_Symbol_Full and ht_Secu_Symbol, keyed by the path's folders joined with '&'.
 * GET_MQ_SECU_SYMBOLS, GET_MQ_SECU_SYMBOLS_v2, GET_MQ_SEC_SYMBOLS and GET_MQ_SECURITIES only read
 * those tables, so they return empty results until GET_MQ_ADM_SYMBOLS has run. Every method except
 * GET_ADM_FEEDER catches exceptions, logs them through oLogMsg and returns whatever it had built
 * so far.
 */
using LoggerNxLib;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using StructNxLib;
using System;
using System.Collections;
using System.Collections.Generic;

namespace MT5ManagerAPI
{
    public partial class MT5ManagerAPI
    {
        /// <summary>
        /// Builds the full settings record for one symbol on the connection at ManagerIndex. It
        /// covers spreads, sector, volumes, flag lists, swaps, margin rates, and the quote and
        /// trade sessions for each weekday.
        /// </summary>
        public MQ_SYMBOL_PROP GET_MQ_SYMBOL_PROP(String Symbol, int ManagerIndex)
        {
            MQ_SYMBOL_PROP Ret = new MQ_SYMBOL_PROP();
            // The requested name is set before any lookup, so a caller gets it back even when the
            // index is unknown or the server rejects the request. Every other field then keeps its
            // default.
            Ret.Symbol = Symbol;
            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI m_Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    // SymbolCreate gives an empty config object that SymbolRequest fills from the
                    // server. Only MT_RET_OK leads to copying, and any other code returns Ret with
                    // just Symbol set.
                    CIMTConSymbol pSymbolInfo = m_Manager.SymbolCreate();
                    MTRetCode symbol_result = m_Manager.SymbolRequest(Symbol, pSymbolInfo);
                    if (symbol_result == MTRetCode.MT_RET_OK)
                    {
                        CIMTConSymbol.EnSectors _sector = pSymbolInfo.Sector();

                        Ret.Info = pSymbolInfo.Description();
                        // This replaces the requested name with the name the server reports for
                        // the symbol.
                        Ret.Symbol = pSymbolInfo.Symbol();
                        Ret.Path = pSymbolInfo.Path();
                        Ret.Spread = (int)pSymbolInfo.Spread();
                        Ret.SpreadBal = pSymbolInfo.SpreadBalance();
                        Ret.SpreadDiff = pSymbolInfo.SpreadDiff();
                        // The sector enum's name is split on '_' and its last piece is kept. A
                        // name of the form A_B_C gives "C", and a name without '_' is kept whole.
                        string[] _sector_s = _sector.ToString().Split('_');
                        if (_sector_s.Length > 0)
                        {
                            Ret.Sector = _sector_s[_sector_s.Length - 1];
                        }
                        Ret.Digit = (int)pSymbolInfo.Digits();
                        // The (int) cast drops any fractional part of the contract size. Digits on
                        // the line above is narrowed to int the same way.
                        Ret.ContractSize = (int)pSymbolInfo.ContractSize();
                        Ret.Margin_Curr = pSymbolInfo.CurrencyMargin();
                        Ret.Profit_Curr = pSymbolInfo.CurrencyProfit();
                        CIMTConSymbol.EnCalcMode calcMode = pSymbolInfo.CalcMode();
                        Ret.Calc_Mode = calcMode;
                        CIMTConSymbol.EnTradeMode tradeMode = pSymbolInfo.TradeMode();
                        Ret.Trade_Mode = tradeMode;
                        CIMTConSymbol.EnExecutionMode executiveMode = pSymbolInfo.ExecMode();
                        Ret.Exec_Mode = executiveMode;
                        CIMTConSymbol.EnGTCMode gTCMode = pSymbolInfo.GTCMode();
                        Ret.GTC_Mode = gTCMode;
                        Ret.MinVol = (long)pSymbolInfo.VolumeMin();
                        Ret.MaxVol = (long)pSymbolInfo.VolumeMax();
                        Ret.Vol_Step = (double)pSymbolInfo.VolumeStep();
                        CIMTConSymbol.EnExpirationFlags expir = pSymbolInfo.ExpirFlags();
                        // Each flag is added when all of its bits are set in the mask; NONE only
                        // when the mask is empty. A combined flag such as ALL is added only when
                        // every one of its bits is present.
                        Ret.expireFlags = new List<EnExpirationFlags>();
                        if (expir == CIMTConSymbol.EnExpirationFlags.EXPIRATION_FLAG_NONE) Ret.expireFlags.Add(EnExpirationFlags.EXPIRATION_FLAG_NONE);
                        if (((int)expir & (int)CIMTConSymbol.EnExpirationFlags.EXPIRATION_FLAG_DAY) == (int)CIMTConSymbol.EnExpirationFlags.EXPIRATION_FLAG_DAY) Ret.expireFlags.Add(EnExpirationFlags.EXPIRATION_FLAG_DAY);
                        if (((int)expir & (int)CIMTConSymbol.EnExpirationFlags.EXPIRATION_FLAG_GTC) == (int)CIMTConSymbol.EnExpirationFlags.EXPIRATION_FLAG_GTC) Ret.expireFlags.Add(EnExpirationFlags.EXPIRATION_FLAG_GTC);
                        if (((int)expir & (int)CIMTConSymbol.EnExpirationFlags.EXPIRATION_FLAG_SPECIFED) == (int)CIMTConSymbol.EnExpirationFlags.EXPIRATION_FLAG_SPECIFED) Ret.expireFlags.Add(EnExpirationFlags.EXPIRATION_FLAG_SPECIFED);
                        if (((int)expir & (int)CIMTConSymbol.EnExpirationFlags.EXPIRATION_FLAG_SPECIFED_DAY) == (int)CIMTConSymbol.EnExpirationFlags.EXPIRATION_FLAG_SPECIFED_DAY) Ret.expireFlags.Add(EnExpirationFlags.EXPIRATION_FLAG_SPECIFED_DAY);
                        if (((int)expir & (int)CIMTConSymbol.EnExpirationFlags.EXPIRATION_FLAG_ALL) == (int)CIMTConSymbol.EnExpirationFlags.EXPIRATION_FLAG_ALL) Ret.expireFlags.Add(EnExpirationFlags.EXPIRATION_FLAG_ALL);

                        CIMTConSymbol.EnFillingFlags fill = pSymbolInfo.FillFlags();

                        // The filling mask is decoded like the expiration mask above: NONE only
                        // for an empty mask, and each other flag, ALL included, only when all of
                        // its bits are set.
                        Ret.fillFlag = new List<EnFillingFlags>();
                        if (fill == CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_NONE) Ret.fillFlag.Add(EnFillingFlags.SYMBOL_FILLING_NONE);
                        if (((int)fill & (int)CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_FOK) == (int)CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_FOK) Ret.fillFlag.Add(EnFillingFlags.SYMBOL_FILLING_FOK);
                        if (((int)fill & (int)CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_IOC) == (int)CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_IOC) Ret.fillFlag.Add(EnFillingFlags.SYMBOL_FILLING_IOC);
                        if (((int)fill & (int)CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_ALL) == (int)CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_ALL) Ret.fillFlag.Add(EnFillingFlags.SYMBOL_FILLING_ALL);
                        if (((int)fill & (int)CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_BOC_RETURN) == (int)CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_BOC_RETURN) Ret.fillFlag.Add(EnFillingFlags.SYMBOL_FILLING_BOC_RETURN);

                        CIMTConSymbol.EnOrderFlags ordflag = pSymbolInfo.OrderFlags();

                        // No NONE check is made for order flags, so an empty order mask leaves
                        // ordFlag as an empty list rather than holding a NONE entry.
                        Ret.ordFlag = new List<EnOrderFlags>();
                        if (((int)ordflag & (int)CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_MARKET) == (int)CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_MARKET) Ret.ordFlag.Add(EnOrderFlags.SYMBOL_ORDER_MARKET);
                        if (((int)ordflag & (int)CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_LIMIT) == (int)CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_LIMIT) Ret.ordFlag.Add(EnOrderFlags.SYMBOL_ORDER_LIMIT);
                        if (((int)ordflag & (int)CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_STOP) == (int)CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_STOP) Ret.ordFlag.Add(EnOrderFlags.SYMBOL_ORDER_STOP);
                        if (((int)ordflag & (int)CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_SL) == (int)CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_SL) Ret.ordFlag.Add(EnOrderFlags.SYMBOL_ORDER_SL);
                        if (((int)ordflag & (int)CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_TP) == (int)CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_TP) Ret.ordFlag.Add(EnOrderFlags.SYMBOL_ORDER_TP);
                        if (((int)ordflag & (int)CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_STOP_LIMIT) == (int)CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_STOP_LIMIT) Ret.ordFlag.Add(EnOrderFlags.SYMBOL_ORDER_STOP_LIMIT);
                        if (((int)ordflag & (int)CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_CLOSEBY) == (int)CIMTConSymbol.EnOrderFlags.SYMBOL_ORDER_CLOSEBY) Ret.ordFlag.Add(EnOrderFlags.SYMBOL_ORDER_CLOSEBY);

                        // Swap_type holds the enum member's name. A value that matches no member
                        // comes out of ToString as its number in digits.
                        CIMTConSymbol.EnSwapMode swap = (CIMTConSymbol.EnSwapMode)(int)pSymbolInfo.SwapMode();
                        Ret.Swap_type = swap.ToString();

                        Ret.Swap_Long = pSymbolInfo.SwapLong();
                        Ret.Swap_Short = pSymbolInfo.SwapShort();
                        Ret.Swap_Monday = pSymbolInfo.SwapRateMonday();
                        Ret.Swap_Tuesday = pSymbolInfo.SwapRateTuesday();
                        Ret.Swap_Wednes = pSymbolInfo.SwapRateWednesday();
                        Ret.Swap_Thurs = pSymbolInfo.SwapRateThursday();
                        Ret.Swap_Friday = pSymbolInfo.SwapRateFriday();
                        Ret.Swap_Saturday = pSymbolInfo.SwapRateSaturday();
                        Ret.INITIAL_MK_B = pSymbolInfo.MarginRateInitial((uint)0);   //Initial Margin Rate Market Buy orders
                        Ret.INITIAL_MK_S = pSymbolInfo.MarginRateInitial((uint)1);   //Initial Margin Rate Market Sell orders;
                        Ret.INITIAL_LM_B = pSymbolInfo.MarginRateInitial((uint)2);   //Initial Margin Rate Limit Buy orders
                        Ret.INITIAL_LM_S = pSymbolInfo.MarginRateInitial((uint)3);   //Initial Margin Rate Limit Sell orders;
                        Ret.INITIAL_SL_B = pSymbolInfo.MarginRateInitial((uint)4);   //Initial Margin Rate Stop Buy orders;
                        Ret.INITIAL_SL_S = pSymbolInfo.MarginRateInitial((uint)5);   //Initial Margin Rate Stop Sell orders;
                        Ret.INITIAL_ST_B = pSymbolInfo.MarginRateInitial((uint)6);   //Initial Margin Rate Stop Limit Buy orders;
                        Ret.INITIAL_ST_S = pSymbolInfo.MarginRateInitial((uint)7);   //Initial Margin Rate Stop Limit Sell orders;
                        Ret.MAINTAIN_MK_B = pSymbolInfo.MarginRateMaintenance((uint)0);  //Maintenance Margin Rate Market Buy orders;
                        Ret.MAINTAIN_MK_S = pSymbolInfo.MarginRateMaintenance((uint)1);  //Maintenance Margin Rate Market Sell orders;
                        Ret.MAINTAIN_LM_B = pSymbolInfo.MarginRateMaintenance((uint)2);  //Maintenance Margin Rate Limit Buy orders;
                        Ret.MAINTAIN_LM_S = pSymbolInfo.MarginRateMaintenance((uint)3);  //Maintenance Margin Rate Limit Sell orders;
                        Ret.MAINTAIN_SL_B = pSymbolInfo.MarginRateMaintenance((uint)4);  //Maintenance Margin Rate Stop Buy orders;
                        Ret.MAINTAIN_SL_S = pSymbolInfo.MarginRateMaintenance((uint)5);  //Maintenance Margin Rate Stop Sell orders;
                        Ret.MAINTAIN_ST_B = pSymbolInfo.MarginRateMaintenance((uint)6);  //Maintenance Margin Rate Stop Limit Buy orders;
                        Ret.MAINTAIN_ST_S = pSymbolInfo.MarginRateMaintenance((uint)7);  //Maintenance Margin Rate Stop Limit Sell orders;
                        Ret.Liquidity_M = pSymbolInfo.MarginRateLiquidity();
                        Ret.Currency_M = pSymbolInfo.MarginRateCurrency();

                        // Both lists get exactly seven entries, WDay 0 through 6, one per loop
                        // pass. A day with no sessions still gets an entry, with an empty
                        // lstSession.
                        Ret.lstTm_Quote = new List<MQ_SYMBOL_SESSION_INFO_WK>();
                        Ret.lstTm_Trade = new List<MQ_SYMBOL_SESSION_INFO_WK>();
                        for (int day = 0; day < 7; day++)
                        {
                            uint wday = (uint)day;
                            MQ_SYMBOL_SESSION_INFO_WK ss = new MQ_SYMBOL_SESSION_INFO_WK();
                            ss.WDay = day;
                            ss.lstSession = new List<MQ_SYMBOL_SESSION_INFO>();
                            uint Q_Total = pSymbolInfo.SessionQuoteTotal(wday);
                            for (uint i = 0; i < Q_Total; i++)
                            {
                                // Each session slot gets a new object made through m_Admin, while
                                // the symbol itself came from the manager connection.
                                CIMTConSymbolSession session = m_Admin.SymbolSessionCreate();
                                MTRetCode qStt = pSymbolInfo.SessionQuoteNext(wday, i, session);
                                // A slot whose fetch does not return MT_RET_OK is skipped without
                                // logging, so lstSession can hold fewer entries than Q_Total.
                                if (qStt == MTRetCode.MT_RET_OK)
                                {
                                    MQ_SYMBOL_SESSION_INFO Info = new MQ_SYMBOL_SESSION_INFO();
                                    uint openhH = session.OpenHours();
                                    uint closehH = session.CloseHours();
                                    uint openmM = session.OpenMinutes();
                                    uint closemM = session.CloseMinutes();

                                    // Only hours and minutes are copied.
                                    Info.STT_HH = (int)openhH;
                                    Info.STT_MM = (int)openmM;
                                    Info.END_HH = (int)closehH;
                                    Info.END_MM = (int)closemM;
                                    ss.lstSession.Add(Info);
                                }
                            }
                            Ret.lstTm_Quote.Add(ss);

                        }
                        // The trade sessions are read with the same shape as the quote sessions.
                        // Only the fetch calls differ, and hours and minutes are again the only
                        // values copied.
                        for (int day = 0; day < 7; day++)
                        {
                            uint wday = (uint)day;
                            MQ_SYMBOL_SESSION_INFO_WK ss = new MQ_SYMBOL_SESSION_INFO_WK();
                            ss.WDay = day;
                            ss.lstSession = new List<MQ_SYMBOL_SESSION_INFO>();
                            uint T_Total = pSymbolInfo.SessionTradeTotal(wday);
                            for (uint i = 0; i < T_Total; i++)
                            {
                                CIMTConSymbolSession session = m_Admin.SymbolSessionCreate();
                                MTRetCode tStt = pSymbolInfo.SessionTradeNext(wday, i, session);
                                if (tStt == MTRetCode.MT_RET_OK)
                                {
                                    MQ_SYMBOL_SESSION_INFO Info = new MQ_SYMBOL_SESSION_INFO();
                                    uint openhH = session.OpenHours();
                                    uint closehH = session.CloseHours();
                                    uint openmM = session.OpenMinutes();
                                    uint closemM = session.CloseMinutes();
                                    Info.STT_HH = (int)openhH;
                                    Info.STT_MM = (int)openmM;
                                    Info.END_HH = (int)closehH;
                                    Info.END_MM = (int)closemM;
                                    ss.lstSession.Add(Info);
                                }
                            }
                            Ret.lstTm_Trade.Add(ss);
                        }


                    }
                }
            }
            catch (Exception e)
            {
                // An exception partway through leaves Ret partly filled. For example, the flag
                // lists may be set but the session lists null, and that partial record is returned
                // instead of an error.
                oLogMsg.logMsg("GET_MQ_SYMBOL_INFO: " + e.Message.ToString(), LogItemSeverity.Error);
            }
            return Ret;
        }
        /// <summary>
        /// Returns the short v2 records of one group from ht_Secu_Symbol. Filter is a folder path
        /// with '\' separators.
        /// </summary>
        public List<MQ_ADM_SYMBOL_v2> GET_MQ_SECU_SYMBOLS_v2(String Filter)
        {
            List<MQ_ADM_SYMBOL_v2> Ret = new List<MQ_ADM_SYMBOL_v2>();
            try
            {
                // Turns the caller's folder path into the table key. "Forex\Majors" becomes
                // "Forex&Majors", matching the keys built in GET_MQ_ADM_SYMBOLS.
                Filter = Filter.Replace('\\', '&');

                if (ht_Secu_Symbol.Contains(Filter))
                {
                    ArrayList ar = (ArrayList)ht_Secu_Symbol[Filter];
                    for (int i = 0; i < ar.Count; i++)
                    {
                        // The records are put into a new list, so adding to or removing from the
                        // returned list leaves the table's ArrayList unchanged.
                        MQ_ADM_SYMBOL_v2 sy = (MQ_ADM_SYMBOL_v2)ar[i];
                        Ret.Add(sy);
                    }
                }
                else
                {
                    // An unknown key returns an empty list with a warning. A null Filter throws in
                    // Replace, and the catch below returns an empty list.
                    oLogMsg.logMsg("GET_MQ_SECU_SYMBOLS: Invalid data ", LogItemSeverity.Warning);
                }
            }
            catch (Exception e)
            {
                oLogMsg.logMsg("GET_MQ_SECU_SYMBOLS: " + e.Message.ToString(), LogItemSeverity.Error);
            }
            return Ret;
        }
        /// <summary>
        /// Returns the full MQ_ADM_SYMBOL records of one group, wrapped in an MQ_ADM_SECU_SYMBOL
        /// whose lstSymbols is set before the try, so it is never null.
        /// </summary>
        public MQ_ADM_SECU_SYMBOL GET_MQ_SECU_SYMBOLS(String Filter)
        {
            MQ_ADM_SECU_SYMBOL Ret = new MQ_ADM_SECU_SYMBOL();
            Ret.lstSymbols = new List<MQ_ADM_SYMBOL>();
            try
            {

                oLogMsg.logMsg("GET_MQ_SECU_SYMBOLS: Filter " + Filter, LogItemSeverity.Warning);
                // Same key translation as in GET_MQ_SECU_SYMBOLS_v2. ht_Secu_Symbol_Full holds the
                // full MQ_ADM_SYMBOL records, while ht_Secu_Symbol holds the shorter v2 records
                // under the same keys.
                Filter = Filter.Replace('\\', '&');

                // The numbered Warning messages mark how far the lookup got, and the fourth
                // reports the number of symbols copied.
                oLogMsg.logMsg("GET_MQ_SECU_SYMBOLS: 1 ", LogItemSeverity.Warning);

                // An unknown group, or one asked for before GET_MQ_ADM_SYMBOLS has filled
                // ht_Secu_Symbol_Full, returns an empty lstSymbols list rather than null.
                if (ht_Secu_Symbol_Full.Contains(Filter))
                {
                    oLogMsg.logMsg("GET_MQ_SECU_SYMBOLS: 2 ", LogItemSeverity.Warning);
                    ArrayList ar = (ArrayList)ht_Secu_Symbol_Full[Filter];
                    oLogMsg.logMsg("GET_MQ_SECU_SYMBOLS: 3 ", LogItemSeverity.Warning);
                    // The ArrayList is copied element by element into lstSymbols, so the caller's
                    // list is separate from the shared table.
                    for (int i = 0; i < ar.Count; i++)
                    {
                        MQ_ADM_SYMBOL sy = (MQ_ADM_SYMBOL)ar[i];
                        Ret.lstSymbols.Add(sy);

                    }
                    oLogMsg.logMsg("GET_MQ_SECU_SYMBOLS: 4 " + ar.Count, LogItemSeverity.Warning);
                }
                else
                {
                    oLogMsg.logMsg("GET_MQ_SECU_SYMBOLS: Invalid data ", LogItemSeverity.Warning);
                }
            }
            catch (Exception e)
            {
                oLogMsg.logMsg("GET_MQ_SECU_SYMBOLS: " + e.Message.ToString(), LogItemSeverity.Error);
            }
            return Ret;
        }
        /// <summary>
        /// Lists every group in ht_Secu_Symbol_Full with only the names of its symbols. The order
        /// follows Hashtable enumeration, which is not sorted.
        /// </summary>
        public List<MQ_ADM_SEC_SYMBOLS> GET_MQ_SEC_SYMBOLS()
        {
            List<MQ_ADM_SEC_SYMBOLS> Ret = new List<MQ_ADM_SEC_SYMBOLS>();
            try
            {
                foreach (DictionaryEntry p in ht_Secu_Symbol_Full)
                {
                    String Key = (String)p.Key;
                    // This reverses the key translation for display, turning "Forex&Majors" back
                    // into "Forex\Majors".
                    String Filter = Key.Replace('&', '\\');
                    ArrayList ar = (ArrayList)p.Value;
                    MQ_ADM_SEC_SYMBOLS sy = new MQ_ADM_SEC_SYMBOLS();

                    sy.Secrity = Filter;
                    sy.lstSecu = new List<MQ_ADM_SECU_INFO>();
                    for (int i = 0; i < ar.Count; i++)
                    {
                        MQ_ADM_SYMBOL sInfo = (MQ_ADM_SYMBOL)ar[i];
                        MQ_ADM_SECU_INFO _s_info = new MQ_ADM_SECU_INFO();
                        // Only the symbol name, the sy field, goes into each MQ_ADM_SECU_INFO, and
                        // the other settings are left out.
                        _s_info.Symbol = sInfo.sy;
                        sy.lstSecu.Add(_s_info);
                    }
                    Ret.Add(sy);

                }
            }
            catch (Exception e)
            {
                oLogMsg.logMsg("GET_MQ_SEC_SYMBOLS: " + e.Message.ToString(), LogItemSeverity.Error);
            }
            return Ret;
        }
        /// <summary>
        /// Builds a two-level folder tree from the group keys. It returns one MQ_ADM_SECU per
        /// first-level folder, whose lstSecu starts with that folder's name followed by its
        /// distinct second-level folders.
        /// </summary>
        public List<MQ_ADM_SECU> GET_MQ_SECURITIES()
        {
            List<MQ_ADM_SECU> Ret = new List<MQ_ADM_SECU>();
            Hashtable htTree = new Hashtable();
            // level 01 group 
            try
            {
                foreach (DictionaryEntry p in ht_Secu_Symbol_Full)
                {

                    String Key = (String)p.Key;

                    // Keys containing '&' have at least two levels. Keys without one are
                    // single-level groups, handled in the else branch.
                    if (Key.IndexOf('&') > -1)
                    {
                        Key = Key.Replace('&', '\\');
                        string[] keys = Key.Split('\\');
                        // Only the first two path segments are used. Keys "Forex&Majors&Spot" and
                        // "Forex&Majors" both contribute only "Majors" under "Forex".
                        string _lev_1_key = keys[0];
                        if (htTree.Contains(_lev_1_key) == false)
                        {
                            string _lev_2_key = keys[1];
                            MQ_ADM_SECU x = new MQ_ADM_SECU();
                            x.lstSecu = new List<string>();
                            x.lstSecu.Add(_lev_1_key);
                            x.lstSecu.Add(_lev_2_key);
                            htTree.Add(_lev_1_key, x);

                        }
                        else
                        {
                            string _lev_2_key = keys[1];
                            MQ_ADM_SECU x = (MQ_ADM_SECU)htTree[_lev_1_key];
                            bool exist = false;
                            for (int i = 0; i < x.lstSecu.Count; i++)
                            {
                                string _listed_key = x.lstSecu[i];
                                // The comparison ignores case and also checks lstSecu[0], the
                                // first-level name. Under "Forex", a second level "majors" is not
                                // added if "Majors" is already listed, and a second level named
                                // "forex" is never added.
                                if (_listed_key.ToUpper() == _lev_2_key.ToUpper()) exist = true;
                            }
                            if (exist == false)
                            {
                                x.lstSecu.Add(_lev_2_key);
                                htTree[_lev_1_key] = x;
                            }
                        }
                    }
                    else
                    {
                        // A single-level key adds an entry holding only its own name. If a
                        // two-level key with the same first level is met later, that key's second
                        // level is appended to this same entry.
                        if (htTree.Contains(Key) == false)
                        {
                            MQ_ADM_SECU x = new MQ_ADM_SECU();
                            x.lstSecu = new List<string>();
                            x.lstSecu.Add(Key);
                            htTree.Add(Key, x);
                        }
                    }
                }
                // OK collect all data from level 1 group and level 2 group 
                foreach (DictionaryEntry p in htTree)
                {

                    // Ret is built from htTree's enumeration, so the order of the folders is not
                    // sorted and can change between calls.
                    MQ_ADM_SECU v = (MQ_ADM_SECU)p.Value;
                    Ret.Add(v);

                }
            }
            catch (Exception e)
            {
                // Errors here are logged under the GET_MQ_SYMBOL_INFO label, so search the log for
                // that text.
                oLogMsg.logMsg("GET_MQ_SYMBOL_INFO: " + e.Message.ToString(), LogItemSeverity.Error);
            }
            return Ret;
        }
        // test function
        public Ret_BOOL GET_ADM_FEEDER()
        {
            // Walks the feeders on m_Admin and reads each one's login and server, skipping slots
            // whose FeederNext fails. This method has no try/catch, so an exception reaches the
            // caller.
            Ret_BOOL Ret = new Ret_BOOL();
            uint total = m_Admin.FeederTotal();
            for (uint i = 0; i < total; i++)
            {
                CIMTConFeeder feed = m_Admin.FeederCreate();
                MTRetCode code = m_Admin.FeederNext(i, feed);
                if (code == MTRetCode.MT_RET_OK)
                {
                    string Login = feed.FeedLogin();
                    string Server = feed.FeedServer();
                }
            }
            return Ret;
        }
        /// <summary>
        /// Builds the group tables from every symbol on the admin connection. Each call clears
        /// ht_Secu_Symbol_Full and ht_Secu_Symbol and rebuilds them, so a repeat call lists every
        /// symbol once.
        /// ManagerIndex is not used.
        /// </summary>
        public List<MQ_ADM_SECU_SYMBOL> GET_MQ_ADM_SYMBOLS(int ManagerIndex)
        {
            // Ret is filled only after the whole symbol loop. An exception inside the loop leaves
            // the two tables partly rebuilt and returns an empty list.
            List<MQ_ADM_SECU_SYMBOL> Ret = new List<MQ_ADM_SECU_SYMBOL>();
            try
            {
                // Symbols are read from m_Admin, not from htConnection_Object, which is why
                // ManagerIndex has no effect.
                uint total = m_Admin.SymbolTotal();
                ht_Secu_Symbol_Full.Clear();
                ht_Secu_Symbol.Clear();

                for (uint i = 0; i < total; i++)
                {
                    CIMTConSymbol q_symbol = m_Admin.SymbolCreate();
                    MTRetCode retCode = m_Admin.SymbolNext(i, q_symbol);
                    // The server path is split on '\'. The last piece is treated as the symbol's
                    // own entry, and every earlier piece is a folder.
                    String path = q_symbol.Path();
                    string[] Security = path.Split('\\');

                    MQ_ADM_SYMBOL sInfo = new MQ_ADM_SYMBOL();
                    sInfo.sy = q_symbol.Symbol();
                 
                    sInfo.Execution = q_symbol.ExecMode();
                    sInfo.CalcType = q_symbol.CalcMode();
                    sInfo.Trade = q_symbol.TradeMode();
                    sInfo.Digits = q_symbol.Digits();
                    sInfo.Contractsize = q_symbol.ContractSize();
                    sInfo.Ticksize = q_symbol.TickSize();
                    sInfo.Tickvalue = q_symbol.TickValue();
                    sInfo.Desc = q_symbol.Description();
                    sInfo.SymbolPath = path;

                    // backup version 
                    MQ_ADM_SYMBOL_v2 sInfo_v2 = new MQ_ADM_SYMBOL_v2();
                    // The v2 record copies a subset of the full record: name, execution mode,
                    // description, digits and the full path. Both records are built from the same
                    // symbol and stored under the same key.
                    sInfo_v2.sy = sInfo.sy;                  
                    sInfo_v2.Ex = sInfo.Execution;
                    sInfo_v2.Dc = sInfo.Desc;
                    sInfo_v2.Dts =sInfo.Digits;
                    sInfo_v2.Sh = path;
                    String key = "";
                    // Joins every segment except the last with a trailing '&'. For
                    // "Forex\Majors\EURUSD" the loop gives "Forex&Majors&", and the Substring
                    // below trims it to "Forex&Majors".
                    for (int n = 0; n < Security.Length-1; n++)
                    {
                        string _sec = Security[n];
                        key = key + _sec + "&";
                    }
                    // A path with no '\', such as a bare "EURUSD", gives an empty key. Such a
                    // symbol goes into neither table, so it never appears in any group lookup.
                    if(key.Length > 0)
                    {
                        key = key.Substring(0,key.Length-1);
                        if (ht_Secu_Symbol_Full.Contains(key) == false)
                        {
                            ArrayList lstSymbols = new ArrayList();
                            lstSymbols.Add(sInfo);
                            ht_Secu_Symbol_Full.Add(key, lstSymbols);
                        }
                        else
                        {
                            ArrayList lstSymbols = (ArrayList)ht_Secu_Symbol_Full[key];
                            // Symbols join their group in SymbolNext order, so each group's list
                            // keeps the server's index order.
                            lstSymbols.Add(sInfo);
                            ht_Secu_Symbol_Full[key] = lstSymbols;
                        }
                        // new symbols Group 
                        if (ht_Secu_Symbol.Contains(key) == false)
                        {
                            ArrayList lstSymbols = new ArrayList();
                            lstSymbols.Add(sInfo_v2);
                            ht_Secu_Symbol.Add(key, lstSymbols);
                        }
                        else
                        {
                            ArrayList lstSymbols = (ArrayList)ht_Secu_Symbol[key];
                            lstSymbols.Add(sInfo_v2);
                            ht_Secu_Symbol[key] = lstSymbols;
                        }
                    }
                }
                // collect data from hashtable 
                foreach (DictionaryEntry p in ht_Secu_Symbol_Full)
                {
                    // Builds one output group per table key. Its lstSecu holds the key's folder
                    // names in order and its lstSymbols holds that group's full records.
                    String strKey = (String)p.Key;
                    ArrayList arrSymbols = (ArrayList)p.Value;
                    // For key "Forex&Majors" the folders are ["Forex", "Majors"], the same levels
                    // the path had before the symbol name was removed.
                    string[] levels = strKey.Split('&');
                    MQ_ADM_SECU_SYMBOL oGroup = new MQ_ADM_SECU_SYMBOL();
                    oGroup.lstSecu = new List<string>();
                    oGroup.lstSymbols = new List<MQ_ADM_SYMBOL>();
                    List<String> listSec = new List<string>();
                    for (int n = 0; n < levels.Length; n++)
                    {
                        string _sec = levels[n];
                        listSec.Add(_sec);
                    }
                    if(listSec.Count>0)
                    {
                        oGroup.lstSecu = listSec;
                        for (int i = 0; i < arrSymbols.Count; i++)
                        {
                            MQ_ADM_SYMBOL sInfo = (MQ_ADM_SYMBOL)arrSymbols[i];
                            oGroup.lstSymbols.Add(sInfo);
                        }
                    }
                  
                    // Groups are added in Hashtable enumeration order, not in path order.
                    Ret.Add(oGroup);

                }
            }
            catch (Exception e)
            {
                oLogMsg.logMsg("GET_MQ_ADM_SYMBOLS: " + e.Message.ToString(), LogItemSeverity.Error);
            }
            return Ret;
        }

        /// <summary>
        /// Returns a short pricing record for one symbol: description, spread difference, swaps,
        /// tick size and value, digits and contract size. As in GET_MQ_SYMBOL_PROP, Symbol is
        /// preset, so failed lookups still carry the requested name.
        /// </summary>
        public MQ_SYMBOL GET_MQ_SYMBOL_QUOTE(String Symbol, int ManagerIndex)
        {
            MQ_SYMBOL Ret = new MQ_SYMBOL();
            Ret.Symbol = Symbol;
            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI m_Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    CIMTConSymbol pSymbolInfo = m_Manager.SymbolCreate();
                    MTRetCode symbol_result = m_Manager.SymbolRequest(Symbol, pSymbolInfo);

                    if (symbol_result == MTRetCode.MT_RET_OK)
                    {

                        Ret.Desc = pSymbolInfo.Description();
                        Ret.Symbol = pSymbolInfo.Symbol();
                        Ret.Spread_Diff = pSymbolInfo.SpreadDiff();
                        Ret.Swap_Long = pSymbolInfo.SwapLong();
                        Ret.Swap_Short = pSymbolInfo.SwapShort();
                        Ret.Tick_Size = pSymbolInfo.TickSize();
                        Ret.Tick_Value = pSymbolInfo.TickValue();
                        Ret.Digit = (int)pSymbolInfo.Digits();
                        Ret.ContractSize = (int)pSymbolInfo.ContractSize();
                    }
                }
            }
            catch (Exception e)
            {
                oLogMsg.logMsg("GET_MQ_SYMBOL_INFO: " + e.Message.ToString(), LogItemSeverity.Error);
            }
            return Ret;
        }
        /// <summary>
        /// Returns name, description, contract size, digits and stops level for one symbol. Unlike
        /// GET_MQ_SYMBOL_QUOTE, Symbol is not preset, so a failed lookup returns a record with
        /// default values.
        /// </summary>
        public MQ_SYMBOL_Q GET_MQ_SYMBOL_INT(String Symbol, int ManagerIndex)
        {

            MQ_SYMBOL_Q Ret = new MQ_SYMBOL_Q();
            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI m_Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    CIMTConSymbol pSymbolInfo = m_Manager.SymbolCreate();
                    MTRetCode symbol_result = m_Manager.SymbolRequest(Symbol, pSymbolInfo);
                    if (symbol_result == MTRetCode.MT_RET_OK)
                    {
                        Ret.Symbol = pSymbolInfo.Symbol();
                        Ret.Info = pSymbolInfo.Description();
                        Ret.Contract = (int)pSymbolInfo.ContractSize();
                        Ret.Digit = (int)pSymbolInfo.Digits();
                        Ret.Level = pSymbolInfo.StopsLevel();
                        // Each path logs at Error severity, and the messages differ only by their
                        // prefix. "DONE" marks success, "NK" marks a non-OK SymbolRequest, and a
                        // bare symbol name marks an unknown ManagerIndex.
                        oLogMsg.logMsg("GET_MQ_SYMBOL_INFO: DONE " + Symbol.ToString(), LogItemSeverity.Error);
                    }
                    else
                    {
                        oLogMsg.logMsg("GET_MQ_SYMBOL_INFO: NK " + Symbol.ToString(), LogItemSeverity.Error);
                    }
                }
                else
                {
                    // Symbol.ToString on a null Symbol throws here, and the catch below logs it
                    // and returns the default record.
                    oLogMsg.logMsg("GET_MQ_SYMBOL_INFO: " + Symbol.ToString(), LogItemSeverity.Error);
                }


            }
            catch (Exception e)
            {
                oLogMsg.logMsg("GET_MQ_SYMBOL_INT: " + e.Message.ToString(), LogItemSeverity.Error);
            }
            return Ret;
        }
        /// <summary>
        /// Fills MQ_SYMBOL_INFO for one symbol but leaves sSpread and sSymblId at their defaults;
        /// only GET_MQ_SYMBOL sets those. On any failure every field keeps its default.
        /// </summary>
        public MQ_SYMBOL_INFO GET_MQ_SYMBOL_INFO(String Symbol, int ManagerIndex)
        {
            MQ_SYMBOL_INFO Ret = new MQ_SYMBOL_INFO();
            try
            {
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI m_Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];
                    CIMTConSymbol pSymbolInfo = m_Manager.SymbolCreate();
                    MTRetCode symbol_result = m_Manager.SymbolRequest(Symbol, pSymbolInfo);

                    if (symbol_result == MTRetCode.MT_RET_OK)
                    {

                        Ret.sSymbol = pSymbolInfo.Symbol();
                        Ret.sSpread_Diff = pSymbolInfo.SpreadDiff();
                        Ret.Swap_Long = pSymbolInfo.SwapLong();
                        Ret.Swap_Short = pSymbolInfo.SwapShort();
                        Ret.Tick_Size = pSymbolInfo.TickSize();
                        Ret.Tick_Value = pSymbolInfo.TickValue();
                        Ret.Digit = (int)pSymbolInfo.Digits();
                        Ret.ContractSize = (int)pSymbolInfo.ContractSize();
                    }
                }
            }
            catch (Exception e)
            {
                oLogMsg.logMsg("GET_MQ_SYMBOL_INFO: " + e.Message.ToString(), LogItemSeverity.Error);
            }
            return Ret;
        }
        /// <summary>
        /// Lists every symbol on one manager connection, giving each a numeric id that combines
        /// ManagerIndex with the symbol's position in the list.
        /// </summary>
        public List<MQ_SYMBOL_INFO> GET_MQ_SYMBOL(int ManagerIndex)
        {
            List<MQ_SYMBOL_INFO> Ret = new List<MQ_SYMBOL_INFO>();

            try
            {
                int lenSymb = 0;
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {
                    CIMTManagerAPI m_Manager = (CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    uint total = m_Manager.SymbolTotal();

                    for (uint i = 0; i < total; i++)
                    {
                        CIMTConSymbol pSymbolInfo = m_Manager.SymbolCreate();
                        MTRetCode symbol_next = m_Manager.SymbolNext(i, pSymbolInfo);
                        if (symbol_next == MTRetCode.MT_RET_OK)
                        {
                            // lenSymb counts only symbols read with MT_RET_OK, so ids stay
                            // consecutive even when some SymbolNext calls fail.
                            lenSymb = lenSymb + 1;
                            String str = lenSymb.ToString();
                            // Pads the counter to three digits: 5 becomes "005" and 42 becomes
                            // "042". From 1000 onward it has four digits and no padding is added.
                            if (str.Length == 1) str = "00" + str;
                            if (str.Length == 2) str = "0" + str;

                            // ManagerIndex 2 with the fifth symbol gives "2" + "005", which is the
                            // id 2005. With 1000 symbols the id becomes 21000. If the joined
                            // digits exceed int range, Convert.ToInt32 throws and the catch
                            // returns the symbols gathered so far.
                            String subID = ManagerIndex.ToString() + str;
                            MQ_SYMBOL_INFO x = new MQ_SYMBOL_INFO();
                            x.sSymbol = pSymbolInfo.Symbol();
                            x.sSymblId = Convert.ToInt32(subID);
                            x.sSpread = pSymbolInfo.Spread();
                            x.sSpread_Diff = pSymbolInfo.SpreadDiff();
                            x.Swap_Long = pSymbolInfo.SwapLong();
                            x.Swap_Short = pSymbolInfo.SwapShort();
                            x.Tick_Size = pSymbolInfo.TickSize();
                            x.Tick_Value = pSymbolInfo.TickValue();
                            x.Digit = (int)pSymbolInfo.Digits();
                            x.ContractSize = (int)pSymbolInfo.ContractSize();
                            Ret.Add(x);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures here are logged under the GET_OPENED_BY_USER label, so search the log
                // for that text.
                oLogMsg.logMsg("GET_OPENED_BY_USER: " + e.Message.ToString(), LogItemSeverity.Error);
            }
            return Ret;
        }
    }
}
