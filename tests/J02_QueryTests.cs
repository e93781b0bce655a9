/*
 * Runs VNDataStore's query methods against a TestServer store seeded in the constructor with Ann
 * and Bob in group 1 and Cy in group 2. Queries come from the Items helper or SQLStatementBuilder.
 * The tests check scalars, ID lists, rows and loaded objects, and on failure the null or empty
 * results together with LastErrorMessage. xUnit creates a new instance for each test, so every
 * test gets a fresh seed and its own Dispose of the server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace CyneZo.Tests
{
    public class J02_QueryTests : IDisposable
    {
        private readonly TestServer _server = new TestServer();
        private readonly VNDataStore _ds;

        public J02_QueryTests()
        {
            _ds = _server.Def();
            _ds.ExecuteNonQuery("CREATE TABLE [dbo].[tblItems] ([nID] [int] NOT NULL, [tName] NVARCHAR (50) NULL, [nGroup] INT NULL)");
            // The three INSERTs go as one batch, and the 3 reported is the total of rows they
            // added.
            int added = _ds.ExecuteNonQuery("INSERT [tblItems] ([nID], [tName], [nGroup]) VALUES (1, N'Ann', 1); INSERT [tblItems] ([nID], [tName], [nGroup]) VALUES (2, 'Bob', 1); " +
                "INSERT [tblItems] ([nID], [tName], [nGroup]) VALUES (3, 'Cy', 2)");
            Assert.Equal(3, added);
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>
        /// Fills ID and Name from a row's nID and tName so Load can map query rows onto these
        /// objects.
        /// </summary>
        private class Item : IDataLoadable
        {
            public int ID;
            public string Name;

            public void Load(DataRow row)
            {
                ID = VNDataRow.GetL(row, "nID");
                Name = VNDataRow.Get(row, "tName");
            }
        }

        private SQLStatementBuilder Items(int group = 0)
        {
            var sql = new SQLStatementBuilder();
            sql.Select("tblItems", "nID", "tName");
            // A group of 0 or less adds no filter; sorting by nID keeps the expected lists in a
            // fixed order.
            if (group > 0) sql.AddEqualCondition("nGroup", group);
            sql.Sort("nID");
            return sql;
        }

        [Fact]
        public void RunsQueriesOnAStore()
        {
            // The result must equal the int 3, not a long, because the comparison is between boxed
            // values.
            Assert.Equal(3, _ds.ExecuteScalar("SELECT COUNT(*) FROM [tblItems]"));
            Assert.Equal(new[] { 1, 2 }, _ds.Execute_GetIDs(Items(1)));
            Assert.Equal(new[] { "Ann", "Bob", "Cy" }, _ds.ExecuteQuery(Items()).Tables[0].Rows.Cast<DataRow>().Select(r => r["tName"]));
            Assert.Equal(2, _ds.GetCount(Items(1).GetSQL()));
        }

        [Fact]
        public void ScalarsIDsAndLists()
        {
            var upd = new SQLStatementBuilder();
            upd.Start_Update("tblItems");
            upd.AddUpdateSet("nGroup", 3);
            upd.AddEqualCondition("nID", 3);
            // Moves Cy to group 3, so Items(3) then matches only nID 3.
            Assert.Equal(1, _ds.ExecuteNonQuery(upd));

            var sql = Items(3);
            // ExecuteScalar yields the first column of the first row, here nID 3.
            Assert.Equal(3, _ds.ExecuteScalar(sql));
            Assert.Equal(3, _ds.ExecuteScalar(sql.GetSQL()));
            Assert.Equal(3, _ds.Execute_GetID(sql.GetSQL()));
            // When no row matches, Execute_GetID gives -5555 while ExecuteScalar and
            // Execute_GetIDs give null.
            Assert.Equal(-5555, _ds.Execute_GetID(Items(9).GetSQL()));
            Assert.Null(_ds.ExecuteScalar(Items(9)));
            Assert.Null(_ds.Execute_GetIDs(Items(9)));
            Assert.Equal(new[] { 1, 2, 3 }, _ds.Execute_GetIDs(Items().GetSQL()));

            var names = new SQLStatementBuilder();
            names.Select("tName", "tblItems");
            names.Sort("tName", OrderDirection.Descending);
            Assert.Equal(new[] { "Cy", "Bob", "Ann" }, _ds.ExecuteScalarList(names));
            // Each value is wrapped in the quote text and followed by the separator, the last one
            // included.
            Assert.Equal("'Cy';'Bob';'Ann';", _ds.ExecuteScalarList(names.ToString(), ";", "'"));
            names.AddEqualCondition("tName", "none");
            Assert.Null(_ds.ExecuteScalarList(names));
        }

        [Fact]
        public void CountsRowsAndPages()
        {
            var distinct = new SQLStatementBuilder();
            distinct.Select("tblItems", 0, true, "nGroup");
            // The DISTINCT query yields the groups 1 and 2, so the count is 2.
            Assert.Equal(2, _ds.GetCount(distinct.GetSQL()));
            Assert.Equal(3, _ds.GetRowCount(Items()));

            var top = new SQLStatementBuilder();
            top.Select("tblItems", 2, "nID");
            top.Sort("nID", OrderDirection.Descending);
            Assert.Equal(new[] { 3, 2 }, _ds.Execute_GetIDs(top));

            // Rows 2 to 3 in nID order, with tName only a later sort key, are IDs 2 and 3.
            var page = Items().GetSQL().GetFetchRangeSQL(2, 3, "[tName]");
            Assert.Equal(new[] { 2, 3 }, _ds.Execute_GetIDs(page));
        }

        [Fact]
        public void RowsRowAndLoadedObjects()
        {
            // The second row of group 1 by nID is Bob.
            Assert.Equal("Bob", _ds.GetRow(Items(1).GetSQL().GetFetchRangeSQL(2, 2, "[nID]")).Get("tName"));
            Assert.Null(_ds.GetRow(Items(9)));
            Assert.Equal(new[] { "Ann", "Bob", "Cy" }, _ds.ExecuteQuery_GetRows(Items()).Cast<VNDataRow>().Select(r => r.Get("tName")));

            var list = new List<Item>();
            _ds.Load(Items(1), list);
            Assert.Equal(new[] { "Ann", "Bob" }, list.Select(i => i.Name));
            // A null query leaves the list as it was, still holding Ann and Bob.
            _ds.Load(null, list);
            Assert.Equal(2, list.Count);

            var one = new Item();
            // Returns true and fills the object from the single row of group 2, Cy; with no match
            // it returns false.
            Assert.True(_ds.Load(Items(2), one));
            Assert.Equal((3, "Cy"), (one.ID, one.Name));
            Assert.False(_ds.Load(Items(9), new Item()));
        }

        [Fact]
        public void TablesCollationAndTimeout()
        {
            Assert.Contains("tblItems", _ds.DataTables());
            Assert.Contains("tblDtsFields", _ds.DataTables());
            Assert.Equal("BINARY", _ds.Collation());
            Assert.Equal("tblItems", _ds.GetTable("tblItems").TableName);
            Assert.Equal(30, VNDataStore.GetCommandTimeout());
        }

        [Fact]
        public void AFailingQueryLeavesNoTableAndKeepsTheError()
        {
            // A failing query yields a DataSet with no tables, and the database message naming the
            // bad column stays in LastErrorMessage.
            DataSet ds = _ds.ExecuteQuery("SELECT [nope] FROM [tblItems]");
            Assert.Empty(ds.Tables);
            Assert.Contains("nope", _ds.LastErrorMessage);
            Assert.Null(_ds.ExecuteScalar("SELECT * FROM [tblMissing]"));
            Assert.Contains("tblMissing", _ds.LastErrorMessage);
            // On failure ExecuteNonQuery reports 0, an empty builder gives null rows, and a
            // collection built on null is empty.
            Assert.Equal(0, _ds.ExecuteNonQuery("DELETE FROM [tblMissing]"));
            Assert.Null(_ds.ExecuteQuery_GetRows(new SQLStatementBuilder()));
            Assert.Empty(new VNDataRowCollection(null));

            var bad = new SQLStatementBuilder();
            bad.Select("nope", "tblItems");
            Assert.Null(_ds.ExecuteScalarList(bad));
            // For a failing query the list overload gives null but the joined-string overload
            // gives an empty string.
            Assert.Equal("", _ds.ExecuteScalarList(bad.ToString(), ";", "'"));
            Assert.Null(_ds.Execute_GetIDs(bad));
        }
    }
}
