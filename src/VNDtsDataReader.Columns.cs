namespace CyneZo
{
    public partial class VNDtsDataReader
    {
        /// <summary>
        /// The row column that the field ID maps to, or null when it maps to none.
        /// </summary>
        private string GetRowColumnName(int fieldID)
        {
            return m_oSQLFlds.GetColumnName(fieldID);
        }
    }
}
