/*
 * Logging contract with three severities. Each takes a composite format string with arguments, and
 * each has an overload that also carries an exception.
 */
using System;

namespace Talnelio.Common.SPOMigration.DataStore
{
    public interface ITalnelioLogger
    {
        #region Public Methods And Operators

        void Information(string messageFormat, params object[] args);
        void Information(Exception ex, string messageFormat, params object[] args);
        void Warning(string messageFormat, params object[] args);
        void Warning(Exception ex, string messageFormat, params object[] args);
        void Error(string messageFormat, params object[] args);
        void Error(Exception ex, string messageFormat, params object[] args);

        #endregion
    }
}
