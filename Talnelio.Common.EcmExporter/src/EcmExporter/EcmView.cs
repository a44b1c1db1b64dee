/*
 * Describes one view of an ECM list and writes it as an XML 'view' element. Callers create it with
 * a name and view id, set the optional sort, group, row-limit and property settings, and then call
 * WriteXml. The constructor's defaults serve as 'not set' markers, which WriteXml checks to decide
 * which attributes to leave out.
 */
namespace Talnelio.Common.EcmExporter
{
    using System.Collections.Generic;
    using System.Web;
    using System.Xml;

    public class EcmView : IXmlWritable
    {
        private string _name;
        /// <summary>
        /// Property ids written as 'viewproperty' children. WriteXml enumerates this list without a
        /// null check, so it must be assigned before WriteXml is called.
        /// </summary>
        private List<string> _viewProperties;
        private string _sortColumnId;
        private string  _sortColumnId2;
        private string  _groupColumnId;
        private string  _groupColumnId2;
        private EcmSortOrder _sortOrder;
        private int _rowLimit;
        private string _viewId;
        private bool _isDefaultView;
        
       

        /// <summary>
        /// Defaults are IsDefaultView true, RowLimit -1 and SortOrder Unknown. WriteXml leaves out
        /// 'vlimit' and 'scd' while those last two keep their default values.
        /// </summary>
        public EcmView(string name, string viewId)
        {
            this.IsDefaultView = true;
             this.RowLimit = -1;
             this.SortOrder = EcmSortOrder.Unknown;
             this.Name = name;
             this.ViewId = viewId;
        }



        public string Name
        {
            get { return this._name; }
            private set { this._name = value; }
        }

        public List<string> ViewProperties
        {
            get { return this._viewProperties; }
            set { this._viewProperties = value; }
        }
        public string SortColumnId
        {
            get { return this._sortColumnId; }
            set { this._sortColumnId = value; }
        }
        public string SortColumnId2
        {
            get { return this._sortColumnId2; }
            set { this._sortColumnId2 = value; }
        }
        public string GroupColumnId
        {
            get { return this._groupColumnId; }
            set { this._groupColumnId = value; }
        }
        public string GroupColumnId2
        {
            get { return this._groupColumnId2; }
            set { this._groupColumnId2 = value; }
        }
        public EcmSortOrder SortOrder
        {
            get { return this._sortOrder; }
            set { this._sortOrder = value; }
        }
        public int RowLimit
        {
            get { return this._rowLimit; }
            set { this._rowLimit = value; }
        }
        public string ViewId
        {
            get { return this._viewId; }
            set { this._viewId = value; }
        }
        public bool IsDefaultView
        {
            get { return this._isDefaultView; }
            set { this._isDefaultView = value; }
        }


        /// <summary>
        /// XML element name 'view'; Required attributes: 'display_name','vdid','dv'; Optional attributes: 'scd','sco','scd2','gco','gco2','vlimit'; sub-items name 'viewproperty';
        /// </summary>
        /// <param name="writer">The XML writer to write to.</param>
        public void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("view");
            writer.WriteAttributeString("display_name", Name);
            writer.WriteAttributeString("vdid", ViewId);
            // The sort order is written as its enum member name, and only when it is not Unknown.
            if (this.SortOrder != EcmSortOrder.Unknown)
            {
                writer.WriteAttributeString("scd", SortOrder.ToString());
            }
            if (!string.IsNullOrEmpty(SortColumnId))
                writer.WriteAttributeString("sco", SortColumnId);
            // Each optional string attribute is skipped when it is null or empty, so an empty
            // string acts the same as not set.
            if (!string.IsNullOrEmpty(SortColumnId2))
                writer.WriteAttributeString("scd2", SortColumnId2);
            if (!string.IsNullOrEmpty(GroupColumnId))
                writer.WriteAttributeString("gco", GroupColumnId);
            if (!string.IsNullOrEmpty(GroupColumnId2))
                writer.WriteAttributeString("gco2", GroupColumnId2);
            // Only -1 means no limit. Any other value, including 0, is written; for example,
            // RowLimit 50 gives vlimit="50".
            if (this.RowLimit != -1)
                writer.WriteAttributeString("vlimit", RowLimit.ToString());
            // 'dv' is always written, as "True" or "False".
            writer.WriteAttributeString("dv", IsDefaultView.ToString());

            // The 'viewproperties' wrapper is written even for an empty list, giving an element
            // with no children.
            writer.WriteStartElement("viewproperties");
            foreach (string viewPropertyName in ViewProperties)
            {
                writer.WriteStartElement("viewproperty");
                writer.WriteAttributeString("vdid", viewPropertyName);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Closes the 'view' element opened at the start; this method does not flush the
            // writer.
            writer.WriteEndElement();
        }
    }

}
