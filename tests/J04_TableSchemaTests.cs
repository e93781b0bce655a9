/*
 * Checks the schema operations of DBTable against a tblPeople table that the constructor builds in
 * the Def store of a fresh TestServer. Every test starts from the same state: three columns, a
 * clustered primary key, a non-unique and a unique index, and two rows. Each test changes the
 * table's columns, indexes or type, or a view over it, then reads the result back through DBTable
 * and the Names helper. xUnit builds a new instance for each test and calls Dispose afterwards, so
 * the tests share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace CyneZo.Tests
{
    public class J04_TableSchemaTests : IDisposable
    {
        private readonly TestServer _server = new TestServer();
        private readonly VNDataStore _ds;
        private readonly DBTable _people;

        public J04_TableSchemaTests()
        {
            // The tests below rely on these exact index names and on rows 1 (Ann, A) and 2 (Bob,
            // B).
            _ds = _server.Def();
            _ds.ExecuteNonQuery("CREATE TABLE [tblPeople] ([nID] [int] NOT NULL, [tName] NVARCHAR (50) NULL, [tCode] NVARCHAR (10) NULL, " +
                "CONSTRAINT [PK_tblPeople] PRIMARY KEY CLUSTERED ([nID] ASC)); CREATE INDEX IX_Name ON [tblPeople](tName); " +
                "CREATE UNIQUE INDEX UX_Code ON [tblPeople](tCode); INSERT [tblPeople] ([nID], [tName], [tCode]) VALUES (1, 'Ann', 'A'); " +
                "INSERT [tblPeople] ([nID], [tName], [tCode]) VALUES (2, 'Bob', 'B')");
            _people = _ds.GetTable("tblPeople");
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>
        /// Sorting by nID keeps the list order stable for exact comparisons. The table argument
        /// also accepts a view name, as the view test does.
        /// </summary>
        private List<string> Names(string column, string table = "tblPeople")
        {
            var sql = new SQLStatementBuilder();
            sql.Select(column, table);
            sql.Sort("nID");
            return _ds.ExecuteScalarList(sql).ToList();
        }

        [Fact]
        public void AddsAFieldToATable()
        {
            Assert.True(_people.Exists());
            Assert.True(_people.AddField("tNote", DataType.Text, 40));
            Assert.True(_people.FieldExists("tNote"));
            // Four columns: the three created in the constructor plus tNote.
            Assert.Equal(4, _people.GetColumnCount());
            Assert.Equal(40, _people.GetColumnSize("tNote"));
        }

        [Fact]
        public void AddsAColumnForEveryDataType()
        {
            // Each column is named "f" plus the enum member name, such as fMemo or fPassword, and
            // is requested with size 20.
            foreach (DataType type in Enum.GetValues(typeof(DataType)))
            {
                Assert.True(_people.AddField("f" + type, type, 20), type.ToString());
                Assert.True(_people.FieldExists("f" + type), type.ToString());
            }
            Assert.Equal(3 + Enum.GetValues(typeof(DataType)).Length, _people.GetColumnCount());
            // The reported size depends on the type: Memo reports -1, Password keeps the requested
            // 20, and Number reports 0 even though 20 was asked for.
            Assert.Equal(-1, _people.GetColumnSize("fMemo"));
            Assert.Equal(20, _people.GetColumnSize("fPassword"));
            Assert.Equal(0, _people.GetColumnSize("fNumber"));
            // The new Boolean column reads 0 for both existing rows.
            Assert.Equal(new[] { "0", "0" }, Names("fBoolean"));
            // Adding a column whose name already exists still returns true, while an empty name
            // returns false.
            Assert.True(_people.AddField("tName", DataType.Number, 0));
            Assert.False(_people.AddField("", DataType.Text, 5));
            Assert.False(_people.FieldExists("fMissing"));
        }

        [Fact]
        public void DeletesAndRenamesFields()
        {
            Assert.True(_people.AddField("tOld", DataType.Memo, 0));
            // Renaming onto a name already in use fails, and so does renaming a column that does
            // not exist.
            Assert.False(_people.RenameField("tOld", "tName"));
            Assert.False(_people.RenameField("tNone", "tOther"));
            Assert.True(_people.RenameField("tOld", "tNew"));
            Assert.True(_people.FieldExists("tNew") && !_people.FieldExists("tOld"));
            Assert.True(_people.DeleteField("tNew"));
            Assert.False(_people.FieldExists("tNew"));
            // Deleting a column that is already gone still returns true.
            Assert.True(_people.DeleteField("tNew"));
            // Deleting tName, which IX_Name covers, returns false and the column stays.
            Assert.False(_people.DeleteField("tName"));
            Assert.True(_people.FieldExists("tName"));
        }

        [Fact]
        public void ListsIndexesWithTheirColumns()
        {
            Assert.True(_people.IndexExists("IX_Name"));
            Assert.True(_people.IndexExists("PK_tblPeople"));
            Assert.False(_people.IndexExists("IX_None"));

            // The column list limits which indexes are returned; the results are sorted by name so
            // the three expectations line up as IX_Name, PK_tblPeople, UX_Code.
            var indexes = _people.GetTableIndexes(new List<string> { "nID", "tName", "tCode" }).OrderBy(i => i.Name).ToList();
            Assert.Equal(new[] { "IX_Name", "PK_tblPeople", "UX_Code" }, indexes.Select(i => i.Name));
            Assert.Equal(new[] { false, true, false }, indexes.Select(i => i.IsPrimary));
            Assert.Equal(new[] { false, true, true }, indexes.Select(i => i.IsUnique));
            Assert.Equal(new[] { "tName" }, indexes[0].Columns);
            // An empty column list returns no indexes.
            Assert.Empty(_people.GetTableIndexes(new List<string>()));
        }

        [Fact]
        public void AlterFieldTypeKeepsTheDataAndRebuildsTheIndexes()
        {
            Assert.True(_people.AlterFieldType("tName", DataType.Text, 100));
            Assert.Equal(100, _people.GetColumnSize("tName"));
            // Widening tName keeps IX_Name in place.
            Assert.True(_people.IndexExists("IX_Name"));

            Assert.True(_people.AlterFieldType("tCode", DataType.Text, 20));
            // The unique index on tCode is still unique after the type change.
            Assert.True(_people.GetTableIndexes(new List<string> { "tCode" }).Single().IsUnique);
            _ds.ExecuteNonQuery("ALTER TABLE [tblPeople] ADD CONSTRAINT [UQ_Name] UNIQUE (tName)");
            Assert.True(_people.AlterFieldType("tName", DataType.Text, 80));
            // After the alter, tName is covered by both the plain index and the unique constraint
            // added just above.
            Assert.Equal(new[] { "IX_Name", "UQ_Name" }, _people.GetTableIndexes(new List<string> { "tName" }).Select(i => i.Name).OrderBy(n => n));

            Assert.True(_people.AlterFieldType("nID", DataType.Decimal, 2));
            var pk = _people.GetTableIndexes(new List<string> { "nID" }).Single();
            // Changing the key column to Decimal keeps the primary key under its original name.
            Assert.Equal(("PK_tblPeople", true), (pk.Name, pk.IsPrimary));
            Assert.Equal(new[] { "Ann", "Bob" }, Names("tName"));
            Assert.Equal(new[] { "A", "B" }, Names("tCode"));
            // A failed or successful alter must leave no column named AlterTempField behind.
            Assert.False(_people.FieldExists("AlterTempField"));
            Assert.False(_people.AlterFieldType("tNone", DataType.Text, 5));

            // A NULL does not go into the NOT NULL column of a Boolean: the column stays as it was.
            _ds.ExecuteNonQuery("INSERT [tblPeople] ([nID], [tName], [tCode]) VALUES (3, NULL, 'C')");
            Assert.False(_people.AlterFieldType("tName", DataType.Boolean, 0));
            // The NULL name of row 3 comes back from Names as an empty string.
            Assert.Equal(new[] { "Ann", "Bob", "" }, Names("tName"));
            // Both indexes on tName survive the failed alter.
            Assert.Equal(2, _people.GetTableIndexes(new List<string> { "tName" }).Count);
            Assert.False(_people.FieldExists("AlterTempField"));
        }

        [Fact]
        public void ChangesTheColumnsThatAViewReads()
        {
            // tblOther is not read by any view; it only shows that renaming a column there works.
            _ds.ExecuteNonQuery("CREATE TABLE [tblItems] ([nID] [int] NULL, [tName] NVARCHAR (20) NULL, [nQty] [int] NULL); CREATE TABLE [tblOther] ([nID] [int] NULL, [tCode] NVARCHAR (10) NULL); " +
                "INSERT [tblItems] ([nID], [tName], [nQty]) VALUES (1, 'pen', 3); INSERT [tblItems] ([nID], [tName], [nQty]) VALUES (2, 'ink', 5)");
            var views = new SQLViewMgr(_ds);
            views.Create("vItems", "SELECT nID, tName, nQty FROM tblItems");
            var items = _ds.GetTable("tblItems");
            // The alter succeeds even though vItems reads tName, and the view still returns the
            // same rows afterwards.
            Assert.True(items.AlterFieldType("tName", DataType.Text, 60));
            Assert.Equal(60, items.GetColumnSize("tName"));
            Assert.Equal(new[] { "pen", "ink" }, Names("tName", "tblItems"));
            Assert.Equal(new[] { "pen", "ink" }, Names("tName", "vItems"));

            // Deleting nQty succeeds even though vItems selects it; the view is then rebuilt
            // without it before it is read again.
            Assert.True(items.DeleteField("nQty"));
            Assert.False(items.FieldExists("nQty"));
            var other = _ds.GetTable("tblOther");
            Assert.True(other.RenameField("tCode", "tCode2"));
            Assert.True(other.FieldExists("tCode2"));
            views.ReCreate("vItems", "SELECT nID, tName FROM tblItems");
            Assert.Equal(new[] { "pen", "ink" }, Names("tName", "vItems"));
        }

        [Fact]
        public void TellsTablesFromViews()
        {
            new SQLViewMgr(_ds).Create("vPeople", "SELECT [nID], [tName] FROM [tblPeople]");
            Assert.Equal(DBTable.TableType.View, _ds.GetTable("vPeople").GetTableType());
            Assert.Equal(DBTable.TableType.Table, _people.GetTableType());
            // GetTable returns an object for an unknown name, and its Exists reports false.
            Assert.False(_ds.GetTable("tblNone").Exists());
        }
    }
}
