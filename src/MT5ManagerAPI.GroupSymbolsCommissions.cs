/*
 * Edits group configurations on the trade server through the m_Admin manager interface: it
 * replaces a group's symbol list and settings, adds, edits or deletes commissions, deletes a whole
 * group, and removes one symbol from a group. Each method creates an empty group object, fills it
 * with GroupGet, changes that local object, and then sends it back with GroupUpdate, or removes
 * the group with GroupDelete. Changes to the local object reach the server only through that final
 * call. Each method returns a Ret_BOOL whose Result starts false and becomes true only after the
 * final server call returns MT_RET_OK. Exceptions are caught and logged through oLogMsg, so a
 * throw also ends in false.
 */
using System;
using System.Collections;
using StructNxLib;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using LoggerNxLib;


namespace MT5ManagerAPI
{
    public partial class MT5ManagerAPI
    {
        /// <summary>
        /// Sets a group's margin and trading options and makes its symbol list match the request.
        /// Symbols not requested are removed, new ones are added and existing ones are updated.
        /// Returns false if the group cannot be read, the list is null or empty, or a symbol or the
        /// update is rejected.
        /// </summary>
        public Ret_BOOL ADD_EDIT_ADM_GROUP_SYMBOLS(MTM_GRP_SYMBOL_ADD symbolAdd)
        {
            // Result stays false on every early return, so callers see false for a missing group,
            // a null or empty list, a refused symbol or a failed update.
            Ret_BOOL oRet = new Ret_BOOL();
            oRet.Result = false;

            try
            {
                CIMTConGroup cgrp = m_Admin.GroupCreate();
                // GroupGet fills the local cgrp object. All later margin, flag and symbol edits
                // change only this object until GroupUpdate near the end of the method.
                MTRetCode res = m_Admin.GroupGet(symbolAdd.Group, cgrp);
                if (res == MTRetCode.MT_RET_OK)
                {
                    // A null list skips everything without logging and returns false. An empty
                    // list logs a count of 0 and also returns false, so the group-level margin
                    // settings below are applied only when at least one symbol is requested.
                    if (symbolAdd.lstSymbols != null)
                    {
                        oLogMsg.logMsg("ADD_EDIT_ADM_GROUP_SYMBOLS: Symbol #" + symbolAdd.lstSymbols.Count.ToString(), LogItemSeverity.Standard);
                        if (symbolAdd.lstSymbols.Count > 0)
                        {

                            // Group-wide margin mode, stop-out mode and margin call and stop-out
                            // levels are copied straight from the request, with no range checks
                            // here.
                            cgrp.MarginMode(symbolAdd.MarginMode);
                            cgrp.MarginSOMode(symbolAdd.SoMode);
                            cgrp.MarginCall(symbolAdd.Margin);
                            cgrp.MarginStopOut(symbolAdd.StopOut);

                            // Each TradeFlags call sets the whole flag value rather than adding to
                            // it, so only the first matching branch is applied, in the same order
                            // and with the same values as ADD_EDIT_ADM_GROUP. When none match, the
                            // group's existing flags stay as they were.
                            if (symbolAdd.WD_CREDIT == ENABLE_DISABLE.Enabled && symbolAdd.CO_NEG_BALANCE == ENABLE_DISABLE.Enabled && symbolAdd.SO_HEDGED == ENABLE_DISABLE.Enabled)
                            {
                                cgrp.TradeFlags(CIMTConGroup.EnTradeFlags.TRADEFLAG_ALL);
                            }

                            else if (symbolAdd.WD_CREDIT == ENABLE_DISABLE.Enabled  && symbolAdd.SO_HEDGED == ENABLE_DISABLE.Enabled)
                            {
                                cgrp.TradeFlags(CIMTConGroup.EnTradeFlags.TRADEFLAG_WITHOUT_TRANSFERS);
                            }

                            else if ( symbolAdd.CO_NEG_BALANCE == ENABLE_DISABLE.Enabled && symbolAdd.SO_HEDGED != ENABLE_DISABLE.Enabled)
                            {
                                cgrp.TradeFlags(CIMTConGroup.EnTradeFlags.TRADEFLAG_NEGBALANCE);
                            }

                            else if (symbolAdd.CO_NEG_BALANCE == ENABLE_DISABLE.Enabled && symbolAdd.SO_HEDGED == ENABLE_DISABLE.Enabled)
                            {
                                cgrp.TradeFlags(CIMTConGroup.EnTradeFlags.TRADEFLAG_NETTING | CIMTConGroup.EnTradeFlags.TRADEFLAG_NEGBALANCE);

                            }

                       
                            // The profit mode is cast to uint before the call, while the free
                            // margin mode is passed as it is.
                            cgrp.MarginFreeMode(symbolAdd.oMarginFreeMode);
                            cgrp.MarginFreeProfitMode((uint)symbolAdd.oMarginFreeModePL);

                            // htSymbols is keyed by symbol path, so a path repeated in the request
                            // keeps only its last entry. For the list [EURUSD(a), GBPUSD,
                            // EURUSD(b)] the table has two keys and EURUSD maps to b. String keys
                            // compare case-sensitively here.
                            Hashtable htSymbols = new Hashtable();

                            for (int i = 0; i < symbolAdd.lstSymbols.Count; i++)
                            {
                                MTM_GRP_SYMBOL_INFO oInf = symbolAdd.lstSymbols[i];
                                if (!htSymbols.Contains(oInf.Symbol))
                                    htSymbols.Add(oInf.Symbol, oInf);
                                else
                                    htSymbols[oInf.Symbol] = oInf;
                                // This logs every entry of the request, including duplicates that
                                // only overwrote an earlier one.
                                oLogMsg.logMsg("ADD_EDIT_ADM_GROUP_SYMBOLS:  Added " + oInf.Symbol, LogItemSeverity.Standard);

                            }


                            // arrRemove collects positions of group symbols that are absent from
                            // the request. htSymbolIndex maps each remaining path to its position
                            // after those removals, which is the index SymbolUpdate needs.
                            ArrayList arrRemove = new ArrayList();
                            Hashtable htSymbolIndex = new Hashtable();




                            // The first pass walks the group's current symbols by position. Any
                            // path not among the requested keys, compared case-sensitively, is
                            // queued for removal in ascending index order.
                            uint l = cgrp.SymbolTotal();
                            for (uint i = 0; i < l; i++)
                            {
                                CIMTConGroupSymbol oGrpSymbol = m_Admin.GroupSymbolCreate();
                                cgrp.SymbolNext(i, oGrpSymbol);
                                string Sym = oGrpSymbol.Path();
                                oLogMsg.logMsg("ADD_EDIT_ADM_GROUP_SYMBOLS:  Added 2 " + Sym, LogItemSeverity.Standard);
                                if (!htSymbols.Contains(Sym))
                                    arrRemove.Add(i);
                            }

                            oLogMsg.logMsg("ADD_EDIT_ADM_GROUP_SYMBOLS: Total Sym " + l.ToString() + ", Remove " + arrRemove.Count.ToString(), LogItemSeverity.Standard);

                            // Removal runs from the highest index down so the earlier indices stay
                            // valid. For group [A,B,C,D] with B and D unwanted, arrRemove is
                            // [1,3]: deleting 3 and then 1 works, while deleting 1 first would
                            // shift D from 3 to 2.
                            for (int i = arrRemove.Count - 1; i >= 0; i--)
                            {
                                // The boxed values were added as uint, so this unbox cast matches
                                // their type.
                                uint j = (uint)arrRemove[i];
                                cgrp.SymbolDelete(j);
                                oLogMsg.logMsg("ADD_EDIT_ADM_GROUP_SYMBOLS: deleted ", LogItemSeverity.Standard);

                            }



                            // The group is scanned again because deletions shifted positions.
                            // After removing B and D from [A,B,C,D], A is at 0 and C is at 1, and
                            // these new positions are what SymbolUpdate receives.
                            l = cgrp.SymbolTotal();
                            for (uint i = 0; i < l; i++)
                            {
                                CIMTConGroupSymbol oGrpSymbol = m_Admin.GroupSymbolCreate();
                                cgrp.SymbolNext(i, oGrpSymbol);
                                string Sym = oGrpSymbol.Path();
                                if (!htSymbolIndex.Contains(Sym))
                                    htSymbolIndex.Add(Sym, i);
                            }




                            // Hashtable enumeration order is not defined, so the order in which
                            // new symbols are added does not follow the request order.
                            foreach (DictionaryEntry d in htSymbols)
                            {
                                // ind stays 0 for a new symbol and is used only when IsUpdate is
                                // true.
                                uint ind = 0;
                                string Sym = (string)d.Key;
                                MTM_GRP_SYMBOL_INFO oInf = (MTM_GRP_SYMBOL_INFO)d.Value;
                                CIMTConGroupSymbol oGrpSymbol = m_Admin.GroupSymbolCreate();
                                bool IsUpdate = false;
                                // SymbolGet decides add versus update. A path the group lacks gets
                                // a fresh object whose only preset field is its path.
                                MTRetCode r = cgrp.SymbolGet(Sym, oGrpSymbol);
                                if (r != MTRetCode.MT_RET_OK)
                                {
                                    oGrpSymbol.Path(Sym);
                                    oLogMsg.logMsg("ADD_EDIT_ADM_GROUP_SYMBOLS: Add " + Sym + " @ " + ind.ToString(), LogItemSeverity.Standard);
                                }
                                else
                                {
                                    // If the found path is not in the index map, ind stays 0.
                                    if (htSymbolIndex.Contains(Sym))
                                        ind = (uint)htSymbolIndex[Sym];
                                    IsUpdate = true;
                                    oLogMsg.logMsg("ADD_EDIT_ADM_GROUP_SYMBOLS: Modify " + r.ToString(), LogItemSeverity.Standard);
                                }



                                // Book depth is fixed at 5 for every symbol, whatever the request
                                // holds.
                                oGrpSymbol.BookDepthLimit(5);
                                oGrpSymbol.ExecMode(oInf.ExecMode);
                                oGrpSymbol.MarginRateInitial(0, oInf.MarginRateInitial);
                                oGrpSymbol.MarginRateLiquidity(oInf.MarginRateLiquidity);
                                oGrpSymbol.MarginHedged(oInf.MarginHedged);
                                oGrpSymbol.MarginInitial(oInf.MarginInitial);
                                oGrpSymbol.MarginMaintenance(oInf.MarginMaintenance);
                                oGrpSymbol.MarginRateCurrency(oInf.MarginRateCurrency);
                                oGrpSymbol.MarginRateInitial(0, oInf.MarginRateInitial);
                                oGrpSymbol.FreezeLevel(oInf.FreezeLevel);
                                oGrpSymbol.SpreadDiff(oInf.SpreadDiff);
                                oGrpSymbol.SpreadDiffBalance(oInf.SpreadDiffBal);
                                oGrpSymbol.TradeMode(oInf.TradeMode);

                                oGrpSymbol.MarginLimit(oInf.MarginLmt);
                                // Volume values are cast to ulong and passed through without any
                                // scaling in this method.
                                oGrpSymbol.VolumeLimit((ulong)oInf.VolLimit);
                                oGrpSymbol.VolumeMax((ulong)oInf.VolMax);
                                oGrpSymbol.VolumeMin((ulong)oInf.VolMin);
                                oGrpSymbol.VolumeStep((ulong)oInf.VolStep);
                                oGrpSymbol.SwapMode(oInf.SwapMode);
                                oGrpSymbol.SwapLong(oInf.Swap_Long);
                                oGrpSymbol.SwapShort(oInf.Swap_Short);
                                oGrpSymbol.SwapRateMonday(oInf.Swap_Monday);
                                oGrpSymbol.SwapRateTuesday(oInf.Swap_Tuesday);
                                oGrpSymbol.SwapRateWednesday(oInf.Swap_Wednesday);
                                oGrpSymbol.SwapRateThursday(oInf.Swap_Thursday);
                                oGrpSymbol.SwapRateFriday(oInf.Swap_Friday);
                                oGrpSymbol.SwapRateSunday(oInf.Swap_Sunday);
                                oGrpSymbol.SwapRateSaturday(oInf.Swap_Saturday);

                                oGrpSymbol.StopsLevel(oInf.StopsLevel);

                                oGrpSymbol.PermissionsFlags();
                                // These calls take no request values, so these four settings do
                                // not depend on the request.
                                oGrpSymbol.REFlagsDefault();
                                oGrpSymbol.RETimeoutDefault();
                                oGrpSymbol.Swap3DayDefault();
                                oGrpSymbol.SwapYearDaysDefault();



                                // Each flag set is built by adding the listed enum values, which
                                // matches a bitwise OR only when each distinct bit appears once.
                                // [1,2] gives 3, but a repeated [2,2] gives 4. An empty list gives
                                // 0.
                                int iFlags = 0;

                                for (int i = 0; i < oInf.fillFlag.Count; i++)
                                {
                                    int fill = (int)oInf.fillFlag[i];
                                    iFlags = iFlags + fill;

                                }


                                // The summed int is cast to the filling-flags enum without
                                // checking that it holds only defined bits.
                                oGrpSymbol.FillFlags((CIMTConSymbol.EnFillingFlags)iFlags);

                                iFlags = 0;

                                for (int i = 0; i < oInf.expireFlags.Count; i++)
                                {
                                    int exp1 = (int)oInf.expireFlags[i];
                                    iFlags = iFlags + exp1;

                                }



                                // Expiration flags are built the same way, from a zero total.
                                oGrpSymbol.ExpirFlags((CIMTConSymbol.EnExpirationFlags)iFlags);

                                iFlags = 0;
                                for (int i = 0; i < oInf.ordFlag.Count; i++)
                                {
                                    int ord = (int)oInf.ordFlag[i];
                                    iFlags = iFlags + ord;

                                }

                                // Order flags complete the three flag sets. Each set was reset to
                                // 0 before its own loop, so no set carries bits into the next.
                                oGrpSymbol.OrderFlags((CIMTConSymbol.EnOrderFlags)iFlags);

                                // The eight initial margin rates are written by index in a fixed
                                // order: market buy and sell, limit, stop (ST), then stop-limit (SL).
                                // These values replace the single rate written to index 0 earlier.
                                oGrpSymbol.MarginRateInitial(0, oInf.INITIAL_MK_B);
                                oGrpSymbol.MarginRateInitial(1, oInf.INITIAL_MK_S);
                                oGrpSymbol.MarginRateInitial(2, oInf.INITIAL_LM_B);
                                oGrpSymbol.MarginRateInitial(3, oInf.INITIAL_LM_S);
                                oGrpSymbol.MarginRateInitial(6, oInf.INITIAL_SL_B);
                                oGrpSymbol.MarginRateInitial(7, oInf.INITIAL_SL_S);
                                oGrpSymbol.MarginRateInitial(4, oInf.INITIAL_ST_B);
                                oGrpSymbol.MarginRateInitial(5, oInf.INITIAL_ST_S);

                                // Maintenance rates use the same index order as the initial rates
                                // above: market, limit, then stop-limit at 6 and 7 before stop at
                                // 4 and 5.
                                oGrpSymbol.MarginRateMaintenance(0, oInf.MAINTAIN_MK_B);
                                oGrpSymbol.MarginRateMaintenance(1, oInf.MAINTAIN_MK_S);
                                oGrpSymbol.MarginRateMaintenance(2, oInf.MAINTAIN_LM_B);
                                oGrpSymbol.MarginRateMaintenance(3, oInf.MAINTAIN_LM_S);
                                oGrpSymbol.MarginRateMaintenance(6, oInf.MAINTAIN_SL_B);
                                oGrpSymbol.MarginRateMaintenance(7, oInf.MAINTAIN_SL_S);
                                oGrpSymbol.MarginRateMaintenance(4, oInf.MAINTAIN_ST_B);
                                oGrpSymbol.MarginRateMaintenance(5, oInf.MAINTAIN_ST_S);

                                // These override the liquidity and currency rates set earlier from
                                // MarginRateLiquidity and MarginRateCurrency, so the Liquidity_M
                                // and Currency_M values are the ones sent.
                                oGrpSymbol.MarginRateLiquidity(oInf.Liquidity_M);
                                oGrpSymbol.MarginRateCurrency(oInf.Currency_M);







                                MTRetCode oret = MTRetCode.MT_RET_OK;

                                // New symbols are appended with SymbolAdd. Existing ones are
                                // replaced in place at the position recorded after the deletions.
                                if (IsUpdate == false)
                                    oret = cgrp.SymbolAdd(oGrpSymbol);
                                else
                                    oret = cgrp.SymbolUpdate(ind, oGrpSymbol);

                                // A symbol the server refuses ends the call with false before the
                                // group update, so nothing of the request is saved.
                                if (oret != MTRetCode.MT_RET_OK)
                                {
                                    oLogMsg.logMsg("Failed to configure group symbol " + oret.ToString(), LogItemSeverity.Error);
                                    return oRet;
                                }
                                else
                                    oLogMsg.logMsg("Configured group symbol " + Sym, LogItemSeverity.Standard);


                            }

                            // This single call sends the group margin settings, removals,
                            // additions and updates together. If it fails, Result stays false and
                            // the server keeps its earlier group.
                            MTRetCode update = m_Admin.GroupUpdate(cgrp);
                            if (update == MTRetCode.MT_RET_OK)
                            {
                                oLogMsg.logMsg("Group Updated successfully ", LogItemSeverity.Standard);
                                oRet.Result = true;

                            }
                            else
                            {
                                oLogMsg.logMsg("Failed to update group #" + update.ToString(), LogItemSeverity.Error);

                            }

                        }
                    }

                }
                else
                    oLogMsg.logMsg("Failed to get group #" + symbolAdd.Group.ToString(), LogItemSeverity.Error);

            }
            catch (Exception ex)
            {
                // Any exception from the manager calls or the request fields ends here with Result
                // still false.
                oLogMsg.logMsg("ADD_ADM_GROUP_COMMISSION: " + ex.Message.ToString(), LogItemSeverity.Error);
            }




            return oRet;

        }

