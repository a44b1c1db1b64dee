using System.Collections.Generic;
using System.Xml;

namespace Talnelio.DE2.BusinessLogic.Reports
{
	/// <summary>
	/// How an entry of the deployment report went. Several names stand for one level.
	/// </summary>
	public enum DeploymentErrorLevel
	{
		None,
		Info,
		LoggerInformation,
		Warning,
		ReportWarning,
		Error,
		Critical,
		Nothing = None,
		Ok = None,
		Success = None,
		ERROR = Error
	}

	/// <summary>
	/// Counts what a deployment made, for the Statistics part of the deployment report.
	/// </summary>
	public interface IStatisticsGenerator
	{
		void AddItem(InfoItem deployedItem, InfoItem newItem, InfoItem targetItem, bool success, DeploymentErrorLevel errorLevel, string message);

		/// <summary>
		/// The Stats element of the counts.
		/// </summary>
		XmlNode GetNode();
	}

	/// <summary>
	/// The report of one deployment: an Item node per deployed item (source, new item and target,
	/// each as display name and url; success, level, message), the counts of errors and warnings,
	/// and, once closed, the statistics of the generator under Info/Statistics.
	/// </summary>
	public class DeploymentReport : Report
	{
		private readonly object _lock = new object();
		private readonly IStatisticsGenerator _statisticsGenerator;
		private readonly XmlNode _itemsNode;
		private readonly HashSet<InfoItem> _errorItems = new HashSet<InfoItem>();
		private readonly HashSet<InfoItem> _warningItems = new HashSet<InfoItem>();

		public DeploymentReport(IStatisticsGenerator statisticsGenerator)
		{
			_statisticsGenerator = statisticsGenerator;
			_itemsNode = _report.CreateElement("Items");
			_infoNode.AppendChild(_itemsNode);
		}

		public int ErrorMessagesCount { get; private set; }
		public int ErrorItemsCount { get { return _errorItems.Count; } }
		public int WarningMessagesCount { get; private set; }
		public int WarningItemsCount { get { return _warningItems.Count; } }

		public void AddItem(InfoItem deployedItem, InfoItem newItem, InfoItem targetItem, bool success, DeploymentErrorLevel errorLevel, string message)
		{
			lock (_lock)
			{
				XmlElement item = _report.CreateElement("Item");
				AddItemAttributes(item, "Source", deployedItem);
				AddItemAttributes(item, "New", newItem);
				AddItemAttributes(item, "Target", targetItem);
				item.SetAttribute("Success", success.ToString());
				item.SetAttribute("Level", errorLevel.ToString());
				item.SetAttribute("Message", message ?? string.Empty);
				_itemsNode.AppendChild(item);

				InfoItem reported = deployedItem ?? newItem ?? targetItem;
				if (errorLevel == DeploymentErrorLevel.Error || errorLevel == DeploymentErrorLevel.Critical)
				{
					ErrorMessagesCount++;
					if (reported != null)
						_errorItems.Add(reported);
				}
				else if (errorLevel == DeploymentErrorLevel.Warning || errorLevel == DeploymentErrorLevel.ReportWarning)
				{
					WarningMessagesCount++;
					if (reported != null)
						_warningItems.Add(reported);
				}

				if (_statisticsGenerator != null)
					_statisticsGenerator.AddItem(deployedItem, newItem, targetItem, success, errorLevel, message);
			}
		}

		/// <summary>
		/// Records the end time and the statistics.
		/// </summary>
		public override void CloseReport()
		{
			lock (_lock)
			{
				base.CloseReport();
				if (_statisticsGenerator == null)
					return;

				XmlNode statistics = _infoNode.SelectSingleNode("Statistics");
				if (statistics != null)
					_infoNode.RemoveChild(statistics);
				statistics = _report.CreateElement("Statistics");
				statistics.AppendChild(_report.ImportNode(_statisticsGenerator.GetNode(), true));
				_infoNode.AppendChild(statistics);
			}
		}

		private static void AddItemAttributes(XmlElement node, string prefix, InfoItem item)
		{
			node.SetAttribute(prefix + "DisplayName", item != null ? item.DisplayName : string.Empty);
			node.SetAttribute(prefix + "Url", item != null ? item.Url : string.Empty);
		}
	}
}
