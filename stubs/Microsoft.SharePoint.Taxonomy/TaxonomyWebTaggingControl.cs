// Stand-in for SharePoint Server's managed metadata picker (Microsoft.SharePoint.Taxonomy's
// TaxonomyWebTaggingControl): a text box whose text is the chosen term as "label|term guid"; the
// settings that tell the real picker which terms to offer are kept as they are set.
using System;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.Taxonomy
{
    public class TaxonomyWebTaggingControl : TextBox
    {
        public string SSPList { get; set; }
        public Guid GroupId { get; set; }
        public string TermSetList { get; set; }
        public Guid AnchorId { get; set; }
        public bool AllowFillIn { get; set; }
        public bool IsAddTerms { get; set; }
        public bool IsDisplayPickerButton { get; set; }
        public bool IsIgnoreFormatting { get; set; }
        public bool IsIncludeDeprecated { get; set; }
        public bool IsIncludeUnavailable { get; set; }
        public bool IsIncludePathData { get; set; }
        public bool IsIncludeTermSetName { get; set; }

        /// <summary>The chosen term as "label|guid"; a stored field value ("wssId;#label|guid") is taken by its term.</summary>
        public override string Text
        {
            get { return base.Text; }
            set
            {
                int hash = value == null ? -1 : value.IndexOf(";#", StringComparison.Ordinal);
                base.Text = hash < 0 ? value : value.Substring(hash + 2);
            }
        }
    }
}
