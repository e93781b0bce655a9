/*
 * Tests SQLCollation on two stores. One is the definition store, which gets tblPeople with three
 * NOCASE text columns and two indexes on them. The other is Other, a copy of the definition
 * database file. GenerateScripts writes index drop and create scripts, with one section per store,
 * into the tools Support folder, which Script reads back. UpdateColumns rewrites the column
 * collations in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace CyneZo.Tests
{
    public class J12_CollationTests : IDisposable
    {
        private readonly TestServer _server = new TestServer();
        private readonly VNDataStore _ds;
        private readonly VNDataStore _other;

        public J12_CollationTests()
        {
            // The copy is taken before tblPeople is created, so Other has no such table and its
            // script sections stay empty.
            File.Copy(Path.Combine(_server.Folder, TestServer.DEF_DB + ".db"), Path.Combine(_server.Folder, "Other.db"));
            _ds = _server.Def();
            _ds.ExecuteNonQuery("CREATE TABLE [tblPeople] ([nID] INT NOT NULL, [tCode] NVARCHAR (10) COLLATE NOCASE NOT NULL, [tNote] NVARCHAR(MAX) COLLATE NOCASE NULL, [tRef] VARCHAR(100) COLLATE NOCASE NULL, " +
                "CONSTRAINT [PK_tblPeople] PRIMARY KEY ([nID])); CREATE INDEX IX_Code ON [tblPeople](tCode); CREATE UNIQUE INDEX UX_Ref ON [tblPeople](tRef); " +
                "INSERT [tblPeople] ([nID], [tCode], [tNote]) VALUES (1, 'ab', 'note')");
            _other = new VNDataStore(TestServer.Store(_server.Folder, "Other", VNDataStore.DataStoreType.cenUsers));
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        private static string Script(string name)
        {
            return File.ReadAllText(Path.Combine(MqUtilsNET.BRAVOVIOInstallationPaths.ToolsFolder(), @"Support\" + name));
        }

        [Fact]
        public void ScriptsTheIndexesOfColumnsOffTheDatabaseCollation()
        {
            SQLCollation.GenerateScripts(new List<VNDataStore> { _ds, _other });
            // Only the indexes on the NOCASE columns are scripted, UX_Ref before IX_Code in both
            // files, and the primary key on the int column nID is left out.
            Assert.Equal("-- CenDef START --\nUSE [CenDef]\nGO\n\nDROP INDEX [tblPeople].[UX_Ref]\nGO\n\nDROP INDEX [tblPeople].[IX_Code]\nGO\n-- CenDef END --\n\n-- Other START --\n-- Other END --\n\n",
                Script("CollationDropIndexes.sql"));
            Assert.Equal("-- CenDef START --\nUSE [CenDef]\nGO\n\nCREATE UNIQUE INDEX UX_Ref ON [tblPeople](tRef)\nGO\n\nCREATE INDEX IX_Code ON [tblPeople](tCode)\nGO\n-- CenDef END --\n\n-- Other START --\n-- Other END --\n\n",
                Script("CollationCreateIndexes.sql"));
        }

        [Fact]
        public void UpdateColumnsSetsTheDatabaseCollationAndKeepsTheRest()
        {
            Assert.Equal(3, _ds.ExecuteScalar("SELECT COUNT(*) FROM sys.columns WHERE collation_name = 'NOCASE'"));
            var upperBefore = new SQLStatementBuilder();
            upperBefore.AddEqualCondition("tCode", "AB");
            // Under NOCASE, 'AB' matches the stored 'ab'.
            Assert.True(_ds.GetTable("tblPeople").RecordExists(upperBefore));
            SQLCollation.UpdateColumns(new List<VNDataStore> { _other, _ds });

            // After the update no column has a collation other than BINARY. Nullability, sizes (-1
            // for the MAX column), indexes and data all stay as they were.
            Assert.Equal(0, _ds.ExecuteScalar("SELECT COUNT(*) FROM sys.columns WHERE collation_name <> 'BINARY'"));
            Assert.Equal("NO", _ds.ExecuteScalar("SELECT IS_NULLABLE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'tblPeople' AND COLUMN_NAME = 'tCode'"));
            Assert.Equal("YES", _ds.ExecuteScalar("SELECT IS_NULLABLE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'tblPeople' AND COLUMN_NAME = 'tNote'"));
            DBTable people = _ds.GetTable("tblPeople");
            Assert.Equal(10, people.GetColumnSize("tCode"));
            Assert.Equal(-1, people.GetColumnSize("tNote"));
            Assert.Equal(100, people.GetColumnSize("tRef"));
            Assert.True(people.IndexExists("IX_Code") && people.IndexExists("PK_tblPeople"));
            Assert.Equal("note", people.GetRecordValue(1, "nID", "tNote"));
            var upper = new SQLStatementBuilder();
            upper.AddEqualCondition("tCode", "AB");
            // Comparisons on tCode are now case-sensitive, so 'AB' no longer finds 'ab'.
            Assert.False(people.RecordExists(upper));
        }
    }
}
