using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using MqUtilsNET;

namespace CyneZo
{
    /// <summary>
    /// Handles creation of back end SQL statement. Use this class to create 
    /// your query, then pass it to <code>VNDataStore.CreateResultSet(SQLStatementBuilder statement)</code>
    /// which will return a result set (DataTable) of your query results.
    /// Alternatively, to retrieve raw SQL statement (i.e. to show to user or log)
    /// call <code>SQLStatementBuilder.ToString()</code>.
    /// </summary>
    public class SQLStatementBuilder
    {
        /// <summary>
        /// This separates the values stored in a multi-choice column. The LIKE patterns in
        /// GetCondition_MultiChoiceHasValue are built around it.
        /// </summary>
        public const char MC_VALUE_DELIMITER = ';';
        /// <summary>
        /// This starts as a Select so that ToString on a new builder takes the select branch. Only
        /// its statement type, GroupBy and Having are ever read back.
        /// </summary>
        private SQLStatement _sql = new SQLStatement(SQLStatement.StatementType.Select);
        /// <summary>
        /// Sort builds this up, opening it with a space and then adding ", " before each later key.
        /// </summary>
        private string _orderBy = "";
        private string _from = "";
        /// <summary>
        /// This holds the leading DELETE/UPDATE/INSERT text from Start_*. ToString ignores it for
        /// selects.
        /// </summary>
        private string _sqlStatement;
        /// <summary>
        /// This is null until the first insert field, which opens it with " ( ". FinishInsert adds
        /// the closing parenthesis.
        /// </summary>
        private string _insertFields;
        /// <summary>
        /// This is null until the first insert field, which opens it with " VALUES ( ".
        /// FinishInsert adds the closing parenthesis.
        /// </summary>
        private string _insertValues;

        /// <summary>
        /// Tells whether to automatically include brackets around table names
        /// </summary>
        public bool AutoBracketTableNames { get; set; } = true;

        /// <summary>Used only for select statements. Distinct columns.</summary>
        private string _select = "";

        /// <summary>Select all records in table. This is equivalent of 'SELECT * FROM {table}'</summary>
        /// <param name="table">The db table.</param>
        public void SelectAll(string table)
        {
            SelectAll(table, 0);
        }

        /// <summary>
        /// The padding lets this follow "SELECT " or a TOP clause without running words together.
        /// </summary>
        private const string ALL_FIELDS = " * ";
        /// <summary>
        /// Select all records in table
        /// This is equivalent of 'SELECT top n * FROM {table}'
        /// </summary>
        /// <param name="table">The db Table.</param>
        /// <param name="top">Only retrieve this many records, if more than 0.</param>
        public void SelectAll(string table, int top)
        {
            // Only the statement type, GROUP BY and HAVING are reset. WHERE and ORDER BY text
            // added earlier on this builder is kept.
            _sql = new SQLStatement(SQLStatement.StatementType.Select);

            _select = "SELECT ";
            if (top > 0)
            {
                // For example, top 10 gives "SELECT  TOP 10 * ". The doubled space does no harm.
                _select += " TOP " + top;
            }
            _select += ALL_FIELDS;

            // This always brackets the table, whatever AutoBracketTableNames is set to.
            _from = " FROM " + BracketColumn(table);
        }

        /// <summary>Select {field} only from {table}. i.e. 'SELECT {field} FROM {table}'</summary>
        /// <param name="field">Table field to get.</param>
        /// <param name="table">The db table.</param>
        public void Select(string field, string table)
        {
            Select(field, table, 0);
        }

        /// <summary>
        /// Select {field} only from {table}. i.e. 'SELECT {field} FROM {table}'
        /// </summary>
        /// <param name="field">Table's field to get.</param>
        /// <param name="table">The db Table.</param>
        /// <param name="top">Only retrieve this many records, if more than 0.</param>
        public void Select(string field, string table, int top)
        {
            Select(table, top, false, field);
        }

        /// <summary>Select *only* the {fields} from {table}. i.e. 'SELECT {field,field,...} FROM {table}'</summary>
        /// <param name="fields">Table fields to get.</param>
        /// <param name="mainDataTable">The main data table.</param>
		public void Select(string[] fields, string mainDataTable)
		{
			Select(mainDataTable, 0, false, fields);
		}

        /// <summary>
        /// Select all fields described in <code>fields</code> param only from {mainDataTable} table.
        /// </summary>
        /// <param name="mainDataTable">The main data table.</param>
		/// <param name="fields">The fields.</param>
        public void Select(string mainDataTable, params string[] fields)
        {
            // A call with exactly two strings binds to Select(field, table) instead, because an
            // exact match beats the expanded params form. Table-first only applies with an array
            // or with three or more strings.
            Select(mainDataTable, 0, false, fields);
        }

        /// <summary>
        /// Select the given {fields} from {table}, returning only (top n) records.
        /// </summary>
        /// <param name="table">The db Table.</param>
        /// <param name="top">How many records should be retrieved.</param>
        /// <param name="fields">The Fields.</param>
        public void Select(string table, int top, params string[] fields)
        {
            Select(table, top, false, fields);
        }

        /// <summary>
        /// Select the given {fields} from {table}, returning only (top n) records.
        /// </summary>
        /// <param name="table">The db Table.</param>
        /// <param name="top">Only retrieve this many records, if more than 0.</param>
        /// <param name="distinct">Whether to use DISTINCT</param>
        /// <param name="fields">Fields to SELECT.</param>
        public void Select(string table, int top, bool distinct, params string[] fields)
        {
            // A new statement clears GroupBy and Having from an earlier select. The where and
            // order-by text built so far is kept.
            _sql = new SQLStatement(SQLStatement.StatementType.Select);
            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT ");
            if (distinct == true)
            {
                // The trailing spaces keep DISTINCT apart from TOP or the first field.
                sb.Append("DISTINCT  ");
            }
            if (top > 0)
            {
                sb.Append(" TOP " + top + " ");
            }
            // Only a null array selects all columns. An empty array adds no columns at all.
            if (fields != null)
            {
                // The count lets the last field go in without a trailing separator. For example,
                // two fields give "A, B", each one bracketed.
                var count = fields.Count();
                int i = 0;
                foreach (string field in fields)
                {
                    i++;
                    string modField = BracketColumn(field); // make sure field name is in brackets
                    if (i == count)
                    {
                        sb.Append(modField);
                    }
                    else
                    {
                        sb.Append(modField + ", ");
                    }
                }
            }
            else
            {
                sb.Append(ALL_FIELDS);
            }

            _select = sb.ToString();
            // Turning this off passes the table text through verbatim.
            if (AutoBracketTableNames == true)
            {
                _from = " FROM " + BracketColumn(table);
            }
            else
            {
                _from = " FROM " + table;
            }
        }

