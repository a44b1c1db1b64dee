/*
 * Builds report text for deployment, migration and exporter runs by joining df.bxy results with
 * values taken from XML nodes, strings, lists and dictionaries. Each report has a Structure method
 * that places a style string between two df.bxy pieces. It also has a summary method that fills in
 * the run's figures. The summary methods pass their lists and maps to private row builders, which
 * each return one concatenated string, or an empty string when the input is null or empty. XML
 * values, dictionary keys and file paths go through Encode before they are appended.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace Talnelio.Common
{
    /// <summary>
    /// Has only static methods and no fields, so calls share no state and need no set order.
    /// </summary>
    public class HtmlReportUtils
    {
        /// <summary>
        /// Returns df.bxy(42842), then the result of GetDeploymentReportStyle, then df.bxy(47942),
        /// and takes no input.
        /// </summary>
        public static string GetDeploymentReportStructure()
        {
            var report = new StringBuilder(df.bxy(42842));
            report.Append(GetDeploymentReportStyle());
            report.Append(df.bxy(47942));
            return report.ToString();

        }

        private static string GetDeploymentReportStyle()
        {
            return df.bxy(47825);
        }

        /// <summary>
        /// Follows the same three-part pattern as the deployment structure, using the migration
        /// style and its own df.bxy pieces.
        /// </summary>
        public static string GetMigrationReportStructure()
        {
            var report = new StringBuilder(df.bxy(51287)); 
            report.Append(GetMigrationReportStyle());
            report.Append(df.bxy(49356));

            return report.ToString();
            
        }

        private static string GetMigrationReportStyle()
        {
            return df.bxy(49290);
        }

        /// <summary>
        /// Appends the parts in a fixed order: start and end time, site and list counts, list rows
        /// by base type and by type, folder and file counts, file-type rows, data-item counts, then
        /// error, warning and log-file rows. Max versions come before average versions in both the
        /// file and data-item parts, which is the reverse of the parameter order. A null single
        /// node leaves an empty string in its slot instead of throwing.
        /// </summary>
        public static string GetDeploymentReportSummaryHtml(List<string> reports, XmlNode startDateTimeNode, XmlNode endDateTimeNode, XmlNode siteCount, XmlNode listsCount, XmlNodeList allListsByBaseType, XmlNodeList allListsByType, XmlNode foldersCount, XmlNode filesCount, XmlNode filesAvgVersions, XmlNode filesMaxVersions, XmlNodeList byExtension, XmlNode dataItemsCount, XmlNode dataItemsAvgVersions, XmlNode dataItemsMaxVersions, XmlNodeList errors, XmlNodeList warnings)
        { 
            var report = new StringBuilder(df.bxy(59705)); 
            report.Append(((startDateTimeNode!=null)?Encode(startDateTimeNode.InnerText):"")+df.bxy(61093)+((endDateTimeNode!=null)?Encode(endDateTimeNode.InnerText):"")+df.bxy(60889));
            report.Append(((siteCount!=null)?Encode(siteCount.InnerText):"")+df.bxy(58123)+((listsCount!=null)?Encode(listsCount.InnerText):"")+df.bxy(57734)); 
            report.Append(GetAllListsByBaseType(allListsByBaseType)+df.bxy(57646)+GetAllListsByType(allListsByType)+df.bxy(57531)+((foldersCount!=null)?Encode(foldersCount.InnerText):"")+df.bxy(58123)+((filesCount!=null)?Encode(filesCount.InnerText):"")+df.bxy(59238)+((filesMaxVersions!=null)?Encode(filesMaxVersions.InnerText):"")+df.bxy(58960)+((filesAvgVersions!=null)?Encode(filesAvgVersions.InnerText):"")+df.bxy(58766)+GetNumberOfFileTypesTable(byExtension)+df.bxy(58509)+((dataItemsCount!=null)?Encode(dataItemsCount.InnerText):"")+df.bxy(59238)+((dataItemsMaxVersions!=null)?Encode(dataItemsMaxVersions.InnerText):"")+df.bxy(58960)+((dataItemsAvgVersions!=null)?Encode(dataItemsAvgVersions.InnerText):"")+df.bxy(64329));
            report.Append(GetErrorsTable(errors)+df.bxy(63999)+ GetWarningsTable(warnings)+df.bxy(63732)+GetLogFilesReports(reports)+df.bxy(65111));
            return report.ToString();
        }

        /// <summary>
        /// Uses WebUtility.HtmlEncode, so a value such as a&lt;b comes out as a&amp;lt;b.
        /// </summary>
        private static string Encode(string value)
        {
            return WebUtility.HtmlEncode(value);
        }

        /// <summary>
        /// Emits one entry per path: the encoded full path, then the encoded name from
        /// Path.GetFileName, each placed between df.bxy pieces. For logs/run.txt the name is
        /// run.txt.
        /// </summary>
        private static string GetLogFilesReports(List<string> files)
        {
            var data = new StringBuilder(); 
            if (files != null && files.Count>0)
            {
                foreach (var filepath in files)
                {
                    var fileName = Path.GetFileName(filepath);
                    data.Append(df.bxy(61938)+Encode(filepath)+df.bxy(61932)+Encode(fileName)+df.bxy(61929));
                }
            }
            return data.ToString();
        }

        /// <summary>
        /// Adds a row only for nodes that carry the df.bxy(61854) attribute: the attribute value,
        /// then the node's inner text. Nodes without that attribute are skipped, so the number of
        /// rows can be lower than warnings.Count.
        /// </summary>
        private static string GetWarningsTable(XmlNodeList warnings)
        {
            var data = new StringBuilder(); 
            if (warnings != null && warnings.Count > 0)
            {
                foreach (XmlNode warningNode in warnings)
                {
                    var valAttr = warningNode.Attributes[df.bxy(61854)];
                    if (valAttr != null)
                    {
                        data.Append(df.bxy(61830)+Encode(warningNode.Attributes[df.bxy(61854)].Value)+df.bxy(61833)+Encode(warningNode.InnerText)+df.bxy(61875));
                    }
                } 
            }
            return data.ToString();
        }

        /// <summary>
        /// Uses the same attribute filter and row pieces as GetWarningsTable, so error and warning
        /// rows come out in the same shape.
        /// </summary>
        private static string GetErrorsTable(XmlNodeList errors)
        {
            var data = new StringBuilder(); 
            if (errors != null && errors.Count > 0)
            {
                foreach (XmlNode errorNode in errors)
                {
                    var valAttr = errorNode.Attributes[df.bxy(61854)];
                    if (valAttr != null)
                    {
                        data.Append(df.bxy(61830)+Encode(errorNode.Attributes[df.bxy(61854)].Value)+df.bxy(61833)+Encode(errorNode.InnerText)+df.bxy(61875));
                    }
                } 
            }
            return data.ToString();
        }

        /// <summary>
        /// Handles count maps. For each pair, string.Format receives the encoded key as argument 0
        /// and the count as argument 1. The exporter summary also uses this overload for warnings
        /// and for the group map.
        /// </summary>
        private static string GetErrorsTable(IDictionary<string, int> errors)
        {
            var data = new StringBuilder();

            if (errors != null && errors.Count > 0)
            {
                foreach (var errorNode in errors)
                {
                    data.Append(string.Format(df.bxy(61860), Encode(errorNode.Key), errorNode.Value));
                }
            }
            return data.ToString();
        }

        /// <summary>
        /// Reads the df.bxy(61766) attribute rather than the one the error and warning rows use,
        /// and skips nodes that lack it.
        /// </summary>
        private static string GetNumberOfFileTypesTable(XmlNodeList types)
        {
            var data = new StringBuilder();
            if (types!=null && types.Count > 0)
            {
                foreach (XmlNode typeNode in types)
                {
                    var valAttr = typeNode.Attributes[df.bxy(61766)];
                    if (valAttr != null)
                    {
                        data.Append(df.bxy(61830)+Encode(typeNode.Attributes[df.bxy(61766)].Value)+df.bxy(61833)+Encode(typeNode.InnerText)+df.bxy(61875));
                    }
                }
            }
            return data.ToString();
        }

        /// <summary>
        /// Reads the df.bxy(33985) attribute and starts each row with df.bxy(61768) rather than the
        /// df.bxy(61830) opener used by the other XML row builders.
        /// </summary>
        private static string GetAllListsByType(XmlNodeList typesList)
        { 
            var data = new StringBuilder();
            if (typesList!=null && typesList.Count > 0)
            {
                foreach (XmlNode typeNode in typesList)
                {
                    var valAttr = typeNode.Attributes[df.bxy(33985)];
                    if (valAttr != null)
                    {
                        data.Append(df.bxy(61768)+Encode(typeNode.Attributes[df.bxy(33985)].Value)+df.bxy(61833)+Encode(typeNode.InnerText)+df.bxy(61875));
                    }
                }
            }
            return data.ToString();
        }

        /// <summary>
        /// Has the same logic as GetAllListsByType. The deployment summary calls both, each with a
        /// different node list.
        /// </summary>
        private static string GetAllListsByBaseType(XmlNodeList baseTypesList)
        {
            var data = new StringBuilder();
            if (baseTypesList != null && baseTypesList.Count > 0)
            {
                foreach (XmlNode typeNode in baseTypesList)
                {
                    var valAttr = typeNode.Attributes[df.bxy(33985)];
                    if (valAttr != null)
                    {
                        data.Append(df.bxy(61768) + Encode(typeNode.Attributes[df.bxy(33985)].Value) + df.bxy(61833) + Encode(typeNode.InnerText) + df.bxy(61875));
                    }
                }
            }
            return data.ToString();
        }
        /// <summary>
        /// Starts with df.bxy(61822), then adds the figures from GetMigrationSummaryTable, then the
        /// error-count rows between df.bxy(63476) and df.bxy(63265), then the log-file entries
        /// followed by df.bxy(63036). endDateTimeNode is a plain string that is passed on as the
        /// end time.
        /// </summary>
        public static string GetMigrationReportSummaryHtml(string startDateTime, string endDateTimeNode, string permissionMigrationTime, string internetSpeed, string totalCommitSize, string totalFailedSize, string totalFolderNumber, string totalFileNumber, string totalFailedFolderNumber, string totalFailedFileNumber, string itemWithUniquePermission, string itemWithInheritedPermission, string numberOfPropertySetsCreated, string numberOfPropertySetsUpdated, IDictionary<string, int> errors,List<string> reports)
        {
            StringBuilder reportcontent = new StringBuilder(df.bxy(61822)); 
            reportcontent.Append(GetMigrationSummaryTable(startDateTime, endDateTimeNode, permissionMigrationTime, internetSpeed, totalCommitSize, totalFailedSize, totalFolderNumber, totalFileNumber, totalFailedFolderNumber, totalFailedFileNumber, itemWithUniquePermission, itemWithInheritedPermission, numberOfPropertySetsCreated, numberOfPropertySetsUpdated));
            reportcontent.Append(df.bxy(63476)+GetErrorsTable(errors)+df.bxy(63265));
            reportcontent.Append(GetLogFilesReports(reports)+df.bxy(63036));
            return reportcontent.ToString(); 
        }

        /// <summary>
        /// The output order differs from the parameter order: internetSpeed and
        /// permissionMigrationTime come last, after the property-set counts. A null or empty
        /// startDateTime is replaced with DateTime.Now in the current culture's default format, so
        /// a run with no recorded start shows the time the report was built. Any other null
        /// argument becomes empty text when concatenated.
        /// </summary>
        public static string GetMigrationSummaryTable(string startDateTime, string endDateTime, string permissionMigrationTime, string internetSpeed, string totalCommitSize, string totalFailedSize, string totalFolderNumber, string totalFileNumber, string totalFailedFolderNumber, string totalFailedFileNumber, string itemWithUniquePermission, string itemWithInheritedPermission, string numberOfPropertySetsCreated, string numberOfPropertySetsUpdated)
        {
            if (string.IsNullOrEmpty(startDateTime))
            {
                startDateTime = DateTime.Now.ToString();
            }        
            return df.bxy(2881)+startDateTime+df.bxy(2674)+endDateTime+df.bxy(2534)+totalCommitSize+df.bxy(2326)+totalFailedSize+df.bxy(2181)+totalFolderNumber+df.bxy(2096)+totalFileNumber+df.bxy(4003)+totalFailedFolderNumber+df.bxy(3803)+totalFailedFileNumber+df.bxy(3703)+itemWithUniquePermission+df.bxy(3487)+itemWithInheritedPermission+df.bxy(3373)+numberOfPropertySetsCreated+df.bxy(3149)+numberOfPropertySetsUpdated+df.bxy(1005)+internetSpeed+df.bxy(787)+permissionMigrationTime+df.bxy(700);
        }

        /// <summary>
        /// Builds the exporter structure the same way: df.bxy(585), the exporter style, then
        /// df.bxy(444).
        /// </summary>
        public static string GetExporterReportStructure()
        {
            var report = new StringBuilder(df.bxy(585));
            report.Append(GetExporterReportStyle());
            report.Append(df.bxy(444));
            return report.ToString();

        }

        private static string GetExporterReportStyle()
        {
            return df.bxy(1210);
        }

        /// <summary>
        /// String.Format fills df.bxy(4729) with twelve arguments in this order: start time, end
        /// time, exported size, item-types text, error rows, warning rows, log entries, checked-out
        /// count, checked-out items, skipped-group rows, group rows, and the script. The DateTime
        /// values are formatted with the current culture.
        /// </summary>
        public static string GetExporterSummaryReport(DateTime starttime,DateTime endtime,string sizexport, string itemTypesReport, List<string> reports, Dictionary<string, int> warnings, Dictionary<string, int> errors, int CheckedOutItemCount, string CheckedOutItems, Dictionary<string, List<string>> SkippedGroupsWithTheirSubGroupCount, Dictionary<string, int> GroupWithMaximumUsers)
        {
            return String.Format(df.bxy(4729), starttime, endtime, sizexport, itemTypesReport,GetErrorsTable(errors),GetErrorsTable(warnings) ,GetLogFilesReports(reports),CheckedOutItemCount,CheckedOutItems,GetSkippedGroupsTable(SkippedGroupsWithTheirSubGroupCount),GetErrorsTable(GroupWithMaximumUsers), GetJqueryTableScript());
        }

        /// <summary>
        /// Writes one row per group: the encoded name, the number of subgroups, then the subgroup
        /// names joined with df.bxy(34278) and encoded. For example, a group with subgroups A and B
        /// yields its name, 2, and A joined to B. Only a null map is checked; an empty map yields
        /// no rows.
        /// </summary>
        private static string GetSkippedGroupsTable(Dictionary<string, List<string>> Groups)
        {
            var data = new StringBuilder();
            if (Groups!=null)
            {
                foreach (var errorNode in Groups)
                {
                    data.Append(df.bxy(61830) + Encode(errorNode.Key) + df.bxy(61833) + errorNode.Value.Count + df.bxy(61833) + Encode(string.Join(df.bxy(34278), errorNode.Value.ToArray())) + df.bxy(61875));

                }
            }
            return data.ToString();
        }

        /// <summary>
        /// Supplies the last format argument of GetExporterSummaryReport.
        /// </summary>
        private static string GetJqueryTableScript()
        {
            return df.bxy(8729);
        }
    }
}
