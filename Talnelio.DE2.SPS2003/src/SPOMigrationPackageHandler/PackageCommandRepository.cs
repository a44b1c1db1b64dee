using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.SPOMigrationPackageHandler;

namespace Talnelio.DE2.SPS2003.SPOMigrationPackageHandler
{
    /// <summary>
    /// All state is static, so every instance shares one repository; Clear resets it for every user
    /// of the class.
    /// </summary>
    public class PackageCommandRepository
    {
        private static string Pattern = string.Empty;
        private static string DataItemPattern = string.Empty;
        public static List<InfoItem> ProblematicInfoItemParent = new List<InfoItem>();
        public static IDictionary<InfoItem, String> ProblematicInfoItems = new Dictionary<InfoItem, String>();
        public static Dictionary<InfoItem, List<CommitCommand>> InfoItemCommandsMapper = new Dictionary<InfoItem, List<CommitCommand>>();
        public static Dictionary<String, string> UrlToLocationMapper = new Dictionary<string, string>();
        public static Dictionary<string, List<string>> URLToAttachmentMapper = new Dictionary<string, List<string>>();

        /// <summary>
        /// Messages matching Pattern keep an item out of the upload; DataItemPattern adds
        /// attachment messages that do so only for data items.
        /// </summary>
        static PackageCommandRepository()
        {
            Pattern = @"(.*) exceeds (.*) characters";
            Pattern += "|URL exceeds (.*) characters, current length is (.*) characters";
            Pattern += "|Item name ends with a blocked extension, and might not be uploaded to SharePoint";
            Pattern += "|Item is larger than maximum size, and might not be uploaded to SharePoint";
            Pattern += @"|Physical path '(.*)' of the file '(.*)' exceeds 260 characters.";

          
            
            DataItemPattern = "The physical path of attachment '(.*)' exceeded 260 characters, and might not be uploaded to SharePoint";
            DataItemPattern += "|The expected URL of attachment '(.*)' exceeded 260 characters, and might not be uploaded to SharePoint";
            DataItemPattern += "|The attachment '(.*)' is of 0kb file size, and might not be uploaded to SharePoint";
        }
        #region Internal methods

        /// <summary>
        /// /Populated internal variables "ProblematicInfoItems"
        /// </summary>
        /// <param name="command"></param>
        private void SetProblematicInfoItems(CommitCommand command)
        {
            // The structure check runs only while no commands are stored, so it fills
            // ProblematicInfoItems once per batch until Clear empties the mapper.
            if (!InfoItemCommandsMapper.Any())
                ProblematicInfoItems = ((InfoItemCommand)command).InfoStore.CheckStructure(true);
        }
        #endregion
        #region Public methods

        /// <summary>
        /// Get info items at index position from ordered list of insfoItems in InfoItemCommandsMapper 
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public InfoItem GetItemAtIndex(int i)
        {
            // Returns null instead of throwing when the index is past the end; order follows
            // Dictionary insertion, which holds only while no key has been removed.
            if (PackageCommandRepository.InfoItemCommandsMapper.Count > i)
                return PackageCommandRepository.InfoItemCommandsMapper.Keys.ElementAt(i);
            return null;
        }

        /// <summary>
        /// To check whether repository is empty or not
        /// </summary>
        /// <returns></returns>
        public bool IsRepositoryEmpty()
        {
            return !InfoItemCommandsMapper.Any();
        }

        /// <summary>
        /// This methods adds commands to repository against info items
        /// </summary>
        /// <param name="command"></param>
        public void AddCommands(CommitCommand command)
        {
                // Must run before the membership test below, since on the first command it fills
                // the problem list that test reads.
                SetProblematicInfoItems(command);
            // An item is accepted only when its parent is not excluded, and either it is not
            // flagged or its message is one that still allows upload.
            if ((!PackageCommandRepository.ProblematicInfoItems.Keys.Contains(command.CommitInfoItem) || IsfilteredProblematicItem(command.CommitInfoItem)) && !PackageCommandRepository.ProblematicInfoItemParent.Contains((InfoItem)command.CommitInfoItem.Parent))
            {
                if (PackageCommandRepository.InfoItemCommandsMapper.ContainsKey(command.CommitInfoItem))
                {
                    var lstCommands = PackageCommandRepository.InfoItemCommandsMapper[command.CommitInfoItem];

                    lstCommands.Add(command);

                    PackageCommandRepository.InfoItemCommandsMapper[command.CommitInfoItem] = lstCommands;
                }
                else
                    PackageCommandRepository.InfoItemCommandsMapper.Add(command.CommitInfoItem, new List<CommitCommand> { command });
            }
            else
                ProblematicInfoItemParent.Add(command.CommitInfoItem);
        }

