/*
 * Turns a Recurrence into an XML string shaped as recurrence/rule. The rule holds a fixed first
 * day of week, a repeat element chosen by frequency, and one ending element: an end date, a repeat
 * count or repeatForever. The rule fields come from the Frequency, Interval and byDay values, and
 * some day and month values come from the end date. All nodes are created by one shared static
 * XmlDocument and serialized with OuterXml, so they are never attached to the document itself.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Xml;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.Models;
using Talnelio.Common.EcmConfluenceExporter.RestApiService.RestApi;
using HtmlAgilityPack;
using System.Web;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Extensions
{
    public static class RecurrenceExtensions
     {
        /// <summary>
        /// Serves only as a node factory for every call; its own content stays empty.
        /// </summary>
        private readonly static XmlDocument doc = new XmlDocument();

         public static string AsXmlString(this Recurrence item, DateTime end, string count = null)
         {
             if(item == null)
             {
                 return string.Empty;
             }
             var data = doc.CreateElement("recurrence");
             var rule = doc.CreateElement("rule");
             data.AppendChild(rule);
             var dayOfWeek = doc.CreateElement("firstDayOfWeek");
             dayOfWeek.InnerText = "su";
             rule.AppendChild(dayOfWeek);
             var repeat = doc.CreateElement("repeat");
             rule.AppendChild(repeat);
             XmlElement node = null;
             switch(item.Frequency)
             {
                 case RepeatFrequency.NONE:
                     // NONE returns an empty string rather than XML, the same as a null item.
                     return string.Empty;
                 case RepeatFrequency.DAILY:
                     node = CreateDailyXmlElement(item);
                     break;
                 case RepeatFrequency.WEEKLY:
                     node = CreateWeeklyXmlElement(item);
                     break;
                 case RepeatFrequency.MONTHLY:
                     node = CreateMonthlyXmlElement(item, end);
                     break;
                 case RepeatFrequency.YEARLY:
                     node = CreateYearlyXmlElement(item, end);
                     break;
             }
             // The frequency element goes inside repeat, and the ending element is appended to
             // rule after it, so child order is firstDayOfWeek, repeat, end element.
             repeat.AppendChild(node);
             // An end date takes precedence over a count, and a count over the repeatForever
             // element.
             if (item.IsEndDateSpecified)
             {
                 var endElement = doc.CreateElement("windowEnd");
                 rule.AppendChild(endElement);
                 // The date is written as-is with a literal Z; see ToUniversalDateString.
                 endElement.InnerText = end.ToUniversalDateString();
             }
             else if(!string.IsNullOrWhiteSpace(count))
             {
                 var repeatInstances = doc.CreateElement("repeatInstances");
                 rule.AppendChild(repeatInstances);
                 repeatInstances.InnerText = count;
             }
             else
             {
                 var repeatForever = doc.CreateElement("repeatForever");
                 rule.AppendChild(repeatForever);
                 repeatForever.InnerText = "FALSE";
             }
             return data.OuterXml;
         }

         private static XmlElement CreateDailyXmlElement(Recurrence item)
         {
             var daily = doc.CreateElement("daily");
             var dayFrequency = doc.CreateAttribute("dayFrequency");
             dayFrequency.Value = item.Interval.ToString();
             daily.Attributes.Append(dayFrequency);
             return daily;
         }

         /// <summary>
         /// byDay holds comma-separated day codes. For example "MO,WE" produces attributes
         /// mo="TRUE" and we="TRUE" next to weekFrequency.
         /// </summary>
         private static XmlElement CreateWeeklyXmlElement(Recurrence item)
         {
             var weekly = doc.CreateElement("weekly");
             var weekFrequency = doc.CreateAttribute("weekFrequency");
             weekFrequency.Value = item.Interval.ToString();
             weekly.Attributes.Append(weekFrequency);
             var days = item.byDay.ToLower().Split(',');
             foreach(var day in days)
             {
                 var dayAttrib = doc.CreateAttribute(day);
                 dayAttrib.Value = bool.TrueString.ToUpper();
                 weekly.Attributes.Append(dayAttrib);
             }
             return weekly;
         }

         private static XmlElement CreateMonthlyXmlElement(Recurrence item, DateTime end)
         {
             XmlElement monthly;
             XmlAttribute monthFrequency;
             // Without byDay the recurrence falls on a fixed day of the month, taken from the end
             // date's day.
             if(string.IsNullOrWhiteSpace(item.byDay))
             {
                 monthly = doc.CreateElement("monthly");
                 var day = doc.CreateAttribute("day");
                 day.Value = end.Day.ToString();
                 monthly.Attributes.Append(day);
             }
             else
             {
                 monthly = doc.CreateElement("monthlyByDay");
                 // Splits an ordinal-prefixed day code. "2TU" (length 3) gives instance "2" and
                 // day "tu", while "-1FR" (length 4) gives instance "-1" and day "fr", which maps
                 // to "last".
                 var startPoint = item.byDay.Length == 3 ? 1 : 2;
                 var instance = item.byDay.Substring(0, startPoint);
                 var day = item.byDay.Substring(startPoint, 2).ToLower();
                 var dayAttrib = doc.CreateAttribute(day);
                 dayAttrib.Value = bool.TrueString.ToUpper();
                 monthly.Attributes.Append(dayAttrib);
                 var weekdayOfMonthAttrib = doc.CreateAttribute("weekdayOfMonth");
                 switch(instance)
                 {
                     case "1":
                     weekdayOfMonthAttrib.Value = "first";
                     break;
                     case "2":
                     weekdayOfMonthAttrib.Value = "second";
                     break;
                     case "3":
                     weekdayOfMonthAttrib.Value = "third";
                     break;
                     case "4":
                     weekdayOfMonthAttrib.Value = "fourth";
                     break;
                     case "-1":
                     weekdayOfMonthAttrib.Value = "last";
                     break;
                 }
                 // An instance other than 1 to 4 or -1 still appends weekdayOfMonth, but with an
                 // empty value.
                 monthly.Attributes.Append(weekdayOfMonthAttrib);
             }
             monthFrequency = doc.CreateAttribute("monthFrequency");
             monthFrequency.Value = item.Interval.ToString();
             monthly.Attributes.Append(monthFrequency);
             return monthly;
         }

         /// <summary>
         /// Month and day both come from the end date, and the interval becomes yearFrequency.
         /// </summary>
         private static XmlElement CreateYearlyXmlElement(Recurrence item, DateTime end)
         {
             var yearly = doc.CreateElement("yearly");
             var yearFrequency = doc.CreateAttribute("yearFrequency");
             yearFrequency.Value = item.Interval.ToString();
             yearly.Attributes.Append(yearFrequency);
             var month = doc.CreateAttribute("month");
             month.Value = end.Month.ToString();
             yearly.Attributes.Append(month);
             var day = doc.CreateAttribute("day");
             day.Value = end.Day.ToString();
             yearly.Attributes.Append(day);
             return yearly;
         }
     }
}
