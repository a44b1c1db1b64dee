/*
 * Turns iCalendar-style recurrence text into a small XML pattern. GetRecurrencePattern splits each
 * entry into name:value lines and the RRULE value into key=value parts, fills a RecurrenceEvent,
 * and passes it to a builder chosen by frequency, which returns the element for repeat or null.
 * Every node comes from one static XmlDocument and is never added to it; only the OuterXml of the
 * finished tree is kept.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;
namespace Talnelio.Common.EcmGoogleExporter
{
	/// <summary>
	/// Parsed values of one entry. A zero Count or Interval and a MinValue UntilDate mean the part
	/// was absent, because the builders and the ending choice test for those defaults.
	/// </summary>
	class RecurrenceEvent
	{
		public DateTime StartDate { get; set; }
		public string StartDateTimezone { get; set; }
		public DateTime EndDate { get; set; }
		public string EndDateTimezone { get; set; }
		public string Frequency { get; set; }

        public int Count { get; set; }

		public int Interval { get; set; }
		public string ByDay { get; set; }
		public DateTime UntilDate { get; set; }
	}

	static class RecurrenceEventUtility
	{
		/// <summary>
		/// Nodes can only be appended to nodes from the same document, so every builder creates its
		/// nodes from this one field.
		/// </summary>
		private readonly static XmlDocument doc = new XmlDocument();

		/// <summary>
		/// Converts recurrence text into an XML pattern. Each entry is parsed on its own, and
		/// recurrenceData keeps only the XML of the last entry with a supported rule. It stays
		/// empty when no entry has one.
		/// </summary>
		static internal void GetRecurrencePattern(IList<string> recurrenceEvents, DateTime startDate, out string recurrenceData)
		{
			recurrenceData = string.Empty;
			foreach (String recurrenceEvent in recurrenceEvents)
			{
				if (!string.IsNullOrEmpty(recurrenceEvent))
				{
					RecurrenceEvent evnt = new RecurrenceEvent();
					Dictionary<string, string> dictEvents = new Dictionary<string, string>();
					Dictionary<string, string> dictRule = new Dictionary<string, string>();

					// Splits on each character of Environment.NewLine and drops empty pieces. Each
					// line must contain a colon, or reading part 1 throws
					// IndexOutOfRangeException. Only the text up to a second colon is kept, and a
					// repeated name makes Dictionary.Add throw ArgumentException.
					foreach (string ruleValue in recurrenceEvent.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
					{
						string[] ruleParts = ruleValue.Split(new char[] { ':' });
						dictEvents.Add(ruleParts[0].Trim(), ruleParts[1].Trim());
					}

					string rRule;
					if (dictEvents.TryGetValue("RRULE", out rRule))
					{
						// Example: FREQ=WEEKLY;INTERVAL=2;BYDAY=MO,WE gives three keys. Each part
						// needs an '=' and a key that occurs once, for the same reasons as the
						// line split.
						foreach (String value in rRule.Split(new char[] { ';' }))
						{
							string[] recurrenceValues = value.Split(new char[] { '=' });
							dictRule.Add(recurrenceValues[0].Trim(), recurrenceValues[1].Trim());
						}
					}

					string freqValue;
					if (dictRule.TryGetValue("FREQ", out freqValue))
						evnt.Frequency = freqValue;

					string countValue;
					// Convert.ToInt32 throws FormatException on a non-numeric COUNT or INTERVAL,
					// which ends the whole call.
					if (dictRule.TryGetValue("COUNT", out countValue))
						evnt.Count = Convert.ToInt32(countValue);

					string intervalValue;
					if (dictRule.TryGetValue("INTERVAL", out intervalValue))
						evnt.Interval = Convert.ToInt32(intervalValue);

					string by;
					if (dictRule.TryGetValue("BYDAY", out by))
					{
						evnt.ByDay = by;
					}

					string endValue;
					string untilDate;
					// Removing T and Z leaves the fourteen digits the exact format needs. A
					// date-only value has eight digits, fails TryParseExact, and leaves UntilDate
					// at MinValue.
					if (dictRule.TryGetValue("UNTIL", out endValue))
					{
						if (endValue.ToString().Contains("T"))
						{
							untilDate = endValue.Replace("T", "").Replace("Z", "");
						}
						else
						{
							untilDate = endValue;
						}

						DateTime until;

						System.Globalization.DateTimeStyles untilStyles = endValue.EndsWith("Z")
							? System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal
							: System.Globalization.DateTimeStyles.None;
						if (DateTime.TryParseExact(
							untilDate, "yyyyMMddHHmmss", null, untilStyles, out until))
						{
							// A value without Z has Unspecified kind, so ToUniversalTime treats it
							// as local machine time. A value with Z is already UTC.
							evnt.UntilDate = until.ToUniversalTime();
						}
					}

					// The start comes from the caller, not from the text; the monthly and yearly
					// builders take their day and month from it.
					evnt.StartDate = startDate;

					string startTimepZoneValue;
					if (dictEvents.TryGetValue("TZSTART", out startTimepZoneValue))
						evnt.StartDateTimezone = startTimepZoneValue;

					string endTimepZoneValue;
					if (dictEvents.TryGetValue("TZEND", out endTimepZoneValue))
						evnt.EndDateTimezone = endTimepZoneValue;

					XmlElement recurrenceElement = doc.CreateElement("recurrence");
					XmlElement ruleElement = doc.CreateElement("rule");
					recurrenceElement.AppendChild(ruleElement);

					XmlElement firstDayofWeek = doc.CreateElement("firstDayOfWeek");
					ruleElement.AppendChild(firstDayofWeek);
					firstDayofWeek.InnerText = "su";

					XmlElement repeatElement = doc.CreateElement("repeat");
					ruleElement.AppendChild(repeatElement);
					XmlElement repeatPatternElement = null;
					// With no FREQ, Frequency stays null and matches no case.
					switch (evnt.Frequency)
					{
						case "DAILY":
							repeatPatternElement = CreateDailyElement(evnt);
							break;
						case "WEEKLY":
							repeatPatternElement = CreateWeeklyElement(evnt);
							break;
						case "MONTHLY":
							repeatPatternElement = CreateMonthlyElement(evnt);
							break;
						case "YEARLY":
							repeatPatternElement = CreateYearlyElement(evnt);
							break;
					}
					// An entry without a supported rule (an EXDATE or RDATE line, or a FREQ or
					// BYDAY form not handled above) gives no pattern and leaves recurrenceData as
					// it is.
					if (repeatPatternElement == null)
						continue;
					repeatElement.AppendChild(repeatPatternElement);

					// Only one ending is written. COUNT wins when both COUNT and a parsed UNTIL
					// exist, and when neither exists a repeatForever element with the text FALSE
					// is added.
					if (evnt.Count == 0 && evnt.UntilDate == DateTime.MinValue)
					{
						XmlElement repeatForever = doc.CreateElement("repeatForever");
						ruleElement.AppendChild(repeatForever);
						repeatForever.InnerText = false.ToString().ToUpper();
					}
					else if (evnt.Count != 0)
					{
						XmlElement windowEndElement = doc.CreateElement("repeatInstances");
						ruleElement.AppendChild(windowEndElement);
						windowEndElement.InnerText = evnt.Count.ToString();
					}
					else if (evnt.UntilDate != DateTime.MinValue)
					{
						XmlElement windowEndElement = doc.CreateElement("windowEnd");
						ruleElement.AppendChild(windowEndElement);
						windowEndElement.InnerText = evnt.UntilDate.ToString("s");
					}

					recurrenceData = recurrenceElement.OuterXml;
				}
			}
		}

		/// <summary>
		/// The weekly element gets one attribute per BYDAY day and weekFrequency, which is 1 when
		/// INTERVAL is absent or zero. Example: BYDAY=TU,TH with INTERVAL=3 gives tu, th and
		/// weekFrequency 3.
		/// </summary>
		internal static XmlElement CreateWeeklyElement(RecurrenceEvent recurrenceEvent)
		{
			XmlAttribute[] attributes = GetDaysAtts(recurrenceEvent);
			XmlElement weeklyElement = doc.CreateElement("weekly");
			foreach (XmlAttribute attr in attributes)
			{
				weeklyElement.Attributes.Append(attr);
			}
			XmlAttribute weekFrequencyAttr = doc.CreateAttribute("weekFrequency");
			if (recurrenceEvent.Interval == 0)
			{
				weekFrequencyAttr.Value = "1";
			}
			else
			{
				weekFrequencyAttr.Value = recurrenceEvent.Interval.ToString();
			}
			weeklyElement.Attributes.Append(weekFrequencyAttr);
			return weeklyElement;
		}

		/// <summary>
		/// Each comma-separated BYDAY token becomes a lower-cased attribute with the value TRUE.
		/// Without BYDAY the array is empty.
		/// </summary>
		private static XmlAttribute[] GetDaysAtts(RecurrenceEvent recurrenceEvent)
		{
			List<XmlAttribute> ret = new List<XmlAttribute>();

			if (recurrenceEvent.ByDay != null)
			{
				string[] validDays = recurrenceEvent.ByDay.Split(new char[] { ',' });
				foreach (string goodDay in validDays)
				{
					XmlAttribute dayAttr = doc.CreateAttribute(goodDay.ToLower());
					dayAttr.Value = true.ToString().ToUpper();
					ret.Add(dayAttr);
				}
			}
			return ret.ToArray();
		}

		private static XmlElement CreateDailyElement(RecurrenceEvent recurrenceEvent)
		{
			XmlElement dailyElement = doc.CreateElement("daily");
			
			XmlAttribute dayFrqAttr = doc.CreateAttribute("dayFrequency");
			if (recurrenceEvent.Interval == 0)
			{
				dayFrqAttr.Value = "1";
			}
			else
			{
				dayFrqAttr.Value = recurrenceEvent.Interval.ToString();
			}
			dailyElement.Attributes.Append(dayFrqAttr);			
			return dailyElement;
		}

		/// <summary>
		/// With BYDAY, the text after one leading minus must start with digits, as in 2TU or -1FR,
		/// to give monthlyByDay. A bare day such as MO returns null, so the caller skips the entry.
		/// Without BYDAY the element is monthly, with the start day number.
		/// </summary>
		private static XmlElement CreateMonthlyElement(RecurrenceEvent recurrenceEvent)
		{
			Regex regex = new Regex(@"^(\d+)", RegexOptions.Singleline);
			XmlElement monthlyElement = null;
			if (recurrenceEvent.ByDay != null)
			{
				string byDay = GetPositiveByDayString(recurrenceEvent.ByDay);
				if (regex.IsMatch(byDay))
				{
					monthlyElement = doc.CreateElement("monthlyByDay");
					foreach (XmlAttribute attr in GetMonthlyDaysAtts(recurrenceEvent))
					{
						monthlyElement.Attributes.Append(attr);
					}
				}
			}
			else
			{
				monthlyElement = doc.CreateElement("monthly");
				XmlAttribute monthlyDayAttr = doc.CreateAttribute("day");
				monthlyDayAttr.Value = recurrenceEvent.StartDate.Day.ToString();
				monthlyElement.Attributes.Append(monthlyDayAttr);				
			}


				// monthFrequency is built in every case but attached only when an element exists.
				XmlAttribute monthFrqAttr = doc.CreateAttribute("monthFrequency");
				if (recurrenceEvent.Interval == 0)
				{
					monthFrqAttr.Value = "1";

				}
				else
				{
					monthFrqAttr.Value = recurrenceEvent.Interval.ToString();
				}
				if (monthlyElement != null)
					monthlyElement.Attributes.Append(monthFrqAttr);
			
			return monthlyElement;
		}

		/// <summary>
		/// Turns -1FR into 1FR; the string must not be empty, since its first character is read.
		/// </summary>
		private static string GetPositiveByDayString(string byDay)
		{
			if (byDay[0].ToString() == "-")
			{
				return byDay.Substring(1, byDay.Length - 1);
			}
			else
			{
				return byDay;
			}
		}

		/// <summary>
		/// Month and day always come from StartDate, so a yearly rule repeats on the start's
		/// calendar day; no BYMONTH or BYMONTHDAY part is read.
		/// </summary>
		private static XmlElement CreateYearlyElement(RecurrenceEvent recurrenceEvent)
		{
			XmlElement yearlyElement = doc.CreateElement("yearly");
			
			XmlAttribute yearFrqAttr = doc.CreateAttribute("yearFrequency");
			if (recurrenceEvent.Interval == 0)
			{
				yearFrqAttr.Value = "1";
			}
			else
			{
				yearFrqAttr.Value = recurrenceEvent.Interval.ToString();
			}
			yearlyElement.Attributes.Append(yearFrqAttr);

			XmlAttribute monthlyMonthAttr = doc.CreateAttribute("month");
			monthlyMonthAttr.Value = recurrenceEvent.StartDate.Month.ToString();
			yearlyElement.Attributes.Append(monthlyMonthAttr);

			XmlAttribute monthlyDayAttr = doc.CreateAttribute("day");
			monthlyDayAttr.Value = recurrenceEvent.StartDate.Day.ToString();
			yearlyElement.Attributes.Append(monthlyDayAttr);
			
			return yearlyElement;
		}

		/// <summary>
		/// Example: -1FR gives fr=TRUE with last, and 2TU gives tu=TRUE with second. The week comes
		/// from the first character of the unmodified BYDAY, so any minus gives last, and a leading
		/// digit outside 1 to 4 gives first.
		/// </summary>
		private static XmlAttribute[] GetMonthlyDaysAtts(RecurrenceEvent recurrenceEvent)
		{
			List<XmlAttribute> ret = new List<XmlAttribute>();
			if (recurrenceEvent.ByDay != null)
			{
				string dayOfWeek = Regex.Replace(GetPositiveByDayString(recurrenceEvent.ByDay), @"^(\d+)", String.Empty);
				XmlAttribute dayOfWeekAttr = doc.CreateAttribute(dayOfWeek.ToLower());
				dayOfWeekAttr.Value = true.ToString().ToUpper();
				ret.Add(dayOfWeekAttr);
				// need a Monthly week day
				XmlAttribute weekdayOfMonthAttr = doc.CreateAttribute("weekdayOfMonth");
				switch (recurrenceEvent.ByDay[0])
				{
					case '1':
						weekdayOfMonthAttr.Value = "first";
						break;
					case '2':
						weekdayOfMonthAttr.Value = "second";
						break;
					case '3':
						weekdayOfMonthAttr.Value = "third";
						break;
					case '4':
						weekdayOfMonthAttr.Value = "fourth";
						break;
					case '-':
						weekdayOfMonthAttr.Value = "last";
						break;
					default:
						weekdayOfMonthAttr.Value = "first";
						break;
				}
				ret.Add(weekdayOfMonthAttr);
			}
			return ret.ToArray();
		}		

		/// <summary>
		/// With a positive Count, StartDate moves by GetActualNumber days, months or years (WEEKLY
		/// multiplies the count by seven first), and an unknown frequency returns StartDate. With
		/// no Count, a non-null untill returns UntilDate, and otherwise StartDate plus 18 years is
		/// returned. Any exception returns MaxValue. Example: DAILY with INTERVAL 2 and COUNT 5
		/// adds 8 days.
		/// </summary>
		private static DateTime GetEndDateTime(RecurrenceEvent recurrenceEvent, string untill)
		{
			try
			{
				DateTime rt = recurrenceEvent.StartDate;
				int count = recurrenceEvent.Count;

				if (count > 0)
				{
					switch (recurrenceEvent.Frequency)
					{
						case "DAILY":
							return rt.AddDays(GetActualNumber(recurrenceEvent.Interval,count));
						case "WEEKLY":
			
							return rt.AddDays(GetActualNumber(recurrenceEvent.Interval, (count * 7)));							
						case "MONTHLY":
							return rt.AddMonths(GetActualNumber(recurrenceEvent.Interval, count));						
						case "YEARLY":
							return rt.AddYears(GetActualNumber(recurrenceEvent.Interval, count));						
					}
				}
				else if (untill != null)
				{
					return recurrenceEvent.UntilDate;			
				}
				else 
				{
					return rt.AddYears(18);
				}
				return rt;
			}
			catch
			{
				return DateTime.MaxValue;
			}
		}

		/// <summary>
		/// A zero interval returns count. Otherwise the interval is added count-1 times, so a count
		/// of 1 or less gives 0. Example: interval 3 and count 4 give 9.
		/// </summary>
		private static int GetActualNumber(int interval, int count)
		{
			if (interval == 0)
				return count;

			var i = 0;

			for (int a = 1; a < count; a++)
			{
				i += interval;
			}
			return i;
		}
	}
}
