/*
 * A WinForms panel that edits a lookup property: the list it reads from, the column shown from
 * that list, and whether multiple values are allowed. The constructor sets the allow-multiple
 * checkbox from the property or its type. UpdateDisplay fills the list and column drop-downs, and
 * for a property not seen before, choosing a list refills the columns through the selection
 * handler. UpdateProperty checks IsValid and then writes the choice back, either as new extra-data
 * entries plus a Field XML fragment, or, for an existing property, as a changed show field
 * followed by rewriting its column values. _property being null is what marks a property as new
 * throughout.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MessageBoxes;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.DE2.SPS2003.Utilities;
using CalneNia;
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.DE2.SPS2003.MetadataEditor
{
	/// <summary>
	/// Summary description for EditPropertyPanel_LookUp.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public class EditPropertyPanelLookUp : EditPropertyPanel
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private Container components = null;
		private GroupBox groupBoxLookup;
		private Label labeListsLookingAt;
		private Label labelColumnsLookingAt;
		private ComboBox comboBoxAvailableLookupLists;
		private ComboBox comboBoxAvailableShowFields;
		/// <summary>
		/// The property set whose owning list is found through the info store; it decides the owner
		/// list used by every lookup below.
		/// </summary>
		private readonly InfoItemPropertySet _infoItemPropertySet;
        private PropertyType _propertyType;
		private CheckBox checkBoxAllowMultipleValues;
		/// <summary>
		/// Placeholder shown in the list drop-down when an existing property's target list cannot
		/// be resolved.
		/// </summary>
		private const string LISTNOTFOUND = @"<Target List Not Found>";

		public EditPropertyPanelLookUp(InfoStore infoStore, PropertyType propertyType, InfoItemProperty property, InfoItemPropertySet infoItemPropertySet)
		: base(infoStore, propertyType, property)
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			// Both fields must be set before UpdateLookUpDisplay, which reads _propertyType.
			_propertyType = propertyType;
			_infoItemPropertySet = infoItemPropertySet;
			UpdateLookUpDisplay();
		}

		/// <summary>
		/// For a new property, the checkbox is ticked only for the multi-value lookup type; for an
		/// existing one, it mirrors AllowMultipleValues. A single-value restricted lookup always
		/// disables the checkbox afterwards.
		/// </summary>
		private void UpdateLookUpDisplay()
		{
			if (_property == null)
			{
				if (_propertyType == PropertyType.SPS2003MultiRestrictedLookup)
				{
					checkBoxAllowMultipleValues.Checked = true;
				}
				else
				{
					checkBoxAllowMultipleValues.Checked = false;
				}
			}
			else
			{
				if (_property.AllowMultipleValues)
				{
					checkBoxAllowMultipleValues.Checked = true;
				}
				else
				{
					checkBoxAllowMultipleValues.Checked = false;
				}
			}

			if (_propertyType == PropertyType.SPS2003RestrictedLookup)
			{
				checkBoxAllowMultipleValues.Enabled = false;
			}
		}

		private void InitializeComponent()
		{
			this.labeListsLookingAt = new System.Windows.Forms.Label();
			this.labelColumnsLookingAt = new System.Windows.Forms.Label();
			this.comboBoxAvailableLookupLists = new System.Windows.Forms.ComboBox();
			this.comboBoxAvailableShowFields = new System.Windows.Forms.ComboBox();
			this.groupBoxLookup = new System.Windows.Forms.GroupBox();
			this.checkBoxAllowMultipleValues = new System.Windows.Forms.CheckBox();
			this.groupBoxLookup.SuspendLayout();
			this.SuspendLayout();
			// 
			// labeListsLookingAt
			// 
			this.labeListsLookingAt.AutoSize = true;
			this.labeListsLookingAt.Location = new System.Drawing.Point(6, 16);
			this.labeListsLookingAt.Name = "labeListsLookingAt";
			this.labeListsLookingAt.Size = new System.Drawing.Size(107, 13);
			this.labeListsLookingAt.TabIndex = 0;
			this.labeListsLookingAt.Text = "Get information from: ";
			// 
			// labelColumnsLookingAt
			// 
			this.labelColumnsLookingAt.AutoSize = true;
			this.labelColumnsLookingAt.Location = new System.Drawing.Point(6, 68);
			this.labelColumnsLookingAt.Name = "labelColumnsLookingAt";
			this.labelColumnsLookingAt.Size = new System.Drawing.Size(78, 13);
			this.labelColumnsLookingAt.TabIndex = 1;
			this.labelColumnsLookingAt.Text = "In this column: ";
			// 
			// comboBoxAvailableLookupLists
			// 
			this.comboBoxAvailableLookupLists.FormattingEnabled = true;
			this.comboBoxAvailableLookupLists.Location = new System.Drawing.Point(6, 38);
			this.comboBoxAvailableLookupLists.Name = "comboBoxAvailableLookupLists";
			this.comboBoxAvailableLookupLists.Size = new System.Drawing.Size(222, 21);
			this.comboBoxAvailableLookupLists.TabIndex = 2;
			this.comboBoxAvailableLookupLists.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxAvailableLookupLists.SelectedValueChanged += new EventHandler(this.comboBoxListsForLookingAt_SelectedValueChanged);
			// 
			// comboBoxAvailableShowFields
			// 
			this.comboBoxAvailableShowFields.FormattingEnabled = true;
			this.comboBoxAvailableShowFields.Location = new System.Drawing.Point(6, 90);
			this.comboBoxAvailableShowFields.Name = "comboBoxAvailableShowFields";
			this.comboBoxAvailableShowFields.Size = new System.Drawing.Size(222, 21);
			this.comboBoxAvailableShowFields.TabIndex = 3;
			this.comboBoxAvailableShowFields.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboBoxAvailableShowFields.SelectedIndexChanged += new EventHandler(this.comboBoxAvailableShowFields_SelectedIndexChanged);
			// 
			// groupBoxLookup
			// 
			this.groupBoxLookup.Controls.Add(this.checkBoxAllowMultipleValues);
			this.groupBoxLookup.Controls.Add(this.labeListsLookingAt);
			this.groupBoxLookup.Controls.Add(this.comboBoxAvailableLookupLists);
			this.groupBoxLookup.Controls.Add(this.comboBoxAvailableShowFields);
			this.groupBoxLookup.Controls.Add(this.labelColumnsLookingAt);
			this.groupBoxLookup.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBoxLookup.Location = new System.Drawing.Point(3, 2);
			this.groupBoxLookup.Name = "groupBoxLookup";
			this.groupBoxLookup.Size = new System.Drawing.Size(234, 185);
			this.groupBoxLookup.TabIndex = 122;
			this.groupBoxLookup.TabStop = false;
			this.groupBoxLookup.Text = "LookUp:";
			// 
			// checkBoxAllowMultipleValues
			// 
			this.checkBoxAllowMultipleValues.AutoSize = true;
			this.checkBoxAllowMultipleValues.Location = new System.Drawing.Point(6, 127);
			this.checkBoxAllowMultipleValues.Name = "checkBoxAllowMultipleValues";
			this.checkBoxAllowMultipleValues.Size = new System.Drawing.Size(123, 17);
			this.checkBoxAllowMultipleValues.TabIndex = 4;
			this.checkBoxAllowMultipleValues.Text = "Allow multiple values";
			this.checkBoxAllowMultipleValues.UseVisualStyleBackColor = true;
			// 
			// EditPropertyPanelLookUp
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBoxLookup);
			this.Name = "EditPropertyPanelLookUp";
			this.Size = new System.Drawing.Size(245, 198);
			this.groupBoxLookup.ResumeLayout(false);
			this.groupBoxLookup.PerformLayout();
			this.ResumeLayout(false);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Overwritten abstract methods
		/// <summary>
		/// Toggles between the two restricted lookup types through the PropertyType setter, which
		/// also updates the checkbox; any other type becomes SPS2003RestrictedLookup.
		/// </summary>
		public override void ReplacePropertyType()
		{
			if (PropertyType == PropertyType.SPS2003RestrictedLookup)
				PropertyType = PropertyType.SPS2003MultiRestrictedLookup;
			else
				PropertyType = PropertyType.SPS2003RestrictedLookup;
		}

		/// <summary>
		/// Invalid when the list drop-down shows the not-found placeholder or no show field is
		/// chosen; UpdateProperty relies on this before casting the selected items.
		/// </summary>
		public override bool IsValid()
		{
			if (0 == string.Compare(comboBoxAvailableLookupLists.SelectedText, LISTNOTFOUND, true) ||
				comboBoxAvailableShowFields.SelectedItem == null)
			{
				return false;
			}
			return true;
		}

		public override void UpdateDisplay()
		{
			// Both drop-downs are cleared on each call, so repeated calls do not pile up entries;
			// with no owner list they stay empty.
			comboBoxAvailableLookupLists.Items.Clear();
			comboBoxAvailableShowFields.Items.Clear();
			comboBoxAvailableLookupLists.DisplayMember = "DisplayName";
			var ownerList = GetLookupPropertyOwnerList();
			if (ownerList == null)
			{
				return;
			}
			if (_property == null)
			{//in case of a Lookup that we never saw before, not imported...
				// For a new property, the drop-down offers the visible lists of the owner's site,
				// and the owner list is preselected by exact display name. When it is found, that
				// selection change raises SelectedValueChanged, whose handler fills the show-field
				// drop-down.
				comboBoxAvailableLookupLists.Items.AddRange(GetAvailableListsToLookUp().ToArray());
				string ownerListDispalyName = ownerList.DisplayName;
                comboBoxAvailableLookupLists.SelectedIndex = comboBoxAvailableLookupLists.FindStringExact(ownerListDispalyName);
			}
			else
			{
                // For an existing property, the target list is fixed: only the resolved list is
                // offered and the list drop-down is locked.
                string idOfListLookingAt = ((SPS2003InfoItemProperty) _property).IdOfListLookingAt;
				SPS2003BaseList availableListLookingAt = GetListLookingAt(idOfListLookingAt);
				comboBoxAvailableLookupLists.Enabled = false;
				comboBoxAvailableShowFields.Enabled = true;
				if (availableListLookingAt != null)
				{
					comboBoxAvailableLookupLists.Items.Add(availableListLookingAt);
					string listLookingAtDisplayname = availableListLookingAt.DisplayName;
					comboBoxAvailableLookupLists.SelectedIndex = comboBoxAvailableLookupLists.FindStringExact(listLookingAtDisplayname);
					string strSelectedShowField = ((SPS2003InfoItemProperty) _property).PropertyLookingAt;
					PopulateShowFieldDropDown(availableListLookingAt, ownerList, strSelectedShowField);
					// A sealed property keeps its show field read-only even when the target list
					// is found.
					comboBoxAvailableShowFields.Enabled = !_property.IsSealed;
				}
				else
				{
					// The unresolved target is shown as the placeholder, the user is told, and the
					// show field cannot be chosen, so IsValid fails.
					comboBoxAvailableLookupLists.Items.Add(LISTNOTFOUND);
					comboBoxAvailableLookupLists.SelectedIndex = 0;
                    MessageBoxManager.Instance.Show(this, "Lookup.TargetListNotFound", _property, ownerList.Name);
					comboBoxAvailableShowFields.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Writes the panel's choices into the given property. When IsValid fails, the property is
		/// left as it was and the attempt is only logged.
		/// </summary>
		public override void UpdateProperty(InfoItemProperty property)
		{
			if (!IsValid())
			{//if selected lookup list is not valid we keep the original property 
				Log.WriteLine(LogLevel.DEBUG, this, "Failed updating Lookup property '{0}'", property.Name);
				return;
			}
            SPS2003BaseList curListForLookingAt = (SPS2003BaseList)comboBoxAvailableLookupLists.SelectedItem;
            var selectedShowField = (ShowFieldNameTitlePair)comboBoxAvailableShowFields.SelectedItem;
			// The checkbox is copied before any early return below, so for an existing property it
			// is saved even when the show field is unchanged.
			property.AllowMultipleValues = checkBoxAllowMultipleValues.Checked;
            string oldShowField = ((SPS2003InfoItemProperty)property).PropertyLookingAt;
            string newShowField = selectedShowField.ShowFieldName;
			string listId = string.Empty; bool isGuid = false;
		    bool changed;
		    // For an existing property, work continues only if the show field changed, compared
		    // case-insensitively; for a new one, changed stays false and isGuid stays false, so
		    // the list is stored by name.
		    if (_property != null)
		    {
		        changed = string.Compare(oldShowField, newShowField, true) != 0;
		        if (changed)
		        {
		            listId = ((SPS2003InfoItemProperty) property).IdOfListLookingAt;
		            isGuid = Utils.IsGuid(listId);
		        }
		        else
                    return;
            }
            else
                changed = false;
			// Without a GUID, the list is referenced by its Name, as in the saved XML.
			if (isGuid == false)
			{
                listId = curListForLookingAt.Name; //that's how it was saved in the xml
			}
			else
			{//its a guid to save only on export time
				// A stored GUID is rewritten in the default format when it equals the selected
				// list's Guid, or in braced "b" format when it equals the Uid of the list's source
				// XML generator. If neither matches, the original string is kept.
				if (object.Equals(curListForLookingAt.Guid, new Guid(listId)))
				{
					listId = curListForLookingAt.Guid.ToString();
				}
				else if (curListForLookingAt.SourceXml != null)
				{
                    SPS2003BaseListSourceXmlGenerator sourceGenerator = (SPS2003BaseListSourceXmlGenerator)curListForLookingAt.SourceXml;
				    Guid guidCheck = sourceGenerator.Uid;
					if (object.Equals(guidCheck,new Guid(listId)))
					{
						listId = guidCheck.ToString("b");
					}
				}
			}

			// For a changed show field, only the ShowField entry is replaced. If that throws, the
			// method returns before column values are rewritten.
			if (changed)
			{//This is a Lookup property
                try
                {
                    property.SetExtraData("ShowField", newShowField);
                }
                catch (Exception)
                {
                    return;
                }
            }
			else //Build NEW xml entry will be added to the property and saved on Disk
			{
				// A new property gets a Field element carrying Type, List and ShowField. The same
				// three values are also stored as separate extra-data entries, next to the
				// serialized element.
				XmlDocument xmlDoc = new XmlDocument();
				XmlNode root = xmlDoc.CreateNode(XmlNodeType.Element, "Field", "".ToString());
				xmlDoc.AppendChild(root);
				XmlUtils.AddAttribute(root, "Type", property.PropertyType.ToString());
				XmlUtils.AddAttribute(root, "List", listId);
				XmlUtils.AddAttribute(root, "ShowField", newShowField);
				property.SetExtraData("Type", property.PropertyType.ToString());
				property.SetExtraData("List", listId);
                property.SetExtraData("ShowField", newShowField);
				property.SetExtraData("PropertyExtraAttributesEntry", xmlDoc.OuterXml);
			}

            // Existing column values are then brought in line with the new show field, given the
            // old one to map from.
            if (changed)
                ((SPS2003InfoItemProperty)property).ModifyLookupColumnValues(oldShowField);
		}

        /// <summary>
        /// Fills the show-field drop-down from the info store's candidate columns and selects the
        /// one named strSelectedField, compared case-insensitively; if several match, the last one
        /// wins. Each entry shows the display name, plus its authoring info when present, and
        /// carries the original name entry if one exists, else the property name. A null or empty
        /// selection clears the choice. A name that is not found triggers one of two messages,
        /// depending on whether the target list has that column at all.
        /// </summary>
        private void PopulateShowFieldDropDown(SPS2003BaseList lookupToList, SPS2003BaseList ownerList, string strSelectedField)
		{
			//This function takes care of testing local fields vs remote fields, it checks the id and then the name of the list
			var availableProperties = ((SPS2003InfoStore) _infoStore).GetAvaliableShowFieldForLookupList(lookupToList, ownerList, null);
			comboBoxAvailableShowFields.Items.Clear();
			comboBoxAvailableShowFields.DisplayMember = "ShowFieldTitle";
			comboBoxAvailableShowFields.ValueMember = "ShowFieldName";
			bool bFoundSelectedIndex = false;
			foreach (SPS2003InfoItemProperty infoItemProperty in availableProperties)
			{
				ShowFieldNameTitlePair curTitleNamePair = new ShowFieldNameTitlePair();
				if (!string.IsNullOrEmpty(infoItemProperty.AuthoringInfo))
				{
					curTitleNamePair.ShowFieldTitle = infoItemProperty.DisplayName + " " + infoItemProperty.AuthoringInfo + " ";
				}
				else
				{
					curTitleNamePair.ShowFieldTitle = infoItemProperty.DisplayName;
				}

				string of = infoItemProperty.GetExtraData("PropertyOrigNameEntry");
				if (!string.IsNullOrEmpty(of))
				{
					curTitleNamePair.ShowFieldName = of;
				}
				else
				{
					curTitleNamePair.ShowFieldName = infoItemProperty.Name;
				}
				int newItemIndex = comboBoxAvailableShowFields.Items.Add(curTitleNamePair);
				if (string.Compare(curTitleNamePair.ShowFieldName, strSelectedField, true) == 0)
				{
					comboBoxAvailableShowFields.SelectedIndex = newItemIndex;
					bFoundSelectedIndex = true;
				}
			}
			if (string.IsNullOrEmpty(strSelectedField))
			{
				comboBoxAvailableShowFields.SelectedIndex = -1;

			}
			if (!string.IsNullOrEmpty(strSelectedField) && !bFoundSelectedIndex)
			{
                if (!lookupToList.ChildrenPropertySet.ContainsKey(strSelectedField))
				{
					Log.WriteLine(LogLevel.DEBUG, " Could not find the target property '{0}' in the list '{1}'", strSelectedField, lookupToList.Url);
                    MessageBoxManager.Instance.Show(this, "Lookup.TargetPropertyNotFound", strSelectedField, lookupToList.Name);
				}
				else
				{
					Log.WriteLine(LogLevel.DEBUG, " The target property '{0}' of the list '{1}' cannot be looked up.", strSelectedField, lookupToList.Url);

                    MessageBoxManager.Instance.Show(this, "Lookup.TargetPropertyCannotBeLookedup", strSelectedField, lookupToList.Name);
				}
			}		
		}

        /// <summary>
        /// The first SPS2003BaseList that uses this panel's property set, or null when there is
        /// none.
        /// </summary>
        private SPS2003BaseList GetLookupPropertyOwnerList()
		{
			return _infoStore.GetCompositesUsingChildrenPropertySet(_infoItemPropertySet).OfType<SPS2003BaseList>().FirstOrDefault();			
		}
		#endregion Overwritten abstract methods

        /// <summary>
        /// Visible lists of the site that holds the owner list. When there is no owner list, or its
        /// parent site is not an SPS2003Wss, this yields an empty set.
        /// </summary>
        private IEnumerable<SPS2003BaseList> GetAvailableListsToLookUp()
		{
            var curList = GetLookupPropertyOwnerList();
            if (curList == null) return new List<SPS2003BaseList>(0);
            var wss = curList.GetParentSite() as SPS2003Wss;
            if (wss == null) return new List<SPS2003BaseList>(0);

            HashSet<SPS2003BaseList> subchildren = new HashSet<SPS2003BaseList>();
		    foreach (SPS2003BaseList child in wss.Children.OfType<SPS2003BaseList>())
		    {
		        if (child.IsHidden == false)
		            subchildren.Add(child);
		    }
		    return subchildren;
        }
	

        /// <summary>
        /// Resolves an existing property's target list. "Self", in any case, means the owner list.
        /// Otherwise the code walks up from the owner to the first SPS2003Wss or SPS2003HomeArea;
        /// when a web ID is stored, it walks on to a root site instead. If the stored web ID
        /// differs from that web's WebID, the matching web is searched for. The list is then looked
        /// up there, falling back to the owner's parent site when the web search found nothing. An
        /// empty list ID, a failed walk, or a web that is both Wss and Area yields null.
        /// </summary>
        private SPS2003BaseList GetListLookingAt(string listLookingAt)
		{
            var possiblelists = _infoStore.GetCompositesUsingChildrenPropertySet(_infoItemPropertySet);
			if (possiblelists == null) return null;
            var linkownerList = possiblelists.FirstOrDefault(); 
			if (linkownerList == null) return null;

			if (0 == string.Compare(listLookingAt, "Self",true))
				return linkownerList as SPS2003BaseList;

		    // Assume that "looking at" was originally saved as a web ID
		    string idOfWebLookingAt = ((SPS2003InfoItemProperty) _property).GetIdOfWebLookingAt();
            var listLocation = Utils.IsGuid(idOfWebLookingAt)
			                      ? new Guid(idOfWebLookingAt)
			                      : Guid.Empty;

		    var webToLookInto = linkownerList;

		    while (webToLookInto != null)
		    {
                if ((webToLookInto is SPS2003Wss || webToLookInto is SPS2003HomeArea) &&
                    (string.IsNullOrEmpty(idOfWebLookingAt) || webToLookInto is ISPS2003RootSite))
		            break;
		        webToLookInto = webToLookInto.Parent;
		    }

            if (webToLookInto == null || (webToLookInto is SPS2003Wss && webToLookInto is SPS2003Area))
                return null;

		    if (!string.IsNullOrEmpty(idOfWebLookingAt) &&
		        ((SPS2003Wss) webToLookInto).WebID != listLocation)
                webToLookInto = LookupUtils.GetMatchingWebLookingAt((SPS2003RootWss)webToLookInto, listLocation, listLookingAt);

		    if (!string.IsNullOrEmpty(listLookingAt))
            {
                webToLookInto = webToLookInto ?? ((SPS2003BaseList) linkownerList).GetParentSite();
                return LookupUtils.GetMatchingListLookingAt((SPS2003Site) webToLookInto, listLookingAt);
		    }

		    return null;
		}

		/// <summary>
		/// Only a new property's show fields follow the chosen list, and they start with no
		/// selection; an existing property's list drop-down is locked anyway.
		/// </summary>
		private void comboBoxListsForLookingAt_SelectedValueChanged(object sender, EventArgs e)
		{
			if (_property == null) // if not lookup we need to reset the fields
                PopulateShowFieldDropDown((SPS2003BaseList)comboBoxAvailableLookupLists.SelectedItem, GetLookupPropertyOwnerList(), null);
		}

		/// <summary>
		/// Any show-field choice enables the OK button, so the panel must sit directly inside an
		/// EditPropertyForm, or the cast fails.
		/// </summary>
		private void comboBoxAvailableShowFields_SelectedIndexChanged(object sender, EventArgs e)
		{
			((EditPropertyForm)Parent).EnableOkButton();
		}

		/// <summary>
		/// Acts only on an actual change. The multi-value type ticks and enables the checkbox, and
		/// any other type unticks it. The single-value restricted type also disables it, while
		/// other types leave its Enabled state as it was.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private PropertyType PropertyType
		{
			get
			{
				return _propertyType;
			}
			set
			{
				if (PropertyType != value)
				{
					_propertyType = value;
					if (_propertyType == PropertyType.SPS2003MultiRestrictedLookup)
					{
						checkBoxAllowMultipleValues.Checked = true;
						checkBoxAllowMultipleValues.Enabled = true;
					}
					else
					{
						checkBoxAllowMultipleValues.Checked = false;
					}
					if (_propertyType == PropertyType.SPS2003RestrictedLookup)
					{
						checkBoxAllowMultipleValues.Enabled = false;
					}
				}
			}
		}

        /// <summary>
        /// Drop-down item for a show field. DisplayMember and ValueMember name these two properties
        /// as strings, so renaming them breaks the binding.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
        private class ShowFieldNameTitlePair
        {
            public string ShowFieldName { get; set; }
            public string ShowFieldTitle { get; set; }
        }
    }
}
