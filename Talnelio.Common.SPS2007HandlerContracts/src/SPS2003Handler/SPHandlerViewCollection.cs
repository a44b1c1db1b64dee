/*
 * A list of SPHandlerView objects adding ContainsSimilar, which is true when any member's Title
 * equals the given view's Title ignoring case; Id and fields are not compared.
 */
using System.Collections.Generic;

namespace Talnelio.Common.SPS2003Handler
{
    public class SPHandlerViewCollection : List<SPHandlerView>
    {
        public SPHandlerViewCollection()
        { }

        public SPHandlerViewCollection(int capacity)
            : base(capacity)
        { }

        public bool ContainsSimilar(SPHandlerView view)
        {
            foreach (var v in this)
            {
                if (string.Compare(v.Title, view.Title, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
