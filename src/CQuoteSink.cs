/*
 * Tick sink for the MT5 manager API. Once Initialize has stored a non-null manager and registered
 * the sink, each tick and tick-statistics callback only writes a fixed label to the console.
 */
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using System;

namespace MT5ManagerAPI
{
    internal class CQuoteSink : CIMTTickSink
    {
        MetaQuotes.MT5ManagerAPI.CIMTManagerAPI m_manager = null;
       public MTRetCode Initialize(CIMTManagerAPI manager)
        {
            if (manager == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            m_manager = manager;
            return RegisterSink();
        
        }

        /// <summary>
        /// Prints OnTick1, while the symbol overload prints OnTick, so console output shows which
        /// overload ran.
        /// </summary>
        public override void OnTick(int feeder, MTTick tick)
        {
            Console.WriteLine("OnTick1");
        }

        public override void OnTick(string symbol, MTTickShort tick)
        {
            Console.WriteLine("OnTick");
        }

        public override void OnTickStat(int feeder, MTTickStat tstat)
        {
            Console.WriteLine("OnTickStat");
        }

        /// <summary>
        /// Both OnTickStat overloads print the same label, so the output does not show whether a
        /// feeder id came with the statistics.
        /// </summary>
        public override void OnTickStat(MTTickStat tick)
        {
            Console.WriteLine("OnTickStat");
        }
    }
}
