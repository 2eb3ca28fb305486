// Stand-in of the trading (Tallelio) server: one order of the stand-in book and its fills.
using System;

namespace Servers.Tallelio
{
    public class TallelioOrder
    {
        public string Id { get; set; }
        public string ClOrdId { get; set; }
        public string Account { get; set; }
        public string Isin { get; set; }
        public string Side { get; set; }        // 54: 1 buy, 2 sell
        public string Type { get; set; }        // 40: 1 PKC, 2 limit, 3 stop, 4 stop limit, K PCR, P PEG
        public string TimeInForce { get; set; } // 59
        public double Quantity { get; set; }
        public double? Price { get; set; }
        public double? StopPrice { get; set; }
        public bool Triggered { get; set; }
        public DateTime TradeDate { get; set; }
        public DateTime? ExpireDate { get; set; }
        public string Status { get; set; } = "0"; // 39
        public double CumQty { get; set; }
        public double Value { get; set; }
        public double Commission { get; set; }
        public string DdmType { get; set; }     // 10602
        public string DdmGroup { get; set; }    // 10603
        public string Otp { get; set; }         // 10500: deferred payment, as sent
        public string Settlement { get; set; }  // 120: the settlement currency a foreign order names
        public double? Trail { get; set; }      // 10575: a trailing stop's distance from the best price
        public bool TrailPercent { get; set; }  // 10576=P: that distance in per cent
        public double? Extreme { get; set; }    // the best price since the trailing stop was placed
        public bool TakeProfit { get; set; }    // 10521=0: a leg triggered by a move in its favour
        public bool Waiting { get; set; }       // a leg waiting for its group's main order to fill
        public DateTime Time { get; set; } = DateTime.UtcNow;

        public double LeavesQty => IsActive ? Quantity - CumQty : 0;

        public bool IsBuy => Side == "1";

        public bool IsActive => Status == "0" || Status == "1" || Status == "6" || Status == "A" || Status == "E";

        public bool IsMarket => Type == "1" || Type == "K" || (Triggered && Type == "3");

        // The take-profit and stop-loss legs of an OCO and both legs of an ORO: the first to
        // trigger cancels the others.
        public bool Exclusive => DdmType == "D" || DdmType == "E" || DdmType == "R" || DdmType == "S";

        // Whether the order trades at the given price now (limit reached, or market).
        public bool Marketable(double price)
        {
            if (!IsActive || Waiting || (StopPrice.HasValue || Trail.HasValue) && !Triggered)
            {
                return false;
            }
            return IsMarket || Price.HasValue && (IsBuy ? price <= Price.Value : price >= Price.Value);
        }

        // An order with a stop (activation) price is triggered by a trade at or beyond it (a take
        // profit by one at or before it); a trailing stop's price follows the best price. A limit
        // order triggered without a price (a trailing stop with a limit: the client sends none for
        // that kind) takes the price that triggered it as its limit.
        public bool Trigger(double price)
        {
            if (IsActive && !Triggered && !Waiting && Trail.HasValue)
            {
                Extreme = IsBuy ? Math.Min(Extreme ?? price, price) : Math.Max(Extreme ?? price, price);
                double distance = TrailPercent ? Extreme.Value * Trail.Value / 100 : Trail.Value;
                StopPrice = IsBuy ? Extreme + distance : Extreme - distance;
            }
            if (IsActive && !Triggered && !Waiting && StopPrice.HasValue && (IsBuy != TakeProfit ? price >= StopPrice.Value : price <= StopPrice.Value))
            {
                Triggered = true;
                Price ??= Type == "2" ? price : null;
            }
            return Triggered;
        }
    }
}
