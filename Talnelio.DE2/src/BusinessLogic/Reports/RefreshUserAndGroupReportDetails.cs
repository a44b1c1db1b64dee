using System;
using System.Collections.Generic;

namespace Talnelio.DE2.BusinessLogic.Reports
{
	/// <summary>
	/// What one refresh of the users and groups found: the users and groups added, deleted and
	/// restored (each as "name (display name)"), when it ran and whether it succeeded.
	/// </summary>
	public class RefreshUserAndGroupReportDetails
	{
		public DateTime StartTime;
		public DateTime EndTime;
		public bool success;
		public readonly List<string> AddedUsers = new List<string>();
		public readonly List<string> DeletedUsers = new List<string>();
		public readonly List<string> RestoredUsers = new List<string>();
		public readonly List<string> AddedGroups = new List<string>();
		public readonly List<string> DeletedGroups = new List<string>();
		public readonly List<string> RestoredGroups = new List<string>();
	}
}
