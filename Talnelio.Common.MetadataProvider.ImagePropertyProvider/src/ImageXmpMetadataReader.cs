/*
 * Extracts an XMP packet from an image file by plain text search and returns the simple
 * text-valued properties under its rdf:Description elements as a name-to-value map.
 * GetXmpProperties does the parsing and filtering and does not throw: failures are logged and
 * whatever was collected is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Talnelio.Common;

namespace Talnelio.Common.MetadataProvider.ImagePropertyProvider
{
    /// <summary>
    /// Support for gettin metadata from Jpeg files in XMP format
    /// </summary>
    public class ImageXmpMetadataReader
    {
        public static Dictionary<String, String> GetXmpProperties(string fileName)
        {
            Dictionary<String, String> props = new Dictionary<string, string>();
            XmlDocument doc = new XmlDocument(); 
            // With no resolver, external resources referenced by the packet are not fetched while
            // loading.
            doc.XmlResolver = null;

            try
            {
                string xmpDocString = GetXmpXmlDocFromImageFile(fileName);

                if (String.IsNullOrEmpty(xmpDocString) || xmpDocString.Length == 0)
                {
                    return props;
                }

                // If the rdf prefix is declared only on an element outside the cut text, LoadXml
                // throws, and the catch logs the error and returns an empty map.
                doc.LoadXml(xmpDocString);
                
                var nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("rdf", "http://www.w3.org/1999/02/22-rdf-syntax-ns#");
                nsmgr.AddNamespace("exif", "http://ns.adobe.com/exif/1.0/");
                nsmgr.AddNamespace("x", "adobe:ns:meta/");
                nsmgr.AddNamespace("xap", "http://ns.adobe.com/xap/1.0/");
                nsmgr.AddNamespace("tiff", "http://ns.adobe.com/tiff/1.0/");
                nsmgr.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");
             
                // The path starts at the document root, which is rdf:RDF because the extracted
                // text begins with that tag.
                XmlNodeList l = doc.SelectNodes("/rdf:RDF/rdf:Description", nsmgr);
                
                if (l != null)
                {
                    foreach (XmlNode node in l)
                    {
                        foreach (XmlNode childNode in node.ChildNodes)
                        {
                            // Only elements outside the exif and tiff prefixes with exactly one
                            // text child are taken, so nested structures such as lists are skipped
                            // and properties written as attributes are not read.
                            if ((childNode.Prefix != "exif") && (childNode.Prefix != "tiff") && (childNode.ChildNodes.Count == 1) && (childNode.FirstChild.NodeType == XmlNodeType.Text))
                            {
                                // Keys are local names, so a repeated name throws
                                // ArgumentException; that ends the loop, is logged, and leaves the
                                // map with the entries added so far.
                                props.Add((childNode.LocalName), (childNode.FirstChild.Value));   
                            }
                        }
                    }
                }
				
            }
            catch (Exception e)
            {			
                Log.WriteLine(LogLevel.Error, String.Format("Failed reading XMP properties of the image file '{0}'", fileName), e);
            }
            finally 
            {
                doc = null;
            }
            return props;
        }
        /// <summary>
        /// Reads the whole file as text and cuts from the first &lt;rdf:RDF to the end of the first
        /// &lt;/rdf:RDF&gt;. With the start at 100 and the end tag at 500, the length is 500 - 100
        /// + 10 = 410. Empty is returned when either tag is missing or the end comes before the
        /// start.
        /// </summary>
        private static string GetXmpXmlDocFromImageFile(string fileName)
        {
            string fileContent;
            var xmlTagStart = "<rdf:RDF";
            var xmlTagEnd = "</rdf:RDF>";

            using (StreamReader sr = new StreamReader(fileName))
            {
                fileContent = sr.ReadToEnd();
                sr.Close();
            }
            var indexStart = fileContent.IndexOf(xmlTagStart, 0);
            var indexEnd = fileContent.IndexOf(xmlTagEnd, 0);

            if ((indexStart < 0) || (indexEnd < 0) || (indexEnd <= indexStart))
                return string.Empty;
         
            return fileContent.Substring(indexStart, indexEnd - indexStart + xmlTagEnd.Length);
        }
    }
}
