/*
 * Pins the exact SQL text that SQLStatementBuilder, SQLStatement, SQLTableJoin and SQLField
 * produce by comparing each built statement, WHERE fragment or alias with a literal expected
 * string. Most tests only build text. One opens a TestServer and runs an UPDATE so the stored
 * value can be checked. The expected strings fix clause order, bracketing, the quoting of values
 * and culture-free number and date formats, so a change to any builder method shows up here as a
 * text mismatch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xunit;
using static CyneZo.Tests.Sql;

namespace CyneZo.Tests
{
    public class J01_SqlTextTests
    {
        [Fact]
        public void BuildsASelectWithTopDistinctWhereAndOrder()
        {
            var b = new SQLStatementBuilder();
            // This form takes the table first, then the TOP count, the DISTINCT flag and the
            // columns; the expected text puts DISTINCT before TOP and doubles the quote in O'Neil.
            b.Select("tblA", 5, true, "a", "b");
            b.AddEqualCondition("a", 1);
            b.AddEqualCondition("b", "O'Neil");
            b.OrderBy("b", OrderDirection.Descending);
            Assert.Equal("SELECT DISTINCT TOP 5 [a], [b] FROM [tblA] WHERE [a] = 1 AND [b] = 'O''Neil' ORDER BY [b] DESC", Norm(b));
        }

        [Fact]
        public void SelectAllKeepsConditionsAndBracketsOnlyPlainNames()
        {
            var b = new SQLStatementBuilder();
            b.AddEqualCondition("x", 2);
            // The condition added before SelectAll is kept, so conditions may come before the
            // select call.
            b.SelectAll("t", 3);
            Assert.Equal("SELECT TOP 3 * FROM [t] WHERE [x] = 2", Norm(b));
            // BracketColumn brackets a plain name and leaves an already bracketed name unchanged.
            // It leaves aliases and function calls untouched and turns a blank name into an empty
            // string.
            Assert.Equal("[col]", SQLStatementBuilder.BracketColumn("col"));
            Assert.Equal("[col]", SQLStatementBuilder.BracketColumn("[col]"));
            Assert.Equal("a AS b", SQLStatementBuilder.BracketColumn("a AS b"));
            Assert.Equal("COUNT(*)", SQLStatementBuilder.BracketColumn("COUNT(*)"));
            Assert.Equal("", SQLStatementBuilder.BracketColumn(" "));

            // With AutoBracketTableNames off, a dotted table name is written as given while
            // columns are still bracketed; a TOP count of 0 writes no TOP.
            var raw = new SQLStatementBuilder { AutoBracketTableNames = false };
            raw.Select("db.dbo.t", 0, false, "a");
            Assert.Equal("SELECT [a] FROM db.dbo.t", Norm(raw));
        }

        [Fact]
        public void WritesEachKindOfCondition()
        {
            var b = new SQLStatementBuilder();
            // The two-string overload takes the column first and the table second, the reverse of
            // the Select(table, columns) form.
            b.Select("c", "t");
            // A true third argument compares without regard to case by wrapping the column in
            // UPPER and upper-casing the value, so 'ab' becomes 'AB'.
            b.AddEqualCondition("s", "ab", true);
            // Dates are written as {ts '...'} literals and booleans as 1 or 0.
            b.AddEqualCondition("d", new DateTime(2024, 2, 3, 4, 5, 6));
            b.AddEqualCondition("f", true);
            b.AddEqualCondition("m", 1.5m);
            b.AddNotEqualCondition("n", 3);
            b.AddNotEqualCondition("n2", "x");
            b.AddLTCondition("i", 1);
            b.AddLTECondition("i", 2);
            b.AddGTCondition("i", 3);
            b.AddGTECondition("i", 4);
            // For greater-than, a string argument is taken as a second column and bracketed,
            // whereas AddNotEqualCondition quotes its string 'x'.
            b.AddGTCondition("f1", "f2");
            // A date before 1753-01-01, the lower limit of SQL Server's datetime, is written as
            // 1753-01-01 00:00:00.
            b.AddLTCondition("d", new DateTime(1700, 1, 1));
            b.AddCondition_IsNull("z");
            b.AddCondition_IsNotNull("y");
            // Trims the column and maps NULL to '', so rows that are NULL or blank are both
            // excluded.
            b.AndCondition_IsNotNullNorEmpty("e");
            // ISNULL([v], 7) = 7 matches rows where v is NULL or equals 7.
            b.AndCondition_IsNullOrValue("v", 7);
            b.AndFieldEqualsField("a", "b");
            Assert.Equal("WHERE UPPER([s]) = 'AB' AND [d] = {ts '2024-02-03 04:05:06' } AND [f] = 1 AND [m] = 1.5" +
                " AND [n] <> 3 AND [n2] <> 'x' AND [i] < 1 AND [i] <= 2 AND [i] > 3 AND [i] >= 4 AND [f1] > [f2]" +
                " AND [d] < {ts '1753-01-01 00:00:00' } AND [z] IS NULL AND [y] IS NOT NULL" +
                " AND ISNULL(LTRIM(RTRIM([e] )), '') <> '' AND ISNULL([v], 7) = 7 AND [a] = [b]", Norm(b.Where));
        }

        [Fact]
        public void OrConditionsAreParenthesisedAndAllWhereIsWrapped()
        {
            var b = new SQLStatementBuilder();
            b.AddEqualCondition("a", 1);
            // OR parts join the condition before them: each is put in its own parentheses and the
            // whole group in outer parentheses.
            b.AddEqualConditionOR("b", 2);
            b.AddNotEqualConditionOR("c", "x");
            // Strips the leading WHERE and ANDs the rest, in parentheses, onto the whole existing
            // condition; the space left after the keyword stays inside.
            b.AndToAllWhere("WHERE d = 4");
            Assert.Equal("([a] = 1 OR ([b] = 2) OR ([c] <> 'x')) AND ( d = 4)", Norm(b.WhereCondition));
            // The keyword matches regardless of case and of the search string's spaces, but only
            // at the very start; a trailing where is left alone.
            Assert.Equal(" x = 1", SQLStatementBuilder.RemoveStringFromExpStringStart("where x = 1", " WHERE "));
            Assert.Equal("a = 1 where", SQLStatementBuilder.RemoveStringFromExpStringStart("a = 1 where", " WHERE "));
        }

        [Fact]
        public void InListsSubQueriesAndLike()
        {
            var sub = new SQLStatementBuilder();
            sub.Select("nID", "u");
            var b = new SQLStatementBuilder();
            // Integer lists are written bare and string lists quoted with doubled quotes; an empty
            // list or an empty subquery string adds nothing, and a builder is embedded as a
            // subquery.
            b.AddINCondition("i", new List<int> { 1, 2 });
            b.AddINCondition("s", new List<string> { "a", "b'c" });
            b.AddNotINCondition("s", new List<string> { "d" });
            b.AddNotINCondition("i", new List<int> { 5, 6 });
            b.AddINCondition("i", new List<int>());
            b.AddINCondition("k", sub);
            b.AddINCondition("k", "");
            // With true the pattern is wrapped in % on both sides; with false it is used as given.
            b.AddLikeCondition("l", "ab", true);
            b.AddNotLikeCondition("l", "c%", false);
            Assert.Equal("[i] IN ( 1,2) AND [s] IN ( 'a','b''c') AND [s] NOT IN ( 'd') AND [i] NOT IN ( 5,6)" +
                " AND [k] IN ( SELECT [nID] FROM [u] ) AND [l] Like '%ab%' AND [l] NOT Like 'c%'", Norm(b.WhereCondition));
        }

        [Fact]
        public void MultiChoiceMatchFindsTheValueAnywhereInTheList()
        {
            // Values are matched as the whole field, the first ';' item, a middle item or the last
            // item, with the quote doubled in each pattern.
            Assert.Equal("([Tag] Like 'o''k' OR [Tag] Like 'o''k;%' OR [Tag] Like '%;o''k;%' OR [Tag] Like '%;o''k')",
                Norm(SQLStatementBuilder.GetCondition_MultiChoiceHasValue("Tag", "o'k")));
            var b = new SQLStatementBuilder();
            b.AddCondition_MCFieldHasValue("Tag", "doc");
            Assert.StartsWith("([Tag] Like 'doc' OR", Norm(b.WhereCondition));
        }

        [Fact]
        public void InsertUpdateAndDelete()
        {
            var ins = new SQLStatementBuilder();
            // INSERT is written without INTO, and FinishInsert closes the VALUES list.
            ins.Start_Insert("t");
            ins.AddInsertField("a", 1);
            ins.AddInsertField("b", "x'y");
            ins.AddInsertField("c", true);
            ins.AddInsertField("d", new DateTime(2020, 1, 2));
            ins.FinishInsert();
            Assert.Equal("INSERT [t] ( [a], [b], [c], [d]) VALUES ( 1, 'x''y', 1, {ts '2020-01-02 00:00:00' })", Norm(ins));

            var upd = new SQLStatementBuilder();
            upd.Start_Update("t");
            upd.AddUpdateSet("a", 2);
            // The array lists the fields allowed to change: b is in it and is set, c is not and is
            // left out.
            upd.AddUpdateSet("b", "z", new[] { "b" });
            upd.AddUpdateSet("c", "skipped", new[] { "b" });
            upd.AddUpdateSet("d", false);
            // IncreaseBy adds to the current value, SetToNull writes NULL and Replace wraps the
            // column in REPLACE.
            upd.AddUpdateSet_IncreaseBy("e", 3);
            upd.AddUpdateSetToNull("f");
            upd.AddUpdateSet_Replace("g", "a", "b");
            upd.AddEqualCondition("nID", 9);
            Assert.Equal("UPDATE [t] SET [a] = 2, [b] = 'z', [d] = 0, [e] = [e] + 3, [f] = NULL, [g] = REPLACE([g] , 'a' , 'b') WHERE [nID] = 9", Norm(upd));

            var empty = new SQLStatementBuilder();
            // With no SET entries only UPDATE [t] is written.
            empty.Start_Update("t");
            Assert.Equal("UPDATE [t]", Norm(empty));

            var del = new SQLStatementBuilder();
            del.AddEqualCondition("nID", 4);
            del.Start_Delete("t");
            Assert.Equal("DELETE FROM [t] WHERE [nID] = 4", Norm(del));
        }

        [Fact]
        public void NumbersAndDatesAreWrittenAlikeInEveryCulture()
        {
            CultureInfo before = CultureInfo.CurrentCulture;
            // A clone of the invariant culture with a comma decimal separator and a dot time
            // separator becomes current; formatting that followed it would turn 1.5 into 1,5, so
            // the expected text proves the output is culture-free.
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.DateTimeFormat.TimeSeparator = ".";
            CultureInfo.CurrentCulture = comma;
            try
            {
                var b = new SQLStatementBuilder();
                b.AddEqualCondition("m", 1.5m);
                b.AddEqualCondition("d", new DateTime(2024, 2, 3, 4, 5, 6));
                Assert.Equal("[m] = 1.5 AND [d] = {ts '2024-02-03 04:05:06' }", Norm(b.WhereCondition));
                var ins = new SQLStatementBuilder();
                ins.Start_Insert("t");
                ins.AddInsertField("a", 2.25m);
                ins.AddInsertField("b", 1);
                ins.FinishInsert();
                Assert.Equal("INSERT [t] ( [a], [b]) VALUES ( 2.25, 1)", Norm(ins));
                var upd = new SQLStatementBuilder();
                upd.Start_Update("t");
                upd.AddUpdateSet("a", 0.5m);
                Assert.Equal("UPDATE [t] SET [a] = 0.5", Norm(upd));
            }
            finally
            {
                // Restored in finally so the changed culture does not leak into later tests.
                CultureInfo.CurrentCulture = before;
            }
        }

        [Fact]
        public void AppendedTextIsJoinedToTheStoredValue()
        {
            using (var server = new TestServer())
            {
                var ds = server.Def();
                ds.ExecuteNonQuery("CREATE TABLE [tblPeople] ([nID] INT NOT NULL, [tName] NVARCHAR(50) NULL); INSERT [tblPeople] ([nID], [tName]) VALUES (3, N'Carol')");
                var upd = new SQLStatementBuilder();
                upd.Start_Update("tblPeople");
                // Against a real store the appended text lands before the stored value: 'Dr. ' and
                // 'Carol' read back as 'Dr. Carol'.
                upd.AddUpdateSet_Append("tName", "Dr. ");
                upd.AddEqualCondition("nID", 3);
                ds.ExecuteNonQuery(upd.ToString());
                Assert.Equal("Dr. Carol", ds.ExecuteScalar("SELECT [tName] FROM [tblPeople] WHERE [nID] = 3"));
            }
        }

        [Fact]
        public void OrderGroupAndDuplicates()
        {
            var b = new SQLStatementBuilder();
            b.Select("t", "a", "b");
            b.Sort("a");
            b.Sort("b", OrderDirection.Descending);
            // GROUP BY columns stay unbracketed and are written before ORDER BY even though they
            // were added after the sorts.
            b.GroupBy("a", "b");
            Assert.Equal("SELECT [a], [b] FROM [t] GROUP BY a,b ORDER BY [a], [b] DESC", Norm(b));

            var d = new SQLStatementBuilder();
            d.SelectDuplicates("t", "tName");
            Assert.Equal("SELECT [tName], COUNT(*) FROM [t] GROUP BY tName HAVING COUNT(*) >1", Norm(d));
        }

        [Fact]
        public void StatementClausesCountRangeTopAndAlias()
        {
            var s = new SQLStatement(SQLStatement.StatementType.Select);
            s.Select = "[a], [b]";
            s.From = "[t] INNER JOIN [u] ON [t].[x] = [u].[x]";
            s.Where = "[a] = 1";
            // Blank text leaves the earlier condition in place, as the later assertions show.
            s.Where = " ";
            s.OrderBy = "[a]";
            s.Paging = "OFFSET 0 ROWS";
            Assert.Equal("SELECT [a], [b] FROM [t] INNER JOIN [u] ON [t].[x] = [u].[x] WHERE [a] = 1 ORDER BY [a] OFFSET 0 ROWS", Norm(s.GetSQL()));
            // WhereClause gives the condition without the WHERE keyword.
            Assert.Equal("[a] = 1", s.WhereClause.Trim());

            // The count query keeps FROM and WHERE but drops ORDER BY and paging; Clone also drops
            // the paging.
            Assert.Equal("SELECT COUNT(*) FROM [t] INNER JOIN [u] ON [t].[x] = [u].[x] WHERE [a] = 1", Norm(s.GetCountSQL()));
            Assert.Equal("SELECT [a], [b] FROM [t] INNER JOIN [u] ON [t].[x] = [u].[x] WHERE [a] = 1 ORDER BY [a]", Norm(s.Clone()));
            // Rows 11 to 20 give OFFSET 11 - 1 = 10 and FETCH 20 - 11 + 1 = 10, with [b] appended
            // after the existing ORDER BY.
            Assert.EndsWith("ORDER BY [a], [b] OFFSET 10 ROWS FETCH NEXT 10 ROWS ONLY", Norm(s.GetFetchRangeSQL(11, 20, "[b]")));
            s.OrderBy = "";
            // With no ORDER BY, [b] becomes the only sort key; rows 1 to 5 give OFFSET 0 and 5
            // rows.
            Assert.EndsWith("WHERE [a] = 1 ORDER BY [b] OFFSET 0 ROWS FETCH NEXT 5 ROWS ONLY", Norm(s.GetFetchRangeSQL(1, 5, "[b]")));

            // Every [u] in From becomes [u] as [U1], the one in the ON clause included, and From
            // comes back with its FROM keyword.
            s.AddTableAlias("u", "U1");
            Assert.Equal(" FROM [t] INNER JOIN [u] as [U1] ON [t].[x] = [u] as [U1].[x]", s.From);
            // TOP 3 goes right after SELECT.
            s.MakeTopN(3);
            Assert.Equal("SELECT TOP 3 [a], [b]", Norm(s.Select));
            Assert.Equal(" COUNT([x]) ", SQLStatement.CountColumn("[x]"));

            // Cloning a statement that is not a select leaves Select null.
            Assert.Null(new SQLStatement(SQLStatement.StatementType.Update).Clone().Select);
        }

        [Fact]
        public void ExistsSubQueriesAreAndedToTheWhere()
        {
            var sub = new SQLStatement(SQLStatement.StatementType.Select);
            sub.Select = "1";
            sub.From = "[u]";
            sub.Where = "[u].[a] = [t].[a]";
            var s = new SQLStatement(SQLStatement.StatementType.Select);
            s.Select = "*";
            s.From = "[t]";
            s.Where = "[a] = 1";
            // Each call ANDs EXISTS or NOT EXISTS around the subquery's full text; Where includes
            // the keyword and WhereClause omits it.
            s.AndExists(sub);
            s.AndNotExists(sub);
            Assert.Equal("WHERE [a] = 1 AND EXISTS ( SELECT 1 FROM [u] WHERE [u].[a] = [t].[a] ) AND NOT EXISTS ( SELECT 1 FROM [u] WHERE [u].[a] = [t].[a] )", Norm(s.Where));
            Assert.Equal("[a] = 1 AND EXISTS ( SELECT 1 FROM [u] WHERE [u].[a] = [t].[a] ) AND NOT EXISTS ( SELECT 1 FROM [u] WHERE [u].[a] = [t].[a] )", Norm(s.WhereClause));
        }

        [Fact]
        public void JoinsAndFieldAliases()
        {
            // Table2 equals Table1 apart from case, so it is aliased seeds_1 as a self-join; a
            // different table is aliased with its own name.
            var join = new SQLTableJoin { Table1 = "Seeds", Field1 = "ParentID", Table2 = "seeds", Field2 = "ID" };
            Assert.Equal("[Seeds] INNER JOIN [seeds] AS [seeds_1] ON [Seeds].[ParentID] = [seeds_1].[ID]", join.GetFrom());
            join.Table2 = "Points";
            Assert.Equal("[Seeds] INNER JOIN [Points] AS [Points] ON [Seeds].[ParentID] = [Points].[ID]", join.GetFrom());

            var fld = new Field(null) { Name = "tName", Table = "tblPeople", Caption = "Name" };
            // From these results, %1 is the prefix, or the table when the prefix is empty; %2 is
            // the name, %3 the ID and %4 the caption. The format %5 and a null field each give an
            // empty string.
            fld.ID = 17;
            Assert.Equal("[PE_17]", SQLField.GetAlias(fld, "PE", "%1_%3"));
            Assert.Equal("[tblPeople.tName (Name)]", SQLField.GetAlias(fld, "", "%1.%2 (%4)"));
            Assert.Equal("", SQLField.GetAlias(fld, "PE", "%5"));
            Assert.Equal("", SQLField.GetAlias(null, "PE", "%1"));
        }
    }
}
