// Stand-in for SharePoint Portal Server 2003's Area web service (_vti_bin/AreaService.asmx at the portal's
// root): GetHomeAreaID, GetSubAreas, GetAreaData, SetAreaData (title, description), CreateArea, DeleteArea.
// A portal's areas are webs kept in _site.xml with an AreaTemplate: its home area is the top web of a site
// collection made by AddArea, an area's sub-areas are the webs below it, and an area's id is its web's. A new
// area is a web named from the area's name below its parent (its lists as a web of the template has none);
// deleting an area deletes its web, the webs below it and their documents.
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml;

namespace SharePointWebServices
{
    public partial class SharePointSoapServer
    {
        const string AreaServiceNs = "http://microsoft.com/webservices/SharePointPortalServer/AreaService/";

        /// <summary>Keeps a web under its full url as a portal area (the home area of a portal when it is a site collection's top web).</summary>
        public void AddArea(string url, string title, string description)
        {
            AddWeb(url, title, description);
            lock (_content)
            {
                FindWeb(RelativePath(url)).SetAttribute("AreaTemplate", "SPSTOPIC#0");
                Save();
            }
        }

        string RespondAreas(string serviceName, XmlElement call, XmlElement web)
        {
            if (!serviceName.Equals("_vti_bin/areaservice.asmx", StringComparison.OrdinalIgnoreCase))
                return RespondColumns(serviceName, call, web);
            XmlElement home = SiteCollection(web);
            if (!home.HasAttribute("AreaTemplate"))
                throw new InvalidOperationException("There is no portal at " + WebUrl(web));
            switch (call.LocalName)
            {
                case "GetHomeAreaID":
                    return AreaAnswer(call, AreaId(home));
                case "GetSubAreas":
                    return AreaAnswer(call, string.Concat(SubWebs(FindArea(home, Arg(call, "parentID"))).Where(w => w.HasAttribute("AreaTemplate")).Select(w => "<guid>" + AreaId(w) + "</guid>")));
                case "GetAreaData":
                    XmlElement area = FindArea(home, Arg(call, "areaID"));
                    XmlElement parent = area == home ? null : FindWeb(ParentPath(area.GetAttribute("Url")));
                    return AreaAnswer(call, "<AreaID>" + AreaId(area) + "</AreaID><ParentID>" + (parent == null ? Guid.Empty.ToString() : AreaId(parent)) + "</ParentID><Title>" +
                        SecurityElement.Escape(area.GetAttribute("Title")) + "</Title><Description>" + SecurityElement.Escape(area.GetAttribute("Description")) + "</Description><WebUrl>" +
                        SecurityElement.Escape(WebUrl(area)) + "</WebUrl><AreaTemplate>" + area.GetAttribute("AreaTemplate") + "</AreaTemplate>");
                case "SetAreaData":
                    XmlElement changed = FindArea(home, Arg(call, "areaID"));
                    XmlElement data = call["areaData", call.NamespaceURI];
                    changed.SetAttribute("Title", data["Title", call.NamespaceURI].InnerText);
                    changed.SetAttribute("Description", data["Description", call.NamespaceURI] == null ? "" : data["Description", call.NamespaceURI].InnerText);
                    return Saved(call);
                case "CreateArea":
                    XmlElement parentArea = FindArea(home, Arg(call, "parentID"));
                    string name = Arg(call, "name");
                    string path = (parentArea.GetAttribute("Url") + "/" + new string(name.Where(char.IsLetterOrDigit).ToArray())).Trim('/');
                    if (name.Trim().Length == 0 || FindWeb(path) != null)
                        throw new InvalidOperationException("An area named " + name + " already exists or the name is empty.");
                    AddArea(Url + path, name, "");
                    FindWeb(path).SetAttribute("AreaTemplate", Arg(call, "template"));
                    return AreaAnswer(call, AreaId(FindWeb(path)));
                case "DeleteArea":
                    XmlElement deleted = FindArea(home, Arg(call, "areaID"));
                    if (deleted == home)
                        throw new InvalidOperationException("The home area can't be deleted.");
                    string prefix = deleted.GetAttribute("Url");
                    foreach (XmlElement below in _content.DocumentElement.SelectNodes("Web").Cast<XmlElement>()
                        .Where(w => w.GetAttribute("Url") == prefix || w.GetAttribute("Url").StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase)).ToList())
                        _content.DocumentElement.RemoveChild(below);
                    string local = Path.Combine(Folder, Path.Combine(prefix.Split('/')));
                    if (Directory.Exists(local))
                        Directory.Delete(local, true);
                    return Saved(call);
                default:
                    throw new InvalidOperationException("Web method " + call.LocalName + " of " + serviceName + " is not served.");
            }
        }

        static string AreaId(XmlElement web)
        {
            return new Guid(web.GetAttribute("Id")).ToString();
        }

        /// <summary>The area of the portal (the home area or a web below it) of that id.</summary>
        XmlElement FindArea(XmlElement home, string id)
        {
            Guid areaId = new Guid(id);
            XmlElement area = _content.DocumentElement.SelectNodes("Web").Cast<XmlElement>().FirstOrDefault(w => w.HasAttribute("AreaTemplate") && new Guid(w.GetAttribute("Id")) == areaId && SiteCollection(w) == home);
            if (area == null)
                throw new InvalidOperationException("The area " + id + " does not exist.");
            return area;
        }

        static string AreaAnswer(XmlElement call, string result)
        {
            return "<" + call.LocalName + "Response xmlns=\"" + AreaServiceNs + "\"><" + call.LocalName + "Result>" + result + "</" + call.LocalName + "Result></" + call.LocalName + "Response>";
        }
    }
}
