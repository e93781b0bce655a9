/*
 * Holds the clauses of one SQL query as separate strings and joins them in a fixed order in
 * GetSQL. Each clause setter adds its keyword when the text lacks it, so callers may pass either
 * "a, b" or "SELECT a, b". Clone, GetCountSQL and GetFetchRangeSQL derive new statements by
 * copying clauses through those setters. AndExists and AndNotExists embed another statement's
 * rendered text in the WHERE clause. Nothing here runs SQL against a database.
 */
using ADODB;
using System;
using System.Linq;
using MqUtilsNET;

namespace CyneZo
{
    public class SQLStatement
    {
        /// <summary>
        /// Only Select changes what GetSQL emits; the other values all render starting at FROM.
        /// </summary>
        public enum StatementType
        {
            Select = 1,
            Update = 2,
            Insert = 3,
            Delete = 4
        }

        /// <summary>
        /// Each field holds its clause with the keyword already added by its property setter.
        /// </summary>
        private string _select;
        private string _from;
        private string _where;
        private string _orderBy;
        private string _groupBy;
        private string _having;
        private string _union;
        private string _paging;

        public StatementType SQLStatementType { get; }

        
        public string Select
        { 
            get
            {
                return _select;
            }
            set
            {
                _select = value;
                // The keyword check is case-sensitive here, unlike Where. A lowercase "select ..."
                // gets a second SELECT added. A null Select stays null.
                if (_select != null && !_select.Trim().StartsWith("SELECT"))
                {
                    _select = "SELECT " + _select;
                }
            }
        }
        /// <summary>
        /// As with Select, the check is case-sensitive and a null From stays null; the added
        /// keyword begins with a space.
        /// </summary>
        public string From
        {
            get
            {
                return _from;
            }
            set
            {
                _from = value;
                if (_from != null && !_from.Trim().StartsWith("FROM"))
                {
                    _from = " FROM " + _from;
                }
            }
        }

        /// <summary>
        /// Every occurrence of the bracketed table name in From gets " as [alias]" after it, via
        /// string.Replace. From must already be set. The result passes back through the From
        /// setter, which finds FROM present and leaves it unchanged.
        /// </summary>
        public void AddTableAlias(string table, string alias)
        {
            string findPattern = MqCenUtils.BracketString(table);

            From = From.Replace(findPattern, findPattern + " as " + MqCenUtils.BracketString(alias));
        }

        /// <summary>
        /// Null or blank values are ignored, so assigning an empty Where keeps the previous
        /// condition. Here the keyword check ignores case.
        /// </summary>
        public string Where
        {
                get            
            {
                return _where;
            }
            set
            {
                if(!string.IsNullOrWhiteSpace(value))
                {
                    _where = value;
                    if (!_where.Trim().StartsWith("WHERE", StringComparison.OrdinalIgnoreCase))
                    {
                        _where = " WHERE " + _where;
                    }
                }
            }
        }
        
        public string WhereClause
        {
            get
            {
                string whereClause = _where;
                if (!string.IsNullOrWhiteSpace(whereClause))
                {
                    // Only the leading keyword goes; a subquery keeps its own WHERE.
                    whereClause = SQLStatementBuilder.RemoveStringFromExpStringStart(whereClause, " WHERE ");
                }
                return whereClause;
            }
        }
      
        /// <summary>
        /// The subquery is rendered once, at call time, so later changes to it do not reach this
        /// statement.
        /// </summary>
        public void AndNotExists(SQLStatement subQuery)
        {
            Where = Where + " AND NOT EXISTS ( " + subQuery.GetSQL() + ")";
        }

        public void AndExists(SQLStatement subQuery)
        {
            Where = Where + " AND EXISTS ( " + subQuery.GetSQL() + ")";
        }

