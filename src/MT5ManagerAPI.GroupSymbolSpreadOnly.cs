/*
 * Changes only the spread difference of one symbol entry in a group. It takes Group, Symbol and
 * SpreadDiff from the same request type as ADD_EDIT_MGR_GRP_SYMBOL_SPREAD and ignores the rest. It
 * finds the entry by path ignoring case, writes it back at its index and saves the group with
 * GroupUpdate. Result is true only when both succeed.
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
        public Ret_BOOL ADD_EDIT_MGR_GRP_SYMBOL_SPREAD_ONLY(MTM_GRP_SYMBOL_SPREAD oSpred)
        {
            Ret_BOOL oRet = new Ret_BOOL();
            oRet.Result = false;
            try
            {
                CIMTConGroup oGroup = m_Admin.GroupCreate();
                MTRetCode ret = m_Admin.GroupGet(oSpred.Group, oGroup);
                if (ret == MTRetCode.MT_RET_OK)
                {
                    // An empty group or no matching path ends the loop with Result false and no
                    // log entry.
                    uint total = oGroup.SymbolTotal();
                    for (uint i = 0; i < total; i++)
                    {
                        CIMTConGroupSymbol cSymbol = m_Admin.GroupSymbolCreate();
                        oGroup.SymbolNext(i, cSymbol);
                        string sPath = cSymbol.Path();
                        // ToUpper on both sides makes the match case-insensitive; a null Symbol or
                        // path throws and is handled by the catch.
                        if (sPath.ToUpper() == oSpred.Symbol.ToUpper())
                        {
                            cSymbol.SpreadDiff(oSpred.SpreadDiff);


                            MTRetCode pRetcode = oGroup.SymbolUpdate(i, cSymbol);
                            if (pRetcode == MTRetCode.MT_RET_OK)
                            {
                                // The group is saved only after the entry has been replaced in the
                                // local copy. If saving fails, the code is logged and the loop
                                // continues with the next index.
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
