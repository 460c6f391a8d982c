using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;

namespace MT5ManagerAPI
{
    /// <summary>
    /// The dealer behind INITIALIZE_TRADE_EVT: its own manager session with a deal sink, an order
    /// sink and a tick sink. Balance and credit deals come out as Evt_Trans, other deals as
    /// Evt_Deal, booked orders as Evt_Order, and the session's connects and drops as Evt_Connect.
    /// </summary>
    internal class CDealer : CIMTManagerSink
    {
        public MT5TradeHdlr Evt_Order = null;
        public MT5TransHdlr Evt_Trans = null;
        public MT5DealHdlr Evt_Deal = null;
        public MT5ConnectHdlr Evt_Connect = null;

        CIMTManagerAPI m_manager = null;
        CDealSink m_deal_sink = null;
        CQuoteSink m_quote_sink = null;
        COrderSink m_order_sink = null;

        /// <summary>Creates the dealer's manager object; false when the library gives none.</summary>
        public bool Initialize(MT5ManagerAPI owner)
        {
            MTRetCode res;
            m_manager = SMTManagerAPIFactory.CreateManager(SMTManagerAPIFactory.ManagerAPIVersion, out res);
            return res == MTRetCode.MT_RET_OK && m_manager != null;
        }

        public CIMTRequest RequestCreate()
        {
            return m_manager == null ? null : m_manager.RequestCreate();
        }

        public CIMTConfirm ConfirmCreate()
        {
            return m_manager == null ? null : m_manager.DealerConfirmCreate();
        }

        /// <summary>Connects the session and registers the sinks; false when any step fails.</summary>
        public bool Start(string server, ulong login, string password)
        {
            if (m_manager == null || m_manager.Subscribe(this) != MTRetCode.MT_RET_OK)
                return false;
            if (m_manager.Connect(server, login, password, null, 0, 50000) != MTRetCode.MT_RET_OK)
                return false;
            m_deal_sink = new CDealSink();
            // The sink's handlers read the dealer's at each call, since callers attach them after Start.
            m_deal_sink.Evt_Trans = (o, e) => { if (Evt_Trans != null) Evt_Trans(o, e); };
            m_deal_sink.Evt_Deal = (o, e) => { if (Evt_Deal != null) Evt_Deal(o, e); };
            m_order_sink = new COrderSink(this);
            m_quote_sink = new CQuoteSink();
            return m_deal_sink.Initialize(m_manager) == MTRetCode.MT_RET_OK
                && m_order_sink.RegisterSink() == MTRetCode.MT_RET_OK
                && m_quote_sink.Initialize(m_manager) == MTRetCode.MT_RET_OK;
        }

        public override void OnConnect()
        {
            if (Evt_Connect != null)
                Evt_Connect(new object(), new MT5ConnectArgs(true, "MT5 Server connected "));
        }

        public override void OnDisconnect()
        {
            if (Evt_Connect != null)
                Evt_Connect(new object(), new MT5ConnectArgs(false, "MT5 Server disconnected "));
        }

        /* Order notification handler: passes each booked order on as Evt_Order */
        class COrderSink : CIMTOrderSink
        {
            readonly CDealer m_dealer;

            public COrderSink(CDealer dealer)
            {
                m_dealer = dealer;
            }

            public override void OnOrderAdd(CIMTOrder order)
            {
                if (order != null && m_dealer.Evt_Order != null)
                    m_dealer.Evt_Order(new object(), new MT5OrderArgs(order));
            }
        }
    }
}