        /// <summary>
        /// Removes commissions whose name matches oCommGrp.Comm, ignoring case, and then saves the
        /// group. Result is true whenever GroupUpdate succeeds, even if no commission matched. If
        /// GroupGet fails, it returns false without logging.
        /// </summary>
        public Ret_BOOL DEL_ADM_GROUP_COMMISSION(MTM_GRP_COMMISSION_DEL oCommGrp)
        {
            Ret_BOOL oRet = new Ret_BOOL();
            oRet.Result = false;

            try
            {
                CIMTConGroup cgrp = m_Admin.GroupCreate();
                MTRetCode res = m_Admin.GroupGet(oCommGrp.Group, cgrp);
                if (res == MTRetCode.MT_RET_OK)
                {
                    // One commission object is reused and refilled by each CommissionNext call.
                    CIMTConCommission con = m_Admin.GroupCommissionCreate();

                    // The count is taken before deleting, and the downward scan keeps each
                    // remaining index valid.
                    uint l = cgrp.CommissionTotal();

                    // Every commission whose name matches, ignoring case, is deleted by its index
                    // during a scan from the last entry down, so a delete never shifts an entry
                    // that is still to be checked.
                    for (uint i = l; i-- > 0; )
                    {

                        // A failed read is logged and skipped. The scan goes on with the next
                        // lower index.
                        MTRetCode com = cgrp.CommissionNext(i, con);
                        if (com == MTRetCode.MT_RET_OK)
                        {
                            string name = con.Name();
                            // Both names are upper-cased, so "Std" and "STD" match. A null Comm
                            // throws here and the catch returns false.
                            if (name.ToUpper() == oCommGrp.Comm.ToUpper())
                                cgrp.CommissionDelete(i);
                        }
                        else
                        {
                            oLogMsg.logMsg("DEL_ADM_GROUP_COMMISSION: Commisssion failed " + com.ToString(), LogItemSeverity.Error);

                        }
                    }


                    // The group is updated even when nothing was deleted.
                    MTRetCode update = m_Admin.GroupUpdate(cgrp);
                    if (update == MTRetCode.MT_RET_OK)
                    {
                        oLogMsg.logMsg("Group Updated successfully ", LogItemSeverity.Standard);
                        oRet.Result = true;

                    }
                    else
                    {
                        oLogMsg.logMsg("Failed to update group #" + update.ToString(), LogItemSeverity.Error);

                    }

                }
              



            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("DEL_ADM_GROUP_COMMISSION: " + ex.Message.ToString(), LogItemSeverity.Error);
            }




            return oRet;
        }



