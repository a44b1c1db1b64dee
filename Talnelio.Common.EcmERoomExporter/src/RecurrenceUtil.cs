/*
 * Builds a small recurrence XML fragment for an eRoom recurring calendar event and returns it as a
 * string. The constructor reads which day the calendar page starts its week on and stores "su" or
 * "mo" in a static field. GetRecurrenceStr assembles recurrence/rule with firstDayOfWeek, repeat
 * and windowEnd children, and picks the repeat child from the event's recurrence pattern. The
 * weekly and monthly-by-day builders both turn the event's day bitmask into per-day attributes
 * through GetDaysAtts. Every node is created from one static XmlDocument but never attached to it,
 * and only the returned OuterXml leaves the class.
 */
using System;
using System.Collections;
using System.Xml;

namespace Talnelio.Common.EcmERoomExporter
{
    /// <summary>
    /// Apart from the constructor and GetRecurrenceStr every member is static, including the
    /// first-day name the constructor sets, so constructing another instance changes the value seen
    /// by all existing ones.
    /// </summary>
    public class RecurrenceUtil
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RecurrenceUtil"/> class.
        /// </summary>
        /// <param name="calendarPage">The calendar page.</param>
        public RecurrenceUtil(eRoom.eRoomAPI.IERUCalendarPage calendarPage)
        {
            // Reading WeekStartsOnSunday goes to the eRoom API; any exception it throws is
            // swallowed here and the week is taken to start on Sunday.
            try
            {
                if (calendarPage.WeekStartsOnSunday)
                {
                    firstDayOfWeekName = "su";
                }
                else
                {
                    firstDayOfWeekName = "mo";
                }
            }
            catch
            {
                firstDayOfWeekName = "su";
            }
        }

        /// <summary>
        /// Gets the days atts.
        /// </summary>
        /// <param name="days">The days.</param>
        /// <returns></returns>
        private static XmlAttribute[] GetDaysAtts(int days)
        {
            // Each day is one bit of the mask: Sunday 1, Monday 2, Tuesday 4, Wednesday 8,
            // Thursday 16, Friday 32, Saturday 64, as the attribute names show. Attributes come
            // out in the alphabetical order of their names, not in week order. For example days =
            // 42 (32 + 8 + 2) yields fr, mo and we, each "TRUE"; days = 0 yields an empty array,
            // and bits above 64 are ignored.
            ArrayList arrayList = new ArrayList();
            if ((days & 32) == 32)
            {
                XmlAttribute daysFriday = doc.CreateAttribute("fr");
                // bool.TrueString is "True", so the upper-cased value is "TRUE", the same literal
                // CreateMonthlyElement writes directly.
                daysFriday.Value = bool.TrueString.ToUpper();
                arrayList.Add(daysFriday);
            }
            if ((days & 2) == 2)
            {
                XmlAttribute daysMonday = doc.CreateAttribute("mo");
                daysMonday.Value = bool.TrueString.ToUpper();
                arrayList.Add(daysMonday);
            }
            if ((days & 64) == 64)
            {
                XmlAttribute daysSaturday = doc.CreateAttribute("sa");
                daysSaturday.Value = bool.TrueString.ToUpper();
                arrayList.Add(daysSaturday);
            }
            if ((days & 1) == 1)
            {
                XmlAttribute daysSunday = doc.CreateAttribute("su");
                daysSunday.Value = bool.TrueString.ToUpper();
                arrayList.Add(daysSunday);
            }
            if ((days & 16) == 16)
            {
                XmlAttribute daysThursday = doc.CreateAttribute("th");
                daysThursday.Value = bool.TrueString.ToUpper();
                arrayList.Add(daysThursday);
            }
            if ((days & 4) == 4)
            {
                XmlAttribute daysTuesday = doc.CreateAttribute("tu");
                daysTuesday.Value = bool.TrueString.ToUpper();
                arrayList.Add(daysTuesday);
            }
            if ((days & 8) == 8)
            {
                XmlAttribute daysWednesday = doc.CreateAttribute("we");
                daysWednesday.Value = bool.TrueString.ToUpper();
                arrayList.Add(daysWednesday);
            }

            // The typed ToArray overload is needed because ArrayList holds object references; the
            // cast holds since only XmlAttribute instances were added.
            return (XmlAttribute[])arrayList.ToArray(typeof(XmlAttribute));
        }

