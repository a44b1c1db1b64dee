/*
 * SharePoint 2010 info store built on the 2007 store. It tags its network configuration as SP2010,
 * supplies the 2010 reader, committer and visual manager, and refuses external lists and folder
 * metadata assignment. It also decides which fields of a lookup target list can be offered as show
 * fields: GetAvaliableShowFieldForLookupList filters the target list's properties by type, and
 * ShouldBeCountRelated adds lookup fields that point back at the owner list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MetaData;
using PropertyType = Talnelio.DE2.BusinessLogic.PropertyType;
using Utils = Talnelio.Common.Utils;

namespace Talnelio.DE2.SPS2003
{
    public class SPS2010InfoStore:SPS2007InfoStore
    {
        public SPS2010InfoStore()
            : base(InfoStoreType.SPS2010)
        {
		}

        protected SPS2010InfoStore(InfoStoreType type)
			: base(type)
		{   
		}

        internal override SPS2003NetworkConfigurationWrapper CreateNetworkConfiguration(string serverName, string userName, string password)
        {
            return new SPS2003NetworkConfigurationWrapper(serverName, userName, password)
                       {
                           SharePointType = SharePointType.SP2010
                       };
        }
		
        public override string Title
        {
			get 
				{ return String.Format("{0} SharePoint 2010", _infoProject == null || Location == InfoStoreLocation.Source ? "Source" : "Target"); }
		}
		
		public override bool SupportsAssignFolderMetadata
		{
			get { return false; }
		}

		public override InfoStoreVisualManager CreateVisualManager()
		{
			return new SPS2010InfoStoreVisualManager(this);
		}

		/// <summary>
		/// External lists cannot be created. Every other template type is allowed.
		/// </summary>
		public override bool IsCreatableListType(int type)
		{
			if (type == (int)SPListTemplateType.ExternalList)
			{
				return false;
			}
			return true;
		}

		public override IReader CreateReader()
		{
			return new SPS2010Reader(this);
		}

		protected override ICommitter CreateCommitter()
		{
			return new SPS2010Committer(this);
		}

		/// <summary>
		/// Only visible SPS2003 properties whose names are not in excludedShowFields are
		/// considered. A null exclusion array excludes nothing.
		/// </summary>
		public override IEnumerable<SPS2003InfoItemProperty> GetAvaliableShowFieldForLookupList(SPS2003BaseList lookupToList, SPS2003BaseList ownerList, string[] excludedShowFields)
		{
			List<SPS2003InfoItemProperty> result = new List<SPS2003InfoItemProperty>(0);

			foreach (InfoItemProperty prop in lookupToList.ChildrenPropertySet.Properties)
			{
				if (prop is SPS2003InfoItemProperty)
				{	
					SPS2003InfoItemProperty spsProperty = (SPS2003InfoItemProperty)prop;
						
					if (spsProperty.IsHiddenField == false)
					{	
						if (excludedShowFields == null || Array.IndexOf(excludedShowFields, spsProperty.Name) < 0)
						{	
							PropertyType propType = GetPropertyType(prop);
							// Text, Note, File and Attachments always qualify. Lookup qualifies
							// only when EnableLookup is set, and XML only when its OutputType
							// extra data equals the Text type name. Other types are not added
							// here.
							switch (propType)
							{
								case PropertyType.Text:
								case PropertyType.Note:
								case PropertyType.File:
								case PropertyType.Attachments:
								{
									result.Add(spsProperty);
									break;
								}
								case PropertyType.Lookup:
								{
									if (spsProperty.EnableLookup)
									{
										result.Add(spsProperty);
									}
									break;
								}
                                case PropertyType.XML:
									{
										string outputType;
										if (spsProperty.ExtraDataCloned.TryGetValue("OutputType", out outputType))
										{
											if (outputType == PropertyType.Text.ToString())
											{
												result.Add(spsProperty);
											}
										}
										break;
									}
							}
							// This check runs whatever the switch decided, so it can add lookup
							// fields of types the switch skipped.
							if (ShouldBeCountRelated(spsProperty, lookupToList, ownerList))
							{
								result.Add(spsProperty);
							}
						}
					}
				}
			}			
			return result;
		}



		/// <summary>
		/// Returns true for a single-value lookup field, not already CountRelated, whose target is
		/// the owner list while the lookup target list is a different list or has no Guid or name.
		/// </summary>
		private static bool ShouldBeCountRelated(SPS2003InfoItemProperty field, SPS2003BaseList lookupToList, SPS2003BaseList ownerList)
		{

			bool result = false;
			string listLookingAt = field.IdOfListLookingAt;

			// Keeps only the part after the first '/', so "a/b" becomes "b".
			int indexOfList = listLookingAt.IndexOf('/');
			if (indexOfList != -1)
			{
				listLookingAt = listLookingAt.Substring(indexOfList + 1);
			}

			if (field.IsLookupProperty && ownerList.Name != string.Empty)
			{
				Guid listLookingAtGuid;
				// When the owner list has no Guid, a non-internal lookup is matched by the owner's
				// name instead, and the name branch below decides.
				if (ownerList.Guid == Guid.Empty && !string.IsNullOrEmpty(listLookingAt) && !field.IsInternalLookupProperty) { listLookingAt = ownerList.Name; }
				if (Utils.IsGuid(listLookingAt))
				{
					listLookingAtGuid = new Guid(listLookingAt);
					result = listLookingAtGuid != null && (!(lookupToList.Guid.Equals(ownerList.Guid)) || lookupToList.Guid == Guid.Empty)	&& listLookingAtGuid.Equals(ownerList.Guid) && !field.CountRelated && (!field.AllowMultipleValues);
				}
				else
				{
					// Names are compared case-insensitively. For example, with lookup target
					// "Customers", owner "Orders" and field target "orders", a single-value field
					// not already CountRelated returns true.
					result = (string.Compare(lookupToList.Name, ownerList.Name, true) != 0 || lookupToList.Name == string.Empty)&& string.Compare(listLookingAt, ownerList.Name, true) == 0 && !field.CountRelated && (!field.AllowMultipleValues);
				}
			}

			return result;
		}
	}
}
