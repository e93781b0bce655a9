namespace CyneZo
{
    /// <summary>
    /// Connection settings for one data store, held as plain integers and strings.
    /// </summary>
    public class DataStoreInfo
    {
        /// <summary>
        /// This will be whatever the customer wants to name the datastore
        /// </summary>
        public string Name { get; set; }
        public string Location { get; set; }
        public string AltLocation { get; set; }
        /// <summary>
        /// Not used when WindowsAuthentication is true.
        /// </summary>
        public string Username { get; set; }
        public string Password { get; set; }
        public string Crypt { get; set; }
        /// <summary>
        /// see VNDataStore.DataStoreType
        /// </summary>
        public int DSType { get; set; }
        /// <summary>
        /// This is the numeric equivilent of the VNDataStore.DataStoreProvider
        /// It stores the value as a int so we're not dependent to always being MS SQL
        /// </summary>
        public int Provider { get; set; }
        public string AltConnString { get; set; }
        public int AltConnStringOperation { get; set; }
        public bool WindowsAuthentication { get; set; }
    }
}
