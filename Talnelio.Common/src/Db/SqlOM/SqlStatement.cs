/*
 * Abstract base for the state that every statement shares: a target table, a condition, and a
 * Hashtable of command parameters that subclasses can fill while rendering.
 */
using System.Collections;

namespace Talnelio.Common.Db.SqlOM
{
    /// <summary>
    /// Any complete SQL sentence, i.e. 'SQLxStatement' family of classes
    /// </summary>
    public abstract class SqlStatement
    {
        protected SqlTable _table;
        protected SqlCondition _condition;
        protected Hashtable _cmdParameters;

        // ************************************************* constructors *****************
        // ********************************************************************************
        protected SqlStatement()
            : this(null, null)
        {
        }

        protected SqlStatement(SqlTable table)
            : this(table, null)
        {
        }

        /// <summary>
        /// Every constructor ends here, so _cmdParameters always starts as a new empty table, while
        /// the table and the condition may both be null.
        /// </summary>
        protected SqlStatement(SqlTable table, SqlCondition condition)
        {
            _table = table;
            _cmdParameters = new Hashtable();
            _condition = condition;
        }
        // ************************************************* constructors *****************

        // ********************************************************** properties **********
        // ********************************************************************************
        public virtual SqlTable Table { get { return _table; } set { _table = value; } }
        /// <summary>
        /// Table and Condition are virtual and settable, so a subclass or a caller can replace them
        /// after construction.
        /// </summary>
        public virtual SqlCondition Condition { get { return _condition; } set { _condition = value; } }
        public Hashtable CmdParameters { get { return _cmdParameters; } }
        // ********************************************************** properties **********
    }
}
