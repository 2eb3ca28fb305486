/*
 * Holds persisted broker preferences as a singleton: the active account, whether own instruments
 * are shown, default share and derivative order values, and one display currency per market. Each
 * setter raises its own change event and calls Save, which serializes only after Init has set
 * _inited. Init also carries the ShowMyAssets flag over from an older settings file and then
 * deletes that file. Callers can reach market currencies by market code through SetMarketCurrency
 * and GetMarketCurrency, which look up the matching Currency property by reflection.
 */
using System;
using Welralin.CommonUi;
using Welralin.FenveTec.Network;
using Sitana.Framework.Gestures;
using ElteVex;
using Sitana.Framework.Xml;
using Sitana.Framework.Ui.Screens;
using Sitana.Framework.Settings;
using Sitana.Framework.Serialization;
using Sitana.Framework;
using Sitana.Framework.Cs;
using System.IO;
using Sitana.Framework.IO;
using Welralin.CommonUi.DataObjects;
using System.Reflection;

namespace Welralin.FenveTec
{
	/// <summary>
	/// Broker settings.
	/// </summary>
	public class NorsavanSettings : SingletonSettings<NorsavanSettings>
	{
		#region constants

		#endregion

		#region public properties

		/// <summary>
		/// Selected Account Number.
		/// </summary>
		[XSerializable]
		public string ActiveAccountNumber
		{
			get => _activeAccountNumber;
			set
			{
				// ActiveAccountSet fires on every assignment, even when the value is unchanged.
				// ActiveAccountChanged and Save happen only on a real change while the login
				// screen is not open, so a change made during login raises no change event and is
				// not saved here.
				string	previous = _activeAccountNumber;

				_activeAccountNumber = value;

                ActiveAccountSet?.Invoke();
				if (previous != value && !MainController.Current.IsOpenedLoginScreen.Value)
				{
                    ActiveAccountChanged?.Invoke();
					Save();
				}
			}
		}

		/// <summary>
		/// Show my assets.
		/// </summary>
		[XSerializable]
		public bool ShowMyInstruments
		{
			get => _showMyInstruments;
			set
			{
				// Unlike the other setters, this one saves on every assignment, while
				// ShowMyInstrumentsChanged fires only when the value actually changes.
				bool previous = _showMyInstruments;
				_showMyInstruments = value;
				if (previous != value)
				{
					ShowMyInstrumentsChanged?.Invoke();
				}
				Save();
			}
		}

		[XSerializable]
		public ShareOrderValueType ShareOrderValueType
		{
			get => _shareOrderValueType;
			set => SetProperty(ref _shareOrderValueType, value, ShareOrderValueTypeChanged);
		}

		[XSerializable]
		public DerivateOrderValueType DerivateOrderValueType
		{
			get => _derivateOrderValueType;
			set => SetProperty(ref _derivateOrderValueType, value, DerivateOrderValueTypeChanged);
		}

		[XSerializable]
		public int ShareOrderValue
		{
			get => _shareOrderValue;
			set => SetProperty(ref _shareOrderValue, value, ShareOrderValueChanged);
		}

		[XSerializable]
		public int DerivateOrderValue
		{
			get => _derivateOrderValue;
			set => SetProperty(ref _derivateOrderValue, value, DerivateAmountChanged);
		}

		/// <summary>
		/// All ten currency properties share MarketCurrencyChanged. Their names must stay
		/// "Currency" plus the market code, because SetMarketCurrency and GetMarketCurrency find
		/// them by that name.
		/// </summary>
		[XSerializable]
		public Currency.ValueType CurrencyXET
		{
			get => _currencyXET;
			set => SetProperty(ref _currencyXET, value, MarketCurrencyChanged);
		}

		[XSerializable]
		public Currency.ValueType CurrencyAMS
		{
			get => _currencyAMS;
			set => SetProperty(ref _currencyAMS, value, MarketCurrencyChanged);
		}

