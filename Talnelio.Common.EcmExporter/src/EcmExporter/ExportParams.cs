/*
 * Holds the settings for one export as mutable properties, each read and written straight through
 * to its own backing field with no checks or defaults beyond the language ones.
 */
namespace Talnelio.Common.EcmExporter
{
    public class ExportParams
    {

        /// <summary>
        /// Credentials and connection start as null and stay null until set; nothing here requires
        /// them before use.
        /// </summary>
        protected string _userName, _password,_connection;

        /// <summary>
        /// Private unlike the other fields, so subclasses reach it only through CustomParams; it is
        /// stored as a plain object, so readers must cast it.
        /// </summary>
        private object _customParams;
        /// <summary>
        /// Arrays are kept by reference, so later changes to a caller's array show through
        /// FoldersToExport and Filters.
        /// </summary>
        protected Folder[] _foldersToExport;
        protected bool _isRecursive;
        protected PropertyValuePair[] _filters;
        private bool _oringFilter;
        protected string _destFolder;
        protected string _xmlTitle;

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        public string Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }
        public Folder[] FoldersToExport
        {
            get { return _foldersToExport; }
            set { _foldersToExport = value; }
        }
        public PropertyValuePair[] Filters
        {
            get { return _filters; }
            set { _filters = value; }
        }
        public bool OringFilter
        {
            get { return _oringFilter; }
            set { _oringFilter = value; }
        }
        public string DestinationFolder
        {
            get { return _destFolder; }
            set { _destFolder = value; }
        }
        public bool IsRecursive
        {
            get { return _isRecursive; }
            set { _isRecursive = value; }
        }

        /// <summary>
        /// Заголовок метаданых
        /// </summary>
        public string XmlTitle
        {
            get { return _xmlTitle; }
            set { _xmlTitle = value; }
        }
        /// <summary>
        /// customParams
        /// </summary>
        public object CustomParams
        {
            get { return _customParams; }
            set { _customParams = value; }
        }
    }
}
