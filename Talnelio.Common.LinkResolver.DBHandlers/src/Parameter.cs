/*
 * Immutable holder that pairs a database column name with a query parameter name, its value and
 * its DbType, all fixed at construction. The constructor takes the column name before the
 * parameter name.
 */
using System.Data;

namespace Talnelio.Common.LinkResolver.DBHandlers
{
    public class Parameter
    {
        private readonly string _paraName;
        private readonly string _dbColName;
        private readonly object _value;
        private readonly DbType _type;

        public Parameter(string dbColName, string paraName, object value, DbType type)
        {
            this._dbColName = dbColName;
            this._paraName = paraName;
            this._value = value;
            this._type = type;
        }

        public string DbColumnName { get { return _dbColName; } }
        public string ParameterName { get { return _paraName; } }
        public object Value { get { return _value; } }
        public DbType Type { get { return _type; } }
    }
}
