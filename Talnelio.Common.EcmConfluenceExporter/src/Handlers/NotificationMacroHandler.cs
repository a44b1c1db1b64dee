/*
 * Rewrites info, note, tip and warning macros in the handler's Document as plain HTML tables, then
 * hands on to the base handler's processing. HandleMacroToHtml selects each matching macro, reads
 * its type, optional title and body, and gets replacement markup from
 * NotificationMacroContentToHtml. That markup is parsed into a node which takes the macro's place
 * in its parent. A failure on one macro is logged with the page name and the loop goes on to the
 * next one.
 */
namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    using HtmlAgilityPack;
    using Talnelio.Common.EcmConfluenceExporter.APIService;
    public class NotificationMacroHandler : HandlerBase
    {
        /// <summary>
        /// Picks which element name the macro XPath looks for: ac-structured-macro when true,
        /// ac-macro when false.
        /// </summary>
        private readonly bool _serverVersion53OrAbove;
        private readonly ConfluenceService _service;
        public NotificationMacroHandler(bool serverVersion53OrAbove, ConfluenceService service)
        {
            _serverVersion53OrAbove = serverVersion53OrAbove;
            _service = service;
        }
        public override void ProcessContent()
        {
            try
            {
                HandleMacroToHtml(Document);
            }
            catch (System.Exception e)
            {
                Log.WriteLine(LogLevel.Error, "NotificationMacroHandler", "Failed to handle the tip macro", e);
            }
            base.ProcessContent();
        }
        private void HandleMacroToHtml(HtmlDocument document)
        {
            // With the flag set this becomes .//ac-structured-macro[@ac-name='info' or
            // @ac-name='note' or @ac-name='tip' or @ac-name='warning']. Because only these four
            // names match, the colour switch below always finds a case.
            var linkNodes = document.DocumentNode.SelectNodes(
                string.Format(".//{0}[@{1}='info' or @{1}='note' or @{1}='tip' or @{1}='warning']",
                    _serverVersion53OrAbove?"ac-structured-macro":"ac-macro",
                    "ac-name"));

            if (linkNodes == null) return;

            foreach (var macro in linkNodes)
            {
                try
                {
                    var macroType = macro.Attributes["ac-name"].Value;

                    var parameters = macro.SelectNodes("ac-parameter[@ac-name='title']");
                    string heading = null;
                    // Only the first title parameter is used; with none, heading stays null and
                    // string.Format renders it as an empty string inside the bold tag.
                    if (parameters != null) heading = parameters[0].InnerHtml;

                    // If a macro has neither body element, SelectSingleNode returns null and
                    // InnerHtml throws; the catch below logs this and leaves that macro untouched.
                    var content = macro.SelectSingleNode("ac-plain-text-body|ac-rich-text-body").InnerHtml;

                    var notificationMacroContentToHtml = NotificationMacroContentToHtml(macroType, heading, content);
                    var htmlNode = HtmlNode.CreateNode(notificationMacroContentToHtml);
                    // html node of the page this notification macro replaced
                    macro.ParentNode.ReplaceChild(htmlNode, macro);
                }
                catch (System.Exception e)
                {
                    Log.WriteLine(LogLevel.Error, "Notification Macro", "Failed to replace macro Page {0} to html", Item.Name, e);
                }
            }
        }
        private string NotificationMacroContentToHtml(string type, string heading, string content)
        {
            try
            {
                string tableBackgroundColor = null;
                switch (type)
                {
                    case "info":
                        tableBackgroundColor = "#D8E4F1";
                        break;
                    case "tip":
                        tableBackgroundColor = "#DFD";
                        break;
                    case "warning":
                        tableBackgroundColor = "#FCC";
                        break;
                    case "note":
                        tableBackgroundColor = "#FFFFCE";
                        break;
                }
                // The emoticon name is looked up in ConfluenceUtils.IconNameToRealName by macro
                // type, and falls back to information when the type has no entry.
                string emoticon;
                if (!ConfluenceUtils.IconNameToRealName.TryGetValue(type, out emoticon))
                {
                    emoticon = "information";
                }

                //get icon url of emoticon
                var spaceId = Item.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty);
                var iconUrl = string.Format("{0}/spaces/{1}/MarkupImages/{2}.png", _service.BaseUrl, spaceId, emoticon);

                // The result is one outer div holding a two-row table. The first row pairs an
                // ac-emoticon cell with the bold heading; the second has an empty cell under the
                // icon and the body HTML, which is inserted unescaped.
                var html = string.Format(@"<div class=""canvasRteResponsiveTable""><div class=""tableWrapper""><table width=""100%"" style=""padding: 10px 10px 10px 20px; background-color:{0};""><tr class=""border collapse""><td style=""width:34px""><span><ac-emoticon ac-name=""{1}"" /></span></td><td style=""width:1064px""><b> {2}</b></td></tr><tr class=""border collapse""><td style=""width:34px""></td><td style=""width:1064px"">{3}</td></tr></table></div></div>", tableBackgroundColor, emoticon, heading, content, iconUrl);

                return html;
            }
            catch (System.Exception e)
            {
                Log.WriteLine(LogLevel.Error, "NotificationMacroHandler", 
                    "Failed to handle the notification macro of type {0} PageName {1}", type, Item.Name, e);
            }
            return null;
        }
    }
}
