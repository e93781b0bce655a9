using System.Text.RegularExpressions;

namespace CyneZo.Tests
{
    /// <summary>SQL text with each run of white space folded to one space, for comparing.</summary>
    public static class Sql
    {
        public static string Norm(object sql)
        {
            return Regex.Replace(sql.ToString(), @"\s+", " ").Trim();
        }
    }
}
