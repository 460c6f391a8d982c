/*
 * Reads routing rules and gateways from the MT5 server through m_Admin, turns them into plain
 * transport objects, and writes one gateway back. Both routing readers decode a route the same
 * way. Action and mode are copied, the type and request bit fields are split into lists of set
 * flag values, dealer logins are collected, and each condition's value is read by its operand type
 * and stored as text. GET_ADM_ROUTING scans every route and keeps those named for one manager,
 * while GET_ADM_ROUTING_TAG loads a single route by tag. ADD_MODIFY_ADM_GATEWAY loads a gateway by
 * name, replaces its settings and lists, and saves it, and GET_ADM_GATEWAY lists all gateways.
 * Each method catches exceptions, logs them and returns what it had built so far, so errors show
 * up only in the log and in an empty, partial or false result.
 */
using LoggerNxLib;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;
using StructNxLib;
using System;
using System.Collections.Generic;

namespace MT5ManagerAPI
{
    public partial class MT5ManagerAPI
    {
        #region MT5 Admin

        /// <summary>
        /// Returns the routes that belong to oParam.ManagerID, where a route belongs to a manager
        /// when its name is exactly two '_'-separated parts and the second part parses to that ID.
        /// The server's routes are walked by index from 0 to RouteTotal. A route that cannot be
        /// fetched or does not match is skipped without a log entry. On an exception the routes
        /// collected before it are still returned.
        /// </summary>
        public List<MQ_ROUTING_GET> GET_ADM_ROUTING(MQ_MGR_DATA_REQ_BY_MID oParam)
        {
            List<MQ_ROUTING_GET> oResp = new List<MQ_ROUTING_GET>();

            try
            {
                oLogMsg.logMsg("GET_ADM_ROUTING " + oParam.ManagerID.ToString(), LogItemSeverity.NOTICE);

                int iManager = oParam.ManagerID;

                CIMTConCondition cConnCond = m_Admin.RouteConditionCreate();

                uint iTotal = m_Admin.RouteTotal();

                // RouteNext fills the route object for index i. The loop stops at the total read
                // once, before the loop starts.
                for (uint i = 0; i < iTotal; i++)
                {
                    // A fresh route object is created for every index, so no fields carry over
                    // from the previous route.
                    CIMTConRoute cRoute = m_Admin.RouteCreate();

                    MTRetCode oCode = m_Admin.RouteNext(i, cRoute);
                    if (oCode == MTRetCode.MT_RET_OK)
                    {
                        string sRouteName = cRoute.Name();

                        // Example with ManagerID 1005. "Dealing_1005" splits into two parts and
                        // 1005 matches, so it is kept. "Dealing_A_1005" gives three parts and
                        // "Dealing_x" fails TryParse, so both are skipped, as is a name with no
                        // '_' at all.
                        string[] tRouteName = sRouteName.Split('_');
                        if (tRouteName.Length == 2)
                        {
                            int iMan;

                            if (int.TryParse(tRouteName[1], out iMan) && iMan == iManager)
                            {
                                CIMTConRoute.EnRouteAction iAction = cRoute.Action();
                                CIMTConRoute.EnRouteFlags oRequest = cRoute.Request();
                                CIMTConRoute.EnRouteMode iMode = cRoute.Mode();
                                CIMTConRoute.EnTypeFlags oFlag = cRoute.Type();

                                var oRoute = new MQ_ROUTING_GET();
                                oRoute.oAction = (int)iAction;
                                oRoute.Name = sRouteName;

                                oRoute.lstReq = new List<int>();
                                oRoute.lstFlag = new List<int>();
                                oRoute.lstCondition = new List<MQ_ROUTING_CONDITION_IN>();
                                oRoute.lstLogin = new List<long>();

                                // The uint parameter is cast to int. In C#'s default unchecked
                                // context, a value above 2147483647 comes out negative.
                                oRoute.Value = (int)cRoute.ParamUInt();

                                // Any mode other than ROUTE_MODE_ENABLED is reported as DISABLE.
                                if (iMode == CIMTConRoute.EnRouteMode.ROUTE_MODE_ENABLED) oRoute.oStatus = ENABLE_DISABLE.ENABLE;
                                else oRoute.oStatus = ENABLE_DISABLE.DISABLE;

                                // Splits the type bit field into the list of flag values it
                                // contains, in the order of these checks. A zero field gives [0].
                                // Example: 5 gives [1, 4], and 255 gives [255, 1, 16, 4, 64, 2, 8,
                                // 32, 128], because the 255 entry is added alongside the single
                                // bits, not in place of them.
                                if ((int)oFlag == 0) oRoute.lstFlag.Add(0);
                                if (((int)oFlag & 255) == 255) oRoute.lstFlag.Add(255);
                                if (((int)oFlag & 1) == 1) oRoute.lstFlag.Add(1);
                                if (((int)oFlag & 16) == 16) oRoute.lstFlag.Add(16);
                                if (((int)oFlag & 4) == 4) oRoute.lstFlag.Add(4);
                                if (((int)oFlag & 64) == 64) oRoute.lstFlag.Add(64);
                                if (((int)oFlag & 2) == 2) oRoute.lstFlag.Add(2);
                                if (((int)oFlag & 8) == 8) oRoute.lstFlag.Add(8);
                                if (((int)oFlag & 32) == 32) oRoute.lstFlag.Add(32);
                                if (((int)oFlag & 128) == 128) oRoute.lstFlag.Add(128);

                                // Splits the request bit field the same way, with 33554431
                                // standing for all 25 low bits set. Example: 513 gives [512, 1].
                                // Bits 1024, 4096, 8192 and 16384 have no check of their own here,
                                // so they appear only through the 33554431 entry when every low
                                // bit is set. The 0 entry is added only when the whole field is
                                // zero.
                                if (((int)oRequest & 512) == 512) oRoute.lstReq.Add(512);
                                if (((int)oRequest & 33554431) == 33554431) oRoute.lstReq.Add(33554431);
                                if (((int)oRequest & 16777216) == 16777216) oRoute.lstReq.Add(16777216);
                                if (((int)oRequest & 8388608) == 8388608) oRoute.lstReq.Add(8388608);
                                if (((int)oRequest & 2097152) == 2097152) oRoute.lstReq.Add(2097152);
                                if (((int)oRequest & 524288) == 524288) oRoute.lstReq.Add(524288);
                                if (((int)oRequest & 131072) == 131072) oRoute.lstReq.Add(131072);
                                if (((int)oRequest & 1048576) == 1048576) oRoute.lstReq.Add(1048576);
                                if (((int)oRequest & 4194304) == 4194304) oRoute.lstReq.Add(4194304);
                                if (((int)oRequest & 65536) == 65536) oRoute.lstReq.Add(65536);
                                if (((int)oRequest & 262144) == 262144) oRoute.lstReq.Add(262144);
                                if (((int)oRequest & 16) == 16) oRoute.lstReq.Add(16);
                                if (((int)oRequest & 32768) == 32768) oRoute.lstReq.Add(32768);
                                if (((int)oRequest & 4) == 4) oRoute.lstReq.Add(4);
                                if (((int)oRequest & 8) == 8) oRoute.lstReq.Add(8);
                                if (((int)oRequest & 128) == 128) oRoute.lstReq.Add(128);
                                if ((int)oRequest == 0) oRoute.lstReq.Add(0);
                                if (((int)oRequest & 32) == 32) oRoute.lstReq.Add(32);
                                if (((int)oRequest & 1) == 1) oRoute.lstReq.Add(1);
                                if (((int)oRequest & 256) == 256) oRoute.lstReq.Add(256);
                                if (((int)oRequest & 2) == 2) oRoute.lstReq.Add(2);
                                if (((int)oRequest & 2048) == 2048) oRoute.lstReq.Add(2048);
                                if (((int)oRequest & 64) == 64) oRoute.lstReq.Add(64);

                                // Collects the login of each dealer attached to the route, widened
                                // from the API's value to long. Dealers that DealerNext fails to
                                // return are left out, so the list can be shorter than
                                // DealerTotal.
                                uint iDealer = cRoute.DealerTotal();
                                for (uint j = 0; j < iDealer; j++)
                                {
                                    CIMTConRouteDealer cDealer = m_Admin.RouteDealerCreate();

                                    MTRetCode nCode = cRoute.DealerNext(j, cDealer);
                                    if (nCode == MTRetCode.MT_RET_OK)
                                    {
                                        long iLogin = (long)cDealer.Login();
                                        oRoute.lstLogin.Add(iLogin);
                                    }
                                }

                                // Each condition keeps its rule, condition kind and operand type
                                // as raw ints. Only its value is converted, and the conversion
                                // depends on the operand type.
                                uint iCond = cRoute.ConditionTotal();
                                for (uint j = 0; j < iCond; j++)
                                {
                                    CIMTConCondition cCond = m_Admin.RouteConditionCreate();

                                    MTRetCode nCode = cRoute.ConditionNext(j, cCond);
                                    if (nCode == MTRetCode.MT_RET_OK)
                                    {
                                        MQ_ROUTING_CONDITION_IN cTmp = new MQ_ROUTING_CONDITION_IN();

                                        CIMTConCondition.EnConditionRule iRule = cCond.Rule();
                                        CIMTConCondition.EnRouteCondition iCondition = cCond.Condition();
                                        CIMTConCondition.EnConditionType iValue = cCond.ValueType();

                                        cTmp.oCondType = (int)iValue;
                                        cTmp.oCond = (int)iCondition;
                                        cTmp.oCondRule = (int)iRule;

                                        // At most one of the following branches matches, chosen by
                                        // the operand type. Strings are stored as they are, and
                                        // every other type goes through ToString. Double and money
                                        // values are therefore formatted with the current culture,
                                        // and booleans become "True" or "False". An operand type
                                        // that none of these branches lists leaves Value unset.
                                        if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_TIME)
                                        {
                                            uint value = cCond.ValueTime();
                                            cTmp.Value = value.ToString();
                                        }

                                        if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_BOOL)
                                        {
                                            bool value = cCond.ValueBool();
                                            cTmp.Value = value.ToString();
                                        }

                                        if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_COLOR)
                                        {
                                            uint value = cCond.ValueColor();
                                            cTmp.Value = value.ToString();
                                        }

                                        if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_DOUBLE)
                                        {
                                            double value = cCond.ValueDouble();
                                            cTmp.Value = value.ToString();
                                        }

                                        if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_INT)
                                        {
                                            long value = cCond.ValueInt();
                                            cTmp.Value = value.ToString();
                                        }

                                        if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_LEVERAGE)
                                        {
                                            long value = cCond.ValueLeverage();
                                            cTmp.Value = value.ToString();
                                        }

                                        if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_MONEY)
                                        {
                                            double value = cCond.ValueMoney();
                                            cTmp.Value = value.ToString();
                                        }

                                        if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_STRING)
                                        {
                                            string value = cCond.ValueString();
                                            cTmp.Value = value;
                                        }

