/*
 * Abstract base for the table references held in statements; it has no state.
 */
using System.Data.Common;

namespace Talnelio.Common.Db.SqlOM
{
    public abstract class SqlTable
    {
        protected SqlTable() { }
    }
}
