/*
 * Builds the display state of one alert-definition row from its AlertDefinitionData. It looks up
 * the symbol by ISIN, decides whether the row can be edited, and maps the status and repeat flags.
 * It then loads the buy and sell operators, item types and values, formatted with the symbol's
 * precision. The constructor and UpdateValues run the same private update, which leaves _symbol
 * set for the event rows built on this class.
 */
using AlertsModule.DataObjects;
using ElteVex.Provider;
using Sitana.Framework.Cs;
using Sitana.Framework.Utils;

namespace Welralin.CommonUi
{
  public class AlertManagerAlertDefinitionElementData : AlertManagerElementData
  {
    public AlertDefinitionData AlertData { get; set; }

    /// <summary>
    /// Because the update runs in the base constructor, a derived row's own update finds _symbol
    /// and the buy and sell types already filled.
    /// </summary>
    public AlertManagerAlertDefinitionElementData( AlertDefinitionData alertData, IAlertChangedProcessor processor) : base(processor)
    {
      AlertData = alertData;
      InternalUpdate();
    }

    /// <summary>
    /// The new event row gets this row's own AlertData object, so both read the same definition.
    /// </summary>
    public AlertManagerAlertEventElementData Clone( AlertEventData Data, IAlertChangedProcessor processor)
    {
      return new AlertManagerAlertEventElementData(AlertData, Data, processor);
    }

    public override int Compare( AlertManagerElementData dataToCompare)
    {
      // Rows are ordered by their displayed names, compared as strings.
      return (string.Compare( Name.ToString(), dataToCompare.Name.ToString()));
    }

    public override void UpdateValues()
    {
      InternalUpdate();
    }

    private void InternalUpdate()
    {
      // Ending a pending update restores the state saved when it began, so it is ended before the
      // fresh values below are set.
      IsAboutToUpdate.Value = false;
      var provider = Services.Get<NomServiceProvider>();
      _symbol = provider.FindAlertSymbolByIsin(AlertData.Isin);

      SymbolProperties properties;
      if ( _symbol != null)
      {
        IsSymbolOnStock.Value = true;
        CanEdit.Value = true;

        properties = provider.FindSymbolProperties( _symbol);
      }
      else
      {
        // If the symbol is not found, the row stays editable unless the provider reports no
        // internet.
        if ( provider.RsqlProviderStatus == ElteVex.Enums.MainServerStatus.NoInternet)
        {
          IsSymbolOnStock.Value = false;
          CanEdit.Value = false;
        }
        else
        {
          IsSymbolOnStock.Value = true;
          CanEdit.Value = true;
        }

        IsRemoved.Value = true;

        // The Symbol is built from the alert's stored name and ISIN so later steps, including the
        // event row's property lookup, have one to use.
        _symbol = new Symbol( AvailableProviders.ProviderCode.SelectOne, AlertData.SymbolName, AlertData.SymbolName, new ElteVex.Market(""), AlertData.Isin);
        properties = null;
      }

      UpdateSymbolName();

      Name.StringValue = AlertData.Name;

      Active.Value = (AlertData.Status2 == 3);
      // Editing needs both the symbol check above and an active alert. For example, a found symbol
      // with Status2 of 1 ends with Active and CanEdit false and IsRemoved true.
      CanEdit.Value &= Active.Value;

      IsRemoved.Value = AlertData.Status2 == 1;

      Repeat.Value = AlertData.Once == 0;
      Once.Value = AlertData.Once == 1;

      var compareOperatorLong = new ElteVex.Enums.CompareOperator();
      compareOperatorLong.FromLabelIndex( AlertData.BuyOperator);
      BuyType.Value = AlertData.BuyItemType;
      CompareOperatorBuy.Value = compareOperatorLong;
      BuyValue.Set(AlertData.BuyValue);
      // Without symbol properties, values use precision 2 and max precision 0.
      BuyValue.UpdatePrecission(properties?.Precision ?? 2, properties?.MaxPrecision ?? 0, false);

      var compareOperatorShort = new ElteVex.Enums.CompareOperator();
      compareOperatorShort.FromLabelIndex(AlertData.SellOperator);
      SellType.Value = AlertData.SellItemType;
      CompareOperatorSell.Value = compareOperatorShort;
      SellValue.Set(AlertData.SellValue);
      SellValue.UpdatePrecission(properties?.Precision ?? 2, properties?.MaxPrecision ?? 0, false);

      UpdateColor();
    }
  }
}
