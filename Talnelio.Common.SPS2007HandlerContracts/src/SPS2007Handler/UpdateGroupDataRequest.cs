/*
 * Carries a request to change a group's name, description and owner as a data contract; the
 * constructor fills the id, name and description, and the site and owner fields are set
 * afterwards.
 */
using System;
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
    [DataContract]
    public class UpdateGroupDataRequest
    {
        public UpdateGroupDataRequest(int groupId, string newName, string newDescription)
        {
            this.GroupId        = groupId;
            this.NewName        = newName;
            this.NewDesciption  = newDescription;
        }

        [DataMember]
        public String SiteUrl { get; set; }
        [DataMember]
        public int GroupId { get; set; }
        [DataMember]
        public string NewName { get; set; }
        /// <summary>
        /// The member name, spelling included, is its serialized element name, so renaming it
        /// changes the contract for both sides.
        /// </summary>
        [DataMember]
        public string NewDesciption { get; set; }
        [DataMember]
        public string OwnerType { get; set; }
        [DataMember]
        public int NewOwnerId { get; set; }
        [DataMember]
        public string NewOwnerLoginName { get; set; }
    }
}