        /// <summary>
        /// Puts |brackets| around string, so it can be used in a SQL query. i.e. columnName => [columnName].
        /// </summary>
        /// <param name="column">Column name to surround with brackets.</param>
        public static string BracketColumn(string column)
        {
            // Null or whitespace input returns an empty string, never null.
            string retVal = "";
            if (!String.IsNullOrWhiteSpace(column))
            {
                retVal = column;
                // Both checks are case-sensitive, so " as " or "count(*)" in lower case still gets
                // bracketed. Any other text containing " AS " passes through untouched.
                if (column.IndexOf(@" AS ") < 0 && column.IndexOf("COUNT(*)") < 0)
                {
                    // put brackets around the column, only if it doesn't contain `AS `, because then it is an Alias
                    // and it doesn't `COUNT(*)` which also cannot have brackets
                   retVal = MqCenUtils.BracketString(column);
                }
            }
            return retVal;
        }

        /// <summary>
        /// And condition that {field} is In the given {values}.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="values">Collection of values field should match.</param>
        public void AddINCondition(string field, IEnumerable<int> values)
        {
            // An empty collection adds no condition, so the query stays unrestricted on this
            // field. The sequence is enumerated twice, once by Count and once by Join, so a lazy
            // source must yield the same items both times.
            if (values.Count() > 0)
            {
                string whereClause = BracketColumn(field) + " IN ( ";
                //add all values at once
                whereClause += String.Join(",", values);
                whereClause += ")";
                AndToWhere_Simple(whereClause);
            }
        }

        /// <summary>
        /// And condition that {field} is In the given {values}.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="values">string array of values field should match.</param>
        public void AddINCondition(string field, IList<string> values)
        {
            // An empty list adds nothing. Each value is quoted through SurroundSingleQuote.
            if (values.Count > 0)
            {
                string whereClause = BracketColumn(field) + " IN ( ";
                for (int i = 0; i < values.Count; i++)
                {
                    string val = values[i];
                    whereClause += VNString.SurroundSingleQuote(val);
                    if (i != values.Count - 1)
                    {
                        whereClause += ",";
                    }
                }
                whereClause += ")";
                AndToWhere_Simple(whereClause);
            }
        }

        /// <summary>
        /// And condition that {field} is Not In the given {values}.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="values">string array of values field should match.</param>
        public void AddNotINCondition(string field, IList<string> values)
        {
            // An empty list adds nothing, so nothing gets excluded.
            if (values.Count > 0)
            {
                string whereClause = BracketColumn(field) + " NOT IN ( ";
                for (int i = 0; i < values.Count; i++)
                {
                    string val = values[i];
                    whereClause += VNString.SurroundSingleQuote(val);
                    if (i != values.Count - 1)
                    {
                        whereClause += ",";
                    }
                }
                whereClause += ")";
                AndToWhere_Simple(whereClause);
            }
        }

        /// <summary>
        /// And condition that {field} is Not In the given {values}.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="values">string array of values field should match.</param>
		public void AddNotINCondition(string field, IList<int> values)
		{
			// An empty list adds nothing. Values are written unquoted.
			if (values.Count > 0)
			{
				string whereClause = BracketColumn(field) + " NOT IN ( ";
				for (int i = 0; i < values.Count; i++)
				{
					int val = values[i];
					whereClause += val;
					if (i != values.Count - 1)
					{
						whereClause += ",";
					}
				}
				whereClause += ")";
				AndToWhere_Simple(whereClause);
			}
		}

        /// <summary>
        /// And condition that {field} is null
        /// </summary>
        /// <param name="field">Sql field name.</param>
        public void AddCondition_IsNull(string field)
        {
            // The trailing space keeps any condition appended later separate.
            AndToWhere_Simple(BracketColumn(field) + " IS NULL ");
        }

        /// <summary>
        /// OrToWhere_Simple wraps this condition in parentheses.
        /// </summary>
        public void ORCondition_IsNull(string field)
        {
        	OrToWhere_Simple(BracketColumn(field) + " IS NULL ");
        }

        /// <summary>
        /// And condition that {field} is null
        /// </summary>
        /// <param name="field">Dynamic Declared Sql Field.</param>
        public void AddCondition_IsNull(DeclaredDtsField field)
        {
            AddCondition_IsNull(field.Name);
        }

        /// <summary>
        /// And condition that {field} is not null
        /// </summary>
        /// <param name="field">Sql field name.</param>
        public void AddCondition_IsNotNull(string field)
        {
            AndToWhere_Simple(BracketColumn(field) + " IS NOT NULL ");
        }

        /// <summary> And condition that {field} is not null and nor empty </summary>
        /// <param name="field">Sql field name.</param>
        public void AndCondition_IsNotNullNorEmpty(string field)
        {
            //ISNULL(LTRIM(RTRIM(ExecutiveSummary)), '') <> '';
            AndToWhere_Simple(" ISNULL(LTRIM(RTRIM(" + BracketColumn(field) + " )), '') <> '' ");
        }


        public void AndCondition_IsNullOrValue(string field, int value)
        {
            // NULL is replaced by the value itself, so rows where the field is NULL also match.
            // For example, 5 gives "ISNULL(field, 5) = 5".
            AndToWhere_Simple(" ISNULL(" + BracketColumn(field) + ", " + value + ") = " + value + " ");
        }

