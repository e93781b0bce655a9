using System.Collections.Generic;
using System.Linq;

namespace CyneZo
{
    /// <summary>
    /// Contains basics results from comparing data from one table to another.
    /// </summary>
    public class TableComparisonResults
    {
        /// <summary>
        /// List of IDs in the second (the last) table that were not found in the first (the current) table.
        /// </summary>
        public List<string> IDsNotFound { get; set; } = new List<string>();

        /// <summary>
        /// Number of rows changed between the old and the new data.
        /// </summary>
        public int ChangedCount { get; set; }
    }
}
