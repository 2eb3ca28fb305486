using Welralin.CommonUi;
using ElteVex.Enums;
using Sitana.Framework.Ui.Core;
using System;

namespace AlertsModule.DataObjects.Extension
{
    /// <summary>
    /// Class to easy manipulate with AlertDefinitionData object  
    /// </summary>
    public class AlertDefinitionModel : AlertDefinitionData
    {
        /// <summary>
        /// Definition of Buy type alert  
        /// </summary>
        public AlertOperationDefinition BuyDefinition { get; }

        /// <summary>
        /// Definition of Sell type alert  
        /// </summary>
        public AlertOperationDefinition SellDefinition { get; }

        /// <summary>
        /// Property to set/get push property of notification
        /// </summary>
        public bool Push
        {
            // The five boolean properties each toggle a single bit of Notifications and leave the
            // other channels unchanged. For example, Push = false on Push|Sms leaves only Sms.
            get => Notifications.HasFlag(NotificationFlag.Push);
            set => Notifications = value ? Notifications | NotificationFlag.Push : Notifications & ~NotificationFlag.Push;
        }

        /// <summary>
        /// Property to set/get notification sound
        /// </summary>
        public bool Sound
        {
            get => Notifications.HasFlag(NotificationFlag.Sound);
            set => Notifications = value ? Notifications | NotificationFlag.Sound : Notifications & ~NotificationFlag.Sound;
        }

        /// <summary>
        /// Property to set/get notification window mode 
        /// </summary>
        public bool Window
        {
            get => Notifications.HasFlag(NotificationFlag.Window);
            set => Notifications = value ? Notifications | NotificationFlag.Window : Notifications & ~NotificationFlag.Window;
        }

        /// <summary>
        /// Property to set/get notification email 
        /// </summary>
        public bool Email
        {
            get => Notifications.HasFlag(NotificationFlag.Email);
            set => Notifications = value ? Notifications | NotificationFlag.Email : Notifications & ~NotificationFlag.Email;
        }

        /// <summary>
        /// Property to set/get notification sms 
        /// </summary>
        public bool Sms
        {
            get => Notifications.HasFlag(NotificationFlag.Sms);
            set => Notifications = value ? Notifications | NotificationFlag.Sms : Notifications & ~NotificationFlag.Sms;
        }

        /// <summary>
        /// Gets or sets type of alert. If true, type is once
        /// </summary>
        public bool IsOnce
        {
            // Once is stored as an integer. Only 1 counts as once, and the setter writes only 1 or
            // 0.
            get => Once == 1;
            set => Once = value ? 1 : 0;
        }

        /// <summary>
        /// Gets object type by current settings. If only the Buy side is active - type is Buy.
        /// If only the Sell side is active - type is Sell. Otherwise, for a one-time alert, type is Both.
        /// </summary>
        public override StartfromSide Side
        {
            // The getter also writes base.Side. Exactly one active side forces Buy or Sell, and a
            // one-time alert with both sides active or both inactive forces Both. For a repeating
            // alert whose sides match, the stored value is returned unchanged.
            get
            {
                if (BuyDefinition.Active != SellDefinition.Active)
                {
                    base.Side = BuyDefinition.Active ? StartfromSide.Buy : StartfromSide.Sell;
                }
                else if (IsOnce)
                {
                    base.Side = StartfromSide.Both;
                }

                return base.Side;
            }
            set => base.Side = value;
        }

        /// <summary>
        /// Gets an information about edit mode. Returns true if the alert already has an identifier.
        /// </summary>
        public bool IsEditMode => Id.HasValue;

        /// <summary>
        /// Constructor for create object AlertDefinitionModel
        /// </summary>
        private AlertDefinitionModel() : base(false)
        {
            // The setter delegates write the chosen value, kind and operator back into the Buy
            // fields of the underlying data. The default for buy is Value Great, and the side
            // starts inactive.
            BuyDefinition = new AlertOperationDefinition(OrderSide.SideValue.Buy, AppDictionary.Instance[":AlertDefinitionAlertDispBuy"])
            {
                ValueSet = x => BuyValue = x,
                KindSet = x => BuyItemType = x,
                CompareSet = x => BuyOperator = (int)x.Value,
                Kind = BuySellItemType.Value,
                CompareOperator = CompareOperator.ValueType.moreThan,
                Active = false
            };

            // Sell mirrors Buy but defaults to the Less operator.
            SellDefinition = new AlertOperationDefinition(OrderSide.SideValue.Sell, AppDictionary.Instance[":AlertDefinitionAlertDispSell"])
            {
                ValueSet = x => SellValue = x,
                KindSet = x => SellItemType = x,
                CompareSet = x => SellOperator = (int)x.Value,
                Kind = BuySellItemType.Value,
                CompareOperator = CompareOperator.ValueType.lessThan,
                Active = false
            };

            Side = StartfromSide.Both;
        }

        /// <summary>
        /// Constructor for create object AlertDefinitionModel
        /// </summary>
        /// <param name="UserData"></param>
        public AlertDefinitionModel(CloudUserModel UserData) : this()
        {
            // With null user data, the once flag and notifications keep the defaults from
            // AlertDefinitionData.
            if (UserData != null)
            {
                IsOnce = UserData.IsDefaultOnce;
                Notifications = UserData.DefaultNotifications;
            }
        }

        /// <summary>
        /// Constructor for create object AlertDefinitionModel
        /// </summary>
        /// <param name="Data"></param>
        public AlertDefinitionModel(AlertDefinitionData Data) : this()
        {
            // CopyFrom runs after the default definitions have been built, so the copied data
            // overwrites the defaults.
            CopyFrom(Data);
        }
    }
}
