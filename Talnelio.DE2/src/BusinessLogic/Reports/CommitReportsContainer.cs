using System;
using System.IO;
using System.Xml;

namespace Talnelio.DE2.BusinessLogic.Reports
{
	/// <summary>
	/// The report of one commit of an info store: an Item node for each item committed, written to
	/// a file in the project's Reports folder when the commit ends.
	/// </summary>
	public class CommitReportsContainer : Report, ICommitReport
	{
		private readonly object _lock = new object();
		private readonly XmlNode _itemsNode;
		private readonly string _commitReportFilename;

		public CommitReportsContainer(string reportsDir)
		{
			XmlProcessingInstruction xsl = _report.CreateProcessingInstruction("xml-stylesheet", "type='text/xsl' href='CommitReportViewer.xsl'");
			_report.InsertBefore(xsl, _infoNode);
			_itemsNode = _report.CreateElement("Items");
			_infoNode.AppendChild(_itemsNode);

			_commitReportFilename = Path.Combine(reportsDir,
				"Commit Report " + DateTime.Now.ToString().Replace(':', '_').Replace('/', '_') + ".xml");
		}

		/// <summary>
		/// The file the report is written to.
		/// </summary>
		public string CommitReportFilename
		{
			get { return _commitReportFilename; }
		}

		public void AddItem(string action, InfoItem sourceItem, InfoItem targetItem, string message, bool succeeded)
		{
			AddItem(action, sourceItem, targetItem, message, succeeded, false);
		}

		public void AddItem(string action, InfoItem sourceItem, InfoItem targetItem, string message, bool succeeded, bool registeredToLinkResolver)
		{
			lock (_lock)
			{
				XmlElement itemNode = _report.CreateElement("Item");
				itemNode.SetAttribute("Action", action ?? string.Empty);
				itemNode.SetAttribute("Source", sourceItem != null ? sourceItem.Url : string.Empty);
				itemNode.SetAttribute("Target", targetItem != null ? targetItem.Url : string.Empty);
				itemNode.SetAttribute("Type", targetItem != null ? targetItem.GetType().Name : string.Empty);
				itemNode.SetAttribute("Status", succeeded ? "Succeeded" : "Failed");
				itemNode.SetAttribute("Message", message ?? string.Empty);
				itemNode.SetAttribute("LinksRegistered", registeredToLinkResolver.ToString());
				_itemsNode.AppendChild(itemNode);
			}
		}

		/// <summary>
		/// Records the end time and writes the report file.
		/// </summary>
		public override void CloseReport()
		{
			lock (_lock)
			{
				base.CloseReport();
				_report.Save(_commitReportFilename);
			}
		}
	}
}
