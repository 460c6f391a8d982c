/*
 * Builds an MT5 group configuration from the stored group named by GroupRef and saves it. It loads
 * that group through the manager admin interface and renames the loaded copy to Group. It then
 * sets margin and trade-flag settings, replaces the whole symbol list with the request's symbols,
 * and writes everything back with one GroupUpdate. A missing GroupRef, a null or empty symbol
 * list, a rejected symbol or any exception leaves Result false. Nothing is sent to the server
 * before that final GroupUpdate.
 */
using System;
using StructNxLib;
using StructNxLib.Common;
using System.Collections;
using System.Linq;

using LoggerNxLib;

using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;

namespace MT5ManagerAPI
{
    partial class MT5ManagerAPI
    {
        public Ret_BOOL ADD_EDIT_ADM_GROUP(MTM_GRP_ADD oGrpAdd)
        {
            Ret_BOOL oRet = new Ret_BOOL();
            // Result starts false, and every early exit, including the catch block, returns it
            // unchanged.
            oRet.Result = false;
            try
            {
                oLogMsg.logMsg("ADD_EDIT_ADM_GROUP - Ref: "
                    + oGrpAdd.GroupRef + "," + oGrpAdd.Group, LogItemSeverity.Debug);

                // GroupCreate gives an empty config object that GroupGet fills in place with the
                // settings stored under GroupRef. Any other return code skips the rest and returns
                // false without a log entry.
                CIMTConGroup lGroup = m_Admin.GroupCreate();

                MTRetCode retcode = m_Admin.GroupGet(oGrpAdd.GroupRef, lGroup);
                if (retcode == MTRetCode.MT_RET_OK)
                {
                    // The rename is made before the symbol checks, but a null or empty lstSymbols
                    // skips everything below, including GroupUpdate, so a rename alone is never
                    // saved.
                    lGroup.Group(oGrpAdd.Group);

                    if (oGrpAdd.lstSymbols != null)
                    {
                        if (oGrpAdd.lstSymbols.Count > 0)
                        {
                            // Margin modes and levels are copied straight from the request; no
                            // range checks are made here.
                            lGroup.MarginMode(oGrpAdd.MarginMode);
                            lGroup.MarginSOMode(oGrpAdd.SoMode);
                            lGroup.MarginCall(oGrpAdd.Margin);
                            lGroup.MarginStopOut(oGrpAdd.StopOut);

                            // The branches are tested in order and only the first match applies.
                            // WD_CREDIT with CO_NEG_BALANCE but without SO_HEDGED reaches the
                            // third branch, so it gets 87 with no credit-withdrawal flag.
                            // WD_CREDIT alone, SO_HEDGED alone, or none enabled match no branch,
                            // so the flags loaded from GroupRef are kept.
                            if (oGrpAdd.WD_CREDIT == ENABLE_DISABLE.ENABLE && oGrpAdd.CO_NEG_BALANCE == ENABLE_DISABLE.ENABLE && oGrpAdd.SO_HEDGED == ENABLE_DISABLE.ENABLE)
                            {
                                // Hedge positions + Compensate negative balance + Withdraw credit
                                lGroup.TradeFlags((CIMTConGroup.EnTradeFlags)2263L);
                            }
                            else if (oGrpAdd.WD_CREDIT == ENABLE_DISABLE.ENABLE && oGrpAdd.SO_HEDGED == ENABLE_DISABLE.ENABLE)
                            {
                                // Hedge positions + Withdraw credit
                                lGroup.TradeFlags((CIMTConGroup.EnTradeFlags)2199L);
                            }
                            else if (oGrpAdd.CO_NEG_BALANCE == ENABLE_DISABLE.ENABLE && oGrpAdd.SO_HEDGED != ENABLE_DISABLE.ENABLE)
                            {
                                // Compensate negative balance
                                lGroup.TradeFlags((CIMTConGroup.EnTradeFlags)87L);
                            }
                            else if (oGrpAdd.CO_NEG_BALANCE == ENABLE_DISABLE.ENABLE && oGrpAdd.SO_HEDGED == ENABLE_DISABLE.ENABLE)
                            {
                                // Hedge positions + Compensate negative balance
                                lGroup.TradeFlags((CIMTConGroup.EnTradeFlags)215L);
                            }

                            lGroup.MarginFreeMode(oGrpAdd.oMarginFreeMode);
                            lGroup.MarginFreeProfitMode((uint)oGrpAdd.oMarginFreeModePL);

                            //logic to remove duplication
                            Hashtable hShortList = new Hashtable();
                            // Entries are keyed by Symbol, so a later entry replaces an earlier
                            // one with the same text. For [A, B, A'] the table holds two entries,
                            // and A carries the settings of A'. Keys compare case-sensitively, and
                            // a null Symbol makes Hashtable throw, which the catch turns into
                            // false.
                            for (int x = 0; x < oGrpAdd.lstSymbols.Count; x++)
                            {
                                MTM_GRP_SYMBOL_INFO oSymbol = oGrpAdd.lstSymbols[x];
                                oLogMsg.logMsg("ADD_EDIT_ADM_GROUP: " + oSymbol.Symbol, LogItemSeverity.Debug);
                                if (!hShortList.Contains(oSymbol.Symbol))
                                    hShortList.Add(oSymbol.Symbol, oSymbol);
                                else
                                    hShortList[oSymbol.Symbol] = oSymbol;
                            }
                            // SymbolClear drops every entry inherited from GroupRef, so the saved
                            // group holds only the request's symbols. tot is read after the clear
                            // and is logged beside the request count, which still includes
                            // duplicates.
                            lGroup.SymbolClear();
                            uint tot = lGroup.SymbolTotal();
                            oLogMsg.logMsg("ADD_EDIT_ADM_GROUP: Total Symbol " + tot.ToString() + " arr " + oGrpAdd.lstSymbols.Count.ToString(), LogItemSeverity.Debug);
                            // Hashtable enumeration order is unspecified, so symbols are added in
                            // an order that need not follow lstSymbols.
                            foreach (DictionaryEntry item in hShortList)
                            {
                                string sSymbol = (string)item.Key;
                                MTM_GRP_SYMBOL_INFO oSymbol = (MTM_GRP_SYMBOL_INFO)item.Value;
                                // Each symbol gets a new config object, so no setting carries over
                                // from the previous symbol.
                                CIMTConGroupSymbol oGrpSymbol = m_Admin.GroupSymbolCreate();
                                oLogMsg.logMsg("ADD_EDIT_ADM_GROUP " + sSymbol, LogItemSeverity.Debug);
                                oGrpSymbol.Path(sSymbol);
                                // Book depth is fixed at 5 for every symbol, whatever the request
                                // holds.
                                oGrpSymbol.BookDepthLimit(5);
                                oGrpSymbol.ExecMode(oSymbol.ExecMode);
                                oGrpSymbol.MarginHedged((double)oSymbol.MarginHedged);
                                // Index 0 is the slot that ADD_EDIT_MGR_GRP_SYMBOL_MARGIN_RATE
                                // fills from INITIAL_MK_B; no other initial-rate index is set in
                                // this method.
                                oGrpSymbol.MarginRateInitial(0, oSymbol.MarginRateInitial); //Initial margin rate
                                oGrpSymbol.MarginRateLiquidity((double)oSymbol.MarginRateLiquidity); //Liquidity margin rate
                                oGrpSymbol.MarginInitial((double)oSymbol.MarginInitial); //Initial margin
                                oGrpSymbol.MarginMaintenance((double)oSymbol.MarginMaintenance); //Maintenance margin
                                oGrpSymbol.MarginRateCurrency((double)oSymbol.MarginRateCurrency);//Currency margin rate
                                oGrpSymbol.MarginRateInitial(0, oSymbol.MarginRateInitial);//Buy initial margin rate
                                oGrpSymbol.FreezeLevel(oSymbol.FreezeLevel); //freeze level
                                oGrpSymbol.SpreadDiff(oSymbol.SpreadDiff); //Spread
                                oGrpSymbol.SpreadDiffBalance(oSymbol.SpreadDiffBal); //Spread balance
                                oGrpSymbol.TradeMode(oSymbol.TradeMode);
                                oGrpSymbol.MarginLimit((double)oSymbol.MarginLmt); //Margin limit
                                oGrpSymbol.VolumeLimit((ulong)oSymbol.VolLimit);
                                oGrpSymbol.VolumeMax((ulong)oSymbol.VolMax);
                                oGrpSymbol.VolumeMin((ulong)oSymbol.VolMin); //Minimal order volume
                                oGrpSymbol.VolumeStep((ulong)oSymbol.VolStep);
                                oGrpSymbol.SwapMode(oSymbol.SwapMode);
                                oGrpSymbol.SwapLong(oSymbol.Swap_Long); //Swap for buy position
                                oGrpSymbol.SwapShort(oSymbol.Swap_Short); //Swap for sell position
                                oGrpSymbol.SwapRateMonday(oSymbol.Swap_Monday); //Monday
                                oGrpSymbol.SwapRateTuesday(oSymbol.Swap_Tuesday); //Tuesday
                                oGrpSymbol.SwapRateWednesday(oSymbol.Swap_Wednesday); //Wednesday
                                oGrpSymbol.SwapRateThursday(oSymbol.Swap_Thursday); //Thursday
                                oGrpSymbol.SwapRateFriday(oSymbol.Swap_Friday); //Friday
                                oGrpSymbol.SwapRateSunday(oSymbol.Swap_Sunday); //Sunday
                                oGrpSymbol.SwapRateSaturday(oSymbol.Swap_Saturday); //Saturday
                                oGrpSymbol.StopsLevel(oSymbol.StopsLevel);
                                oGrpSymbol.PermissionsFlags();
                                oGrpSymbol.REFlagsDefault();
                                oGrpSymbol.RETimeoutDefault();

                                oGrpSymbol.Swap3DayDefault();
                                oGrpSymbol.SwapYearDaysDefault();
                                // The listed fill flags are summed. This equals their bitwise OR
                                // only while each value is a distinct bit: 1 and 2 give 3. An
                                // empty list gives 0.
                                int fill = 0;
                                for (int i = 0; i < oSymbol.fillFlag.Count; i++)
                                {
                                    int fillFlags = (int)oSymbol.fillFlag[i];
                                    fill += fillFlags;
                                }
                                oGrpSymbol.FillFlags((CIMTConSymbol.EnFillingFlags)fill);
                                // Expiration flags, and order flags below, are combined the same
                                // way.
                                int flag = 0;
                                for (int i = 0; i < oSymbol.expireFlags.Count; i++)
                                {
                                    int expireFlag = (int)oSymbol.expireFlags[i];
                                    flag += expireFlag;
                                }
                                oGrpSymbol.ExpirFlags((CIMTConSymbol.EnExpirationFlags)flag);
                                int order = 0;
                                for (int i = 0; i < oSymbol.ordFlag.Count; i++)
                                {
                                    int ordflag = (int)oSymbol.ordFlag[i];
                                    order += ordflag;
                                }
                                oGrpSymbol.OrderFlags((CIMTConSymbol.EnOrderFlags)order);
                                // A failed SymbolAdd ends the call with false before the group
                                // update, so the group is not written without that symbol.
                                MTRetCode add = lGroup.SymbolAdd(oGrpSymbol);
                                if (add == MTRetCode.MT_RET_OK)
                                    oLogMsg.logMsg("Group Symbol added successfully " + sSymbol, LogItemSeverity.Debug);
                                else
                                {
                                    oLogMsg.logMsg("Group Symbol Failed to symbol " + sSymbol, LogItemSeverity.Debug);
                                    return oRet;
                                }
                            }
                            // One GroupUpdate writes the new name, the margin and trade settings
                            // and the new symbol list together. A failed update is logged with its
                            // return code, and Result stays false.
                            MTRetCode update = m_Admin.GroupUpdate(lGroup);
                            if (update == MTRetCode.MT_RET_OK)
                            {
                                oLogMsg.logMsg("Group Updated successfully ", LogItemSeverity.Debug);
                                oRet.Result = true;
                            }
                            else
                            {
                                oLogMsg.logMsg("Failed to update group #" + update.ToString(), LogItemSeverity.Exception);
                            }
                        }

                    }


                }
            }
            catch (Exception ex)
            {
                // Exceptions here are logged and leave Result false. Examples are a null oGrpAdd
                // at the first log call, or a null fillFlag, expireFlags or ordFlag list.
                oLogMsg.logMsg("ADD_EDIT_ADM_GROUP: " + ex.Message.ToString(), LogItemSeverity.Exception);
            }
            return oRet;
        }
    }
}
