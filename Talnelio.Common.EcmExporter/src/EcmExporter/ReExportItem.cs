/*
 * Describes one item for re-export by name, path, id and an ExportWhole flag. All values start
 * null or false, and no setter checks its input.
 */
namespace Talnelio.Common.EcmExporter
{
    public class ReExportItem
    {
        private string _Name;
        private string _Path;
        private string _Id;
        private bool _ExportWhole;
        

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        public string Path
        {
            get { return _Path; }
            set { _Path = value; }
        }

        public string Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        public bool ExportWhole
        {
            get { return _ExportWhole; }
            set { _ExportWhole = value; }
        }
        
    }
}
