using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Text.RegularExpressions;
using Talnelio.Common.SP2013OnlineHandler;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// Use this class to "fix" web http paths that appear in info path forms xsn
    /// and reupload it after its publish to a new location
    /// </summary>
    public class InfoPathHandler
    {
        /// <summary>
        /// Xsn local file path
        /// </summary>
        private string _path;

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        /// <summary>
        /// http path to xsn location
        /// </summary>
        private string _href;

        public string Href
        {
            get { return _href; }
            set { _href = value; }
        }

        private InfoPathHandler(string path, string href)
        {
            _path = path;
            _href = href;
            
        }

        /// <summary>
        /// Return download link given url path
        /// </summary>
        public string GetDownloadUrl(string href)
        {
            Uri myUri = new Uri(href);
            string pathAndQuery = myUri.PathAndQuery;
            return string.Format("{0}?OpenIn=PreferClient&NoRedirect=true&XsnLocation={1}", href, pathAndQuery);
        }

        /// <summary>
        /// Publish changed xsn file
        /// Returns new location of the template
        /// </summary>
        public string PublishCurrentTemplateToNewLocation(string formLibUrl, NetworkCredential sourceCreds, NetworkCredential targetCreds, IWebProxy wp)
        {
            SPSContentsManagerBase.LogWriteLine("Initiating info path template publishing to: {0}", formLibUrl);

            // GetTempFileName creates an empty file and the .xsn suffix names a second path; the
            // downloaded template lands at the suffixed path, and its random name becomes the
            // uploaded file name.
            string localTempFormPath = System.IO.Path.GetTempFileName() + ".xsn";

            using (WebClient wc = new WebClient())
            {
                wc.Credentials = sourceCreds;
                wc.Proxy = wp;
                Uri downloadUri = new Uri(GetDownloadUrl(_href));
                
                SPSContentsManagerBase.LogWriteLine("Downloading InfoPath template from: {0}", downloadUri.ToString());
                wc.DownloadFile(downloadUri, localTempFormPath);
            }

            FileInfo file = new FileInfo(localTempFormPath);

            // Uses only the local temp file name, so the template's name on the old site is not
            // kept.
            string newLocation = formLibUrl + "/" + file.Name;

            SPSContentsManagerBase.LogWriteLine("Uploading InfoPath template to new location: {0}", newLocation);
            UploadFile uf = new UploadFile(localTempFormPath, newLocation, targetCreds, wp);
            uf.UploadHttpWebRequest();

            return newLocation;
        }

        /// <summary>
        /// Load and return infopath template. Return null if xsn is different format
        /// </summary>
        public static InfoPathHandler Load(string localPath)
        {
            SPSContentsManagerBase.LogWriteLine("Loading InfoPath form: {0}", localPath);

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Clearing the resolver stops the loader from fetching external DTDs or entities
                // named in the form.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(localPath);

                // Throws a cast or null error when the header is missing; the catch below turns
                // that into a null result.
                XmlProcessingInstruction xnsHeader = (XmlProcessingInstruction)xmlDoc.SelectSingleNode("/processing-instruction(\"mso-infoPathSolution\")");
                string value = xnsHeader.Value;

                //Extract xsn form location
                string location = Regex.Match(value, "\\s(.*?)href=\"(?<href>.*?)\"").Groups["href"].Value;

                SPSContentsManagerBase.LogWriteLine("Found header of info path template location: {0}", location);
                
                return new InfoPathHandler(localPath, location);
            }
            catch (Exception ex)
            {
                SPSContentsManagerBase.LogWriteLine("Did not find header of info path template location", ex);
                return null;
            }
        }

        /// <summary>
        /// Change info path xml location header
        /// </summary>
        /// <param name="location">New xsn location</param>
        internal void ChangeFormXmlToNewLocation(string location)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(_path);

            XmlProcessingInstruction xnsHeader = (XmlProcessingInstruction)xmlDoc.SelectSingleNode("/processing-instruction(\"mso-infoPathSolution\")");
            // Replaces every occurrence of the old href anywhere in the header, not only the href
            // attribute, and does nothing if the old href is empty or absent. _href is updated
            // only after the save succeeds.
            xnsHeader.Value = xnsHeader.Value.Replace(_href, location);
            xmlDoc.Save(_path);

            _href = location;
        }

        /// <summary>
        /// Upload this form to a list, given list url
        /// </summary>
        internal void UploadFormToList(string listUrl)
        {
            FileInfo finfo = new FileInfo(_path);

            string spUploadPath = listUrl + "/" + finfo.Name;

            // Uploads with the process's default credentials and proxy, not the target credentials
            // used for the template.
            UploadFile uploadFile = new UploadFile(_path, spUploadPath, CredentialCache.DefaultNetworkCredentials, WebProxy.GetDefaultProxy());
            uploadFile.UploadHttpWebRequest();

        }
    }


}
