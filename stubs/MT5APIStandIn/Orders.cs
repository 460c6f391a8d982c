// Stand-in for the trading server's client API (not the vendor's code): orders, positions and the dealer's trade requests.
using System;
using System.Collections.Generic;
using MetaQuotes.MT5CommonAPI;
using MetaQuotes.MT5ManagerAPI;

namespace MetaQuotes.MT5CommonAPI
{
    public class CIMTOrder : MTHolder
    {
        public enum EnOrderType : uint
        {
            OP_BUY = 0,
            OP_SELL = 1,
            OP_BUY_LIMIT = 2,
            OP_SELL_LIMIT = 3,
            OP_BUY_STOP = 4,
            OP_SELL_STOP = 5,
            OP_BUY_STOP_LIMIT = 6,
            OP_SELL_STOP_LIMIT = 7,
            OP_CLOSE_BY = 8
        }

        public enum EnOrderFilling : uint
        {
            ORDER_FILL_RETURN = 0
        }

        public enum EnOrderTime : uint
        {
            ORDER_TIME_GTC = 0
        }

        public ulong Order() => Get<ulong>();
        public ulong Login() => Get<ulong>();
        public string Symbol() => Get<string>();
        public string Comment() => Get<string>();
        public uint Type() => Get<uint>();
        public uint State() => Get<uint>();
        public uint Reason() => Get<uint>();
        public ulong PositionID() => Get<ulong>();
        public ulong VolumeInitial() => Get<ulong>();
        public ulong VolumeCurrent() => Get<ulong>();
        public double PriceOrder() => Get<double>();
        public MTRetCode PriceOrder(double value) => Set(value);
        public double PriceCurrent() => Get<double>();
        public double PriceSL() => Get<double>();
        public double PriceTP() => Get<double>();
        public double PriceTrigger() => Get<double>();
        public double ActivationPrice() => Get<double>();
        public long TimeSetup() => Get<long>();
        public MTRetCode TimeSetup(long value) => Set(value);
        public long TimeDone() => Get<long>();
        public MTRetCode TimeDone(long value) => Set(value);
        public long TimeExpiration() => Get<long>();
        public MTRetCode TimeExpiration(long value) => Set(value);

        /// <summary>One line describing the order, e.g. "#1001 buy limit 0.50 EURUSD at 1.10000".</summary>
        public string Print()
        {
            string type = Enum.IsDefined(typeof(EnOrderType), Type())
                ? ((EnOrderType)Type()).ToString().Substring(3).Replace('_', ' ').ToLowerInvariant()
                : Type().ToString();
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "#{0} {1} {2:0.00} {3} at {4:0.00000}",
                Order(), type, VolumeInitial() / 10000.0, Symbol(), PriceOrder());
        }
    }

    public class CIMTPosition : MTHolder
    {
        public ulong Position() => Get<ulong>();
        public ulong Login() => Get<ulong>();
        public string Symbol() => Get<string>();
        public string Comment() => Get<string>();
        public uint Action() => Get<uint>();
        public ulong Volume() => Get<ulong>();
        public double PriceOpen() => Get<double>();
        public double PriceCurrent() => Get<double>();
        public double PriceSL() => Get<double>();
        public double PriceTP() => Get<double>();
        public double Profit() => Get<double>();
        public long TimeCreate() => Get<long>();
    }

    /// <summary>A trade request as the dealer sends it; after DealerSend it also carries the result.</summary>
    public class CIMTRequest : MTHolder
    {
        public enum EnTradeActions : uint
        {
            TA_MARKET = 1,
            TA_PENDING = 2,
            TA_DEALER_POS_EXECUTE = 3,
            TA_DEALER_ORD_PENDING = 4,
            TA_DEALER_BALANCE = 5
        }

        public MTRetCode Action(EnTradeActions value) => Set(value);
        public MTRetCode Login(ulong value) => Set(value);
        public MTRetCode Comment(string value) => Set(value);
        public MTRetCode Type(CIMTOrder.EnOrderType value) => Set(value);
        public MTRetCode Position(ulong value) => Set(value);
        public MTRetCode Volume(ulong value) => Set(value);
        public MTRetCode Symbol(string value) => Set(value);
        public MTRetCode PriceOrder(double value) => Set(value);
        public MTRetCode PriceDeviation(ulong value) => Set(value);
        public MTRetCode PriceSL(double value) => Set(value);
        public MTRetCode PriceTP(double value) => Set(value);
        public MTRetCode PriceTrigger(double value) => Set(value);
        public MTRetCode TypeFill(CIMTOrder.EnOrderFilling value) => Set(value);
        public MTRetCode TypeTime(CIMTOrder.EnOrderTime value) => Set(value);
        public ulong ResultDeal() => Get<ulong>();
    }

    /// <summary>The outcome of a dealer request (values by name: Retcode, ID, Order, Deal, Volume, Price, Comment).</summary>
    public class CIMTConfirm : MTHolder
    {
    }

    /// <summary>
    /// Told of the outcome of a dealer request. The objects handed to OnDealerAnswer and
    /// OnDealerResult are kept, and DealerSend writes the answer and the result into them.
    /// </summary>
    public class CIMTDealerSink
    {
        CIMTRequest m_answer;
        CIMTConfirm m_result;

        public virtual void OnDealerAnswer(CIMTRequest request) { m_answer = request; }
        public virtual void OnDealerResult(CIMTConfirm result) { m_result = result; }

        /// <summary>Nothing to set up: DealerSend tells the sink it is given directly.</summary>
        public MTRetCode RegisterSink()
        {
            return MTRetCode.MT_RET_OK;
        }

        /// <summary>Copies the answer and the result into the kept objects (or new ones) and calls the handlers.</summary>
        internal void Tell(CIMTRequest answer, CIMTConfirm result)
        {
            CIMTConfirm confirm = m_result ?? new CIMTConfirm();
            if (confirm != result)
                confirm.Assign(result);
            CIMTRequest request = m_answer ?? new CIMTRequest();
            if (request != answer)
                request.Assign(answer);
            OnDealerResult(confirm);
            OnDealerAnswer(request);
        }
    }

    public class CIMTOrderArray : MTHolderArray<CIMTOrder>
    {
    }

    public class CIMTPositionArray : MTHolderArray<CIMTPosition>
    {
    }
}

