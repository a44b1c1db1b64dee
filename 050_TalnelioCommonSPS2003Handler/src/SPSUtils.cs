using System;
using System.Xml;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// SharePoint helpers the handler's data classes call. The XML attribute readers are the ones
    /// ResourceReader holds (values pass through its resource substitution).
    /// </summary>
    public class SPSUtils
    {
        public static string GetNodeAttr(XmlNode node, string attrName)
        {
            return ResourceReader.GetNodeAttr(node, attrName);
        }

        public static string GetNodeAttr(XmlNode node, string attrName, string defaultVal)
        {
            return ResourceReader.GetNodeAttr(node, attrName, defaultVal);
        }

        public static int GetNodeAttrInt(XmlNode node, string attrName, int defaultVal)
        {
            return ResourceReader.GetNodeAttrInt(node, attrName, defaultVal);
        }

        public static bool GetNodeAttrBool(XmlNode node, string attrName)
        {
            return ResourceReader.GetNodeAttrBool(node, attrName);
        }

        public static bool GetNodeAttrBool(XmlNode node, string attrName, bool defaultVal)
        {
            return ResourceReader.GetNodeAttrBool(node, attrName, defaultVal);
        }

        /// <summary>
        /// The property type of a Field element: its BaseType (or BaseRenderingType), else its Type
        /// (taxonomy fields read as lookups); Text when none parses.
        /// </summary>
        public static PropertyType GetPropertyType(XmlNode fieldNode)
        {
            string name = XmlConvert.DecodeName(GetNodeAttr(fieldNode, "Name"));
            try
            {
                string baseType = GetNodeAttr(fieldNode, "BaseType");
                if (baseType == null)
                    baseType = GetNodeAttr(fieldNode, "BaseRenderingType");

                if (baseType == null)
                {
                    if (fieldNode.Attributes != null)
                    {
                        string strPropTypeVal = fieldNode.Attributes["Type"].Value;
                        if (strPropTypeVal.Equals("TaxonomyFieldType"))
                            strPropTypeVal = "Lookup";
                        else if (strPropTypeVal.Equals("TaxonomyFieldTypeMulti"))
                            strPropTypeVal = "LookupMulti";

                        foreach (string s in Enum.GetNames(typeof(PropertyType)))
                        {
                            if (string.Compare(s, strPropTypeVal, true) == 0)
                                return (PropertyType)Enum.Parse(typeof(PropertyType), s);
                        }
                    }
                    Log.WriteLine(WebUtils.MANAGERLOG, "Did not manage to parse property type of '{0}'.", name);
                    return PropertyType.Text;
                }

                Log.WriteLine(WebUtils.MANAGERLOG, "Found custom property type: {0} for property: {1}", baseType, name);
                return (PropertyType)Enum.Parse(typeof(PropertyType), baseType, true);
            }
            catch (Exception exc)
            {
                Log.WriteLine(WebUtils.MANAGERLOG, "Did not manage to parse property type.", exc);
                return PropertyType.Text;
            }
        }
    }
}