		[XSerializable]
		public Currency.ValueType CurrencyBRU
		{
			get => _currencyBRU;
			set => SetProperty(ref _currencyBRU, value, MarketCurrencyChanged);
		}
		[XSerializable]
		public Currency.ValueType CurrencyPAR
		{
			get => _currencyPAR;
			set => SetProperty(ref _currencyPAR, value, MarketCurrencyChanged);
		}

		[XSerializable]
		public Currency.ValueType CurrencyLSE
		{
			get => _currencyLSE;
			set => SetProperty(ref _currencyLSE, value, MarketCurrencyChanged);
		}
		[XSerializable]
		public Currency.ValueType CurrencyNSQ
		{
			get => _currencyNSQ;
			set => SetProperty(ref _currencyNSQ, value, MarketCurrencyChanged);
		}

		[XSerializable]
		public Currency.ValueType CurrencyNYS
		{
			get => _currencyNYS;
			set => SetProperty(ref _currencyNYS, value, MarketCurrencyChanged);
		}
		[XSerializable]
		public Currency.ValueType CurrencyNMKT
		{
			get => _currencyNMKT;
			set => SetProperty(ref _currencyNMKT, value, MarketCurrencyChanged);
		}
		[XSerializable]
		public Currency.ValueType CurrencySIX
		{
			get => _currencySIX;
			set => SetProperty(ref _currencySIX, value, MarketCurrencyChanged);
		}
		[XSerializable]
		public Currency.ValueType CurrencyTMX
		{
			get => _currencyTMX;
			set => SetProperty(ref _currencyTMX, value, MarketCurrencyChanged);
		}

		#endregion

		#region private view properties

		/// <summary>
		/// Compares with Equals, so assigning the current value again raises no event and causes no
		/// write. A change stores the value, raises the given event, and then saves.
		/// </summary>
		private void SetProperty<T>(ref T currentValue, T newValue, EmptyArgsVoidDelegate eventChanged)
		{
			if (!currentValue.Equals(newValue))
			{
				currentValue = newValue;
				eventChanged?.Invoke();
				Save();
			}
		}
		#endregion

		#region init and reset

		protected override void Init()
		{
			// _inited is set before the migration so that the ShowMyInstruments assignment inside
			// it is saved.
			_inited = true;
			DeserializeOldVersion();
		}

		/// <summary>
		/// Reset settings to defaults
		/// </summary>
		public void Reset()
		{
			// Only the first three assignments go through setters and can raise events and save.
			// The field writes that follow raise nothing and reach storage only on a later Save.
			ShowMyInstruments = true;
			ShareOrderValueType = ShareOrderValueType.AccountBalance;
			DerivateOrderValueType = DerivateOrderValueType.AmountSymbolsOrOffers;

			_shareOrderValue = 0;
			_derivateOrderValue = 0;
			_currencyXET = Currency.ValueType.PLN;
			_currencyAMS = Currency.ValueType.PLN;
			_currencyBRU = Currency.ValueType.PLN;
			_currencyPAR = Currency.ValueType.PLN;
			_currencyLSE = Currency.ValueType.PLN;
			_currencyNSQ = Currency.ValueType.PLN;
			_currencyNYS = Currency.ValueType.PLN;
			_currencyNMKT = Currency.ValueType.PLN;
			_currencySIX = Currency.ValueType.PLN;
			_currencyTMX = Currency.ValueType.PLN;
		}
		#endregion

		#region public methods

		/// <summary>
		/// The market code is joined to "Currency" with a case-sensitive lookup; for example, "LSE"
		/// sets CurrencyLSE through its setter. An unknown code, or a null one, matches no property
		/// and is ignored.
		/// </summary>
		public void SetMarketCurrency(string market, Currency.ValueType currencyType)
		{
			PropertyInfo propertyInfo = typeof(NorsavanSettings).GetProperty("Currency" + market);
			if (propertyInfo != null)
			{
				propertyInfo.SetValue(this, currencyType);
				return;
			}
		}

