/*
 * Opens VNDataStore in several ways: from a DataStoreInfo, a data-store DataRow, a connection
 * string, a CMqDataStore from TestServer.Store, and through VNDataStoreCollection. The TestServer
 * folder serves as the server location, so a missing path under it stands for an unreachable
 * server. The tests check the connection string built from user, password, Windows authentication
 * and extra connection text. They also check how TestConnection and queries behave when the store
 * cannot be reached.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using MqDBTools404;
using Xunit;

namespace CyneZo.Tests
{
    public class J03_OpenDataStoreTests : IDisposable
    {
        private readonly TestServer _server = new TestServer();

        public void Dispose()
        {
            _server.Dispose();
        }

        private DataStoreInfo Info(string location)
        {
            // Describes a default-type SQL Server store with user app and password pw; the tests
            // change Location and other fields from there.
            return new DataStoreInfo
            {
                Name = TestServer.DEF_DB, Location = location, DSType = (int)VNDataStore.DataStoreType.cenDef,
                Provider = (int)VNDataStore.ProviderTypeEnum.cenSQLServerDataStore, Username = "app", Password = "pw"
            };
        }

        [Fact]
        public void OpensAStoreAndFallsBackToItsAltLocation()
        {
            // Location names a folder that does not exist, so the store opens at AltLocation and
            // Server reports that folder.
            var info = Info(Path.Combine(_server.Folder, "missing-server"));
            info.AltLocation = _server.Folder;
            var ds = new VNDataStore(info);
            Assert.Equal(_server.Folder, ds.Server);
            Assert.True(ds.TestConnection());
            Assert.True(ds.GetTable("tblNextID").Exists());
            Assert.Contains("Data Source=" + _server.Folder + ";", ds.ConnectionString);
        }

        [Fact]
        public void TestConnectionChecksOnlySqlServerStores()
        {
            var ds = new VNDataStore(Info(_server.Folder));
            Assert.True(ds.TestConnection());
            Assert.Equal(TestServer.DEF_DB, ds.DatabaseName);
            // DatabaseFullName joins server and database with a dot, and ID equals the DSType.
            Assert.Equal(_server.Folder + "." + TestServer.DEF_DB, ds.DatabaseFullName);
            Assert.Equal((int)VNDataStore.DataStoreType.cenDef, ds.ID);

            var other = Info(Path.Combine(_server.Folder, "missing-server"));
            // With no AltLocation an unreachable server fails. An XML-provider store passes
            // TestConnection anyway, and provider 0 fails.
            Assert.False(new VNDataStore(other).TestConnection());
            other.Provider = (int)VNDataStore.ProviderTypeEnum.cenXMLDataStore;
            Assert.True(new VNDataStore(other).TestConnection());
            other.Provider = 0;
            Assert.False(new VNDataStore(other).TestConnection());
        }

        [Fact]
        public void OpensFromADataStoreRowWithUserAndPassword()
        {
            DataTable t = new DataTable();
            foreach (string c in new[] { "tName", "tLocation", "tAltLocation", "tSecurityAccess", "tAltConnString" }) t.Columns.Add(c, typeof(string));
            foreach (string c in new[] { "nDSType", "nProviderType", "nAltConnStringOperation" }) t.Columns.Add(c, typeof(int));
            // tSecurityAccess holds user and password split at ':'; cenConnAppend puts
            // tAltConnString after the password in the connection string.
            t.Rows.Add(TestServer.DEF_DB, _server.Folder, "", "app:secret", "Application Name=CyneZo", 64, 2, (int)cenConnectionOperation.cenConnAppend);

            var ds = new VNDataStore(t.Rows[0]);
            DataStoreInfo back = ds.ToDSInfo();
            Assert.Equal(("app", "secret", 64, 2), (back.Username, back.Password, back.DSType, back.Provider));
            Assert.Equal("Application Name=CyneZo", back.AltConnString);
            Assert.False(back.WindowsAuthentication);
            Assert.EndsWith(";Password=secret;Application Name=CyneZo", ds.ConnectionString);
            Assert.Equal(ds.ConnectionString, ds.GetADOConnection().ConnectionString);
            Assert.Equal(1, ds.ExecuteScalar("SELECT 1"));

            t.Rows[0]["tSecurityAccess"] = "app";
            // Without ':' the password comes back empty.
            Assert.Equal("", new VNDataStore(t.Rows[0]).ToDSInfo().Password);
        }

        [Fact]
        public void WindowsAuthenticationAppendsTheIntegratedSecurityClause()
        {
            var info = Info(_server.Folder);
            info.WindowsAuthentication = true;
            var ds = new VNDataStore(info);
            Assert.True(ds.ToDSInfo().WindowsAuthentication);
            // Windows authentication adds SQL_WIN_AUTH after a ';' at the end of the connection
            // string.
            Assert.EndsWith(";" + VNDataStore.SQL_WIN_AUTH, ds.ConnectionString);
            Assert.Equal(1, ds.ExecuteScalar("SELECT 1"));
        }

        [Fact]
        public void OpensFromAConnectionStringAndAWrappedStore()
        {
            // The second argument becomes DatabaseName.
            var ds = new VNDataStore("Provider=SQLOLEDB;Data Source=" + _server.Folder + ";Initial Catalog=" + TestServer.DEF_DB, TestServer.DEF_DB);
            Assert.Equal(1, ds.ExecuteScalar("SELECT COUNT(*) FROM [tblNextObjectID]"));
            Assert.Equal(TestServer.DEF_DB, ds.DatabaseName);
            Assert.Equal("BINARY", ds.Collation());

            var wrapped = new VNDataStore(TestServer.Store(_server.Folder, "NoSuchDB", VNDataStore.DataStoreType.cenUsers));
            // A database that does not exist makes ExecuteScalar return null, with the database's
            // name in LastErrorMessage.
            Assert.Null(wrapped.ExecuteScalar("SELECT 1"));
            Assert.Contains("NoSuchDB", wrapped.LastErrorMessage);
        }

        [Fact]
        public void CollectionFindsStoresByType()
        {
            var coll = new CMqDataStoreCollection();
            coll.Add(TestServer.Store(_server.Folder, TestServer.DEF_DB, VNDataStore.DataStoreType.cenDef));
            coll.Add(TestServer.Store(_server.Folder, "Users", VNDataStore.DataStoreType.cenUsers));
            var stores = new VNDataStoreCollection(coll);

            // Get accepts a DataStoreType or its int value, 64 finding the cenDef store here, and
            // returns null for a type not added. ID 16 picks the Users store, and enumeration
            // follows the order of adding.
            Assert.Equal(2, stores.Count);
            Assert.Equal("Users", stores.Get(VNDataStore.DataStoreType.cenUsers).DatabaseName);
            Assert.Equal(TestServer.DEF_DB, stores.Get(64).DatabaseName);
            Assert.Null(stores.Get(VNDataStore.DataStoreType.cenAdmin));
            Assert.Equal("Users", stores.FirstOrDefault(s => s.ID == 16).DatabaseName);
            Assert.Equal(new[] { TestServer.DEF_DB, "Users" }, stores.Cast<VNDataStore>().Select(s => s.DatabaseName));
        }
    }
}
