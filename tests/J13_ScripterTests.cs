using System;
using System.IO;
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
            File.WriteAllText(_server.Folder + "/scripts/Second/DBInfo.ini", "; second database\n[DBInfo]\nName = Second\n");
            File.WriteAllText(_server.Folder + "/scripts/Second/Schema/a.sql", "CREATE TABLE [dbo].[tblA] ([nID] [int] NOT NULL, [tName] [nvarchar] (20) NULL, [dOrdered] [datetime] NULL)");
            File.WriteAllText(_server.Folder + "/scripts/Second/Data/a.sql", "INSERT [dbo].[tblA] ([nID], [tName]) VALUES (1, N'one')\r\n" +
                "INSERT [dbo].[tblA] ([nID], [tNope]) VALUES (2, N'two')\r\nINSERT [dbo].[tblA] ([nID], [tName], [dOrdered]) VALUES (3, N'it''s', CAST(N'2021-03-04T05:06:07.000' AS DateTime))\r\n");
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        private VNDataStore Open(string name)
        {
            return new VNDataStore(TestServer.Store(_server.Folder, name, VNDataStore.DataStoreType.cenDef));
        }

        [Fact]
        public void CreatesTheDefinitionDatabaseFromItsScripts()
        {
            Assert.True(new VNDBScripter().CreateDBsFromFolder(TestServer.ScriptsFolder, _server.Folder));
            VNDataStore def = Open(TestServer.DEF_DB);
            Assert.Equal(new[] { "tblDtsFields", "tblDtsFieldValueTables", "tblNextID", "tblNextObjectID" }, def.DataTables());
            Assert.Equal(1, def.ExecuteScalar("SELECT [nNewQueryID] FROM [tblNextObjectID]"));
        }

        [Fact]
        public void RunsEachDataInsertOnItsOwnAndLeavesExistingDatabasesAlone()
        {
            Assert.True(new VNDBScripter().CreateDBsFromFolder(_scripts, _server.Folder));
            VNDataStore second = Open("Second");
            Assert.Equal(new[] { 1, 3 }, second.Execute_GetIDs("SELECT [nID] FROM [tblA] ORDER BY [nID]"));
            Assert.Equal("it's", second.ExecuteScalar("SELECT [tName] FROM [tblA] WHERE [nID] = 3"));
            Assert.Equal(new DateTime(2021, 3, 4, 5, 6, 7), second.ExecuteScalar("SELECT [dOrdered] FROM [tblA] WHERE [nID] = 3").IfNullDate());

            second.ExecuteNonQuery("DELETE FROM [tblA]");
            Assert.False(new VNDBScripter().CreateDBsFromFolder(_scripts, _server.Folder));
            Assert.Equal(0, second.ExecuteScalar("SELECT COUNT(*) FROM [tblA]"));
        }

        [Fact]
        public void AFolderWithoutDBInfoFailsWhileTheOthersRun()
        {
            Directory.CreateDirectory(Path.Combine(_scripts, "AEmpty"));
            Assert.False(new VNDBScripter().CreateDBsFromFolder(_scripts, _server.Folder));
            Assert.Equal(2, Open("Second").ExecuteScalar("SELECT COUNT(*) FROM [tblA]"));
            Assert.False(new VNDBScripter().CreateDBsFromFolder(Path.Combine(_server.Folder, "none"), _server.Folder));
            Assert.False(new VNDBScripter().CreateDBsFromFolder(_scripts, Path.Combine(_server.Folder, "no-server")));
        }
    }
}