        public void AndCondition_IsNullOrValue(string field, string value)
        {
            // The value is quoted on both sides, so NULL rows match just as with the integer form.
            AndToWhere_Simple(" ISNULL(" + BracketColumn(field) + ", " + VNString.SurroundSingleQuote(value) + ") = " + VNString.SurroundSingleQuote(value) + " ");
        }

        public void OrCondition_IsNotNullNorEmpty(string field)
        {
            // After LTRIM/RTRIM, whitespace-only text counts as empty.
            OrToWhere_Simple(" ISNULL(LTRIM(RTRIM(" + BracketColumn(field) + " )), '') <> '' ");
        }

		/// <summary>
		/// And condition that {field} is not null
		/// </summary>
		/// <param name="field">Dynamic Declared Sql Field.</param>
		public void AddCondition_IsNotNull(DeclaredDtsField field)
		{
			AddCondition_IsNotNull(field.Name);
		}

        /// <summary>
        /// And condition that {field} is in the given {subQuery}'s field of the same name.
        /// This allows the {subQuery} to be a totally different DynamicSQL statement
        /// that is sourced from a different data table / connection.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="subQuery"><code>SQLStatementBuilder</code> that represents the subQuery
        /// we are comparing against. Subquery's should only return one field.
        /// </param>
        public void AddINCondition(string field, SQLStatementBuilder subQuery)
        {
            if (subQuery != null)
            {
                // The subquery is embedded as SQL text, so it executes wherever the outer
                // statement runs. It should select a single column.
                AddINCondition(field, subQuery.ToString());
            }
        }

        /// <summary>
        /// And condition that {field} is in the given {subQuery}'s field of the same name.
        /// This allows the {subQuery} to be a totally different DynamicSQL statement
        /// that is sourced from a different data table / connection.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="subQuery">As a string, some sql query, that represents the subQuery
        /// we are comparing against. Subquery's should only return one field.
        /// </param>
        public void AddINCondition(string field, string subQuery)
        {
            // A null or empty subquery adds no condition.
            if (string.IsNullOrEmpty(subQuery) == false)
            {
                string whereClause = BracketColumn(field) + " IN ( " +  subQuery + ")";
                AndToWhere_Simple(whereClause);
            }
        }

        public void ORINCondition(string field, SQLStatementBuilder subQuery)
        {
            if (subQuery != null)
            {
                string whereClause = BracketColumn(field) + " IN ( " + subQuery.ToString() + ")";
                OrToWhere_Simple(whereClause);
            }
        }

		public void ORNotINCondition(DeclaredDtsField field, SQLStatementBuilder subQuery)
		{
			if (subQuery != null)
			{
				string whereClause = BracketColumn(field.Name) + " NOT IN ( " + subQuery.ToString() + ")";
				OrToWhere_Simple(whereClause);
			}
		}

        /// <summary>
        /// adds like condition to where clause. (eq, <code>field Like '%value%'</code>).
        /// Note: caller is responsible to use Upper(value) when making
        /// a case insensitive 'like' query.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">Simple condition value to compare to.</param>
        /// <param name="addWildcards">pass <code>true</code> to surround <code>value</code></param>
        public void AddLikeCondition(DeclaredDtsField field, string value, bool addWildcards)
        {
            AddLikeCondition(field.Name, value, addWildcards);
        }

        /// <summary>
        /// adds like condition to where clause. (eq, <code>field Like '%value%'</code>).
        /// Note: caller is responsible to use Upper(value) when making
        /// a case insensitive 'like' query.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">Simple condition value to compare to.</param>
        /// <param name="addWildcards">pass <code>true</code> to surround <code>value</code></param>
        public void AddLikeCondition(string field, string value, bool addWildcards)
        {
            // Wildcards go on before quoting, so they end up inside the literal. For example, abc
            // becomes '%abc%'.
            if (addWildcards == true)
            {
                value = "%" + value + "%";
            }
            AndToWhere_Simple(BracketColumn(field) + " Like " + VNString.SurroundSingleQuote(value));
        }

        public void AddNotLikeCondition(string field, string value, bool addWildcards)
        {
            if (addWildcards == true)
            {
                value = "%" + value + "%";
            }
            AndToWhere_Simple(BracketColumn(field) + " NOT Like " + VNString.SurroundSingleQuote(value));
        }

        public void AddEqualCondition(string field, string value)
        {
            AddEqualCondition(field, value, false);
        }

        /// <summary>
        /// Adds condition matching on a multi choice based field, which stores its values
        /// as a delimited list of values. The trick is we have to deal with a few
        /// distinct matching cases, which this function handles for us.
        /// </summary>
        /// <param name="field">Which sql column we are searching.</param>
        /// <param name="value">The value we are searching for, not accounting for any delimiter values.</param>
        public void AddCondition_MCFieldHasValue(string field, string value)
        {
            //	(Tag LIKE 'doc' OR Tag LIKE 'doc;%' OR Tag LIKE '%;doc;%' OR Tag LIKE '%;doc')
            string whereClause = GetCondition_MultiChoiceHasValue(field, value);
            AndToWhere_Simple(whereClause);
        }

        /// <summary>
        /// And condition that {field} is exactly matching the
        /// given {value}.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">Value to compare against.</param>
        public void AddEqualCondition(string field, string value, bool caseInsensitiveMatch)
        {
            string modField = BracketColumn(field);
            if (caseInsensitiveMatch == true)
            {
                // When caseInsensitiveMatch is true, value must not be null.
                value = value.ToUpper();
                modField = " UPPER(" + BracketColumn(field) + ")";
            }
            AndToWhere_Simple(modField + " = " + VNString.SurroundSingleQuote(value));
        }

