using System.Collections.Generic;

namespace CyneZo
{
    /// <summary>
    /// A record that DBTable.SaveRecord can insert or update: its nID and its column values.
    /// </summary>
    public interface IUpdateableRecord
    {
        int ID { get; }
        List<FieldValueMapping> FieldValues { get; }
    }
}
