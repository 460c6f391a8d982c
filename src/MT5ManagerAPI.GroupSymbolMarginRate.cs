/*
 * Sets the currency, liquidity, maintenance and initial margin rates of one symbol entry in a
 * group. It loads the group, walks its symbol entries by index and compares each path with Symbol,
 * ignoring case. On a match it fills in the rates, puts the entry back at the same index with
 * SymbolUpdate, and saves the group with GroupUpdate. It returns true at the first success; if no
 * entry matches, it returns false with nothing logged.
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
        public Ret_BOOL ADD_EDIT_MGR_GRP_SYMBOL_MARGIN_RATE(MTM_GRP_SYMBOL_MARGIN_RATE oMarginRate)
        {
            Ret_BOOL oRet = new Ret_BOOL();
            oRet.Result = false;
            try
            {
                CIMTConGroup oGroup = m_Admin.GroupCreate();
                MTRetCode ret = m_Admin.GroupGet(oMarginRate.Group, oGroup);
                if (ret == MTRetCode.MT_RET_OK)
                {
                    // Indices run from 0 to SymbolTotal()-1. A group with no symbols skips the
                    // loop and returns false.
                    uint total = oGroup.SymbolTotal();
                    for (uint i = 0; i < total; i++)
                    {
                        CIMTConGroupSymbol cSymbol = m_Admin.GroupSymbolCreate();
                        MTRetCode result = oGroup.SymbolNext(i, cSymbol);
                        string sPath = cSymbol.Path();
                        // The comparison is plain string equality after ToUpper, so an entry
                        // stored as a path pattern matches only if Symbol carries the same text. A
                        // null Symbol throws and ends in the catch.
                        if (sPath.ToUpper() == oMarginRate.Symbol.ToUpper())
                        {
                            cSymbol.MarginRateCurrency(oMarginRate.Currency_M);
                            cSymbol.MarginRateLiquidity(oMarginRate.Liquidity_M);
                            // Indices 0 to 7 take the request fields in the order MK_B, MK_S,
                            // LM_B, LM_S, ST_B, ST_S, SL_B, SL_S, both for the maintenance rates
                            // here and for the initial rates below.
                            cSymbol.MarginRateMaintenance(0, oMarginRate.MAINTAIN_MK_B);
                            cSymbol.MarginRateMaintenance(1, oMarginRate.MAINTAIN_MK_S);
                            cSymbol.MarginRateMaintenance(2, oMarginRate.MAINTAIN_LM_B);
                            cSymbol.MarginRateMaintenance(3, oMarginRate.MAINTAIN_LM_S);
                            cSymbol.MarginRateMaintenance(4, oMarginRate.MAINTAIN_ST_B);
                            cSymbol.MarginRateMaintenance(5, oMarginRate.MAINTAIN_ST_S);
                            cSymbol.MarginRateMaintenance(6, oMarginRate.MAINTAIN_SL_B);
                            cSymbol.MarginRateMaintenance(7, oMarginRate.MAINTAIN_SL_S);
                            cSymbol.MarginRateInitial(0, oMarginRate.INITIAL_MK_B);
                            cSymbol.MarginRateInitial(1, oMarginRate.INITIAL_MK_S);
                            cSymbol.MarginRateInitial(2, oMarginRate.INITIAL_LM_B);
                            cSymbol.MarginRateInitial(3, oMarginRate.INITIAL_LM_S);
                            cSymbol.MarginRateInitial(4, oMarginRate.INITIAL_ST_B);
                            cSymbol.MarginRateInitial(5, oMarginRate.INITIAL_ST_S);
                            cSymbol.MarginRateInitial(6, oMarginRate.INITIAL_SL_B);
                            cSymbol.MarginRateInitial(7, oMarginRate.INITIAL_SL_S);

                            // SymbolUpdate changes only the local group object, and GroupUpdate
                            // then writes it. If either step fails, the loop goes on, so only
                            // another entry with the same path could still succeed.
                            MTRetCode pRetcode = oGroup.SymbolUpdate(i, cSymbol);
                            if (pRetcode == MTRetCode.MT_RET_OK)
                            {
                                MTRetCode updateRet = m_Admin.GroupUpdate(oGroup);
                                if (updateRet == MTRetCode.MT_RET_OK)
                                {
                                    oLogMsg.logMsg("Group symbol spread updated successfully ", LogItemSeverity.Debug);
                                    oRet.Result = true;
                                    return oRet;
                                }
                                else
                                {
                                    oLogMsg.logMsg("Failed to update group #" + updateRet.ToString(), LogItemSeverity.Exception);
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("ADD_ADM_GROUP_COMMISSION: " + ex.Message.ToString(), LogItemSeverity.Exception);
            }
            return oRet;
        }


    }
}
