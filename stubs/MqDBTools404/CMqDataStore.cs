// Stand-in for CMqDataStore of MqDBTools404 (the maker's COM data-store library), which is not to
// be had here: one data store's settings and the OLE DB connection string built from them.
namespace MqDBTools404
{
    public class CMqDataStore
    {
        private cenProviderType _providerType;

        public string DataStoreName { get; set; } = "";
        public string Location { get; set; } = "";
        public cenDataStoreType DataStoreType { get; set; }
        public string UserName { get; set; } = "";
        public string Password { get; set; } = "";
        public string AltConnString { get; set; } = "";
        public cenConnectionOperation AltConnStringOperation { get; set; }

        /// <summary>Keeps what it is given; the alternate connection settings are left as they are.</summary>
        public void Initialize(string name, string location, cenDataStoreType dataStoreType, cenProviderType providerType, string userName, string password)
        {
            DataStoreName = name;
            Location = location;
            DataStoreType = dataStoreType;
            _providerType = providerType;
            UserName = userName;
            Password = password;
        }

        public cenProviderType get_GeneralProviderType()
        {
            return _providerType;
        }

        public string ConnectionString()
        {
            string connStr = "Provider=SQLOLEDB;Data Source=" + Location + ";Initial Catalog=" + DataStoreName +
                ";User ID=" + UserName + ";Password=" + Password;
            if (AltConnStringOperation == cenConnectionOperation.cenConnAppend)
            {
                connStr += ";" + AltConnString;
            }
            return connStr;
        }

        public ADODB.Connection GetConnection(ref cenDSConnectionReturnEnum connectionReturn)
        {
            return new ADODB.Connection { ConnectionString = ConnectionString() };
        }
    }
}
