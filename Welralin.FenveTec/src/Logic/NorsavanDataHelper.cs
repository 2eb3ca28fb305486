using Welralin.CommonUi.Logic;
using ElteVex.Enums;
using Sitana.Framework.Ui.Core;
using System;
using System.Collections.Generic;
using System.Text;
using Welralin.CommonUi.DataObjects;
using static Welralin.CommonUi.Controllers.ChoosePopupController;
using Sitana.Framework;
using ElteVex;
using EvroMex.Accounts;
using EvroMex;
using static EvroMex.Ike;

namespace Welralin.FenveTec.Logic
{
	/// <summary>
	/// NORSAVAN Data Helper
	/// </summary>
	public static class NorsavanDataHelper
	{
		/// <summary>
		/// The default minimum precision
		/// </summary>
		public static int DefaultPrec = 2;

		/// <summary>
		/// Gets the minimum prec exchange rate.
		/// </summary>
		/// <value>The minimum prec exchange rate.</value>
		public static int GetMinPrecExchangeRate => 4;

		/// <summary>
		/// Gets the maximum prec exchange rate.
		/// </summary>
		/// <value>The maximum prec exchange rate.</value>
		public static int GetMaxPrecExchangeRate => 6;

		/// <summary>
		/// Gets the average price prec.
		/// </summary>
		/// <value>The average price prec.</value>
		public static int GetAvgPricePrec => 4;

		/// <summary>
		/// The empty value string
		/// </summary>
		private static string _emptyValue = "--";
		/// <summary>
		/// Gets the empty value.
		/// </summary>
		/// <value>
		/// The empty value.
		/// </value>
		public static string EmptyValue
		{
			get
			{
				return _emptyValue;
			}
		}

		/// <summary>
		/// Formats the value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="minPrec">The minimum prec.</param>
		/// <param name="maxPrec">The maximum prec.</param>
		/// <returns></returns>
		public static string FormatValue(this double? value, int minPrec = 0, int maxPrec = 0)
		{
			if (value == null)
			{
				return EmptyValue;
			}

			return NumberFormatter.FormatNumberWithSpaces(value.Value, minPrec, maxPrec, false, null);
		}

		/// <summary>
		/// Formats the precent value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public static string FormatPrecentValue(double? value)
		{
			if (value == null)
			{
				return EmptyValue;
			}

			return NumberFormatter.FormatNumberWithSpaces(value.Value, 2, 2, true, "%");
		}

		/// <summary>
		/// Currencies the compare to.
		/// </summary>
		/// <param name="currA">The curr a.</param>
		/// <param name="currB">The curr b.</param>
		/// <returns></returns>
		public static int CurrencyCompareTo(Currency currA, Currency currB)
		{
			int? a = GetCurrencySortValue(currA);
			int? b = GetCurrencySortValue(currB);

			if (a != null && b != null)
			{
				// When both currencies are in the ranked list, they sort by rank: PLN, USD, EUR,
				// GBP, CHF, CAD.
				return a.Value.CompareTo(b.Value);
			}
			else if (a != null)
			{
				// A ranked currency compares as less than an unranked one, so unranked
				// currencies come after all ranked ones.
				return -1;
			}
			else if (b != null)
			{
				return 1;
			}

			// Only reached when neither currency is ranked. Those are ordered by ValueDesc using
			// culture-sensitive string comparison.
			return currA.ValueDesc.CompareTo(currB.ValueDesc);
		}

		/// <summary>
		/// Formats the transaction date time.
		/// </summary>
		/// <param name="dateTime">The date time.</param>
		/// <returns></returns>
		public static string FormatTransactionDateTime(this DateTime? dateTime)
		{
			if (dateTime == null)
			{
				return EmptyValue;
			}

			// ToLocalTime treats Unspecified kind as UTC and leaves Local values unchanged.
			// Callers should pass UTC or Local values.
			DateTime dataDt = dateTime.Value.ToLocalTime();
			string data = $"{DateTimeHelper.FormatShortDate(dataDt, false)} {DateTimeHelper.FormatTimeWithSeconds(dataDt.TimeOfDay)}";

			return data;
		}

		/// <summary>
		/// Formats from to date time filter.
		/// </summary>
		/// <param name="from">From.</param>
		/// <param name="to">To.</param>
		/// <returns></returns>
		public static string FormatFromToDateTimeFilter(DateTime from, DateTime to)
		{
			string fromString = DateTimeHelper.FormatShortDate(from, false);
			string toString = DateTimeHelper.FormatShortDate(to, false);
			return fromString + " - " + toString;
		}

