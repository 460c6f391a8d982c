/*
 * Reads group, symbol, commission, user, log and server settings from the MetaTrader 5 server and
 * copies them into the program's own result types. Most readers go through the shared admin
 * connection m_Admin, while GET_GROUPS and GET_GROUPS_INFO take a manager connection out of
 * htConnection_Object by index. Lists are walked the platform's way: read a total, then fetch each
 * index with a Next call into a freshly created config object. Each method catches exceptions and
 * returns what it had collected so far. Most log the message through oLogMsg, while
 * GET_MGR_USERS_ALL instead tries to add the manager connection again.
 */
using LoggerNxLib;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using StructNxLib;
using System;
using System.Collections;
using System.Collections.Generic;

namespace MT5ManagerAPI
{
    public partial class MT5ManagerAPI
    {
        /// <summary>
        /// Builds a full snapshot of one group through m_Admin: header fields, server name, margin
        /// and trade-flag settings, every symbol entry with its margin rates and flag lists, and
        /// every commission with its tiers. The ManagerIndex argument is not read here. The lists
        /// are created before the try, so the caller always receives non-null lists. If GroupGet
        /// fails they stay empty, and if an exception is thrown part way, the entries read before
        /// it remain.
        /// </summary>
        public MTM_GRP_BRIEF GET_ADM_GROUPS_BRF(int ManagerIndex, string Group)
        {
            MTM_GRP_BRIEF _Grp = new MTM_GRP_BRIEF();
            _Grp.lstSymbols = new List<MTM_GRP_SYMBOL_INFO>();
            _Grp.lstCommission = new List<MTM_GRP_COMMISSION>();

            try
            {
                {
                    // A fresh config object is created and then filled in place by GroupGet. Its
                    // values are copied out only after the call returns MT_RET_OK.
                    MetaQuotes.MT5CommonAPI.CIMTConGroup oGrp = m_Admin.GroupCreate();

                    MetaQuotes.MT5CommonAPI.MTRetCode _op = m_Admin.GroupGet(Group, oGrp);
                    if (_op == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                    {

                        _Grp.Group = oGrp.Group();
                        _Grp.Currency = oGrp.Currency();
                        _Grp.Company = oGrp.Company();

                        // The group holds only a numeric server id, so the server's name is looked
                        // up separately. If that lookup fails, Server keeps its default and the
                        // rest of the group is still read.
                        CIMTConServer oServer = m_Admin.NetServerCreate();
                        ulong _server = oGrp.Server();
                        MetaQuotes.MT5CommonAPI.MTRetCode _ret = m_Admin.NetServerGet(_server, oServer);
                        {
                            if (_ret == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                            {
                                _Grp.Server = oServer.Name();
                            }
                        }

                        {
                            MetaQuotes.MT5CommonAPI.CIMTConGroup.EnMarginMode _Mode = oGrp.MarginMode();
                            // The margin mode is stored as the platform enum here.
                            // GET_MGR_GRP_INFO turns the same value into display text instead.
                            _Grp.MarginMode = _Mode;

                            {
                                _Grp.Digit = (int)oGrp.CurrencyDigits();
                                _Grp.Margin = oGrp.MarginCall();
                                _Grp.StopOut = oGrp.MarginStopOut();
                                _Grp.SoMode = oGrp.MarginSOMode();

                                ulong _tradeFlags = (ulong)oGrp.TradeFlags();
                                // All three settings start disabled so that each bit test below
                                // only has to switch on the one it covers.
                                _Grp.CO_NEG_BALANCE = ENABLE_DISABLE.DISABLE;
                                _Grp.WD_CREDIT = ENABLE_DISABLE.DISABLE;
                                _Grp.SO_HEDGED = ENABLE_DISABLE.DISABLE;

                                // Each setting is read from its own bit of the values the writers
                                // use (87, 215, 2199, 2263): 64 compensates a negative balance,
                                // 128 is hedged stop-out and 2048 lets credit be withdrawn.
                                if ((_tradeFlags & 64) == 64)
                                {
                                    _Grp.CO_NEG_BALANCE = ENABLE_DISABLE.ENABLE;
                                }
                                if ((_tradeFlags & 128) == 128)
                                {
                                    _Grp.SO_HEDGED = ENABLE_DISABLE.ENABLE;
                                }
                                if ((_tradeFlags & 2048) == 2048)
                                {
                                    _Grp.WD_CREDIT = ENABLE_DISABLE.ENABLE;
                                }
                                _Grp.oMarginFreeMode = oGrp.MarginFreeMode();
                                // The platform enum is converted through its integer value into
                                // the program's own enum, so the two enums must keep matching
                                // numeric values.
                                _Grp.oMarginFreeModePL = (En_FREE_MARGIN_PROFIT_MODE)((int)oGrp.MarginFreeProfitMode());
                            }

                            // Symbol entries are read by index from 0 to SymbolTotal()-1, each
                            // into a new CIMTConGroupSymbol. The SymbolNext result is not checked,
                            // so an entry is added for every index.
                            uint _Symbols_Count = oGrp.SymbolTotal();
                            for (uint Smb = 0; Smb < _Symbols_Count; Smb++)
                            {
                                CIMTConGroupSymbol oGrpSmbInfo = m_Admin.GroupSymbolCreate();
                                oGrp.SymbolNext(Smb, oGrpSmbInfo);

                                MTM_GRP_SYMBOL_INFO _grp_smb_info = new MTM_GRP_SYMBOL_INFO();
                                _grp_smb_info.Symbol = oGrpSmbInfo.Path();
                                _grp_smb_info.ExecMode = oGrpSmbInfo.ExecMode();

                                _grp_smb_info.expireFlags = new List<EnExpirationFlags>();
                                _grp_smb_info.ordFlag = new List<EnOrderFlags>();
                                _grp_smb_info.fillFlag = new List<EnFillingFlags>();

                                _grp_smb_info.FreezeLevel = oGrpSmbInfo.FreezeLevel();
                                // These casts to long drop any fractional part. For example, a
                                // value of 0.5 is stored as 0. Swaps keep their fractions.
                                _grp_smb_info.MarginHedged = (long)oGrpSmbInfo.MarginHedged();
                                _grp_smb_info.MarginInitial = (long)oGrpSmbInfo.MarginInitial();
                                _grp_smb_info.MarginMaintenance = (long)oGrpSmbInfo.MarginMaintenance();
                                _grp_smb_info.MarginRateCurrency = (long)oGrpSmbInfo.MarginRateCurrency();
                                _grp_smb_info.MarginRateLiquidity = (long)oGrpSmbInfo.MarginRateLiquidity();
                                _grp_smb_info.SwapYrDay = oGrpSmbInfo.SwapYearDays();
                                _grp_smb_info.Swap_Long = oGrpSmbInfo.SwapLong();
                                _grp_smb_info.Swap_Short = oGrpSmbInfo.SwapShort();
                                _grp_smb_info.SpreadDiff = oGrpSmbInfo.SpreadDiff();
                                _grp_smb_info.SpreadDiffBal = oGrpSmbInfo.SpreadDiffBalance();
                                _grp_smb_info.StopsLevel = oGrpSmbInfo.StopsLevel();
                                _grp_smb_info.SwapMode = oGrpSmbInfo.SwapMode();
                                _grp_smb_info.Swap_Friday = oGrpSmbInfo.SwapRateFriday();
                                _grp_smb_info.Swap_Monday = oGrpSmbInfo.SwapRateMonday();
                                _grp_smb_info.Swap_Tuesday = oGrpSmbInfo.SwapRateTuesday();
                                _grp_smb_info.Swap_Wednesday = oGrpSmbInfo.SwapRateWednesday();
                                _grp_smb_info.Swap_Thursday = oGrpSmbInfo.SwapRateThursday();
                                _grp_smb_info.Swap_Saturday = oGrpSmbInfo.SwapRateSaturday();
                                _grp_smb_info.Swap_Sunday = oGrpSmbInfo.SwapRateSunday();

                                _grp_smb_info.TradeMode = oGrpSmbInfo.TradeMode();
                                // Volume settings are cast to long as well, with the same
                                // truncation as the margin values above.
                                _grp_smb_info.VolLimit = (long)oGrpSmbInfo.VolumeLimit();
                                _grp_smb_info.VolMax = (long)oGrpSmbInfo.VolumeMax();
                                _grp_smb_info.VolMin = (long)oGrpSmbInfo.VolumeMin();
                                _grp_smb_info.VolStep = (long)oGrpSmbInfo.VolumeStep();

                                // MarginRateInitial is read for indexes 0 to 7. Even indexes fill
                                // the _B fields and odd indexes fill the _S fields, in the order
                                // MK, LM, ST, SL.
                                _grp_smb_info.INITIAL_MK_B = oGrpSmbInfo.MarginRateInitial(0u);
                                _grp_smb_info.INITIAL_MK_S = oGrpSmbInfo.MarginRateInitial(1u);
                                _grp_smb_info.INITIAL_LM_B = oGrpSmbInfo.MarginRateInitial(2u);
                                _grp_smb_info.INITIAL_LM_S = oGrpSmbInfo.MarginRateInitial(3u);
                                _grp_smb_info.INITIAL_ST_B = oGrpSmbInfo.MarginRateInitial(4u);
                                _grp_smb_info.INITIAL_ST_S = oGrpSmbInfo.MarginRateInitial(5u);
                                _grp_smb_info.INITIAL_SL_B = oGrpSmbInfo.MarginRateInitial(6u);
                                _grp_smb_info.INITIAL_SL_S = oGrpSmbInfo.MarginRateInitial(7u);

                                // Uses the same index layout as the initial rates above, read here
                                // from MarginRateMaintenance.
                                _grp_smb_info.MAINTAIN_MK_B = oGrpSmbInfo.MarginRateMaintenance(0u);
                                _grp_smb_info.MAINTAIN_MK_S = oGrpSmbInfo.MarginRateMaintenance(1u);
                                _grp_smb_info.MAINTAIN_LM_B = oGrpSmbInfo.MarginRateMaintenance(2u);
                                _grp_smb_info.MAINTAIN_LM_S = oGrpSmbInfo.MarginRateMaintenance(3u);
                                _grp_smb_info.MAINTAIN_ST_B = oGrpSmbInfo.MarginRateMaintenance(4u);
                                _grp_smb_info.MAINTAIN_ST_S = oGrpSmbInfo.MarginRateMaintenance(5u);
                                _grp_smb_info.MAINTAIN_SL_B = oGrpSmbInfo.MarginRateMaintenance(6u);
                                _grp_smb_info.MAINTAIN_SL_S = oGrpSmbInfo.MarginRateMaintenance(7u);

                                // These take the same readings as MarginRateLiquidity and
                                // MarginRateCurrency above, but without the cast to long, so any
                                // fraction is kept here.
                                _grp_smb_info.Liquidity_M = oGrpSmbInfo.MarginRateLiquidity();
                                _grp_smb_info.Currency_M = oGrpSmbInfo.MarginRateCurrency();

                                // Fill flags are expanded into a list with one entry per matching
                                // test, in the order of the tests. The 0x07 test needs all three
                                // low bits: a value of 0x05 passes the 0x01 and 0x04 tests but
                                // adds no FULLORPARTIAL entry, while 0x07 adds it. Bit 0x01 also
                                // feeds the IOC test, so one set bit can add more than one entry.
                                MetaQuotes.MT5CommonAPI.CIMTConSymbol.EnFillingFlags oFillFlag = oGrpSmbInfo.FillFlags();
                                {
                                    _grp_smb_info.fillFlag = new List<EnFillingFlags>();
                                    if (((int)oFillFlag & (int)CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_FOK) == (int)CIMTConSymbol.EnFillingFlags.SYMBOL_FILLING_FOK) _grp_smb_info.fillFlag.Add(EnFillingFlags.ORDER_FILL_FOK);
                                    if (((int)oFillFlag & 0x02) == 0x02) _grp_smb_info.fillFlag.Add(EnFillingFlags.ORDER_FILL_RETURN);
                                    if (((int)oFillFlag & 0x04) == 0x04) _grp_smb_info.fillFlag.Add(EnFillingFlags.ORDER_FILL_RM);
                                    if (((int)oFillFlag & 0x07) == 0x07) _grp_smb_info.fillFlag.Add(EnFillingFlags.ORDER_FILL_FULLORPARTIAL);
                                    if (((int)oFillFlag & 0x01) == 0x01) _grp_smb_info.fillFlag.Add(EnFillingFlags.ORDER_FILL_IOC);


                                }

                                // Expiration flags follow the same scheme, with each bit test
                                // adding its own entry. EXPIRATIONS_ALLOWED is added only when all
                                // four low bits (0x0F) are set. For example, 0x0B lacks 0x04 and
                                // so gets no such entry.
                                CIMTConSymbol.EnExpirationFlags oExpirFlag = oGrpSmbInfo.ExpirFlags();
                                {
                                    _grp_smb_info.expireFlags = new List<EnExpirationFlags>();
                                    if (((int)oExpirFlag & (int)CIMTConSymbol.EnExpirationFlags.EXPIRATION_FLAG_GTC) == (int)CIMTConSymbol.EnExpirationFlags.EXPIRATION_FLAG_GTC) _grp_smb_info.expireFlags.Add(EnExpirationFlags.TIME_GTC);

                                    if (((int)oExpirFlag & 0x04) == 0x04) _grp_smb_info.expireFlags.Add(EnExpirationFlags.TIME_SPECIFIED);
                                    if (((int)oExpirFlag & 0x08) == 0x08) _grp_smb_info.expireFlags.Add(EnExpirationFlags.TIME_SPECIFIED_DAY);
                                    if (((int)oExpirFlag & 0x02) == 0x02) _grp_smb_info.expireFlags.Add(EnExpirationFlags.TIME_DAY);

                                    if (((int)oExpirFlag & 0x0F) == 0x0F) _grp_smb_info.expireFlags.Add(EnExpirationFlags.EXPIRATIONS_ALLOWED);

                                    if (((int)oExpirFlag & 0x01) == 0x01) _grp_smb_info.expireFlags.Add(EnExpirationFlags.TIME_SPECIFIED_FILL);

                                }

                                // Each of the seven order-flag bits, 0x01 through 0x40, adds
                                // exactly one entry, in ascending bit order. For example, 0x23
                                // yields MARKET, LIMIT and SLTP.
                                CIMTConSymbol.EnOrderFlags oFlag = oGrpSmbInfo.OrderFlags();
                                {
                                    _grp_smb_info.ordFlag = new List<EnOrderFlags>();
                                    if (((int)oFlag & 0x01) == 0x01) _grp_smb_info.ordFlag.Add(EnOrderFlags.ORDER_FLAG_MARKET);
                                    if (((int)oFlag & 0x02) == 0x02) _grp_smb_info.ordFlag.Add(EnOrderFlags.ORDER_FLAG_LIMIT);
                                    if (((int)oFlag & 0x04) == 0x04) _grp_smb_info.ordFlag.Add(EnOrderFlags.ORDER_FLAG_STOP);
                                    if (((int)oFlag & 0x08) == 0x08) _grp_smb_info.ordFlag.Add(EnOrderFlags.ORDER_FLAG_STOP_LIMIT);
                                    if (((int)oFlag & 0x10) == 0x10) _grp_smb_info.ordFlag.Add(EnOrderFlags.ORDER_FLAG_SELL_BY);

                                    if (((int)oFlag & 0x20) == 0x20) _grp_smb_info.ordFlag.Add(EnOrderFlags.ORDER_FLAG_SLTP);
                                    if (((int)oFlag & 0x40) == 0x40) _grp_smb_info.ordFlag.Add(EnOrderFlags.ORDER_FLAG_TRAILING);
                                }

                                // The entry is added whatever its flag lists contain, including
                                // when all three lists are empty.
                                _Grp.lstSymbols.Add(_grp_smb_info);
                            }

                            // Commissions are read by index. An entry whose CommissionNext does
                            // not return MT_RET_OK is skipped, so lstCommission can be shorter
                            // than CommissionTotal().
                            uint Count = oGrp.CommissionTotal();
                            for (uint i = 0; i < Count; i++)
                            {
                                MTM_GRP_COMMISSION _grp_commission = new MTM_GRP_COMMISSION();
                                _grp_commission.lstCommTier = new List<MTM_GRP_COMM_TIER>();

                                CIMTConCommission comm = m_Admin.GroupCommissionCreate();

                                MetaQuotes.MT5CommonAPI.MTRetCode _openCommission = oGrp.CommissionNext(i, comm);
                                if (_openCommission == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                                {
                                    _grp_commission.Name = comm.Name();
                                    _grp_commission.Desc = comm.Description();
                                    _grp_commission.Range = comm.RangeMode();
                                    _grp_commission.Symbol = comm.Path();
                                    // Charge and Mode_Charge both receive ChargeMode(), so either
                                    // field carries the same charge mode.
                                    _grp_commission.Charge = comm.ChargeMode();
                                    _grp_commission.TurnoverCurr = comm.TurnoverCurrency();

                                    _grp_commission.CommType = comm.Mode();
                                    _grp_commission.Mode_Action = comm.ActionMode();
                                    _grp_commission.Mode_Charge = comm.ChargeMode();
                                    _grp_commission.Mode_Entry = comm.EntryMode();
                                    _grp_commission.Mode_Profit = comm.ProfitMode();

                                    uint _tier_count = comm.TierTotal();

                                    // Tiers are gathered into this commission's lstCommTier. A
                                    // tier whose TierNext fails is skipped in the same way.
                                    for (uint Tier = 0; Tier < _tier_count; Tier++)
                                    {
                                        CIMTConCommTier oCommTer = m_Admin.GroupTierCreate();
                                        MetaQuotes.MT5CommonAPI.MTRetCode _open = comm.TierNext(Tier, oCommTer);
                                        if (_open == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                                        {

                                            MTM_GRP_COMM_TIER _comm_tier_info = new MTM_GRP_COMM_TIER();

                                            _comm_tier_info.From = oCommTer.RangeFrom();
                                            _comm_tier_info.To = oCommTer.RangeTo();
                                            _comm_tier_info.Max = oCommTer.Maximal();
                                            _comm_tier_info.Min = oCommTer.Minimal();
                                            _comm_tier_info.Commisison = oCommTer.Value();
                                            _comm_tier_info.Currency = oCommTer.Currency();
                                            _comm_tier_info.Mode = oCommTer.Mode();
                                            _comm_tier_info.Type = oCommTer.Type();
                                            _grp_commission.lstCommTier.Add(_comm_tier_info);
                                        }
                                    }

                                    // The commission is added after all its tiers have been read,
                                    // and only when its own read succeeded.
                                    _Grp.lstCommission.Add(_grp_commission);

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is only logged. The caller gets the partly filled _Grp with no
                // error marker set.
                oLogMsg.logMsg("GET_ADM_GROUPS_ALL: " + e.Message.ToString(), LogItemSeverity.ERROR);
            }

            return _Grp;
        }


        /// <summary>
        /// Lists the name of every group readable through the manager connection stored under
        /// ManagerIndex, wrapping each name in a GROUP_INFO. Unlike GET_ADM_GROUPS, it does not use
        /// m_Admin.
        /// </summary>
        public GROUP_INFO_ALL GET_GROUPS_INFO(int ManagerIndex)
        {
            GROUP_INFO_ALL _result = new GROUP_INFO_ALL();
            _result.lstGroup = new List<GROUP_INFO>();

            try
            {
                // A missing index does not throw. The method logs every index that is stored, then
                // a summary line with the requested index and the entry count. It returns an empty
                // list without ERROR_MSG set.
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {

                    // The stored value is cast to CIMTManagerAPI. An entry of another type would
                    // throw here and be handled by the catch below.
                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI oMgr = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    // Groups are read by index from 0 to GroupTotal()-1, each into its own new
                    // config object.
                    uint Count = oMgr.GroupTotal();
                    for (uint i = 0; i < Count; i++)
                    {

                        MetaQuotes.MT5CommonAPI.CIMTConGroup oGrp = oMgr.GroupCreate();

                        MetaQuotes.MT5CommonAPI.MTRetCode _op = oMgr.GroupNext(i, oGrp);
                        // Groups whose GroupNext fails are left out, so the list can have fewer
                        // entries than GroupTotal().
                        if (_op == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                        {
                            GROUP_INFO _groups = new GROUP_INFO();
                            _groups.GroupName = oGrp.Group();
                            _result.lstGroup.Add(_groups);
                        }
                    }
                }
                else
                {

                    foreach (DictionaryEntry idic in htConnection_Object)
                    {
                        int _index = (int)idic.Key;
                        oLogMsg.logMsg("GET_GROUPS: Connection is invalid availavke" + _index.ToString(), LogItemSeverity.ERROR);
                    }
                    oLogMsg.logMsg("GET_GROUPS: Connection is invalid " + ManagerIndex.ToString() + " " + htConnection_Object.Count.ToString(), LogItemSeverity.ERROR);

                }
            }
            catch (Exception e)
            {
                // ERROR_MSG marks the failure for the caller, while lstGroup still holds the
                // groups added before the exception.
                _result.ERROR_MSG = "Failed to fetch the groups ";
                oLogMsg.logMsg("GET_GROUPS " + e.Message.ToString(), LogItemSeverity.ERROR);
            }

            return _result;
        }

        /// <summary>
        /// Follows the same walk as GET_GROUPS_INFO, but returns the group names as plain strings
        /// in lstGroups.
        /// </summary>
        public GROUP_ALL GET_GROUPS(int ManagerIndex)
        {
            GROUP_ALL _result = new GROUP_ALL();
            _result.lstGroups = new List<string>();

            try
            {
                // An unknown index is logged, together with every stored index, and yields an
                // empty list with ERROR_MSG unset. Only an exception sets ERROR_MSG.
                if (htConnection_Object.ContainsKey(ManagerIndex))
                {

                    MetaQuotes.MT5ManagerAPI.CIMTManagerAPI oMgr = (MetaQuotes.MT5ManagerAPI.CIMTManagerAPI)htConnection_Object[ManagerIndex];

                    uint Count = oMgr.GroupTotal();
                    for (uint i = 0; i < Count; i++)
                    {

                        MetaQuotes.MT5CommonAPI.CIMTConGroup oGrp = oMgr.GroupCreate();

                        MetaQuotes.MT5CommonAPI.MTRetCode _op = oMgr.GroupNext(i, oGrp);
                        if (_op == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                        {
                            string _groups = oGrp.Group();
                            _result.lstGroups.Add(_groups);
                        }
                    }
                }
                else
                {

                    foreach (DictionaryEntry idic in htConnection_Object)
                    {
                        int _index = (int)idic.Key;
                        oLogMsg.logMsg("GET_GROUPS: Connection is invalid available " + _index.ToString(), LogItemSeverity.ERROR);
                    }
                    oLogMsg.logMsg("GET_GROUPS: Connection is invalid " + ManagerIndex.ToString() + " " + htConnection_Object.Count.ToString(), LogItemSeverity.ERROR);

                }
            }
            catch (Exception e)
            {
                _result.ERROR_MSG = "Failed to fetch the groups ";
                oLogMsg.logMsg("GET_GROUPS " + e.Message.ToString(), LogItemSeverity.ERROR);
            }

            return _result;
        }

        /// <summary>
        /// Gathers the contact and account details of users in the groups of this manager.
        /// Groups whose user request fails are logged and skipped, and the users from other groups
        /// are still returned.
        /// </summary>
        public List<MT_USERS> GET_MGR_USERS_ALL(ulong ManagerID)
        {
            // Users from all groups go into one flat list. A user returned by more than one group
            // request appears once per such request.
            List<MT_USERS> _Users = new List<MT_USERS>();

            try
            {
                // The manager record is read through m_Admin by ManagerID. If that read fails, the
                // method returns an empty list without logging.
                MetaQuotes.MT5CommonAPI.CIMTConManager oManager = m_Admin.ManagerCreate();
                MetaQuotes.MT5CommonAPI.MTRetCode _op = m_Admin.ManagerGet(ManagerID, oManager);
                if (_op == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                {
                    uint _count = oManager.GroupTotal();

                    for (uint i = 0; i < _count; i++)
                    {
                        // GroupNext(i) here returns the group text itself rather than filling an
                        // object, and a null value is skipped.
                        string _groups = oManager.GroupNext(i);
                        if (_groups != null)
                        {

                            MetaQuotes.MT5CommonAPI.CIMTUserArray oUser = m_Admin.UserCreateArray();

                            // UserRequestArray fills oUser with the users for this group text. A
                            // failure is logged with its return code, and the loop moves on to the
                            // next group.
                            MetaQuotes.MT5CommonAPI.MTRetCode _op1 = m_Admin.UserRequestArray(_groups, oUser);
                            if (_op1 == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                            {
                                MetaQuotes.MT5CommonAPI.CIMTUser[] _ay_users = oUser.ToArray();
                                for (int j = 0; j < _ay_users.Length; j++)
                                {
                                    MetaQuotes.MT5CommonAPI.CIMTUser _item = _ay_users[j];

                                    MT_USERS lst_Users = new MT_USERS();
                                    // The names are joined with a single space, so a user with
                                    // neither name set gets a lone space.
                                    lst_Users.NF = _item.FirstName() + " " + _item.LastName();
                                    lst_Users.E = _item.EMail();
                                    lst_Users.P = _item.Phone();
                                    lst_Users.A = _item.Address();
                                    lst_Users.C = _item.City();
                                    lst_Users.Z = _item.ZIPCode();
                                    lst_Users.S = _item.State();
                                    lst_Users.CY = _item.Country();
                                    lst_Users.ACo = _item.CommissionDaily();
                                    lst_Users.GP = _item.Group();
                                    lst_Users.AC = (long)_item.Login();

                                    // Registration and last-access values are added as seconds to
                                    // the dtConstant base time. For example, 90 gives dtConstant
                                    // plus one minute thirty seconds, formatted with dots between
                                    // the date parts and a milliseconds suffix.
                                    var _reg_sec = _item.Registration();
                                    DateTime _regn = dtConstant.AddSeconds((double)_reg_sec);
                                    lst_Users.Re = _regn.ToString("yyyy.MM.dd HH:mm:ss.fff");
                                    var _lastacc_sec = _item.LastAccess();
                                    DateTime _lastacc = dtConstant.AddSeconds((double)_lastacc_sec);
                                    lst_Users.LA = _lastacc.ToString("yyyy.MM.dd HH:mm:ss.fff");
                                    _Users.Add(lst_Users);

                                }
                            }
                            else
                            {
                                oLogMsg.logMsg("GET_ALL_USERS: Error no user found - " + _op1.ToString(), LogItemSeverity.ERROR);
                            }

                        }
                    }

                }
            }
            catch (Exception)
            {
                // On an exception the message itself is not logged. Instead, the manager info
                // saved under the ManagerIndex key of htMgrIndex_Manager_Index is passed to
                // INITIAL_ADD_MANAGER to connect again. A Result above 0 is logged as a reconnect
                // and anything else as a failure. The users gathered before the exception are
                // still returned.
                if (htMgrIndex_Manager_Index.Contains(ManagerIndex))
                {
                    MT_MANAGER_INFO oManager = (MT_MANAGER_INFO)htMgrIndex_Manager_Index[ManagerIndex];
                    Ret_INT _ret = INITIAL_ADD_MANAGER(oManager);
                    if (_ret.Result > 0)
                    {
                        oLogMsg.logMsg("GET_USERS_BYGRP: Reconnected exception ", LogItemSeverity.ERROR);
                    }
                    else
                    {
                        oLogMsg.logMsg("GET_USERS_BYGRP: Failed to reconnect exception", LogItemSeverity.ERROR);
                    }
                }
            }

            return _Users;
        }

        /// <summary>
        /// Looks up one symbol entry of one group: Reserve1 carries the group name and Reserve2 the
        /// symbol path to match. All fields keep their defaults when the group cannot be read or no
        /// path matches.
        /// </summary>
        public MQ_GRP_SYMBOL_INFO GET_GRP_SYMBOL_INFO(MT_PARAM oParam)
        {
            MQ_GRP_SYMBOL_INFO _Info = new MQ_GRP_SYMBOL_INFO();

            try
            {
                string _group = oParam.Reserve1;
                string _Symbol = (oParam.Reserve2);

                MetaQuotes.MT5CommonAPI.CIMTConGroup oGrp = m_Admin.GroupCreate();
                MetaQuotes.MT5CommonAPI.MTRetCode _op_g = m_Admin.GroupGet(_group, oGrp);
                if (_op_g == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                {
                    uint _Symbols_Count = oGrp.SymbolTotal();
                    for (uint Smb = 0; Smb < _Symbols_Count; Smb++)
                    {
                        CIMTConGroupSymbol oGrpSmbInfo = m_Admin.GroupSymbolCreate();
                        oGrp.SymbolNext(Smb, oGrpSmbInfo);

                        string _sym = oGrpSmbInfo.Path();
                        // The match ignores case by upper-casing both sides. The loop does not
                        // stop at a match, so if several entries match, the last one read wins. A
                        // null Reserve2 would throw here and be logged.
                        if (_sym.ToUpper() == _Symbol.ToUpper())
                        {
                            _Info.sSpread_Diff = oGrpSmbInfo.SpreadDiff();
                            // Volume settings are cast to int, which drops any fractional part.
                            _Info.sMin = (int)oGrpSmbInfo.VolumeMin();
                            _Info.sMax = (int)oGrpSmbInfo.VolumeMax();
                            _Info.sStep = (int)oGrpSmbInfo.VolumeStep();
                            _Info.sSpread_Bal = oGrpSmbInfo.SpreadDiffBalance();
                            _Info.sSymbol = _sym;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                oLogMsg.logMsg("GET_GRP_SYMBOL_INFO " + e.Message.ToString(), LogItemSeverity.ERROR);
            }

            return _Info;
        }

        /// <summary>
        /// Returns the last two backslash-separated parts of each symbol path in the group, as Secu
        /// and Symbol pairs. The list is empty when GroupGet fails.
        /// </summary>
        public List<MQ_MGR_GRP_SYMBOL> GET_GRP_SYMBOL(string _Grp)
        {
            List<MQ_MGR_GRP_SYMBOL> _SmbInfo = new List<MQ_MGR_GRP_SYMBOL>();

            try
            {
                {
                    MetaQuotes.MT5CommonAPI.CIMTConGroup oGrp = m_Admin.GroupCreate();
                    MetaQuotes.MT5CommonAPI.MTRetCode _op_g = m_Admin.GroupGet(_Grp, oGrp);
                    if (_op_g == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                    {
                        uint _Symbols_Count = oGrp.SymbolTotal();
                        for (uint Smb = 0; Smb < _Symbols_Count; Smb++)
                        {
                            CIMTConGroupSymbol oGrpSmbInfo = m_Admin.GroupSymbolCreate();
                            MetaQuotes.MT5CommonAPI.MTRetCode _op1 = oGrp.SymbolNext(Smb, oGrpSmbInfo);

                            string _sym = oGrpSmbInfo.Path();
                            // For example, the path Forex\Majors\EURUSD gives Secu "Majors" and
                            // Symbol "EURUSD". A path with no backslash splits into one item and
                            // is skipped.
                            string[] _items = _sym.Split('\\');
                            if (_items.Length > 1)
                            {
                                // A pair is added only when SymbolNext read this index.
                                if (_op1 == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                                {
                                    string _secu = _items[_items.Length - 2];
                                    string _Symbol = _items[_items.Length - 1];

                                    MQ_MGR_GRP_SYMBOL _temp = new MQ_MGR_GRP_SYMBOL();
                                    _temp.Secu = _secu;
                                    _temp.Symbol = _Symbol;
                                    _SmbInfo.Add(_temp);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                oLogMsg.logMsg("GET_MGR_GRP_INFO: " + e.Message.ToString(), LogItemSeverity.ERROR);
            }

            return _SmbInfo;
        }

        /// <summary>
        /// Builds a display summary of one group. If GroupGet fails, every field keeps its default.
        /// </summary>
        public MTM_GRP_INFO GET_MGR_GRP_INFO(string Group)
        {
            MTM_GRP_INFO _GrpInfo = new MTM_GRP_INFO();

            try
            {
                {
                    MetaQuotes.MT5CommonAPI.CIMTConGroup oGrp = m_Admin.GroupCreate();
                    MetaQuotes.MT5CommonAPI.MTRetCode _op_g = m_Admin.GroupGet(Group, oGrp);
                    if (_op_g == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                    {
                        _GrpInfo.Group = oGrp.Group(); ;
                        _GrpInfo.Currency = oGrp.Currency();
                        _GrpInfo.Company = oGrp.Company(); ;
                        // Server is always set to an empty string here, unlike GET_ADM_GROUPS_BRF,
                        // which looks the name up.
                        _GrpInfo.Server = "";

                        MetaQuotes.MT5CommonAPI.CIMTConGroup.EnMarginMode _Mode = oGrp.MarginMode();
                        _GrpInfo.Mode = _Mode;
                        // Type and RiskMgr are derived from the margin mode. Exchange gives "Stock
                        // Exchange" and keeps "Netting". Hedging gives "Retail Forex" and
                        // "Hedged". Any other mode gives "Retail Forex" and "Netting".
                        _GrpInfo.Type = "Netting";
                        if (_GrpInfo.Mode == EN_MARGIN_MODE.Exchange)
                            _GrpInfo.RiskMgr = "Stock Exchange";
                        else
                        {
                            _GrpInfo.RiskMgr = "Retail Forex";
                            if (_GrpInfo.Mode == EN_MARGIN_MODE.Hedging)
                                _GrpInfo.Type = "Hedged";
                        }

                        double _Margin = oGrp.MarginCall();
                        double _StopOut = oGrp.MarginStopOut();
                        // The margin call and stop-out levels are joined into one text, so 100 and
                        // 50 become "100 / 50%". double.ToString() follows the current culture, so
                        // a value like 50.5 can show a comma as its decimal mark.
                        string _Margin_Out = _Margin.ToString() + " / " + _StopOut.ToString() + "%";
                        _GrpInfo.Margin = _Margin_Out;

                        _GrpInfo.Currency = oGrp.Currency();
                    }
                }
            }
            catch (Exception e)
            {
                oLogMsg.logMsg("GET_MGR_GRP_INFO: " + e.Message.ToString(), LogItemSeverity.ERROR);
            }

            return _GrpInfo;
        }

        /// <summary>
        /// Builds the same summary as GET_MGR_GRP_INFO for each group text in the manager's record.
        /// Texts that GroupGet cannot resolve are skipped, and an empty list comes back when the
        /// manager record cannot be read.
        /// </summary>
        public List<MTM_GRP_INFO> GET_MGR_GROUPS(ulong ManagerID)
        {
            List<MTM_GRP_INFO> _GrpInfo = new List<MTM_GRP_INFO>();

            try
            {
                MetaQuotes.MT5CommonAPI.CIMTConManager oManager = m_Admin.ManagerCreate();
                MetaQuotes.MT5CommonAPI.MTRetCode _op = m_Admin.ManagerGet(ManagerID, oManager);
                if (_op == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                {
                    uint _count = oManager.GroupTotal();

                    for (uint i = 0; i < _count; i++)
                    {
                        // The group text is passed straight to GroupGet, without the null check
                        // used in GET_MGR_USERS_ALL.
                        string _grp_i = oManager.GroupNext(i);

                        MetaQuotes.MT5CommonAPI.CIMTConGroup oGrp = m_Admin.GroupCreate();
                        MetaQuotes.MT5CommonAPI.MTRetCode _op_g = m_Admin.GroupGet(_grp_i, oGrp);
                        if (_op_g == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                        {

                            MTM_GRP_INFO _Grp_item = new MTM_GRP_INFO();
                            _Grp_item.Group = oGrp.Group(); ;
                            _Grp_item.Currency = oGrp.Currency();
                            _Grp_item.Company = oGrp.Company(); ;
                            _Grp_item.Server = "";

                            MetaQuotes.MT5CommonAPI.CIMTConGroup.EnMarginMode _Mode = oGrp.MarginMode();
                            _Grp_item.Mode = _Mode;
                            _Grp_item.Type = "Netting";
                            if (_Grp_item.Mode == EN_MARGIN_MODE.Exchange)
                                _Grp_item.RiskMgr = "Stock Exchange";
                            else
                            {
                                _Grp_item.RiskMgr = "Retail Forex";
                                if (_Grp_item.Mode == EN_MARGIN_MODE.Hedging)
                                    _Grp_item.Type = "Hedged";
                            }

                            double _Margin = oGrp.MarginCall();
                            double _StopOut = oGrp.MarginStopOut();
                            string _Margin_Out = _Margin.ToString() + " / " + _StopOut.ToString() + "%";
                            _Grp_item.Margin = _Margin_Out;

                            _Grp_item.Currency = oGrp.Currency();
                            _GrpInfo.Add(_Grp_item);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                oLogMsg.logMsg("GET_MGR_GROUPS " + e.Message.ToString(), LogItemSeverity.ERROR);
            }

            return _GrpInfo;
        }

        /// <summary>
        /// Lists the name of every group through the admin connection m_Admin, and ManagerIndex is
        /// not read. Groups whose GroupNext fails are left out. An exception sets ERROR_MSG while
        /// keeping the names read so far.
        /// </summary>
        public GROUP_ALL GET_ADM_GROUPS(int ManagerIndex)
        {
            GROUP_ALL _result = new GROUP_ALL();
            _result.lstGroups = new List<string>();

            try
            {
                uint Count = m_Admin.GroupTotal();
                for (uint i = 0; i < Count; i++)
                {
                    MetaQuotes.MT5CommonAPI.CIMTConGroup oGrp = m_Admin.GroupCreate();

                    MetaQuotes.MT5CommonAPI.MTRetCode _op = m_Admin.GroupNext(i, oGrp);
                    if (_op == MetaQuotes.MT5CommonAPI.MTRetCode.MT_RET_OK)
                    {
                        string _groups = oGrp.Group();
                        _result.lstGroups.Add(_groups);
                    }

                }
            }
            catch (Exception e)
            {
                _result.ERROR_MSG = "Failed to fetch the groups ";
                oLogMsg.logMsg("GET_ADM_GROUPS " + e.Message.ToString(), LogItemSeverity.ERROR);
            }

            return _result;
        }

        /// <summary>
        /// Returns manager-log entries that mention an account, taken from a time window that ends
        /// at the server's current time.
        /// </summary>
        public List<MQ_USR_LOGS> GET_USR_LOGS(MQ_LOG_REQ oReq)
        {
            List<MQ_USR_LOGS> _Logs = new List<MQ_USR_LOGS>();

            try
            {
                string _match = oReq.Account.ToString();
                // The window length is 10 * 60 * 1000 = 600000, in whatever units TimeServer()
                // returns. The start of the window is that amount before the end.
                long _period = 10 * 60 * 1000;
                MetaQuotes.MT5CommonAPI.MTRetCode _ret_code;
                // The end of the window comes from TimeServer(), and the start is derived from it,
                // so both bounds share the server's clock.
                long _tm_end = m_Admin.TimeServer();
                long _tm_start = _tm_end - _period;

                // Logs are requested from the server id in _MainServID, with the account text
                // passed as the filter. If the request does not return MT_RET_OK, an empty list
                // comes back.
                MetaQuotes.MT5CommonAPI.MTLogRecord[] _logs = m_Admin.LoggerServerRequest(_MainServID, EnMTLogRequestMode.MODE_FIRST, MetaQuotes.MT5CommonAPI.EnMTLogType.EMTLog_Manager, _tm_start, _tm_end, oReq.Account.ToString(), out _ret_code);
                if (_ret_code == MTRetCode.MT_RET_OK)
                {
                    for (int x = 0; x < _logs.Length; x++)
                    {
                        MetaQuotes.MT5CommonAPI.MTLogRecord _item = _logs[x];

                        MQ_USR_LOGS _log = new MQ_USR_LOGS();
                        _log.Src = _item.source;
                        _log.Msg = _item.message;
                        // The account text must also appear within the first ten characters of the
                        // message. For account 12345, a message "'12345': login" matches at index
                        // 1 and is kept, while one where 12345 first appears at index 40 is
                        // dropped.
                        int _matchIndex = (_log.Msg).IndexOf(_match);
                        if (_matchIndex > -1 && _matchIndex < 10)
                        {
                            // datetime is added as seconds to dtConstant and formatted with
                            // dashes, unlike the dotted format used for users.
                            DateTime _EntryTime = dtConstant.AddSeconds(_item.datetime);
                            _log.Tm = _EntryTime.ToString("yyyy-MM-dd HH:mm:ss");
                            _Logs.Add(_log);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                oLogMsg.logMsg("GET_USR_LOGS: " + e.Message.ToString(), LogItemSeverity.ERROR);
            }

            return _Logs;
        }


        /// <summary>
        /// Lists every network server that NetServerNext can read, with its id and CPU figures.
        /// Entries whose read fails are skipped.
        /// </summary>
        public List<MQ_SERVINFO> GET_ADM_SERVERS()
        {
            List<MQ_SERVINFO> _ServInfo = new List<MQ_SERVINFO>();

            try
            {
                MetaQuotes.MT5ManagerAPI.CIMTAdminAPI v_Admin = m_Admin;
                MetaQuotes.MT5CommonAPI.CIMTConServer oMtServer = m_Admin.NetServerCreate();
                // The count and the per-index reads both go through v_Admin, which refers to the
                // same object as m_Admin.
                uint _count = v_Admin.NetServerTotal();

                for (uint i = 0; i < _count; i++)
                {
                    MetaQuotes.MT5CommonAPI.CIMTConServer _Server = m_Admin.NetServerCreate();

                    MetaQuotes.MT5CommonAPI.MTRetCode _ret = v_Admin.NetServerNext(i, _Server);
                    if (_ret == MTRetCode.MT_RET_OK)
                    {
                        MQ_SERVINFO _item = new MQ_SERVINFO();

                        // Grp receives the server's address, not a group name.
                        _item.Grp = _Server.Address();
                        _item.Serv = _Server.Name();
                        _item.CPU = _Server.CPU();
                        // The CPU count and usage figures are cast to int, and the server Id is
                        // cast to long for ServID.
                        _item.CPU_Ttl = (int)_Server.CPUTotal();
                        _item.CPU_Usage = (int)_Server.CPUUsageMax();
                        _item.CPU_Cred = (int)_Server.CPUUsageCritical();
                        _item.ServID = (long)_Server.Id();
                        _ServInfo.Add(_item);
                    }
                }
            }
            catch (Exception e)
            {
                oLogMsg.logMsg("GET_ADM_SERVERS " + e.Message.ToString(), LogItemSeverity.ERROR);
            }

            return _ServInfo;
        }
    }
}
