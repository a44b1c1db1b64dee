/*
 * Wraps a file from the file system store as an info item. The constructor copies creation date,
 * modification date and size into whichever of those properties the property set defines, sets the
 * version to "1" and raises a modified event for "All". Size display and the Size value both read
 * the stored size property.
 */
using System;
using System.IO;
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using CalneNia;

namespace Talnelio.DE2.FileSystem
{
	public class FileSystemFile : InfoItem, IPhysicalFile
	{
		public FileSystemFile(FileSystemFolder folder,
				string url,
				DateTime creationDate,
				DateTime modificationDate,
                long size,
				InfoItemPropertySet propertySet)
			: base(folder, url, propertySet, false)
		{
			// The indexer result is checked for null, so a set lacking Created, Modified or Size
			// leaves that value unset.
			InfoItemProperty pr = PropertySet[FileSystemInfoStore.CreatedProperty.Name];
            if (pr != null)
                SetPropertyIfNotNull(pr, creationDate);
            
            pr = PropertySet[FileSystemInfoStore.ModifiedProperty.Name];
            if (pr != null)
                SetPropertyIfNotNull(pr, modificationDate);

            pr = PropertySet[FileSystemInfoStore.SizeProperty.Name];
            if (pr != null)
                SetPropertyIfNotNull(pr, size);
			
			this.Version = "1";
			
			RaiseInfoItemModified(this, new InfoItemModifiedEventArgs(this, "All"));
		}

		protected override SourceXmlGenerator GetSourceXml()
		{
            return new FileSystemFileSourceXmlGenerator(InfoStore.InfoStoreType.ToString(), Url);
		}

		public override string GetPropertyString(InfoItemProperty property)
		{
            if (property.Name == FileSystemInfoStore.SizeProperty.Name)
				return (Properties[property] == null) 
					? (string) null 
					: Utils.GetFileSizeString(long.Parse(Properties[property].ToString()));

			return base.GetPropertyString(property);
		}

		public override double Size
		{
			get
			{
                object sizeObject = Properties["Size"]; 
                    
                // With no stored size, the length is read from disk at UrlForOpenCommand on every
                // access. A stored value must be a boxed long for the cast below to work.
                if (sizeObject == null)
                    return new FileInfo(UrlForOpenCommand).Length;
                return (long) sizeObject;
			}
		}

        public string PhysicalPath
		{
			get { return _url; }
		}

		public override bool IsDataItem
		{
			get { return false; }
		}
	}
}
