/*
 * Holds display fields for one stock calendar entry, copied into shared strings so that bound
 * views refresh when Update receives a newer entry. The first sending time is taken from the
 * constructor's entry only, while Id reads from whichever entry was applied last.
 */
using EvroMex;
using EvroMex.MessagesReceived;
using ElteVex.Provider;
using Sitana.Framework.Cs;
using System;
using System.Collections.Generic;

namespace Welralin.FenveTec.DataObject
{
    public class StockCalendarItem
    {
        private readonly DateTime _firstSendTime;
        private StockCalendar _stockCalendar;

        public int Id { get { return _stockCalendar.NorsavanId; } }

        String _compareElement = string.Empty;

        public readonly SharedString SymbolLongName = new SharedString();
        public readonly SharedString SymbolShortName = new SharedString();
        public readonly SharedString Market = new SharedString();
        public readonly SharedString Body = new SharedString();
        public readonly SharedValue<bool> Owned = new SharedValue<bool>(false);

        public StockCalendarItem(StockCalendar stockCalendar)
        {
            // Taken only here, so later Update calls keep the first entry's sending time.
            _firstSendTime = stockCalendar.AnswerId.SendingTime;
            Update(stockCalendar);
        }

        public void Update(StockCalendar stockCalendar)
        {
            _stockCalendar = stockCalendar;
            _compareElement = stockCalendar.CompanyName;
            SymbolLongName.StringValue = _stockCalendar.CompanyName;
            SymbolShortName.StringValue = _stockCalendar.Ticker;
            Market.StringValue = _stockCalendar.Market.ShortName;
            Body.StringValue = _stockCalendar.Body;
            
        }

        internal void UpdateOwned(List<Symbol> mySymbols)
        {
            // Owned becomes true when any given symbol's short name equals the current ticker, and
            // an empty list gives false. Update does not recompute it, so call this again after a
            // ticker change.
            Owned.Value = mySymbols.Find(s => s.ShortName.Equals(SymbolShortName.StringValue)) != null;
        }
    }
}
