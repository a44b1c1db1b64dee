/*
 * Reads and writes SharePoint property bags for webs and list items as WCF service operations, and
 * also renames files or folders and looks up a matching target list. Public operations open an
 * SPWeb by URL, hand it to private helpers, and dispose it in finally; failures are logged and
 * rethrown as FaultException<ExceptionDetail> so the client receives the exception detail.
 * Per-list entries sit under a single web key as a serialized SourceXmlGeneratorCollection keyed
 * by list Guid. StoreSourceXmlGenerator reads, changes and writes that collection back, and
 * RemoveListFromPropertyBagCollection removes one entry from it. The two removal operations run
 * their work through a ThreadHelper: they start it, wait for it, and then call ThrowException.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Globalization;
using System.DirectoryServices;

using Microsoft.SharePoint;
using CalneNia;
using System.ServiceModel;
using Talnelio.Common.Threading;


namespace Talnelio.Common.SPS2007Handler
{
	public partial class RemoteDeployerService : IRemoteDeployer,
		IRedirectorServiceProxy
	{
		/// <summary>
		/// Opens the web, stores the generator through SaveWebPropertyBag and disposes the web; the
		/// unused parameter is never read, and exceptions pass up unwrapped because there is no
		/// catch here.
		/// </summary>
		private void AddValueToWebPropertyBagForUrl(
			string webUrl,
			string unused,
			string majorKey,
			Guid listUid,
			SourceXmlGenerator value )
		{
			SPWeb objWeb = null;
			try
			{
				objWeb = DeployerHelpers.OpenWebByUrl( webUrl );
				SaveWebPropertyBag( objWeb, majorKey, listUid, value );
			}
			finally
			{
				DeployerHelpers.DisposeWeb( objWeb );
			}
		}

		/// <summary>
		/// StoreSourceXmlGenerator already persists the property bag; the extra Properties.Update
		/// and objWeb.Update here also save the web itself, which AddValueToWebPropertyBag does not
		/// do.
		/// </summary>
		private void SaveWebPropertyBag( SPWeb objWeb, string majorKey, Guid listUid, SourceXmlGenerator value )
		{
			StoreSourceXmlGenerator( objWeb, majorKey, listUid, value );

			// Update the web:
			objWeb.Properties.Update();
			objWeb.Update();
		}

		/// <summary>
		/// If the key is absent, the value is stored as given. Otherwise the stored value and the
		/// new value must both be well-formed XML, and the new root element becomes the last child
		/// of the stored root. For example, stored "&lt;A&gt;&lt;x/&gt;&lt;/A&gt;" plus value
		/// "&lt;y/&gt;" gives "&lt;A&gt;&lt;x/&gt;&lt;y/&gt;&lt;/A&gt;".
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public void AppendToExistingKeyInWebPropertyBag( string webUrl, string key, string value )
		{
			XmlNode old = null;
			XmlNode append = null;
			SPWeb web = null;
			try
			{
				web = DeployerHelpers.OpenWebByUrl( webUrl );

				LogHelper.LogInfo( "AppendToExistingKeyInWebPropertyBag - (webUrl:{0}; key:{1}; value:{2}) Start", new object[] { key, value, webUrl } );

				if ( !( web.Properties.ContainsKey( key ) ) )
				{
					LogHelper.LogInfo( "AppendToExistingKeyInWebPropertyBag - (webUrl:{0}; key:{1}) key is new - will add", new object[] { webUrl, key } );
					web.Properties.Add( key, value );
				}
				else
				{
					LogHelper.LogInfo( "AppendToExistingKeyInWebPropertyBag - (webUrl:{0}; key:{1}) key already exists - append ({2}) not adding", new object[] { webUrl, key, web.Properties[ key ] } );

					XmlDocument document = new XmlDocument();
					// With a null resolver, LoadXml does not fetch external DTDs or entities while
					// parsing either string.
					document.XmlResolver = null;
					document.LoadXml( value );
					append = document.DocumentElement;

					// The same XmlDocument is reused, so the detached new root still has this
					// document as its OwnerDocument, and AppendChild accepts it without an
					// ImportNode call.
					document.LoadXml( web.Properties[ key ] );
					old = document.DocumentElement;

					old.AppendChild( append );

					web.Properties[ key ] = old.OuterXml;
				}
				// This single Update persists both the add branch and the append branch; the web
				// object itself is not updated here.
				web.Properties.Update();

				LogHelper.LogInfo( "AppendToExistingKeyInWebPropertyBag - (webUrl:{0}; key:{1}; value:{2}) End", new object[] { key, value, webUrl } );
			}
			catch ( Exception e )
			{
				LogHelper.LogInfo( "AppendToExistingKeyInWebPropertyBag - (key:{0}, value:{1}, webUrl:{2}) Error: {3}", new object[] { key, value, webUrl, e } );
				throw new FaultException<ExceptionDetail>( new ExceptionDetail( e ), e.Message );
			}
			finally
			{
				DeployerHelpers.DisposeWeb( web );
			}
		}

		/// <summary>
		/// Persists only through the Properties.Update inside StoreSourceXmlGenerator. If logging
		/// is needed after an error, it uses the opened web's URL when the open succeeded and falls
		/// back to the requested URL otherwise.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public void AddValueToWebPropertyBag( string webUrl, string majorKey, Guid listUid, SourceXmlGenerator value )
		{
			SPWeb objWeb = null;
			try
			{
				objWeb = DeployerHelpers.OpenWebByUrl( webUrl );
				StoreSourceXmlGenerator( objWeb, majorKey, listUid, value );
			}
			catch ( Exception e )
			{
				LogHelper.LogInfo( "AddValueToWebPropertyBag - (key:{0}, value:{1}, webUrl:{2}) Error: {3}", new object[] { majorKey, value, objWeb != null ? objWeb.Url : webUrl, e } );

				throw new FaultException<ExceptionDetail>( new ExceptionDetail( e ), e.Message );
			}
			finally
			{
				DeployerHelpers.DisposeWeb( objWeb );
			}
		}

		/// <summary>
		/// Read-modify-write of the whole collection under majorKey, so entries for other lists
		/// survive. For example, a missing key gives a new collection holding only listUid, while a
		/// present listUid has its generator replaced. A stored value that fails to deserialize
		/// throws before anything is written.
		/// </summary>
		private void StoreSourceXmlGenerator( SPWeb objWeb, string majorKey, Guid listUid, SourceXmlGenerator value )
		{
			// Read existing key (if any):
			SourceXmlGeneratorCollection inner;
			bool found = objWeb.Properties.ContainsKey( majorKey );
			if ( found == false )
				inner = new SourceXmlGeneratorCollection();
			else
			{
				inner = WCFUtils.Deserialize<SourceXmlGeneratorCollection>( objWeb.Properties[ majorKey ] );
			}

			// Add or update for inner:
			SourceXmlGenerator existing;
			bool exists = inner.TryGetValue( listUid, out existing );
			if ( exists )
			{
				LogHelper.LogInfo( "AddValueToWebPropertyBag - (webUrl:{0}; for list:{1}), Guid already exists - will update value (with existing value {2})", new object[] { objWeb.Url, listUid, existing } );

				inner[ listUid ] = value;
			}
			else
			{
				LogHelper.LogInfo( "AddValueToWebPropertyBag - (webUrl:{0}; for list:{1}) - new Guid - will add", new object[] { objWeb.Url, listUid } );

				inner.Add( listUid, value );
			}

			// Add or update for:
			objWeb.Properties[ majorKey ] =  WCFUtils.Serialize( inner );

			// Update the web:
			objWeb.Properties.Update();
		}

		/// <summary>
		/// The argument array must match the delegate's parameter order (webUrl, listId) because
		/// the work runs through ThreadHelper rather than as a direct call.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public void RemoveValueFromWebListsPropertyBag( string webUrl, Guid listId )
		{
			ThreadHelper thread;
			try
			{
				thread = new ThreadHelper( new ListPropertyDelegate( this.RemoveListGuidFromWebBag ), new object[] { webUrl, listId } );
				thread.Start();
				thread.WaitForThread();
				thread.ThrowException();
			}
			catch ( Exception e )
			{
				LogHelper.LogInfo( "RemoveValueFromWebListsPropertyBag - (listUid:{0}; webUrl:{1}) Error: {2}", new object[] { listId, webUrl, e } );
				throw new FaultException<ExceptionDetail>( new ExceptionDetail( e ), e.Message );
			}
		}

		private void RemoveListGuidFromWebBag( string webUrl, Guid listId )
		{
			SPWeb objWeb = null;
			try
			{
				objWeb = DeployerHelpers.OpenWebByUrl( webUrl );
				RemoveListFromPropertyBagCollection( objWeb, listId );
			}
			finally
			{
				DeployerHelpers.DisposeWeb( objWeb );
			}
		}

		/// <summary>
		/// Only the ListsQuotaGuids key is touched. Properties.Update runs only when an entry was
		/// actually removed, but objWeb.Update runs on every path. Removing the last entry leaves
		/// the key in place, holding an empty serialized collection.
		/// </summary>
		private void RemoveListFromPropertyBagCollection( SPWeb objWeb, Guid listId )
		{
			// Read existing key (if any):
			int x = objWeb.Properties.Count;

			// The placeholders are numbered so that the URL ({1}) is printed before the list Guid
			// ({0}).
			LogHelper.LogInfo( "RemoveValueFromWebPropertyBag - (webUrl:{1}; for list:{0}) web property bag has {2} properties. Removing requested property", new object[] { listId, objWeb.Url, x } );

			if ( objWeb.Properties.ContainsKey(Consts.SHPT_PROPERTY_BAG_ListsQuotaGuids ))
			{
				SourceXmlGeneratorCollection inner = WCFUtils.Deserialize<SourceXmlGeneratorCollection>( objWeb.Properties[Consts.SHPT_PROPERTY_BAG_ListsQuotaGuids] );
				if ( inner.ContainsKey( listId ) == true )
				{
					LogHelper.LogInfo( "RemoveValueFromWebPropertyBag - (webUrl:{0}; for list:{1}), Guid exists in web bag - will remove it", new object[] { objWeb.Url, listId } );
					inner.Remove( listId );

					objWeb.Properties[Consts.SHPT_PROPERTY_BAG_ListsQuotaGuids] = WCFUtils.Serialize( inner );

					objWeb.Properties.Update();
				}
				else
				{
					LogHelper.LogInfo( "RemoveValueFromWebPropertyBag - (webUrl:{0}; for list:{1}) List Guid not exists - do nothing.", new object[] { objWeb.Url, listId } );
				}
			}
			else
			{
				LogHelper.LogInfo( "RemoveValueFromWebPropertyBag - (webUrl:{0}; PropBag contains no key) web property contains no list insert quota information - do nothing.", new object[] { objWeb.Url } );
			}

			objWeb.Update();
		}

		/// <summary>
		/// A list Guid or item id that does not exist makes the lookup throw, and the catch turns
		/// that into a fault. The value is written into the item's property bag, not into a list
		/// field.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public void AddValueToListItemPropertyBag( string webUrl, Guid listUid, int itemId, string key, string value )
		{
			SPWeb objWeb = null;
			try
			{
				objWeb = DeployerHelpers.OpenWebByUrl( webUrl );
				SPListItem item = objWeb.Lists[ listUid ].Items.GetItemById( itemId );
				item.Properties[ key ] = value;
				item.Update();
			}
			catch ( Exception e )
			{
				LogHelper.LogInfo( "AddValueToListItemPropertyBag - (webUrl:{0}; listUid:{1}; itemId:{2}; key:{3}, value:{4}) Error: {5}", new object[] { webUrl, listUid, itemId, key, value, e } );
				throw new FaultException<ExceptionDetail>( new ExceptionDetail( e ), e.Message );
			}
			finally
			{
				DeployerHelpers.DisposeWeb( objWeb );
			}
		}

		/// <summary>
		/// Same threading pattern as RemoveValueFromWebListsPropertyBag, with arguments ordered
		/// (webUrl, key) to match NamePairCallback.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public void RemoveValueFromWebPropertyBag( string webUrl, string key )
		{
			ThreadHelper thread;
			try
			{
				thread = new ThreadHelper( new NamePairCallback( this.ClearWebPropertyByUrl ), new object[] { webUrl, key } );
				thread.Start();
				thread.WaitForThread();
				thread.ThrowException();
			}
			catch ( Exception e )
			{
				LogHelper.LogInfo( "RemoveValueFromWebPropertyBag - (key:{0}; webUrl:{1}) Error: {2}", new object[] { key, webUrl, e } );
				throw new FaultException<ExceptionDetail>( new ExceptionDetail( e ), e.Message );
			}
		}

		private void ClearWebPropertyByUrl( string webUrl, string key )
		{
			SPWeb objWeb = null;
			try
			{
				objWeb = DeployerHelpers.OpenWebByUrl( webUrl );
				ClearWebPropertyValue( objWeb, key );
			}
			finally
			{
				DeployerHelpers.DisposeWeb( objWeb );
			}
		}

		/// <summary>
		/// The value is set to null rather than removed from the collection. The counts logged
		/// before and after the updates show whether the entry count changed. Both updates run even
		/// when the key was not found.
		/// </summary>
		private void ClearWebPropertyValue( SPWeb objWeb, string key )
		{
			// Read existing key (if any):
			int origCount = 0;
			int x = objWeb.Properties.Count;

			LogHelper.LogInfo( "RemoveValueFromWebPropertyBag - (webUrl:{1}; for key:{0}) web property bag has {2} properties. Removing requested property", new object[] { key, objWeb.Url, x } );

			bool found = objWeb.Properties.ContainsKey( key );
			if ( found )
			{
				LogHelper.LogInfo( "RemoveValueFromWebPropertyBag - (webUrl:{0}; for key: {1}), Key exists in web bag (with value:{2}), will remove it ", new object[] { objWeb.Url, key, objWeb.Properties[ key ] } );

				objWeb.Properties[ key ] = null;
			}
			else
			{
				LogHelper.LogInfo( "RemoveValueFromWebPropertyBag - (webUrl:{0}; for key:{1}) Key not exists - do nothing.", new object[] { objWeb.Url, key } );
			}

			objWeb.Properties.Update();
			objWeb.Update();

			origCount = objWeb.Properties.Count;
			LogHelper.LogInfo( "RemoveValueFromWebPropertyBag - (webUrl:{1}; for key:{0}) web property bag now has {2} properties", new object[] { key, objWeb.Url, origCount } );
		}

		/// <summary>
		/// The site and the web are both opened from itemUrl itself. A file or folder is moved to
		/// newItemUrl, and then only propsToSet is applied to its list item. Any other object type
		/// returns false and changes nothing.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public bool RenameFileOrFolder( TSPFileSystemObjectType typeFileOrFolder, string itemUrl, string newItemUrl, Dictionary<string, object> propsToSet )
		{
			bool isRenamed = false;
			SPWeb web = null;
			try
			{
				using ( SPSite site = new SPSite( itemUrl ) )
				{
					using ( web = site.OpenWeb() )
					{
						if ( web != null )
						{
							SPListItem lstItem = null;
							if ( typeFileOrFolder == TSPFileSystemObjectType.TSPFile )
							{
								SPFile file = web.GetFile( itemUrl );
								file.MoveTo( newItemUrl );
								lstItem = file.Item;
								isRenamed = true;
							}
							else if ( typeFileOrFolder == TSPFileSystemObjectType.TSPFolder )
							{
								SPFolder folder = web.GetFolder( itemUrl );
								folder.MoveTo( newItemUrl );
								lstItem = folder.Item;
								isRenamed = true;
							}
							if ( isRenamed )
								SetListItemProperties( lstItem, null, null, null, null, propsToSet );
						}
					}
				}
			}
			catch ( Exception ex )
			{
				LogHelper.LogInfo( "RenameFileOrFolder - Error while rename. Exception = {0}", new object[] { ex } );
				throw new FaultException<ExceptionDetail>( new ExceptionDetail( ex ), ex.Message );
			}
			finally
			{
				DeployerHelpers.DisposeWeb( web );
			}
			return isRenamed;
		}

		/// <summary>
		/// Scans every web property whose key ends with the list-copy suffix, parses the value as
		/// XML and compares the first TML element's ListUid attribute with the requested Guid. On a
		/// match it returns the key text before the first '#'; for example, "TargetUrl#Suffix"
		/// returns "TargetUrl". If nothing matches, it returns an empty string.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public string GetMatchingTargetList( string webUrl, string requiredSourceListGuid )
		{
			SPWeb web = null;
			try
			{
				web = DeployerHelpers.OpenWebByUrl( webUrl );
				string matchingTargetListUrl;
				if ( web != null )
				{
					LogHelper.LogInfo( "GetMatchingTargetList : Started for webUrl {0} and requiredSourceListGuid {1}", new object[] { webUrl, requiredSourceListGuid } );

					LogHelper.LogInfo( "GetMatchingTargetList - webUrl '{0}' property bag has {1} properties", new object[] { webUrl, web.Properties.Count } );

					// Dump web properties for debug:
					DumpPropertyBagToLog( webUrl );

					foreach ( object o in web.Properties )
					{
						DictionaryEntry de = ( DictionaryEntry )o;
						string key = de.Key.ToString();
						// Ignoring case under the invariant culture lets keys match the suffix
						// whatever their casing.
						if ( key.EndsWith( Consts.SHPT_PROPERTY_BAG_ListCopyProperty, true, CultureInfo.InvariantCulture ) )
						{
							XmlDocument doc = new XmlDocument();
							doc.XmlResolver = null;
							doc.LoadXml( de.Value.ToString() );
							// The "//" path searches the whole document, so the first TML element
							// in document order is used, wherever it is nested.
							XmlNode uidNode = doc.DocumentElement.SelectSingleNode( "//TML" );

							if ( uidNode != null )
							{
								string existingSourceListGuid = uidNode.Attributes[ "ListUid" ].Value;
								LogHelper.LogInfo( "GetMatchingTargetList - found matching web-property-bag key in webUrl {0}, key {1}", new object[] { webUrl, key } );

								// Case-insensitive comparison lets upper-case and lower-case Guid
								// text match the same list.
								if ( string.Compare( existingSourceListGuid, requiredSourceListGuid, true ) == 0 )
								{
									LogHelper.LogInfo( "GetMatchingTargetList - under webUrl {0} found a matching source list", new object[] { webUrl } );

									matchingTargetListUrl = key.Substring( 0, key.IndexOf( '#' ) );
									return matchingTargetListUrl;
								}
							}
							else
							{
								LogHelper.LogInfo( "GetMatchingTargetList - invoking LoadXml(UID node not found) for WebPropertyBag {0}, value {1}", new object[] { key, de.Value.ToString() } );
							}
						}
					}
					matchingTargetListUrl = string.Empty;
				}
				else
				{
					// A null web is turned into an exception here, so the catch below reports it
					// to the client as a fault.
					throw new NullReferenceException( string.Format( "GetMatchingTargetList: Can't get web {0}.", webUrl ) );
				}

				return matchingTargetListUrl;
			}
			catch ( Exception e )
			{
				LogHelper.LogInfo( "GetMatchingTargetList - (webUrl:{0}) Error: {1}", new object[] { webUrl, e } );
				throw new FaultException<ExceptionDetail>( new ExceptionDetail( e ), e.Message );
			}
			finally
			{
				DeployerHelpers.DisposeWeb( web );
			}
		}

		/// <summary>
		/// Looks in the ListsQuotaGuids collection for a generator whose Uid equals the requested
		/// Guid. It returns that entry's key Guid, then STR_DELIMETER, then the generator
		/// serialized as XML, or an empty string when there is no key or no match.
		/// </summary>
		[OperationBehavior( Impersonation = ImpersonationOption.Allowed )]
		public string GetMatchingTargetListPropertyBag( string webUrl, string requiredSourceListGuid )
		{
			SPWeb web = null;
			try
			{
				web = DeployerHelpers.OpenWebByUrl( webUrl );
				if ( web != null )
				{
					LogHelper.LogInfo( "GetMatchingTargetListPropertyBag : Started for webUrl {0} and requiredSourceListGuid {1}", new object[] { webUrl, requiredSourceListGuid } );

					LogHelper.LogInfo( "GetMatchingTargetListPropertyBag - webUrl '{0}' property bag has {1} properties", new object[] { webUrl, web.Properties.Count } );
					// Dump web properties for debug:

					DumpPropertyBagToLog( webUrl );

					if ( web.Properties.ContainsKey( Consts.SHPT_PROPERTY_BAG_ListsQuotaGuids ) )
					{
						string bag = web.Properties[ Consts.SHPT_PROPERTY_BAG_ListsQuotaGuids ];
						// The Guid text is parsed only when the key exists, so malformed input
						// throws only in that case and is then reported as a fault.
						Guid guid = new Guid( requiredSourceListGuid );
						SourceXmlGeneratorCollection dict = WCFUtils.Deserialize<SourceXmlGeneratorCollection>( bag );

						List<SourceXmlGenerator> li;
						li = new List<SourceXmlGenerator>( dict.Count );

						List<Guid> key;
						key = new List<Guid>( dict.Count );
						// Keys and Values are copied into parallel lists, which relies on both
						// enumerating in the same order so that index i pairs a list key with its
						// generator.
						key.AddRange( dict.Keys );

						li.AddRange( dict.Values );
						// The loop runs from last to first, so when several entries share the Uid,
						// the last one enumerated is returned. Entries of other generator types
						// are skipped.
						for ( int i = li.Count - 1; i >= 0; i-- )
						{
							SourceXmlGenerator o = li[ i ];
							if ( o is SPS2003BaseListSourceXmlGenerator )
							{
								if ( ( ( SPS2003BaseListSourceXmlGenerator )o ).Uid == guid )
								{
									Guid listKey;
									listKey = key[ i ];
									string ret;
									ret = listKey.ToString() + Consts.STR_DELIMETER + Utils.SerializeToXml( o ); 

									return ret;

								}
							}
						}
					}
				}
				else
				{
					throw new NullReferenceException( string.Format( "GetMatchingTargetListPropertyBag: Can't get web {0}.", webUrl ) );
				}

				string matchingTargetListUrl = string.Empty;
				return matchingTargetListUrl;
			}
			catch ( Exception e )
			{
				LogHelper.LogInfo( "GetMatchingTargetListPropertyBag - (webUrl:{0}) Error: {1}", new object[] { webUrl, e } );
				throw new FaultException<ExceptionDetail>( new ExceptionDetail( e ), e.Message );
			}
			finally
			{
				DeployerHelpers.DisposeWeb( web );
			}
		}
	}
}
