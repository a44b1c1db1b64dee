using System;
using Talnelio.Common;
using Talnelio.DE2.GUI;
using Talnelio.DE2.BusinessLogic;


namespace Talnelio.DE2.XmlStore
{
    /// <summary>
    /// SharePoint 2001.
    /// </summary>
    public class SPS2001XmlInfoStore : XmlInfoStore
    {
        /// <summary>
        /// Ctor.
        /// </summary>
        public SPS2001XmlInfoStore()
            : base(InfoStoreType.SPS2001)
        {
        }

        /// <summary>
        /// Gets title.
        /// </summary>
        /// <returns></returns>
        public override string Title
        {
            get { return "SharePoint 2001"; }
        }

        /// <summary>
        /// Gets export start command for SharePoint 2001.
        /// </summary>
        /// <value>The export start command.</value>
        public override Type ExportStartCommand
        {
            get
            {
                return typeof(StartExportSharePoint2001Command);
            }
        }

        /// <summary>
        /// Gets the name of the property which assigned the item its url.
        /// </summary>
        public override string UrlForOpenPropertyName
        {
            get { return "href"; }
        }

        
        /// <summary>
        /// Is approved version.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public override bool IsApprovedVersion(InfoItem item)
        {
            // A missing version, or one with no period, counts as approved; otherwise only a last
            // part of zero does.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (item.Version == null)
            {
                return true;
            }

            // For example, "3.0" gives ["3","0"] and is approved, while "3.2" is not.
            string[] versions = item.Version.Split(StringSplits.Period);
            if (versions.Length <= 1)
            {
                return true;
            }

            // Int32.Parse throws if the last part is not a whole number, for example "3.a".
            return Int32.Parse(versions[versions.Length - 1]) == 0;
        }

        /// <summary>
        /// Does the exporter support unique version comments.
        /// </summary>
        /// <returns></returns>
        public override bool ExporterSupportsUniqueVersionComments
        {
            get { return true; }
        }
    }
}