        /// <summary>
        /// Creates the weekly element.
        /// </summary>
        /// <param name="eventItem">The event item.</param>
        /// <param name="weekFrequency">The week frequency.</param>
        /// <returns></returns>
        private static XmlElement CreateWeeklyElement(eRoom.eRoomAPI.IERUCalendarRecurringEvent eventItem, int weekFrequency)
        {
            // The weekly element gets one attribute per set day bit and then weekFrequency; Days =
            // 6 with frequency 2 gives <weekly mo="TRUE" tu="TRUE" weekFrequency="2"/>.
            XmlAttribute[] daysAtts = GetDaysAtts(eventItem.Days);
            XmlElement weeklyElement = doc.CreateElement("weekly");
            foreach (XmlAttribute daysAtt in daysAtts)
            {
                weeklyElement.Attributes.Append(daysAtt);
            }
            XmlAttribute attribute = doc.CreateAttribute("weekFrequency");
            attribute.Value = weekFrequency.ToString();
            weeklyElement.Attributes.Append(attribute);
            return weeklyElement;
        }

        /// <summary>
        /// Creates the monthly element.
        /// </summary>
        /// <param name="eventItem">The event item.</param>
        /// <returns></returns>
        private static XmlElement CreateMonthlyElement(eRoom.eRoomAPI.IERUCalendarRecurringEvent eventItem)
        {
            // Here Days is read as a day of the month rather than as a bitmask. Zero or below
            // produces a last-day-of-month rule, monthlyByDay with day="TRUE" and
            // weekdayOfMonth="last". A positive value such as 15 produces <monthly
            // monthFrequency="1" day="15"/>. Both forms fix the month frequency at 1.
            if (eventItem.Days <= 0)
            {
                XmlElement monthyLastElement = doc.CreateElement("monthlyByDay");

                XmlAttribute day = doc.CreateAttribute("day");
                day.Value = "TRUE";
                monthyLastElement.Attributes.Append(day);

                XmlAttribute weekdayOfMonth = doc.CreateAttribute("weekdayOfMonth");
                weekdayOfMonth.Value = "last";
                monthyLastElement.Attributes.Append(weekdayOfMonth);

                XmlAttribute monthFrequency = doc.CreateAttribute("monthFrequency");
                monthFrequency.Value = "1";
                monthyLastElement.Attributes.Append(monthFrequency);

                return monthyLastElement;
            }

            XmlElement element = doc.CreateElement("monthly");
            XmlAttribute attribute = doc.CreateAttribute("monthFrequency");
            attribute.Value = "1";
            element.Attributes.Append(attribute);

            XmlAttribute dayAttribute = doc.CreateAttribute("day");
            dayAttribute.Value = eventItem.Days.ToString();
            element.Attributes.Append(dayAttribute);

            return element;
        }

