/*
 * Lets a dictionary enumerator whose values are sequences be read as keys with their values. Each
 * member forwards to the wrapped enumerator, so MoveNext must return true before Key, Values,
 * Entry or Current are read.
 */
namespace Talnelio.Common.Collection
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using df = GooglCC.ii;

    internal class DictionaryMultiMapEnumerator : IMultiMapEnumerator, System.Collections.IEnumerator
    {
        private readonly IDictionaryEnumerator _enumerator;

        public DictionaryMultiMapEnumerator(IDictionaryEnumerator enumerator)
        {
            if (enumerator == null)
            {
                throw new ArgumentNullException(df.bxy(103783));
            }
            this._enumerator = enumerator;
        }

        public MultiMapEntry Entry
        {
            get
            {
                // A new MultiMapEntry is built on each read. A value that is not IEnumerable
                // throws InvalidCastException, and a null value passes the cast but then makes the
                // MultiMapEntry constructor throw, whereas Values simply returns that null.
                return new MultiMapEntry(this._enumerator.Key, (IEnumerable) this._enumerator.Value);
            }
        }

        public object Key
        {
            get
            {
                return this._enumerator.Key;
            }
        }

        public IEnumerable Values
        {
            get
            {
                return (IEnumerable) this._enumerator.Value;
            }
        }

        public void Reset()
        {
            this._enumerator.Reset();
        }

        public object Current
        {
            get
            {
                return this._enumerator.Current;
            }
        }

        public bool MoveNext()
        {
            return this._enumerator.MoveNext();
        }
    }
}
