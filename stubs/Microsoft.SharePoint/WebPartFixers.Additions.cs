// Stand-in for SharePoint Server's list views (Microsoft.SharePoint.SPViewCollection): the view type read
// back from its text and a view added with a type, as the handler's list view web part fixer calls them.
using System;
using System.Collections.Specialized;

namespace Microsoft.SharePoint
{
    public partial class SPViewCollection
    {
        /// <summary>The type named by SPViewTypeToString's text (any case); an unknown text is None.</summary>
        public static SPViewType StringToSPViewType(string type)
        {
            SPViewType viewType;
            return Enum.TryParse(type, true, out viewType) ? viewType : SPViewType.None;
        }

        public SPView Add(string strViewName, StringCollection strCollViewFields, string strQuery, uint iRowLimit, bool bPaged, bool bMakeViewDefault, SPViewType type, bool bPersonalView)
        {
            SPView view = Add(strViewName, strCollViewFields ?? new StringCollection(), strQuery, iRowLimit, bPaged, bMakeViewDefault);
            view.Type = SPViewTypeToString(type);
            return view;
        }
    }
}
