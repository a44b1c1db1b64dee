/*
 * Synchronises a SharePoint list's content types with a given set of new content types during a
 * commit. Execution first switches content-type support on. It then drops list content types that
 * are both mapped source keys and part of the new set, adds a clone of each new content type whose
 * name is not yet on the list, and appends missing names to the content-type order. For a newly
 * created list only, it also strips every type that is neither a mapped key nor new. GetProperties
 * and SetProperties persist and restore the target list as an id and type-name pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.XPath;
using Talnelio.Common;
using Talnelio.DE2.Common;
using Talnelio.DE2.DataAccess;
using Talnelio.DE2.SPS2003.MetaData;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.Commands
{
	public class AddContentTypesToListCommand : CommitItemCommand
	{
	    public readonly bool IsNewlyCreatedList;

	    public readonly string sourceInfoStoreType;
        public readonly IEnumerable<SPS2007ContentType> _newContentTypes;
	    public readonly Dictionary<string, string> mappedCTDictionary;
	    public readonly Dictionary<string, List<string>> sourceFieldList;
	    public AddContentTypesToListCommand()
		{
		}

        public AddContentTypesToListCommand(SPS2003BaseList list, bool isNewlyCreatedList,IEnumerable<SPS2007ContentType> newContentTypes, Dictionary<string, string> mapCTDictionary, Dictionary<string, List<string>> sourceFieldListDic, string infoStoreType) : base(list)
		{
		    // The list given to the base constructor is also recorded as the committed item.
		    CommitInfoItem = Item;
			this._newContentTypes = newContentTypes;
		    mappedCTDictionary = mapCTDictionary;
		    sourceFieldList = sourceFieldListDic;
		    sourceInfoStoreType = infoStoreType;
		    IsNewlyCreatedList = isNewlyCreatedList;

		}
	    
	    public override bool CanExecuteAsync => false;

	    public override string Description => "Adding Content Types to List";
		/// <summary>
		/// Sets the Content Type to the BaseList. if does not exists, add the Content Type to the BaseList
		/// </summary>
		protected override bool ConcreteExecute()
		{
		    // An absent or empty set of new content types makes the command report false before
		    // the list is touched.
		    if (_newContentTypes == null || !_newContentTypes.GetEnumerator().MoveNext()) return false;

		    if (FirstItem is SPS2003BaseList)
		    {
		        var list = (SPS2003BaseList) FirstItem;
		        if (!list.SupportContentType)
                    list.SupportContentType = true;


                    foreach (var sourceCT in mappedCTDictionary)
                    {
                        // A list type is removed only when its name is a mapped key and also
                        // appears in the new set, so the clone added below replaces it; a mapped
                        // type missing from the new set stays. For example, with key Document, new
                        // set [Document, Memo] and list [Document, Item], Document is removed here
                        // and re-added as a clone below.
                        var existingct = list.ContentTypes.Where(item => item.Name.Equals(sourceCT.Key) && _newContentTypes.Any(s => s.Name == item.Name)).ToList();
                        if (existingct != null && existingct.Count > 0)
                        {
                            list.ContentTypes.Remove(existingct[0]);
                            list.ContentTypeOrder.Remove(existingct[0].Name);
                        }
                    }

		        foreach (var contentType in _newContentTypes)
		        {
		                // Names are compared exactly, so an existing type with the same name is
		                // kept and no duplicate is added.
		                int count = List.ContentTypes.Where(item => item.Name.Equals(contentType.Name)).ToList().Count;
		                if (count.Equals(0))
		                    list.ContentTypes.Add(contentType.Clone());
		                if (list.ContentTypeOrder != null && !list.ContentTypeOrder.Contains(contentType.Name))
		                    list.ContentTypeOrder.Add(contentType.Name);
		        }

		        // Walking backwards keeps the remaining indices valid while removing. The order
		        // entry is removed first because after removal from ContentTypes the same index
		        // points at another type. Continuing the example, Item is removed on a newly
		        // created list, leaving [Document, Memo].
		        for (int i = list.ContentTypes.Count - 1; i >= 0; i--)
		        {
		            if (!mappedCTDictionary.Any(s => s.Key == (list.ContentTypes[i].Name)) && !_newContentTypes.Any(s => s.Name == list.ContentTypes[i].Name) && IsNewlyCreatedList)
		            {
		                list.ContentTypeOrder.Remove(list.ContentTypes[i].Name);
		                list.ContentTypes.Remove(list.ContentTypes[i]);
		            }
		        }
                return true;
		    }
		    return false;
		}

	    public override ArrayList GetProperties()
		{
			return new ArrayList(2) { List.Id.ToString(), List.GetType().ToString() };
		}

		/// <summary>
		/// Sets the command's custom properties.
		/// In this case, the item it will work on - <c>SPS2003BaseList</c>, will
		/// be fetched from the commit-container using Id and Type.
		/// </summary>
		/// <param name="properties"></param>
		/// <param name="container"></param>
		public override void SetProperties(ArrayList properties, IItemContainer container)
		{
			// The two values must be in the order GetProperties writes them; the type name is
			// resolved only within the assembly that defines this command.
			int id = Int32.Parse(properties[0].ToString());
			Type type = GetType().Assembly.GetType(properties[1].ToString());
			SPS2003BaseList baseList = (SPS2003BaseList)container.GetInfoItemByDbId(id, type);
		    _infoItem = baseList;
		    _commitInfoItem = _infoItem;

		}

	    public SPS2003BaseList List
	    {
	        get
	        {
	            // Throws DEUnexpectedException when the item is not a list.
	            if(!(Item is SPS2003BaseList))
	                throw new DEUnexpectedException("Item is not a list");
	            return (SPS2003BaseList)Item;
	        }
	    }

        public override CommitCommandType CommandType => CommitCommandType.AddCTtoList;
	    public override ArrayList GetParameters()
	    {
	        var parameters = new ArrayList();
	        // Without an item the parameter list is returned empty; otherwise it holds store type,
	        // store location and item url in that order.
	        if (_infoItem != null)
	        {
	            parameters.Add(FirstItem.InfoStore.GetType().ToString());
	            parameters.Add(FirstItem.InfoStore.Location.ToString());
	            parameters.Add(_infoItem.Url);
	        }
	        return parameters;
	    }
	}
}
