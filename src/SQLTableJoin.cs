using System;
using System.Linq;
using MqUtilsNET;


namespace CyneZo
{
    /// <summary>
    /// provides convenience methods for working with joins in a sql query
    /// is used to keep track of the necicesary fields and tables
    /// joined together to allow us to produce meaningful from clauses
    /// that have alias specifiers within them to have a resultant
    /// dataset that is at least readable in the resultant dataset
    /// </summary>
    public class SQLTableJoin
    {
        public string Table1 { get; set; }
        public string Field1 { get; set; }
        public string Table2 { get; set; }
        public string Field2 { get; set; }
        const char SEPARATOR = '.';

        /// <summary>
        /// Get the alias used for this join for table 2
        /// </summary>
        public string Table2Alias
        {
            get
            {
                // if referencing the same table twice, need to change the alias
                // otherwise we wont know how to disambiguate them
                if (Table1.ToLower() == Table2.ToLower())
                {
                    // A case-insensitive name match means a self-join. Table2 then gets a "_1"
                    // suffix, so "Seeds" joined to "seeds" uses the alias "seeds_1". Null table
                    // names throw here.
                    return Table2 + "_1";
                }
                else
                {
                    return Table2;
                }
            }
        }

        public string Field1WithAlias
        {
            get
            {
                return GetFieldWithAlias(Table1, Field1);
            }
        }

        public string Field2WithAlias
        {
            get
            {
                // This is qualified by the alias, not the table name, because the ON clause has to
                // refer to the alias once it is declared.
                return GetFieldWithAlias(Table2Alias, Field2);
            }
        }
        /// <summary>
        /// gets a join clause with an alias for the second table so we can tell the fields apart better
        /// so the dataset resulting from the call would show which fields are under which table without ambiguity
        /// INNER JOIN [SamplingTool_Seeds] [SamplingTool_Seeds_1] ON [SamplingTool_UniversePoints].[SamplingTool_SeedID] = [SamplingTool_Seeds_1].[ID]
        /// </summary>
        /// <returns>string appropriate for a SQLStatementBuilder FROM clause</returns>
        public string GetFrom()
        {
            // Only Table2 gets an AS alias. Table1 is referred to by its own name.
            string retVal =
                MqCenUtils.BracketString(Table1)
                + " INNER JOIN "
                + MqCenUtils.BracketString(Table2)
                + " AS "
                + MqCenUtils.BracketString(Table2Alias)
                + " ON " + Field1WithAlias + " = " + Field2WithAlias;

            return retVal;
        }

        /// <summary>
        /// returns the fields bracketed and seperated by the table seperator character that will allow us
        /// to decipher the field we are looking at is related to a certain table in the join
        /// [SamplingTool_UniversePoints].[SamplingTool_SeedID]
        /// </summary>
        /// <returns>string appropriate for a SQLStatement select clause</returns>
        public static string GetFieldWithAlias(string table1, string field1)
        {
            // For example, "T" and "F" give the bracketed T, a '.', then the bracketed F.
            return MqCenUtils.BracketString(table1) + SEPARATOR + MqCenUtils.BracketString(field1);
        }
    }
}
