/*
 * Base for simple expressions with an optional alias; without one, Alias falls back to the
 * expression's own text.
 */
namespace Talnelio.Common.Db.SqlOM
{
    public class SqlSimpleExpression : SqlExpression
    {
        protected string _alias;
        protected bool _isAssignable;

        public string Alias
        {
            get { return (_alias != null) ? _alias : ToString(); }
            set { _alias = value; }
        }

        public bool IsAssignable { get { return _isAssignable; } }
    }
}
