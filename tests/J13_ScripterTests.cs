/*
 * Tests VNDBScripter.CreateDBsFromFolder, which builds databases in a server folder from a folder
 * holding one subfolder per database. Each subfolder has a DBInfo.ini that names the database, a
 * Schema folder of table scripts and a Data folder of insert scripts. The constructor writes the
 * Second database's scripts, including one insert that names a column tblA lacks. The tests check
 * when the call reports false and what still gets built, including that data stays out when a
 * schema script fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MqUtilsNET;
using Xunit;

namespace CyneZo.Tests
{
    public class J13_ScripterTests : IDisposable
    {
        private readonly TestServer _server = new TestServer(false);
        private readonly string _scripts;

        public J13_ScripterTests()
        {
            _scripts = Path.Combine(_server.Folder, "scripts");
            Directory.CreateDirectory(_server.Folder + "/scripts/Second/Schema");
            Directory.CreateDirectory(_server.Folder + "/scripts/Second/Data");
            // The ini starts with a ';' comment line and puts spaces around '=', and Second is
            // still found under that name.
            File.WriteAllText(_server.Folder + "/scripts/Second/DBInfo.ini", "; second database\n[DBInfo]\nName = Second\n");
            File.WriteAllText(_server.Folder + "/scripts/Second/Schema/a.sql", "CREATE TABLE [dbo].[tblA] ([nID] [int] NOT NULL, [tName] [nvarchar] (20) NULL, [dOrdered] [datetime] NULL)");
            // The second insert names tNope, which tblA lacks, and the third holds a doubled quote
            // and a DateTime CAST.
            File.WriteAllText(_server.Folder + "/scripts/Second/Data/a.sql", "INSERT [dbo].[tblA] ([nID], [tName]) VALUES (1, N'one')\r\n" +
                "INSERT [dbo].[tblA] ([nID], [tNope]) VALUES (2, N'two')\r\nINSERT [dbo].[tblA] ([nID], [tName], [dOrdered]) VALUES (3, N'it''s', CAST(N'2021-03-04T05:06:07.000' AS DateTime))\r\n");
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>
        /// Opens a built database as a definition store in the server folder, under the name from
        /// its DBInfo.ini.
        /// </summary>
        private VNDataStore Open(string name)
        {
            return new VNDataStore(TestServer.Store(_server.Folder, name, VNDataStore.DataStoreType.cenDef));
        }

        [Fact]
        public void CreatesTheDefinitionDatabaseFromItsScripts()
        {
            Assert.True(new VNDBScripter().CreateDBsFromFolder(TestServer.ScriptsFolder, _server.Folder));
            VNDataStore def = Open(TestServer.DEF_DB);
            // The definition scripts create exactly these four tables, with nNewQueryID starting
            // at 1.
            Assert.Equal(new[] { "tblDtsFields", "tblDtsFieldValueTables", "tblNextID", "tblNextObjectID" }, def.DataTables());
            Assert.Equal(1, def.ExecuteScalar("SELECT [nNewQueryID] FROM [tblNextObjectID]"));
        }

        [Fact]
        public void RunsEachDataInsertOnItsOwnAndLeavesExistingDatabasesAlone()
        {
            // The call returns false, yet rows 1 and 3 are loaded and only the tNope insert is
            // missing, so each insert runs on its own.
            Assert.False(new VNDBScripter().CreateDBsFromFolder(_scripts, _server.Folder));
            VNDataStore second = Open("Second");
            Assert.Equal(new[] { 1, 3 }, second.Execute_GetIDs("SELECT [nID] FROM [tblA] ORDER BY [nID]"));
            // The doubled quote comes back as one quote, and the CAST value comes back as the same
            // DateTime.
            Assert.Equal("it's", second.ExecuteScalar("SELECT [tName] FROM [tblA] WHERE [nID] = 3"));
            Assert.Equal(new DateTime(2021, 3, 4, 5, 6, 7), second.ExecuteScalar("SELECT [dOrdered] FROM [tblA] WHERE [nID] = 3").IfNullDate());

            second.ExecuteNonQuery("DELETE FROM [tblA]");
            // A second run over the existing database inserts nothing, so the emptied table stays
            // empty.
            Assert.False(new VNDBScripter().CreateDBsFromFolder(_scripts, _server.Folder));
            Assert.Equal(0, second.ExecuteScalar("SELECT COUNT(*) FROM [tblA]"));
        }

        [Fact]
        public void RunsASchemaScriptInSqlServersScriptedForm()
        {
            string parts = Path.Combine(_server.Folder, "parts", "Parts");
            Directory.CreateDirectory(Path.Combine(parts, "Schema"));
            Directory.CreateDirectory(Path.Combine(parts, "Data"));
            File.WriteAllText(Path.Combine(parts, "DBInfo.ini"), "[DBInfo]\nName=Parts\n");
            File.WriteAllText(Path.Combine(parts, "Data", "tblParts.sql"), "INSERT [dbo].[tblParts] ([nID], [tName]) VALUES (1, N'gear')\r\nINSERT [dbo].[tblParts] ([nID], [tName]) VALUES (2, N'axle')\r\n");
            // This schema file has the SET lines, the CLUSTERED key, the WITH options and the ON
            // [PRIMARY] clauses that SQL Server writes when it scripts a table, and it holds two
            // CREATE TABLE statements.
            File.WriteAllText(Path.Combine(parts, "Schema", "Parts.sql"), "SET ANSI_NULLS ON\r\nSET QUOTED_IDENTIFIER ON\r\nCREATE TABLE [dbo].[tblParts](\r\n\t[nID] [int] NOT NULL,\r\n" +
                "\t[tName] [nvarchar](30) NULL,\r\n CONSTRAINT [PK_tblParts] PRIMARY KEY CLUSTERED \r\n(\r\n\t[nID] ASC\r\n)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, " +
                "IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]\r\n) ON [PRIMARY]\r\nCREATE TABLE [dbo].[tblBins](\r\n\t[nBin] [int] NOT NULL\r\n) ON [PRIMARY]\r\n");

            // The parts folder is passed, so its Parts subfolder is the one database to build.
            Assert.True(new VNDBScripter().CreateDBsFromFolder(Path.GetDirectoryName(parts), _server.Folder));
            VNDataStore db = Open("Parts");
            Assert.Equal(new[] { "tblBins", "tblParts" }, db.DataTables().OrderBy(t => t));
            Assert.Equal(new[] { 1, 2 }, db.Execute_GetIDs("SELECT [nID] FROM [tblParts] WHERE [tName] IN ('gear', 'axle') ORDER BY [nID]"));
            // The primary key comes through as the only index on nID, named PK_tblParts and marked
            // primary.
            Assert.True(db.GetTable("tblParts").GetTableIndexes(new List<string> { "nID" }).Single() is { Name: "PK_tblParts", IsPrimary: true });
        }

        [Fact]
        public void ASchemaFileThatFailsKeepsTheDataOut()
        {
            // The bad file is first in one folder and last in the other, whatever order the files are listed in.
            foreach (string name in new[] { "Third", "Fourth" })
            {
                string folder = Path.Combine(_server.Folder, "failing", name);
                Directory.CreateDirectory(Path.Combine(folder, "Schema"));
                Directory.CreateDirectory(Path.Combine(folder, "Data"));
                File.WriteAllText(Path.Combine(folder, "DBInfo.ini"), "[DBInfo]\nName=" + name + "\n");
                File.WriteAllText(Path.Combine(folder, "Schema", name == "Third" ? "a.sql" : "b.sql"), "CREATE TABLE [dbo].[tblBad] ([nID] [nope] NOT NULL,");
                File.WriteAllText(Path.Combine(folder, "Schema", name == "Third" ? "b.sql" : "a.sql"), "CREATE TABLE [dbo].[tblB] ([nID] [int] NOT NULL)");
                File.WriteAllText(Path.Combine(folder, "Data", "b.sql"), "INSERT [dbo].[tblB] ([nID]) VALUES (1)\r\n");
            }
            // tblB exists in both databases, so the good schema file still runs, but its data row
            // is never inserted.
            Assert.False(new VNDBScripter().CreateDBsFromFolder(Path.Combine(_server.Folder, "failing"), _server.Folder));
            Assert.Equal(0, Open("Third").ExecuteScalar("SELECT COUNT(*) FROM [tblB]"));
            Assert.Equal(0, Open("Fourth").ExecuteScalar("SELECT COUNT(*) FROM [tblB]"));
        }

        [Fact]
        public void AFolderWithoutDBInfoFailsWhileTheOthersRun()
        {
            Directory.CreateDirectory(Path.Combine(_scripts, "AEmpty"));
            // AEmpty has no DBInfo.ini and sorts before Second by name, yet Second is still built
            // with its two good rows.
            Assert.False(new VNDBScripter().CreateDBsFromFolder(_scripts, _server.Folder));
            Assert.Equal(2, Open("Second").ExecuteScalar("SELECT COUNT(*) FROM [tblA]"));
            // A scripts folder that does not exist gives false, and so does a server folder that
            // does not exist.
            Assert.False(new VNDBScripter().CreateDBsFromFolder(Path.Combine(_server.Folder, "none"), _server.Folder));
            Assert.False(new VNDBScripter().CreateDBsFromFolder(_scripts, Path.Combine(_server.Folder, "no-server")));
        }
    }
}
