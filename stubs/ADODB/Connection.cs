// Stand-in for ADODB.Connection (Windows COM), which is not to be had here: it carries the
// connection string that the data-store stand-ins hand on.
namespace ADODB
{
    public class Connection
    {
        public string ConnectionString { get; set; } = "";
    }
}
