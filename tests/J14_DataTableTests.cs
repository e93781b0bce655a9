/*
 * Tests the in-memory table helpers: comparing current rows against an earlier table and dropping
 * the unchanged ones, row lookup, JSON export, trimming, typed cell getters with fallbacks, and
 * CSV output. Most tests build their data with People, which J15_AdoExportTests also uses through
 * a static import. Each test builds its own tables, so no state is shared between tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Xunit;

namespace CyneZo.Tests
{
    public class J14_DataTableTests
    {
        /// <summary>
        /// Each object[] becomes one row, with values in ID, Name, Checked order, and every column
        /// is a string column. Called with no rows, it returns an empty table that still has the
        /// three columns.
        /// </summary>
        internal static DataTable People(params object[][] rows)
        {
            DataTable t = new DataTable("People");
            t.Columns.Add("ID", typeof(string));
            t.Columns.Add("Name", typeof(string));
            t.Columns.Add("Checked", typeof(string));
            foreach (object[] row in rows) t.Rows.Add(row);
            return t;
        }

        [Fact]
        public void CompareAndRemoveUnchangedKeepsOnlyChangedAndNewRows()
        {
            var current = new VNDataTable(People(new object[] { "1", "Ann", "mon" }, new object[] { "2", "Bob", "mon" }, new object[] { "3", "Cy", "mon" }));
            var last = People(new object[] { "1", "Ann", "sun" }, new object[] { "2", "Bobby", "sun" });

            TableComparisonResults results;
            // The exclusion "checked" is lower case while the column is "Checked", yet row 1,
            // which differs only there, is expected to be removed as unchanged, so exclusion names
            // must match regardless of case. Row 2 differs in Name, so it stays and is counted as
            // changed. Row 3 is absent from last, so it stays and is listed as not found.
            current.CompareAndRemoveUnchanged(last, "ID", new[] { "checked" }, out results);

            Assert.Equal(new[] { "2", "3" }, new[] { current.Table.Rows[0]["ID"], current.Table.Rows[1]["ID"] });
            Assert.Equal(2, current.Table.Rows.Count);
            Assert.Equal(1, results.ChangedCount);
            Assert.Equal(new List<string> { "3" }, results.IDsNotFound);
        }

        [Fact]
        public void CompareListedRowsOnly()
        {
            var current = new VNDataTable(People(new object[] { "1", "Ann", "" }, new object[] { "2", "Bob", "" }));
            var last = People(new object[] { "1", "Ann", "" }, new object[] { "2", "Bob", "" });
            TableComparisonResults results;
            // Only the listed IDs are compared: "2" matches last and is removed, while row 1 stays
            // even though it also matches, because it is not in the list. The empty and unknown
            // IDs must not throw.
            current.CompareAndRemoveUnchanged(last, new List<string> { "2", "", "9" }, "ID", null, out results);
            Assert.Single(current.Table.Rows);
            Assert.Equal("1", current.Table.Rows[0]["ID"]);

            // An empty ID list compares nothing, so no row is removed and no ID is reported as
            // missing.
            current.CompareAndRemoveUnchanged(last, new List<string>(), "ID", null, out results);
            Assert.Single(current.Table.Rows);
            Assert.Empty(results.IDsNotFound);
        }

        [Fact]
        public void GetRowJsonAndTrim()
        {
            var table = new VNDataTable(People(new object[] { "1", " Ann ", "x" }, new object[] { "2", "O'Neil", null }, new object[] { "3", "Cy", "z" }));
            Assert.Equal("O'Neil", table.GetRow("ID", "2")["Name"]);
            Assert.Null(table.GetRow("ID", "7"));

            // The argument limits the export: with 1 only the first row comes out, and its values
            // are exported untrimmed.
            var json = (List<Dictionary<string, object>>)table.ToJSON(1);
            Assert.Single(json);
            Assert.Equal(" Ann ", json[0]["Name"]);
            Assert.Null(new VNDataTable(null).ToJSON(5));

            // Leading and trailing spaces are stripped from string cells, and a null cell is
            // expected to stay DBNull rather than become "".
            VNDataTable.TrimAllValues(table.Table);
            Assert.Equal("Ann", table.Table.Rows[0]["Name"]);
            Assert.Equal(DBNull.Value, table.Table.Rows[1]["Checked"]);

            DataTable typed = new DataTable();
            typed.Columns.Add("d", typeof(DateTime));
            typed.Columns.Add("k", typeof(string));
            typed.Columns.Add("s", typeof(string));
            typed.Rows.Add(new DateTime(2021, 5, 6, 7, 8, 9, 123), " key ", " x ");
            // Trimming must skip the read-only column instead of throwing, and must leave the
            // DateTime value, milliseconds included, untouched.
            typed.Columns["k"].ReadOnly = true;
            VNDataRow.TrimAllValues(typed.Rows[0]);
            Assert.Equal((new DateTime(2021, 5, 6, 7, 8, 9, 123), " key ", "x"), ((DateTime)typed.Rows[0]["d"], typed.Rows[0]["k"], typed.Rows[0]["s"]));
        }

        [Fact]
        public void RowGettersFallBackForMissingColumnsAndNulls()
        {
            DataTable t = new DataTable();
            t.Columns.Add("n", typeof(int));
            t.Columns.Add("d", typeof(DateTime));
            t.Columns.Add("b", typeof(string));
            t.Columns.Add("c", typeof(decimal));
            t.Rows.Add(5, new DateTime(2021, 5, 6), "True", 2.5m);
            // The second row gives DBNull for the int, DateTime and decimal columns and "0" for
            // the text read as a bool, to exercise each getter's fallback.
            t.Rows.Add(DBNull.Value, DBNull.Value, "0", DBNull.Value);
            var row = new VNDataRow(t.Rows[0]);
            Assert.Equal(5, row.GetL("n"));
            Assert.Equal("5", row.Get("n"));
            Assert.Equal(new DateTime(2021, 5, 6), row.GetD("d"));
            // The text "True" reads as true, and the "0" in the second row reads as false.
            Assert.True(row.GetB("b"));
            Assert.Equal(2.5m, row.GetC("c"));
            Assert.Equal(5, row.GetO("n"));
            // A missing column gives null from GetO but "" from Get.
            Assert.Null(row.GetO("missing"));
            Assert.Equal("", row.Get("missing"));
            // The static overloads take a plain DataRow. DBNull falls back to 0,
            // DateTime.MinValue, false and 0m.
            Assert.Equal(0, VNDataRow.GetL(t.Rows[1], "n"));
            Assert.Equal(DateTime.MinValue, VNDataRow.GetD(t.Rows[1], "d"));
            Assert.False(VNDataRow.GetB(t.Rows[1], "b"));
            Assert.Equal(0m, VNDataRow.GetC(t.Rows[1], "c"));
            // For a missing column GetD gives new DateTime(0), which is the same instant as
            // DateTime.MinValue.
            Assert.Equal(new DateTime(0), VNDataRow.GetD(t.Rows[1], "missing"));
        }

        [Fact]
        public void IsChangedInTableComparesAllButExcludedColumns()
        {
            var now = People(new object[] { "1", "Ann", "mon" });
            // Same is expected when the only difference is in an excluded column, Different when
            // nothing is excluded, and NotFound when the key value is absent from the other table.
            Assert.Equal(ComparisonResults.Same, VNDataRow.IsChangedInTable(now.Rows[0], People(new object[] { "1", "Ann", "sun" }), "ID", new[] { "Checked" }));
            Assert.Equal(ComparisonResults.Different, VNDataRow.IsChangedInTable(now.Rows[0], People(new object[] { "1", "Ann", "sun" }), "ID", null));
            Assert.Equal(ComparisonResults.NotFound, VNDataRow.IsChangedInTable(now.Rows[0], People(new object[] { "2", "Ann", "mon" }), "ID", null));
        }

        [Fact]
        public void ToCSVQuotesValuesAndEndsEachRowWithItsDelimiter()
        {
            var t = People(new object[] { "1", "Ann \"A\"", "" }, new object[] { "2", "Bob", null });
            // Expected output: a header row, every value wrapped in the quote string, embedded
            // quotes doubled, null written as an empty quoted value, and the row delimiter after
            // every row, the last one included.
            Assert.Equal("\"ID\",\"Name\",\"Checked\"\n\"1\",\"Ann \"\"A\"\"\",\"\"\n\"2\",\"Bob\",\"\"\n", VNDataSet.ToCSV(t, true, "\n", ",", "\""));
            // With an empty field delimiter and quote, a single ID column gives "1;2;", each value
            // followed by the row delimiter.
            Assert.Equal("1;2;", VNDataSet.ToCSV(new DataView(t).ToTable(false, "ID"), false, ";", "", ""));
        }
    }
}
