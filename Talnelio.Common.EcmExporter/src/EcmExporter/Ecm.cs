/*
 * Holds three strings describing an ECM source: its type, its version and its location. The
 * constructor sets them once, and the private setters keep them unchanged afterwards.
 */
namespace Talnelio.Common.EcmExporter
{
    public class Ecm
    {
        /// <summary>
        /// No argument is checked, so null or empty values are stored as given.
        /// </summary>
        public Ecm(string type, string version, string location)
        {
            EcmType = type;
            EcmVersion = version;
            EcmLocation = location;
        }
        private string _ecmType;
        public string EcmType
        {
            get { return _ecmType; }
            private set { _ecmType = value; }
        }
        private string _ecmVersion;
        public string EcmVersion
        {
            get { return _ecmVersion; }
            private set { _ecmVersion = value; }
        }
        private string _ecmLocation;
        public string EcmLocation
        {
            get { return _ecmLocation; }
            private set { _ecmLocation = value; }
        }
    }
}
