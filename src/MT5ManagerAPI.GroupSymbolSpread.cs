/*
 * Changes the spread difference, spread balance, and hedged, initial and maintenance margins of
 * one symbol entry in a group. It loads the group and finds the entry whose path equals Symbol,
 * ignoring case. It then writes the entry back at its index and saves the group with GroupUpdate.
 * Result is true only when both updates succeed; no match or a failed GroupGet returns false.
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
        public Ret_BOOL ADD_EDIT_MGR_GRP_SYMBOL_SPREAD(MTM_GRP_SYMBOL_SPREAD oSpred)
        {
            Ret_BOOL oRet = new Ret_BOOL();
            oRet.Result = false;
            try
            {
                CIMTConGroup oGroup = m_Admin.GroupCreate();
                MTRetCode ret = m_Admin.GroupGet(oSpred.Group, oGroup);
                if (ret == MTRetCode.MT_RET_OK)
                {
                    uint total = oGroup.SymbolTotal();
                    for (uint i = 0; i < total; i++)
                    {
                        CIMTConGroupSymbol cSymbol = m_Admin.GroupSymbolCreate();
                        // SymbolNext fills a new object for each index, so the matched entry keeps
                        // all its other stored settings when written back.
                        oGroup.SymbolNext(i, cSymbol);
                        string sPath = cSymbol.Path();
                        if (sPath.ToUpper() == oSpred.Symbol.ToUpper())
                        {
                            // Only these five fields change; every other setting of the entry is
                            // written back as read.
                            cSymbol.SpreadDiffBalance(oSpred.BalanceDiff);
                            cSymbol.SpreadDiff(oSpred.SpreadDiff);
                            cSymbol.MarginHedged((double)oSpred.HedgedMargin);
                            cSymbol.MarginInitial((double)oSpred.InitialMargin);
                            cSymbol.MarginMaintenance((double)oSpred.MaintainMargin);


                            // Success returns at once, so at most one entry is saved. A failed
                            // SymbolUpdate is not logged, and the search continues.
                            MTRetCode pRetcode = oGroup.SymbolUpdate(i, cSymbol);
                            if (pRetcode == MTRetCode.MT_RET_OK)
                            {
                                MTRetCode retGroupUpdate = m_Admin.GroupUpdate(oGroup);
                                if (retGroupUpdate == MTRetCode.MT_RET_OK)
                                {
                                    oLogMsg.logMsg("Group symbol spread updated successfully ", LogItemSeverity.Debug);
                                    oRet.Result = true;
                                    return oRet;
                                }
                                else
                                {
                                    oLogMsg.logMsg("Failed to update group #" + retGroupUpdate.ToString(), LogItemSeverity.Exception);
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
