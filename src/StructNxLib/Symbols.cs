// StructNxLib: the in-house transfer objects that MT5ManagerAPI takes and returns.
using System;
using System.Collections.Generic;
using MetaQuotes.MT5CommonAPI;

namespace StructNxLib
{
    /// <summary>One chart bar; Tm is the bar time as text.</summary>
    public class MQ_ADM_OHLC
    {
        public double O;
        public double H;
        public double L;
        public double C;
        public double V;
        public ulong TV;
        public string Tm;
    }

    public class MQ_ADM_OHLC_ADD
    {
        public string Sy;
        public List<MQ_ADM_OHLC> lst;
    }

    /// <summary>The bar times (as text) to delete from symbol Sy.</summary>
    public class MQ_ADM_OHLC_DEL
    {
        public string Sy;
        public List<string> lstDel;
    }

    /// <summary>A level-1 security group name followed by its level-2 names.</summary>
    public class MQ_ADM_SECU
    {
        public List<string> lstSecu;
    }

    public class MQ_ADM_SECU_INFO
    {
        public string Symbol;
    }

    public class MQ_ADM_SECU_SYMBOL
    {
        public List<string> lstSecu;
        public List<MQ_ADM_SYMBOL> lstSymbols;
    }

    public class MQ_ADM_SEC_SYMBOLS
    {
        public string Secrity;
        public List<MQ_ADM_SECU_INFO> lstSecu;
    }

    public class MQ_ADM_SYMBOL
    {
        public string sy;
        public CIMTConSymbol.EnExecutionMode Execution;
        public CIMTConSymbol.EnCalcMode CalcType;
        public CIMTConSymbol.EnTradeMode Trade;
        public uint Digits;
        public double Contractsize;
        public double Ticksize;
        public double Tickvalue;
        public string Desc;
        public string SymbolPath;
    }

    /// <summary>A symbol's settings as read and written by GET_MQ_ADM_SYMBOL / ADD_EDIT_MQ_ADM_SYMBOL; lots are in lots.</summary>
    public class MQ_ADM_SYMBOL_COM
    {
        public string Symbol;
        public string Path;
        public string Source;
        public string Desc;
        public CIMTConSymbol.EnSectors Sector;
        public uint Digits;
        public int Spread;
        public int SprdBalance;
        public int Background;
        public int MktDepth;
        public int ChrtMode;
        public string Base_Curr;
        public int Base_Digit;
        public string Margin_Curr;
        public int Margin_Digit;
        public string Profit_Curr;
        public int Profit_Digit;
        public double Contractsize;
        public double Ticksize;
        public double Tickvalue;
        public CIMTConSymbol.EnCalcMode CalcMode;
        public CIMTConSymbol.EnTradeMode TradeMode;
        public CIMTConSymbol.EnExecutionMode Execution;
        public CIMTConSymbol.EnGTCMode GTCMode;
        public double MinLot;
        public double MaxLot;
        public double StepLot;
        public double LimitLot;
        public double Limit_Stop;
        public int Freeze;
        public double Margin_Initial;
        public double Margin_Maintainence;
        public double Margin_Hedged;
        public EnSwapMode SwapMode;
        public double LongPos;
        public double ShortPos;
        public double Swap_Sunday;
        public double Swap_Monday;
        public double Swap_Tuesday;
        public double Swap_Wednesday;
        public double Swap_Thursday;
        public double Swap_Friday;
        public double Swap_Saturday;
        public int DayYear;
        public List<EnExpirationFlags> expireFlags;
        public List<EnFillingFlags> fillFlag;
        public List<EnOrderFlags> ordFlag;
    }

    /// <summary>Flag 1 adds oSymbolInfo (copied from the template symbol), Flag 2 edits it.</summary>
    public class MQ_ADM_SYMBOL_COM_ADD
    {
        public int Flag;
        public MQ_ADM_SYMBOL_COM oSymbolInfo;
    }

    public class MQ_ADM_SYMBOL_v2
    {
        public string sy;
        public CIMTConSymbol.EnExecutionMode Ex;
        public string Dc;
        public uint Dts;
        public string Sh;
    }

    /// <summary>One tick; dt is its time as text.</summary>
    public class MQ_ADM_TICK
    {
        public double A;
        public double B;
        public double L;
        public ulong V;
        public string dt;
    }

