/*
 * Declares two connection getters, one plain and one read-only by name.
 */
using System.Data;

namespace Talnelio.Common.LinkResolver.DBHandlers.Services
{
    public interface IDataAccess
    {
        IDbConnection GetConnection();
        IDbConnection GetReadOnlyConnection();
    }
}
