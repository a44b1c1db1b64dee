using System;
using System.Collections.Generic;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.DataAccess
{
	/// <summary>
	/// A class who's instances will hold the data of <see cref="InfoStore"/> that 
	/// does not need to be persisted to the DB for each instance ("id"), unlike
	/// most of the inner properties of an InfoStore (e.g. ExecutionLog, XmlLocation etc.).
	/// 
	/// For such cases this class will be serialzidted as non persistable.
	/// </summary>
	[Serializable]
	public class InfoStoreExtraData
	{
		public List<string> DeletedUsersList;
		public List<string> DummyUsersList;
		public int ServerVersionNumber;
		public int ServerMinorVersionNumber;
		/// <summary>
		/// Copied only for SPORemote stores; for other types it stays false, like the two version
		/// numbers.
		/// </summary>
		public bool IsOnPremisAsOnline;

		public InfoStoreExtraData()
		{
		}

		/// <summary>
		/// Only remote stores carry server version and online flags; user lists are copied for
		/// every store type, and the same list objects are shared with InfoStoreSecurity.
		/// </summary>
		public InfoStoreExtraData(InfoStore infoStore)
		{

			if (infoStore.InfoStoreType == InfoStoreType.SPRemote)
			{
				ServerVersionNumber = infoStore.ServerVersionNumber;
				ServerMinorVersionNumber = infoStore.ServerMinorVersionNumber;
				IsOnPremisAsOnline = infoStore.IsOnPremiseAsOnline;
			}
		        
			DeletedUsersList = infoStore.InfoStoreSecurity.DeletedUsers;
			DummyUsersList = infoStore.InfoStoreSecurity.DummyUsers;
		}
	}
}
