/*
 * Holds one key paired with the sequence of its values and keeps both non-null: the constructor
 * and both setters throw ArgumentNullException for a null argument.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Talnelio.Common.Collection
{
    /// <summary>
    /// As a struct, default(MultiMapEntry) bypasses the constructor and has a null Key and null
    /// Values, and an assigned copy shares the same Values sequence object rather than copying it.
    /// </summary>
    public struct MultiMapEntry
    {
        private object _key;
        private IEnumerable _values;

        public MultiMapEntry(object key, IEnumerable values)
        {
            if (key == null)
            {
                throw new ArgumentNullException(df.bxy(37626));
            }
            if (values == null)
            {
                throw new ArgumentNullException(df.bxy(104270));
            }
            this._key = key;
            this._values = values;
        }

        public object Key
        {
            get
            {
                return this._key;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(df.bxy(37606));
                }
                this._key = value;
            }
        }

        public IEnumerable Values
        {
            get
            {
                return this._values;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(df.bxy(37606));
                }
                this._values = value;
            }
        }
    }
}
