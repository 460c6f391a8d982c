/*
 * Event-argument classes that hand an MT5 order, an MT5 deal, or a connect flag with a comment to
 * handlers through public fields.
 */
using MetaQuotes.MT5CommonAPI;
using System;
using StructNxLib;

namespace MT5ManagerAPI
{  //namespace 
    public class MT5OrderArgs : EventArgs
    {
        public CIMTOrder order = null;
        public MT5OrderArgs(CIMTOrder orderObj)
        {
            order = orderObj;
        }
    }  //class

    /// <summary>
    /// Holds balance and credit deals raised by CDealSink through Evt_Trans; every other deal
    /// action arrives in MT5DealArgs instead.
    /// </summary>
    public class MT5TransArgs : EventArgs
    {
        public CIMTDeal deal = null;
        public MT5TransArgs(CIMTDeal dealObj)
        {
            deal = dealObj;
        }
    }  //class

    public class MT5DealArgs : EventArgs
    {
        public CIMTDeal deal = null;
        public MT5DealArgs(CIMTDeal dealObj)
        {
            deal = dealObj;
        }
    }  //class

    public class MT5ConnectArgs : EventArgs
    {
        public bool MakeConnect = false;
        public string Comment = "";

        /// <summary>
        /// The constructor always overwrites both field defaults, even with null.
        /// </summary>
        public MT5ConnectArgs(bool MakeConnectObj, string CommentObj)
        {
            MakeConnect = MakeConnectObj;
            Comment = CommentObj;
        }
    }
}  //namespace
