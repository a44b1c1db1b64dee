/*
 * Wraps a database failure: its message is the inner exception's message, followed by separator
 * text and the SQL when a statement is given.
 */
using System;

namespace Talnelio.Common.Db
{
    public class DbBoundaryException : TalnelioException
    {
        public DbBoundaryException(string sqlStatement, Exception exception)
            : base(exception.Message +
                   (sqlStatement != null
                        ? df.bxy(105536) +
                          sqlStatement
                        : ""), exception)
        {
        }
    }
}
