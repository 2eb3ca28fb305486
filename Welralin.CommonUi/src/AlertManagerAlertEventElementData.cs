/*
 * Extends a definition row with one received alert event: its time, triggering side and value. The
 * base constructor fills the definition fields first, and this class's update then reads _symbol
 * and the buy or sell type chosen by the event's side. UpdateValues here refreshes only the event
 * fields.
 */
using System;
using AlertsModule.DataObjects;
using ElteVex.Provider;
using Welralin.CommonUi.Logic;
using Sitana.Framework.Utils;

namespace Welralin.CommonUi
{
  public class AlertManagerAlertEventElementData : AlertManagerAlertDefinitionElementData
  {
    public AlertEventData EventData { get; set; }

    public AlertManagerAlertEventElementData( AlertDefinitionData alertData, AlertEventData eventData, IAlertChangedProcessor processor) : base(alertData, processor)
    {
      EventData = eventData;
      InternalUpdate();
    }

    public override int Compare( AlertManagerElementData dataToCompare)
    {
      var alerAEventData = dataToCompare as AlertManagerAlertEventElementData;
      // Later source times sort first. Equal times return 1, never 0.
      if (EventData.DateSource.CompareTo(alerAEventData.EventData.DateSource)>0)
      {
        return (-1);
      }
      else
      {
        return 1;
      }
    }

    public override void UpdateValues()
    {
      InternalUpdate();
    }

    protected string ConvertToPKCifNeeded( double value, BuySellItemType buyType, SymbolProperties properties)
    {
      if (buyType == BuySellItemType.Rel_PriceToStart || buyType == BuySellItemType.Rel_PriceToPrevClose)
      {
        // For the two relative types, the PKC marker value is shown as the text "PKC" instead of a
        // number.
        if (NomConstants.IsAlertPkcValue(value))
        {
          return "PKC";
        }
      }

      return NumberFormatter.FormatNumberWithSpaces( value, properties?.Precision ?? 2, properties?.MaxPrecision ??  0);
    }

    private void InternalUpdate()
    {
      var provider = Services.Get<NomServiceProvider>();

      var properties = provider.FindSymbolProperties(_symbol);

      // An event from today shows only its time with seconds, for example 14:05:09. An older one
      // shows its date, for example 2024-03-01.
      if (EventData.DateSource.Date == System.DateTime.Today.Date)
      {
        ReceivedTime.StringValue = DateTimeHelper.FormatTimeWithSeconds(EventData.DateSource.TimeOfDay);
      }
      else
      {
        ReceivedTime.StringValue = EventData.DateSource.ToString("yyyy-MM-dd");
      }

      RecvTime = EventData.DateReciveFromServer;
      SourceTime = EventData.DateSource;
      
      // The buy side takes the definition's BuyType, and any other side takes SellType.
      BuySellItemType type = (EventData.Side == StartfromSide.eBuy) ? BuyType.Value : SellType.Value;

      Value.StringValue = ConvertToPKCifNeeded( EventData.Value, type, properties);

      IsRaise.Value = (EventData.Side == StartfromSide.eBuy);

      SetUnread();
    }
  }
}
