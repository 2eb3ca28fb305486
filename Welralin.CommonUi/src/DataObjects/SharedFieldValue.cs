/*
 * Keeps one shared FieldValue together with display format strings built from a minimum and
 * maximum precision, so that many list rows can reuse the same format. The constructors and
 * UpdatePrecission store the precision pair and rebuild Format and AlternativeFormat through
 * BuildFormatString. The Set overloads and Clear replace the object held in Value. The Alternative
 * flag travels alongside and is changed only by the two-argument Set.
 */
using Welralin.CommonUi.Logic;
using Sitana.Framework.Cs;

namespace Welralin.CommonUi.DataObjects
{
	/// <summary>
	/// Standardowy objekt do wyświetlania wartości. 
	/// Przechowuje standardową wartość oraz format do wyświetlania w ListBox.
	/// Poprawia efektywność wyświetlania w ListBox ponieważ wszystkie wartości
	/// korzystają z tego samego formatu.
	/// </summary>
	public class SharedFieldValue
	{
		/// <summary>
		/// Standardowa precyzja wyświetlania, używana gdy precyzja (w ProviderProperties) nie została określona.
		/// </summary>
		public const int StandardValuePrecision = 2;

		/// <summary>
		/// Each built format gets the "{1}" slot appended, so a second format argument is written
		/// right after the number; for example, "{0:#,0.00}{1}" with 1234.5 and "x" gives
		/// "1,234.50x" under en-US.
		/// </summary>
		const string _format00 = "{0:#,0}";
		const string _format20 = "{0:#,0.00}";
		const string _formatShort = "{0:n2}";
		const string _altFormatShort = "[{0:n2}]";
		/// <summary>
		/// These are readonly and are assigned only by the parameterless constructor.
		/// </summary>
		public readonly string FormatShort;
		public readonly string AlternativeFormatShort;
		const string _postfixFormatAddon = "{1}";
		/// <summary>
		/// Format wyświetlania z dodatkiem
		/// </summary>
		public string Format { get; private set; }

		/// <summary>
		/// Format alternatywny z dodatkiem
		/// </summary>
		public string AlternativeFormat { get; private set; }

		/// <summary>
		/// Aktualnie wyświetlana wartość
		/// </summary>
		public readonly SharedValue<FieldValue> Value = new SharedValue<FieldValue>();

		/// <summary>
		/// Changed only by Set(FieldValue, bool).
		/// </summary>
		public readonly SharedValue<bool> Alternative = new SharedValue<bool>();

		int _minPrecision;
		int _maxPrecision;
		/// <summary>
		/// A maximum of 0 is passed on to BuildFormatString together with the minimum.
		/// </summary>
		public SharedFieldValue(int precission)
		{
			_minPrecision = precission;
			_maxPrecision = 0;
			UpdateFormat();
		}

		public SharedFieldValue(int minprecission, int maxprecission)
		{
			_minPrecision = minprecission;
			_maxPrecision = maxprecission;
			UpdateFormat();
		}

		/// <summary>
		/// The chained this(0) runs first and builds the integer-only format.
		/// </summary>
		public SharedFieldValue() : this(0)
		{
			FormatShort = _formatShort;
			AlternativeFormatShort = _altFormatShort;
		}

		void UpdateFormat()
		{
			Format = BuildFormatString();
			// Same format wrapped in square brackets, e.g. "[{0:#,0}{1}]" for precision 0.
			AlternativeFormat = "[" + BuildFormatString() + "]";
		}

		/// <summary>
		/// (0,0) gives "{0:#,0}{1}" and (2,0) gives "{0:#,0.00}{1}". Every other pair is handed to
		/// NumberFormatter.GetPrecisionNumberFormat.
		/// </summary>
		private string BuildFormatString()
		{
			if (_minPrecision == 0 && _maxPrecision == 0) return _format00 + _postfixFormatAddon;
			if (_minPrecision == StandardValuePrecision && _maxPrecision == 0) return _format20 + _postfixFormatAddon;
			return NumberFormatter.GetPrecisionNumberFormat(_minPrecision, _maxPrecision) + _postfixFormatAddon;
		}
		public void UpdatePrecission(int precission, bool refreshValue = false){
			// With a maximum of 0, a precision of 2 takes the "{0:#,0.00}" branch of
			// BuildFormatString.
			UpdatePrecission(precission, 0, refreshValue);
		}
		public void UpdatePrecission(int minprecission, int maxprecission, bool refreshValue = false)
		{
			_minPrecision = minprecission;
			_maxPrecision = maxprecission;
			UpdateFormat();
			// Re-applies the number already held by the current FieldValue after the formats
			// change.
			if (refreshValue) Value.Value.SetValue(Value.Value.Value, true);
		}

		public void Set(FieldValue value)
		{
			Value.Value = value;
		}

		public void Set(double value)
		{
			// Builds a new FieldValue instead of changing the held one, so Value receives a
			// different object.
			FieldValue fv = new FieldValue();
			fv.SetValue(value, true);
			Value.Value = fv;
		}

		public void Set(double? value)
		{
			// A null value clears the field to an empty FieldValue.
			if (value != null) Set(value.Value);
			else Clear();
		}

		public void Set(FieldValue value, bool alternative)
		{
			Alternative.Value = alternative;

			Value.Value = value;
		}

		public void Clear()
		{
			Value.Value = new FieldValue();
		}


		public override string ToString()
		{
			return string.Format("{0}, Alternative {1}", Value.Value, Alternative.Value);
		}
	}
}