    public class MQ_SYMBOL
    {
        public string Symbol;
        public string Desc;
        public int Spread_Diff;
        public double Swap_Long;
        public double Swap_Short;
        public double Tick_Size;
        public double Tick_Value;
        public int Digit;
        public int ContractSize;
    }

    public class MQ_SYMBOL_INFO
    {
        public int sSymblId;
        public string sSymbol;
        public uint sSpread;
        public int sSpread_Diff;
        public double Swap_Long;
        public double Swap_Short;
        public double Tick_Size;
        public double Tick_Value;
        public int Digit;
        public int ContractSize;
    }

    /// <summary>A symbol's full settings, also as a group sees them (GET_MQ_GRP_SYMBOL_PROP).</summary>
    public class MQ_SYMBOL_PROP
    {
        public string Symbol;
        public string Info;
        public string Path;
        public string Sector;
        public int Spread;
        public int SpreadBal;
        public int SpreadDiff;
        public int Digit;
        public int ContractSize;
        public string Margin_Curr;
        public string Profit_Curr;
        public CIMTConSymbol.EnCalcMode Calc_Mode;
        public CIMTConSymbol.EnTradeMode Trade_Mode;
        public CIMTConSymbol.EnExecutionMode Exec_Mode;
        public CIMTConSymbol.EnGTCMode GTC_Mode;
        public long MinVol;
        public long MaxVol;
        public double Vol_Step;
        public List<EnExpirationFlags> expireFlags;
        public List<EnFillingFlags> fillFlag;
        public List<EnOrderFlags> ordFlag;
        public string Swap_type;
        public double Swap_Long;
        public double Swap_Short;
        public double Swap_Monday;
        public double Swap_Tuesday;
        public double Swap_Wednes;
        public double Swap_Thurs;
        public double Swap_Friday;
        public double Swap_Saturday;
        public double INITIAL_MK_B;
        public double INITIAL_MK_S;
        public double INITIAL_LM_B;
        public double INITIAL_LM_S;
        public double INITIAL_SL_B;
        public double INITIAL_SL_S;
        public double INITIAL_ST_B;
        public double INITIAL_ST_S;
        public double MAINTAIN_MK_B;
        public double MAINTAIN_MK_S;
        public double MAINTAIN_LM_B;
        public double MAINTAIN_LM_S;
        public double MAINTAIN_SL_B;
        public double MAINTAIN_SL_S;
        public double MAINTAIN_ST_B;
        public double MAINTAIN_ST_S;
        public double Liquidity_M;
        public double Currency_M;
        public List<MQ_SYMBOL_SESSION_INFO_WK> lstTm_Quote;
        public List<MQ_SYMBOL_SESSION_INFO_WK> lstTm_Trade;
    }

    public class MQ_SYMBOL_Q
    {
        public string Symbol;
        public string Info;
        public int Contract;
        public int Digit;
        public int Level;
    }

    public class MQ_SYMBOL_QUOTE
    {
        public string Sym;
        public double Bid;
    }

    /// <summary>One session: start and end hour and minute.</summary>
    public class MQ_SYMBOL_SESSION_INFO
    {
        public int STT_HH;
        public int STT_MM;
        public int END_HH;
        public int END_MM;
    }

    /// <summary>The sessions of one week day (WDay 0..6).</summary>
    public class MQ_SYMBOL_SESSION_INFO_WK
    {
        public int WDay;
        public List<MQ_SYMBOL_SESSION_INFO> lstSession;
    }

    /// <summary>A tick to push through the manager connection ManagerIndex.</summary>
    public class MQ_SYMBOL_TICK
    {
        public int ManagerIndex;
        public string Symbol;
        public double BID;
        public double ASK;
        public double LTP;
    }

