using System;
using System.Xml;

namespace Talnelio.DE2.BusinessLogic.Reports
{
	/// <summary>
	/// An XML report: an Info root element holding the general info (start and end time) and the
	/// nodes the derived reports add under it.
	/// </summary>
	public abstract class Report
	{
		protected readonly XmlDocument _report = new XmlDocument();
		protected readonly XmlNode _infoNode;
		private readonly XmlNode _generalInfoNode;

		protected Report()
		{
			_infoNode = _report.CreateElement("Info");
			_report.AppendChild(_infoNode);

			_generalInfoNode = _report.CreateElement("GeneralInfo");
			XmlNode startTime = _report.CreateElement("StartDateTime");
			startTime.InnerText = DateTime.Now.ToString();
			_generalInfoNode.AppendChild(startTime);
			_infoNode.AppendChild(_generalInfoNode);
		}

		/// <summary>
		/// The report document, to be saved once the report is closed.
		/// </summary>
		public XmlDocument XmlReport
		{
			get { return _report; }
		}

		/// <summary>
		/// The report as XML text.
		/// </summary>
		public string Xml
		{
			get { return _report.OuterXml; }
		}

		/// <summary>
		/// Records the end time (Info/GeneralInfo/EndDateTime is there only once the report is
		/// closed).
		/// </summary>
		public virtual void CloseReport()
		{
			XmlNode endTime = _generalInfoNode.SelectSingleNode("EndDateTime");
			if (endTime == null)
			{
				endTime = _report.CreateElement("EndDateTime");
				_generalInfoNode.AppendChild(endTime);
			}
			endTime.InnerText = DateTime.Now.ToString();
		}
	}
}
