namespace CyneZo
{
    /// <summary>
    /// A table definition: the data store the table lives in and its name.
    /// </summary>
    public interface IVNTableDef
    {
        VNDataStore.DataStoreType DataStore { get; }
        string Name { get; }
    }
}
