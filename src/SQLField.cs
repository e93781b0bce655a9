using System;
using MqUtilsNET;

namespace CyneZo
{
    /// <summary>
    /// Helpers for building SQL column aliases from field definitions.
    /// </summary>
    public class SQLField
    {
        /// <summary>
        /// Fetches the alias for a specified field according to a template. The template is designated by using the following placeholders. (Bit tricky)
        /// "%1" will be replaced with the SQL safe table name/Alias
        /// "%2" will be replaced with the field Name
        /// "%3" will be replaced with the Field internal Id
        /// "%4" will be replaced with the field Caption
        /// The template can contain any or none of these placeholders. Any other text will be untouched.
        /// Essentially template acts a "String.format" for a predefined format.
        /// Example:                    "%1_%3"
        /// Returned field alias might be: "PE_17"
        /// </summary>
        /// <param name="fieldDef">Field within table</param>
        /// <param name="sqlTableAlias">The table name or its alias</param>
        /// <param name="fieldAliasTemplate">The template used to determine the outcome of the returned string.</param>
        /// <returns></returns>
        public static string GetAlias(Field fieldDef, string sqlTableAlias, string fieldAliasTemplate)
        {

            string sqlColumnAlias = "";
            try
            {
                if (!string.IsNullOrWhiteSpace(fieldAliasTemplate) && fieldDef != null)
                {
                    // When no table alias is given, the field's own table name is used for %1.
                    if (string.IsNullOrWhiteSpace(sqlTableAlias))
                    {
                        sqlTableAlias = fieldDef.Table;
                    }

                    // %1 to %9 become the composite format items {0} to {8}, and only {0} to {3}
                    // have arguments. A template containing %5 or higher therefore makes Format
                    // throw, the error is logged, and an empty alias is returned. The replacement
                    // runs %1 first, so %10 becomes {0}0.
                    for (int i = 1; i <= 9; i++) { fieldAliasTemplate = fieldAliasTemplate.Replace("%" + i, "{" + (i - 1) + "}"); }
                    // Literal braces in the template must be doubled, or Format throws and the
                    // result is an empty string.
                    sqlColumnAlias = SQLStatementBuilder.BracketColumn(string.Format(fieldAliasTemplate, sqlTableAlias, fieldDef.Name, fieldDef.ID, fieldDef.Caption));
                }
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return sqlColumnAlias;
        }

    }
}
