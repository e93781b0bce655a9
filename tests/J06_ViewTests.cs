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
            ds.ExecuteNonQuery("INSERT [tblNextID] ([tName], [nID]) VALUES ('a', 1); INSERT [tblNextID] ([tName], [nID]) VALUES ('b', 2)");
            var views = new SQLViewMgr(ds);
            Assert.False(views.ExistsInDB("vCounters"));

            views.Create("vCounters", "SELECT [tName] FROM [tblNextID] WHERE [nID] = 1");
            Assert.True(views.ExistsInDB("vCounters"));
            Assert.Equal("a", ds.ExecuteScalar("SELECT * FROM [vCounters]"));

            views.Create("vCounters", "SELECT [tName] FROM [tblNextID] WHERE [nID] = 2");
            Assert.Equal("a", ds.ExecuteScalar("SELECT * FROM [dbo].[vCounters]"));

            views.ReCreate("vCounters", "SELECT [tName] FROM [tblNextID] WHERE [nID] = 2");
            Assert.Equal("b", ds.ExecuteScalar("SELECT * FROM [vCounters]"));

            views.Delete("vCounters");
            Assert.False(views.ExistsInDB("vCounters"));
            views.Delete("vCounters");
            Assert.False(ds.GetTable("vCounters").Exists());
        }
    }
}