        /// <summary>
        /// Edit_Add 1 builds a new commission with name, description and symbol path, then adds it.
        /// Edit_Add 2 loads the existing commission by name and updates it. Any other value leaves
        /// Up false, so it logs a failure and returns false. Both modes then replace all tiers with
        /// the requested ones before GroupUpdate.
        /// </summary>
        public Ret_BOOL ADD_EDIT_ADM_GROUP_COMMISSION(MTM_GRP_COMMISSION_ADD grpAdd)
        {
            Ret_BOOL oRet = new Ret_BOOL();
            oRet.Result = false;

            try
            {

                // This reads lstCommTier.Count before anything else, so a null oGrpComm or tier
                // list throws and the catch returns false.
                oLogMsg.logMsg("ADD_ADM_GROUP_COMMISSION: 1 " + grpAdd.oGrpComm.lstCommTier.Count.ToString() + " " + grpAdd.Group, LogItemSeverity.Error);
                CIMTConGroup cgrp = m_Admin.GroupCreate();
                MTRetCode res = m_Admin.GroupGet(grpAdd.Group, cgrp);
                if (res == MTRetCode.MT_RET_OK)
                {
                    CIMTConCommission con = m_Admin.GroupCommissionCreate();

                    bool Up = false;
                    // In edit mode the loop only logs each commission name. The actual lookup is
                    // the CommissionGet call after it.
                    if (grpAdd.Edit_Add == 2)
                    {
                        uint l = cgrp.CommissionTotal();

                        oLogMsg.logMsg("ADD_ADM_GROUP_COMMISSION: Commission total " + l.ToString(), LogItemSeverity.Error);
                        for (uint i = 0; i < l; i++)
                        {

                            MTRetCode com = cgrp.CommissionNext(i, con);
                            if (com == MTRetCode.MT_RET_OK)
                            {
                                string name = con.Name();
                                oLogMsg.logMsg("ADD_ADM_GROUP_COMMISSION: Commname " + name, LogItemSeverity.Error);
                            }
                            else {
                                oLogMsg.logMsg("ADD_ADM_GROUP_COMMISSION: Commname Failed", LogItemSeverity.Error);
                            }
                        }
                        // CommissionGet fills con with the stored commission, so name, description
                        // and path keep their server values in edit mode. If no commission has
                        // this name, Up stays false and nothing is changed.
                        MTRetCode com1 = cgrp.CommissionGet(grpAdd.oGrpComm.Name, con);
                        if (com1 == MTRetCode.MT_RET_OK)
                            Up = true;

                    }
                    if (grpAdd.Edit_Add == 1)
                    {
                        // In add mode only these three identity fields come from the request
                        // before the shared settings below.
                        con.Name(grpAdd.oGrpComm.Name);
                        con.Description(grpAdd.oGrpComm.Desc);
                        con.Path(grpAdd.oGrpComm.Symbol);
                        Up = true;

                    }

                    oLogMsg.logMsg("ADD_ADM_GROUP_COMMISSION: 2 " + grpAdd.oGrpComm.lstCommTier.Count.ToString(), LogItemSeverity.Error);

                    if (Up == true)
                    {
                        oLogMsg.logMsg("ADD_ADM_GROUP_COMMISSION: 3 " + grpAdd.oGrpComm.lstCommTier.Count.ToString(), LogItemSeverity.Error);
                        // Range, action, profit, entry, turnover currency and commission type are
                        // set from the request in both modes.
                        con.RangeMode(grpAdd.oGrpComm.Range);
                        con.ActionMode(grpAdd.oGrpComm.Mode_Action);
                        con.ProfitMode(grpAdd.oGrpComm.Mode_Profit);
                        con.EntryMode(grpAdd.oGrpComm.Mode_Entry);
                        con.TurnoverCurrency(grpAdd.oGrpComm.TurnoverCurr);
                        con.Mode(grpAdd.oGrpComm.CommType);
                        // Deleting index 0 as many times as there were tiers empties the list,
                        // because each deletion shifts the rest down. With 3 tiers, three
                        // deletions at 0 remove all of them. In edit mode these are the tiers read
                        // from the server.
                        uint l = con.TierTotal();
                        oLogMsg.logMsg("ADD_ADM_GROUP_COMMISSION: 3.1 " + l.ToString(), LogItemSeverity.Error);
                        for (uint i = 0; i < l; i++)
                        {
                            MTRetCode res1 = con.TierDelete(0);
                            if (res1 == MTRetCode.MT_RET_OK)
                                oLogMsg.logMsg("ADD_ADM_GROUP_COMMISSION: Tier deleted " + i.ToString(), LogItemSeverity.Error);
                            else
                                oLogMsg.logMsg("ADD_ADM_GROUP_COMMISSION: 3.1.1 " + i.ToString() + "," + res1.ToString(), LogItemSeverity.Error);

                        }

                        oLogMsg.logMsg("ADD_ADM_GROUP_COMMISSION: Commision req " + grpAdd.oGrpComm.lstCommTier.Count.ToString(), LogItemSeverity.Error);
                      

                        // Requested tiers are appended in list order, each in a fresh tier object.
                        // A tier that TierAdd refuses is left out without a log entry, and the
                        // loop goes on.
                        for (int i = 0; i < grpAdd.oGrpComm.lstCommTier.Count; i++)
                        {
                            CIMTConCommTier oTier = m_Admin.GroupTierCreate();
                            MTM_GRP_COMM_TIER oCommTier = grpAdd.oGrpComm.lstCommTier[i];

                            oTier.RangeFrom(oCommTier.From);
                            oTier.RangeTo(oCommTier.To);
                            oTier.Maximal(oCommTier.Max);
                            oTier.Minimal(oCommTier.Min);
                            oTier.Value(oCommTier.Commisison);
                            oTier.Mode(oCommTier.Mode);
                            oTier.Type(oCommTier.Type);
                            oTier.Currency(oCommTier.Currency);

                            MTRetCode res2 = con.TierAdd(oTier);

                            if (res2 == MTRetCode.MT_RET_OK)
                                oLogMsg.logMsg("ADD_ADM_GROUP_COMMISSION: Tier added ", LogItemSeverity.Error);


                        }
                        // A commission the server refuses to add or update ends the call with false
                        // before the group update, so nothing is saved.
                        if (grpAdd.Edit_Add == 1)
                        {
                            MTRetCode res3 = cgrp.CommissionAdd(con);
                            if (res3 == MTRetCode.MT_RET_OK)
                            {
                                oLogMsg.logMsg("ADD_ADM_GROUP_COMMISSION: Commission added", LogItemSeverity.Error);
                            }
                            else
                                return oRet;
                        }

                        if (grpAdd.Edit_Add == 2)
                        {


                            // In edit mode the group is searched again for a case-insensitive name
                            // match, and con is written over each matching position with
                            // CommissionUpdate.
                            uint iTotalComm = cgrp.CommissionTotal();
                            for (int i = 0; i < (long)iTotalComm; i++)
                            {

                                CIMTConCommission oComm = m_Admin.GroupCommissionCreate();
                                MTRetCode res3 = cgrp.CommissionNext((uint)i, oComm);
                                if (res3 == MTRetCode.MT_RET_OK)
                                {
                                    string sCommName = oComm.Name().ToUpper();
                                    string sReqName = grpAdd.oGrpComm.Name.ToUpper();

                                    if (sCommName == sReqName)
                                    {

                                        // The update uses the position found in this scan, which
                                        // matches the group object that GroupUpdate will send.
                                        MTRetCode commUpdate = cgrp.CommissionUpdate((uint)i, con);
                                        if (commUpdate == MTRetCode.MT_RET_OK)
                                        {
                                            oLogMsg.logMsg("ADD_ADM_GROUP_COMMISSION: Commission Updated for " + sCommName, LogItemSeverity.Error);
                                        }
                                        else
                                            return oRet;


                                    }
                                }
                            }
                        }


                     


                        // This call saves the added or edited commission with its new tiers.
                        // Before this point, only the local group object has changed.
                        MTRetCode update = m_Admin.GroupUpdate(cgrp);
                        if (update == MTRetCode.MT_RET_OK)
                        {
                            oLogMsg.logMsg("Group Updated successfully ", LogItemSeverity.Standard);
                            oRet.Result = true;

                        }
                        else
                        {
                            oLogMsg.logMsg("Failed to update group #" + update.ToString(), LogItemSeverity.Error);

                        }

                    }
                    else
                        oLogMsg.logMsg("Failed to update group 11 #", LogItemSeverity.Error);

                }
                else
                    oLogMsg.logMsg("Failed to update group 13333 ", LogItemSeverity.Error);



            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("ADD_ADM_GROUP_COMMISSION: " + ex.Message.ToString(), LogItemSeverity.Error);
            }



            return oRet;

        }

