// Handler for the "SqlCe" back end. SQL Server Compact is a Windows-only engine that does not load
// under Mono on Linux (x86 or Arm), so this back end keeps its data in an SQLite file of its own
// (Redirector.sdf in the database folder) through the SQLite handler.
namespace Talnelio.Common.LinkResolver.DBHandlers
{
    public class SqlCeHandler : SQLiteHandler
    {
        public SqlCeHandler()
            : base("Redirector.sdf")
        {
        }
    }
}
