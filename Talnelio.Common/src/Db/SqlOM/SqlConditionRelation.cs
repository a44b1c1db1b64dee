/*
 * Logical connectives for combining SQL conditions: AND, OR and AND NOT.
 */
namespace Talnelio.Common.Db.SqlOM
{
    public enum SqlConditionRelation
    {
        AND,
        OR,
        ANDNOT
    }
}
