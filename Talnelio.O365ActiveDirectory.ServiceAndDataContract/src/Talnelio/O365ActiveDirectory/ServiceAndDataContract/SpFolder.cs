/*
 * A folder in the SharePoint tree that can find the list it belongs to.
 */
using System.Runtime.Serialization;

namespace Talnelio.O365ActiveDirectory.ServiceAndDataContract
{
    [DataContract]
    public class SpFolder : SpItem
    {
        /// <summary>
        /// Precondition: a list must sit somewhere above the folder. If the Parent chain reaches
        /// null first, parent.Parent throws NullReferenceException.
        /// </summary>
        public SpItem GetParentList()
        {
            SpItem parent = Parent;
            while (!(parent is SpList))
            {
                parent = parent.Parent;
            }
            return parent;
        }
    }
}
