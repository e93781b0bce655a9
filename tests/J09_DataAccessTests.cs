/*
 * Checks the readers of choice tables and alias tables against a definition store. The constructor
 * fills that store with two status rows and two alias rows, and the TestServer is disposed after
 * each test.
 */
using System;
using System.Linq;
using Xunit;

namespace CyneZo.Tests
{
    public class J09_DataAccessTests : IDisposable
    {
        private readonly TestServer _server = new TestServer();
        private readonly VNDataStore _ds;

        public J09_DataAccessTests()
        {
            _ds = _server.Def();
            _ds.ExecuteNonQuery("CREATE TABLE [tblStatus] ([nID] INT NOT NULL, [tName] NVARCHAR (50) NULL); " +
                "INSERT [tblStatus] ([nID], [tName]) VALUES (1, 'Open'); INSERT [tblStatus] ([nID], [tName]) VALUES (2, 'Shut'); " +
                "CREATE TABLE [tblStatus_Alias] ([nId] INT NOT NULL, [tName] NVARCHAR (50) NULL); " +
                "INSERT [tblStatus_Alias] ([nId], [tName]) VALUES (1, 'Ajar'); INSERT [tblStatus_Alias] ([nId], [tName]) VALUES (2, 'Closed')");
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void ReadsAChoiceTableAndMatchesAliases()
        {
            var all = new DataAccessChoiceTable(_ds, "tblStatus").GetAll().ToList();
            Assert.Equal(new[] { (1, "Open"), (2, "Shut") }, all.Select(c => (c.ID, c.Name)));

            // The alias reader for tblStatus reads tblStatus_Alias, since 'Closed' and 'Ajar'
            // exist only there, and the column name given as text picks the column to match on.
            var aliases = new DataAccessAliasTable(_ds, "tblStatus");
            Assert.Equal(2, aliases.MatchValue("tName", "Closed").Single().Id);
            Assert.Equal("Ajar", aliases.MatchValue("nId", "1").Single().Name);
            // No match gives null, not an empty sequence.
            Assert.Null(aliases.MatchValue("tName", "Gone"));
        }

        [Fact]
        public void GetAllAppliesTheWhereConditionsOnEachCall()
        {
            var filtered = new DataAccessChoiceTable(_ds, "tblStatus") { WhereConditions = "[nID] > 1" };
            Assert.Equal(new[] { "Shut" }, filtered.GetAll().Select(c => c.Name));
            // A second GetAll call returns the same filtered rows, and a filter that matches
            // nothing gives an empty result.
            Assert.Equal(new[] { "Shut" }, filtered.GetAll().Select(c => c.Name));
            Assert.Empty(new DataAccessChoiceTable(_ds, "tblStatus") { WhereConditions = "[nID] > 5" }.GetAll());
        }
    }
}
