/*
 * Migrates a title bar web part by resolving its TitleUrl with FixerFactory.TryResolveValue after
 * the shared copy and common fixes; an empty TitleUrl is left as copied.
 */
namespace Talnelio.Common.SPS2007Handler.WebParts.Fixers
{
    public class TitleBarWebPartFixer : BaseWebPartFixer
    {
        public override void FixWebPart(IContext context, Talnelio.Common.SPS2003Handler.TzSPWebPart sourceWebPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart)
        {
            string str1;
            string propValue;
            this.CopyAllProperties(sourceWebPart, targetWebPart);
            this.FixCommonProperties(context, sourceWebPart, targetWebPart);
            propValue = sourceWebPart.GetPropertyValue("TitleUrl");
            System.String precfgUrl = propValue;
            if (!string.IsNullOrEmpty(precfgUrl))
            {
                bool isSuccessfullyResolved = FixerFactory.TryResolveValue(precfgUrl, StringTable.GetString(75182), out str1);
                // The resolver output is written even on failure, and the property is then
                // reported as unresolved.
                BaseWebPartFixer.SetWebPartProperty("TitleUrl", str1, targetWebPart);
                if (!isSuccessfullyResolved)
                {
                    BaseWebPartFixer.ReportNonResolvedProperty(context, targetWebPart, "TitleUrl");
                }
            }
        }
    }
}
