using System;

namespace Talnelio.Common.SPS2001Exporter
{
	/// <summary>
	/// An error of the SharePoint 2001 export; the message is a format with its arguments.
	/// </summary>
	public class SPS2001ExporterException : TalnelioException
	{
		public SPS2001ExporterException(string message, params object[] args)
			: base(message, args)
		{
		}
	}

	/// <summary>
	/// The SharePoint 2001 roles as permission masks: one bit each, so a user's roles on a folder add up.
	/// </summary>
	[Flags]
	public enum SPS01RoleMask : uint
	{
		Readers = 1,
		Authors = 2,
		Approvers = 4,
		Coordinators = 8
	}

	/// <summary>
	/// A document to download: its name, its URL in the workspace and the local path it is saved to.
	/// </summary>
	public class DocumentInfo
	{
		public DocumentInfo(string name, string sourceUrl, string physicalPath)
		{
			Name = name;
			SourceUrl = sourceUrl;
			PhysicalPath = physicalPath;
		}

		public string Name { get; private set; }
		public string SourceUrl { get; private set; }
		public string PhysicalPath { get; private set; }
	}
}
