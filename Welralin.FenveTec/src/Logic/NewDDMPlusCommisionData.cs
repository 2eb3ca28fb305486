/*
 * Plain data holders for the fields of a DDM commission, with no logic of their own. The base
 * class carries the side, type, limits, quantity and dates. SubCommissionData adds a day-validity
 * flag. DdmCommisionData adds payment type, account, effective time, time in force and its list of
 * sub commissions.
 */
using EvroMex;
using ElteVex.Enums;
using System.Collections.Generic;
using ElteVex;
using ElteVex.Provider;
using System;

namespace Welralin.FenveTec.Logic
{
    public class DDMCommisionBaseData
    {
        public ElteVex.Enums.OrderSide OrderSide { get; set; }
        public bool OrderSideChangedManually { get; set; }
        public OrderType OrderType { get; set; }
        /// <summary>
        /// Null means the leg has no activation limit, and the summary text then leaves the
        /// activation part out.
        /// </summary>
        public double? ActivationLimit { get; set; }
        public double Quantity { get; set; }
        public DateTime ExpireDate { get; set; }
        public DateTime TradeDate { get; set; }
        /// <summary>
        /// A public field rather than a property, unlike the other members.
        /// </summary>
        public EvroMex.DdmOrderType NorsavanDdmOrderType;
        public double ActivationLimitHint { get; set; }

        public double Limit { get; set; }
    }

    public class SubCommissionData : DDMCommisionBaseData
    {

        public bool TimeInForceDay { get; set; }
    }

    public class DdmCommisionData : DDMCommisionBaseData
    {
        public DeferredPaymentType Otp { get; set; }
        public string AccountNumber { get; set; }

        public DateTime EffectiveTime { get; set; }
        /// <summary>
        /// EffectiveTime is only shown in the summary when this flag is set.
        /// </summary>
        public bool EffectiveTimeSet { get; set; }

        public TimeInForceInternal.ValueType TimeInForce { get; set; }
        /// <summary>
        /// May be null, in which case no sub-commission entries are produced.
        /// </summary>
        public List<SubCommissionData> SubCommissionsData { get; set; }
    }
}