namespace MetaQuotes.MT5ManagerAPI
{
    public static partial class StandInServer
    {
        /// <summary>Order states and reasons the store writes (CIMTOrder.State() / Reason()).</summary>
        internal const uint OrderStatePlaced = 1;
        internal const uint OrderStateFilled = 2;
        internal const uint OrderReasonDealer = 1;

        internal static CIMTOrder FindOrder(ulong ticket)
        {
            return Orders.Find(o => o.V<ulong>("Order") == ticket);
        }

        internal static CIMTOrder FindHistoryOrder(ulong ticket)
        {
            return HistoryOrders.Find(o => o.V<ulong>("Order") == ticket);
        }

        /// <summary>
        /// The next ticket that no open order, history order, position or deal uses. Orders and
        /// deals share these numbers: a trade deal carries the ticket of the order that made it, so
        /// an opening order, its position and its "in" deal have one number.
        /// </summary>
        internal static ulong NewOrderTicket()
        {
            while (FindOrder(NextOrder) != null || FindHistoryOrder(NextOrder) != null || FindPosition(NextOrder) != null || FindDeal(NextOrder) != null)
                NextOrder++;
            return NextOrder++;
        }

        internal static CIMTPosition FindPosition(ulong ticket)
        {
            return Positions.Find(p => p.V<ulong>("Position") == ticket);
        }

        /// <summary>Contract size used for the profit of a close: the stored symbol's, else 1. Call under Sync.</summary>
        internal static double ContractSize(string symbol)
        {
            CIMTConSymbol stored = FindSymbol(symbol);
            double size = stored != null ? stored.V<double>("ContractSize") : 0.0;
            return size > 0 ? size : 1.0;
        }
    }

    public abstract partial class MTSession
    {
        public CIMTOrder OrderCreate() { return new CIMTOrder(); }
        public CIMTOrderArray OrderCreateArray() { return new CIMTOrderArray(); }
        public CIMTPosition PositionCreate() { return new CIMTPosition(); }
        public CIMTPositionArray PositionCreateArray() { return new CIMTPositionArray(); }
        public CIMTRequest RequestCreate() { return new CIMTRequest(); }
        public CIMTConfirm DealerConfirmCreate() { return new CIMTConfirm(); }

