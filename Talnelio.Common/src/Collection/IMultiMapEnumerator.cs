/*
 * Exposes the current multimap position three ways: as the whole entry, as its key, and as its
 * values.
 */
namespace Talnelio.Common.Collection
{
    using System.Collections;

    public interface IMultiMapEnumerator
    {
        MultiMapEntry Entry { get; }

        object Key { get; }

        IEnumerable Values { get; }
    }
}
