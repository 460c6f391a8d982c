/*
 * More event-argument types: one wraps an MQ_POSITION, one a connection flag, and one an MQ_TRANS1
 * that is held read-only.
 */
using System;
using StructNxLib;

namespace MT5ManagerAPI
{  //namespace 
    public class MT5TradeArgs : EventArgs
    {
        public MQ_POSITION oTrade = null;
        public MT5TradeArgs(MQ_POSITION oTradeObj)
        {
            oTrade = oTradeObj;
        }
    }  //class

    public class MT5CcArgs : EventArgs
    {
        public bool isConnect = false;
        public MT5CcArgs(bool isConnectObj)
        {
            isConnect = isConnectObj;
        }
    }  //class     

    public class MQTransArgs : EventArgs
    {
        /// <summary>
        /// readonly, so the wrapped value is fixed after construction, unlike the writable public
        /// fields of the other classes here.
        /// </summary>
        public readonly MQ_TRANS1 oTrans;

        public MQTransArgs(MQ_TRANS1 oTrans) => this.oTrans = oTrans;
    }

}  //namespace
