/*
 * A list of info stores that can render its entries' types as one semicolon-separated string, and
 * that treats an entry as present when any stored entry has the same Type.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Text;

#endregion

namespace ClassInterfaces
{
    [Serializable]
    public class InfoStoreDataDataCollection : List<InfoStoreDataData>
    {
        public override string ToString()
        {
            // An empty list returns early; otherwise the trim below would call Substring with a
            // negative length.
            if (Count == 0)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            foreach (InfoStoreDataData isd in this)
            {
                sb.Append(string.Concat(isd.Type, "; "));
            }
            string t = sb.ToString();
            // This drops the trailing "; ". For example, types X and Y build "X; Y; ", which
            // returns "X; Y".
            t = t.Substring(0, t.Length - 2);

            return t;
        }
        /// <summary>
        /// This hides List.Contains rather than overriding it, so a call through a
        /// List&lt;InfoStoreDataData&gt; reference skips the Type match. A null argument throws
        /// here whenever the list is non-empty.
        /// </summary>
        public bool Contains(InfoStoreDataData infoStoreData)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Type == infoStoreData.Type)
                    return true;
            }

            return base.Contains(infoStoreData);
        }
    }
}
