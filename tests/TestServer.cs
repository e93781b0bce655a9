using System;
using System.IO;
using CyneZo;
using MqDBTools404;

namespace CyneZo.Tests
{
    /// <summary>
    /// A SQL Server stand-in folder in a fresh temporary folder, holding the definition database
    /// made from the shipped scripts; removed on Dispose.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        public const string DEF_DB = "CenDef";

        public TestServer(bool withDefinitionDB = true)
        {
            Folder = Path.Combine(Path.GetTempPath(), "cynezo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            if (withDefinitionDB)
            {
                new VNDBScripter().CreateDBsFromFolder(ScriptsFolder, Folder);
            }
        }

        public static string ScriptsFolder
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Databases"); }
        }

        public string Folder { get; }

        public static CMqDataStore Store(string location, string name, VNDataStore.DataStoreType type)
        {
            CMqDataStore store = new CMqDataStore();
            store.Initialize(name, location, (cenDataStoreType)type, (cenProviderType)VNDataStore.ProviderTypeEnum.cenSQLServerDataStore, "user", "pwd");
            return store;
        }

        /// <summary>The definition database as the cenDef store and as the cenUsers store.</summary>
        public VNDataStoreCollection Stores()
        {
            CMqDataStoreCollection coll = new CMqDataStoreCollection();
            coll.Add(Store(Folder, DEF_DB, VNDataStore.DataStoreType.cenDef));
            coll.Add(Store(Folder, DEF_DB, VNDataStore.DataStoreType.cenUsers));
            return new VNDataStoreCollection(coll);
        }

        public VNDataStore Def()
        {
            return Stores().Get(VNDataStore.DataStoreType.cenDef);
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
