using System.Data;

namespace CyneZo
{
    /// <summary>
    /// An object that fills itself from a query row; VNDataStore.Load creates and fills these.
    /// </summary>
    public interface IDataLoadable
    {
        void Load(DataRow row);
    }
}
