/*
 * Runs everything inside a temporary folder named with a fresh GUID, which the finally block
 * deletes with its contents even when a step throws. The two stores are built by Store and wrapped
 * in one collection, and the choice list and the ID generator take their stores from that
 * collection.
 */
using System;
using System.IO;
using CyneZo;
using MqDBTools404;

namespace CyneZo.Example
{
    /// <summary>
    /// Makes the definition database in a server folder, keeps a choice list in it and takes two
    /// new record IDs, the way a host program uses the library.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string server = Path.Combine(Path.GetTempPath(), "cynezo-example-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(server);
            try
            {
                // The Databases folder is found beside the program's own files, not in the working
                // directory.
                new VNDBScripter().CreateDBsFromFolder(Path.Combine(AppContext.BaseDirectory, "Databases"), server);

                CMqDataStoreCollection mqStores = new CMqDataStoreCollection();
                // Both stores share the name, location and login set in Store and differ only in
                // type.
                mqStores.Add(Store(server, VNDataStore.DataStoreType.cenDef));
                mqStores.Add(Store(server, VNDataStore.DataStoreType.cenUsers));
                VNDataStoreCollection stores = new VNDataStoreCollection(mqStores);

                ChoiceTableDef colours = new ChoiceTableDef { SourceTableName = "tblColours", Caption = "Colours", DefaultChoices = new[] { "Red", "Green", "Blue" } };
                ChoiceTable list = ChoiceTable.CreateAndRegister(colours, stores);
                list.AddChoiceToDB("Purple");
                Console.WriteLine("Colours:");
                foreach (ChoiceValue choice in list.GetChoices(0))
                {
                    Console.WriteLine("  " + choice.ID + " " + choice.Name);
                }

                VNDataStore def = stores.Get(VNDataStore.DataStoreType.cenDef);
                IDGenerator.Add("tblColours", def);
                // The two GetNextID calls run left to right, so the first ID printed is the one
                // taken first.
                Console.WriteLine("New IDs: " + IDGenerator.GetNextID("tblColours", def) + ", " + IDGenerator.GetNextID("tblColours", def));
            }
            finally
            {
                Directory.Delete(server, true);
            }
        }

        private static CMqDataStore Store(string server, VNDataStore.DataStoreType type)
        {
            CMqDataStore store = new CMqDataStore();
            // Both enum values are cast across by number to the library's types.
            store.Initialize("CenDef", server, (cenDataStoreType)type, (cenProviderType)VNDataStore.ProviderTypeEnum.cenSQLServerDataStore, "app", "");
            return store;
        }
    }
}
