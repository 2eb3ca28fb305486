/*
 * Pins NumberFormatter's display and input checks and DateTimeHelper's strings with worked values.
 * Display groups thousands with spaces, keeps a minimum and maximum of decimals, and shows zero as
 * blank unless asked. Input is fixed in place through ref and then checked for decimals, sign and
 * range.
 */
using System;
using System.Text;
using Welralin.CommonUi.Logic;
using Xunit;

namespace Welralin.Tests.CommonUi
{
    public class FormattingTests
    {
        [Fact]
        public void NumbersAreGroupedWithSpacesAndKeepTheirPrecision()
        {
            // 1234567.891 with 2 decimals rounds to .89 and groups the thousands with spaces; the
            // point stays the decimal separator.
            Assert.Equal("1 234 567.89", 1234567.891.FormatNumberWithSpaces(2));
            Assert.Equal("1 234.50", 1234.5.FormatNumberWithSpaces(2, 4));   // minimum 2 decimals
            Assert.Equal("1 234.5679", 1234.56789.FormatNumberWithSpaces(2, 4)); // at most 4
            Assert.Equal("", 0.0.FormatNumberWithSpaces(2));                  // zero is blank
            // With true as the third argument, zero prints as 0.00 instead of blank.
            Assert.Equal("0.00", 0.0.FormatNumberWithSpaces(2, 0, true));
            // A null value also gives the empty string.
            Assert.Equal("", NumberFormatter.FormatNumberWithSpaces((double?)null, 2));

            var builder = new StringBuilder();
            // The no-spaces form appends to the caller's StringBuilder; with one decimal, 1234.5
            // comes out ungrouped.
            NumberFormatter.FormatNumberWithoutSpaces(builder, 1234.5, 1);
            Assert.Equal("1234.5", builder.ToString());
        }

        [Fact]
        public void TypedNumbersAreFixedAndCheckedAgainstPrecisionAndRange()
        {
            // FixAndValidate rewrites the text it is given: the comma becomes a point and a
            // leading zero is added, so ",5" becomes "0.5".
            string typed = ",5";
            Assert.True(NumberFormatter.FixAndValidate(ref typed, 1));
            Assert.Equal("0.5", typed);

            Assert.False(NumberFormatter.IsValid("1.234", 2));  // too many decimals
            Assert.False(NumberFormatter.IsValid("1.5", 0));    // integers only
            Assert.False(NumberFormatter.IsValid("-1", 2));     // no sign unless asked

            string big = "100";
            // With the same arguments, 100 is rejected and 99.99 accepted; a lone minus passes
            // only with the trailing flag set, as text still being typed.
            Assert.False(NumberFormatter.FixAndValidate(ref big, 2, 2, 99));
            string edge = "99.99";
            Assert.True(NumberFormatter.FixAndValidate(ref edge, 2, 2, 99));
            string minus = "-";
            Assert.True(NumberFormatter.FixAndValidate(ref minus, 2, 2, 99, true)); // still typing
        }

        [Fact]
        public void DatesAndTimesUseDictionaryMonthsAndTwoDigitFields()
        {
            // An unknown dictionary key reads as the key itself, which shows the month picked.
            Assert.Equal("5 :shortmar 24", new DateTime(2024, 3, 5).FormatShortDate(true));
            // Without true the year is written in full; the month still shows as its dictionary
            // key.
            Assert.Equal("5 :shortmar 2024", new DateTime(2024, 3, 5).FormatShortDate());
            // Day and month are padded to two digits and the year cut to its last two: 5 March
            // 2024 gives 05.03.24.
            Assert.Equal("05.03.24", DateTimeHelper.FormatShortDateNumeric(new DateTime(2024, 3, 5)));
            // The seconds are dropped, not rounded: 9:05:07 gives 09:05.
            Assert.Equal("09:05", new TimeSpan(9, 5, 7).FormatTime());
            Assert.Equal("09:05:07", new TimeSpan(9, 5, 7).FormatTimeWithSeconds());
        }
    }
}
