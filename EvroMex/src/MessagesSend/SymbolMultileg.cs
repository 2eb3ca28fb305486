/*
 * Holds one leg of an OrderMultileg and appends its fields to the request being built when
 * OrderMultileg.CreateFixMessageBody calls it, so the leg tags follow the order's own fields in
 * the same message. The ISIN is written as both the leg symbol (600) and the leg security id
 * (602), with source 4. Every other field is written only when it is set.
 */
using System;
using ElteVex;
using ElteVex.Enums;
using ElteVex.Interfaces;
using Sitana.Framework.Cs;

namespace EvroMex.MessagesSend
{
    public class SymbolMultileg
    {
        public bool? SubTypeTakeProfit;
        public string Isin;
        public OrderSide Side;
        public double? Price;
        public double? StopPx;
        public double? Quotation; //kurs
        public DateTime? TradeDate;
        public DateTime? ExpireDate;
        public DateTime? ExpireTime;
        public bool? TimeInForceDay;
        public double? ActivationPrice;
        public LegOrdType LegOrdType;
        public double? NorsavanCollarLow;
        public double? NorsavanCollarHigh;

        internal void CreateFixMessageBody(Request request)
        {
            request.AddFixValue(600, Isin);
            request.AddFixValue(602, Isin);
            request.AddFixValue(603, "4");
            if (Side != null)
                request.AddFixValue(624, Side.ValueToString());
            // True writes "0" and false writes "1" to tag 10521; null writes nothing.
            if (SubTypeTakeProfit.HasValue)
                if (SubTypeTakeProfit.Value)
                    request.AddFixValue(10521, "0");
                else
                    request.AddFixValue(10521, "1");
            if (Price.HasValue)
                request.AddFixValue(10524, Price.Value);//limit
          
            if (Quotation.HasValue)
                request.AddFixValue(10526, Quotation.Value);
            if (ActivationPrice.HasValue)
                request.AddFixValue(10548, ActivationPrice.Value);
            if (LegOrdType != null)
                request.AddFixValue(10573, LegOrdType.ValueToString());
            if (StopPx.HasValue)
                request.AddFixValue(10577, StopPx.Value);
            if (TradeDate.HasValue)
                request.AddFixValue(10578, Request.PrepareFixDate(TradeDate.Value));
            if (ExpireDate.HasValue)
                request.AddFixValue(10579, Request.PrepareFixDate(ExpireDate.Value));
            // Uses the shared _gpwTimeZone from Request, the same conversion the order applies for
            // its tag 126.
            if (ExpireTime.HasValue)
                request.AddFixValue(10703, Request.PrepareFixUtcDateTime(ExpireTime.Value, Request._gpwTimeZone));
            // True writes "0" and false writes "6" to tag 10580; null leaves the tag out.
            if (TimeInForceDay.HasValue)
                if (TimeInForceDay.Value)
                    request.AddFixValue(10580, "0");
                else
                    request.AddFixValue(10580, "6");
            // For Oto, Oco and Oro orders these two values were copied from the order just before
            // this call.
            if (NorsavanCollarLow.HasValue)
                request.AddFixValue(10704, NorsavanCollarLow.Value);
            if (NorsavanCollarHigh.HasValue)
                request.AddFixValue(10705, NorsavanCollarHigh.Value);
        }
    }
}