        /// <summary>
        /// And condition that {field1} is exactly matching
        /// {field2}.
        /// </summary>
        /// <param name="field1">Sql field name.</param>
        /// <param name="field2">Sql field name to compare against.</param>
        public void AndFieldEqualsField(string field1, string field2)
        {
            // field2 is bracketed as a column, so it is compared as a column and never as a
            // literal.
            AndToWhere_Simple(BracketColumn(field1) + " = " + BracketColumn(field2));
        }

        /// <summary>
        /// And condition that {field} is exactly matching the
        /// given {value}.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">Value to compare against.</param>
        public void AddEqualCondition(string field, DateTime value)
        {
            AndToWhere_Simple(BracketColumn(field) + " = " + FormatDate(value));
        }

        /// <summary>
        /// And condition that {field} is exactly matching the
        /// given {value}.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">Value to compare against.</param>
        public void AddEqualCondition(string field, int value)
        {
            AndToWhere_Simple(BracketColumn(field) + " = " + value);
        }

        /// <summary>
        /// And condition that {field} is exactly matching the
        /// given {value}.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">Value to compare against.</param>
        public void AddEqualCondition(string field, decimal value)
        {
            // Invariant culture keeps the decimal point as '.', so 1.5 is written as "1.5" and
            // never "1,5".
            AndToWhere_Simple(BracketColumn(field) + " = " + value.ToString(CultureInfo.InvariantCulture));
        }

        public void AddEqualCondition(string field, bool value)
        {
            // Booleans are compared as 0 or 1.
            int trueFalse = 0;
            if (value == true)
            {
                trueFalse = 1;
            }
            AndToWhere_Simple(BracketColumn(field) + " = " + trueFalse);
        }

        public void AddEqualConditionOR(string field, int value)
        {
            OrToWhere_Simple(BracketColumn(field) + " = " + value);
        }

        public void AddEqualConditionOR(string field, decimal value)
        {
            OrToWhere_Simple(BracketColumn(field) + " = " + value.ToString(CultureInfo.InvariantCulture));
        }

        public void AddNotEqualConditionOR(string field, int value)
        {
            OrToWhere_Simple(BracketColumn(field) + " <> " + value);
        }

        public void AddNotEqualConditionOR(string field, string value)
        {
            // The value is quoted here. The _Special form takes both sides verbatim.
            AddNotEqualConditionOR_Special(BracketColumn(field), VNString.SurroundSingleQuote(value));
        }

        /// <summary>
        /// Both sides must already be finished SQL, because nothing is bracketed or quoted here.
        /// </summary>
        public void AddNotEqualConditionOR_Special(string field, string value)
        {
            OrToWhere_Simple(field + " <> " + value);
        }

        /// <summary>
        /// And condition that {field} is exactly matching the
        /// given {value}.
        /// </summary>
        /// <param name="field">Dynamic Declared Sql Field.</param>
        /// <param name="value">Value to compare against.</param>
        public void AddEqualCondition(DeclaredDtsField field, string value)
        {
            AddEqualCondition(field.Name, value);
        }

        /// <summary>
        /// And condition that {field} is equal to value given.
        /// </summary>
        /// <param name="field">Dynamic Declared Sql Field.</param>
        /// <param name="value">The value.</param>
        public void AddEqualCondition(DeclaredDtsField field, int value)
        {
            AddEqualCondition(field.Name, value);
        }

        /// <summary>
        /// And condition that {field} is NOT exactly matching the
        /// given {value}.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">Value to compare against.</param>
        public void AddNotEqualCondition(string field, int value)
        {
            AndToWhere_Simple(BracketColumn(field) + " <> " + value);
        }

        /// <summary>
        /// And condition that {field} is NOT equal to value given.
        /// </summary>
        /// <param name="field">Dynamic Declared Sql Field.</param>
        /// <param name="value">The value.</param>
        public void AddNotEqualCondition(DeclaredDtsField field, int value)
        {
            AddNotEqualCondition(field.Name, value);
        }

        /// <summary>
        /// And condition that {field} is NOT exactly matching the
        /// given {value}.
        /// </summary>
        /// <param name="field">Dynamic Declared Sql Field.</param>
        /// <param name="value">Value to compare against.</param>
        public void AddNotEqualCondition(DeclaredDtsField field, string value)
        {
            AddNotEqualCondition(field.Name, value);
        }

        /// <summary>
        /// And condition that {field} is NOT exactly matching the
        /// given {value}.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">Value to compare against.</param>
        public void AddNotEqualCondition(string field, string value)
        {
            AndToWhere_Simple(BracketColumn(field) + " <> " + VNString.SurroundSingleQuote(value));
        }

        /// <summary>
        /// Both sides are taken verbatim, with no bracketing or quoting.
        /// </summary>
        public void AddNotEqualCondition_Special(string field, string value)
        {
            AndToWhere_Simple(field + " <> " + value);
        }

        /// <summary>
        /// And condition that {field} is Less than the given value.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">Value to compare against.</param>
        public void AddLTCondition(string field, DateTime value)
        {
            // e.g., {OrderDate}<{ts '2003-06-25 00:00:00'}"
            AndToWhere_Simple(BracketColumn(field) + " < " + FormatDate(value));
        }
        public void AddLTConditionOR(string field, DateTime value)
        {
            OrToWhere_Simple(BracketColumn(field) + " < " + FormatDate(value));
        }

        /// <summary>
        /// And condition that {field} is less than the given value.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">Value to compare against.</param>
        public void AddLTCondition(string field, int value)
        {
            AndToWhere_Simple(BracketColumn(field) + " < " + value);
        }

        /// <summary>
        /// And condition that field1 is less than field2
        /// </summary>
        /// <param name="field1">Sql field name.</param>
        /// <param name="field2">Sql field name to compare against.</param>
        public void AddLTCondition(string field1, string field2)
        {
            // The string overload treats field2 as a column name, not as a value.
            AndToWhere_Simple(BracketColumn(field1) + " < " + BracketColumn(field2));
        }

