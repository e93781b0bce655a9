/*
 * Exercises SQLViewMgr: creating, checking, replacing and dropping views in a fresh Def store.
 * Create leaves an existing view unchanged, ReCreate replaces its definition, and Delete can be
 * called again once the view is gone. The second test covers a view name with an apostrophe and a
 * space, and rebuilds a view after the table it reads has been dropped and recreated with
 * different columns.
 */
using System;
using Xunit;

namespace CyneZo.Tests
{
    public class J06_ViewTests : IDisposable
    {
        private readonly TestServer _server = new TestServer();

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void CreatesReCreatesAndDeletesAView()
        {
            var ds = _server.Def();
            // Seeds two rows so that each view definition picks a different single name.
            ds.ExecuteNonQuery("INSERT [tblNextID] ([tName], [nID]) VALUES ('a', 1); INSERT [tblNextID] ([tName], [nID]) VALUES ('b', 2)");
            var views = new SQLViewMgr(ds);
            Assert.False(views.ExistsInDB("vCounters"));

            views.Create("vCounters", "SELECT [tName] FROM [tblNextID] WHERE [nID] = 1");
            Assert.True(views.ExistsInDB("vCounters"));
            Assert.Equal("a", ds.ExecuteScalar("SELECT * FROM [vCounters]"));

            // Create on an existing view keeps the old definition, so the dbo-qualified read still
            // returns "a".
            views.Create("vCounters", "SELECT [tName] FROM [tblNextID] WHERE [nID] = 2");
            Assert.Equal("a", ds.ExecuteScalar("SELECT * FROM [dbo].[vCounters]"));

            views.ReCreate("vCounters", "SELECT [tName] FROM [tblNextID] WHERE [nID] = 2");
            Assert.Equal("b", ds.ExecuteScalar("SELECT * FROM [vCounters]"));

            views.Delete("vCounters");
            Assert.False(views.ExistsInDB("vCounters"));
            // A second Delete of a view that is already gone completes without an exception.
            views.Delete("vCounters");
            Assert.False(ds.GetTable("vCounters").Exists());
        }

        [Fact]
        public void QuotedNamesAndViewsOverChangedTables()
        {
            var ds = _server.Def();
            ds.ExecuteNonQuery("CREATE TABLE [tblParts] ([tName] NVARCHAR(20) NULL); INSERT [tblParts] ([tName]) VALUES ('Nut'); INSERT [tblParts] ([tName]) VALUES ('Bolt')");
            var views = new SQLViewMgr(ds);
            // The view name contains an apostrophe and a space, and the query contains an N''
            // literal, so Create and ExistsInDB must handle quoting in both.
            views.Create("vO'Brien Stock", "SELECT [tName] FROM [dbo].[tblParts] WHERE [tName] <> N'Nut'");
            Assert.True(views.ExistsInDB("vO'Brien Stock"));
            Assert.Equal("Bolt", ds.ExecuteScalar("SELECT [tName] FROM [vO'Brien Stock]"));

            ds.ExecuteNonQuery("CREATE TABLE [tblTemp] ([nID] INT NULL, [tOld] NVARCHAR(10) NULL)");
            views.Create("vTemp", "SELECT [nID], [tOld] FROM [tblTemp]");
            // The view still exists but its definition names tOld, which the new table lacks;
            // ReCreate rebuilds it over tNew.
            ds.ExecuteNonQuery("DROP TABLE [tblTemp]; CREATE TABLE [tblTemp] ([nID] INT NULL, [tNew] NVARCHAR(10) NULL); INSERT [tblTemp] ([nID], [tNew]) VALUES (1, 'new')");
            Assert.True(views.ExistsInDB("vTemp") && ds.GetTable("tblTemp").Exists());
            views.ReCreate("vTemp", "SELECT [nID], [tNew] FROM [tblTemp]");
            Assert.Equal("new", ds.ExecuteScalar("SELECT [tNew] FROM [vTemp]"));
        }
    }
}
