using System;
using System.Data;
using Xunit;
using Xunit.Abstractions;
namespace CyneZo.Tests
{
    public class Scratch
    {
        ITestOutputHelper _o; public Scratch(ITestOutputHelper o){_o=o;}
        [Fact]
        public void Smoke()
        {
            System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(Console.Out));
            using (var s = new TestServer())
            {
                var ds = s.Def();
                _o.WriteLine(string.Join(",", ds.DataTables()));
                _o.WriteLine("collation " + ds.Collation());
                var t = ds.GetTable("tblDtsFields");
                _o.WriteLine("exists " + t.Exists() + " cols " + t.GetColumnCount() + " size " + t.GetColumnSize("tWhere") + "/" + t.GetColumnSize("tName"));
                _o.WriteLine("idx " + t.IndexExists("PK_tblDtsFields") + " type " + t.GetTableType());
                _o.WriteLine("next " + IDGenerator.GetNextID("tblSystemCustomQueries", ds) + IDGenerator.GetNextID("tblSystemCustomQueries", ds));
                _o.WriteLine(ds.LastErrorMessage);
            }
        }
    }
}
