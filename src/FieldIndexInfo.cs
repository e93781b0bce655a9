using System.Collections.Generic;

namespace CyneZo
{
    /// <summary>
    /// Describes an index of a table and the columns it covers
    /// </summary>
    public class FieldIndexInfo
    {
        public string Name { get; set; }
        public List<string> Columns { get; set; }
        public bool IsPrimary { get; set; }
        public bool IsUnique { get; set; }
        public bool IsUniqueConstraint { get; set; }
    }
}