        /// <summary>
        /// Deletes the whole group, but only when it can be read first. The result is true only
        /// when GroupDelete succeeds.
        /// </summary>
        public Ret_BOOL DEL_ADM_GROUP(string Group)
        {
            Ret_BOOL oRet = new Ret_BOOL();
            oRet.Result = false;
            try
            {

                CIMTConGroup cgrp = m_Admin.GroupCreate();
                // GroupGet serves only as an existence check. If it fails, nothing is logged and
                // the result is false.
                MTRetCode res = m_Admin.GroupGet(Group, cgrp);
                if (res == MTRetCode.MT_RET_OK)
                {
                    // GroupDelete works by name, so the object filled above is not used for the
                    // deletion.
                    if (m_Admin.GroupDelete(Group) == MTRetCode.MT_RET_OK)
                        oRet.Result = true;
                }
                }
                catch (Exception ex)
            {
                oLogMsg.logMsg("DEL_ADM_GROUPS: " + ex.Message.ToString(), LogItemSeverity.Error);
            }

            return oRet;


        }


        /// <summary>
        /// Removes from the group each symbol whose path equals Security exactly, case-sensitively,
        /// and saves the group right after each removal. Result becomes true when any of those
        /// saves succeeds, and MSG_USER then carries a success message. ManagerIndex is not read
        /// here.
        /// </summary>
        public Ret_BOOL DEL_ADM_GROUPS(string Group, string Security, int ManagerIndex)
        {
            Ret_BOOL oRet = new Ret_BOOL();
            oRet.Result = false;
            try
            {
                CIMTConGroup cgrp = m_Admin.GroupCreate();
                MTRetCode res = m_Admin.GroupGet(Group, cgrp);
                if (res == MTRetCode.MT_RET_OK)
                {
                    // The symbol count is read once, before any deletion.
                    uint tol = cgrp.SymbolTotal();
                    for (uint i = 0; i < tol; i++)
                    {
                        CIMTConGroupSymbol oGrpSymbol = m_Admin.GroupSymbolCreate();
                        // A symbol that cannot be read is skipped without logging.
                        MTRetCode r = cgrp.SymbolNext(i, oGrpSymbol);
                        if (r == MTRetCode.MT_RET_OK)
                        {
                            string path = oGrpSymbol.Path();

                            if (Security == path)
                            {
                                cgrp.SymbolDelete(i);
                                // The group is sent to the server immediately after the deletion,
                                // not once after the loop.
                                MTRetCode update = m_Admin.GroupUpdate(cgrp);
                                if (update == MTRetCode.MT_RET_OK)
                                {
                                    oRet.Result = true;
                                    oRet.MSG_USER = "Symbol deleted from group successfully ";

                                }

                            }
                        }
                       
                    }

                }
                else
                {

                    // Only the GroupGet return code is logged, and Result stays false.
                    oLogMsg.logMsg("DEL_ADM_GROUPS: " + res.ToString(), LogItemSeverity.Error);

                }

            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("DEL_ADM_GROUPS: " + ex.Message.ToString(), LogItemSeverity.Error);
            }



            return oRet;
        }



    }
}
