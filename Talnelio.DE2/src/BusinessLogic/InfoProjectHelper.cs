using System;
using System.IO;

using Talnelio.Common.License;

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// Common routines used by InfoProject and related projects
	/// that do not need to be available to Console app.
	/// </summary>
	public static class InfoProjectHelper
	{
		// The project database key is not in this source: the all-zero key decodes to no password,
		// so project files stay plain SQLite, whose header DbBoundaryUtils reads to open them.
		private const string DbPassword = "2222222222222222222222222";

        public const string TransactionsLogName = "TransactionsLog";
        public const string LogFolderName = "Log";
		public const string ReportsFolderName = "Reports";

		public static string GetProjectMutexName(string projectFullName)
		{
			FileInfo fileInfo = new FileInfo(projectFullName);
			// The file creation time is part of the name, so a project recreated at the same path
			// gets a different mutex.
			string projectName = projectFullName.ToLower().Replace(":","_").Replace("\\","_")+"**"+fileInfo.CreationTimeUtc.ToString();
            // String.GetHashCode is not guaranteed to stay the same across processes or runtimes,
            // so processes only share this name while they produce the same hash.
            return projectName.GetHashCode().ToString();
		}

		public static string GetDbPassword()
		{
			return CryptHelper.FiveBit2DecKey(DbPassword);
		}
	}
}
