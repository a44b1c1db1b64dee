/*
 * Removes duplicates from a sequence by comparing a key taken from each element instead of the
 * element itself. DistinctBy wraps the key selector in GeneralPropertyComparer and passes it to
 * Enumerable.Distinct, which calls GetHashCode and then Equals on the projected keys. Null keys
 * hash to zero and count as equal only to other null keys.
 */
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.Common.LinkResolver.DBHandlers.Extensions
{
    public static class LinqExtensions
    {
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> items, System.Func<T, TKey> property)
        {
            return items.Distinct(new GeneralPropertyComparer<T, TKey>(property));
        }
    }

    public class GeneralPropertyComparer<T, TKey> : IEqualityComparer<T>
    {
        private System.Func<T, TKey> Predicate { get; set; }

        public GeneralPropertyComparer(System.Func<T, TKey> expr)
        {
            Predicate = expr;
        }

        public bool Equals(T left, T right)
        {
            var leftProp = Predicate.Invoke(left);
            var rightProp = Predicate.Invoke(right);
            if (leftProp == null && rightProp == null)
                return true;
            // XOR is true when exactly one key is null, so a null key never equals a non-null one.
            // It also keeps the next line from calling Equals on null.
            if ((leftProp == null) ^ (rightProp == null))
                return false;
            return leftProp.Equals(rightProp);
        }

        public int GetHashCode(T obj)
        {
            TKey prop = Predicate.Invoke(obj);
            return (prop== null) ? 0 : prop.GetHashCode();
        }
    }
}