        /// <summary>
        /// Unlike GroupBy and Having, a blank value clears this clause to an empty string, which
        /// GetCountSQL relies on.
        /// </summary>
        public string OrderBy
        {
            get { return _orderBy; }
            set
            {

                _orderBy = value;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (!_orderBy.Trim().StartsWith("ORDER BY"))
                    {
                        _orderBy = " ORDER BY " + _orderBy;
                    }
                }
                else
                {
                    _orderBy = "";
                }
            }
        }
        public string GroupBy
        {
            get { return _groupBy; }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    _groupBy = value;
                    if (!_groupBy.Trim().StartsWith("GROUP BY"))
                    {
                        _groupBy = " GROUP BY " + _groupBy;
                    }
                }
            }
        }
        /// <summary>
        /// The added keyword has no leading space; GetSQL puts each clause on its own line, so the
        /// text stays separated.
        /// </summary>
        public string Having
        {
            get { return _having; }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    _having = value;
                    if (!_having.Trim().StartsWith("HAVING"))
                    {
                        _having = "HAVING " + _having;
                    }
                }
            }
        }

        /// <summary>
        /// GetSQL places the union before OrderBy, so this statement's ORDER BY is emitted after
        /// the combined query.
        /// </summary>
        public string Union
        {
            get
            {
                return _union;
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    _union = value;
                    if (!_union.Trim().StartsWith("UNION"))
                    {
                        _union = " UNION " + _union;
                    }
                }
            }
        }

        /// <summary>
        /// Stored as given, with no keyword added; blank becomes an empty string. GetSQL appends it
        /// after OrderBy with a space.
        /// </summary>
        public string Paging
        {
            get
            {
                return _paging;
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    _paging = value;
                }
                else
                {
                    _paging = "";
                }
            }
        }

        public SQLStatement(StatementType statementType)
        {
            SQLStatementType = statementType;
        }

        /// <summary>
        /// The clause order is fixed: Select, From, Where, GroupBy, Having, Union, OrderBy, Paging.
        /// Only Select statements get a SELECT part, and other types start at FROM.
        /// </summary>
        public string GetSQL()
        {
            string sqlQuery = string.Empty;
            try
            {
                // Clauses left null add nothing but their newline, since string concatenation
                // treats null as empty.
                switch (SQLStatementType)
                {
                    case StatementType.Select:
                        sqlQuery = Select;
                        break;
                }
                sqlQuery += "\n" + From;
                sqlQuery += "\n" + Where;
                sqlQuery += "\n" + GroupBy;
                sqlQuery += "\n" + Having;
                sqlQuery += "\n" + Union;
                sqlQuery += "\n" + OrderBy;
                sqlQuery += " " + Paging;
            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex);
            }
            return sqlQuery;
        }

        /// <summary>
        /// Copies the statement, replaces the column list and clears the ordering; e.g. SELECT a, b
        /// FROM T ORDER BY a becomes SELECT COUNT(*) FROM T. GroupBy, Having and Union are kept.
        /// </summary>
        public SQLStatement GetCountSQL()
        {
            SQLStatement countStatement = Clone();

            countStatement.Select = "COUNT(*) ";
            countStatement.OrderBy = "";

            return countStatement;
        }

        /// <summary>
        /// Each clause is copied through its setter, which finds its keyword already present.
        /// Paging is not copied, so the clone starts with none.
        /// </summary>
        public SQLStatement Clone()
        {
            SQLStatement clone = new SQLStatement(this.SQLStatementType);
            clone.Select = this.Select;
            clone.From = this.From;
            clone.Where = this.Where;
            clone.OrderBy = this.OrderBy;
            clone.GroupBy = this.GroupBy;
            clone.Having = this.Having;
            clone.Union = this.Union;

            return clone;
        }

        /// <summary>
        /// Takes 1-based inclusive row numbers and turns them into a 0-based OFFSET and a row
        /// count. For fromRow 11 and toRow 20, the offset is 10 and the count is 19 - 10 + 1 = 10,
        /// giving ORDER BY col OFFSET 10 ROWS FETCH NEXT 10 ROWS ONLY. An existing ORDER BY gets
        /// the clause appended after a comma, and the original statement is left untouched.
        /// </summary>
        public SQLStatement GetFetchRangeSQL(int fromRow, int toRow, string sortColumn)
        {
            SQLStatement rangeStatement = Clone();
            fromRow--;
            toRow--;
            string fetchClause = sortColumn + " OFFSET " + fromRow + " ROWS FETCH NEXT " + (toRow - fromRow + 1) + " ROWS ONLY";
            if (string.IsNullOrEmpty(rangeStatement.OrderBy))
            {
                rangeStatement.OrderBy = fetchClause;
            }
            else
            {
                rangeStatement.OrderBy += ", " + fetchClause;
            }
            return rangeStatement;
        }

        /// <summary>
        /// Replaces every SELECT in the stored select text, e.g. SELECT a becomes SELECT  TOP 5 a,
        /// and passes the result back through the setter.
        /// </summary>
        public void MakeTopN(int n)
        {
            Select = _select.Replace("SELECT", "SELECT  TOP " + n);
        }

        public override string ToString()
        {
            return this.GetSQL();
        }
        /// <summary>
        /// Makes the specified SQL field into a COUNT() statement  
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        public static string CountColumn(string field)
        {
            return " COUNT(" + field + ") ";
        }
    }
}
