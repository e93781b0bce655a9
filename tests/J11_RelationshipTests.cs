/*
 * Tests the static VNSystemRelationshipObject helpers that add, find, update and delete rows of a
 * link table by one to five key columns. The constructor creates tblLinks with a single row (nA 1,
 * nB 2, nC 3, tC 'c', nD 4, tE 'e', nVal 99, tVal NULL) that each test matches against. The server
 * is disposed after each test.
 */
using System;
using Xunit;

namespace CyneZo.Tests
{
    public class J11_RelationshipTests : IDisposable
    {
        private readonly TestServer _server = new TestServer();
        private readonly VNDataStore _ds;
        private const string T = "tblLinks";

        public J11_RelationshipTests()
        {
            _ds = _server.Def();
            _ds.ExecuteNonQuery("CREATE TABLE [tblLinks] ([nA] INT NULL, [nB] INT NULL, [nC] INT NULL, [tC] NVARCHAR (20) NULL, [nD] INT NULL, " +
                "[tE] NVARCHAR (20) NULL, [tVal] NVARCHAR (20) NULL, [nVal] INT NULL); " +
                "INSERT [tblLinks] ([nA], [nB], [nC], [tC], [nD], [tE], [nVal]) VALUES (1, 2, 3, 'c', 4, 'e', 99)");
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void AddsFindsAndDeletesALink()
        {
            VNSystemRelationshipObject.Add(T, "nA", 5, "nB", 6, _ds);
            Assert.True(VNSystemRelationshipObject.ExistsInDB(T, "nA", 5, "nB", 6, _ds));
            // Delete removes only the row that matches both keys, so the seeded row with nA 1 and
            // nB 2 is still found.
            VNSystemRelationshipObject.Delete(T, "nA", 5, "nB", 6, _ds);
            Assert.False(VNSystemRelationshipObject.ExistsInDB(T, "nA", 5, "nB", 6, _ds));
            Assert.True(VNSystemRelationshipObject.ExistsInDB(T, "nA", 1, "nB", 2, _ds));
        }

        [Fact]
        public void EachExistsFormMatchesAllItsKeys()
        {
            int value;
            // Each overload must match every key it is given, and a single differing value, int or
            // text, makes it return false.
            Assert.True(VNSystemRelationshipObject.ExistsInDB(T, "nA", 1, _ds));
            Assert.False(VNSystemRelationshipObject.ExistsInDB(T, "nA", 7, _ds));
            Assert.True(VNSystemRelationshipObject.ExistsInDB(T, "nA", 1, "tC", "c", _ds));
            Assert.False(VNSystemRelationshipObject.ExistsInDB(T, "nA", 1, "tC", "x", _ds));
            Assert.True(VNSystemRelationshipObject.ExistsInDB(T, "nA", 1, "nB", 2, "tC", "c", _ds));
            Assert.False(VNSystemRelationshipObject.ExistsInDB(T, "nA", 1, "nB", 3, "tC", "c", _ds));
            Assert.True(VNSystemRelationshipObject.ExistsInDB(T, "nA", 1, "tC", "c", "tE", "e", _ds));
            Assert.False(VNSystemRelationshipObject.ExistsInDB(T, "nA", 1, "tC", "c", "tE", "x", _ds));
            Assert.True(VNSystemRelationshipObject.ExistsInDB(T, "nA", 1, "nB", 2, "nC", 3, "nD", 4, _ds));
            Assert.False(VNSystemRelationshipObject.ExistsInDB(T, "nA", 1, "nB", 2, "nC", 3, "nD", 5, _ds));
            // This form takes a bare column name after the keys, and it finds the row for tVal,
            // which is NULL there, but not for tE, which holds 'e'.
            Assert.True(VNSystemRelationshipObject.ExistsInDB(T, "nA", 1, "nB", 2, "nC", 3, "tVal", _ds));
            Assert.False(VNSystemRelationshipObject.ExistsInDB(T, "nA", 1, "nB", 2, "nC", 3, "tE", _ds));

            // The forms with an out parameter return the named column of the matched row, here 99
            // from nVal.
            Assert.True(VNSystemRelationshipObject.ExistsInDB(T, "nA", 1, "nB", 2, "nC", 3, _ds, "nVal", out value));
            Assert.Equal(99, value);
            Assert.True(VNSystemRelationshipObject.ExistsInDB(T, "nA", 1, "nB", 2, "nC", 3, _ds, "", out value));
            // An empty column name still matches but yields -5555, and -5555 is also what a failed
            // match leaves in value.
            Assert.Equal(-5555, value);
            Assert.False(VNSystemRelationshipObject.ExistsInDB(T, "nA", 1, "nB", 2, "nC", 4, _ds, "nVal", out value));
            Assert.True(VNSystemRelationshipObject.ExistsInDB(T, "nA", 1, "nB", 2, "tC", "c", "nD", 4, _ds, "nVal", out value));
            Assert.Equal(99, value);
            Assert.False(VNSystemRelationshipObject.ExistsInDB(T, "nA", 1, "nB", 2, "tC", "x", "nD", 4, _ds, "nVal", out value));
            Assert.True(VNSystemRelationshipObject.ExistsInDB(T, "nA", 1, "nB", 2, "tC", "c", "nD", 4, "tE", "e", _ds, "nVal", out value));
            Assert.False(VNSystemRelationshipObject.ExistsInDB(T, "nA", 1, "nB", 2, "tC", "c", "nD", 4, "tE", "x", _ds, "nVal", out value));
            Assert.Equal(-5555, value);
            // A table that does not exist gives false rather than an exception.
            Assert.False(VNSystemRelationshipObject.ExistsInDB("tblMissing", "nA", 1, _ds));
        }

        [Fact]
        public void AddOrUpdateInsertsThenUpdates()
        {
            // The first call inserts a row with the three keys and tVal. The second finds that row
            // by the same keys and updates tVal, so the table ends with the seed row plus one.
            Assert.True(VNSystemRelationshipObject.AddOrUpdate(T, "tVal", "first", "nA", 8, "nB", 9, "tC", "z", _ds));
            Assert.Equal("first", _ds.ExecuteScalar("SELECT [tVal] FROM [tblLinks] WHERE [nA] = 8"));
            Assert.True(VNSystemRelationshipObject.AddOrUpdate(T, "tVal", "second", "nA", 8, "nB", 9, "tC", "z", _ds));
            Assert.Equal("second", _ds.ExecuteScalar("SELECT [tVal] FROM [tblLinks] WHERE [nA] = 8"));
            Assert.Equal(2, _ds.ExecuteScalar("SELECT COUNT(*) FROM [tblLinks]"));
        }
    }
}
