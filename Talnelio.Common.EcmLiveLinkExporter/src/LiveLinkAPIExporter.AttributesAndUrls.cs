namespace Talnelio.Common.EcmLiveLinkExporter
{
	#region Using Section
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using System.Web;
	using System.Threading;
	using System.Xml;
	using System.Windows.Forms;
	using System.Linq;
	using System.Net.Mail;

	using Newtonsoft.Json.Linq;

	using Pri.LongPath;

	using Talnelio.Common;
	using Talnelio.Common.EcmExporter;
	using Talnelio.Common.EcmExporter.Interfaces;

	using com.opentext.api;
	using HtmlAgilityPack;
	using Microsoft.Win32;
	#endregion

	/// <summary>
	/// Summary description for LiveLinkAPIExporter.
	/// </summary>
	public partial class LiveLinkAPIExporter : PauseAndResume, IEcmXmlStoreExporter, Talnelio.Common.EcmExporter.IFolderByIdResolver,ISecurityExporter
	{
		#region Fields and properties Section
        public Dictionary<string, List<string>> SkippedGroupsWithTheirSubGroupCount { get; set; }

        public Dictionary<string, int> GroupWithMaximumUsers { get; set; }

		#endregion

	
		#region LLValue Methods

		private LLValue GetObjectAttributes(int voluemId, int nodeId, int versionNumber, LLValue catId)
		{
			if (!_customOptions.ExportCategories || _llVersionMajor < 9)
			{
				return null;
			}

			return GetObjectAttributes(LLValueUtil.BuildObjLLValue(voluemId, nodeId, versionNumber), catId);
		}

		private LLValue GetObjectAttributes(LLValue objId, LLValue catId)
		{
			if (!_customOptions.ExportCategories || _llVersionMajor < 9)
			{
				return null;
			}
			LLValue attributes = new LLValue().setAssocNotSet();

			// If user paused execution, wait until it ends
			if (_psi.PausedSignaled)
			{
				this.WaitOne();
			}

			// ObjLLValue is the value returned earlier by GetObjectCategories,
			// catId is the id of a category to retrieve attributes, if not set - retrieve attributes of all object's categories
			int status = _llsessionImpers.GetObjectAttributesEx(objId, catId, attributes);
			CheckStatusResult(status);
			return attributes;
		}

		/// <summary>
		/// Gets all categories that this node has.
		/// </summary>
		/// <param name="volumeId">Node's volume Id.</param>
		/// <param name="objId">Node's Id.</param>
		/// <param name="objVersion">Node's Version</param>
		/// <returns></returns>
		private LiveLinkCategory[] GetObjectCategories(int volumeId, int objId, int objVersion = 0)
		{
			if (!_customOptions.ExportCategories || _llVersionMajor < 9)
			{
				return new LiveLinkCategory[0];
			}

			List<LiveLinkCategory> categories = new List<LiveLinkCategory>();

			// Get categories details
			foreach (LLValue objLLValue in GetObjectCategoryIDs(volumeId, objId, objVersion))
			{
				int categoryVersion = objLLValue.toInteger("Version");
				int categoryId = objLLValue.toInteger("ID");
				string categoryName = LLValueUtil.GetValue(objLLValue, "DisplayName");
				
				categories.Add(new LiveLinkCategory(categoryId, categoryName, categoryVersion, objLLValue));
			}

			return categories.ToArray();
		}

		/// <summary>
		/// Gets all attributes that a node has with their values.
		/// </summary>
		/// <param name="propSetName"></param>
		/// <param name="volumeId">Node's volume Id.</param>
		/// <param name="objId">Node's Id.</param>
		/// <param name="objVersion">Node's Version</param>
		/// <param name="category"></param>
		/// <returns></returns>
		private Dictionary<LiveLinkAttribute, object> GetObjectAttributes(string propSetName, int volumeId, int objId, int objVersion, LiveLinkCategory category)
		{
			Dictionary<LiveLinkAttribute, object> attributes = new Dictionary<LiveLinkAttribute, object>();

			if (!_customOptions.ExportCategories || _llVersionMajor < 9)
			{
				return attributes;
			}

			// If user paused execution, wait until it ends
			if (_psi.PausedSignaled)
			{
				this.WaitOne();
			}

			//Get attribute infos
			LLValue catAttrs = GetObjectAttributes(volumeId, objId, objVersion, category.LLCatID);
			if (catAttrs == null)
			{
				return attributes;
			}

			//Get all attribute names
			LLValue catAttrNames = new LLValue().setAssocNotSet();
			int status = _llsessionImpers.AttrListNames(catAttrs, null, catAttrNames);
			CheckStatusResult(status);

			LLValueEnumeration catAttrEnum = catAttrNames.enumerateValues();
			//Cycle over category attributes
			while (catAttrEnum.hasMoreElements())
			{
				// If user paused execution, wait until it ends
				if (_psi.PausedSignaled)
				{
					this.WaitOne();
				}

				string attributeName = LLValueUtil.GetValue(catAttrEnum.nextValue());

				try
				{
					//Get attribute info
					LLValue attributeInfo = new LLValue().setAssocNotSet();
					status = _llsessionImpers.AttrGetInfo(catAttrs, attributeName, null, attributeInfo);
					CheckStatusResult(status);

					//Get attr value
					LiveLinkAttribute attr = LiveLinkAttribute.CreateLiveLinkAttribute(attributeInfo, propSetName, _customOptions.ExportMultiValueAsText, category);

					LLValue values = new LLValue().setAssocNotSet();
					status = _llsessionImpers.AttrGetValues(catAttrs, attributeName, 0, null, values);
					CheckStatusResult(status);

					if (attr.TypeId == (int)ATTR_TYPES.ATTR_TYPE_SET)
					{
						LLValueEnumeration magicEnum = attributeInfo.toValue("Children").enumerateValues();

						int magicMaxRows = attributeInfo.toInteger("MaxRows");
						
						//We imported just merged a set value
						ArrayList magicArraylist = new ArrayList();

						//Added to differentiate between the attribute values we are specifying in case we are going for more than one value type (dynamic set traversal)- By default its 1.
						List<string> magicEnumNames = new List<string>();

						//cycle over all attributes in the set
						while (magicEnum.hasMoreElements())
						{
							// If user paused execution, wait until it ends
							if (_psi.PausedSignaled)
							{
								this.WaitOne();
							}

							LLValue magicAttr = magicEnum.nextValue();

							LLValueEnumeration valuesEnum = values.enumerateValues();

							int j = 0;
							string magicName = string.Empty;
							magicArraylist = new ArrayList();
							while (valuesEnum.hasMoreElements())
							{
								LLValue currentMagicSetValue = valuesEnum.nextValue();
								magicName = LLValueUtil.GetValue(magicAttr, "RegionName");
							if (currentMagicSetValue.isDefined())
							{
								//check whether more than one value has to be imported for a set
								if (_customOptions.MergeAttributesSetValue)
								{
									string magicNodeId = magicAttr.toString("ID");

									int type = magicAttr.toInteger("Type");

									int magicnumberofrows = magicAttr.toInteger("MaxRows") * magicMaxRows;

									//Gets the Livelink data types, just to determine if FLEX fields are date or string
									int outputType;
									LiveLinkAttribute.GetEcmType(magicAttr, magicnumberofrows, _customOptions.ExportMultiValueAsText, out outputType);

									object val =
										LiveLinkAttribute.ConvertAttributeValue(
											values.toValue(j).toValue(magicNodeId).toValue("Values"),
											outputType);

									if (val != null)
									{
										if (val is ArrayList)
										{
											magicArraylist.AddRange((ArrayList)val);
										}
										else
										{
											magicArraylist.Add(val);
										}
									}
									if (j == 0) // always for the first dynamic set name else nothing to do.
									{
										//creates a new property with value.
										LiveLinkAttribute magicAttribute = LiveLinkAttribute.CreateLiveLinkAttribute(magicName, attributeName, magicAttr,
																																  propSetName, false,
																																  _customOptions.ExportMultiValueAsText, magicMaxRows, category, null);

										attributes[magicAttribute] = magicArraylist;
									}
								}
								else
								{
									//Added to differentiate between the attribute values we are specifying in case we are going for more than one value type (dynamic set traversal)- By default its 1.
									int counter = 1;
									while (magicEnumNames.Contains(magicName))
									{
										magicName = magicName + counter;
										counter++;
									}
									//Plus sign is for appending the number to the above names.
									magicEnumNames.Add(magicName);

									LiveLinkAttribute magicAttribute = LiveLinkAttribute.CreateLiveLinkAttribute(magicName, attributeName, magicAttr,
																																  propSetName, false,
																																  _customOptions.ExportMultiValueAsText, 1, category, attributes.Keys);
									object val =
										LiveLinkAttribute.ConvertAttributeValue(
											values.toValue(j).toValue(magicAttribute.llId.ToString()).toValue("Values"),
											magicAttribute.TypeId);

									attributes[magicAttribute] = val;
								}
								j++;
								}//currentMagicSetValue.isDefined

							}
						}
					}
					else
					{
						object val = LiveLinkAttribute.ConvertAttributeValue(values, attr.TypeId);
						attributes[attr] = val;
					}			   
				}
				catch (Exception error)
				{
					Log.WriteLine(LogLevel.Error, LogName, "An error occurred while setting attribute '{0}' for Item Id:'{1}' Version: '{2}'", attributeName, objId, objVersion, error);
				}
			}

			return attributes;
		}

		/// <summary>
		/// Gets unique object property set for objId properties, or according to Options.
		/// </summary>
		/// <param name="volumeId">Node's volume Id.</param>
		/// <param name="objId">Node's Id.</param>
		/// <param name="objVersion">Node's Version</param>
		/// <param name="basicPropSet"></param>
		/// <returns></returns>
		private PropertySet GetItemCategoryPropertySet(int volumeId, int objId, int objVersion, PropertySet basicPropSet)
		{
			try
			{
				//We need this unique item identefier per volume and item version.
				string itemAttributesIdentefier = String.Format("{0}:{1}:{2}", volumeId, objId, objVersion);
				
				//Skip reading Categories...
				if (!_customOptions.ExportCategories || _llVersionMajor < 9)
				{
					//Add Attribute cache empty record for this document
					lock (_attrValuesCache)
					{
						_attrValuesCache[itemAttributesIdentefier] = new Dictionary<string, object>();
					}

					return basicPropSet;
				}				

				//Get all object categories
				LiveLinkCategory[] categories = GetObjectCategories(volumeId, objId, objVersion);
				//No categories? Done...
				if (categories.Length == 0)
				{
					//Add Attribute cache empty record for this document
					lock (_attrValuesCache)
					{
						_attrValuesCache[itemAttributesIdentefier] = new Dictionary<string, object>();
					}

					return basicPropSet;
				}

				//sorting the categories by name alphabetically
				SortedList sortedCategories = new SortedList();
				foreach (LiveLinkCategory cat in categories)
				{
					//handle categories with the same name
					if (sortedCategories.ContainsKey(cat.Name))
					{
						sortedCategories.Add(cat.Name + "_" + cat.Id.ToString(), cat);
					}
					else
					{
						sortedCategories.Add(cat.Name, cat);
					}
				}

				StringBuilder newPropSetId = new StringBuilder();
				bool first = true;
				//newPropSetId contains all category names for this item separted by ";"
				foreach (string namekey in sortedCategories.Keys)
				{
					//Append separator if not first
					if (!first)
					{
						newPropSetId.Append("; ");
					}
					first = false;

					newPropSetId.Append(namekey);
					newPropSetId.Append(" Ver ");
					newPropSetId.Append(((LiveLinkCategory)sortedCategories[namekey]).Version);
				}

				//append a "tail" to this id to avoid cases of different base PropSet with same newPropSetId
				newPropSetId.Append(" (" + basicPropSet.Id + ")");

				//If PropertySet does not exists -> create it (Warning: do it thread safe)
				bool isNewCategoriesSet = false;
				PropertySet itemCategoryPropertySet;
				string propSetName = newPropSetId.ToString().Trim();
				lock (_idToPropertySet)
				{
					if (!_idToPropertySet.TryGetValue(propSetName, out itemCategoryPropertySet))
					{
						isNewCategoriesSet = true;
						itemCategoryPropertySet = new PropertySet(propSetName, "", basicPropSet.ForFolder);
						
						//The new property fet will have all attributes from the base property set in the beginning
						itemCategoryPropertySet.AddProperties(basicPropSet.Properties);
						itemCategoryPropertySet.DisplayNameProperty = basicPropSet.DisplayNameProperty;

						//Add to categories property for name of all the categories the item has

						//Property for displaying one category (the first)
						itemCategoryPropertySet.AddProperty(LiveLinkProperties.CategoryProperty);
						itemCategoryPropertySet.AddProperty(LiveLinkProperties.CategoriesProperty);
					}
				}

				//Now retrieve the values of the atttibutes for this item in the various categories and map it to this prop set
				Dictionary<string, object> attributes = new Dictionary<string, object>();
				foreach (LiveLinkCategory category in categories)
				{
					foreach (KeyValuePair<LiveLinkAttribute, object> propPair in GetObjectAttributes(category.Name, volumeId,
																									 objId, objVersion, category))
					{
						try
						{
							if (isNewCategoriesSet)
							{
								itemCategoryPropertySet.AddProperty(propPair.Key);

								//Set choices list dynamically :
								// - check if property type is Choice or State one
								int lastIndex = itemCategoryPropertySet.Properties.Length - 1;
								if ((itemCategoryPropertySet.Properties[lastIndex] as LiveLinkAttribute).TypeId != (int)ATTR_TYPES.ATTR_TYPE_TABLE_KEY_LOOKUP)
								{
									if (itemCategoryPropertySet.Properties[lastIndex].PropertyType == PropertyType.Choice ||
										itemCategoryPropertySet.Properties[lastIndex].PropertyType == PropertyType.State)
									{
										// - if choices are not set
										if (itemCategoryPropertySet.Properties[lastIndex].Choices.Count == 0 &&
											propPair.Value != null)
										{
											itemCategoryPropertySet.Properties[lastIndex].Choices = (ArrayList)propPair.Value;
										}
									}
								}
							}

							attributes[propPair.Key.Id] = (propPair.Value == null) ? string.Empty : propPair.Value;
						}
						catch(Exception e)
						{
							Log.WriteLine(LogLevel.Debug, LogName,
								"An error occured while setting value ='{0}' for Attribute:'{1}', Type:'{2}', Category:'{3}' in Item Id: '{4}' Version: '{5}'",
								propPair.Value, propPair.Key.Title, propPair.Key.PropertyType, category.Name, objId, objVersion, e);
						}						
					}
				}
				lock (_attrValuesCache)
				{
					_attrValuesCache[itemAttributesIdentefier] = attributes;
				}

				return itemCategoryPropertySet;
			}
			catch (StopExportException)
			{
			    //Check if pausing the exporter due to server is busy or server exception
			    if (IsPauseFromError)
			    {
			        Log.WriteLine(LogLevel.Error, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
			        PauseWhileError();//pause the exporter until resume time                    
			    }
			    else
			        throw;
			    return GetItemCategoryPropertySet(volumeId, objId, objVersion, basicPropSet);
			}
			catch (Exception e)
			{
			    Log.WriteLine(LogLevel.Debug, LogName,
			                  "Failed generating item id '{0}' property set. Using base property set '{1}'", objId,
			                  basicPropSet != null ? basicPropSet.Id : "None", e);
			    return basicPropSet;
			}
		}

        private void ReadItemAttributesToCache(int volumeId, int objId, int objVersion, string basicPropSetId)
        {
            if (!_customOptions.ExportCategories || _llVersionMajor < 9)
            {
                return;
            }
            //Get all object categories
            LiveLinkCategory[] categories = GetObjectCategories(volumeId, objId, objVersion);
            //We need this unique item identefier per volume and item version.
            string itemAttributesIdentefier = String.Format("{0}:{1}:{2}", volumeId, objId, objVersion);

            string propSetName = basicPropSetId;
            //Now retrieve the values of the atttibutes for this item in the various categories and map it to this prop set
            Dictionary<string, object> attributes = new Dictionary<string, object>();
            foreach (LiveLinkCategory category in categories)
            {
                Dictionary<LiveLinkAttribute, object> list = new Dictionary<LiveLinkAttribute, object>();
                try
                {
                    list = GetObjectAttributes(propSetName, volumeId,
                                                                                     objId, objVersion, category);
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.Warning, LogName,
                                  "Failed generating item id '{0}' Version '{1}' property set. Using base property set '{2}' from ReadItemAttributesToCache", objId, objVersion, basicPropSetId!=null ? basicPropSetId : "None", e);
                }
                foreach (KeyValuePair<LiveLinkAttribute, object> propPair in list)
                {
                    attributes[propPair.Key.Id] = propPair.Value;
                }
            }
            lock (_attrValuesCache)
            {
                _attrValuesCache[itemAttributesIdentefier] = attributes;
            }

        }

		/// <summary>
		/// Clears the cache after retriving the information.
		/// </summary>
		/// <param name="volumeId"></param>
		/// <param name="objId"></param>
		/// <param name="objVersion"></param>
		/// <returns></returns>
		private Dictionary<string, object> ReadItemAttributeValues(int volumeId, int objId, int objVersion, string basicPropSetId)
		{
			if (!_customOptions.ExportCategories || _llVersionMajor < 9)
			{
				return new Dictionary<string, object>();
			}

			string itemAttributesIdentefier = String.Format("{0}:{1}:{2}", volumeId, objId, objVersion);
			Dictionary<string, object> attributes;
			lock (_attrValuesCache)
			{
				if (!_attrValuesCache.TryGetValue(itemAttributesIdentefier, out attributes))
				{
					//No cache set, need to add to cache
					ReadItemAttributesToCache(volumeId,
												objId, objVersion, basicPropSetId);
					attributes = _attrValuesCache[itemAttributesIdentefier];
				}

				//Item properties (for a specific prop set) will be read only once - so clear/release cache record
				_attrValuesCache.Remove(itemAttributesIdentefier);
			}
			return attributes;
		}

		#endregion

		#region Status and error message conversion, navaid links
		/// <summary>
		/// If status <> 0 -> read error message and trow execption
		/// </summary>
		/// <param name="status"></param>
		private void CheckStatusResult(int status)
		{
			if (status == 0)
			{
				return;
			}

			throw new ApplicationException(GetErrorMessage(status));
		}

		/// <summary>
		/// If status <> 0 -> read error message and trow execption to display user friendly message
		/// </summary>
		/// <param name="status"></param>
		private void ThrowUserFriendlyError(int status)
		{
			if (status == 0)
			{
				return;
			}

			throw new ApplicationException(GetUserFriendlyErrorMessage(status));
		}

		private string GetUserFriendlyErrorMessage(int status)
		{
			if (status == 0)
			{
				return "No Error";
			}

			string llMessage = _llsessionImpers.getStatusMessage();
			string llErrorMessage = _llsessionImpers.getErrMsg();
			string llApiError = _llsessionImpers.getApiError();

			if (!string.IsNullOrEmpty(llMessage))
			{
				return llMessage;
			}

			if (!string.IsNullOrEmpty(llErrorMessage))
			{
				return llErrorMessage;
			}

			if (!string.IsNullOrEmpty(llApiError))
			{
				return llApiError;
			}

			return "Unknown error";
		}

		private string GetErrorMessage(int status)
		{
			StringBuilder errorString = new StringBuilder();

			if (status == 0)
			{
				return "No Error";
			}

            /*LAPI_BUS_SERVER_BUSY = -2147482645, 
             * 107303 =>Livelink server in readonly mode*/
            if (status.Equals(-2147482645) || status.Equals(107303))
            {
                Thread.Sleep(1000);
                if (IsPauseFromError)
                {
                    PauseAndResumeDelegate();
                    if (_psi.PausedSignaled)
                    {
                        ExecutionReport.AddEntry(Talnelio.Common.ExecutionReport.ExecutionReportEntryType.Warning, "Exporter Paused due to Server Busy and will be resumed after {0} minutes.",
                                                    ResumeAfterTime);
					Log.WriteLine(LogLevel.Error, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
					Log.WriteLine(LogLevel.Error, LogName, "Exporter Paused due to Server Busy and will be resumed after {0} minutes.", ResumeAfterTime);
                        this.WaitOne();
                    }
                }
            }

			errorString.AppendFormat("Status={0} (0x{1})\r\n", status, Convert.ToString(status, 16));

			int llerr = _llsessionImpers.getStatus();
			_errorMessage = _llsessionImpers.getStatusMessage();
			string errMsg = _llsessionImpers.getErrMsg();
			string apiErrorMsg = _llsessionImpers.getApiError();

			errorString.AppendFormat("Session failure status is {0} (0x{1})\r\n", llerr, Convert.ToString(llerr, 16));

			if (!string.IsNullOrEmpty(_errorMessage))
			{
				errorString.AppendFormat("Message={0}\r\n", _errorMessage);
			}

			if (!string.IsNullOrEmpty(errMsg))
			{
				errorString.AppendFormat("errMsg={0}\r\n", errMsg);
			}

			if (!string.IsNullOrEmpty(apiErrorMsg))
			{
				errorString.AppendFormat("apiError={0}\r\n", apiErrorMsg);
			}

			return errorString.ToString();
		}

	
		/// <summary>
		/// Get node URL to show document/node page
		/// </summary>
		/// <param name="llObj"></param>
		/// <returns></returns>
		private string GetObjectUrl(LLValue llObj)
		{
			return GetObjectUrl(llObj, LiveLinkScope.None);
		}

		private string GetObjectUrl(LLValue llObj, LiveLinkScope scope)
		{
			LiveLinkType type = (LiveLinkType)llObj.toInteger("SubType");
			return GetObjectUrl(llObj, type, scope);
		}

		private string GetObjectUrl(LLValue llObj, LiveLinkType objType, LiveLinkScope scope)
		{
			LiveLinkAction action;
			switch (objType)
			{
				case LiveLinkType.Link:
				case LiveLinkType.Document:
				case LiveLinkType.TextDocument:
					action = LiveLinkAction.Properties;
					break;
				case LiveLinkType.Channel:
					action = LiveLinkAction.ViewChannel;
					break;
				case LiveLinkType.Topic:
				case LiveLinkType.Reply:
				case LiveLinkType.Discussion:
					action = LiveLinkAction.View;
					break;
				case LiveLinkType.Task:
					action = LiveLinkAction.BrowseTask;
					break;
				case LiveLinkType.TaskList:
					action = LiveLinkAction.BrowseTaskList;
					break;
				case LiveLinkType.TaskGroup:
					action = LiveLinkAction.BrowseTaskGroup;
					break;
				case LiveLinkType.TaskMilestone:
					action = LiveLinkAction.BrowseMilestone;
					break;
				case LiveLinkType.News:
					action = LiveLinkAction.ViewNews;
					break;
				default:
					action = LiveLinkAction.Browse;
					break;
			}

			int nodeId = llObj.toInteger("ID");
			int ver = -1;

			try
			{
				ver = llObj.toInteger("VersionNum");
			}
			catch
			{
				//Ignore no version on item. Choose latest version instead.
			}

			if (ver == -1)
			{
				//Use latest version by default
				ver = GetObjectVersion(nodeId, llObj.toInteger("VolumeID"));
			}

			return GetObjectUrl(nodeId.ToString(), ver, action, scope);
		}

		private string GetObjectUrl(string objectId, int versionNum, LiveLinkType objType, LiveLinkScope scope)
		{
			LiveLinkAction action;
			switch (objType)
			{
				case LiveLinkType.Link:
				case LiveLinkType.Document:
				case LiveLinkType.TextDocument:
					if (versionNum > 0)
					{
						action = LiveLinkAction.VersionProperties;
					}
					else
					{
						action = LiveLinkAction.Properties;
					}
					break;
				case LiveLinkType.Channel:
					action = LiveLinkAction.ViewChannel;
					break;
				case LiveLinkType.Topic:
				case LiveLinkType.Reply:
				case LiveLinkType.Discussion:
					action = LiveLinkAction.View;
					break;
				case LiveLinkType.Task:
					action = LiveLinkAction.BrowseTask;
					break;
				case LiveLinkType.TaskList:
					action = LiveLinkAction.BrowseTaskList;
					break;
				case LiveLinkType.TaskGroup:
					action = LiveLinkAction.BrowseTaskGroup;
					break;
				case LiveLinkType.TaskMilestone:
					action = LiveLinkAction.BrowseMilestone;
					break;
				case LiveLinkType.News:
					action = LiveLinkAction.ViewNews;
					break;
				default:
					action = LiveLinkAction.Browse;
					break;
			}

			return GetObjectUrl(objectId, versionNum, action, scope);
		}
		private string GetObjectUrl(string objectId, int versionNum, LiveLinkAction action, LiveLinkScope scope)
		{
			StringBuilder url = new StringBuilder();

			url.Append(_basicUrl);
               if (objectId == ((int)LiveLinkRoot.RootId).ToString())
				{
					url.Append("/fetch/");
					url.Append((int)LiveLinkRoot.RootId);
					url.Append("/customview.html?func=ll&objId=");
					url.Append(objectId);
				}
				else
				{
					url.Append("?func=ll&objId=");
					url.Append(objectId);
				}
			

			url.Append("&objAction=");
			url.Append(action.ToString());

			if (versionNum > 0)
			{
				url.Append("&vernum=");
				url.Append(versionNum);
			}

			if (scope != LiveLinkScope.None)
			{
				url.Append("&scope=");
				url.Append(scope.ToString());
			}

			return url.ToString();
		}

		/// <summary>
		/// Get URL if user clicks on 'Document version'
		/// </summary>
		/// <param name="objectId"></param>
		/// <param name="versionNum"></param>
		/// <returns></returns>
		private string GetObjectDownloadUrl(int objectId, int versionNum)
		{
			Log.WriteLine(LogLevel.Debug, LogName, "Calculating LiveLink item's download URL. Id: {0} Ver: {1}", objectId, versionNum);

			if (versionNum > 0)
			{
				return _basicUrl + "?func=doc.fetch&nodeId=" + objectId + "&vernum=" + versionNum;
			}

			return _basicUrl + "?func=doc.fetch&nodeId=" + objectId;
		}

		private int GetObjectVersion(int objectId, int volumeId)
		{
			int ver = 0;

			try
			{
				LLValue returnValue = new LLValue();
				int status = _llsessionImpers.GetObjectInfo(volumeId, objectId, returnValue);

				if (status != 0)
				{
					string error = GetErrorMessage(status);
					Log.WriteLine(LogLevel.Error, LogName, "Failed getting object version for item '{0}':\r\n{1}", objectId, error);
					return 0;
				}

				ver = returnValue.toInteger("VersionNum");
			}
			catch (StopExportException)
			{
				//Check if pausing the exporter due to server is busy or server exception
				if (IsPauseFromError)
				{
					Log.WriteLine(LogLevel.Error, LogName, "Download has failed due to a server issue. It will be retried once the export process is completed.");
					PauseWhileError();//pause the exporter until resume time                    
				}
				else
					throw;
			}
			catch(Exception e)
			{
				//Item may be not accesible due to different reasons. Suppress this error and continue run.
				Log.WriteLine(LogLevel.Error, LogName, "Failed getting object version for item '{0}'", objectId, e);
			}

			return ver;
		}
		#endregion

		#region Export content
		private string GetContent(int objectId, int volumeId)
		{
			LLValue returnValue = new LLValue();
			int status = _llsessionImpers.GetObjectInfo(volumeId, objectId, returnValue);

			CheckStatusResult(status);

			string data = LLValueUtil.GetValue(returnValue.toValue("ExtendedData"), "Content");

			if (string.IsNullOrEmpty(data))
			{
				return string.Empty;
			}

			return data;
		}
		#endregion
		#region Util
		/// <summary>
		/// Report / add error to report
		/// </summary>
		/// <param name="messageFormat"></param>
		/// <param name="args"></param>
		private void LogERError(string messageFormat, params Object[] args)
		{
			Log.WriteLine(LogLevel.Error, LogName, messageFormat, args);

			if (_executionReport != null)
			{

				//If user paused execution, wait until it ends
				if (_psi.PausedSignaled)
				{
					this.WaitOne();
				}

				_executionReport.AddEntry(Talnelio.Common.ExecutionReport.ExecutionReportEntryType.Error, messageFormat, args);
			}
		}

		/// <summary>
		/// Returns valid Windows file system name
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		private static string GetValidFileSystemName(string name)
		{
			if (name == null)
			{
				return name;
			}

			string validCharsReplacer = "\\/:*?\"<>|";

			//Replacing file system special chars
			for (int i = 0; i < validCharsReplacer.Length; ++i)
			{
				char delimiter = validCharsReplacer[i];
				name = name.Replace(delimiter, '_');
			}
			//Replacing path special chars
			foreach (char pchar in Path.GetInvalidPathChars())
			{
				name = name.Replace(pchar, '_');
			}
			name = name.Replace((Char) Path.AltDirectorySeparatorChar, '_');
			name = name.Replace((Char) Path.DirectorySeparatorChar, '_');
			name = name.Replace((Char) Path.PathSeparator, '_');
			name = name.Replace((Char) Path.VolumeSeparatorChar, '_');

			return name;
		}

		/// <summary>
		/// Checks does item with itemId have childs. This method is used when exporting from FAST (to detect
		/// does file have childs).
		/// 
		/// LiveLink items are supposed to have childs when GUI on node level gives ability to create items
		/// in those nodes. GUI allows creating child objects for: Library, Website, Threads, Discussions,
		/// compound documents, projects, etc...
		/// </summary>
		/// <param name="id"></param>
		/// <param name="parentId"></param>
		/// <param name="parentVolId"></param>
		/// <param name="llSubType"></param>
		/// <returns></returns>
		private bool IsContainer(int id, int parentId, int parentVolId, LiveLinkType llSubType)
		{
			//No children - we can't create childs in this objects
			if (llSubType == LiveLinkType.Alias
				|| llSubType == LiveLinkType.Document
				|| llSubType == LiveLinkType.Link
				|| llSubType == LiveLinkType.News
				|| llSubType == LiveLinkType.Reply
				|| llSubType == LiveLinkType.Task
				|| llSubType == LiveLinkType.TaskMilestone
				|| llSubType == LiveLinkType.TextDocument
				|| llSubType == LiveLinkType.Topic
				|| llSubType == LiveLinkType.XMLDTD
				|| llSubType == LiveLinkType.Email
				|| llSubType == LiveLinkType.BlogEntry
				|| llSubType == LiveLinkType.BlogComment
				|| llSubType == LiveLinkType.FAQEntry
				|| llSubType == LiveLinkType.ForumTopic
				|| llSubType == LiveLinkType.Mail
				)
			{
				return false;
			}

			//Has children - we can create childs in this objects
			if (llSubType == LiveLinkType.Channel
				|| llSubType == LiveLinkType.ChannelVolume
				|| llSubType == LiveLinkType.CompoundDocument
				|| llSubType == LiveLinkType.Discussion
				|| llSubType == LiveLinkType.DiscussionVolume
				|| llSubType == LiveLinkType.Folder
				|| llSubType == LiveLinkType.EnterpriseWorkspace
				|| llSubType == LiveLinkType.PersonalWorkspace
				|| llSubType == LiveLinkType.BusinessWorkspace
				|| llSubType == LiveLinkType.RelatedBusinessWorkspace
				|| llSubType == LiveLinkType.Project
				|| llSubType == LiveLinkType.ProjectWorkspace
				|| llSubType == LiveLinkType.TaskGroup
				|| llSubType == LiveLinkType.TaskList
				|| llSubType == LiveLinkType.TaskListVolume
				)
			{
				return true;
			}

			//In most cases here documents has no childs, but not always - edge cases may happen.
			if (llSubType == LiveLinkType.Community
				|| llSubType == LiveLinkType.CommunityVolume
				|| llSubType == LiveLinkType.Library
				|| llSubType == LiveLinkType.MailArchive
				|| llSubType == LiveLinkType.Blog
				|| llSubType == LiveLinkType.BlogComments
				|| llSubType == LiveLinkType.BlogCommentsVolume
				|| llSubType == LiveLinkType.BlogCommentsWorkspace
				|| llSubType == LiveLinkType.FAQ
				|| llSubType == LiveLinkType.Forum
				|| llSubType == LiveLinkType.IssuesVolume
				|| llSubType == LiveLinkType.MeetingRoom
				|| llSubType == LiveLinkType.EmailFolder
				)
			{
				return true;
			}

			//Additional LiveLink types that are containers
			if (llSubType == LiveLinkType.Binder
				|| llSubType == LiveLinkType.ContractFile
				|| llSubType == LiveLinkType.ContractFolder
				|| llSubType == LiveLinkType.ContractManagementRepository)
			{
				return true;
			}

			//Not sure -> check if it's container?! This should be hardly for item that may be not container but it's resolved as container,
			//because it; ex. may have only file or link to version files.
			LLValue returnValue = new LLValue();
			int status = _llsessionImpers.GetObjectInfo(parentVolId, id, returnValue);

			if (status != 0)
			{
				Log.WriteLine(LogLevel.Error, LogName, "Failed getting information of object {0} in parent {1}: {2}", id, parentId, GetErrorMessage(status));
				return false;
			}

			return returnValue.toBoolean("Container");
		}
		/// <summary>
		/// after some reasearch i come to know that, if application does not give the extension for file then HTTP get content type acts the following
		/// if it is of type "application/octet-stream", means raw data then automatically browser will append the extension depending upon the extension headers
		/// like content-disposition.
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, List<string>> GetMimeTypeAndApplicationName()
        {
            Dictionary<string, List<string>> mimeTypeToApplicationMapping = new Dictionary<string, List<string>>();
            String xmlPath = Path.Combine(Utils.GetExeFilePath(), "MimeTypeToExtension.xml");
            if (!File.Exists(xmlPath))
            {
                Log.WriteLine(LogLevel.Info, LogName, "Not able to find MimeTypeToExtension.xml file");
            }
            else
            {
                try
                {
                    using (XmlReader reader = XmlReader.Create(File.OpenRead(xmlPath)))
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                if (reader.HasAttributes && reader.AttributeCount == 2)
                                {
                                    string extension = reader.GetAttribute(0);
                                    string mimeType = reader.GetAttribute(1);
                                    List<string> exntensionLisrt = null;
                                    if (!string.IsNullOrEmpty(mimeType) && !string.IsNullOrEmpty(extension) &&
                                        !mimeTypeToApplicationMapping.ContainsKey(extension))
                                    {
                                        exntensionLisrt = new List<string>();
                                        foreach (string ext in mimeType.Split(new char[] { ';' }))
                                        {
                                            exntensionLisrt.Add(ext);
                                        }
                                        mimeTypeToApplicationMapping.Add(extension, exntensionLisrt);
                                    }
                                }
                            }


                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLine(LogLevel.Warning, LogName, "Failed to read application name and its extension .", e);
                }
            }
            return mimeTypeToApplicationMapping;

        }
		#endregion
      

		#region IEcmExporter Members
		public ImageList IconsImageList
		{
			get { return LiveLinkImages.IconsImageList; }
		}

		public int GetImageListIconIndex(int itemType)
		{
			return LiveLinkImages.GetImageListIconIndex(itemType);
		}

		public int GetImageListIconIndex(Item item)
		{
			return LiveLinkImages.GetImageListIconIndex(item);
		}

		public bool SupportsPauseResume
		{
			get { return true; }
		}

		public bool SuportsPartialMigration
		{
			get { return true; }
		}

        public string[] FoldersToExport { get; set; }

        public string PreviousRePortLoacation { get; set; }

        public bool IsPartialMigration { get; set; }

		#endregion
	}
}
