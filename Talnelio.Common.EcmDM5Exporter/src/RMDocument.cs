/*
 * Represents a document version identified by a plain document number instead of a DM5Object. Its
 * path is the parent's path, a '|' and the number. The DM5 version label is stored as given and
 * converted into a major.minor string for the base Document, using the same rule as DM5Document.
 */
using System;
using System.Text.RegularExpressions;
using Talnelio.Common.EcmExporter;

// ReSharper disable CheckNamespace
namespace Talnelio.Common.EcmDM5Exporter
// ReSharper restore CheckNamespace
{
    internal class RMDocument : Document
    {
        private readonly string _dm5Version;
        private readonly int _docNumber;

        public int DocNumber { get { return _docNumber; } }

        public string DM5Version
        {
            get { return _dm5Version; }
        }

        public string DocVersionId
        {
            // For example, number 77 with base Version "1.0" gives "77|1.0".
            get { return _docNumber.ToString() + "|" + Version; }
        }

        public RMDocument(Folder parent, string name, int docNumber, PropertySet propertySet, string version, string versionComments, bool isCheckedOut)
            : base(parent, name, parent.Path + "|" + docNumber, propertySet, "", DM5Version2DeployerVersion(version), versionComments, isCheckedOut, false)
        {
            _docNumber = docNumber;
            _dm5Version = version;
        }

        private static readonly Regex _versionsRegEx = new Regex(@"([0-9]+)([A-Z]?)");
        /// <summary>
        /// The letter suffix maps to the minor number by its position in the alphabet: "5A" gives
        /// "5.1" and "5" gives "5.0". Only the first digit run and the letter right after it are
        /// used, so "12C3" gives "12.3". A label with no digits throws FormatException out of the
        /// constructor.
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
