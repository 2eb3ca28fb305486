/*
 * Static helpers that decode incoming protocol bytes and turn text fields held in StringBuilders
 * into numbers, dates, times and flags. A field that is null, empty or a single 'X' or 'x' counts
 * as empty and maps to a default instead of being parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ElteVex;

namespace RSQLClient
{
	static class ReceivedMessageHelper
	{
		static readonly double _neutralValue = -10;
		static readonly Char _one = '1';
		static readonly StringBuilder _zeroTime = new StringBuilder("000000");

		/// <summary>
		/// Only the first byte is decoded, so a message class must be a one-byte character.
		/// </summary>
		public static Char GetMessageClass(Byte[] classBody) {
			Char[] chars = Encoding.UTF8.GetChars(classBody, 0, 1);
			if (chars == null || chars.Length != 1) {
				throw new InvalidOperationException("Odkodowano niepoprawną ilość znaków");
			}
			return chars[0];
		}

		/// <summary>
		/// The first size bytes are read as decimal text, so a header of "0042" gives 42.
		/// Int32.Parse throws on anything that is not a number.
		/// </summary>
		public static Int32 GetMessageLengthFromHeader(Byte[] header, Int32 size) {
			String messageLength = Encoding.UTF8.GetString(header, 0, size);
			return Int32.Parse(messageLength);
		}

		/// <summary>
		/// A null or empty array gives an empty string. Otherwise dataLength must not exceed
		/// data.Length.
		/// </summary>
		public static String GetMessage(Byte[] data, Int32 dataLength) {
			if (data == null || data.Length == 0) {
				return String.Empty;
			}

			return Encoding.UTF8.GetString(data, 0, dataLength);
		}

		public static String GetMessage(List<Byte> data) {
			return Encoding.UTF8.GetString(data.ToArray(), 0, data.Count);
		}

		public static Double ParseDouble(StringBuilder text) {
			return ElteVex.StringBuilderParsers.ParseDouble(text);
		}

		/// <summary>
		/// Empty fields and the value -10 both map to 0, so a real -10 cannot be told apart from a
		/// missing value.
		/// </summary>
		public static Double ConvertFieldToDouble(StringBuilder field) {
			if (FieldIsEmpty(field)) {
				return 0;
			}

			Double result = ParseDouble(field);
			if (result == _neutralValue) {
				return 0;
			}

			return result;
		}

		public static Boolean FieldIsEmpty(StringBuilder field) {
			if (field == null) {
				return true;
			}

			if (field.Length == 0) {
				return true;
			}

			if (field.Length == 1 && (field[0] == 'X' || field[0] == 'x')) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// The date is read by position: characters 0–3 are the year, 4–5 the month and 6–7 the
		/// day. The time is read as hhmmss, and an empty time gives midnight. The DateTime
		/// constructor throws on out-of-range parts.
		/// </summary>
		public static DateTime ParseDateTime(StringBuilder date, StringBuilder time) {
			Int32 year = date.ParseInt32(0, 4);
			Int32 month = date.ParseInt32(4, 2);
			Int32 day = date.ParseInt32(6, 2);
			
			Int32 hour = 0;
			Int32 minute = 0;
			Int32 seconds = 0;
			if (!FieldIsEmpty(time)) {
				hour = time.ParseInt32(0, 2);
				minute = time.ParseInt32(2, 2);
				seconds = time.ParseInt32(4, 2);
			}

			return new DateTime(year, month, day, hour, minute, seconds);
		}

		/// <summary>
		/// Only six-character yyMMdd text is parsed, and all zeros give null. A year field below 50
		/// goes to the 2000s and the rest to the 1900s, so 49 becomes 2049 and 50 becomes 1950.
		/// </summary>
		public static DateTime? ParseHistoryDate(StringBuilder date) {
			if (date.Length != 6 || date.HasTheSameContent(_zeroTime)) {
				return null;
			}

			Int32 year = date.ParseInt32(0, 2);
			Int32 month = date.ParseInt32(2, 2);
			Int32 day = date.ParseInt32(4, 2);

			return new DateTime(year + (year < 50 ? 2000 : 1900), month, day);
		}

		public static Boolean TimeIsSet(StringBuilder time) {
			if (FieldIsEmpty(time) || time.HasTheSameContent(_zeroTime)) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// The hhmmss parts are attached to today's local date, so the result depends on when this
		/// is called.
		/// </summary>
		public static DateTime ParseTime(StringBuilder time) {
			DateTime dt = DateTime.Today;
			Int32 hour = time.ParseInt32(0, 2);
			Int32 minute = time.ParseInt32(2, 2);
			Int32 seconds = time.ParseInt32(4, 2);

			return new DateTime(dt.Year, dt.Month, dt.Day, hour, minute, seconds);
		}

		public static DateTime ParseTime(string time) {
			return DateTime.ParseExact(time, Defines.TimeFormat, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Only the exact text "1" is true; "0", "11" and an empty field are all false.
		/// </summary>
		public static Boolean ParseBool(StringBuilder field) {
			if (field.Length != 1) {
				return false;
			}

			return field[0] == _one;
		}
	}
}
