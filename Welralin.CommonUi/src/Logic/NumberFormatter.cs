/*
 * Parses typed numbers and formats doubles for display, using fixed en-US cultures either grouped
 * with spaces or with no grouping. Validation turns a comma into a dot, then checks the sign, the
 * decimal places and, optionally, the integer size through Parse. Formatting builds a composite
 * format string per precision pair, reusing it from a small concurrent cache. FormatNumber
 * measures the text with a font and shortens large values to K or M units until they fit.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Text;
using Sitana.Framework.Graphics;

namespace Welralin.CommonUi.Logic
{
    public static class NumberFormatter
    {
        private static CultureInfo _numericWithSpacesCulture = null;
        private static CultureInfo _numericWithoutSpacesCulture = null;
        /// <summary>
        /// Keyed by (precission, maxprecission). It only holds custom formats, built when
        /// maxprecission is not below precission.
        /// </summary>
        private static ConcurrentDictionary<Tuple<int, int>, string> _formatCache;

        /// <summary>
        /// Parsing culture with '.' decimals and no group separator.
        /// </summary>
        public static CultureInfo ParseCulture { get { return _numericWithoutSpacesCulture; } }

        static NumberFormatter()
        {
            _formatCache = new ConcurrentDictionary<Tuple<int, int>, string>();

            if ((object)_numericWithSpacesCulture == null)
            {
                _numericWithSpacesCulture = new CultureInfo("en-US");
                _numericWithSpacesCulture.NumberFormat.NumberGroupSeparator = " ";
            }

            if ((object)_numericWithoutSpacesCulture == null)
            {
                _numericWithoutSpacesCulture = new CultureInfo("en-US");
                _numericWithoutSpacesCulture.NumberFormat.NumberGroupSeparator = string.Empty;
            }
        }

        /// <summary>
        /// Treats a comma as the decimal mark and prefixes a leading dot with "0", so ",5" becomes
        /// "0.5". It then allows at most precission decimals, and none when precission is 0. value
        /// must not be null.
        /// </summary>
        public static bool FixAndValidate(ref string value, int precission)
        {
            if (value.Contains(','))
            {
                value = value.Replace(',', '.');
            }

            if (value.StartsWith("."))
            {
                value = "0" + value;
            }

            return IsValid(value, precission);
        }

        /// <summary>
        /// After the same normalisation, empty text passes. With acceptNegative, a '-' anywhere but
        /// the start fails, and a lone "-" passes so entry can continue. Otherwise the number must
        /// parse within the decimal limit, and its truncated integer part must not exceed
        /// maxIntValue. Example: "123.45" with precission 2, maxprecission 4 and maxIntValue 100
        /// parses, but 123 &gt; 100, so it returns false.
        /// </summary>
        public static bool FixAndValidate(ref string value, int precission, int maxprecission, int maxIntValue, bool acceptNegative = false)
        {
            if (value.Contains(','))
            {
                value = value.Replace(',', '.');
            }

            if (value.StartsWith("."))
            {
                value = "0" + value;
            }

            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            if (acceptNegative && value.Contains('-'))
            {
                const string minusSign = "-";

                if (!value.StartsWith(minusSign))
                {
                    return false;
                }
                else if (value == minusSign)
                {
                    return true;
                }
            }

            double extValue;
            if (NumberFormatter.Parse(value, precission, maxprecission, out extValue, acceptNegative))
            {
                if (((int)extValue) > maxIntValue)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        public static bool IsValid(string value, int precission, bool acceptNegative = false)
        {
            double outValue = 0;

            if (string.IsNullOrEmpty(value)) return true;
            return Parse(value, precission, 0, out outValue, acceptNegative);
        }

        /// <summary>
        /// The decimal limit is the larger of precission and maxprecission, counted as the
        /// characters after the first '.'. A precission of 0 or less rejects any '.'. Example:
        /// "3.125" with precission 2 and maxprecission 3 has 3 ≤ 3 decimals, so it is valid.
        /// </summary>
        public static bool Parse(string value, int precission, int maxprecission, out double outValue, bool acceptNegative = false)
        {
            outValue = 0;
            NumberStyles numStyle = acceptNegative ? NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint : NumberStyles.AllowDecimalPoint;

            if (double.TryParse(value, numStyle, ParseCulture, out outValue))
            {
                if (precission > 0)
                {
                    int pos = value.IndexOf('.');
                    if (pos >= 0)
                    {
                        return value.Length - pos - 1 <= (maxprecission < precission ? precission : maxprecission);
                    }

                    return true;
                }

                return !value.Contains('.');
            }

            return false;
        }

        /// <summary>
        /// When maxprecission is below precission, it returns a fixed "n" format with exactly
        /// precission decimals, e.g. 2 gives "{0:n2}". Otherwise it builds a custom format with
        /// precission required decimals and up to maxprecission optional ones, e.g. (2,4) gives
        /// "{0:#,0.00##}".
        /// </summary>
        public static string GetPrecisionNumberFormat(int precission, int maxprecission = 0)
        {
            if (maxprecission < precission)
            {
                return "{0:n" + precission.ToString()+ "}";
            }

            var key = new Tuple<int, int>(precission, maxprecission);

            string format;
            _formatCache.TryGetValue(key, out format);
            if (!string.IsNullOrEmpty(format)) return format;

            var stringBuilder = new StringBuilder(9 + maxprecission);
            stringBuilder.Append("{0:#,0." );
            stringBuilder.Append('0', precission);
            if (maxprecission > precission)
            {
                stringBuilder.Append('#', maxprecission - precission);
            }
            stringBuilder.Append('}');
            format = stringBuilder.ToString();
            // Once 64 keys are stored, new pairs are rebuilt on each call and not cached.
            if (_formatCache.Count < 64)// cache max size is 64. A random number to protect memory.
            {
                _formatCache.TryAdd(key, format);
            }
            return format;
        }

        /// <summary>
        /// Always clears the builder, and zero leaves it empty unless showZeros is set. The postfix
        /// is appended to the format string itself, so any braces in it are read as format syntax.
        /// </summary>
        public static void FormatNumberWithSpaces(StringBuilder stringBuilder, double number, int precission, int maxprecission = 0, bool showZeros = false, string postfix = null)
        {
            stringBuilder.Clear();

            if ((number == 0) && (!showZeros)) return;

            string format = GetPrecisionNumberFormat(precission, maxprecission);

            if (postfix != null)
            {
                format += postfix;
            }

            stringBuilder.AppendFormat(_numericWithSpacesCulture, format, number);
        }

        /// <summary>
        /// Extension form that also trims trailing whitespace from the result, which the builder
        /// form does not.
        /// </summary>
        public static string FormatNumberWithSpaces(this double number, int precission, int maxprecission = 0, bool showZeros = false, string postfix = null)
        {
            if ((number == 0) && (!showZeros)) return string.Empty;

            string format = GetPrecisionNumberFormat(precission, maxprecission);

            if (postfix != null)
            {
                format += postfix;
            }

            return String.Format(_numericWithSpacesCulture, format, number).TrimEnd();
        }

        /// <summary>
        /// A null number gives an empty string.
        /// </summary>
        public static string FormatNumberWithSpaces(double? number, int precission, int maxprecission = 0, bool showZeros = false, string postfix = null)
        {
            if (number != null)
            {
                return FormatNumberWithSpaces(number.Value, precission, maxprecission, showZeros, postfix);
            }

            return string.Empty;
        }

        /// <summary>
        /// Same as the spaced form but with no grouping and no postfix.
        /// </summary>
        public static void FormatNumberWithoutSpaces(StringBuilder stringBuilder, double number, int precission, int maxprecission = 0, bool showZeros = false)
        {
            stringBuilder.Clear();
            if ((number == 0) && (!showZeros)) return;
            string format = GetPrecisionNumberFormat(precission, maxprecission);
            stringBuilder.AppendFormat(_numericWithoutSpacesCulture, format, number);
        }

        public static string FormatNumberWithoutSpaces(double number, int precission, int maxprecission = 0, bool showZeros = false)
        {
            if ((number == 0) && (!showZeros)) return string.Empty;

            string format = GetPrecisionNumberFormat(precission, maxprecission);

            return String.Format(_numericWithoutSpacesCulture, format, number);
        }

        /// <summary>
        /// Uses one format for both full and shortened output, with no postfix and no leading
        /// space.
        /// </summary>
        public static int FormatNumber(this StringBuilder tempBuilder, string format, int maxWidth, UiFont font, double value)
        {
            return NumberFormatter.FormatNumber(tempBuilder, format, format, string.Empty, maxWidth, font.Font, (int)font.Spacing, font.Scale, false, value);
        }

        /// <summary>
        /// Zero is written with the literal format "0" and the value 1. Because the magnitude is
        /// under 1000, no shortening runs, and the builder holds "0" with its width returned.
        /// </summary>
        public static int FormatNumber(StringBuilder tempBuilder, string format, string shortFormat, int maxWidth, UiFont font, double value)
        {
            if (value == 0)
            {
                return FormatNumber(tempBuilder, "0", 1000, font, 1);
            }

            return NumberFormatter.FormatNumber(tempBuilder, format, shortFormat, string.Empty, maxWidth, font.Font, (int)font.Spacing, font.Scale, false, value);
        }

        /// <summary>
        /// Writes value with format, where argument {1} is the postfix, and measures it at the font
        /// scale, with spacing given in thousandths. It returns the measured width and leaves the
        /// text in the builder. Values under 1000 in magnitude are never shortened.
        /// </summary>
        public static int FormatNumber(StringBuilder tempBuilder, string format, string shortFormat, string postfix, int maxWidth, UniversalFont font, int fontSpacing, float scale, bool addAdditionalSpace, double value)
        {
            tempBuilder.Clear();

            if (addAdditionalSpace)
            {
                tempBuilder.Append(' ');
            }

            tempBuilder.AppendFormat(NomConstants.NumberCultureInfo, format, value, postfix);

            int ret = (int)(font.MeasureString(tempBuilder, fontSpacing / 1000.0f, 0).X * scale);

            if (Math.Abs(value) < 1000)
            {
                return ret;
            }

            int multi = 1;

            // While the text is too wide, it divides by 1000, then 1000000, formats with
            // shortFormat and appends K or M after the whole text, postfix included. After M it
            // stops even if the text is still too wide. Example: 2500000 too wide becomes 2500
            // with K, and if still too wide, 2.5 with M.
            for (; ret > maxWidth && multi < 1000000; )
            {
                multi *= 1000;
                double mul = value / multi;
                tempBuilder.Clear();
                if (addAdditionalSpace)
                {
                    tempBuilder.Append(' ');
                }
                tempBuilder.AppendFormat(NomConstants.NumberCultureInfo, shortFormat, mul, postfix);
                if (multi == 1000)
                {
                    tempBuilder.Append('K');
                }
                else if (multi == 1000000)
                {
                    tempBuilder.Append('M');
                }
                ret = (int)(font.MeasureString(tempBuilder, fontSpacing / 1000.0f, 0).X * scale);
            }

            return ret;
        }
    }
}
