/*
 * Holds one side's alert condition: value, compare operator and item type. Each setter stores the
 * new value and then calls the matching callback, if one was assigned, so a listener follows every
 * change.
 */
using ElteVex.Enums;
using AlertsModule.DataObjects;
using Sitana.Framework.Nom.Localizator;
using System;

namespace Welralin.CommonUi
{
  public class AlertOperationDefinition : IAlertOperationDefinition
  {
    public OrderSide OrderSide { get; }
    public string Label { get; }
    public bool Active { get; set; }

    private double? _value;
    public double? Value
    {
      get { return _value; }
      set
      {
        _value = value;
        // A null value reaches the callback as 0.
        ValueSet?.Invoke(_value.GetValueOrDefault());
      }
    }

    private CompareOperator _compareOperator;
    public CompareOperator CompareOperator {
      get { return _compareOperator; }
      set
      {
        _compareOperator = value;
        CompareSet?.Invoke(_compareOperator);
      }
    }

    private BuySellItemType _kind;
    public BuySellItemType Kind
    {
      get { return _kind; }
      set 
      {
        _kind = value;
        KindSet?.Invoke(value);
      }
    }

    /// <summary>
    /// The getter is private, so only this class's setters can invoke the callbacks.
    /// </summary>
    public Action<double> ValueSet { private get; set; }
    public Action<CompareOperator> CompareSet { private get; set; }
    public Action<BuySellItemType> KindSet { private get; set; }

    public AlertOperationDefinition(OrderSide Side, string Label)
    {
      OrderSide = Side;
      this.Label = Label;
    }
  }
}
