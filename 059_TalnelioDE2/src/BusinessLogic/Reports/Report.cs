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
		private readonly XmlNode _endTimeNode;

		protected Report()
		{
			_report.AppendChild(_report.CreateXmlDeclaration("1.0", "utf-8", null));
			_infoNode = _report.CreateElement("Info");
			_report.AppendChild(_infoNode);

			XmlNode generalInfo = _report.CreateElement("GeneralInfo");
			XmlNode startTime = _report.CreateElement("StartDateTime");
			startTime.InnerText = DateTime.Now.ToString();
			generalInfo.AppendChild(startTime);
			_endTimeNode = _report.CreateElement("EndDateTime");
			generalInfo.AppendChild(_endTimeNode);
			_infoNode.AppendChild(generalInfo);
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
		/// Records the end time.
		/// </summary>
		public virtual void CloseReport()
		{
			_endTimeNode.InnerText = DateTime.Now.ToString();
		}
	}
}
