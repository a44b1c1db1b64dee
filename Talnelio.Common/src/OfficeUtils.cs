/*
 * Writes named custom properties into a Word XML document whose root is w:docPr. The path overload
 * loads the file, hands the XmlDocument to the second overload, and saves back to the same path
 * only if that returns true. Any exception is logged and reported as false. The document overload
 * finds or creates a w:customDocPr container, and SetProperty finds or creates one child element
 * per key and sets its text.
 */
using System;
using System.Collections.Generic;
using System.Xml;


namespace Talnelio.Common
{
    public class OfficeUtils
    {
        public static bool AddCustomPropertiesToWordXml(string fileName, IDictionary<string, string> hash)
        {
            try
            {
                var xmlDoc = new XmlDocument();

                xmlDoc.Load(fileName);
                if (!AddCustomPropertiesToWordXml(xmlDoc, hash))
                    return false;
                // Overwrites the source file in place; nothing is written when the document
                // overload rejected the root.
                xmlDoc.Save(fileName);

                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLine("Failed add custom property to document", ex.ToString());
                return false;
            }
        }

        public static bool AddCustomPropertiesToWordXml(XmlDocument doc, IDictionary<string, string> hash)
        {
            if (doc == null)
                return false;

            XmlNode wnode = doc.DocumentElement;
            // The check uses the qualified name, prefix included, so a root named docPr without
            // the w: prefix is rejected.
            if (wnode.Name != "w:docPr")
                return false;

            XmlUtils.AddAttribute(wnode, "xmlns:w", "http://schemas.microsoft.com/office/word/2004/2/word");

            // A new container goes right after a leading w:body; otherwise the null reference
            // makes InsertAfter place it first among the children.
            var insertAfter = wnode.FirstChild;
            if (insertAfter != null)
                if (insertAfter.Name != "w:body")
                    insertAfter = null;

            
            XmlNode node = wnode.FirstChild;
            for(;node != null; node = node.NextSibling) 
                if (node.Name == "w:customDocPr") 
                    break;
            
            if (node == null)
            {
                node = doc.CreateElement("w:customDocPr", "http://schemas.microsoft.com/office/word/2004/2/word");
                wnode.InsertAfter(node, insertAfter);
            }

            // With a null dictionary the container is still created and true is returned.
            if (hash != null)
                foreach (var kvp in hash)
                    SetProperty(node, kvp.Key, kvp.Value);

            
            return true;
        }


        private static void SetProperty(XmlNode node, string name, string value)
        {
            var xn = node.FirstChild;
            // Child names are "w:" plus the key passed through EncodeLocalName, so the key "My
            // Prop" matches or creates w:My_x0020_Prop.
            for(;xn != null; xn = xn.NextSibling)
                if (xn.Name == "w:" + XmlConvert.EncodeLocalName(name))
                    break;

            if (xn == null)
            {
                xn = node.OwnerDocument.CreateElement("w:" + XmlConvert.EncodeLocalName(name), "http://schemas.microsoft.com/office/word/2004/2/word");

                // Only newly created property elements get this w:name attribute; existing ones
                // keep theirs.
                var attr = node.OwnerDocument.CreateAttribute("w:name", "http://schemas.microsoft.com/office/word/2004/2/word");
                attr.InnerText = "ztapi";
                xn.Attributes.Append(attr);

                node.AppendChild(xn);
            }
            
            // A null value leaves existing text untouched and a new element empty.
            if (value != null)
                xn.InnerText = value;

        }
    }
}