    /// <summary>
    /// Expiration flags, numbered as CIMTConSymbol.EnExpirationFlags (lists of them are summed and
    /// cast to it). The TIME_* names are read in MT5ManagerAPI.GroupReaders.cs against raw bits and take
    /// the bit they are read from (TIME_GTC is read with the GTC bit, so it is 1).
    /// </summary>
    public enum EnExpirationFlags
    {
        EXPIRATION_FLAG_NONE = 0,
        TIME_GTC = 1,
        SYMBOL_EXPIRATION_GTC = 1,
        EXPIRATION_FLAG_GTC = 1,
        ORDERS_TIME_GTC = 1,
        TIME_SPECIFIED_FILL = 1,
        SYMBOL_EXPIRATION_DAY = 2,
        EXPIRATION_FLAG_DAY = 2,
        ORDERS_TIME_DAY = 2,
        TIME_DAY = 2,
        SYMBOL_EXPIRATION_SPECIFIED = 4,
        EXPIRATION_FLAG_SPECIFED = 4,
        ORDERS_TIME_SPECIFIED = 4,
        TIME_SPECIFIED = 4,
        SYMBOL_EXPIRATION_SPECIFIED_DAY = 8,
        EXPIRATION_FLAG_SPECIFED_DAY = 8,
        ORDERS_TIME_SPECIFIED_DAY = 8,
        TIME_SPECIFIED_DAY = 8,
        EXPIRATION_FLAG_ALL = 15,
        ORDERS_TIME_ALL = 15,
        SYMBOL_EXPIRATION_GTC_DAY_SPEC_SPEC_DAY = 15,
        FULL = 15,
        EXPIRATIONS_ALLOWED = 15
    }

    /// <summary>
    /// Filling flags, numbered as CIMTConSymbol.EnFillingFlags. The ORDER_FILL_* names are read in
    /// MT5ManagerAPI.GroupReaders.cs against raw bits and take the bit they are read from (ORDER_FILL_FOK
    /// is read with the FOK bit, so it is 4).
    /// </summary>
    public enum EnFillingFlags
    {
        SYMBOL_FILLING_NONE = 0,
        ORDER_FILL_FOK = 4,
        SYMBOL_FILLING_IOC = 1,
        ORDERS_FILLING_IOC = 1,
        ORDER_FILL_IOC = 1,
        SYMBOL_FILLING_RETURN = 2,
        ORDERS_FILLING_RETURN = 2,
        ORDER_FILL_RETURN = 2,
        SYMBOL_FILLING_FOK = 4,
        ORDERS_FILLING_FOK = 4,
        ORDER_FILL_RM = 4,
        SYMBOL_FILLING_ALL = 7,
        ORDERS_FILLING_ALL = 7,
        SYMBOL_FILLING_FOK_IOC_RETURN = 7,
        ORDER_FILL_FULLORPARTIAL = 7,
        SYMBOL_FILLING_BOC_RETURN = 8,
        ORDERS_FILLING_BOC = 8
    }

    /// <summary>
    /// Order flags, numbered as CIMTConSymbol.EnOrderFlags; the ORDER_FLAG_* names of
    /// MT5ManagerAPI.GroupReaders.cs take the bit they are read from.
    /// </summary>
    public enum EnOrderFlags
    {
        SYMBOL_ORDER_MARKET = 1,
        ORDER_FLAG_ORDERS_ALLOWED = 1,
        ORDER_FLAG_MARKET = 1,
        SYMBOL_ORDER_LIMIT = 2,
        ORDER_FLAG_DONT_CANCEL = 2,
        ORDER_FLAG_LIMIT = 2,
        SYMBOL_ORDER_STOP = 4,
        ORDER_FLAG_CLOSE_ONLY = 4,
        ORDER_FLAG_STOP = 4,
        SYMBOL_ORDER_STOP_LIMIT = 8,
        ORDER_FLAG_LONG_ONLY = 8,
        ORDER_FLAG_STOP_LIMIT = 8,
        SYMBOL_ORDER_CLOSEBY = 16,
        ORDER_FLAG_SHORT_ONLY = 16,
        ORDER_FLAG_SELL_BY = 16,
        SYMBOL_ORDER_SL = 32,
        ORDER_FLAG_SLTP_ON_FILL = 32,
        ORDER_FLAG_SLTP = 32,
        SYMBOL_ORDER_TP = 64,
        EXPIRATION_FLAG_GTC = 64,
        ORDER_FLAG_TRAILING = 64
    }

    /// <summary>Swap modes, numbered as CIMTConSymbol.EnSwapMode (cast through int).</summary>
    public enum EnSwapMode
    {
        SWAP_DISABLED = 0,
        SWAP_BY_POINTS = 1,
        SWAP_BY_SYMBOL_CURRENCY = 2,
        SWAP_BY_MARGIN_CURRENCY = 3,
        SWAP_BY_DEPOSIT_CURRENCY = 4,
        SWAP_BY_INTEREST = 5
    }
}