        /// <summary>
        /// And condition that {field} is Less or equal to the given value.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">Value to compare against.</param>
        public void AddLTECondition(string field, DateTime value)
        {
            // e.g., {OrderDate}<{ts '2003-06-25 00:00:00'}"
            AndToWhere_Simple(BracketColumn(field) + " <= " + FormatDate(value));
        }

        /// <summary>
        /// And condition that {field} is Less or equal to the given value.
        /// </summary>
        /// <param name="field">Declared DTS Field Value.</param>
        /// <param name="value">Value to compare against.</param>
        public void AddLTECondition(DeclaredDtsField field, DateTime value)
        {
            // e.g., {OrderDate}<{ts '2003-06-25 00:00:00'}"
            AddLTECondition(field.Name, value);
        }

        /// <summary>
        /// And condition that {field} is greater than the given value.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">Value to compare against.</param>
        public void AddGTCondition(string field, int value)
        {
            AndToWhere_Simple(BracketColumn(field) + " > " + value);
        }

        /// <summary>
        /// adds condition where field is greater than field2
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="field2">Sql field name to compare against.</param>
        public void AddGTCondition(string field, string field2)
        {
            // The string overload treats field2 as a column name, not as a value.
            AndToWhere_Simple(BracketColumn(field) + " > " + BracketColumn(field2));
        }

        /// <summary>
        /// And condition that {field} is greater than the given value.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">Value to compare against.</param>
        public void AddGTCondition(DeclaredDtsField field, int value)
        {
            AddGTCondition(field.Name, value);
        }

        public void AddGTCondition(DeclaredDtsField field, DeclaredDtsField field2)
        {
            AddGTCondition(field.Name, field2.Name);
        }

        /// <summary>
        /// And condition that {field} is greater than the given value.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">Value to compare against.</param>
        public void AddGTCondition(string field, DateTime value)
        {
            // e.g., {OrderDate}>{ts '2003-06-25 00:00:00'}"
            AndToWhere_Simple(BracketColumn(field) + " > " + FormatDate(value));
        }

        /// <summary>
        /// And condition that {field} is greater than or equal to the given value.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">Value to compare against.</param>
        public void AddGTECondition(string field, int value)
        {
            AndToWhere_Simple(BracketColumn(field) + " >= " + value);
        }

        /// <summary>
        /// And condition that {field} is greater than or equal to the given value.
        /// </summary>
        /// <param name="field">Dynamic Declared Sql Field.</param>
        /// <param name="value">Value to compare against.</param>
        public void AddGTECondition(DeclaredDtsField field, DateTime value)
        {
            AddGTECondition(field.Name, value);
        }

        /// <summary>
        /// And condition that {field} is greater than or equal to the given value.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">Value to compare against.</param>
        public void AddGTECondition(string field, DateTime value)
        {
            AndToWhere_Simple(BracketColumn(field) + " >= " + FormatDate(value));
        }

        /// <summary>
        /// And condition that {field} if less than or equal to the given value.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">Value to compare against.</param>
        public void AddLTECondition(string field, int value)
        {
            AndToWhere_Simple(BracketColumn(field) + " <= " + value);
        }

        /// <summary>
        /// To connect conditions with AND. This is the safe way, it also keeps
        /// our SQL parenthesized correctly. Caller should called 'AndToWhere' _after_
        /// calls to 'ORToWhere_Intelligent'. AND's will take precedence, so AND logic will evaluate first.
        /// </summary>
        /// <param name="appendToWhere">Where condition to AND to ouw where clause.</param>
        public void AndToWhere_Simple(string appendToWhere)
        {
            // The first condition goes in bare and later ones are joined with " AND " without
            // parentheses, so SQL precedence decides the grouping. For example, "(a) OR (b)"
            // followed by AND c gives "(a) OR (b) AND c", which SQL reads as "(a) OR ((b) AND c)".
            if (string.IsNullOrEmpty(_where) == false)
            {
                _where += " AND ";
            }
            _where += appendToWhere;
        }

        /// <summary>
        /// Caller _MUST_ remember to parenthesize each condition considered to
        /// be ORd together, or otherwise clumped together. Since we are ORing conditions,
        /// irrespective of how complex they might be, they should be clumped together. The best thing to do
        /// is to call AndToWhere before calling ORToWhere, since ANDs will exectute first anyway,
        /// so they fall out of our group of conditions essentially.
        /// </summary>
        /// <param name="appendToWhere">Where condition to OR to our where clause.</param>
        private void OrToWhere_Simple(string appendToWhere)
        {
            // Only the new condition is parenthesized, not what came before. So "x AND y" followed
            // by OR z gives "x AND y OR (z)".
            if (string.IsNullOrEmpty(_where) == false)
            {
                _where += " OR ";
            }
            _where = _where + "(" + appendToWhere + ")";
        }

        private void PrepareSetClause()
        {
            // The first call opens the clause with " SET " and later calls add ", ". _set is null
            // until then.
            if (string.IsNullOrEmpty(_set) == false)
            {
                _set += ", ";
            }
            else
            {
                _set = " SET ";
            }
        }
        private void PrepareInsertFieldClause()
        {
            if (string.IsNullOrEmpty(_insertFields) == false)
            {
                _insertFields += ", ";
            }
            else
            {
                _insertFields = " ( ";
            }
        }

        private void PrepareInsertValuesClause()
        {
            if (string.IsNullOrEmpty(_insertValues) == false)
            {
                _insertValues += ", ";
            }
            else
            {
                _insertValues = " VALUES ( ";
            }
        }

        /// <summary>
        /// Start building a delete query. to delete query from {table}.
        /// <code>Start_Delete("chat")</code>.
        /// </summary>
        /// <param name="table">Table to delete from.</param>
        public void Start_Delete(string table)
        {
            // Each Start_* call replaces the statement type and leading text, but keeps the where,
            // set and insert lists built so far.
            _sql = new SQLStatement(SQLStatement.StatementType.Delete);
            _sqlStatement = "DELETE  FROM  " + BracketColumn(table);
        }

