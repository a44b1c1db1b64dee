/*
 * Abstract base for SQL conditions: each subclass reports through IsEmpty whether it contributes
 * anything, and any condition carries the public Not flag that callers can set.
 */
namespace Talnelio.Common.Db.SqlOM
{
    public abstract class SqlCondition
    {
        public bool Not;

        // ******************************************* constructors *********************
        // ******************************************************************************
        protected SqlCondition() { }
        // ******************************************* constructors *********************
        // ********************************************************** properties ********
        // ******************************************************************************
        public abstract bool IsEmpty { get; }
        // ********************************************************** properties ********
    }
}
