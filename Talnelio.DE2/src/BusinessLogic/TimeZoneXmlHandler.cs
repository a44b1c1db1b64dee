using System;
using System.IO;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Interop.WinApi;

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// Reads the time zone definitions of TIMEZONE.XML (beside the executable): a TimeZone element
	/// per zone id, with its Bias and its StandardTime and DaylightTime (Bias and Date parts).
	/// The file is loaded once.
	/// </summary>
	internal static class TimeZoneXmlHandler
	{
		private static XmlDocument _timeZoneXmlDoc;

		internal static XmlNode GetTimeZoneNode(UInt16 id)
		{
			if (_timeZoneXmlDoc == null)
			{
				try
				{
					var doc = new XmlDocument { XmlResolver = null };
					using (Stream stream = File.OpenRead(Path.Combine(Utils.GetExeFilePath(), "TIMEZONE.XML")))
						doc.Load(stream);
					_timeZoneXmlDoc = doc;
				}
				catch (Exception ex)
				{
					Log.WriteLine("TimeZone.xml", "Failed to load the TimeZone.xml file.", ex);
					return null;
				}
			}

			return _timeZoneXmlDoc.SelectSingleNode("//TimeZone[@ID=\"" + id + "\"]");
		}

		internal static void ParseTimeZoneNode(XmlNode timeZoneNode, ref TZI tzi)
		{
			foreach (XmlNode node in timeZoneNode.ChildNodes)
			{
				if (IsNamed(node, "Bias"))
					tzi.Bias = ParseBias(node, tzi.Bias);
				else if (IsNamed(node, "StandardTime"))
					ParsePart(node, ref tzi.StandardBias, ref tzi.StandardDate);
				else if (IsNamed(node, "DaylightTime"))
					ParsePart(node, ref tzi.DaylightBias, ref tzi.DaylightDate);
			}
		}

		private static void ParsePart(XmlNode partNode, ref int bias, ref SYSTEMTIME date)
		{
			foreach (XmlNode node in partNode.ChildNodes)
			{
				if (IsNamed(node, "Bias"))
					bias = ParseBias(node, bias);
				else if (IsNamed(node, "Date"))
					ParseDate(node, ref date);
			}
		}

		private static void ParseDate(XmlNode dateNode, ref SYSTEMTIME date)
		{
			foreach (XmlNode node in dateNode.ChildNodes)
			{
				Int16 value;
				if (!Int16.TryParse(node.InnerText, out value))
				{
					Log.WriteLine("TimeZone.xml", String.Format("Could not read '{0}' of a time zone date", node.Name));
					continue;
				}
				switch (node.Name)
				{
					case "Year": date.Year = value; break;
					case "Month": date.Month = value; break;
					case "DayOfWeek": date.DayOfWeek = value; break;
					case "Day": date.Day = value; break;
					case "Hour": date.Hour = value; break;
					case "Minute": date.Minute = value; break;
					case "Second": date.Second = value; break;
					case "Milliseconds": date.Milliseconds = value; break;
				}
			}
		}

		private static int ParseBias(XmlNode node, int current)
		{
			int bias;
			if (Int32.TryParse(node.InnerText, out bias))
				return bias;
			Log.WriteLine("TimeZone.xml", "Failed to parse Bias from TimeZone.xml file.");
			return current;
		}

		private static bool IsNamed(XmlNode node, string name)
		{
			return String.Compare(node.Name, name, StringComparison.OrdinalIgnoreCase) == 0;
		}
	}
}
