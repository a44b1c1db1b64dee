/*
 * Stores property-merge rules as XML and rebuilds them from that XML; each rule combines several
 * source properties into one new LongText property whose values are joined by a separator.
 * CreateXmlFile writes one CustomProperty element per rule under a CustomProperties root.
 * ReadingXmlAndCreatingCustomProperties parses that layout back into PropertyMerge objects,
 * passing each Property element's attributes to CreateProperties to rebuild an InfoItemProperty.
 * ValidateXml checks a file's root id against an expected info-store name. InputBox is a separate
 * helper that shows a small modal text prompt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common.Branding;

namespace Talnelio.DE2.XmlStore.PropertiesMerge
{
    static class PropertiesMergeUtils
    {
        /// <summary>
        /// Creates XML file with a having structure that we expects
        /// Example:
        /// <CustomProperties id="ContentServerInfoStoreNameWithoutSpaces">
        ///   <CustomProperty id="NewPropertyName" title="NewPropertyName" type="LongText">
        ///     <Separator value=":"/>
        ///     <Property id="FileName000000000000" title="FileName000000000000" type="String"/>
        ///     <Property id="FileName2" title="FileName2" type="String"/>
        ///   </CustomProperty>
        ///   <CustomProperty id="NewPropertyName2" title="NewPropertyName2" type="LongText">
        ///     <Separator value=""/>
        ///     <Property id="FileName000000000000" title="FileName000000000000" type="String"/>
        ///     <Property id="FileName2" title="FileName2" type="String"/>
        ///   </CustomProperty>
        /// </CustomProperties>
        /// </summary>
        /// <param name="mergedPropertiesXmlPath"></param>
        /// <param name="newPropertiesList"></param>
        /// <param name="tdxInfoStoreNameWithoutSpaces"></param>
        public static void CreateXmlFile(string mergedPropertiesXmlPath, IEnumerable<PropertyMerge> newPropertiesList, string tdxInfoStoreNameWithoutSpaces)
        {
            // Materialises the sequence once, reusing it when it is already an array, so the Any
            // check and the loop below do not enumerate the source twice.
            var inputCustomProperties = newPropertiesList as PropertyMerge[] ?? newPropertiesList.ToArray();
            // An empty rule set is stored as no file at all: any existing file is deleted and
            // nothing is written, so reading that path afterwards yields null.
            if (!inputCustomProperties.Any())
            {
                if (File.Exists(mergedPropertiesXmlPath))
                {
                    File.Delete(mergedPropertiesXmlPath);
                }
                return;
            }
            var doc = new XmlDocument();
            var customPropertiesNode = doc.CreateElement("CustomProperties");
            // This root id is the value ValidateXml compares against the expected info-store name.
            customPropertiesNode.SetAttribute("id", tdxInfoStoreNameWithoutSpaces);
            foreach (var prop in inputCustomProperties)
            {
                XmlElement childCustomPropertiesNode = doc.CreateElement("CustomProperty");
                childCustomPropertiesNode.SetAttribute("id", prop.NewPropertyName);
                childCustomPropertiesNode.SetAttribute("title", prop.NewPropertyName);
                // Every merged property is written as LongText, whatever the types of its sources.
                childCustomPropertiesNode.SetAttribute("type", "LongText");

                //add prop value separator element
                var sp = doc.CreateElement("Separator");
                sp.SetAttribute("value", prop.ValueSeparator);
                childCustomPropertiesNode.AppendChild(sp);

                // Only the InfoItemProperty in each pair is written, not the key. The type is
                // stored as the enum name, which CreateProperties parses back with Enum.Parse.
                foreach (KeyValuePair<string, InfoItemProperty> pro in prop.SourcePropertiesList)
                {
                    XmlElement propertyNode = doc.CreateElement("Property");
                    propertyNode.SetAttribute("id", pro.Value.Name);
                    propertyNode.SetAttribute("title", pro.Value.DisplayName);
                    propertyNode.SetAttribute("type", pro.Value.Type.ToString());

                    childCustomPropertiesNode.AppendChild(propertyNode);
                }
                customPropertiesNode.AppendChild(childCustomPropertiesNode);
            }
            // XmlDocument allows a single root, so the element is appended once, after every rule.
            doc.AppendChild(customPropertiesNode);

            if (File.Exists(mergedPropertiesXmlPath))
            {
                File.Delete(mergedPropertiesXmlPath);
            }
            doc.Save(mergedPropertiesXmlPath);
        }


        /// <summary>
        /// Returns null when the file does not exist, otherwise one PropertyMerge per
        /// CustomProperty element read. Any error while opening or navigating the document is
        /// swallowed and the rules gathered so far are returned, so a corrupt file gives an empty
        /// or partial list rather than an exception.
        /// </summary>
        public static List<PropertyMerge> ReadingXmlAndCreatingCustomProperties(string mergedPropertiesXmlPath)
        {
            if (!File.Exists(mergedPropertiesXmlPath))
            {
                return null;
            }
            var list = new List<PropertyMerge>();
            try
            {
                var doc = new XPathDocument(mergedPropertiesXmlPath);
                XPathNavigator nav = doc.CreateNavigator();
                string mergeProName = null;
                string separator = null;



                // Only CustomProperty elements directly under a CustomProperties root are read; a
                // file with another root name gives an empty list.
                XPathNodeIterator it = nav.Select("/CustomProperties/CustomProperty");
                while (it.MoveNext())
                {
                    var localDic = new Dictionary<string, InfoItemProperty>();
                    XPathNavigator node = it.Current;
                    try
                    {
                        mergeProName = node.GetAttribute("id", "");
                        if (node.NodeType == XPathNodeType.Element)
                            if (node.HasChildren)
                            {
                                // The navigator walks the rule's children: a Separator child sets
                                // the separator, and every other child is read as a source
                                // property.
                                node.MoveToFirstChild();
                                do
                                {
                                    //seperator
                                    if (node.Name == "Separator")
                                    {
                                        separator = node.GetAttribute("value", "");
                                        // In a do-while loop, continue jumps to the while
                                        // condition, so MoveToNext still runs and the walk goes on
                                        // to the next sibling.
                                        continue;
                                    }
                                    string propName = node.GetAttribute("id", "");
                                    string propDisplayName = node.GetAttribute("title", "");
                                    string propertyTypeName = node.GetAttribute("type", "");
                                    bool isRequired;
                                    // CreateXmlFile writes none of required, restricted, default
                                    // or allowsGroups. A missing attribute reads as an empty
                                    // string, so TryParse fails and leaves the flag false, and the
                                    // default value becomes empty.
                                    bool.TryParse(node.GetAttribute("required", ""), out isRequired);
                                    bool isRestricted;
                                    bool.TryParse(node.GetAttribute("restricted", ""), out isRestricted);
                                    string defaultValueStr = node.GetAttribute("default", "");
                                    bool allowsGroups;
                                    bool.TryParse(node.GetAttribute("allowsGroups", ""), out allowsGroups);

                                    var prop = CreateProperties(propertyTypeName, propName, propDisplayName,
                                        isRestricted, isRequired, defaultValueStr, allowsGroups);


                                    // Dictionary.Add throws on a repeated id. The inner catch
                                    // swallows that, and the rule is still added below with the
                                    // properties read before the duplicate.
                                    localDic.Add(propName, prop);
                                } while (node.MoveToNext());
                            }

                    }
                    catch(Exception)
                    {
                    }

                    var newCustomProp = PropertyMerge.NewInstance(localDic.ToList(), mergeProName, separator);
                    list.Add(newCustomProp);
                }


            }
            catch(Exception)
            {
            }
            return list;
        }

        /// <summary>
        /// Maps a stored type name to a PropertyType. "RichText" becomes LongText plus rich-text
        /// extra data. Any other name goes through Enum.Parse, which is case-sensitive and throws
        /// on empty or unknown names, so those fall back to ShortText. For example, "Number" gives
        /// Number with Decimals "0", and "Numbr" gives ShortText.
        /// </summary>
        public static InfoItemProperty CreateProperties(string propertyTypeName, string propName, string propDisplayName, bool isRestricted, bool isRequired, string defaultValueStr, bool allowsGroups)
        {
            PropertyType propType;
            try
            {
                if(propertyTypeName== "RichText")
                {
                    propType = PropertyType.LongText;
                }
                else
                {
                    propType = (PropertyType)Enum.Parse(typeof(PropertyType), propertyTypeName);
                }
            }
            catch(Exception)
            {
                propType = PropertyType.ShortText;
            }
            // With listValsRes false and listVals null, the list-values argument below evaluates
            // to null.
            bool listValsRes = false;
            List<String> listVals = null;
            var prop = new InfoItemProperty(
                    propName,
                    propDisplayName,
                    string.Empty,
                    propType,
                    true,
                    true,
                    true,
                    listValsRes,
                    listVals ?? (listValsRes == true ? new List<string>() : null),
                    !isRestricted,
                    !isRequired,
                    propType == PropertyType.Computed,
                    propType == PropertyType.Computed,
                    defaultValueStr
                );


            //Special handling for rich text properties
            if (propertyTypeName == "RichText")
            {
                prop.SetExtraData("RichText", true.ToString());
                prop.SetExtraData("PropertyNoteTextType", "RichText");
                prop.SetExtraData("RichTextMode", "FullHtml");
            }


            // User and UserMulti properties are users-only unless allowsGroups was true, and
            // UserMulti also allows multiple values. The writer never stores allowsGroups, so such
            // properties read from a file written here are users-only.
            if (prop.PropertyType == PropertyType.User || prop.PropertyType == PropertyType.UserMulti)
            {
                if (prop.PropertyType == PropertyType.UserMulti)
                    prop.AllowMultipleValues = true;
                prop.IsUsersOnlyProperty = !allowsGroups;
            }

            //It must be exported as decimal field
            if (prop.PropertyType == PropertyType.Number)
                prop.SetExtraData("Decimals", "0");
            return prop;
        }



        /// <summary>
        /// Returns true only when the document root is a CustomProperties element whose id equals
        /// the given name exactly, with a case-sensitive comparison. A missing or unreadable file,
        /// another root name or a different id gives false.
        /// </summary>
        public static bool ValidateXml(string path, string tdxInfoStoreNameWithoutSpaces)
        {
            try
            {
                XPathDocument doc = new XPathDocument(path);
                XPathNavigator nav = doc.CreateNavigator();
                XPathNodeIterator it = nav.Select("/CustomProperties");
                while (it.MoveNext())
                {
                    XPathNavigator mainHeaderNode = it.Current;
                    string id = mainHeaderNode.GetAttribute("id", "");
                    return tdxInfoStoreNameWithoutSpaces == id;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }


        /// <summary>
        /// value supplies the initial text. After the dialog closes, value receives the text box
        /// contents whichever button closed it, so Cancel still overwrites value; only the returned
        /// DialogResult tells the two apart.
        /// </summary>
        public static DialogResult InputBox(string title, string promptText, ref string value)
        {
            Form form = new Form();
            Label label = new Label();
            TextBox textBox = new TextBox();
            Button buttonOk = new Button();
            Button buttonCancel = new Button();

            form.Text = title;
            // The leading ampersand makes the prompt's first character an access key. A label
            // cannot take focus, so pressing that key moves focus to the text box, the next
            // control in tab order.
            label.Text = "&" + promptText;
            label.TabIndex = 0;

            textBox.Text = value;
            textBox.TabIndex = 1;

            buttonOk.Text = "&OK";
            buttonOk.TabIndex = 2;
            buttonCancel.Text = "&Cancel";
            buttonCancel.TabIndex = 3;
            buttonOk.DialogResult = DialogResult.OK;
            buttonCancel.DialogResult = DialogResult.Cancel;

            label.SetBounds(9, 20, 372, 13);
            textBox.SetBounds(12, 40, 372, 20);
            buttonOk.SetBounds(228, 72, 75, 23);
            buttonCancel.SetBounds(309, 72, 75, 23);

            label.AutoSize = true;
            textBox.Anchor |= AnchorStyles.Right;
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            form.ClientSize = new System.Drawing.Size(396, 107);
            form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
            // Widens the dialog to fit the auto-sized label: at least 300 pixels, or the label's
            // right edge plus 10. A label at x 9 that grows to 400 wide ends at 409, giving a
            // client width of 419.
            form.ClientSize = new System.Drawing.Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.Icon = Branding.WindowsIcon;
            // Enter triggers OK and Escape triggers Cancel, and each closes the dialog with its
            // DialogResult.
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;

            DialogResult dialogResult = form.ShowDialog();
            value = textBox.Text;

            return dialogResult;
        }
    }
}
