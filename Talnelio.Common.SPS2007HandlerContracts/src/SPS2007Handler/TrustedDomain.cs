using System;

namespace Talnelio.Common.SPS2007Handler
{
    /// <summary>
    /// Represents a trusted domain in a Windows 2003 domain.
    /// </summary>
    [Serializable, System.Runtime.Serialization.DataContract]
    public class TrustedDomain
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TrustedDomain"/> class.
        /// </summary>
        /// <param name="domainName">Name of the domain.</param>
        /// <param name="trustType">Type of the trust.</param>
        /// <param name="status">The status.</param>
        /// <param name="passwordRequiredForAccess">if set to <c>true</c> [password required for access].</param>
        /// <param name="isCached">if set to <c>true</c> [is cached]. </param>
        public TrustedDomain(string domainName, string trustType, TrustStatus status, bool passwordRequiredForAccess, bool isCached)
        {
            // A data contract serializer does not run this constructor, so a deserialized instance
            // gets only the members sent on the wire.
            Name = domainName;
            // Message is not set here, so a new instance carries a null message until it is
            // assigned.
            TrustType = trustType;
            Status = status;
            PasswordRequiredForAccess = passwordRequiredForAccess;
            IsCached = isCached;
        }

        /// <summary>
        /// Gets a value for Name.
        /// </summary>
        /// <value>The name.</value>
        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets a value for TrustType.
        /// </summary>
        /// <value>The type of the trust.</value>
        [System.Runtime.Serialization.DataMember]
        public string TrustType { get; set; }

        /// <summary>
        /// Gets or sets a value for Message.
        /// </summary>
        /// <value>The message.</value>
        [System.Runtime.Serialization.DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets a value for PasswordRequiredForAccess.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool PasswordRequiredForAccess { get; set; }

        /// <summary>
        /// Gets or sets a value for Status.
        /// </summary>
        /// <value>
        /// TrustStatus <see cref="TrustStatus"/>.
        /// </value>
        [System.Runtime.Serialization.DataMember]
        public TrustStatus Status { get; set; }

        /// <summary>
        /// Gets or sets a value for isCached.
        /// </summary>
        /// <value><c>true</c> if this instance is cached; otherwise, <c>false</c>.</value>
        [System.Runtime.Serialization.DataMember]
        public bool IsCached { get; set; }
    }
}
