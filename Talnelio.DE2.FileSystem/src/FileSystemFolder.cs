/*
 * Represents a folder node of the file system store whose children may only be files or folders.
 * The shorter constructor falls back to the store's default composite property set.
 */
using System;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.FileSystem
{
	public class FileSystemFolder : CompositeInfoItem
	{
        public FileSystemFolder(FileSystemInfoStore infoStore, FileSystemFolder parent, string url, string name)
            : base(infoStore, parent, url, name, infoStore.DefaultCompositePropertySet)
		{
		}

        public FileSystemFolder(FileSystemInfoStore infoStore, FileSystemFolder parent, string url, string name, InfoItemPropertySet propertySet)
            : base(infoStore, parent, url, name, propertySet)
		{
		}

        protected override bool IsValidChildItemTypes(Type type)
		{
            return (type == typeof(FileSystemFile) || type == typeof(FileSystemFolder));
		}
	}
}