        /// <summary>
        /// Gets the recurrence STR.
        /// </summary>
        /// <param name="eventItem">The event item.</param>
        /// <param name="calEvent">The cal event.</param>
        /// <param name="end">The end.</param>
        /// <returns></returns>
        public string GetRecurrenceStr(eRoom.eRoomAPI.IERUCalendarRecurringEvent eventItem, eRoom.eRoomAPI.IERUCalendarEvent calEvent,
                                              DateTime end)
        {
            // The result has the shape
            // <recurrence><rule><firstDayOfWeek>su</firstDayOfWeek><repeat>…</repeat><windowEnd>…</windowEnd></rule></recurrence>,
            // with the children appended in that order.
            XmlElement recurrenceElement = doc.CreateElement("recurrence");

            XmlElement recurrenceRuleElement = doc.CreateElement("rule");
            recurrenceElement.AppendChild(recurrenceRuleElement);

            XmlElement firstDayOfWeekElement = doc.CreateElement("firstDayOfWeek");
            recurrenceRuleElement.AppendChild(firstDayOfWeekElement);
            // The value comes from the static field set by the most recent constructor, not
            // necessarily this instance's.
            firstDayOfWeekElement.InnerText = firstDayOfWeekName;

            XmlElement recurrenceRepeakElement = doc.CreateElement("repeat");
            recurrenceRuleElement.AppendChild(recurrenceRepeakElement);

            XmlElement repeakElement = null;

            // The every-week and bi-weekly patterns become weekly rules with frequencies 1 and 2,
            // and erurecMonthly is also written as a weekly rule with weekFrequency 3.
            // erurecEveryMonth uses the day-of-month builder, and the four week-of-month patterns
            // pass 1 to 4 to CreateMonthlyWeekElement. No pattern, yearly, and any value without a
            // case leave repeakElement null.
            switch (eventItem.RecurrencePattern)
            {
                case eRoom.eRoomAPI.ERURecurrencePattern.erurecEveryWeek:
                    repeakElement = CreateWeeklyElement(eventItem, 1);
                    break;
                case eRoom.eRoomAPI.ERURecurrencePattern.erurecBiWeekly:
                    repeakElement = CreateWeeklyElement(eventItem, 2);
                    break;
                case eRoom.eRoomAPI.ERURecurrencePattern.erurecMonthly:
                    repeakElement = CreateWeeklyElement(eventItem, 3);
                    break;
                case eRoom.eRoomAPI.ERURecurrencePattern.erurecEveryMonth:
                    repeakElement = CreateMonthlyElement(eventItem);
                    break;
                case eRoom.eRoomAPI.ERURecurrencePattern.erurecFirstWeek:
                    repeakElement = CreateMonthlyWeekElement(eventItem, 1);
                    break;
                case eRoom.eRoomAPI.ERURecurrencePattern.erurecSecondWeek:
                    repeakElement = CreateMonthlyWeekElement(eventItem, 2);
                    break;
                case eRoom.eRoomAPI.ERURecurrencePattern.erurecThirdWeek:
                    repeakElement = CreateMonthlyWeekElement(eventItem, 3);
                    break;
                case eRoom.eRoomAPI.ERURecurrencePattern.erurecFourthWeek:
                    repeakElement = CreateMonthlyWeekElement(eventItem, 4);
                    break;
                case eRoom.eRoomAPI.ERURecurrencePattern.erurecNoPattern:
                    break;
                case eRoom.eRoomAPI.ERURecurrencePattern.erurecYearly:
                    break;
            }
            // When repeakElement is null, the repeat element is left empty.
            if (repeakElement != null)
            {
                recurrenceRepeakElement.AppendChild(repeakElement);
            }

            XmlElement recurrenceEndElement = doc.CreateElement("windowEnd");
            recurrenceRuleElement.AppendChild(recurrenceEndElement);
            // The "s" format gives yyyy-MM-ddTHH:mm:ss and "Z" is appended without converting end,
            // so the text states UTC only when the caller passes a UTC time.
            recurrenceEndElement.InnerText = end.ToString("s") + "Z";




            // The element tree is built fresh on every call and is never appended to the shared
            // document; only this string is kept.
            return recurrenceElement.OuterXml;
        }

        /// <summary>
        /// Creates the monthly week element.
        /// </summary>
        /// <param name="eventItem">The event item.</param>
        /// <param name="weekNumber">The week number.</param>
        /// <returns></returns>
        private static XmlElement CreateMonthlyWeekElement(eRoom.eRoomAPI.IERUCalendarRecurringEvent eventItem, int weekNumber)
        {
            // Produces a rule for the nth weekday of each month: Days = 2 with weekNumber 3 gives
            // <monthlyByDay mo="TRUE" weekdayOfMonth="third" monthFrequency="1"/>. Callers pass
            // only 1 to 4; any other number leaves weekdayOfMonth with an empty value.
            XmlElement monthyElement = doc.CreateElement("monthlyByDay");
            foreach (XmlAttribute daysAtt in GetDaysAtts(eventItem.Days))
            {
                monthyElement.Attributes.Append(daysAtt);
            }
            XmlAttribute weekdayOfMonth = doc.CreateAttribute("weekdayOfMonth");
            switch (weekNumber)
            {
                case 1:
                    weekdayOfMonth.Value = "first";
                    break;
                case 2:
                    weekdayOfMonth.Value = "second";
                    break;
                case 3:
                    weekdayOfMonth.Value = "third";
                    break;
                case 4:
                    weekdayOfMonth.Value = "fourth";
                    break;
            }
            monthyElement.Attributes.Append(weekdayOfMonth);
            XmlAttribute monthFrequency = doc.CreateAttribute("monthFrequency");
            monthFrequency.Value = "1";
            monthyElement.Attributes.Append(monthFrequency);
            return monthyElement;
        }

        /// <summary>
        /// doc
        /// </summary>
        private static readonly XmlDocument doc = new XmlDocument();
        /// <summary>
        /// firstDayOfWeekName
        /// </summary>
        private static string firstDayOfWeekName = null;
    } //EoC

} //EoN
