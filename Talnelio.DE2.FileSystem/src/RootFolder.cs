/*
 * Represents a store's top folder, built with no parent and holding the given name, url and
 * RootFolderType. The two recalculation overrides are empty, so name and url stay independent and
 * neither is derived from the other.
 */
using System;
using System.Security.Principal;
using System.Windows.Forms;

using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.Common.MetadataProvider;

namespace Talnelio.DE2.FileSystem
{
	public class FileSystemRootFolder : FileSystemFolder, IRootCompositeInfoItem
	{
		public FileSystemRootFolder(RootFolderType folderType, string name, FileSystemInfoStore infoStore, string url)
			: base(infoStore, null, url, name)
		{
			SetName(name);
			Type = folderType;
		}

		protected override void CalcUrlByName()
		{
			// do nothing except prevent calling base implementation
		}

		protected override void CalcNameByUrl()
		{
			// do nothing except prevent calling base implementation
		}
		
		public RootFolderType Type {get;set;}
	}
}
