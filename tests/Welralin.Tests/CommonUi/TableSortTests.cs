/*
 * Sorts a TableContent of rows by the Value column and reads the resulting order back as one
 * string of row ids.
 */
using System.Linq;
using Welralin.CommonUi;
using Welralin.CommonUi.DataObjects;
using Xunit;

namespace Welralin.Tests.CommonUi
{
    public class TableSortTests
    {
        /// <summary>
        /// A minimal TableItem with an id, a nullable value and a pin position; setting
        /// SlidePosition does nothing.
        /// </summary>
        class Row : TableItem
        {
            public readonly string Id;
            public Row(string id, double? value, int pin = 0)
            {
                Id = id;
                Value.Set(value);
                PinPosition = pin;
            }
            public override int SlidePosition { set { } }
        }

        static string Order(TableContent table) => string.Concat(Enumerable.Range(0, table.Items.Count).Select(i => ((Row)table.Items[i]).Id));

        [Fact]
        public void ValueColumnSortsPinnedFirstAndEmptyValuesLastInBothDirections()
        {
            var table = new TableContent();
            table.Items.Add(new Row("A", 10));
            table.Items.Add(new Row("E", null));
            table.Items.Add(new Row("B", 30));
            table.Items.Add(new Row("P", 5, 1));

            table.Sort(TableSortColumn.Value); // a new column starts descending
            // Descending: pinned P first, then B at 30 and A at 10, and the empty E last.
            Assert.Equal("PBAE", Order(table));

            table.Sort(TableSortColumn.Value); // the same column flips
            Assert.Equal("PABE", Order(table));
            // The last row, E, shows no separator, while the row above it does.
            Assert.False(table.Items[3].ShowSeparator.Value);
            Assert.True(table.Items[2].ShowSeparator.Value);
        }
    }
}
