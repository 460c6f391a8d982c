/*
 * Reads, creates and edits trading symbols, moves balance between two accounts, and lists an
 * account's deals over a time range through the MetaTrader 5 manager and admin interfaces. Symbol
 * reads and deal reads pick a manager connection from htConnection_Object by index, while symbol
 * writes go through the shared m_Admin object. GET_MQ_ADM_SYMBOL and ADD_EDIT_MQ_ADM_SYMBOL work
 * as a pair: the reader turns raw volumes into lots and flag bitmasks into lists, and the writer
 * turns both back. The transfer is built from MAKE_WITHDRAW and MAKE_DEPOIST, and both deal
 * readers convert times with GET_TIME_FORMET and dtConstant. Each method catches its own
 * exceptions and still returns its result object; all but the transfer log the message.
 */
using System;
using System.Collections.Generic;


namespace MT5ManagerAPI
{
	public partial class MT5ManagerAPI
	{
		#region "MetaTrader 5"		
		/// <summary>
		/// Returns the settings of one symbol, looked up by name on the connection at ManagerIndex,
		/// with volumes in lots and the expiration, filling and order bitmasks split into lists.
		/// </summary>
		public StructNxLib.MQ_ADM_SYMBOL_COM GET_MQ_ADM_SYMBOL(string Symbol, int ManagerIndex)
		{
			// Returned as it is when the index has no connection or the request does not return
			// MT_RET_OK; the flag lists are only created on the success path below.
			StructNxLib.MQ_ADM_SYMBOL_COM oSymbolData = new StructNxLib.MQ_ADM_SYMBOL_COM();
			try
			{
				// An unknown ManagerIndex skips all work and yields the default object, with no
				// log entry.
				if (htConnection_Object.ContainsKey(ManagerIndex))
				{
					MetaQuotes.MT5ManagerAPI.CIMTManagerAPI m_Manager = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];
					// SymbolCreate gives an empty container that SymbolRequest then fills with the
					// settings of the named symbol.
					MetaQuotes.MT5CommonAPI.CIMTConSymbol m_Symbol = m_Manager.SymbolCreate();
					MetaQuotes.MT5CommonAPI.MTRetCode iRetCode = m_Manager.SymbolRequest(Symbol, m_Symbol);
					if (iRetCode == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
					{
						oSymbolData.Margin_Hedged = m_Symbol.MarginHedged();
						oSymbolData.Margin_Initial = m_Symbol.MarginInitial();
						oSymbolData.Margin_Maintainence = m_Symbol.MarginMaintenance();
						// MinLot and MaxLot first get the raw API volume here and are overwritten
						// further down with lot values.
						oSymbolData.MinLot = m_Symbol.VolumeMin();
						oSymbolData.MaxLot =(long) m_Symbol.VolumeMax();
						oSymbolData.Path = m_Symbol.Path();
						oSymbolData.Symbol = m_Symbol.Symbol();
						oSymbolData.Source = m_Symbol.Source();
						oSymbolData.Digits = m_Symbol.Digits();
						oSymbolData.Spread = (int)m_Symbol.Spread();
						oSymbolData.Background =(int) m_Symbol.ColorBackground();
						oSymbolData.MktDepth = (int)m_Symbol.TickBookDepth();
						oSymbolData.ChrtMode = (int)m_Symbol.ChartMode();
						oSymbolData.Desc = m_Symbol.Description();
						oSymbolData.Sector = m_Symbol.Sector();
						oSymbolData.SprdBalance = m_Symbol.SpreadBalance();
						oSymbolData.Base_Curr = m_Symbol.CurrencyBase();
						oSymbolData.Base_Digit = (int)m_Symbol.CurrencyBaseDigits();
						oSymbolData.Margin_Curr = m_Symbol.CurrencyMargin();
						oSymbolData.Margin_Digit = (int)m_Symbol.CurrencyMarginDigits();
						oSymbolData.Profit_Curr = m_Symbol.CurrencyProfit();
						oSymbolData.Profit_Digit = (int)m_Symbol.CurrencyProfitDigits();
						oSymbolData.Contractsize = m_Symbol.ContractSize();
						oSymbolData.Ticksize = m_Symbol.TickSize();
						oSymbolData.Tickvalue = m_Symbol.TickValue();
						oSymbolData.CalcMode = m_Symbol.CalcMode();
						oSymbolData.TradeMode = m_Symbol.TradeMode();
						oSymbolData.GTCMode = m_Symbol.GTCMode();
						oSymbolData.ShortPos = m_Symbol.SwapShort();
						oSymbolData.LongPos = m_Symbol.SwapLong();
						oSymbolData.Swap_Friday = m_Symbol.SwapRateFriday();
						oSymbolData.Swap_Monday = m_Symbol.SwapRateMonday();
						oSymbolData.Swap_Tuesday = m_Symbol.SwapRateTuesday();
						oSymbolData.Swap_Wednesday = m_Symbol.SwapRateWednesday();
						oSymbolData.Swap_Thursday = m_Symbol.SwapRateThursday();
						oSymbolData.Swap_Saturday = m_Symbol.SwapRateSaturday();
						oSymbolData.Swap_Sunday = m_Symbol.SwapRateSunday();
						oSymbolData.DayYear = (int)m_Symbol.SwapYearDays();
						oSymbolData.TradeMode = m_Symbol.TradeMode();

						// The API gives volumes in 1/10000 lot, so each is divided by 10000 and
						// rounded to 2 decimals: a raw 1000 becomes 0.1 lot, while a raw 25 gives
						// 0.0025 and rounds to 0.00.
						long LimitLot = (long)m_Symbol.VolumeLimit();
						long MaxLot = (long)m_Symbol.VolumeMax();
						long MinLot = (long)m_Symbol.VolumeMin();
						long StepLot = (long)m_Symbol.VolumeStep();

						oSymbolData.LimitLot = Math.Round(LimitLot / 10000.0, 2);
						oSymbolData.MaxLot = Math.Round(MaxLot / 10000.0, 2);
						oSymbolData.MinLot = Math.Round(MinLot / 10000.0, 2);
						oSymbolData.StepLot = Math.Round(StepLot / 10000.0, 2);

						// Converted through its integer value, so StructNxLib.EnSwapMode has to
						// use the same numbers as the API swap modes.
						oSymbolData.SwapMode = (StructNxLib.EnSwapMode)(int)m_Symbol.SwapMode();
					
						oSymbolData.Execution = m_Symbol.ExecMode();
						oSymbolData.Margin_Curr = m_Symbol.CurrencyMargin();
						
						oSymbolData.Profit_Curr = m_Symbol.CurrencyProfit();

						// Each flag below is tested as a full mask, so it counts as set only when
						// all of its bits are present.
						MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags flagexp = m_Symbol.ExpirFlags();

						oSymbolData.expireFlags = new List<StructNxLib.EnExpirationFlags>();
						// ORDERS_TIME_ALL is listed only when every bit of its mask is set, and
						// the single flags it covers are still listed after it.
						if ((flagexp & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.ORDERS_TIME_ALL) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.ORDERS_TIME_ALL)
							oSymbolData.expireFlags.Add(StructNxLib.EnExpirationFlags.ORDERS_TIME_ALL);
						if ((flagexp & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.ORDERS_TIME_DAY) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.ORDERS_TIME_DAY)
							oSymbolData.expireFlags.Add(StructNxLib.EnExpirationFlags.ORDERS_TIME_DAY);
						if ((flagexp & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.ORDERS_TIME_SPECIFIED) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.ORDERS_TIME_SPECIFIED)
							oSymbolData.expireFlags.Add(StructNxLib.EnExpirationFlags.ORDERS_TIME_SPECIFIED);
						if ((flagexp & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.ORDERS_TIME_SPECIFIED_DAY) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.ORDERS_TIME_SPECIFIED_DAY)
							oSymbolData.expireFlags.Add(StructNxLib.EnExpirationFlags.ORDERS_TIME_SPECIFIED_DAY);
						
						if ((flagexp & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.ORDERS_TIME_GTC) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags.ORDERS_TIME_GTC)
							oSymbolData.expireFlags.Add(StructNxLib.EnExpirationFlags.ORDERS_TIME_GTC);
						// Each set flag becomes one entry in the list. ADD_EDIT_MQ_ADM_SYMBOL
						// rebuilds the bitmask by OR-ing these entries back together.
						MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags flagFill = m_Symbol.FillFlags();
						// Built the same way as the expiration list: one entry for each flag whose
						// whole mask is present in the filling bitmask.
						oSymbolData.fillFlag = new List<StructNxLib.EnFillingFlags>();

						if ((flagFill & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.ORDERS_FILLING_ALL) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.ORDERS_FILLING_ALL)
							oSymbolData.fillFlag.Add(StructNxLib.EnFillingFlags.ORDERS_FILLING_ALL);
						if ((flagFill & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.ORDERS_FILLING_FOK) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.ORDERS_FILLING_FOK)
							oSymbolData.fillFlag.Add(StructNxLib.EnFillingFlags.ORDERS_FILLING_FOK);
						if ((flagFill & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.ORDERS_FILLING_IOC) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.ORDERS_FILLING_IOC)
							oSymbolData.fillFlag.Add(StructNxLib.EnFillingFlags.ORDERS_FILLING_IOC);
						if ((flagFill & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.ORDERS_FILLING_RETURN) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.ORDERS_FILLING_RETURN)
							oSymbolData.fillFlag.Add(StructNxLib.EnFillingFlags.ORDERS_FILLING_RETURN);
						if ((flagFill & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.ORDERS_FILLING_BOC) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags.ORDERS_FILLING_BOC)
							oSymbolData.fillFlag.Add(StructNxLib.EnFillingFlags.ORDERS_FILLING_BOC);
						// The order flags list also carries EXPIRATION_FLAG_GTC, which is read
						// from this order bitmask and not from the expiration one.
						MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags flagOrderFlag = m_Symbol.OrderFlags();
						oSymbolData.ordFlag = new List<StructNxLib.EnOrderFlags>();
						if ((flagOrderFlag & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.ORDER_FLAG_ORDERS_ALLOWED) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.ORDER_FLAG_ORDERS_ALLOWED)
							oSymbolData.ordFlag.Add(StructNxLib.EnOrderFlags.ORDER_FLAG_ORDERS_ALLOWED);
						if ((flagOrderFlag & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.ORDER_FLAG_DONT_CANCEL) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.ORDER_FLAG_DONT_CANCEL)
							oSymbolData.ordFlag.Add(StructNxLib.EnOrderFlags.ORDER_FLAG_DONT_CANCEL);
						if ((flagOrderFlag & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.ORDER_FLAG_CLOSE_ONLY) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.ORDER_FLAG_CLOSE_ONLY)
							oSymbolData.ordFlag.Add(StructNxLib.EnOrderFlags.ORDER_FLAG_CLOSE_ONLY);
						if ((flagOrderFlag & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.ORDER_FLAG_LONG_ONLY) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.ORDER_FLAG_LONG_ONLY)
							oSymbolData.ordFlag.Add(StructNxLib.EnOrderFlags.ORDER_FLAG_LONG_ONLY);
						if ((flagOrderFlag & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.ORDER_FLAG_SHORT_ONLY) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.ORDER_FLAG_SHORT_ONLY)
							oSymbolData.ordFlag.Add(StructNxLib.EnOrderFlags.ORDER_FLAG_SHORT_ONLY);
						if ((flagOrderFlag & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.ORDER_FLAG_SLTP_ON_FILL) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.ORDER_FLAG_SLTP_ON_FILL)
							oSymbolData.ordFlag.Add(StructNxLib.EnOrderFlags.ORDER_FLAG_SLTP_ON_FILL);
						if ((flagOrderFlag & MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.EXPIRATION_FLAG_GTC) == MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags.EXPIRATION_FLAG_GTC)
							oSymbolData.ordFlag.Add(StructNxLib.EnOrderFlags.EXPIRATION_FLAG_GTC);
					}
				}

			}
			catch (Exception ex)
			{
				// Fields copied before the exception stay in the returned object, so a caller may
				// get a partly filled result.
				oLogMsg.logMsg("GET_MQ_ADM_SYMBOL " + ex.Message.ToString(), StructNxLib.LogItemSeverity.Error);
			}
			return oSymbolData;
		}