        /// <summary>
        /// Start building an update query. Example update {table}, use
        /// AddUpdateSet() for each column you wish to update.
        /// <code>Start_Update("administrator")</code>.
        /// </summary>
        /// <param name="table">Table to update.</param>
        public void Start_Update(string table)
        {
            _sql = new SQLStatement(SQLStatement.StatementType.Update);
            _sqlStatement = "UPDATE  " + BracketColumn(table);
        }

        /// <summary>
        /// Start building a Insert query.
        /// <code>Start_Insert("administrator")</code>.
        /// </summary>
        /// <param name="table">Table to insert into.</param>
        public void Start_Insert(string table)
        {
            _sql = new SQLStatement(SQLStatement.StatementType.Insert);
            // INTO is left out, which T-SQL treats as optional.
            _sqlStatement = "INSERT  " + BracketColumn(table);
        }

        /// <summary>
        /// And a field to an insert query; (field, value)
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">value to set.</param>
        public void AddInsertField(string field, int value)
        {
            AddInsertField_Common(field, value.ToString());
        }

        public void AddInsertField(string field, decimal value)
        {
            AddInsertField_Common(field, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// And a field to an insert query; (field, value)
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">value to set.</param>
        public void AddInsertField(string field, DateTime value)
        {
            string dateAsString = FormatDate(value);
            AddInsertField_Common(field, dateAsString);
        }

        private void AddInsertField_Common(string field, string value)
        {
            // A null value skips both the column and its value, so the two lists stay the same
            // length and position n in one matches position n in the other.
            if (value != null)
            {
                PrepareInsertFieldClause();
                _insertFields += BracketColumn(field);
                PrepareInsertValuesClause();
                _insertValues += value;
            }
        }

        /// <summary>
        /// And a field to an insert query; (field, value)
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">value to set.</param>
        public void AddInsertField(string field, string value)
        {
            AddInsertField_Common(field, VNString.SurroundSingleQuote(value));
        }

        /// <summary>
        /// And a field to an insert query; (field, value)
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">value to set.</param>
        public void AddInsertField(string field, bool value)
        {
            string boolValAsString = "";
            if (value == true)
            {
                boolValAsString = ((int)SQLBoolean.BooleanInt.True).ToString();
            }
            else
            {
                boolValAsString = ((int)SQLBoolean.BooleanInt.False).ToString();
            }
            AddInsertField_Common(field, boolValAsString);
        }

        /// <summary>
        /// Insert query finished. Build the full sql statement from the user defined
        /// 'fields' ('columns' that will be values to insert), and the final values
        /// to use. Needed before we can invoke ToString().
        /// </summary>
        public void FinishInsert()
        {
            // Call this once, after the last AddInsertField, because it adds both closing
            // parentheses. Calling it again appends them again. With no fields added, the null
            // lists leave only ") ) ".
            _sqlStatement += _insertFields + ") " + _insertValues + ") ";
        }

        /// <summary>
        /// And an update condition; {field} to given {value}
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">value to set.</param>
        public void AddUpdateSet(string field, string value)
        {
            // A null value adds no SET entry and leaves the column as it is. Use
            // AddUpdateSetToNull to write NULL.
            if (value != null)
            {
                PrepareSetClause();
                _set += BracketColumn(field) + " = " + VNString.SurroundSingleQuote(value);
            }
        }

        public void AddUpdateSet_Append(string field, string value)
        {
            if (value != null)
            {
                PrepareSetClause();
                // The new text is put in front of the existing value, and ISNULL stops a NULL
                // column from turning the result into NULL. For example, 'x' over 'abc' gives
                // 'xabc'.
                _set += BracketColumn(field) + " = " + VNString.SurroundSingleQuote(value) + " + ISNULL("  + BracketColumn(field) + ", '' ) ";
            }
        }

        public void AddUpdateSet_Replace(string field, string searchValue, string replaceWithValue)
        {
            if (searchValue != null && replaceWithValue != null)
            {
                PrepareSetClause();
                // Both strings are required. REPLACE on a NULL column still gives NULL.
                _set += BracketColumn(field) + " =  REPLACE(" + BracketColumn(field) + " , " + VNString.SurroundSingleQuote(searchValue) + " , " + VNString.SurroundSingleQuote(replaceWithValue) + ") ";
            }
        }

        public void AddUpdateSet_IncreaseBy(string field, int increaseBy)
        {
            // A blank field name adds nothing.
            if (string.IsNullOrWhiteSpace(field) == false)
            {
                PrepareSetClause();
                // For example, 2 gives "field = field + 2", and a negative value gives "+ -2".
                _set += BracketColumn(field) + " = " + BracketColumn(field) + " + " + increaseBy.ToString();
            }
        }
        /// <summary>
        /// Add a set condition only if the given <code>field</code> is found in the
        /// valid <code>validFields</code>, we do this so that we can set values
        /// by the client app's <code>DataRow</code> given a sparsely
        /// populated data row.
        /// </summary>
        /// <param name="field">Db Dynamic Field</param>
        /// <param name="value">The Value of field to set.</param>
        /// <param name="validFields">The valid fields.</param>
        public void AddUpdateSet(string field, string value, string[] validFields)
        {
            if (ShouldAddField(field, validFields))
            {
                AddUpdateSet(field, value);
            }
        }

        /// <summary>
        /// And an int update condition; {field} to given {value}
        /// We use this one for database integers, whose values should be guaranteed numeric.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">The value.</param>
        public void AddUpdateSet(string field, int value)
        {
            PrepareSetClause();
            _set += BracketColumn(field) + " = " + value;
        }

        /// <summary>
        /// And an int update condition; {field} to given {value}
        /// We use this one for database integers, whose values should be guaranteed numeric.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">The value.</param>
        public void AddUpdateSet(string field, decimal value)
        {
            PrepareSetClause();
            _set += BracketColumn(field) + " = " + value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A null or empty list allows every field. Otherwise the match is exact and
        /// case-sensitive, because Contains on a string array uses default string equality.
        /// </summary>
        private bool ShouldAddField(string field, string[] validFields)
        {
            bool includeField = false;
            if (validFields != null && (validFields.Length > 0))
            {
                // null validFields list means any field in the db is valid
                // and we need to protect against sql injection, which we do
                // by only allowing valid db column names as fields that
                // the user can insert / update
                if (validFields.Contains(field))
                {
                    includeField = true;
                }
            }
            else
            {
                includeField = true;
            }
            return includeField;
        }
        /// <summary>
        /// Add a set condition only if the given <code>field</code> is found in the
        /// valid <code>validFields</code>, we do this so that we can set values
        /// by the client app's <code>DataRow</code> given a sparsely
        /// populated data row.
        /// </summary>
        /// <param name="field">Db Dynamic Field</param>
        /// <param name="validFields">The valid fields.</param>
        /// <param name="value">The Value of field to set.</param>
        public void AddUpdateSet(string field, int value, string[] validFields)
        {
            if (ShouldAddField(field, validFields))
            {
                AddUpdateSet(field, value);
            }
        }

        /// <summary>
        /// And a Date update condition; {field} to given {value}
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">The value.</param>
        public void AddUpdateSet(string field, DateTime value)
        {
            PrepareSetClause();
            string dateAsString = FormatDate(value);
            _set += BracketColumn(field) + " = " + dateAsString;
        }
        /// <summary>
        /// Converts possibly nullable bool variables to Sql Int representation (0/1)
        /// and adds a condition to update the given field to the given value. Use
        /// the correct AddUpdateSet overload to optionally check whether the field given
        /// is contained in a list of valid fields we allow the user to update.
        /// </summary>
        /// <param name="field">Sql field name.</param>
        /// <param name="value">The value.</param>
        public void AddUpdateSet(string field, bool value)
        {
            int boolAsInt = 0;
            if (value == true)
            {
                boolAsInt = 1;
            }
            AddUpdateSet(field, boolAsInt);
        }
        /// <summary>
        /// Converts possibly nullable bool variables to Sql Int representation (0/1)
        /// and adds a condition to update the given field to the given value. Use
        /// the correct AddUpdateSet overload to optionally check whether the field given
        /// is contained in a list of valid fields we allow the user to update.
        /// </summary>
        /// <param name="field">Dynamic Field Type.</param>
        /// <param name="value">The value.</param>
        /// <param name="validFields">The valid fields.</param>
        public void AddUpdateSet(string field, bool value, string[] validFields)
        {
            if (ShouldAddField(field, validFields))
            {
                AddUpdateSet(field, value);
            }
        }

        /// <summary>
        /// Format Date as sql '{ts '2003-06-25 00:00:00'}' , which
        /// will work across DBMS vendors.
        /// </summary>
        /// <param name="value">The value.</param>
        private string FormatDate(DateTime value)
        {
            // Dates before the SQL datetime minimum are clamped to it, so default(DateTime) is
            // written as that minimum instead of an out-of-range literal.
            if (value < System.Data.SqlTypes.SqlDateTime.MinValue.Value)
            {
                value = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            }
            // Invariant culture and a 24-hour pattern give a fixed format. Fractions of a second
            // are dropped, so 14:05:09.750 is written as 14:05:09.
            string valueAsString = value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return "{ts '" + valueAsString + "' }";
        }

        public void AddUpdateSetToNull(string field)
        {
            PrepareSetClause();
            _set += BracketColumn(field) + " = NULL";
        }

        /// <summary>
        /// Returns a complete Sql query string, based upon the S/U/D built up
        /// thus far.
        /// </summary>
        public override string ToString()
        {
            string retVal = _sqlStatement;
            switch (_sql.SQLStatementType)
            {
                case SQLStatement.StatementType.Select:
                    retVal = GetSQL().GetSQL();
                    break;

                case SQLStatement.StatementType.Update:
                    // An update with no SET entries returns only the "UPDATE table" text, with no
                    // where clause.
                    if (String.IsNullOrEmpty(_set) == false)
                    {
                        retVal = _sqlStatement + "\n" + _set + "\n" + Where;
                    }
                    break;

                case SQLStatement.StatementType.Delete:
                    // With no conditions, Where is empty and the DELETE covers every row of the
                    // table.
                    retVal = _sqlStatement + "\n" + Where;
                    break;

                case SQLStatement.StatementType.Insert:
                    // Insert text is complete only after FinishInsert. Where is empty here unless
                    // conditions were added.
                    retVal = _sqlStatement + "\n" + Where;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// If query is a select query, returns _sql prop that contains
        /// all components of the select query.
        /// </summary>
        public SQLStatement GetSQL()
        {
            // A new SQLStatement is built on every call, so setting properties on the result does
            // not change this builder.
            SQLStatement sql = new SQLStatement(SQLStatement.StatementType.Select);
            sql.Select = _select;
            sql.From = _from;
            sql.Where = Where;
            sql.OrderBy = _orderBy;
            sql.GroupBy = _sql.GroupBy;
            sql.Having = _sql.Having;
            return sql;
        }

        /// <summary>
        /// Complete WHERE clause.
        /// </summary>
        public string Where
        {
            get
            {
                string retVal = "";
                // The WHERE keyword is added only when there is a condition.
                if (string.IsNullOrEmpty(_where) == false)
                {
                    retVal = "WHERE " + _where;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Just the where condition, without the 'where' keyword.
        /// </summary>
        public string WhereCondition
        {
            get
            {
                // This is null until a condition has been added.
                return _where;
            }
        }

        /// <summary>
        /// Adds condition to end of the where query
        /// for generating a sql statement.
        /// </summary>
        /// <param name="whereToAppend">Condition to add (and) to whole sql WHERE query.</param>
        public void AndToAllWhere(string whereToAppend)
        {
            if (String.IsNullOrEmpty(whereToAppend) == false)
            {
                // A leading WHERE keyword is removed, so another builder's Where string can be
                // passed as is.
                whereToAppend = RemoveStringFromExpStringStart(whereToAppend, " WHERE ");
                if (string.IsNullOrEmpty(_where))
                {
                    _where = VNString.AddParentheses(whereToAppend);
                }
                else
                {
                    // Both sides are parenthesized, so the AND/OR grouping inside each one
                    // survives the join.
                    _where = VNString.AddParentheses(this._where) + " AND (" + whereToAppend + ") ";
                }
            }
        }
        /// <summary>
        /// If expression stats with a where keyword, this method removes it. Needed
        /// when building large complex exp.s with many variables.
        /// </summary>
        public static string RemoveStringFromExpStringStart(string where, string stringToRemoveFromStart)
        {
            // The removal string is trimmed so that " WHERE " also matches "where" at the very
            // start, with no leading space.
            string stringToRemoveFromStart_tr = stringToRemoveFromStart.Trim();
            int reqStringIndex = where.IndexOf(stringToRemoveFromStart_tr, StringComparison.InvariantCultureIgnoreCase);
            // The match is accepted only within the first five characters, with only whitespace
            // before it and the end of the string or a non-word character after it. For example, "
            // where a=1" becomes "   a=1", but "whereId=1" is kept. IndexOf finds only the first
            // occurrence, so a later one is never removed.
            int reqStringEnd = reqStringIndex + stringToRemoveFromStart_tr.Length;
            // only remove 'where' if it is the first word of exp, not the start of a name
            if (reqStringIndex >= 0 && reqStringIndex <= 4 && where.Substring(0, reqStringIndex).Trim() == "" &&
                (reqStringEnd == where.Length || !char.IsLetterOrDigit(where[reqStringEnd]) && where[reqStringEnd] != '_'))
            {
                where = where.Remove(reqStringIndex, stringToRemoveFromStart_tr.Length);
            }
            return where;
        }

        private string _where;
        private string _set;

        /// <summary>
        /// Order results by {field} in the given direction.
        /// </summary>
        /// <param name="field">Field to order results by.</param>
        public void OrderBy(string field, OrderDirection direction)
        {
            Sort(field, direction);
        }

        /// <summary>
        /// Order results... Appends {field} to the end of the order by clause.
        /// </summary>
        /// <param name="field">Field to order results by.</param>
        public void Sort(string field, OrderDirection direction)
        {
            // The first key opens with a space and later keys with ", ".
            if (!string.IsNullOrEmpty(_orderBy))
            {
                _orderBy += ", ";
            }
            else
            {
                _orderBy = " ";
            }
            // Ascending adds no keyword and relies on the SQL default.
            _orderBy += BracketColumn(field) + ConvertSort(direction);
        }

        /// <summary>
        /// convert Direction enum to a string form appropriate to append to SQL order by clause
        /// </summary>
        /// <param name="direction">direction sort is to occur in</param>
        /// <returns>sql term for orderby</returns>
        public static string ConvertSort(OrderDirection direction)
        {
            string retVal = "";
            if (direction == OrderDirection.Descending)
            {
                retVal = " DESC ";
            }

            return retVal;
        }

        /// <summary>
        /// Sorts ascending by default.
        /// </summary>
        /// <param name="field">Dynamic Db field.</param>
        public void Sort(string field)
        {
            Sort(field, OrderDirection.Ascending);
        }

        /// <summary>
        /// Builds complex select query which will let you easilly
        /// find duplicate records.
        /// </summary>
        /// <param name="table">Table to find duplicates in.</param>
        /// <param name="duplicateFields">Fields to base duplication on </param>
        public void SelectDuplicates(string table, params string[] duplicateFields)
        {
            // COUNT(*) becomes an extra selected column, and BracketColumn leaves it unbracketed.
            // For example, fields A and B select A, B and COUNT(*), grouped by "A,B", keeping only
            // groups with more than one row.
            string[] fields = duplicateFields.Concat(new string[] { "COUNT(*) " }).ToArray();
            Select(table, fields);
            // This must run after Select, because Select replaces _sql and would drop the GroupBy
            // and Having set here. The group list uses the raw names, unbracketed.
            _sql.GroupBy = string.Join(",", duplicateFields);
            _sql.Having = "COUNT(*) >1";
        }

        /// <summary>
        /// Groups results by {groupByFields}
        /// </summary>
        /// <param name="groupByFields">Fields to group by.</param>
        public void GroupBy(params string[] groupByFields)
        {
            // Names are joined with "," and left unbracketed. Any earlier group-by is replaced.
            _sql.GroupBy = string.Join(",", groupByFields);
        }

        /// <summary>
        /// Get a SQL where clause for part of a multichoice based field that
        /// is seperated by the delim chracter (';') and whose individual values
        /// we must search. This function will assume its going to be searched
        /// using LIKE so SurroundSingleQuote(value) might not be appropriate. This
        /// function will inherantly prevent searching for a value like "doc" and
        /// matching on a multichoice field that contains "doc-set".
        /// </summary>
        /// <param name="field">What field database field we are searching.</param>
        /// <param name="value">What value we are searching for.</param>
        public static string GetCondition_MultiChoiceHasValue(string field, string value)
        {
            //	(Tag LIKE 'doc' OR Tag LIKE 'doc;%' OR Tag LIKE '%;doc;%' OR Tag LIKE '%;doc')
            string delim = MC_VALUE_DELIMITER.ToString();
            string like = " Like ";
            field = BracketColumn(field);
            // The value is quoted by hand for the three patterns that need wildcards around it,
            // with single quotes doubled. Null is treated as empty.
            string literalValue = (value ?? "").Replace("'", "''");
            // The four patterns cover the value on its own, first, in the middle and last. For
            // example, "doc" matches "doc", "doc;x", "a;doc;b" and "a;doc", but not "doc-set".
            // Characters such as % and _ inside the value still act as LIKE wildcards.
            return " (" + field + like + VNString.SurroundSingleQuote(value) + " OR " + field + like + " '" + literalValue + delim + "%'"
                + " OR " + field + like + " '%" + delim + literalValue + delim + "%' OR " + field + like + " '%" + delim + literalValue + "') ";
        }

    }
}
