/*
 * Carries the stored data of a custom web template as a data contract: description, file name,
 * numeric ids, locale, name and title.
 */
using System.Runtime.Serialization;

namespace Talnelio.Common.SPS2007Handler
{
    [DataContract]
    public class SPPersistedCustomWebTemplateData
    {
        [DataMember]
        public virtual string Description { get; set; }
        [DataMember]
        public virtual string FileName { get; set; }
        [DataMember]
        public virtual int GlobalId { get; set; }
        /// <summary>
        /// Unsigned, so a locale id cannot be negative.
        /// </summary>
        [DataMember]
        public virtual uint LocaleId { get; set; }
        [DataMember]
        public virtual string Name { get; set; }
        [DataMember]
        public virtual int TemplateId { get; set; }
        [DataMember]
        public virtual string Title { get; set; }
    }
}