        /// <summary>Copies the order with that ticket, looking in the open orders first and then in the history.</summary>
        public MTRetCode OrderRequest(ulong ticket, CIMTOrder order)
        {
            if (order == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (StandInServer.Sync)
            {
                CIMTOrder stored = StandInServer.FindOrder(ticket) ?? StandInServer.FindHistoryOrder(ticket);
                if (stored == null)
                    return MTRetCode.MT_RET_ERR_NOTFOUND;
                order.Assign(stored);
                return MTRetCode.MT_RET_OK;
            }
        }

        /// <summary>Open orders of the accounts whose group fits the mask.</summary>
        public MTRetCode OrderRequestByGroup(string mask, CIMTOrderArray orders)
        {
            if (orders == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (StandInServer.Sync)
            {
                orders.m_items.Clear();
                foreach (CIMTOrder order in StandInServer.Orders)
                {
                    CIMTUser user = StandInServer.FindUser(order.V<ulong>("Login"));
                    if (user != null && StandInServer.GroupMatches(user.V<string>("Group"), mask))
                        orders.m_items.Add(order.Clone<CIMTOrder>());
                }
                return MTRetCode.MT_RET_OK;
            }
        }

        /// <summary>Open orders of the listed accounts.</summary>
        public MTRetCode OrderRequestByLogins(ulong[] logins, CIMTOrderArray orders)
        {
            if (logins == null || orders == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (StandInServer.Sync)
            {
                orders.m_items.Clear();
                foreach (CIMTOrder order in StandInServer.Orders)
                    if (Array.IndexOf(logins, order.V<ulong>("Login")) >= 0)
                        orders.m_items.Add(order.Clone<CIMTOrder>());
                return MTRetCode.MT_RET_OK;
            }
        }

        /// <summary>Orders of the listed accounts that left the book, set up between from and to (seconds, inclusive).</summary>
        public MTRetCode HistoryRequestByLogins(ulong[] logins, long from, long to, CIMTOrderArray orders)
        {
            if (logins == null || orders == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (StandInServer.Sync)
            {
                orders.m_items.Clear();
                foreach (CIMTOrder order in StandInServer.HistoryOrders)
                {
                    long setup = order.V<long>("TimeSetup");
                    if (Array.IndexOf(logins, order.V<ulong>("Login")) >= 0 && setup >= from && setup <= to)
                        orders.m_items.Add(order.Clone<CIMTOrder>());
                }
                return MTRetCode.MT_RET_OK;
            }
        }

        /// <summary>
        /// Replaces the order with the same ticket where it is kept (open orders or history); a new
        /// ticket is added to the open orders when it is placed, else to the history. Ticket 0 gets
        /// the next free ticket, written back into order.
        /// </summary>
        public MTRetCode OrderUpdate(CIMTOrder order)
        {
            if (order == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (StandInServer.Sync)
            {
                ulong ticket = order.V<ulong>("Order");
                if (ticket == 0)
                {
                    ticket = StandInServer.NewOrderTicket();
                    order.V("Order", ticket);
                }
                int index = StandInServer.Orders.FindIndex(o => o.V<ulong>("Order") == ticket);
                if (index >= 0)
                {
                    StandInServer.Orders[index] = order.Clone<CIMTOrder>();
                    return MTRetCode.MT_RET_OK;
                }
                index = StandInServer.HistoryOrders.FindIndex(o => o.V<ulong>("Order") == ticket);
                if (index >= 0)
                {
                    StandInServer.HistoryOrders[index] = order.Clone<CIMTOrder>();
                    return MTRetCode.MT_RET_OK;
                }
                uint state = order.V<uint>("State");
                if (state == 0 || state == StandInServer.OrderStatePlaced)
                    StandInServer.Orders.Add(order.Clone<CIMTOrder>());
                else
                    StandInServer.HistoryOrders.Add(order.Clone<CIMTOrder>());
                return MTRetCode.MT_RET_OK;
            }
        }

        /// <summary>Open positions of one account; an unknown login is not found.</summary>
        public MTRetCode PositionRequest(ulong login, CIMTPositionArray positions)
        {
            if (positions == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (StandInServer.Sync)
            {
                if (StandInServer.FindUser(login) == null)
                    return MTRetCode.MT_RET_ERR_NOTFOUND;
                positions.m_items.Clear();
                foreach (CIMTPosition position in StandInServer.Positions)
                    if (position.V<ulong>("Login") == login)
                        positions.m_items.Add(position.Clone<CIMTPosition>());
                return MTRetCode.MT_RET_OK;
            }
        }

        /// <summary>Open positions of the accounts whose group fits the mask.</summary>
        public MTRetCode PositionRequestByGroup(string mask, CIMTPositionArray positions)
        {
            if (positions == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (StandInServer.Sync)
            {
                positions.m_items.Clear();
                foreach (CIMTPosition position in StandInServer.Positions)
                {
                    CIMTUser user = StandInServer.FindUser(position.V<ulong>("Login"));
                    if (user != null && StandInServer.GroupMatches(user.V<string>("Group"), mask))
                        positions.m_items.Add(position.Clone<CIMTPosition>());
                }
                return MTRetCode.MT_RET_OK;
            }
        }

        /// <summary>Copies the open position with that ticket.</summary>
        public MTRetCode PositionGetByTicket(ulong ticket, CIMTPosition position)
        {
            if (position == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            lock (StandInServer.Sync)
            {
                CIMTPosition stored = StandInServer.FindPosition(ticket);
                if (stored == null)
                    return MTRetCode.MT_RET_ERR_NOTFOUND;
                position.Assign(stored);
                return MTRetCode.MT_RET_OK;
            }
        }

        /// <summary>
        /// Books what the request asks, at the request's price:
        /// - a market action (TA_MARKET, TA_DEALER_POS_EXECUTE) of type buy or sell opens a position
        ///   (position id = the order's ticket) with a filled order and an "in" deal; when it names a
        ///   position of that account (Position), it closes it instead (all of it, or the volume asked
        ///   when that is less) with a filled order and an "out" deal whose profit goes to the balance;
        /// - a pending action (TA_PENDING, TA_DEALER_ORD_PENDING) of a limit or stop type places an order.
        /// Any other combination is refused with MT_RET_ERR_PARAMS, an unknown account or position with
        /// MT_RET_ERR_NOTFOUND, and then nothing is booked. The request gets ResultDeal/ResultOrder,
        /// id gets the order's ticket, and the sink is told the answer and the result.
        /// </summary>
        public MTRetCode DealerSend(CIMTRequest request, CIMTDealerSink sink, out uint id)
        {
            // Here the request is booked inline and the sink is told before this method returns,
            // so the returned code is the outcome of the booking itself. The server's DealerSend
            // instead queues the request and reports the outcome later through the dealer sink.
            id = 0;
            if (request == null)
                return MTRetCode.MT_RET_ERR_PARAMS;
            MTRetCode rc;
            ulong order = 0;
            CIMTDeal deal = null;
            CIMTOrder booked;
            lock (StandInServer.Sync)
            {
                rc = Book(request, out order, out deal);
                booked = StandInServer.FindOrder(order) ?? StandInServer.FindHistoryOrder(order);
            }
            if (booked != null)
                StandInServer.OrderAdded(booked);
            if (deal != null)
                StandInServer.AddDeal(deal);
            ulong dealTicket = deal != null ? deal.V<ulong>("Deal") : 0;
            Journal(rc, request.V<ulong>("Login"), "order #" + order + (deal != null ? " filled by deal #" + dealTicket : " placed"));

            request.V("ResultRetcode", rc);
            request.V("ResultOrder", order);
            request.V("ResultDeal", dealTicket);
            // Here id is the booked order's ticket, cut to 32 bits, whereas the server returns a
            // request id of its own.
            id = (uint)order;

            CIMTConfirm confirm = new CIMTConfirm();
            confirm.V("Retcode", rc);
            confirm.V("ID", id);
            confirm.V("Order", order);
            confirm.V("Deal", dealTicket);
            confirm.V("Volume", request.V<ulong>("Volume"));
            confirm.V("Price", request.V<double>("PriceOrder"));
            confirm.V("Comment", request.V<string>("Comment"));
            if (sink != null)
                sink.Tell(request, confirm);
            return rc;
        }

        /// <summary>The booking behind DealerSend; runs under the store lock. The deal it returns is not stored yet.</summary>
        static MTRetCode Book(CIMTRequest request, out ulong order, out CIMTDeal deal)
        {
            order = 0;
            deal = null;
            ulong login = request.V<ulong>("Login");
            CIMTUser user = StandInServer.FindUser(login);
            if (user == null)
                return MTRetCode.MT_RET_ERR_NOTFOUND;

            CIMTRequest.EnTradeActions action = request.V<CIMTRequest.EnTradeActions>("Action");
            CIMTOrder.EnOrderType type = request.V<CIMTOrder.EnOrderType>("Type");
            string symbol = request.V<string>("Symbol");
            ulong volume = request.V<ulong>("Volume");
            double price = request.V<double>("PriceOrder");
            string comment = request.V<string>("Comment");
            long now = StandInServer.TimeNow();
            bool market = action == CIMTRequest.EnTradeActions.TA_MARKET || action == CIMTRequest.EnTradeActions.TA_DEALER_POS_EXECUTE;
            bool pending = action == CIMTRequest.EnTradeActions.TA_PENDING || action == CIMTRequest.EnTradeActions.TA_DEALER_ORD_PENDING;
            bool side = type == CIMTOrder.EnOrderType.OP_BUY || type == CIMTOrder.EnOrderType.OP_SELL;
            bool limitOrStop = type >= CIMTOrder.EnOrderType.OP_BUY_LIMIT && type <= CIMTOrder.EnOrderType.OP_SELL_STOP_LIMIT;

            if (market && side)
            {
                ulong positionId = request.V<ulong>("Position");
                if (positionId != 0)
                    return Close(request, user, positionId, out order, out deal);
                // Any non-empty symbol is booked here, whether it is configured or not, whereas
                // the server refuses a symbol it does not know.
                if (symbol.Length == 0 || volume == 0)
                    return MTRetCode.MT_RET_ERR_PARAMS;

                // Each buy or sell without a Position opens a new position here, even when the
                // account already holds that symbol, as on a hedging account; on a netting account
                // the server would add to or reduce the one position instead.
                order = StandInServer.NewOrderTicket();
                CIMTOrder filled = NewOrder(request, order, type, volume, now);
                filled.V("State", StandInServer.OrderStateFilled);
                filled.V("VolumeCurrent", (ulong)0);
                filled.V("TimeDone", now);
                filled.V("PositionID", order);
                StandInServer.HistoryOrders.Add(filled);

                CIMTPosition position = new CIMTPosition();
                position.V("Position", order);
                position.V("Login", login);
                position.V("Symbol", symbol);
                position.V("Action", (uint)type);
                position.V("Volume", volume);
                position.V("PriceOpen", price);
                position.V("PriceCurrent", price);
                position.V("PriceSL", request.V<double>("PriceSL"));
                position.V("PriceTP", request.V<double>("PriceTP"));
                position.V("Profit", 0.0);
                position.V("Comment", comment);
                position.V("TimeCreate", now);
                StandInServer.Positions.Add(position);

                deal = NewDeal(login, symbol, (uint)type, (uint)CIMTDeal.EnEntryFlag.ENTRY_IN, volume, price, price, comment, order, order, now);
                deal.V("PriceSL", request.V<double>("PriceSL"));
                deal.V("PriceTP", request.V<double>("PriceTP"));
                return MTRetCode.MT_RET_OK;
            }
            if (pending && limitOrStop)
            {
                if (symbol.Length == 0 || volume == 0)
                    return MTRetCode.MT_RET_ERR_PARAMS;
                order = StandInServer.NewOrderTicket();
                CIMTOrder placed = NewOrder(request, order, type, volume, now);
                placed.V("State", StandInServer.OrderStatePlaced);
                placed.V("PositionID", request.V<ulong>("Position"));
                StandInServer.Orders.Add(placed);
                return MTRetCode.MT_RET_OK;
            }
            return MTRetCode.MT_RET_ERR_PARAMS;
        }

        /// <summary>Closes the account's position (all of it, or the requested volume when less) at the request's price.</summary>
        static MTRetCode Close(CIMTRequest request, CIMTUser user, ulong positionId, out ulong order, out CIMTDeal deal)
        {
            order = 0;
            deal = null;
            ulong login = request.V<ulong>("Login");
            CIMTPosition position = StandInServer.FindPosition(positionId);
            if (position == null || position.V<ulong>("Login") != login)
                return MTRetCode.MT_RET_ERR_NOTFOUND;
            string symbol = position.V<string>("Symbol");
            string asked = request.V<string>("Symbol");
            if (asked.Length > 0 && !string.Equals(asked, symbol, StringComparison.OrdinalIgnoreCase))
                return MTRetCode.MT_RET_ERR_PARAMS;

            ulong held = position.V<ulong>("Volume");
            ulong volume = request.V<ulong>("Volume");
            if (volume == 0 || volume > held)
                volume = held;
            uint side = position.V<uint>("Action");
            uint opposite = side == (uint)CIMTOrder.EnOrderType.OP_BUY ? (uint)CIMTOrder.EnOrderType.OP_SELL : (uint)CIMTOrder.EnOrderType.OP_BUY;
            double open = position.V<double>("PriceOpen");
            double close = request.V<double>("PriceOrder");
            double direction = side == (uint)CIMTOrder.EnOrderType.OP_BUY ? 1.0 : -1.0;
            // Profit here is the price difference times lots times contract size, with no symbol
            // calculation mode, no conversion to the deposit currency and no commission or swap;
            // the server applies all of these. For example, a buy opened at 1.10000 and closed at
            // 1.10500 for volume 5000 (0.5 lot) with contract size 100000 gives 0.005 × 1 × 0.5 ×
            // 100000 = 250.
            double profit = (close - open) * direction * (volume / 10000.0) * StandInServer.ContractSize(symbol);
            string comment = request.V<string>("Comment");
            long now = StandInServer.TimeNow();

            order = StandInServer.NewOrderTicket();
            CIMTOrder filled = NewOrder(request, order, (CIMTOrder.EnOrderType)opposite, volume, now);
            filled.V("Symbol", symbol);
            filled.V("State", StandInServer.OrderStateFilled);
            filled.V("VolumeCurrent", (ulong)0);
            filled.V("TimeDone", now);
            filled.V("PositionID", positionId);
            StandInServer.HistoryOrders.Add(filled);

            deal = NewDeal(login, symbol, opposite, (uint)CIMTDeal.EnEntryFlag.ENTRY_OUT, volume, close, open, comment, order, positionId, now);
            deal.V("Profit", profit);
            deal.V("VolumeClosed", volume);
            deal.V("PriceSL", position.V<double>("PriceSL"));
            deal.V("PriceTP", position.V<double>("PriceTP"));

            user.V("Balance", user.V<double>("Balance") + profit);
            if (volume == held)
                StandInServer.Positions.Remove(position);
            else
                position.V("Volume", held - volume);
            return MTRetCode.MT_RET_OK;
        }

        static CIMTOrder NewOrder(CIMTRequest request, ulong ticket, CIMTOrder.EnOrderType type, ulong volume, long now)
        {
            CIMTOrder order = new CIMTOrder();
            order.V("Order", ticket);
            order.V("Login", request.V<ulong>("Login"));
            order.V("Symbol", request.V<string>("Symbol"));
            order.V("Comment", request.V<string>("Comment"));
            order.V("Type", (uint)type);
            order.V("Reason", StandInServer.OrderReasonDealer);
            order.V("TypeFill", request.V<CIMTOrder.EnOrderFilling>("TypeFill"));
            order.V("TypeTime", request.V<CIMTOrder.EnOrderTime>("TypeTime"));
            order.V("VolumeInitial", volume);
            order.V("VolumeCurrent", volume);
            order.V("PriceOrder", request.V<double>("PriceOrder"));
            order.V("PriceCurrent", request.V<double>("PriceOrder"));
            order.V("PriceTrigger", request.V<double>("PriceTrigger"));
            order.V("PriceSL", request.V<double>("PriceSL"));
            order.V("PriceTP", request.V<double>("PriceTP"));
            order.V("TimeSetup", now);
            return order;
        }

        static CIMTDeal NewDeal(ulong login, string symbol, uint action, uint entry, ulong volume, double price, double pricePosition,
            string comment, ulong order, ulong positionId, long now)
        {
            CIMTDeal deal = new CIMTDeal();
            deal.V("Login", login);
            deal.V("Symbol", symbol);
            deal.V("Action", action);
            deal.V("Entry", entry);
            deal.V("Volume", volume);
            deal.V("Price", price);
            deal.V("PricePosition", pricePosition);
            deal.V("Profit", 0.0);
            deal.V("Comment", comment);
            deal.V("Deal", order);
            deal.V("Order", order);
            deal.V("PositionID", positionId);
            deal.V("Time", now);
            return deal;
        }
    }
}