        /// <summary>
        /// remove info items from respository
        /// </summary>
        /// <param name="command"></param>
        public void RemoveCommands(CommitCommand command)
        {
            if (PackageCommandRepository.InfoItemCommandsMapper.ContainsKey(command.CommitInfoItem))
            {
                var lstCommands = PackageCommandRepository.InfoItemCommandsMapper[command.CommitInfoItem];
                // An item whose last command is removed keeps its key with an empty list, so it
                // still counts in IsRepositoryEmpty and GetItemAtIndex.
                if (lstCommands.Contains(command))
                {
                    lstCommands.Remove(command);
                }
                PackageCommandRepository.InfoItemCommandsMapper[command.CommitInfoItem] = lstCommands;
            }
        }

        /// <summary>
        /// get all commands for respository
        /// </summary>
        /// <returns></returns>
        public List<CommitCommand> GetAllCommands()
        {
            return InfoItemCommandsMapper.Values.SelectMany(x => x).ToList();
        }

        /// <summary>
        /// gets all valid commit commands
        /// </summary>
        /// <param name="containsProblematicInfoitems"></param>
        /// <returns></returns>
        [Obsolete]
        public List<CommitCommand> GetAllValidCommitCommands(ref Boolean containsProblematicInfoitems)
        {
            return Enumerable.Empty<CommitCommand>().ToList();
        }

        /// <summary>
        /// Gets list of items which can't be uploaded
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<KeyValuePair<InfoItem, string>> GetMigrationAPIProblematicItems()
        {
            // Lazy: the result reflects ProblematicInfoItems at the time it is enumerated, not
            // when this is called.
            foreach (var item in ProblematicInfoItems)
            {
                if (!IsfilteredProblematicItem(item.Key))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Checks if item conatins problematic rows
        /// if problematic items are present then it checks against patters in order to determine 
        /// whether item is uploadable or not.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private static Boolean IsfilteredProblematicItem(InfoItem item)
        {
            // True only for flagged items whose message matches neither pattern; those still get
            // uploaded. Unflagged items give false.
            if (ProblematicInfoItems.Keys.Contains(item) && !new Regex(Pattern).IsMatch(ProblematicInfoItems[item]))
            {
                // Attachment messages block only data items; for other items they do not match
                // here and the item stays uploadable.
                if (item.IsDataItem)
                {
                    if (new Regex(DataItemPattern).IsMatch(ProblematicInfoItems[item]))
                        return false;
                }

                return true;
            }
            return false;
        }

       

        /// <summary>
        ///clears all variables
        /// </summary>
        public void Clear()
        {
            ProblematicInfoItems.Clear();
            ProblematicInfoItemParent.Clear();
            InfoItemCommandsMapper.Clear();
            UrlToLocationMapper.Clear();
            URLToAttachmentMapper.Clear();
        }

        /// <summary>
        /// This method deletes all files in temp folder.
        /// </summary>
        public void DeleteTemporaryFiles(InfoProject infoProject)
        {
            // Failure to delete is only logged; the same message is logged whether or not the
            // folder existed.
            string tempDirectoryPath = Path.Combine(infoProject.ProjectFolder, "Temporary Files");
            try
            {
                if (Directory.Exists(tempDirectoryPath))
                {
                    Directory.Delete(tempDirectoryPath, true);
                }
                Log.WriteLine(LogLevel.WARNING, "PackageCommandRepository", "Deleted Temporary File");
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.WARNING, "PackageCommandRepository", "Failed to delete temporary files", ex);
            }

        }
        #endregion
    }
}
