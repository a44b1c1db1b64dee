/*
 * A security principal as sent to SharePoint callers.
 */
using System.Runtime.Serialization;

namespace Talnelio.O365ActiveDirectory.ServiceAndDataContract
{
    [DataContract]
    public class SpSecurityEntity
    {
        [DataMember]
        public string Email { get; set; }
        [DataMember]
        public string Sid { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        public bool IsGroup { get; set; }
        /// <summary>
        /// Computed and not a data member, so it is rebuilt on the receiving side. For example,
        /// "Sales" with Sid "S-1-5-21" gives "Sales &lt;S-1-5-21&gt;", and a null Sid gives "Sales
        /// &lt;&gt;".
        /// </summary>
        public string FullName
        {
            get { return DisplayName + " <" + Sid + ">"; }
        }
        [DataMember]
        public bool IsVisible { get; set; }
    }
}
