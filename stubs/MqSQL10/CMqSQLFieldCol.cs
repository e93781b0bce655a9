// Stand-in for CMqSQLFieldCol of MqSQL10 (the maker's COM SQL library), which is not to be had
// here: the map from a field ID to the name of the row column that holds the field.
using System.Collections.Generic;

namespace MqSQL10
{
    public class CMqSQLFieldCol
    {
        private readonly Dictionary<int, string> _columns = new Dictionary<int, string>();

        public void Add(int fieldID, string columnName)
        {
            _columns[fieldID] = columnName;
        }

        /// <summary>The column the field ID maps to, or null when it maps to none.</summary>
        public string GetColumnName(int fieldID)
        {
            string columnName;
            return _columns.TryGetValue(fieldID, out columnName) ? columnName : null;
        }
    }
}
