/*
 * Tests IDGenerator against a definition store that holds tblEvents and an empty tblNotes.
 * tblEvents has nID 12000 in a row of kind 1 and nID 41 in a row of kind 2. Counters for named
 * tables live in rows of tblNextID, while custom queries count in tblNextObjectID.
 * IDGeneratorParams chooses between a counter table, one past the largest value under a filter, or
 * no ID at all.
 */
using System;
using Xunit;

namespace CyneZo.Tests
{
    public class J10_IDGeneratorTests : IDisposable
    {
        private readonly TestServer _server = new TestServer();
        private readonly VNDataStore _ds;

        public J10_IDGeneratorTests()
        {
            _ds = _server.Def();
            _ds.ExecuteNonQuery("CREATE TABLE [tblEvents] ([nID] INT NOT NULL, [nKind] INT NULL); INSERT [tblEvents] ([nID], [nKind]) VALUES (12000, 1); " +
                "INSERT [tblEvents] ([nID], [nKind]) VALUES (41, 2); CREATE TABLE [tblNotes] ([nID] INT NOT NULL)");
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void EachRegisteredTableCountsOnItsOwn()
        {
            IDGenerator.Add("tblNotes", _ds);
            IDGenerator.Add("tblEvents", _ds);
            // Adding tblNotes a second time makes no new counter row, so two rows remain.
            IDGenerator.Add("tblNotes", _ds);
            Assert.Equal(2, _ds.ExecuteScalar("SELECT COUNT(*) FROM [tblNextID]"));

            // The empty tblNotes starts at 10000, while tblEvents, whose largest nID is 12000,
            // starts at 12001, and each counter then steps by one on its own.
            Assert.Equal(10000, IDGenerator.GetNextID("tblNotes", _ds));
            Assert.Equal(12001, IDGenerator.GetNextID("tblEvents", _ds));
            Assert.Equal(10001, IDGenerator.GetNextID("tblNotes", _ds));
            Assert.Equal(12002, IDGenerator.GetNextID("tblEvents", _ds));
        }

        [Fact]
        public void ATableWithoutACounterRowGetsOneAndSeveralRowsStayWithTheirTable()
        {
            // Without Add, tblNotes still gets IDs, starting at 1.
            Assert.Equal(1, IDGenerator.GetNextID("tblNotes", _ds));
            Assert.Equal(2, IDGenerator.GetNextID("tblNotes", _ds));

            _ds.ExecuteNonQuery("INSERT [tblNextID] ([tName], [nID]) VALUES ('tblNotes', 10); INSERT [tblNextID] ([tName], [nID]) VALUES ('tblEvents', 3)");
            // After a second tblNotes counter row holding 10 is added, tblNotes gets 3 and then
            // 10, and the tblEvents row gives 3 in between without moving them.
            Assert.Equal(3, IDGenerator.GetNextID("tblNotes", _ds));
            Assert.Equal(3, IDGenerator.GetNextID("tblEvents", _ds));
            Assert.Equal(10, IDGenerator.GetNextID("tblNotes", _ds));
        }

        [Fact]
        public void AFailedLookupHandsOutNoID()
        {
            var where = new SQLStatementBuilder();
            where.AddEqualCondition("tNone", "x");
            var genParams = new IDGeneratorParams { NewIDMechanism = IDGeneratorParams.cenNewIDMechanism.cenGetNewID_FromTable, IDsTableName = "tblNextID", IDsFieldName = "nID", IDsFilterWhere = where };
            // With the counter lookup filtered on tNone = 'x', the call must throw instead of
            // returning an ID.
            Assert.ThrowsAny<Exception>(() => IDGenerator.GetNextID(genParams, _ds));
        }

        [Fact]
        public void CustomQueriesCountInTblNextObjectID()
        {
            Assert.Equal(1, IDGenerator.GetNextID("tblSystemCustomQueries", _ds));
            Assert.Equal(2, IDGenerator.GetNextID("tblSystemCustomQueries", _ds));
            // The stored value is the next ID to hand out, so after 1 and 2 it holds 3.
            Assert.Equal(3, _ds.ExecuteScalar("SELECT [nNewQueryID] FROM [tblNextObjectID]"));
        }

        [Fact]
        public void AnEmptyCounterTableStartsAtOne()
        {
            _ds.ExecuteNonQuery("DELETE FROM [tblNextObjectID]");
            // With the tblNextObjectID row deleted, counting still starts at 1.
            Assert.Equal(1, IDGenerator.GetNextID("tblSystemCustomQueries", _ds));
            Assert.Equal(2, IDGenerator.GetNextID("tblSystemCustomQueries", _ds));
        }

        [Fact]
        public void NextMaxIsOnePastTheLargestUnderTheFilter()
        {
            var where = new SQLStatementBuilder();
            where.AddEqualCondition("nKind", 2);
            var genParams = new IDGeneratorParams
            {
                NewIDMechanism = IDGeneratorParams.cenNewIDMechanism.cenGetNewID_NextMax, IDsTableName = "tblEvents", IDsFieldName = "nID", IDsFilterWhere = where
            };
            // Only the kind 2 row, nID 41, passes the filter, so the result is 41 + 1 = 42.
            // Unfiltered it is 12000 + 1, an empty table gives 1 and cenGetNewID_None gives 0.
            Assert.Equal(42, IDGenerator.GetNextID(genParams, _ds));
            genParams.IDsFilterWhere = new SQLStatementBuilder();
            Assert.Equal(12001, IDGenerator.GetNextID(genParams, _ds));
            genParams.IDsTableName = "tblNotes";
            Assert.Equal(1, IDGenerator.GetNextID(genParams, _ds));
            genParams.NewIDMechanism = IDGeneratorParams.cenNewIDMechanism.cenGetNewID_None;
            Assert.Equal(0, IDGenerator.GetNextID(genParams, _ds));
        }
    }
}
