/*
 * Tests a reader that gets and sets a DataRow's cells by field ID or by the field's original
 * caption. It uses field definitions stored in the test server's definition database and a
 * collection that maps field IDs to row column names. A value is reached only when its field is in
 * that collection and its mapped column exists in the row. Each test gets a fresh server folder,
 * which Dispose removes.
 */
using System;
using System.Data;
using MqSQL10;
using Xunit;

namespace CyneZo.Tests
{
    public class J16_DtsDataReaderTests : IDisposable
    {
        private readonly TestServer _server = new TestServer();

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void ReadsAndWritesRowColumnsByGIDAndFieldID()
        {
            VNDataStoreCollection stores = _server.Stores();
            // Three field definitions are added. Fields 3 and 5 go into the column map, and field
            // 4 is left out.
            stores.Get(VNDataStore.DataStoreType.cenDef).ExecuteNonQuery(
                "INSERT [tblDtsFields] ([nID], [tName], [tCaption], [tOrigCaption]) VALUES (3, 'tName', 'Name', 'PersonName'); " +
                "INSERT [tblDtsFields] ([nID], [tName], [tCaption], [tOrigCaption]) VALUES (4, 'nAge', 'Age', 'PersonAge'); " +
                "INSERT [tblDtsFields] ([nID], [tName], [tCaption], [tOrigCaption]) VALUES (5, 'tCode', 'Code', 'PersonCode')");
            var columns = new CMqSQLFieldCol();
            // Field 3 maps to a column the row has, while field 5 maps to a column the row lacks.
            columns.Add(3, "F3_Name");
            columns.Add(5, "F5_NotInTheRow");
            var reader = new VNDtsDataReader(new FieldCollection(stores), columns);

            DataTable t = new DataTable();
            t.Columns.Add("F3_Name", typeof(string));
            t.Columns.Add("nAge", typeof(int));
            DataRow row = t.Rows.Add("Ann", 30);

            Assert.Equal("Ann", reader.GetItem("PersonName", row));
            Assert.Equal("Ann", reader.GetItem(3, row));
            // The caption lookup ignores case, since "personname" reaches field 3 and the write
            // lands in F3_Name.
            Assert.True(reader.SetItem("personname", row, "Bob"));
            Assert.Equal("Bob", row["F3_Name"]);

            // Field 4's tName, nAge, is a column in the row, yet reads give null and writes give
            // false, because field 4 is not in the column map. An unknown caption behaves the same
            // way, and nAge keeps 30.
            Assert.Null(reader.GetItem("PersonAge", row));
            Assert.Null(reader.GetItem(4, row));
            Assert.Null(reader.GetItem("Nobody", row));
            Assert.False(reader.SetItem("PersonAge", row, 31));
            Assert.False(reader.SetItem("Nobody", row, 31));
            Assert.Equal(30, row["nAge"]);
            // Field 5 is mapped, but its column is missing from the row, so the write fails and
            // the read gives null.
            Assert.False(reader.SetItem("PersonCode", row, "x"));
            Assert.Null(reader.GetItem(5, row));
        }
    }
}
