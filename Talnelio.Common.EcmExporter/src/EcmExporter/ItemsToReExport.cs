/*
 * Groups the files and folders marked for re-export, with FailedItemCount as their combined
 * number.
 */
using System.Collections.Generic;

namespace Talnelio.Common.EcmExporter
{
    public class ItemsToReExport
    {
        private List<ReExportItem> _FilesToReExport;
        private List<ReExportItem> _FoldersToRexport;

        public ItemsToReExport()
        {
            FilesToReExport = new List<ReExportItem>();
            FoldersToRexport = new List<ReExportItem>();
        }
        public List<ReExportItem> FilesToReExport
        {
            get { return _FilesToReExport; }
            set { _FilesToReExport = value; }
        }

        public List<ReExportItem> FoldersToRexport
        {
            get { return _FoldersToRexport; }
            set { _FoldersToRexport = value; }
        }

        public int FailedItemCount
        {
            get
            {
                // Counts both lists: for example, 3 files and 2 folders give 5. A list set to null
                // makes this throw.
                return FilesToReExport.Count + FoldersToRexport.Count;
            }
        } 
    }




}
