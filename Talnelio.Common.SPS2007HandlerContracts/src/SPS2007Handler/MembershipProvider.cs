using System;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Membership provider wondow information.
    /// </summary>
    [Serializable, System.Runtime.Serialization.DataContract]
    public class MembershipProvider
    {
        /// <summary>
        /// Gets or sets a value for Name.
        /// </summary>
        /// <value>The name.</value>
        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value for web application.
        /// </summary>
        /// <value>The web application.</value>
        [System.Runtime.Serialization.DataMember]
        public string WebApplication { get; set; }

        /// <summary>
        /// Gets or sets a value for web application id.
        /// </summary>
        /// <value>The web application id.</value>
        [System.Runtime.Serialization.DataMember]
        public Guid WebApplicationId { get; set; }
    }
}
