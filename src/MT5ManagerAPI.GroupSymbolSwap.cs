/*
 * Rewrites the swap settings of one symbol entry in a group: the mode, long and short swaps, a
 * rate for each weekday and the days-in-year value. It loads the group and finds the entry whose
 * path equals Symbol, ignoring case. It applies the values, writes the entry back at the same
 * index and saves the group with GroupUpdate. It returns true at the first success, and false if
 * nothing matches or any step fails.
 */
using System;
using StructNxLib;
using StructNxLib.Common;

using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;


namespace MT5ManagerAPI
{
    partial class MT5ManagerAPI
    {
        public Ret_BOOL ADD_EDIT_MGR_GRP_SYMBOL_SWAP(MGR_GRP_SYMBOL_SWAP oGrpSymbolSwap)
        {
            Ret_BOOL oRet = new Ret_BOOL();
            oRet.Result = false;
            try
            {
                CIMTConGroup oGroup = m_Admin.GroupCreate();
                MTRetCode ret = m_Admin.GroupGet(oGrpSymbolSwap.Grp, oGroup);
                if (ret == MTRetCode.MT_RET_OK)
                {
                    // A group with no symbols, or no matching path, gives false with nothing
                    // logged.
                    uint total = oGroup.SymbolTotal();
                    for (uint i = 0; i < total; i++)
                    {
                        CIMTConGroupSymbol cSymbol = m_Admin.GroupSymbolCreate();
                        MTRetCode result = oGroup.SymbolNext(i, cSymbol);
                        string sPath = cSymbol.Path();
                        if (sPath.ToUpper() == oGrpSymbolSwap.Symbol.ToUpper())
                        {
                            // The mode is passed through as given. The triple-swap day is not set
                            // here, so the entry keeps its stored value.
                            CIMTConSymbol.EnSwapMode enMode = oGrpSymbolSwap.oMode;

                            cSymbol.SwapMode(enMode);
                            cSymbol.SwapRateFriday(oGrpSymbolSwap.Friday_M);
                            cSymbol.SwapRateSaturday(oGrpSymbolSwap.Saturday_M);
                            cSymbol.SwapRateSunday(oGrpSymbolSwap.Sunday_M);
                            cSymbol.SwapRateMonday(oGrpSymbolSwap.Monday_M);
                            cSymbol.SwapRateTuesday(oGrpSymbolSwap.Tuesday_M);
                            cSymbol.SwapRateWednesday(oGrpSymbolSwap.Wednesday_M);
                            cSymbol.SwapRateThursday(oGrpSymbolSwap.Thursday_M);
                            cSymbol.SwapShort(oGrpSymbolSwap.Swap_SHORT_Pos);
                            cSymbol.SwapLong(oGrpSymbolSwap.Swap_LONG_Pos);


                            // DayinYr goes straight to SwapYearDays; this method enforces no range
                            // on it.
                            cSymbol.SwapYearDays(oGrpSymbolSwap.DayinYr);
                            // SymbolUpdate at index i replaces the entry read by SymbolNext(i).
                            // The success log shows the stored path, not the request's spelling.
                            MTRetCode pRetcode = oGroup.SymbolUpdate(i, cSymbol);
                            if (pRetcode == MTRetCode.MT_RET_OK)
                            {
                                MTRetCode update = m_Admin.GroupUpdate(oGroup);
                                if (update == MTRetCode.MT_RET_OK)
                                {
                                    oLogMsg.logMsg("ADD_EDIT_MGR_GRP_SYMBOL_SWAP: Group swap updated successfully " + sPath, LogItemSeverity.Debug);
                                    oRet.Result = true;
                                    return oRet;
                                }
                                else
                                {
                                    oLogMsg.logMsg("Failed to update group #" + update.ToString(), LogItemSeverity.Exception);
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as a null Symbol at the comparison, are logged and leave Result
                // false.
                oLogMsg.logMsg("ADD_ADM_GROUP_COMMISSION: " + ex.Message.ToString(), LogItemSeverity.Exception);
            }
            return oRet;
        }


    }
}
