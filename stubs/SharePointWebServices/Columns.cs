// Stand-in for a SharePoint 2003 server's Lists web service: UpdateList with updateFields alone, which gives
// each sent Field's list field of its Name the sent display name and type (a read-only field refuses).
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;

namespace SharePointWebServices
{
    public partial class SharePointSoapServer
    {
        string RespondColumns(string serviceName, XmlElement call, XmlElement web)
        {
            if (serviceName + "/" + call.LocalName != "_vti_bin/lists.asmx/UpdateList" || call.SelectSingleNode("*[local-name()='updateFields']//*[local-name()='Method']") == null ||
                call.SelectSingleNode("*[local-name()='newFields' or local-name()='deleteFields' or local-name()='listProperties']/*") != null)
                return null;
            XmlElement list = FindList(web, Arg(call, "listName"));
            var results = new StringBuilder();
            foreach (XmlElement method in call.SelectNodes("*[local-name()='updateFields']//*[local-name()='Method']"))
            {
                var sent = (XmlElement)method.SelectSingleNode("*[local-name()='Field']");
                XmlElement field = list["Fields"].SelectNodes("Field").Cast<XmlElement>().FirstOrDefault(f => f.GetAttribute("Name") == sent.GetAttribute("Name"));
                if (field == null || field.GetAttribute("ReadOnly") == "TRUE")
                {
                    results.Append("<Method ID=\"" + method.GetAttribute("ID") + "\"><ErrorCode>0x81020014</ErrorCode><ErrorText>The field " + SecurityElement.Escape(sent.GetAttribute("Name")) + " can't be changed.</ErrorText></Method>");
                    continue;
                }
                foreach (string attribute in new[] { "DisplayName", "Type" })
                    if (sent.GetAttribute(attribute).Length > 0)
                        field.SetAttribute(attribute, sent.GetAttribute(attribute));
                results.Append("<Method ID=\"" + method.GetAttribute("ID") + "\"><ErrorCode>0x00000000</ErrorCode>" + field.OuterXml + "</Method>");
            }
            Save();
            return Wrap(call, "<Results><UpdateFields>" + results + "</UpdateFields>" + ListElement(web, list, false).Replace("<List ", "<ListProperties ") + "</Results>");
        }
    }
}
