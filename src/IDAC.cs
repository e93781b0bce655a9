using System.Collections.Generic;

namespace CyneZo
{
    /// <summary>
    /// A data access object that reads rows of type T from one table.
    /// </summary>
    public interface IDAC<T>
    {
        T Data { get; set; }
        IEnumerable<T> MatchValue(string queryField, string filter);
    }
}
