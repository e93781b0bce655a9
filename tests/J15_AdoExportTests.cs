/*
 * Tests saving tables as ADO XML recordset files and reading them back, comparing current rows
 * against a saved file, converting tables to recordsets with a merged ID column, and searching
 * several saved files in turn. Each test instance creates its own temporary folder in the
 * constructor and deletes it recursively in Dispose, so files never carry over between tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;
using static CyneZo.Tests.J14_DataTableTests;

namespace CyneZo.Tests
{
    public class J15_AdoExportTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives the GUID as 32 hex digits without dashes, which keeps the folder
        /// name unique to this instance.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "cynezo-ado-" + Guid.NewGuid().ToString("N"));

        public J15_AdoExportTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string Save(DataTable table, string name)
        {
            string path = Path.Combine(_folder, name);
            new VNDataTable(table).SaveToADOXML(path);
            return path;
        }

        [Fact]
        public void SavedFileReadsBackAndUnchangedRowsAreRemoved()
        {
            string file = Save(People(new object[] { "1", "Ann & <Co>", null }, new object[] { "2", "Bob", "x" }), "last.xml");

            // XML-special characters must survive the round trip, and a null cell is expected to
            // read back as "".
            var back = MqUtilsNET.XML.XMLADOFileToDataSet(file).Tables[0];
            Assert.Equal("Ann & <Co>", back.Rows[0]["Name"]);
            Assert.Equal("", back.Rows[0]["Checked"]);

            var current = new VNDataTable(People(new object[] { "1", "Ann & <Co>", null }, new object[] { "2", "Bobby", "x" }, new object[] { "3", "Cy", "" }));
            TableComparisonResults results;
            // Against the saved file: row 1 is identical and is removed, row 2 has a new Name and
            // is counted as changed, and row 3 is not in the file.
            current.CompareAndRemoveUnchanged(file, new List<string> { "1", "2", "3" }, "ID", null, out results);
            Assert.Equal(2, current.Table.Rows.Count);
            Assert.Equal(1, results.ChangedCount);
            Assert.Equal(new List<string> { "3" }, results.IDsNotFound);

            // A file that does not exist must not throw. Every listed ID is reported as not found,
            // and no row is removed.
            current.CompareAndRemoveUnchanged(Path.Combine(_folder, "none.xml"), new List<string> { "2" }, "ID", null, out results);
            Assert.Equal(2, current.Table.Rows.Count);
            Assert.Equal(new List<string> { "2" }, results.IDsNotFound);
        }

        [Fact]
        public void RecordsetCarriesTheColumnsAndTheMergedSID()
        {
            DataTable t = People(new object[] { "A", "", "" }, new object[] { "", "7", "" });
            // Four fields are expected: the three columns plus "Extra". The ID and Name values are
            // merged into Checked and written back to the table. "A" with "" gives "A-", while ""
            // with "7" gives "7" with no leading separator. The recordset is expected to end on
            // the last row, and Extra stays DBNull.
            var rs = new VNDataTable(t).ConvertToRecordset(new[] { "Extra" }, new[] { "ID", "Name" }, "Checked", "-");
            Assert.Equal(4, rs.Fields.Count);
            Assert.Equal("A-", t.Rows[0]["Checked"]);
            Assert.Equal("7", t.Rows[1]["Checked"]);
            Assert.Equal("7", rs.Fields["Checked"].Value);
            Assert.Equal(DBNull.Value, rs.Fields["Extra"].Value);

            t.Rows[0]["Name"] = "7";
            string file = Path.Combine(_folder, "sid.xml");
            // Saving with the same merge arguments rebuilds the merged value, now "A" + "-" + "7".
            new VNDataTable(t).SaveToADOXML(file, new[] { "ID", "Name" }, "Checked", "-");
            Assert.Equal("A-7", MqUtilsNET.XML.XMLADOFileToDataSet(file).Tables[0].Rows[0]["Checked"]);

            // A table with no rows gives a null recordset.
            Assert.Null(new VNDataTable(People()).ConvertToRecordset());
        }

        [Fact]
        public void AValueTooLongForTheRecordsetIsSkipped()
        {
            // A 501-character Name must not abort the conversion: that field stays DBNull while ID
            // is still filled.
            var rs = new VNDataTable(People(new object[] { "1", new string('x', 501), "" })).ConvertToRecordset();
            Assert.Equal("1", rs.Fields["ID"].Value);
            Assert.Equal(DBNull.Value, rs.Fields["Name"].Value);
        }

        [Fact]
        public void SearchRowsInFilesStopsOnceEveryRowIsFound()
        {
            string newer = Save(People(new object[] { "1", "Ann", "" }), "newer.xml");
            string older = Save(People(new object[] { "1", "Ann", "" }, new object[] { "2", "Bob", "" }), "older.xml");
            string changed = Save(People(new object[] { "1", "Changed", "" }, new object[] { "2", "Changed", "" }), "changed.xml");

            var current = new VNDataTable(People(new object[] { "1", "Ann", "" }, new object[] { "2", "Bob", "" }));
            var results = new TableComparisonResults();
            // Files are searched in the order given, and the empty path is skipped. newer.xml
            // matches row 1, and older.xml then matches row 2, so both are removed. Since every
            // row is settled by then, changed.xml, which would mark both as changed, must not be
            // read, and the changed count stays 0.
            current.SearchRowsInFiles(new[] { newer, "", older, changed }, new List<string> { "1", "2" }, "ID", null, ref results);

            Assert.Empty(current.Table.Rows);
            Assert.Empty(results.IDsNotFound);
            Assert.Equal(0, results.ChangedCount);

            string newest = Save(People(new object[] { "1", "Ann", "" }, new object[] { "2", "New", "" }, new object[] { "7", "New", "" }), "newest.xml");
            string oldest = Save(People(new object[] { "3", "Cy", "" }, new object[] { "7", "Old", "" }), "oldest.xml");
            current = new VNDataTable(People(new object[] { "1", "Ann", "" }, new object[] { "2", "Bob", "" }, new object[] { "3", "Cy", "" }, new object[] { "6", "Di", "" }, new object[] { "7", "Ed", "" }));
            results = new TableComparisonResults();
            // The missing file is skipped. newest.xml matches row 1 and finds rows 2 and 7
            // changed, which makes 2 changes. oldest.xml then matches row 3, but its "Old" row 7
            // must not count again. Row 6 is in no file, and the rows that remain keep their
            // original order.
            current.SearchRowsInFiles(new[] { Path.Combine(_folder, "none.xml"), newest, oldest }, new List<string> { "1", "2", "3", "6", "7" }, "ID", null, ref results);
            Assert.Equal(2, results.ChangedCount);
            Assert.Equal(new List<string> { "6" }, results.IDsNotFound);
            Assert.Equal(new[] { "2", "6", "7" }, current.Table.Rows.Cast<DataRow>().Select(r => (string)r["ID"]));
        }
    }
}
