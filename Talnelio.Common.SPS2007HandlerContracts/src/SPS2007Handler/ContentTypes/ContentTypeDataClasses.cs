/*
 * Defines the WCF message contracts for creating content types at a URL and for reading the
 * content types of a site or a list, along with the serializable content type data they carry.
 * Request inputs travel as SOAP headers, and response results travel in the message body in a
 * fixed order. RenameContentType gives a content type a numbered name that is not a key of the
 * target dictionary and not already a value in the caller's rename map. It then patches the root
 * Name attribute in SchemaXml and records the old-to-new pair in that map, so repeated calls that
 * share the map never hand out the same new name twice.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System;
using System.Xml;

namespace Talnelio.Common.SPS2007Handler.ContentTypes
{
    #region RequestFabric

    /// <summary>
    /// MustUnderstand on each header makes a receiver that does not process that header fault the
    /// message instead of ignoring it.
    /// </summary>
    [MessageContract]
    public class CreateContentTypesRequest
    {
        [MessageHeader(MustUnderstand = true)]
        public string Url;

        [MessageHeader(MustUnderstand = true)]
        public List<SPContentTypeData> ContentTypes;
    }

    [MessageContract]
    public class GetListContentTypesRequest
    {
        [MessageHeader(MustUnderstand = true)]
        public string Url;

        [MessageHeader(MustUnderstand = true)]
        public Guid ListId;
    }

    [MessageContract]
    public class GetSiteContentTypesRequest
    {
        [MessageHeader(MustUnderstand = true)]
        public string Url;
    }
    #endregion

    #region Response

    [MessageContract]
    public class CreateContentTypesResponse
    {
        [MessageBodyMember(Order = 1)]
        public List<SPContentTypeData> ContentTypes;

        [MessageBodyMember(Order = 3)]
        public Dictionary<string, string> FailedContentTypes;

        /// <summary>
        /// Body members are serialized by their Order value, not by declaration order: ContentTypes
        /// first, then ContentTypesMap, then FailedContentTypes.
        /// </summary>
        [MessageBodyMember(Order = 2)]
        public Dictionary<string, string> ContentTypesMap;
    }

        [MessageContract]
        public class GetContentTypesResponse
        {
            [MessageBodyMember(Order = 1)]
            public List<SPContentTypeData> ContentTypes;

             [MessageBodyMember(Order = 2)]
            public List<string> ContentTypeOrder;
        }
        #endregion

        [Serializable, DataContract]
        public class SPContentTypeData : ICloneable
        {
            [DataMember]
            public string Name { get; set; }

            [DataMember]
            public string ParentContentTypeId { get; set; }

            [DataMember]
            public List<SPFieldData> Fields { get; set; }

            [DataMember]
            public string Description { get; set; }

            [DataMember]
            public string DisplayFormTemplateName { get; set; }

            [DataMember]
            public string DisplayFormUrl { get; set; }

            [DataMember]
            public string DocumentTemplate { get; set; }

            [DataMember]
            public string DocumentTemplateUrl { get; set; }

            [DataMember]
            public string EditFormTemplateName { get; set; }

            [DataMember]
            public string EditFormUrl { get; set; }

            [DataMember]
            public string Group { get; set; }

            [DataMember]
            public string Id { get; set; }

            [DataMember]
            public string NewDocumentControl { get; set; }

            [DataMember]
            public string NewFormTemplateName { get; set; }

            [DataMember]
            public string NewFormUrl { get; set; }

            [DataMember]
            public bool ReadOnly { get; set; }

            [DataMember]
            public bool RequireClientRenderingOnNew { get; set; }

            [DataMember]
            public string SchemaXml { get; set; }

            [DataMember]
            public string Scope { get; set; }

            [DataMember]
            public bool Sealed { get; set; }

            [DataMember]
            public int Version { get; set; }

            public SPContentTypeData()
            {
                // Fields starts as an empty list so callers can add to it without a null check.
                // The data contract serializer does not run this constructor, so a deserialized
                // instance gets Fields only from the message.
                Fields = new List<SPFieldData>();
            }

            #region ICloneable Members

            /// <summary>
            /// MemberwiseClone copies references, so the clone and the original share the same
            /// Fields list object.
            /// </summary>
            public object Clone()
            {
                // Clones only the value members of the target
                return MemberwiseClone();
            }

            #endregion

            /// <summary>
            /// Renames the passed instance in place and returns that same instance, or returns null
            /// if any step throws, such as a null or malformed SchemaXml.
            /// </summary>
            public static SPContentTypeData RenameContentType(SPContentTypeData contentTypeData, IDictionary<string, SPContentTypeData> targetCTsDict, ref Dictionary<string, string> renamedCT)
            {
                 int typeName = 0;

                try
                {
                    var ctNode = new XmlDocument();
                    ctNode.LoadXml(contentTypeData.SchemaXml);

                    string tmpCTName = contentTypeData.Name;
                    // Starting at true forces at least one pass, so the name always gets a numeric
                    // suffix, even when the original name is free.
                    bool ctExist = true;
                    // Example: Name "Doc", targetCTsDict holds "Doc1", and no renamed value
                    // matches. Pass 1 yields "Doc1", which is still in the target, so the loop
                    // continues. Pass 2 yields "Doc2", which is free, so the loop ends. Each
                    // suffix is appended to the saved original name, so suffixes never pile up.
                    while ((ctExist || targetCTsDict.ContainsKey(contentTypeData.Name)))
                    {
                        typeName++;

                        contentTypeData.Name = tmpCTName + typeName;

                        ctExist = renamedCT.ContainsValue(contentTypeData.Name);
                    }

                    // Only the root element's Name attribute is rewritten. A schema without that
                    // attribute keeps its old name in the XML even though Name changes.
                    if (ctNode.DocumentElement != null && ctNode.DocumentElement.Attributes["Name"] != null)
                    {
                        ctNode.DocumentElement.Attributes["Name"].Value = contentTypeData.Name;
                    }

                    contentTypeData.SchemaXml = ctNode.InnerXml;

                    // Add throws if the original name is already a key, and the catch then returns
                    // null even though Name and SchemaXml have already been changed.
                    renamedCT.Add(tmpCTName, contentTypeData.Name);
                }
                catch
                {
                    return null;
                }
                return contentTypeData;
            }
        }
}