		/// <summary>
		/// Adds a symbol when Flag is 1 or edits an existing one when Flag is 2, writing the
		/// settings from oSymbolInfo.oSymbolInfo through the admin connection and reporting the
		/// outcome in Result and MSG_USER.
		/// </summary>
		public StructNxLib.Ret_BOOL ADD_EDIT_MQ_ADM_SYMBOL(StructNxLib.MQ_ADM_SYMBOL_COM_ADD oSymbolInfo)
		{
			StructNxLib.Ret_BOOL oResult = new StructNxLib.Ret_BOOL();
			// Stays false on every path except a SymbolUpdate that returns MT_RET_OK.
			oResult.Result = false;
			try
			{
				StructNxLib.MQ_ADM_SYMBOL_COM om_Symbol = oSymbolInfo.oSymbolInfo;
				// Both branches only write a log entry; m_Admin is used below either way, so a
				// null admin ends in the exception handler.
				if (m_Admin == null)
				{
					oLogMsg.logMsg("ADD_EDIT_MQ_ADM_SYMBOL: admin object not created ", StructNxLib.LogItemSeverity.Error);
				}
				else
				{
					oLogMsg.logMsg("ADD_EDIT_MQ_ADM_SYMBOL: 1 " + oSymbolInfo.oSymbolInfo.Symbol, StructNxLib.LogItemSeverity.Verbose);
				}
				MetaQuotes.MT5CommonAPI.CIMTConSymbol m_Symbol = m_Admin.SymbolCreate();
				// Starts as an error code, so a Flag other than 1 or 2 loads nothing, fails the
				// check below and is logged.
				MetaQuotes.MT5CommonAPI.MTRetCode iRetCode = MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_ERROR;
				
				// Get the original (default) symbol settings from the EURUSD.
				
								if (oSymbolInfo.Flag == 1)
								{
									oLogMsg.logMsg("ADD_EDIT_MQ_ADM_SYMBOL: 1.2 ", StructNxLib.LogItemSeverity.Verbose);
									// The new symbol starts as a copy of this template's settings,
									// so every field not written below keeps the template's value.
									iRetCode = m_Admin.SymbolGet("EURUSD.09", m_Symbol);
									oLogMsg.logMsg("ADD_EDIT_MQ_ADM_SYMBOL: 1.3 ", StructNxLib.LogItemSeverity.Verbose);
								}
								if (oSymbolInfo.Flag == 2)
								{
									oLogMsg.logMsg("ADD_EDIT_MQ_ADM_SYMBOL: 1.4 " + oSymbolInfo.oSymbolInfo.Symbol, StructNxLib.LogItemSeverity.Verbose);
									// An edit loads the stored symbol by the name given, so the
									// name itself cannot be changed in this mode.
									iRetCode = m_Admin.SymbolGet(oSymbolInfo.oSymbolInfo.Symbol, m_Symbol);
								}
				
				if (iRetCode == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
				{
					oLogMsg.logMsg("ADD_EDIT_MQ_ADM_SYMBOL: Initialized ", StructNxLib.LogItemSeverity.Verbose);

					// Path and the fields down to the base currency digits are written in both
					// modes.
					m_Symbol.Path(om_Symbol.Path);
					// Rename the symbol.
					if (oSymbolInfo.Flag == 1)
						m_Symbol.Symbol(om_Symbol.Symbol);
					m_Symbol.Source(om_Symbol.Source);
					m_Symbol.Description(om_Symbol.Desc);
					m_Symbol.Digits(om_Symbol.Digits);
					m_Symbol.Spread((uint)om_Symbol.Spread);
					m_Symbol.TickBookDepth((uint)om_Symbol.MktDepth);
					m_Symbol.CurrencyBase(om_Symbol.Base_Curr);
					m_Symbol.CurrencyBaseDigitsSet((uint)om_Symbol.Base_Digit);

					// The remaining settings are written only when adding; an edit keeps the
					// stored currency, contract, volume, margin, swap, chart and mode values.
					if (oSymbolInfo.Flag == 1)
					{
						m_Symbol.CurrencyProfit(om_Symbol.Profit_Curr);
						m_Symbol.CurrencyProfitDigitsSet((uint)om_Symbol.Profit_Digit);
						m_Symbol.SpreadBalance(om_Symbol.SprdBalance);
						m_Symbol.CurrencyMargin(om_Symbol.Margin_Curr);
						m_Symbol.CurrencyMarginDigitsSet((uint)om_Symbol.Margin_Digit);
						m_Symbol.ContractSize(om_Symbol.Contractsize);
						m_Symbol.TickSize(om_Symbol.Ticksize);
						m_Symbol.TickValue(om_Symbol.Tickvalue);
						m_Symbol.SwapMode((uint)((int)om_Symbol.SwapMode));
						// Volumes come in lots, as GET_MQ_ADM_SYMBOL gives them, and go to the API
						// in 1/10000 lot.
						m_Symbol.VolumeMin((ulong)Math.Round(om_Symbol.MinLot * 10000));
						// For example, MaxLot 100 is sent as 1000000 and StepLot 0.01 as 100.
						m_Symbol.VolumeMax((ulong)Math.Round(om_Symbol.MaxLot * 10000));
						m_Symbol.VolumeStep((ulong)Math.Round(om_Symbol.StepLot * 10000));
						m_Symbol.MarginStopLimit(om_Symbol.Limit_Stop);
						m_Symbol.FreezeLevel(om_Symbol.Freeze);
						m_Symbol.MarginInitial(om_Symbol.Margin_Initial);
						m_Symbol.MarginHedged(om_Symbol.Margin_Hedged);
						m_Symbol.MarginMaintenance(om_Symbol.Margin_Maintainence);
						m_Symbol.ColorBackground((uint)om_Symbol.Background);
						m_Symbol.ChartMode((MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnChartMode)om_Symbol.ChrtMode);
						m_Symbol.Sector(om_Symbol.Sector);
						m_Symbol.CalcMode(om_Symbol.CalcMode);
						m_Symbol.TradeMode(om_Symbol.TradeMode);
						m_Symbol.ExecMode(om_Symbol.Execution);
}

					// The flag values are OR-ed, so a list that names ALL beside its single bits
					// (as GET_MQ_ADM_SYMBOL gives it) writes the same mask back. A null list
					// leaves the loaded flags unchanged. An empty list writes 0 and clears them.
					int intFillFlags = 0;
					if (om_Symbol.fillFlag != null)
					{
						for (int k = 0; k < om_Symbol.fillFlag.Count; k++)
						{
							int p = (int)om_Symbol.fillFlag[k];
							intFillFlags = intFillFlags | p;
						}
						m_Symbol.FillFlags((MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags)intFillFlags);
					}
					int intExpireFlags = 0;
					// Each list value is cast straight to int and OR-ed in, so the StructNxLib
					// flag enums must carry the same bit values as the API flags.
					if (om_Symbol.expireFlags!=null)
					{
						for (int k = 0; k < om_Symbol.expireFlags.Count; k++)
						{
							int p =(int)om_Symbol.expireFlags[k];
							intExpireFlags = intExpireFlags | p;
						}
						m_Symbol.ExpirFlags((MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnExpirationFlags)intExpireFlags);
					}

					int intOrderFlags = 0;
					if (om_Symbol.ordFlag!= null)
					{
						for (int k = 0; k < om_Symbol.ordFlag.Count; k++)
						{
							int p = (int)om_Symbol.ordFlag[k];
							intOrderFlags = intOrderFlags | p;
						}
						m_Symbol.OrderFlags((MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnOrderFlags)intOrderFlags);
					}

					// MT5 specific code that adds or modifies the trading instrument
					iRetCode = m_Admin.SymbolUpdate(m_Symbol);

					// The message depends on Flag, so a Flag of 2 reports a modification even
					// though the same SymbolUpdate call is used for both modes.
					if (iRetCode == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
					{
						oResult.Result = true;
						if (oSymbolInfo.Flag==1)
							oResult.MSG_USER = "Symbol added ";
						if (oSymbolInfo.Flag==2)
							oResult.MSG_USER = "Symbol modified ";
						oLogMsg.logMsg("ADD_MQ_ADM_SYMBOL: " + oResult.MSG_USER, StructNxLib.LogItemSeverity.Verbose);
					}
					else
					{
						// A rejected update logs the API return code by name; Result stays false
						// and MSG_USER is left unset.
						oLogMsg.logMsg("ADD_MQ_ADM_SYMBOL: " + iRetCode.ToString(), StructNxLib.LogItemSeverity.Error);
					}

				}
				else
					oLogMsg.logMsg("ADD_MQ_ADM_SYMBOL " + iRetCode.ToString(), StructNxLib.LogItemSeverity.Error);

			}
			catch (Exception ex)
			{
				oLogMsg.logMsg("ADD_MQ_ADM_SYMBOL " + ex.Message.ToString(), StructNxLib.LogItemSeverity.Error);
			}
			return oResult;
		}

		/// <summary>
		/// Moves an amount from the source account to the destination account as a withdrawal from
		/// one followed by a deposit to the other, and puts the balance back on the source when the
		/// deposit fails.
		/// </summary>
		public StructNxLib.MQ_INTERNAL_ACC_TRANSFER_RESP MAKE_INTERNAL_TRANSFER(StructNxLib.MQ_INTERNAL_ACC_TRANSFER oInternalTransfer)
		{
			StructNxLib.MQ_INTERNAL_ACC_TRANSFER_RESP oTransferResult = new StructNxLib.MQ_INTERNAL_ACC_TRANSFER_RESP();
			try
			{
				// One deal object serves every leg, with only Account and Comment changed between
				// calls, so amount, dealer and manager index are the same on all legs.
				StructNxLib.MT_TRANS_DEAL oWithdraw = new StructNxLib.MT_TRANS_DEAL();
				oWithdraw.Account = oInternalTransfer.uSource_Account;
				oWithdraw.Amount = oInternalTransfer.uAmount;
				oWithdraw.DealerId = oInternalTransfer.uDealerId;
				oWithdraw.ManagerIndex = oInternalTransfer.uManagerIndex;
				oWithdraw.oDeal = StructNxLib.MT_DEAL.DEAL_BALANCE;
				oWithdraw.Comment = oInternalTransfer.uComment;

				StructNxLib.TRANS_RECEIPT oWithdrawReceipt = MAKE_WITHDRAW(oWithdraw);
              
				// A ticket of zero or less counts as a failed withdrawal, and then nothing is
				// deposited anywhere.
				if (oWithdrawReceipt.Ticket > 0)
				{
					oTransferResult.uSource_Ticket = oWithdrawReceipt.Ticket;
                  
					// Only the account changes here, so the deposit reuses the amount and the
					// original comment.
					oWithdraw.Account = oInternalTransfer.uDest_Account;

					// A deposit ticket above zero marks success, and the user message quotes the
					// withdrawal ticket.
					StructNxLib.TRANS_RECEIPT oDeposit = MAKE_DEPOIST(oWithdraw);
					if (oDeposit.Ticket > 0)
					{
						oTransferResult.MSG_USER = " Internal Transfer is done succesfully #" + oWithdrawReceipt.Ticket.ToString();
						oTransferResult.uDest_Ticket = oDeposit.Ticket;
						oTransferResult.Status = true;
					}
					else
			            {
			                oTransferResult.MSG_USER = "Failed to make internal transfer ";
			                oTransferResult.Status = false;

			                // The reversal deposits the same amount back to the source, e.g. a
			                // comment "#Reversal - 5001 for 100" for withdrawal ticket 5001 and
			                // amount 100.
			                oWithdraw.Account = oInternalTransfer.uSource_Account;
			                oWithdraw.Comment = "#Reversal - " + oWithdrawReceipt.Ticket + " for " + oInternalTransfer.uAmount;
			                // The reversal receipt is not read, so Status stays false whatever
			                // this call returns.
			                MAKE_DEPOIST(oWithdraw);

			                oTransferResult.MSG_USER = "Failed to make internal transfer";
			            }
				         
				}
				else
				{
					oTransferResult.MSG_USER = "Failed to make internal transfer ";
					oTransferResult.Status = false;

					oTransferResult.MSG_USER = "Failed to make internal transfer";
				}
			}
			catch (Exception)
			{
				// Status is not set here, and an exception after the withdrawal leaves
				// uSource_Ticket filled with no reversal made.
				oTransferResult.MSG_USER = "Failed to make internal transfer";
			}
			return oTransferResult;
		}

	    /// <summary>
	    /// Lists the deals of oTransReq.Account between its from and to dates, marking balance and
	    /// credit deals as deposits or withdrawals and trade deals as in or out, and sums deposits,
	    /// withdrawals, commission and profit.
	    /// </summary>
	    public StructNxLib.USER_DEAL_ALL GET_USER_DEALS_TT(StructNxLib.USER_TRANS_REQ oTransReq)
		{

			StructNxLib.USER_DEAL_ALL lstDeals = new StructNxLib.USER_DEAL_ALL();
			try
			{
				oLogMsg.logMsg("GET_USER_DEALS_TT: In Function ", StructNxLib.LogItemSeverity.Error);
				long Account = oTransReq.Account;
				string strFromDate = oTransReq.dtFrom;
				string strToDate = oTransReq.dtTo;

				// Created before any check, so a missing connection or bad date still returns an
				// empty list with zero totals.
				lstDeals.lstDeal = new List<StructNxLib.USER_DEAL>();

				// The connection is chosen by the class-level ManagerIndex, not by a value from
				// oTransReq.
				if (htConnection_Object.ContainsKey(ManagerIndex))
				{
					MetaQuotes.MT5ManagerAPI.CIMTManagerAPI m_Manager = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];
					bool IsTimeOk = false;
					// Each date is parsed with GET_TIME_FORMET, which reports success through
					// IsTimeOk; both must parse before any request is made.
					DateTime FromDate = GET_TIME_FORMET(strFromDate, ref IsTimeOk);

					if (IsTimeOk == true)
					{
						DateTime ToDate = GET_TIME_FORMET(strToDate, ref IsTimeOk);
						if (IsTimeOk == true)
						{
							// MetaTrader
							TimeSpan FDt = FromDate - dtConstant;
							// Both dates become whole seconds counted from dtConstant, e.g. a date
							// one day after dtConstant gives 86400.
							TimeSpan TDt = ToDate - dtConstant;
							MetaQuotes.MT5CommonAPI.CIMTDealArray m_DealArray = m_Manager.DealCreateArray();
							MetaQuotes.MT5CommonAPI.MTRetCode RetCode = m_Manager.DealRequest((ulong)Account, Convert.ToInt64(FDt.TotalSeconds), Convert.ToInt64(TDt.TotalSeconds), m_DealArray);
							if (RetCode == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
							{
								MetaQuotes.MT5CommonAPI.CIMTDeal[] mDeals = m_DealArray.ToArray();
								for (int i=0; i<mDeals.Length; i++)
									{
										MetaQuotes.MT5CommonAPI.CIMTDeal mDeal = mDeals[i];
										StructNxLib.USER_DEAL mDetObj = new StructNxLib.USER_DEAL();
										mDetObj.Account = Account;
										mDetObj.Profit =mDeal.Profit();
										
										MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction action=(MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction)(int)mDeal.Action();
										// Balance and credit deals are handled as money movements;
										// every other action is handled as a trade deal in the
										// else branch.
										if (action== MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction.DEAL_BALANCE || action== MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction.DEAL_CREDIT)
					{
						if (MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction.DEAL_BALANCE == action)
					    {
										mDetObj.oSubType = StructNxLib.BALANCE_CREDIT.BALANCE;
										mDetObj.Profit = mDeal.Profit();
														// The sign of Profit picks the type: 100 is a
														// deposit and -100 a withdrawal, while 0 leaves
														// oTransType at its default.
														if (mDetObj.Profit != 0)
										{
											if (mDetObj.Profit > 0)
												mDetObj.oTransType = StructNxLib.DEPOIST_WITDRAW.DEPOIST;
											else
												mDetObj.oTransType = StructNxLib.DEPOIST_WITDRAW.WITHDRAW;
										}
										// Withdraw sums the negative amounts, so -50 and -20 give
										// -70; a zero amount goes to Deposit and adds nothing.
										if (mDetObj.Profit < 0)
											lstDeals.Withdraw = lstDeals.Withdraw + mDetObj.Profit;
										else
											lstDeals.Deposit = lstDeals.Deposit + mDetObj.Profit;
					    }
						if (MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction.DEAL_CREDIT == action)
					    {
										mDetObj.oSubType = StructNxLib.BALANCE_CREDIT.CREDIT;
										mDetObj.Profit = mDeal.Profit();
										if (mDetObj.Profit != 0)
										{
											if (mDetObj.Profit > 0)
												mDetObj.oTransType = StructNxLib.DEPOIST_WITDRAW.DEPOIST;
											else
												mDetObj.oTransType = StructNxLib.DEPOIST_WITDRAW.WITHDRAW;
										}
										if (mDetObj.Profit < 0)
											lstDeals.Withdraw = lstDeals.Withdraw + mDetObj.Profit;
										else
											lstDeals.Deposit = lstDeals.Deposit + mDetObj.Profit;
									}
										mDetObj.Comment = mDeal.Comment();
										// The deal time is seconds from dtConstant, so a value of
										// 90 gives dtConstant plus 90 seconds, written as
										// year-month-day hour:minute:second.
										double sec = Convert.ToDouble(mDeal.Time());
										DateTime d = dtConstant.AddSeconds(sec);
										mDetObj.Timestamp = d.ToString("yyyy-MM-dd HH:mm:ss");
					}
										else
										{
											// Starts as DEAL_IN and becomes DEAL_OUT only for
											// ENTRY_OUT, so every other entry kind is reported as
											// in.
											mDetObj.oINT = StructNxLib.DEAL_IN_OUT.DEAL_IN;
											uint entryValue = mDeal.Entry();
											MetaQuotes.MT5CommonAPI.CIMTDeal.EnEntryFlag entry = (MetaQuotes.MT5CommonAPI.CIMTDeal.EnEntryFlag)(int)entryValue;
											if (entry == MetaQuotes.MT5CommonAPI.CIMTDeal.EnEntryFlag.ENTRY_OUT)
                                            { 
											    mDetObj.oINT = StructNxLib.DEAL_IN_OUT.DEAL_OUT;
                                            }

											uint actionValue = mDeal.Action();                                                
											// The raw action number is cast through short, so
											// BUY_SELL_I has to follow the API action numbering.
											mDetObj.Buy_Sell = (StructNxLib.BUY_SELL_I)(short)actionValue;
											mDetObj.OrderID = (long)mDeal.Order();
											mDetObj.PositionID = (long)mDeal.PositionID();
											mDetObj.DealID = (long)mDeal.Deal();
											mDetObj.Comment = mDeal.Comment();
											mDetObj.Commission = mDeal.Commission();
											mDetObj.Price = Convert.ToDouble(mDeal.Price());
											mDetObj.Symbol = mDeal.Symbol();
											mDetObj.Volume =mDeal.Volume();
											double sec = Convert.ToDouble(mDeal.Time());
											DateTime d = dtConstant.AddSeconds(sec);
											mDetObj.Timestamp = d.ToString("yyyy-MM-dd HH:mm:ss");
											mDetObj.Commission = mDeal.Commission();
											mDetObj.SL = mDeal.PriceSL();
											mDetObj.TP = mDeal.PriceTP();
											
											// Commission and profit of every trade deal, whether
											// in or out, go into the totals.
											lstDeals.Commission = lstDeals.Commission + mDetObj.Commission;
											lstDeals.Profit = lstDeals.Profit + mDetObj.Profit;
										}

										// Every deal in the range is added, whichever branch
										// classified it.
										lstDeals.lstDeal.Add(mDetObj);
									}
								}
							}
						}
					}
			    }
			    catch (Exception ex)
			    {
				oLogMsg.logMsg("GET_USER_DEALS_TT " + ex.Message.ToString(), StructNxLib.LogItemSeverity.Error);
			    }
			    return lstDeals;
		    }

		/// <summary>
		/// Lists an account's deals between two date strings on the connection at ManagerIndex,
		/// like GET_USER_DEALS_TT, but keeps only balance and credit deals and closing trade deals.
		/// </summary>
		public StructNxLib.USER_DEAL_ALL GET_IB_USER_DEALS(long Account, string _StartTm, string _EndTm, int ManagerIndex)
		{
			StructNxLib.USER_DEAL_ALL lstDeals = new StructNxLib.USER_DEAL_ALL();
			try
			{
				// Created before any check, so a missing connection or bad date returns an empty
				// list with zero totals.
				lstDeals.lstDeal = new List<StructNxLib.USER_DEAL>();
				if (htConnection_Object.ContainsKey(ManagerIndex))
				{
					MetaQuotes.MT5ManagerAPI.CIMTManagerAPI m_Manager = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];
					bool IsTimeOk = false;
					DateTime FromDate = GET_TIME_FORMET(_StartTm, ref IsTimeOk);

					if (IsTimeOk == true)
					{
						DateTime ToDate = GET_TIME_FORMET(_EndTm, ref IsTimeOk);
						if (IsTimeOk == true)
						{
							// MetaTrader
							TimeSpan FDt = FromDate - dtConstant;
							TimeSpan TDt = ToDate - dtConstant;
							MetaQuotes.MT5CommonAPI.CIMTDealArray m_DealArray = m_Manager.DealCreateArray();
							MetaQuotes.MT5CommonAPI.MTRetCode RetCode = m_Manager.DealRequest((ulong)Account, Convert.ToInt64(FDt.TotalSeconds), Convert.ToInt64(TDt.TotalSeconds), m_DealArray);
							if (RetCode == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
							{
								MetaQuotes.MT5CommonAPI.CIMTDeal[] mDeals = m_DealArray.ToArray();
								for (int i = 0; i < mDeals.Length; i++)
								{
									MetaQuotes.MT5CommonAPI.CIMTDeal mDeal = mDeals[i];
									StructNxLib.USER_DEAL mDetObj = new StructNxLib.USER_DEAL();
									mDetObj.Account = Account;
									mDetObj.Profit = mDeal.Profit();
									// Balance and credit deals keep this empty symbol; closing
									// trade deals replace it with the deal's symbol.
									mDetObj.Symbol = "";
									MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction action = (MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction)(int)mDeal.Action();
									if (action == MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction.DEAL_BALANCE || action == MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction.DEAL_CREDIT)
									{
										// The sign of Profit picks deposit or withdrawal, and
										// negative amounts are summed into Withdraw, e.g. -50 and
										// -20 give -70.
										if (MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction.DEAL_BALANCE == action)
										{
											mDetObj.oSubType = StructNxLib.BALANCE_CREDIT.BALANCE;
											if (mDetObj.Profit != 0)
											{
												if (mDetObj.Profit > 0)
													mDetObj.oTransType = StructNxLib.DEPOIST_WITDRAW.DEPOIST;
												else
													mDetObj.oTransType = StructNxLib.DEPOIST_WITDRAW.WITHDRAW;
											}
											if (mDetObj.Profit < 0)
												lstDeals.Withdraw = lstDeals.Withdraw + mDetObj.Profit;
											else
												lstDeals.Deposit = lstDeals.Deposit + mDetObj.Profit;
										}
										if (MetaQuotes.MT5CommonAPI.CIMTDeal.EnDealAction.DEAL_CREDIT == action)
										{
											mDetObj.oSubType = StructNxLib.BALANCE_CREDIT.CREDIT;
											if (mDetObj.Profit != 0)
											{
												if (mDetObj.Profit > 0)
													mDetObj.oTransType = StructNxLib.DEPOIST_WITDRAW.DEPOIST;
												else
													mDetObj.oTransType = StructNxLib.DEPOIST_WITDRAW.WITHDRAW;
											}
											if (mDetObj.Profit < 0)
												lstDeals.Withdraw = lstDeals.Withdraw + mDetObj.Profit;
											else
												lstDeals.Deposit = lstDeals.Deposit + mDetObj.Profit;
										}
										mDetObj.OrderID = (long)mDeal.Order();
										mDetObj.PositionID = (long)mDeal.PositionID();
										mDetObj.DealID = (long)mDeal.Deal();
										mDetObj.Comment = mDeal.Comment();
										double sec = Convert.ToDouble(mDeal.Time());
										DateTime d = dtConstant.AddSeconds(sec);
										mDetObj.Timestamp = d.ToString("yyyy-MM-dd HH:mm:ss");

										// Balance and credit entries carry order, position and
										// deal ids, comment and time, but no price, volume or
										// commission.
										lstDeals.lstDeal.Add(mDetObj);

									}
									else
									{
										mDetObj.oSubType = StructNxLib.BALANCE_CREDIT.NONE;
										mDetObj.oINT = StructNxLib.DEAL_IN_OUT.DEAL_IN;
										uint entryValue = mDeal.Entry();
										MetaQuotes.MT5CommonAPI.CIMTDeal.EnEntryFlag entry = (MetaQuotes.MT5CommonAPI.CIMTDeal.EnEntryFlag)(int)entryValue;
										// Only ENTRY_OUT deals are kept; all others are dropped,
										// so the Profit and Commission totals come from closing
										// deals only.
										if (entry == MetaQuotes.MT5CommonAPI.CIMTDeal.EnEntryFlag.ENTRY_OUT)
										{
											mDetObj.oINT = StructNxLib.DEAL_IN_OUT.DEAL_OUT;
											uint actionValue = mDeal.Action();
											mDetObj.Buy_Sell = (StructNxLib.BUY_SELL_I)(short)actionValue;
											mDetObj.OrderID = (long)mDeal.Order();
											mDetObj.PositionID = (long)mDeal.PositionID();
											mDetObj.DealID = (long)mDeal.Deal();
											mDetObj.Comment = mDeal.Comment();
											mDetObj.Commission = mDeal.Commission();
											mDetObj.Price = Convert.ToDouble(mDeal.Price());
											mDetObj.Symbol = mDeal.Symbol();
											mDetObj.Volume = mDeal.Volume();
											double sec = Convert.ToDouble(mDeal.Time());
											DateTime d = dtConstant.AddSeconds(sec);
											mDetObj.Timestamp = d.ToString("yyyy-MM-dd HH:mm:ss");
											mDetObj.Commission = mDeal.Commission();
											mDetObj.SL = mDeal.PriceSL();
											mDetObj.TP = mDeal.PriceTP();

											lstDeals.Commission = lstDeals.Commission + mDetObj.Commission;
											lstDeals.Profit = lstDeals.Profit + mDetObj.Profit;
											lstDeals.lstDeal.Add(mDetObj);

										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The list and totals built before the exception are still returned.
				oLogMsg.logMsg("GET_USER_DEALS: " + ex.Message.ToString(), StructNxLib.LogItemSeverity.Error);
			}
			return lstDeals;
		}

		#endregion	



	    
	}
}
