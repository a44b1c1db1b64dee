/*
 * Represents one exported document version backed by a DM5Object. The constructor builds the item
 * path from the parent's path, a '|' and the document number. It converts the DM5 version label
 * into a major.minor string for the base Document and keeps the original label in DM5Version.
 */
using System;
using System.Text.RegularExpressions;
using Talnelio.Common.EcmExporter;

// ReSharper disable CheckNamespace
namespace Talnelio.Common.EcmDM5Exporter
// ReSharper restore CheckNamespace
{
    internal class DM5Document : Document
    {
        private readonly DM5Object _dm5Object;
        private readonly string _dm5Version;

        public int DocNumber { get { return _dm5Object.DocNumber; } }

        public string DM5Version
        {
            get { return _dm5Version; }
        }

        public string DocVersionId
        {
            // Combines the document number with the base Version. For example, document 1234 at
            // version "2.1" gives "1234|2.1".
            get { return DocNumber.ToString() + "|" + Version; }
        }

        public DM5Document(Folder parent, string name, DM5Object dm5Object, PropertySet propertySet, string version, string versionComments, bool isCheckedOut)
            : base(parent, name, parent.Path + "|" + dm5Object.DocNumber, propertySet, "", DM5Version2DeployerVersion(version), versionComments, isCheckedOut, false)
        {
            _dm5Object = dm5Object;
            _dm5Version = version;
        }

        private static readonly Regex _versionsRegEx = new Regex(@"([0-9]+)([A-Z]?)");
        /// <summary>
        /// The regex takes the first run of digits plus an optional uppercase letter directly after
        /// it, and the letter becomes a 1-based minor number. Traced: "3" gives "3.0", "3B" gives
        /// "3.2" (B minus A plus 1), and "3b" gives "3.0" because lowercase is not matched. A label
        /// with no digit throws FormatException, which aborts the constructor.
        /// </summary>
        private static string DM5Version2DeployerVersion(string dm5Version)
        {
            Match m;

            lock (_versionsRegEx)
            {
                m = _versionsRegEx.Match(dm5Version);
            }

            if (!m.Success)
            {
                throw new FormatException(string.Format("DM5 version is not in the current format: {0}", dm5Version));
            }

            string major = m.Groups[1].Value;
            string minor = m.Groups[2].Value;

            minor = minor.Trim();
            if (minor.Length == 0)
            {
                minor = "0";
            }
            else
            {
                minor = ((int)minor[0] - (int)'A' + 1).ToString();
            }

            return string.Format("{0}.{1}", major, minor);
        }
    }
}