		/// <summary>
		/// An unknown market code yields PLN, the same value every currency field starts with.
		/// </summary>
		public Currency.ValueType GetMarketCurrency(string market)
		{
			PropertyInfo propertyInfo = typeof(NorsavanSettings).GetProperty("Currency" + market);
			if (propertyInfo != null)
			{
				return (Currency.ValueType)propertyInfo.GetValue(this);
			}
			return Currency.ValueType.PLN;
		}
		#endregion

		#region private methods

		/// <summary>
		/// Deserialize settings from old path.
		/// </summary>
		private void DeserializeOldVersion()
		{
            // The old file is read once. If its root tag is BrokerSettings, ShowMyInstruments
            // becomes true only when a ShowMyAssets child reads "true" in any case; a missing
            // child gives false. If the root tag differs, the flag is left as it is, but the file
            // is still deleted.
            try
            {
                IsolatedStorageManager storage = new IsolatedStorageManager();
				string	body = "BrokerSettings__(Nom2).xml";

                using (Stream stream = storage.OpenFile(body, OpenFileMode.Read))
                {
                    XNode node = XFile.Create(stream, body);
                    if (node.Tag == "BrokerSettings")
                    {
                        XNode node1 = node.Nodes.Find((XNode n) => n.Tag == "ShowMyAssets");
                        ShowMyInstruments = (node1 != null && node1.Value.ToLowerInvariant() == "true");
                    }
                }
                // Any exception, such as the file being absent, is swallowed; when opening fails,
                // the delete is skipped.
                storage.DeleteFile(body);
            }
            catch
            {

            }
		}

		private void Save()
		{
			if (_inited)
			{
				Serialize();
			}
		}
		#endregion

		#region EventHandlers

		public event EmptyArgsVoidDelegate ActiveAccountChanged;
        public event EmptyArgsVoidDelegate ActiveAccountSet;
        public event EmptyArgsVoidDelegate ShowMyInstrumentsChanged;
		public event EmptyArgsVoidDelegate ShareOrderValueTypeChanged;
		public event EmptyArgsVoidDelegate DerivateOrderValueTypeChanged;
		public event EmptyArgsVoidDelegate ShareOrderValueChanged;
		public event EmptyArgsVoidDelegate DerivateAmountChanged;
		public event EmptyArgsVoidDelegate MarketCurrencyChanged;
		#endregion

		#region private data

		/// <summary>
		/// Stays false until Init runs, and Save writes nothing while it is false.
		/// </summary>
		private bool _inited;
		/// <summary>
		/// Selected Account Number.
		/// </summary>
		private string _activeAccountNumber;

		/// <summary>
		/// Show my assets.
		/// </summary>
		private bool _showMyInstruments = true;

		/// <summary>
		/// Share Order Value Type
		/// </summary>
		private ShareOrderValueType _shareOrderValueType;

		/// <summary>
		/// Derivate Order Value Type
		/// </summary>
		private DerivateOrderValueType _derivateOrderValueType;

		/// <summary>
		/// Share Order Value
		/// </summary>
		private int _shareOrderValue;

		/// <summary>
		/// Derivate Order Value
		/// </summary>
		private int _derivateOrderValue;

		private Currency.ValueType _currencyXET = Currency.ValueType.PLN;
		private Currency.ValueType _currencyAMS = Currency.ValueType.PLN;
		private Currency.ValueType _currencyBRU = Currency.ValueType.PLN;
		private Currency.ValueType _currencyPAR = Currency.ValueType.PLN;
		private Currency.ValueType _currencyLSE = Currency.ValueType.PLN;
		private Currency.ValueType _currencyNSQ = Currency.ValueType.PLN;
		private Currency.ValueType _currencyNYS = Currency.ValueType.PLN;
		private Currency.ValueType _currencyNMKT = Currency.ValueType.PLN;
		private Currency.ValueType _currencySIX = Currency.ValueType.PLN;
		private Currency.ValueType _currencyTMX = Currency.ValueType.PLN;
		#endregion
	}
}
