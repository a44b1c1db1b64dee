/*
 * Counts deployed items into instance fields as AddItem is called, then turns those counts into a
 * Stats XML element through GetNode. AddItem sorts each item only by the runtime type of newItem.
 * It does not look at deployedItem, targetItem, success, errorLevel or message, so failed items
 * are counted too. Counts add up across every call on an instance and nothing here resets them.
 * GetNode can therefore run at any time and reports the totals so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.DE2.BusinessLogic;
using System.IO;
using System.Xml;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Tallies deployed sites, lists, folders and items for the deployment report's Stats XML.
    /// </summary>
    public class StatisticsGenerator : Talnelio.DE2.BusinessLogic.Reports.IStatisticsGenerator
    {
        int _sites;
        int _lists;
        int _folders;
        int _files;
        /// <summary>
        /// Sum of NumVersions over every file counted. Example: files with 3 and 5 versions give 8.
        /// </summary>
        int _filesAllVersions;
        /// <summary>
        /// Largest NumVersions seen so far. It starts at 0, so it stays 0 until a file is added.
        /// </summary>
        int _filesMaxVersions;
        int _dataItems;
        int _dataItemsAllVersions;
        int _dataItemsMaxVersions;
        /// <summary>
        /// Keys are extensions as Path.GetExtension returns them, with the leading dot. The default
        /// comparer is case-sensitive, so ".PDF" and ".pdf" are counted apart.
        /// </summary>
        readonly Dictionary<string, int> _filesByExtensions = new Dictionary<string, int>();
        /// <summary>
        /// Keyed by each list's ServerTemplate value, with the number of lists that use it.
        /// </summary>
        readonly Dictionary<int, int> _listsByType = new Dictionary<int, int>();
        /// <summary>
        /// Keyed by each list's BaseType value. Every counted list adds one here and one in
        /// _listsByType.
        /// </summary>
        readonly Dictionary<int, int> _listsByBaseType = new Dictionary<int, int>();

        /// <summary>
        /// Each check returns when it matches, so an item lands in at most one bucket. A null
        /// newItem fails every check and is not counted.
        /// </summary>
        public void AddItem(InfoItem deployedItem, InfoItem newItem, InfoItem targetItem, bool success, Talnelio.DE2.BusinessLogic.Reports.DeploymentErrorLevel errorLevel, string message)
        {
            if (newItem is SPS2003Site)
            {
                _sites++;
                return;
            }
            // An exact type match, so subclasses of SPS2003Folder are not counted as folders.
            if (newItem != null && newItem.GetType() == typeof(SPS2003Folder))
            {
                _folders++;
                return;
            }
            // A subclass of SPS2003Folder skipped above falls through to the list and file checks
            // here.
            if (newItem is SPS2003BaseList)
            {
                AddList(newItem);
                return;
            }
            // Items of any other type are ignored.
            if (newItem is SPS2003File)
            {
                AddFile(newItem);
            }
        }

        void AddFile(InfoItem item)
        {
            // Repeats the type test, so a non-file argument is a no-op rather than a null
            // dereference on the cast below.
            if (!(item is SPS2003File))
                return;
            SPS2003File file = item as SPS2003File;
            // Items in base type 1 lists count as files with extension tallies. Items in every
            // other list count as data items.
            if (file.GetParentList().BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
            {
                _files++;
                _filesAllVersions += file.NumVersions;
                // Example: files with 3, 5 and 2 versions leave the max at 5 and the sum at 10.
                _filesMaxVersions = Math.Max(_filesMaxVersions, file.NumVersions);
                // A name without an extension, or with a trailing dot, gets no extension entry.
                string ext = Path.GetExtension(file.Name);
                if (!string.IsNullOrEmpty(ext))
                {
                    if (_filesByExtensions.ContainsKey(ext))
                        _filesByExtensions[ext]++;
                    else
                        _filesByExtensions[ext] = 1;
                }
            }
            else
            {
                // Data items keep their own count, sum and max. They get no extension tally.
                _dataItems++;
                _dataItemsAllVersions += file.NumVersions;
                _dataItemsMaxVersions = Math.Max(_dataItemsMaxVersions, file.NumVersions);
            }
        }

        void AddList(InfoItem item)
        {
            if (!(item is SPS2003BaseList))
                return;
            // Counted before the breakdowns. Each call adds one to both dictionaries, so each
            // breakdown's counts add up to ListsCount.
            _lists++;
            SPS2003BaseList list = item as SPS2003BaseList;
            int baseType = list.BaseType;
            int serverTemplate = list.ServerTemplate;
            if (_listsByType.ContainsKey(serverTemplate))
                _listsByType[serverTemplate]++;
            else
                _listsByType[serverTemplate] = 1;
            if (_listsByBaseType.ContainsKey(baseType))
                _listsByBaseType[baseType]++;
            else
                _listsByBaseType[baseType] = 1;
        }

        /// <summary>
        /// Builds a new XmlDocument on each call from the current counts. Calling it changes no
        /// state, so it can be called more than once. The invariant culture makes the numbers print
        /// the same whatever the thread culture is.
        /// </summary>
        public XmlNode GetNode()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement stats = doc.CreateElement("Stats");
            doc.AppendChild(stats);
            XmlElement sitesNode = doc.CreateElement("SitesCount");
            sitesNode.InnerText = _sites.ToString(System.Globalization.CultureInfo.InvariantCulture);
            stats.AppendChild(sitesNode);
            // Lists groups ListsCount and the two breakdowns, with base type first and then server
            // template.
            XmlElement listsNode = doc.CreateElement("Lists");
            stats.AppendChild(listsNode);
            XmlElement listsCountNode = doc.CreateElement("ListsCount");
            listsCountNode.InnerText = _lists.ToString(System.Globalization.CultureInfo.InvariantCulture);
            listsNode.AppendChild(listsCountNode);
            XmlElement listsByBaseTypeNode = doc.CreateElement("ListsByBaseType");
            listsNode.AppendChild(listsByBaseTypeNode);
            // Writes one ByType element per distinct base type, in the dictionary's enumeration
            // order. Example: four lists of base type 1 give <ByType Type="1">4</ByType>.
            foreach (KeyValuePair<int, int> kvp in _listsByBaseType)
            {
                XmlElement byType = doc.CreateElement("ByType");
                XmlAttribute byTypeAttribute = doc.CreateAttribute("Type");
                byTypeAttribute.Value = kvp.Key.ToString(System.Globalization.CultureInfo.InvariantCulture);
                byType.Attributes.Append(byTypeAttribute);
                byType.InnerText = kvp.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                listsByBaseTypeNode.AppendChild(byType);
            }
            XmlElement listsByTypeNode = doc.CreateElement("ListsByType");
            listsNode.AppendChild(listsByTypeNode);
            // Uses the same ByType element shape as above, but its Type attribute holds the
            // ServerTemplate value.
            foreach (KeyValuePair<int, int> kvp in _listsByType)
            {
                XmlElement byType = doc.CreateElement("ByType");
                XmlAttribute byTypeAttribute = doc.CreateAttribute("Type");
                byTypeAttribute.Value = kvp.Key.ToString(System.Globalization.CultureInfo.InvariantCulture);
                byType.Attributes.Append(byTypeAttribute);
                byType.InnerText = kvp.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                listsByTypeNode.AppendChild(byType);
            }
            // FoldersCount sits directly under Stats, between Lists and Files.
            XmlElement foldersNode = doc.CreateElement("FoldersCount");
            foldersNode.InnerText = _folders.ToString(System.Globalization.CultureInfo.InvariantCulture);
            stats.AppendChild(foldersNode);
            XmlElement filesNode = doc.CreateElement("Files");
            stats.AppendChild(filesNode);
            XmlElement filesCountNode = doc.CreateElement("FilesCount");
            filesCountNode.InnerText = _files.ToString(System.Globalization.CultureInfo.InvariantCulture);
            filesNode.AppendChild(filesCountNode);
            XmlElement filesAllVersionsNode = doc.CreateElement("FilesAllVersions");
            filesAllVersionsNode.InnerText = _filesAllVersions.ToString(System.Globalization.CultureInfo.InvariantCulture);
            filesNode.AppendChild(filesAllVersionsNode);
            XmlElement filesMaxVersionsNode = doc.CreateElement("FilesMaxVersions");
            filesMaxVersionsNode.InnerText = _filesMaxVersions.ToString(System.Globalization.CultureInfo.InvariantCulture);
            filesNode.AppendChild(filesMaxVersionsNode);
            XmlElement filesAvgVersionsNode = doc.CreateElement("FilesAvgVersions");
            // Integer division truncates the average. Example: 7 versions over 2 files gives 3.
            // Zero files gives "0" and avoids dividing by zero.
            filesAvgVersionsNode.InnerText = _files > 0 ? (_filesAllVersions / _files).ToString(System.Globalization.CultureInfo.InvariantCulture) : "0";
            filesNode.AppendChild(filesAvgVersionsNode);
            XmlElement filesByExtensionNode = doc.CreateElement("FilesByExtension");
            filesNode.AppendChild(filesByExtensionNode);
            // The Extension attribute keeps the dot. Example: two PDFs give <ByExtension
            // Extension=".pdf">2</ByExtension>.
            foreach (KeyValuePair<string, int> kvp in _filesByExtensions)
            {
                XmlElement byType = doc.CreateElement("ByExtension");
                XmlAttribute byTypeAttribute = doc.CreateAttribute("Extension");
                byTypeAttribute.Value = kvp.Key;
                byType.Attributes.Append(byTypeAttribute);
                byType.InnerText = kvp.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                filesByExtensionNode.AppendChild(byType);
            }
            // The DataItems element mirrors Files but has no extension breakdown.
            XmlElement dataNode = doc.CreateElement("DataItems");
            stats.AppendChild(dataNode);
            XmlElement dataCountNode = doc.CreateElement("DataItemsCount");
            dataCountNode.InnerText = _dataItems.ToString(System.Globalization.CultureInfo.InvariantCulture);
            dataNode.AppendChild(dataCountNode);
            XmlElement dataAllVersionsNode = doc.CreateElement("DataItemsAllVersions");
            dataAllVersionsNode.InnerText = _dataItemsAllVersions.ToString(System.Globalization.CultureInfo.InvariantCulture);
            dataNode.AppendChild(dataAllVersionsNode);
            XmlElement dataMaxVersionsNode = doc.CreateElement("DataItemsMaxVersions");
            dataMaxVersionsNode.InnerText = _dataItemsMaxVersions.ToString(System.Globalization.CultureInfo.InvariantCulture);
            dataNode.AppendChild(dataMaxVersionsNode);
            XmlElement dataAvgVersionsNode = doc.CreateElement("DataItemsAvgVersions");
            // Truncates the same way as FilesAvgVersions. Example: 5 versions over 3 data items
            // gives 1. Zero data items gives "0".
            dataAvgVersionsNode.InnerText = _dataItems > 0 ? (_dataItemsAllVersions / _dataItems).ToString(System.Globalization.CultureInfo.InvariantCulture) : "0";
            dataNode.AppendChild(dataAvgVersionsNode);
            // The Stats element is returned but stays owned by its XmlDocument. Callers must
            // import it before adding it to another document.
            return stats;
        }
    }
}