		/// <summary>
		/// Formats the caption filter.
		/// </summary>
		/// <param name="elements">The elements.</param>
		/// <returns></returns>
		public static string FormatCaptionFilter(this List<string> elements)
		{
			// Null and empty lists both give an empty caption, not EmptyValue.
			if (elements == null || elements.Count == 0)
			{
				return string.Empty;
			}

			// The separator comes from the app dictionary with a trailing space added. For
			// ["A","B","C"] the result is "A" sep "B" sep "C", with no separator after the last
			// item.
			string separator = AppDictionary.Instance[":FilterSeparator"] + " ";

			var sb = new StringBuilder();
			for (int i = 0; i < elements.Count; i++)
			{
				sb.Append(elements[i]);
				if (i + 1 < elements.Count)
				{
					sb.Append(separator);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Formats the market currency.
		/// </summary>
		/// <param name="market">The market.</param>
		/// <param name="currency">The currency.</param>
		/// <returns></returns>
		public static string FormatMarketCurrency(this Market market, Currency currency = null)
		{
			if (market == null)
			{
				return string.Empty;
			}
			
			if (currency == null)
			{
				// Without a currency only the market is shown in parentheses, e.g. "(GPW)". With
				// one it becomes "(GPW-PLN)".
				return $"({market.ShortName})";
			}
			
			return $"({market.ShortName}-{currency.ValueDesc})";
		}

		/// <summary>
		/// Formats the market currency no ellipsis.
		/// </summary>
		/// <param name="market">The market.</param>
		/// <param name="currency">The currency.</param>
		/// <returns></returns>
		public static string FormatMarketCurrencyNoEllipsis(Market market, Currency currency)
		{
			if (market == null)
			{
				return string.Empty;
			}

			if (currency == null)
			{
				// Same text as FormatMarketCurrency but without the parentheses.
				return market.ShortName;
			}

			return $"{market.ShortName}-{currency.ValueDesc}";
		}

		/// <summary>
		/// The popup market items
		/// </summary>
		public static List<Item> PopupMarketItems = new List<Item>()
		{
			new DefaultItem(null, AppDictionary.Instance[":FilterAnyChooseA"]),
			new DefaultItem(new Market("gpw"), "GPW"),
			new DefaultItem(new Market("xet"), "XET"),
			new DefaultItem(new Market("ams"), "AMS"),
			new DefaultItem(new Market("bru"), "BRU"),
			new DefaultItem(new Market("par"), "PAR"),
			new DefaultItem(new Market("lse"), "LSE"),
			new DefaultItem(new Market("nsq"), "NSQ"),
			new DefaultItem(new Market("nys"), "NYS"),
			new DefaultItem(new Market("nmkt"), "NMKT"),
			new DefaultItem(new Market("six"), "SIX"),
			new DefaultItem(new Market("tmx"), "TMX")
		};

		/// <summary>
		/// The popup order side items
		/// </summary>
		public static List<Item> PopupOrderSideItems = new List<Item>()
		{
			new DefaultItem(OrderSide.SideValue.notset, AppDictionary.Instance[":OrdersContentFilterAnyF"]),
			new DefaultItem(OrderSide.SideValue.buy, AppDictionary.Instance[":OrdersContentFilterSideBuy"]),
			new DefaultItem(OrderSide.SideValue.sell, AppDictionary.Instance[":OrdersContentFilterSideSell"])
		};

		/// <summary>
		/// Brokers the account compare to.
		/// </summary>
		/// <param name="accA">The account a.</param>
		/// <param name="accB">The account b.</param>
		/// <returns></returns>
		public static int BrokerAccountCompareTo(BrokerAccount accA, BrokerAccount accB)
		{
			int a = GetAccountSortValue(accA);
			int b = GetAccountSortValue(accB);

			// Lower sort values come first: IKE (0 to 2), CFD (20, or 21 for intraday), margin 30,
			// derivatives 40, and cash and all unlisted types 50.
			return a.CompareTo(b);
		}

		/// <summary>
		/// Gets the account sort value.
		/// </summary>
		/// <param name="account">The account.</param>
		/// <returns></returns>
		private static int GetAccountSortValue(BrokerAccount account)
		{
			// AccountType is dereferenced without a null check, so account and AccountType must be
			// non-null.
			switch (account.AccountType.Value)
			{
				// Cash
				case BrokerAccountType.AccountTypeValue.zwykle:
				{
					return 50;
				}
				// IKE
				case BrokerAccountType.AccountTypeValue.ike:
				{
					// An IKE with no Ike value or an unlisted one gets 0 and so comes before power
					// (1) and power2 (2).
					switch (account?.Ike?.Value)
					{
						case IkeValue.power:
							return 1;
						case IkeValue.power2:
							return 2;
						default:
							return 0;
					}
				}
				// Margin
				case BrokerAccountType.AccountTypeValue.marginowe:
				{
					return 30;
				}
				// Derivatives
				case BrokerAccountType.AccountTypeValue.instrumenty:
				{
					return 40;
				}
				// CFD
				case BrokerAccountType.AccountTypeValue.cfd:
				{
					// A null intraday flag counts as not intraday.
					if (account.NorsavanAccountIntraday != null && account.NorsavanAccountIntraday.Value)
					{
						return 21;
					}
					return 20;
				}
			}

			// Account types not handled above share cash's value of 50, so they compare as equal
			// to cash.
			return 50;
		}

		/// <summary>
		/// Gets the currency sort value.
		/// </summary>
		/// <param name="currency">The currency.</param>
		/// <returns></returns>
		private static int? GetCurrencySortValue(Currency currency)
		{
			switch (currency.Value)
			{
				case Currency.ValueType.pln:
					return 1;
				case Currency.ValueType.usd:
					return 2;
				case Currency.ValueType.eur:
					return 3;
				case Currency.ValueType.gbp:
					return 4;
				case Currency.ValueType.chf:
					return 5;
				case Currency.ValueType.cad:
					return 6;
			}

			// Null marks a currency as unranked, and CurrencyCompareTo then falls back to
			// ValueDesc for it.
			return null;
		}
	}
}