                                        if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_UINT)
                                        {
                                            ulong value = cCond.ValueUInt();
                                            cTmp.Value = value.ToString();
                                        }

                                        if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_VOLUME)
                                        {
                                            ulong value = cCond.ValueVolume();
                                            cTmp.Value = value.ToString();
                                        }

                                        if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_WKDAY)
                                        {
                                            uint value = cCond.ValueWeekDay();
                                            cTmp.Value = value.ToString();
                                        }

                                        oRoute.lstCondition.Add(cTmp);
                                    }
                                }

                                // The route is added only after its flags, dealers and conditions
                                // are complete, so an exception part way through drops this route
                                // but keeps those added earlier.
                                oResp.Add(oRoute);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text is logged at ERROR level, and the routes gathered so far are
                // still returned below.
                oLogMsg.logMsg("GET_ADM_ROUTING " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }

            return oResp;
        }

        /// <summary>
        /// Loads one route by oParam.Tag and decodes it as GET_ADM_ROUTING does, with no
        /// manager-name filter. If RouteGet fails, the returned object has none of its fields or
        /// lists assigned here. Unlike the list method, Value is not filled, so it keeps whatever a
        /// new MQ_ROUTING_GET starts with.
        /// </summary>
        public MQ_ROUTING_GET GET_ADM_ROUTING_TAG(MQ_MGR_DATA_REQ_BY_TAG oParam)
        {
            MQ_ROUTING_GET oResp = new MQ_ROUTING_GET();

            try
            {
                oLogMsg.logMsg("GET_ADM_ROUTING_TAG " + oParam.Tag.ToString(), LogItemSeverity.NOTICE);

                int iManager = oParam.ManagerID;

                CIMTConRoute cRoute = m_Admin.RouteCreate();

                // The tag is handed straight to RouteGet. Only MT_RET_OK leads to decoding.
                MTRetCode oCode = m_Admin.RouteGet(oParam.Tag, cRoute);
                if (oCode == MTRetCode.MT_RET_OK)
                {
                    string sRouteName = cRoute.Name();

                    CIMTConRoute.EnRouteAction iAction = cRoute.Action();
                    CIMTConRoute.EnRouteFlags oRequest = cRoute.Request();
                    CIMTConRoute.EnRouteMode iMode = cRoute.Mode();
                    CIMTConRoute.EnTypeFlags oFlag = cRoute.Type();

                    oResp.oAction = (int)iAction;
                    oResp.Name = sRouteName;

                    // The lists are created only inside this success branch, so a failed lookup
                    // returns them unassigned.
                    oResp.lstReq = new List<int>();
                    oResp.lstFlag = new List<int>();
                    oResp.lstCondition = new List<MQ_ROUTING_CONDITION_IN>();
                    oResp.lstLogin = new List<long>();

                    if (iMode == CIMTConRoute.EnRouteMode.ROUTE_MODE_ENABLED) oResp.oStatus = ENABLE_DISABLE.ENABLE;
                    else oResp.oStatus = ENABLE_DISABLE.DISABLE;

                    // Same type-flag decoding as in GET_ADM_ROUTING. For example, 0 gives [0] and
                    // 3 gives [1, 2].
                    if ((int)oFlag == 0) oResp.lstFlag.Add(0);
                    if (((int)oFlag & 255) == 255) oResp.lstFlag.Add(255);
                    if (((int)oFlag & 1) == 1) oResp.lstFlag.Add(1);
                    if (((int)oFlag & 16) == 16) oResp.lstFlag.Add(16);
                    if (((int)oFlag & 4) == 4) oResp.lstFlag.Add(4);
                    if (((int)oFlag & 64) == 64) oResp.lstFlag.Add(64);
                    if (((int)oFlag & 2) == 2) oResp.lstFlag.Add(2);
                    if (((int)oFlag & 8) == 8) oResp.lstFlag.Add(8);
                    if (((int)oFlag & 32) == 32) oResp.lstFlag.Add(32);
                    if (((int)oFlag & 128) == 128) oResp.lstFlag.Add(128);

                    // Same request-flag decoding as in GET_ADM_ROUTING. For example, 16 | 2 gives
                    // [16, 2], following the order of the checks.
                    if (((int)oRequest & 512) == 512) oResp.lstReq.Add(512);
                    if (((int)oRequest & 33554431) == 33554431) oResp.lstReq.Add(33554431);
                    if (((int)oRequest & 16777216) == 16777216) oResp.lstReq.Add(16777216);
                    if (((int)oRequest & 8388608) == 8388608) oResp.lstReq.Add(8388608);
                    if (((int)oRequest & 2097152) == 2097152) oResp.lstReq.Add(2097152);
                    if (((int)oRequest & 524288) == 524288) oResp.lstReq.Add(524288);
                    if (((int)oRequest & 131072) == 131072) oResp.lstReq.Add(131072);
                    if (((int)oRequest & 1048576) == 1048576) oResp.lstReq.Add(1048576);
                    if (((int)oRequest & 4194304) == 4194304) oResp.lstReq.Add(4194304);
                    if (((int)oRequest & 65536) == 65536) oResp.lstReq.Add(65536);
                    if (((int)oRequest & 262144) == 262144) oResp.lstReq.Add(262144);
                    if (((int)oRequest & 16) == 16) oResp.lstReq.Add(16);
                    if (((int)oRequest & 32768) == 32768) oResp.lstReq.Add(32768);
                    if (((int)oRequest & 4) == 4) oResp.lstReq.Add(4);
                    if (((int)oRequest & 8) == 8) oResp.lstReq.Add(8);
                    if (((int)oRequest & 128) == 128) oResp.lstReq.Add(128);
                    if ((int)oRequest == 0) oResp.lstReq.Add(0);
                    if (((int)oRequest & 32) == 32) oResp.lstReq.Add(32);
                    if (((int)oRequest & 1) == 1) oResp.lstReq.Add(1);
                    if (((int)oRequest & 256) == 256) oResp.lstReq.Add(256);
                    if (((int)oRequest & 2) == 2) oResp.lstReq.Add(2);
                    if (((int)oRequest & 2048) == 2048) oResp.lstReq.Add(2048);
                    if (((int)oRequest & 64) == 64) oResp.lstReq.Add(64);

                    // Dealer logins are gathered as in the list method, and failed DealerNext
                    // calls are skipped.
                    uint iDealer = cRoute.DealerTotal();
                    for (uint j = 0; j < iDealer; j++)
                    {
                        CIMTConRouteDealer cDealer = m_Admin.RouteDealerCreate();

                        MTRetCode nCode = cRoute.DealerNext(j, cDealer);
                        if (nCode == MTRetCode.MT_RET_OK)
                        {
                            long iLogin = (long)cDealer.Login();
                            oResp.lstLogin.Add(iLogin);
                        }
                    }

                    uint iCond = cRoute.ConditionTotal();
                    for (uint j = 0; j < iCond; j++)
                    {
                        CIMTConCondition cCond = m_Admin.RouteConditionCreate();

                        MTRetCode nCode = cRoute.ConditionNext(j, cCond);
                        if (nCode == MTRetCode.MT_RET_OK)
                        {
                            MQ_ROUTING_CONDITION_IN cTmp = new MQ_ROUTING_CONDITION_IN();

                            CIMTConCondition.EnConditionRule iRule = cCond.Rule();
                            CIMTConCondition.EnRouteCondition iCondition = cCond.Condition();
                            CIMTConCondition.EnConditionType iValue = cCond.ValueType();

                            cTmp.oCondType = (int)iValue;
                            cTmp.oCond = (int)iCondition;
                            cTmp.oCondRule = (int)iRule;

                            // Value conversion by operand type matches GET_ADM_ROUTING. Unlisted
                            // types leave Value unset, and numbers are formatted with the current
                            // culture.
                            if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_TIME)
                            {
                                uint value = cCond.ValueTime();
                                cTmp.Value = value.ToString();
                            }

                            if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_BOOL)
                            {
                                bool value = cCond.ValueBool();
                                cTmp.Value = value.ToString();
                            }

                            if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_COLOR)
                            {
                                uint value = cCond.ValueColor();
                                cTmp.Value = value.ToString();
                            }

                            if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_DOUBLE)
                            {
                                double value = cCond.ValueDouble();
                                cTmp.Value = value.ToString();
                            }

                            if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_INT)
                            {
                                long value = cCond.ValueInt();
                                cTmp.Value = value.ToString();
                            }

                            if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_LEVERAGE)
                            {
                                long value = cCond.ValueLeverage();
                                cTmp.Value = value.ToString();
                            }

                            if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_MONEY)
                            {
                                double value = cCond.ValueMoney();
                                cTmp.Value = value.ToString();
                            }

                            if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_STRING)
                            {
                                string value = cCond.ValueString();
                                cTmp.Value = value;
                            }

                            if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_UINT)
                            {
                                ulong value = cCond.ValueUInt();
                                cTmp.Value = value.ToString();
                            }

                            if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_VOLUME)
                            {
                                ulong value = cCond.ValueVolume();
                                cTmp.Value = value.ToString();
                            }

                            if (iValue == CIMTConCondition.EnConditionType.ROUTE_OPERAND_TYPE_WKDAY)
                            {
                                uint value = cCond.ValueWeekDay();
                                cTmp.Value = value.ToString();
                            }

                            oResp.lstCondition.Add(cTmp);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_ADM_ROUTING " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }

            return oResp;
        }

        /// <summary>
        /// Writes a gateway built from oGateway, keyed by its name, and reports success only when
        /// GatewayUpdate returns MT_RET_OK. Any exception, such as a null list in oGateway, is
        /// logged and leaves Result false. Groups, symbols, translations and parameters are each
        /// cleared and then refilled, so the saved gateway holds exactly the lists passed in.
        /// </summary>
        public Ret_BOOL ADD_MODIFY_ADM_GATEWAY(MQ_GATEWAY oGateway)
        {
            Ret_BOOL oResp = new Ret_BOOL();
            // Result starts false and becomes true only after a successful update.
            oResp.Result = false;

            try
            {
                string sGatewayName = oGateway.Name;

                var iGateway = m_Admin.GatewayCreate();

                // The return code of the lookup is not examined. The fields below are set on
                // whatever object the call leaves behind, whether or not a gateway with this name
                // was found.
                m_Admin.GatewayGet(sGatewayName, iGateway);

                iGateway.Name(sGatewayName);
                iGateway.Module(oGateway.Module);

                // The ID is set to 10 every time this method runs.
                iGateway.ID(10);

                iGateway.TradingLogin(oGateway._trLogin);
                iGateway.TradingPassword(oGateway._trPass);
                iGateway.TradingServer(oGateway._trServer);
                // Any status other than ENABLE saves the gateway as disabled.
                if (oGateway.Status == ENABLE_DISABLE.ENABLE) iGateway.Mode(CIMTConGateway.EnGatewayMode.GATEWAY_MODE_ENABLED);
                else iGateway.Mode(CIMTConGateway.EnGatewayMode.GATEWAY_MODE_DISABLED);

                // Clearing first makes the group list a replacement rather than an addition.
                // Without it, saving the same gateway twice could leave repeated groups.
                iGateway.GroupClear();
                for (int i = 0; i < oGateway.lstGrp.Count; i++)
                {
                    string sGrp = oGateway.lstGrp[i];

                    iGateway.GroupAdd(sGrp);
                }

                iGateway.SymbolClear();
                for (int i = 0; i < oGateway.lstSymbol.Count; i++)
                {
                    string sSymbol = oGateway.lstSymbol[i];

                    iGateway.SymbolAdd(sSymbol);
                }

                // Each translation entry becomes a new translate object carrying the source, the
                // bid and ask markups and the target symbol, added in the order of
                // oGateway.lstTrans.
                iGateway.TranslateClear();
                for (int i = 0; i < oGateway.lstTrans.Count; i++)
                {
                    MQ_GW_TRANSLATE sMap = oGateway.lstTrans[i];

                    var cNewMap = m_Admin.GatewayTranslateCreate();

                    cNewMap.Source(sMap.Source);
                    cNewMap.BidMarkup(sMap.Bid_MP);
                    cNewMap.AskMarkup(sMap.Ask_MP);
                    cNewMap.Symbol(sMap.Symbol);

                    iGateway.TranslateAdd(cNewMap);
                }

                // Every parameter value is written through ValueString, whatever type the
                // parameter has on the server.
                iGateway.ParameterClear();
                uint iTmp = iGateway.ParameterTotal();
                for (int i = 0; i < oGateway.lstParam.Count; i++)
                {
                    MQ_GW_PARAM oParam = oGateway.lstParam[i];

                    var cParam = m_Admin.GatewayParamCreate();

                    cParam.Name(oParam.Name);
                    cParam.ValueString(oParam.Value);

                    iGateway.ParameterAdd(cParam);
                }

                // All changes go to the server in this single call. Nothing set above takes effect
                // until it succeeds.
                var bStatus = m_Admin.GatewayUpdate(iGateway);

                if (bStatus == MTRetCode.MT_RET_OK)
                {
                    oResp.Result = true;
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("ADD_MODIFY_ADM_GATEWAY " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }

            return oResp;
        }

        /// <summary>
        /// Lists every gateway on the server with its status, credentials, groups, symbols,
        /// translations and parameters. oParam is not read. Gateways that GatewayNext cannot return
        /// are skipped. On an exception, the gateways gathered so far are returned.
        /// </summary>
        public List<MQ_GATEWAY> GET_ADM_GATEWAY(MQ_MGR_DATA_REQ_BY_MID oParam)
        {
            List<MQ_GATEWAY> oResp = new List<MQ_GATEWAY>();

            try
            {
                uint iTotal = m_Admin.GatewayTotal();

                for (uint i = 0; i < iTotal; i++)
                {
                    // The lists are created before the fetch, so every gateway that is added
                    // carries non-null lists, which may be empty.
                    MQ_GATEWAY oPop = new MQ_GATEWAY();
                    oPop.lstParam = new List<MQ_GW_PARAM>();
                    oPop.lstSymbol = new List<string>();
                    oPop.lstTrans = new List<MQ_GW_TRANSLATE>();
                    oPop.lstGrp = new List<string>();

                    CIMTConGateway cGateway = m_Admin.GatewayCreate();

                    MTRetCode oCode = m_Admin.GatewayNext(i, cGateway);
                    if (oCode == MTRetCode.MT_RET_OK)
                    {
                        CIMTConGateway.EnGatewayMode iMode = cGateway.Mode();

                        uint iGrp = cGateway.GroupTotal();
                        for (uint j = 0; j < iGrp; j++)
                        {
                            string sGrp = cGateway.GroupNext(j);
                            oPop.lstGrp.Add(sGrp);
                        }

                        // Status defaults to DISABLE and is raised to ENABLE only for
                        // GATEWAY_MODE_ENABLED.
                        oPop.Status = ENABLE_DISABLE.DISABLE;
                        if (iMode == CIMTConGateway.EnGatewayMode.GATEWAY_MODE_ENABLED) oPop.Status = ENABLE_DISABLE.ENABLE;

                        oPop.Name = cGateway.Name();
                        oPop.Module = cGateway.Module();
                        // The trading login, password and server are copied into the result
                        // exactly as the gateway returns them.
                        oPop._trLogin = cGateway.TradingLogin();
                        oPop._trPass = cGateway.TradingPassword();
                        oPop._trServer = cGateway.TradingServer();

                        uint iSym = cGateway.SymbolTotal();
                        for (uint j = 0; j < iSym; j++)
                        {
                            string sSym = cGateway.SymbolNext(j);
                            oPop.lstSymbol.Add(sSym);
                        }

                        uint iTran = cGateway.TranslateTotal();
                        for (uint j = 0; j < iTran; j++)
                        {
                            var ncMap = m_Admin.GatewayTranslateCreate();
                            // Translations that TranslateNext fails to return are left out of
                            // lstTrans.
                            MTRetCode nTemp = cGateway.TranslateNext(j, ncMap);
                            if (nTemp == MTRetCode.MT_RET_OK)
                            {
                                MQ_GW_TRANSLATE nMap = new MQ_GW_TRANSLATE();
                                nMap.Source = ncMap.Source();
                                nMap.Bid_MP = ncMap.BidMarkup();
                                nMap.Ask_MP = ncMap.AskMarkup();
                                nMap.Symbol = ncMap.Symbol();

                                oPop.lstTrans.Add(nMap);
                            }
                        }

                        // Each parameter's value is rendered as text according to its type. A type
                        // not listed below leaves Value unset. Doubles are formatted with the
                        // current culture.
                        uint iParam = cGateway.ParameterTotal();
                        for (uint j = 0; j < iParam; j++)
                        {
                            var cParam = m_Admin.GatewayParamCreate();

                            MTRetCode cCode = cGateway.ParameterNext(j, cParam);

                            MQ_GW_PARAM oTemp = new MQ_GW_PARAM();

                            oTemp.Name = cParam.Name();


                            CIMTConParam.ParamType iType = cParam.Type();

                            if (iType == CIMTConParam.ParamType.PARAM_STRING) oTemp.Value = cParam.ValueString();
                            // Password parameters are read through Value() rather than
                            // ValueString().
                            if (iType == CIMTConParam.ParamType.PARAM_PASSWORD) oTemp.Value = cParam.Value();
                            if (iType == CIMTConParam.ParamType.PARAM_INT) oTemp.Value = cParam.ValueInt().ToString();
                            if (iType == CIMTConParam.ParamType.PARAM_DATETIME)
                            {
                                // The datetime is a count of seconds added to dtConstant. For
                                // example, 90 gives dtConstant plus 1 minute 30 seconds, formatted
                                // as "yyyy-MM-dd HH:mm:ss".
                                long lDateTimeSeconds = cParam.ValueDatetime();
                                DateTime oDateTime = dtConstant.AddSeconds(lDateTimeSeconds);
                                oTemp.Value = oDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            if (iType == CIMTConParam.ParamType.PARAM_DOUBLE) oTemp.Value = cParam.ValueFloat().ToString();
                            if (iType == CIMTConParam.ParamType.PARAM_GROUPS) oTemp.Value = cParam.ValueGroups();

                            oPop.lstParam.Add(oTemp);
                        }

                        // The gateway is added only when GatewayNext succeeded. Empty MQ_GATEWAY
                        // objects for failed indexes are discarded.
                        oResp.Add(oPop);
                    }
                }
            }
            catch (Exception ex)
            {
                oLogMsg.logMsg("GET_ADM_GATEWAY " + ex.Message.ToString(), LogItemSeverity.ERROR);
            }

            return oResp;
        }

        #endregion
    }

    /// <summary>
    /// Event handler signatures that take a sender object and a typed argument object.
    /// MT5ConnectHdlr and MT5CCHdlr have the same parameters, and MQTransHdlr names its argument
    /// qcArgs rather than e.
    /// </summary>
    public delegate void MT5TradeHdlr(object o, MT5OrderArgs e);
    public delegate void MT5DealHdlr(object o, MT5DealArgs e);
    public delegate void MT5ManagerHdlr(object o, MT5TradeArgs e);
    public delegate void MT5TransHdlr(object o, MT5TransArgs e);
    public delegate void MT5ConnectHdlr(object o, MT5ConnectArgs e);
    public delegate void MQTransHdlr(object o, MQTransArgs qcArgs);
    public delegate void MT5CCHdlr(object o, MT5ConnectArgs e);
}
