/*
 * Builds a fresh lookup from content type ID strings to short names on each call.
 */
using System.Collections.Generic;

namespace Talnelio.DE2.BusinessLogic
{
    public static class DefaultContentTypes
    {
        /// <summary>
        /// Each call allocates a new dictionary, so a caller may change its copy without affecting
        /// others. Keys use the default case-sensitive comparer and are spelled with mixed hex
        /// letter case, so "0x0120D520" is found but "0x0120d520" is not. Lookup is by exact key
        /// only: an ID such as "0x0101009999" finds nothing, even though "0x0101" is a key.
        /// Dictionary.Add throws on a repeated key, so every key added here must stay unique for
        /// the method to return.
        /// </summary>
        public static Dictionary<string, string> GetAllDefaultContentTypes()
        {
            var dict = new Dictionary<string, string>();
            dict.Add("0x010802", "AdminTask");
            dict.Add("0x0104", "Announcement");
            dict.Add("0x010109", "BasicPage");
            dict.Add("0x0111", "BlogPost");
            dict.Add("0x0100807fbac5eb8a4653b8d24775195b5463", "CallTracking");
            dict.Add("0x0106", "Contact");
            dict.Add("0x0101", "Document");
            dict.Add("0x0120D520", "DocumentSet");
            dict.Add("0x010107", "DocumentWorkflowItem");
            dict.Add("0x010C", "DomainGroup");
            dict.Add("0x01010B", "DublinCoreName");
            dict.Add("0x0102", "Event");
            dict.Add("0x0116", "FarEastContact");
            dict.Add("0x0120", "Folder");
            dict.Add("0x01000f389e14c9ce4ce486270b9d4713a5d6", "GbwCirculationCTName");
            dict.Add("0x01007ce30dd1206047728bafd1c39a850120", "GbwOfficialNoticeCTName");
            dict.Add("0x0100F95DB3A97E8046b58C6A54FB31F2BD46", "HealthReport");
            dict.Add("0x01003A8AA7A4F53046158C5ABD98036A01D5", "HealthRuleDefinition");
            dict.Add("0x01009be2ab5291bf4c1a986910bd278e4f18", "Holiday");
            dict.Add("0x0103", "Issue");
            // "0x01" maps to "Item". Together with "0x" below, it is one of the two shortest keys.
            dict.Add("0x01", "Item");
            dict.Add("0x0105", "Link");
            dict.Add("0x01010A", "LinkToDocument");
            dict.Add("0x010105", "MasterPage");
            dict.Add("0x0107", "Message");
            dict.Add("0x010100629D00608F814dd6AC8A86903AEE72AA", "ODCDocument");
            dict.Add("0x010A", "Person");
            dict.Add("0x010102", "Picture");
            dict.Add("0x01004c9f4486fbf54864a7b0a33d02ad19b1", "Resource");
            dict.Add("0x0100ca13f2f8d61541b180952dfb25e3e8e4", "ResourceGroup");
            dict.Add("0x0102004f51efdea49c49668ef9c6744c8cf87d", "ResourceReservation");
            dict.Add("0x012001", "RootOfList");
            dict.Add("0x0102007dbdc1392eaf4ebbbf99e41d8922b264", "Schedule");
            dict.Add("0x01020072bb2a38f0db49c3a96cf4fa85529956", "ScheduleAndResourceReservation");
            dict.Add("0x010B", "SharePointGroup");
            dict.Add("0x012004", "SummaryTask");
            dict.Add("0x", "System");
            dict.Add("0x0108", "Task");
            dict.Add("0x0100c30dda8edb2e434ea22d793d9ee42058", "Timecard");
            dict.Add("0x010100B4CBD48E029A4ad8B62CB0E41868F2B0", "UDCDocument");
            dict.Add("0x010104", "UntypedDocument");
            dict.Add("0x01010901", "WebPartPage");
            dict.Add("0x0100a2ca87ff01b442ad93f37cd7dd0943eb", "WhatsNew");
            dict.Add("0x0100fbeee6f0c500489b99cda6bb16c398f7", "Whereabouts");
            dict.Add("0x010108", "WikiDocument");
            dict.Add("0x0109", "WorkflowHistory");
            dict.Add("0x010801", "WorkflowTask");
            dict.Add("0x010101", "XMLDocument");
            dict.Add("0x010100734778F2B7DF462491FC91844AE431CF", "XSLStyle");
            return dict;
        }
    }
}
