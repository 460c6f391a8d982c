/*
 * Changes the margin-call level, stop-out level, stop-out mode and trade flags of an existing
 * group. It loads the group named by Group, edits the local copy and writes it back with
 * GroupUpdate. Result is true only when GroupUpdate succeeds, and a failed GroupGet returns false
 * without a log entry.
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
        public Ret_BOOL ADD_EDIT_MGR_GRP_SYMBOL_MARGIN(MTM_GRP_SYMBOL_MARGIN oMargin)
        {
            Ret_BOOL oRet = new Ret_BOOL();
            oRet.Result = false;
            try
            {
                CIMTConGroup oGroup = m_Admin.GroupCreate();
                MTRetCode ret = m_Admin.GroupGet(oMargin.Group, oGroup);
                if (ret == MTRetCode.MT_RET_OK)
                {

                    // Both levels are set on every call, even when the mode and flag checks below
                    // change nothing.
                    oGroup.MarginCall((double)oMargin.MarginCall);

                    oGroup.MarginStopOut((double)oMargin.StopOut);
                    // Perc_Money 0 selects percent and 1 selects money; any other value keeps the
                    // stop-out mode loaded from the group.
                    if (oMargin.Perc_Money == 0)
                        oGroup.MarginSOMode(CIMTConGroup.EnStopOutMode.STOPOUT_PERCENT);
                    if (oMargin.Perc_Money == 1)
                        oGroup.MarginSOMode(CIMTConGroup.EnStopOutMode.STOPOUT_MONEY);
                    // WithdrawCredit alone, or neither option, keeps the trade flags as loaded.
                    // CompensateNeg alone gives 87, the value ADD_EDIT_ADM_GROUP uses for
                    // compensation without hedging.
                    if (oMargin.WithdrawCredit == ENABLE_DISABLE.ENABLE && oMargin.CompensateNeg == ENABLE_DISABLE.ENABLE)
                    {
                        // 2263 (ADD_EDIT_ADM_GROUP's all-three value) less the hedged stop-out
                        // bit 128, which this request does not ask for.
                        oGroup.TradeFlags((CIMTConGroup.EnTradeFlags)2135L);
                    }
                    else if (oMargin.CompensateNeg == ENABLE_DISABLE.ENABLE)
                    {
                        oGroup.TradeFlags((CIMTConGroup.EnTradeFlags)87L);
                    }

                    MTRetCode update = m_Admin.GroupUpdate(oGroup);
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
            catch (Exception ex)
            {
                oLogMsg.logMsg("ADD_ADM_GROUP_COMMISSION: " + ex.Message.ToString(), LogItemSeverity.Exception);
            }
            return oRet;
        }


    }
}
