// Stand-in for SharePoint Server's page and control classes (Microsoft.SharePoint.WebControls,
// Microsoft.SharePoint.WebPartPages) that the SIS solution's application pages and user controls use:
// the layouts and web part page bases, the input form controls, encoded literals, the long operation
// and the admin page's link sections. The controls are ASP.NET's own (System.Web, part of Mono).
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>The base of the pages under _layouts: they run on the site and web of the request.</summary>
    public class LayoutsPageBase : Page
    {
        /// <summary>Whether only site collection administrators may open the page.</summary>
        protected virtual bool RequireSiteAdministrator
        {
            get { return false; }
        }

        /// <summary>The address of the current request (path and query), for "Source" parameters.</summary>
        protected string CurrentRequestUrlAndQuery
        {
            get { return Context == null ? string.Empty : Context.Request.RawUrl; }
        }

        protected override void OnLoad(EventArgs e)
        {
            if (RequireSiteAdministrator && !SPContext.Current.Web.CurrentUser.IsSiteAdmin)
                SPUtility.HandleAccessDenied(new UnauthorizedAccessException("Only site collection administrators may open this page."));
            base.OnLoad(e);
        }
    }

    public class InputFormTextBox : TextBox
    {
    }

    public class InputFormRangeValidator : RangeValidator
    {
    }

    public class InputFormCompareValidator : CompareValidator
    {
    }

    public class InputFormRequiredFieldValidator : RequiredFieldValidator
    {
    }

    public enum SPEncodeMethod
    {
        HtmlEncode
    }

    /// <summary>A literal whose text is written encoded.</summary>
    public class EncodedLiteral : Literal
    {
        public SPEncodeMethod EncodeMethod { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(SPHttpUtility.HtmlEncode(Text));
        }
    }

    /// <summary>The arrow between the parts of a page's breadcrumb.</summary>
    public class ClusteredDirectionalSeparatorArrow : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("&gt;");
        }
    }

    /// <summary>Work done behind a "please wait" page: the stand-in runs it at once, and End sends the
    /// browser on.</summary>
    public class SPLongOperation
    {
        public delegate void CodeToRun(SPLongOperation longOperation);

        public static void Begin(CodeToRun code)
        {
            code(new SPLongOperation());
        }

        public void End(string strRedirectPage, SPRedirectFlags rgfRedirect, HttpContext context, string queryString)
        {
            SPUtility.Redirect(string.IsNullOrEmpty(queryString) ? strRedirectPage : strRedirectPage + "?" + queryString, rgfRedirect, context);
        }
    }

    /// <summary>A section of links on a navigation page; GroupId is its id (ids of link sections have dots,
    /// which markup does not take for ID).</summary>
    public class LinkSection : Control
    {
        public string GroupId { get { return ID; } set { ID = value; } }
        public string Title { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<h3>" + SPHttpUtility.HtmlEncode(Title) + "</h3>");
            foreach (HyperLink link in Controls.OfType<HyperLink>().Where(l => l.Visible))
            {
                link.RenderControl(writer);
                writer.Write("<br />");
            }
        }
    }

    /// <summary>A link of a link section; LinkId is its id.</summary>
    public class SectionLink : HyperLink
    {
        public string LinkId { get { return ID; } set { ID = value; } }
    }

    public class AddGroupEventArgs : EventArgs
    {
        public AddGroupEventArgs(LinkSection linkSection) { LinkSection = linkSection; }
        public LinkSection LinkSection { get; private set; }
    }

    public class AddLinkEventArgs : EventArgs
    {
        public AddLinkEventArgs(SectionLink link) { Link = link; }
        public SectionLink Link { get; private set; }
    }

    /// <summary>Shows the link sections placed in it, letting the page change each section and link
    /// (AddGroup, AddLink) before they are shown.</summary>
    public class QuickLaunchNavigationManager : Control
    {
        public event EventHandler<AddGroupEventArgs> AddGroup;
        public event EventHandler<AddLinkEventArgs> AddLink;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            foreach (LinkSection section in Controls.OfType<LinkSection>())
            {
                if (AddGroup != null)
                    AddGroup(this, new AddGroupEventArgs(section));
                foreach (SectionLink link in section.Controls.OfType<SectionLink>())
                    if (AddLink != null)
                        AddLink(this, new AddLinkEventArgs(link));
            }
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>A page of a site that holds web part zones.</summary>
    public class WebPartPage : Page
    {
    }
}
