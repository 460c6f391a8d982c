/*
 * Receives deal-add notifications from the MT5 manager API and passes them on through public
 * handler fields. Initialize must first store a non-null manager and register the sink. Each added
 * deal is then routed by its action: balance and credit deals go out as MT5TransArgs through
 * Evt_Trans, and all other actions go out as MT5DealArgs through Evt_Deal.
 */
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using System;
using StructNxLib;

namespace MT5ManagerAPI
{//namespace
    /* Deal notification handler interface */
    internal class CDealSink : CIMTDealSink
    {
        public MT5TransHdlr Evt_Trans = null;
        public MT5DealHdlr Evt_Deal = null;
        public MT5ConnectHdlr Evt_Connect = null;

        MetaQuotes.MT5ManagerAPI.CIMTManagerAPI m_manager = null;
        /*****    
          Subscribe to Deal notification
          ***/

        public MTRetCode Initialize(CIMTManagerAPI manager)
        {
            // A null manager returns MT_RET_ERR_PARAMS without storing anything or registering the
            // sink.
            if (manager == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            m_manager = manager;
            return RegisterSink();
        }

        /* Deal add notification handler

        @param[in] deal Deal pointer

        @sa CIMTDeal::Action, CIMTDeal::EnDealAction

        */
    
        public override void OnDealAdd(CIMTDeal deal)
        {
            if (deal != null)
            {
                // Action() is cast to EnDealAction so it can be compared with the balance and
                // credit members.
                var action = (CIMTDeal.EnDealAction)deal.Action();
                if (action == CIMTDeal.EnDealAction.DEAL_BALANCE || action == CIMTDeal.EnDealAction.DEAL_CREDIT)
                {
                    var TransArgs = new MT5TransArgs(deal);

                    // If no handler is attached, the deal is dropped silently. The sender is a new
                    // object rather than this sink.
                    if (Evt_Trans != null)
                        Evt_Trans(new object(), TransArgs);
                }
                else
                {
                    var DealArgs = new MT5DealArgs(deal);
                    if (Evt_Deal != null)
                        Evt_Deal(new object(), DealArgs);
                }

            }
        }
    }  //class
}
