using System;

namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// Size and count totals for an export. Reports are summed with the + operator.
    /// </summary>
    public class AnalysisReport : IAnalysisReport
    {
        private long _sizewithversion;


        /// <summary>
        /// Gets or sets the Total Size with Version
        /// </summary>
        /// <value>The SizeWithVesion</value>
        public long SizeWithVersion
        {
            get { return _sizewithversion; }
            set { _sizewithversion = value; }
        }

        private int _folders;
        /// <summary>
        /// Gets or Sets The Total Folder Count.
        /// </summary>
        /// <value>The number of folders as an int.</value>
        public int FolderCount
        {
            get { return _folders; }
            set { _folders = value; }
        }
        private double _itemcountwithversion;

        /// <summary>
        /// Gets or Sets the Item Count With Version.
        /// </summary>
        /// <value>The item count with version as a double.</value>
        public double ItemCountWithVersion
        {
            get { return _itemcountwithversion; }
            set { _itemcountwithversion = value; }
        }

        private long _sizewithoutversion;

        /// <summary>
        /// Gets or Sets the Size Without version.
        /// </summary>
        /// <value>The size without version.</value>
        public long SizeWithOutVersion
        {
            get { return _sizewithoutversion; }
            set { _sizewithoutversion = value; }
        }


        private double _itemcountwithoutversion;

        /// <summary>
        /// Gets or Sets the Item Count Without Version.
        /// </summary>
        /// <value>The item count without version.</value>
        public double ItemCountWithoutVersion
        {
            get { return _itemcountwithoutversion; }
            set { _itemcountwithoutversion = value; }
        }

        private double _dataitemcount;
        /// <summary>
        /// Gets or sets the Number of Document Items.
        /// </summary>
        /// <value>Document count as a double.</value>
        public double DataItemCount
        {
            get { return _dataitemcount; }
            set { _dataitemcount = value; }
        }


        /// <summary>
        /// Adds into report1 and returns that same instance, so any other reference to it sees the
        /// new totals. For example, FolderCount 3 + 5 leaves report1 at 8. Either argument being
        /// null throws.
        /// </summary>
        public static AnalysisReport operator + (AnalysisReport report1, IAnalysisReport report2)
        {
            if(report1==null)
                throw new ArgumentNullException("report1");
            if(report2==null)
                throw new ArgumentNullException("report2");

            // Counts held as double stay exact for whole numbers up to 2^53. The long size sums
            // wrap silently on overflow outside a checked context.
            report1.DataItemCount += report2.DataItemCount;
            report1.ItemCountWithVersion += report2.ItemCountWithVersion;
            report1.SizeWithOutVersion += report2.SizeWithOutVersion;
            report1.FolderCount += report2.FolderCount;
            report1.ItemCountWithoutVersion += report2.ItemCountWithoutVersion;
            report1.SizeWithVersion += report2.SizeWithVersion;

            return report1;
        }
    }
}
