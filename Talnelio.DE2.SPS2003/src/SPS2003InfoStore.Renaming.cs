/*
 * Holds the renaming and naming rules for site, list, folder and file items. RenameItem writes a
 * trimmed new name into the title, Name, properties and, for lists not yet on the server, the Url,
 * then refreshes the URLs of the items below. GetMaxNameLen picks a name length limit from the
 * item type, parent, server type and options, and GetLegalNameForItem and GetLegalURLForItem both
 * start from that limit. GetLegalNameForItem checks a display name against the rules for its type
 * and, on a clash with siblings or database names, adds a free numeric suffix such as " 2" within
 * the limit. GetLegalURLForItem does the same for a URL segment, checking planned deployment URLs,
 * lists that templates create by themselves, and children already on the target. Both strip
 * Unicode control-category characters as their last step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    public partial class SPS2003InfoStore : InfoStore
    {
        /// <summary>
        /// Returns a new RenameSPS2003ItemCommand bound to the item and the name; the item itself
        /// is not changed here.
        /// </summary>
        public override InfoItemCommand GetRenameItemCommand(InfoItem item, string newName)
        {
            return new RenameSPS2003ItemCommand(item, newName);
        }

        public override void RenameItem(InfoItem item, string newName)
        {
            // Trimming first means PreRenameItem and every later assignment see the same value, so
            // "  Docs " becomes "Docs".
            newName = newName.Trim();
            PreRenameItem(item, newName);
            if (item is SPS2003Site)
                ((SPS2003Site) item).Title = newName;
            else if (item is SPS2003BaseList)
            {
                ((SPS2003BaseList) item).Title = newName;
                // Only the last separator-delimited segment of Name is replaced, so the parent
                // path is kept: with separator '/', Name "Shared/Docs" renamed to "Reports"
                // becomes "Shared/Reports". A Name with no separator is replaced whole.
                if (item.Name.LastIndexOf(UrlSeparator) >= 0)
                {
                    string parentPath =
                        item.Name.Substring(0, item.Name.LastIndexOf(item.InfoStore.UrlSeparator));
                    item.Name = parentPath + item.InfoStore.UrlSeparator + newName;
                }
                else
                    item.Name = newName;

                // A new URL is derived only for lists that ExistsInSPS2003 reports as absent and
                // that are not automatically created; any other list keeps its Url, and only its
                // Title and Name change.
                if (!ExistsInSPS2003(item) && !((SPS2003BaseList) item).IsAutomaticallyCreated)
                {
                    // Looks for the parent site's creatable-list template of the same base type
                    // whose ServerTemplate matches the list's, to learn which folder the list's
                    // URL belongs under.
                    SPS2003ListTemplate template = ((SPS2003BaseList) item).GetParentSite().GetCreatableLists(
                       ((SPS2003BaseList)item).BaseType).FirstOrDefault(template2 => template2.ServerTemplate == ((SPS2003BaseList)item).ServerTemplate);
                    string name = newName;

                    // The URL segment follows the library naming rules for document libraries and
                    // the list rules for every other base type, both for the store's server
                    // version.
                    if (((SPS2003BaseList)item).BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
                        name = SPSUtils.GetValidSPSLibraryName(name, item.InfoStore.ServerVersionNumber);
                    else
                        name = SPSUtils.GetValidSPSListName(name, item.InfoStore.ServerVersionNumber);

                    // Without a matching template the list goes directly under the parent URL;
                    // trailing separators are trimmed from the parent URL so exactly one separator
                    // joins the two.
                    if (template == null)
                        item.Url = ((InfoItem)item.Parent).Url.TrimEnd(new char[] { UrlSeparator }) + UrlSeparator + name;
                    else
                    {
                        // The template's RelativePath without its last segment gives the folder
                        // prefix. With separator '/', "Lists/Tasks" gives idx 5 and prefix
                        // "Lists/"; "Tasks" (idx -1) or "/Tasks" (idx 0) gives "/", which
                        // TrimStart empties, so the list sits straight under the parent.
                        string path = template.RelativePath;
                        int idx = path.LastIndexOf(UrlSeparator);
                        string seperator = (idx > 0 ? path.Substring(0, idx) : "") + UrlSeparator;
                        seperator = seperator.TrimStart(new char[] { UrlSeparator });

                        // Example: parent Url "root/site/", prefix "Lists/" and name "Tasks" give
                        // "root/site/Lists/Tasks".
                        item.Url = ((InfoItem)item.Parent).Url.TrimEnd(new char[] { UrlSeparator }) + UrlSeparator + seperator + name;
                    }
                }
            }
            else if (item is SPS2003File && !((SPS2003File)item).IsDocument &&
                     item.PropertySet.ContainsKey(DocLibTitlePropertyName))
            {
                // Non-document files that carry the document-library title property are renamed
                // like lists: the title property, Name and Url change together.
                item.Properties[DocLibTitlePropertyName] = newName;
                item.Name = newName; // If we will not rename the name then apear problems when we re nnaming xml's
                SetRelivantItemUrlForNewName(item, newName);
            }
            else
            {
                // Items with a display-name property get the new name there as well, so the shown
                // name and Name stay equal.
                if (item.PropertySet.DisplayNameProperty != null)
                { 
                    item.Properties[item.PropertySet.DisplayNameProperty.Name] = newName;
                }
                if (item.PropertySet.ContainsKey(DocLibTitlePropertyName))
                    item.Properties[DocLibTitlePropertyName] = newName;
                item.Name = newName;
            }
            // The URLs of a composite's children are built from the parent, so they are refreshed
            // after the rename.
            if (item is CompositeInfoItem)
                UpdateSubItemsData((CompositeInfoItem) item);
        }

        /// <summary>
        /// Places the item directly under its parent: the parent Url with trailing separators
        /// trimmed, one separator, then the new name. The item's Parent must be an InfoItem.
        /// </summary>
        private void SetRelivantItemUrlForNewName(InfoItem item, string newName)
        {
            item.Url = ((InfoItem)item.Parent).Url.TrimEnd(new char[] { UrlSeparator }) + UrlSeparator + newName;
        }

        /// <summary>
        /// Refreshes URLs below a renamed composite. Composite children go through
        /// UpdateUrlWithoutModifyEvent, other children through UpdateUrlItem on each of their
        /// versions, and only folder children are walked further down.
        /// </summary>
        private void UpdateSubItemsData(CompositeInfoItem composite)
        {
            // Returns without changing anything when ChildCount is negative, when the composite is
            // a list with IsInSps set, or when it is a site. Because && binds tighter than ||, the
            // site test stands on its own.
            if (composite.ChildCount < 0 || (composite is SPS2003BaseList && ((SPS2003BaseList) composite).IsInSps ||
                                             composite is SPS2003Site))
                return;

            foreach (InfoItem item in composite)
            {
                if (item is CompositeInfoItem)
                    item.UpdateUrlWithoutModifyEvent();
                else
                {
                    foreach (InfoItem version in item.Versions)
                        version.UpdateUrlItem();
                }
                // Recursion follows only SPS2003Folder children; other composite children get
                // their own URL updated, but their contents are not revisited here.
                if (item is SPS2003Folder)
                    UpdateSubItemsData((SPS2003Folder) item);
            }
        }

        public override int GetMaxNameLen(Type itemType, CompositeInfoItem parent)
        {
            // The limit set in the options applies only when the problematic-only option is off
            // and no StartCommitToSPS2003Command is running; while such a command runs, the fixed
            // limits for each type apply.
            bool isServicesRunning = CommandManager.IsCommandOfTypeRunning(typeof(StartCommitToSPS2003Command));
            var fileFolderCheckRuleBase = !Options.IsProblematicOnly && !isServicesRunning;

            return GetMaxNameLen(itemType, parent, fileFolderCheckRuleBase);
        }

        /// <summary>
        /// Overload for testing purposes
        /// </summary>
        public int GetMaxNameLen(Type itemType, CompositeInfoItem parent, bool checkLengthOnOption)
        {
            // Files and folders on Local or Remote servers always return here: the options length
            // when checking is on and either truncate option is set, otherwise 255. On other
            // server types they fall through.
            if
                ((itemType == typeof(SPS2003File)) || (itemType == typeof(SPS2003Folder)))
            {
                if (SharepointType == SharePointServer.Local || SharepointType == SharePointServer.Remote) //Local or Remote server.
                {
                    if (checkLengthOnOption)
                    {
                        if ((Options.OptionAutoTruncateLongFiles || Options.OptionAutoTruncateLongFolders))
                        {
                            return Options.OptionMaxFileOrFolderNameLength;
                        }
                    }

                    return 255;
                }
            }

            // On Local and Remote servers only site types get into this branch, because files and
            // folders have already returned above. Sites there always get 255, since the truncate
            // test needs a file or folder type.
            if (
                (itemType == typeof(SPS2003File)) ||
                (
                    (itemType == typeof(SPS2003Folder)) &&
                    (parent is SPS2003Folder)
                ) ||
                (itemType == typeof(SPS2003Site)) ||
                (itemType.IsSubclassOf(typeof(SPS2003Site)))
               )
            {
                if (SharepointType == SharePointServer.Local || SharepointType == SharePointServer.Remote)
                {
                    if (checkLengthOnOption)
                    {
                        if ((Options.OptionAutoTruncateLongFiles && itemType == typeof(SPS2003File)) ||
                            (Options.OptionAutoTruncateLongFolders && itemType == typeof(SPS2003Folder)))
                        {
                            return Options.OptionMaxFileOrFolderNameLength;
                        }
                    }

                    return 255;
                }
                else
                {
                    // On other server types, a file or a folder inside a folder uses the options
                    // length when its own truncate option is set and checking is on; everything
                    // else in this group, sites included, gets 128.
                    if (checkLengthOnOption)
                    {
                        if ((Options.OptionAutoTruncateLongFiles && itemType == typeof(SPS2003File)) ||
                            (Options.OptionAutoTruncateLongFolders && itemType == typeof(SPS2003Folder)))
                        {
                            return Options.OptionMaxFileOrFolderNameLength;
                        }
                    }

                    return 128;
                }
            }
            
            // Remaining cases, such as lists or a folder whose parent is not a folder, get 255 on
            // Local or Remote and the options length elsewhere. Example: a folder directly under a
            // library, on a server type that is neither Local nor Remote, returns
            // OptionMaxFileOrFolderNameLength whatever checkLengthOnOption is.
            if (SharepointType == SharePointServer.Local || SharepointType == SharePointServer.Remote)
            {
                return 255;
            }

            return Options.OptionMaxFileOrFolderNameLength;
        }


        /// <summary>
        /// Site types get MaxCompleteUrlLen minus an amount chosen by the store type: 21 for the
        /// 2010, 2013 and remote stores, 25 for the 2007 store and for any store type not listed,
        /// and 18 for this store type. Every other item type gets 254. The method is static, so
        /// only the two types passed affect the result.
        /// </summary>
        public static int GetMaxInternalCompleteUrlLen(Type itemType, Type infoStoreType)
        {
            int diff = 25;

            if
                ((itemType == typeof(SPS2003Site)) || (itemType.IsSubclassOf(typeof(SPS2003Site))))
            {
                if (infoStoreType == typeof(SPS2010InfoStore) ||
                    infoStoreType == typeof(SPS2013InfoStore) ||
                    infoStoreType == typeof(SPRemoteInfoStore))
                {
                    diff = 21; //The relevant life cycle scenarios are not to move site from local to online or opposite, Therefore diff = 21 is shoing the max settings when it is relevant amoung the tree (f.ex move sites/sub sites within local in tree, it shouldn't be affected)
                }
                else if (infoStoreType == typeof(SPS2007InfoStore))
                {
                    diff = 25;
                }
                else if (infoStoreType == typeof(SPS2003InfoStore))
                {
                    diff = 18;
                }

                return MaxCompleteUrlLen - diff;
            }

            return 254;
        }

        /// <summary>
        /// Builds a legal display name under parent. The name is first checked with the rules for
        /// its type, then cut to GetMaxNameLen when the matching truncate option is set. If it
        /// clashes with a sibling or a database name and addSuffixIfDuplicate is set, the lowest
        /// free numeric suffix is added. error collects messages from the checks and the
        /// truncation, and duplicateFound reports a clash even when no suffix ends up added.
        /// </summary>
        public override string GetLegalNameForItem(Type itemType, CompositeInfoItem parent, string name,
            bool addSuffixIfDuplicate, out bool duplicateFound, out string error, List<string> siblingNamesFromLrsDB = null)
        {
            // error starts null, so the truncation step below can tell whether to append its
            // message or assign it.
            error = null;

            int maxNameLen = GetMaxNameLen(itemType, parent);
            string newName = name;
            string displayName;
            bool isFile = false;
            if (itemType == typeof (SPS2003Site) || itemType.IsSubclassOf(typeof (SPS2003Site)))
                displayName = SPSUtils.GetValidSPSSiteName(newName, ServerVersionNumber);
            else if (itemType == typeof (SPS2003Area))
                displayName = SPSUtils.GetValidSPSAreaName(newName, ref error);
            else if (itemType == typeof (SPS2003DocumentLibrary) || itemType == typeof (SPS2003ImageLibrary))
                displayName = SPSUtils.GetValidSPSLibraryName(newName, ref error, ServerVersionNumber);
            else if (itemType == typeof (SPS2003List) || 
                itemType.IsSubclassOf(typeof(SPS2003BaseList))) // in case of customer list item type is SPS2003CustomList
                displayName = SPSUtils.GetValidSPSListName(newName, ServerVersionNumber);
            else if (itemType == typeof (SPS2003Folder))
                displayName = GetValidSPSFolderName(newName, _blockedExtensions, out error);
            else
            {
                isFile = true;
                // Files are checked with a site-pages flag. Inside a folder, SPSUtils.IsSitePage
                // decides it; directly under a list it is true only for an SPS2003DocumentLibrary
                // named exactly "Site Pages".
                displayName = parent is SPS2003Folder
                    ? GetValidSPSFileName(newName, out error, SPSUtils.IsSitePage(parent, typeof(SPS2003DocumentLibrary)))
                    : GetValidSPSFileName(newName, out error, parent.GetType() == typeof(SPS2003DocumentLibrary) && parent.Name == "Site Pages");

                if (parent is SPS2003Folder)
                {
                    //(local) problematic files with blocked extensions can only be deployed on remote lists
                    if (((SPS2003Folder) parent).GetParentList().BaseType != (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
                    {
                        //in local is problematic even if einvirment supporte extensions.
                        foreach (string blockedExtension in ((SPS2003VirtualServer) parent.RootItem).BlockedExtensions)
                        {
                            // Blocked entries may be stored with or without the dot: "exe" and
                            // ".exe" both become ".exe", and the match ignores case, so
                            // "Setup.EXE" becomes "Setup.EXE_". The break means at most one
                            // underscore is added.
                            string extensionDotPrefixed = blockedExtension.StartsWith(".")
                                ? blockedExtension
                                : "." + blockedExtension;
                            if (displayName.EndsWith(extensionDotPrefixed, StringComparison.CurrentCultureIgnoreCase))
                            {
                                //Check if the name ends with the extension, if so add a postfix after the extension
                                displayName += "_";
                                break;
                            }
                        }
                    }
                }
            }

            

            // Truncation starts at a length equal to the limit and happens only when the truncate
            // option for that item type is on; otherwise an over-long name keeps its full length
            // here. Files go through FileUtil.TruncateItem, while folders are cut to maxNameLen
            // characters.
            if (displayName.Length >= maxNameLen)
            {
                if ((itemType == typeof(SPS2003File) && Options.OptionAutoTruncateLongFiles) ||
                    (itemType == typeof(SPS2003Folder) && Options.OptionAutoTruncateLongFolders))
                {
                    if (itemType == typeof(SPS2003File))
                        displayName = FileUtil.TruncateItem(displayName, false, maxNameLen);
                    else
                        displayName = displayName.Substring(0, maxNameLen);

                    // The length message is appended on a new line after any message from the
                    // checks, or becomes the error by itself; it names the product taken from the
                    // current form.
                    if (error != null)
                        error += string.Format("\r\n{0} does not allow names exceeding {1} characters. " +
                                               "File/Folder name length is set to be {1} characters on Deployer Options.",
                                               InfoProject.VisualContainer.CurrentForm.ProductName, maxNameLen);
                    else
                        error = string.Format("{0} does not allow names exceeding {1} characters. " +
                                              "File/Folder name length is set to be {1} characters on Deployer Options.",
                                              InfoProject.VisualContainer.CurrentForm.ProductName, maxNameLen);
                }
            }

            // A null parent means a top-level item, so the store's Roots are the siblings checked
            // for clashes.
            ICollection siblings = parent == null ? Roots : parent.Children;
            string extension = string.Empty;
            // Only files set their extension aside; it is added back after the suffix, so
            // "Report.docx" becomes "Report 2.docx" rather than "Report.docx 2".
            if (isFile)
                extension = Path.GetExtension(displayName);
            // In a folder of a document library, clashes are judged by the URL ending and by exact
            // name; everywhere else they are judged by the name pattern.
            bool sameListFolder = parent is SPS2003Folder && ((SPS2003Folder)parent).GetParentList().BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary;


            duplicateFound = false;
            int suffix = 1;
            List<int> usedSuffixes = new List<int>();
            // The base is displayName with the StringSplits.Digits characters trimmed from its
            // end. If the resulting pattern fails to match displayName itself, the whole
            // displayName becomes the base, so the pattern always matches the proposed name. It
            // accepts the base in any case, optionally followed by a space and digits captured as
            // suffix: base "Report" matches "report" and "Report 7" but not "Report7".
            string baseName = displayName.TrimEnd(StringSplits.Digits);
            string escapedBaseName = Regex.Escape(baseName);
            var sameFolderRegex = new Regex(string.Format(@"^{0}(?<suffix> \d+)?$", escapedBaseName),
                RegexOptions.IgnoreCase);
            if (!sameFolderRegex.IsMatch(displayName))
            {
                baseName = displayName;
                escapedBaseName = Regex.Escape(baseName);
                sameFolderRegex = new Regex(string.Format(@"^{0}(?<suffix> \d+)?$", escapedBaseName),
                    RegexOptions.IgnoreCase);
            }

            // This pattern has no start anchor, so any Url that ends in the separator, the base
            // and an optional " n" suffix counts.
            var diffFolderRegex =
                new Regex(
                    string.Format(@"{0}{1}(?<suffix> \d+)?$", UrlSeparator, escapedBaseName), RegexOptions.IgnoreCase);
            foreach (InfoItem item in siblings)
            {
                if (item == null) continue;
                // Each clashing sibling adds its suffix to usedSuffixes. A sibling without a
                // suffix, or one matched only by its URL, adds 0.
                if ((sameListFolder && diffFolderRegex.IsMatch(item.Url))
                    || (!sameListFolder && sameFolderRegex.IsMatch(item.Name))
                    || (sameListFolder && item.Name.Equals(displayName, StringComparison.OrdinalIgnoreCase)))
                {
                    duplicateFound = true;
                    ExtractAndFillUsedSuffix(usedSuffixes, item.Name, sameFolderRegex);
                }
            }

            // Every database name is scanned for a suffix even when no sibling clashed, and names
            // that don't match the pattern add 0. These values only take effect if duplicateFound
            // ends up true.
            if (siblingNamesFromLrsDB != null && siblingNamesFromLrsDB.Count>0)
                foreach (string fileNameFromDB in siblingNamesFromLrsDB)
                {
                    ExtractAndFillUsedSuffix(usedSuffixes, fileNameFromDB, sameFolderRegex);
                }

            //The LRS name need to be distinctible from SPS names, the LRS name will be the beggining of the parent SPS url + the sps search name.
            //therefore sameFolder database duplicate need clarification, since it is the start of the url and the search name shoud not be send with the url separator.
            if (!duplicateFound && siblingNamesFromLrsDB != null && siblingNamesFromLrsDB.Contains(name, StringComparer.CurrentCultureIgnoreCase))
            {
                // Database names alone mark a clash only when they contain the name originally
                // requested, compared without case under the current culture; its suffix, or 0,
                // joins usedSuffixes.
                duplicateFound = true;
                string numOfSuffix = sameFolderRegex.Match(name).Groups["suffix"].Value;
                if (numOfSuffix == string.Empty)
                    numOfSuffix = "0";
                int tmpSuffix;
                if (int.TryParse(numOfSuffix.Trim(), out tmpSuffix) && tmpSuffix!=-1 &&!usedSuffixes.Contains(tmpSuffix))
                    usedSuffixes.Add(tmpSuffix);
            }

            // 0 is always in the set passed to Min and suffixes are never negative, so the search
            // starts at 0 and climbs to the first unused value. Example: used {0, 2} gives 1,
            // while used {2} gives 0, which means the name needs no suffix and stays as it is.
            if (duplicateFound)
            {
                suffix = usedSuffixes.Concat(new[] {0}).Min();
                while (usedSuffixes.Contains(suffix)) suffix++;
            }

            // A suffix of 0 leaves the name without a suffix, although duplicateFound stays true.
            if (addSuffixIfDuplicate && duplicateFound && suffix != 0)
            {
                // newLength is the room the suffix needs: its digits, the joining space and the
                // extension. Example: suffix 2 with ".docx" gives 1 + 1 + 5 = 7.
                int newLength = suffix.ToString().Length + 1 + extension.Length;
                int totalLength = (baseName).Length + newLength;

                if (isFile)
                    baseName = Path.GetFileNameWithoutExtension(baseName);

                //If suffix can reside with the original file name(no Shrinkage needed. Deployment can continue with no changing user's file)
                if (totalLength <= maxNameLen)
                {
                    if (!baseName.EndsWith(" "))
                        displayName = baseName + " ";
                    else
                        displayName = baseName;
                }
                else

                //If suffix can't reside with the original file name, shrinking of the file should be consieder
                {
                    // Cuts the base so that base, space and suffix fit. With maxNameLen 20 and
                    // newLength 7, the first 13 characters are kept and a space is added.
                    if (baseName.Length >= maxNameLen - newLength)
                        displayName = baseName.Substring(0, maxNameLen - newLength) + " ";
                    else
                        displayName = baseName + " ";
                }
                // The suffix is tried until the full name matches neither a child Name of parent
                // nor a database name, case-insensitively. With a null parent the roots are used. The
                // trimming inside keeps the result within maxNameLen as the suffix grows a digit,
                // as when going from 9 to 10.
                while (true)
                {
                    // Each pass first checks base plus space plus suffix against the limit and
                    // cuts the overflow; if that fits, it checks base plus suffix plus extension
                    // and cuts the overflow plus one character before adding the space back.
                    int nameLengthWithSpace = (displayName + " " + suffix.ToString()).Length;
                    if (nameLengthWithSpace > maxNameLen)
                    {
                        displayName = displayName.Substring(0, displayName.Length - (nameLengthWithSpace - maxNameLen)) +
                                      " ";
                    }
                    else
                    {
                        int lengthWithExtension = displayName.Length + suffix.ToString().Length + extension.Length;
                        if (lengthWithExtension > maxNameLen)
                            displayName = displayName.Substring(0, displayName.Length - (lengthWithExtension - maxNameLen + 1)) + " ";
                    }

                    // The candidate is compared with sibling Names ordinally and with database
                    // names under the current culture, both ignoring case; a hit moves on to the
                    // next suffix and repeats the trimming.
                    string fullName = displayName + suffix.ToString() + extension;

                    if(siblings.Cast<InfoItem>().FirstOrDefault(x => x != null && x.Name.Equals(fullName,StringComparison.OrdinalIgnoreCase))==null
                        && ( siblingNamesFromLrsDB == null || !siblingNamesFromLrsDB.Contains(fullName, StringComparer.CurrentCultureIgnoreCase)))
                        break;
                    else suffix++;
                }

                //verify that the truncated base and suffix would not violate the maxNameLen - force it if needed
                int suffixedTotalLength = displayName.Length + suffix.ToString().Length + extension.Length;
                // A final check cuts the base again if the chosen suffix would still make the
                // result longer than maxNameLen.
                if (suffixedTotalLength > maxNameLen)
                    displayName = displayName.Substring(0, displayName.Length - (suffixedTotalLength - maxNameLen + 1)) + " ";

                // Example: "Report.docx" with suffix 2 and room to spare ends as "Report " + "2" +
                // ".docx" = "Report 2.docx".
                displayName += suffix.ToString();
                displayName += extension;
            }

            // Removing invalid UNICODE characters, if any exist.
            displayName = Regex.Replace(displayName, @"\p{C}+", string.Empty);

            // Control characters are removed after every length check, so this step can only
            // shorten the returned name.
            return displayName;
        }

        /// <summary>
        /// Reads the suffix group from foldername with the given pattern and adds it to
        /// usedSuffixes once. A name that doesn't match, or matches without a suffix, counts as 0;
        /// digits too long for an int fail TryParse and add nothing.
        /// </summary>
        private void ExtractAndFillUsedSuffix(List<int> usedSuffixes, string foldername, Regex nameToMatch)
        {
            string numOfSuffix = nameToMatch.Match(foldername).Groups["suffix"].Value;
            if (numOfSuffix == string.Empty)
                numOfSuffix = "0";
            int tmpSuffix;
            if (int.TryParse(numOfSuffix.Trim(), out tmpSuffix) && tmpSuffix != -1 && !usedSuffixes.Contains(tmpSuffix))
                usedSuffixes.Add(tmpSuffix);
        }

        /// <summary>
        /// Builds the URL segment an item will take under target during deployment. Lists that a
        /// template creates by itself return the last segment of the template URL at once.
        /// Otherwise the name is checked and cleaned for its type, and delta migration returns it
        /// unchanged. In every other case a suffix is chosen from the existing children or from
        /// planned deployment URLs, then tested against target until it is free.
        /// </summary>
        public override string GetLegalURLForItem(Type itemType, CompositeInfoItem target, string url,
            bool addSuffixIfDuplicate, object options, object itemOptions, string parentUrl, bool parentIsDeployed)
        {
            string resultErrorMessage = null;
            int maxNameLen = GetMaxNameLen(itemType, target);

            DeployItemsOptions deployItemsOptions = options as DeployItemsOptions;
            CompositeDeploymentOptions deployOptions = itemOptions as CompositeDeploymentOptions;

            //Taking includePath into consideration
            if (deployOptions != null && !string.IsNullOrEmpty(deployOptions.IncludedPath))
            {
                // An included path takes its own length plus 2 from the name limit: 255 with
                // "sub/web" leaves 246.
                maxNameLen = maxNameLen - deployOptions.IncludedPath.Length - 2;
            }

            if (
                    (deployOptions != null) &&
                    (deployOptions.ListTemplate != null)
                )
            {
                bool resultIsAutoCreated = default(bool);
                string resultServerTemplate = string.Empty;
                if (deployOptions.ListTemplate is SPS2003SiteTemplateList)
                {
                    resultIsAutoCreated = ((SPS2003SiteTemplateList) deployOptions.ListTemplate).AutoCreated;
                    resultServerTemplate = ((SPS2003SiteTemplateList) deployOptions.ListTemplate).Url;
                }
                else if (deployOptions.ListTemplate is SPS2003ListTemplate)
                {
                    resultIsAutoCreated = ((SPS2003ListTemplate) deployOptions.ListTemplate).IsAutomaticallyCreated;
                    resultServerTemplate = ((SPS2003ListTemplate)deployOptions.ListTemplate).Url;
                }

                // Lists the site template creates by itself keep their template URL. Only the text
                // after the last separator is returned, or the whole Url when there is none, so
                // "Lists/Tasks" gives "Tasks". No name check or duplicate check runs for these
                // lists.
                if (resultIsAutoCreated)
                {
                    var replacementIndex = resultServerTemplate.LastIndexOf(target.InfoStore.UrlSeparator);
                    if (replacementIndex != -1)
                    {
                        resultServerTemplate = resultServerTemplate.Substring(replacementIndex + 1);
                    }
                    
                    return resultServerTemplate;
                }
            }

            string baseName = url;
            string newName;
            bool isFile = false;
            // The site rules read deployOptions.IncludedPath, so for site types itemOptions must
            // be a CompositeDeploymentOptions.
            if (itemType == typeof(SPS2003Site) || itemType.IsSubclassOf(typeof(SPS2003Site)))
                newName = SPSUtils.GetValidSPSSiteName(baseName, deployOptions.IncludedPath, itemType == typeof(SPS2003RootWss), ServerVersionNumber);
            else if (itemType == typeof(SPS2003Area))
                newName = SPSUtils.GetValidSPSAreaName(baseName, ref resultErrorMessage);
            else if (itemType == typeof(SPS2003DocumentLibrary) || itemType == typeof(SPS2003ImageLibrary))
                newName = SPSUtils.GetValidSPSLibraryName(baseName, ref resultErrorMessage, ServerVersionNumber);
            else if (itemType == typeof(SPS2003List) || itemType.IsSubclassOf(typeof(SPS2003BaseList))) // in case of customer list item type is SPS2003CustomList
                newName = SPSUtils.GetValidSPSListName(baseName, ServerVersionNumber);
            else if (itemType == typeof(SPS2003Folder))
                newName = GetValidSPSFolderName(baseName, _blockedExtensions, out resultErrorMessage);
            else
            {
                isFile = true;

                newName = target is SPS2003Folder
                    ? GetValidSPSFileName(baseName, out resultErrorMessage, SPSUtils.IsSitePage(target,typeof(SPS2003DocumentLibrary)))
                    : GetValidSPSFileName(baseName, out resultErrorMessage, target.GetType() == typeof(SPS2003DocumentLibrary) && target.Name == "Site Pages");

                if (target is SPS2003Folder)
                {
                    //(local) problematic files with blocked extensions can only be deployed on remote lists
                    if (((SPS2003Folder)target).GetParentList().BaseType != (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary)
                    {
                        //in local is problematic even if einvirment supporte extensions.
                        foreach (string blockedExtension in ((SPS2003VirtualServer)target.RootItem).BlockedExtensions)
                        {
                            string extensionDotPrefixed = blockedExtension.StartsWith(".")
                                ? blockedExtension
                                : "." + blockedExtension;
                            if (newName.EndsWith(extensionDotPrefixed, StringComparison.CurrentCultureIgnoreCase))
                            {
                                //Check if the name ends with the extension, if so add a postfix after the extension
                                newName += "_";
                                break;
                            }
                        }
                    }
                }
            }

            ICollection siblings = target == null ? Roots : target.Children;

            // Invalid characters are removed and leading underscores trimmed after the type
            // checks; a trailing "_" added for a blocked extension is kept. From here on, baseName
            // and newName both hold the cleaned full name.
            newName = baseName = SPSUtils.RemoveInvalidChar(newName).TrimStart(new char[] { '_' });

            string extension = string.Empty;
            // For files, newName drops the extension while baseName keeps it, so a name that gets
            // no suffix still carries its extension.
            if (isFile)
            {
                extension = Path.GetExtension(baseName);
                newName = Path.GetFileNameWithoutExtension(baseName);
            }

            bool sameListFolder = target is SPS2003Folder && ((SPS2003Folder)target).GetParentList().BaseType == (int)Talnelio.Common.SPS2003Handler.SPBaseType.DocumentLibrary; 

            //escape, than remove the escape characters for diffFolderRegex 
            //(slash is included, we assume they cannot appear in the url)
            baseName = Regex.Escape(baseName);
            // The pattern matches the cleaned name in any case, with an optional " n" suffix.
            // baseName is unescaped right after, so later string use sees the plain name.
            var sameFolderRegex =
                new Regex(string.Format(@"^{0}(?<suffix> \d+)?$", baseName), RegexOptions.Compiled | RegexOptions.IgnoreCase);
            baseName = Regex.Unescape(baseName);

            // Delta migration skips every duplicate check and returns the cleaned name, extension
            // included.
            if (Options.OptionDeployAsDeltaMigration)
                return baseName;

            // Unlike GetLegalNameForItem, gaps are not reused here: suffix ends one above the
            // highest suffix seen. Siblings "Docs" and "Docs 2" give suffixes 0 and 2, so suffix
            // becomes 3.
            int suffix = 0;
            HashSet<string> foldersUrl = new HashSet<string>();
            HashSet<string> VfoldersUrl = new HashSet<string>();

            if (!parentIsDeployed)
                foreach (InfoItem child in siblings)
                {
                    // oldName is the last URL segment. A child counts when its URL ends in the
                    // separator plus the name (folders of document libraries), or when its last
                    // URL segment or its Name matches the name pattern (everywhere else).
                    string oldName = child.Url.Substring(child.Url.LastIndexOf(UrlSeparator) + 1);
                    if (sameListFolder && !child.Url.EndsWith(UrlSeparator + baseName, true, CultureInfo.InvariantCulture) ||
                        !sameListFolder && !sameFolderRegex.IsMatch(oldName) && !sameFolderRegex.IsMatch(child.Name))
                        continue;
                    // List are in /Lists
                    var folderForLists = itemType == typeof(SPS2003List) ? "Lists/" : null;

                    // newUrl is where the item would sit, under "Lists/" for SPS2003List. A
                    // matching child contributes only when string.Compare of its Url against
                    // newUrl, ordinal and ignoring case, returns more than -1.
                    var newUrl = parentUrl + "/" + folderForLists + baseName;

                    if (string.Compare(child.Url, newUrl, StringComparison.OrdinalIgnoreCase) > -1)
                    {
                        string numOfSuffix = sameFolderRegex.Match(oldName).Groups["suffix"].Value;
                        if (numOfSuffix == string.Empty)
                            numOfSuffix = "0";
                        int tmpSuffix;
                        if (int.TryParse(numOfSuffix.Trim(), out tmpSuffix) && tmpSuffix != -1)
                        {
                            suffix = Math.Max(suffix, tmpSuffix + 1);
                        }
                    }
                }
            else
            {
                // When parentIsDeployed is true, the parent's deployment options are looked up in
                // deployItemsOptions, so deployItemsOptions and deployOptions must both be present
                // on this path.
                CompositeDeploymentOptions compositeParent = deployItemsOptions[deployOptions.Item.Parent];
                string escapedName = Regex.Escape(baseName);
                Regex diffFolderRegex;
                if (compositeParent != null)
                {
                    if (SPS2003Site.IsOrParentOfType(compositeParent.TargetType))
                    {
                        // For a site parent the pattern allows one leading folder, so both "Docs
                        // 2" and "Lists/Docs 2" match. Every list the site template or its web
                        // features create by themselves raises suffix above that list's own
                        // suffix.
                        diffFolderRegex = new Regex(string.Format(@"^([^/]*/)?{0}(?<suffix> \d+)?$", escapedName),
                            RegexOptions.Compiled | RegexOptions.IgnoreCase);
                        SPS2003SiteTemplate siteTemplate = compositeParent.Template;
                        bool isRootWss = compositeParent.TargetType == typeof(SPS2003RootWss);
                        foreach (SPS2003SiteTemplateList autoCreatedList in siteTemplate.GetAutocreatedLists(isRootWss))
                        {
                            if (diffFolderRegex.IsMatch(autoCreatedList.Url))
                            {
                                string numOfSuffix = diffFolderRegex.Match(autoCreatedList.Url).Groups["suffix"].Value;
                                if (numOfSuffix == string.Empty)
                                    numOfSuffix = "0";
                                int tmpSuffix;
                                if (int.TryParse(numOfSuffix.Trim(), out tmpSuffix) && tmpSuffix != -1)
                                {
                                    suffix = Math.Max(suffix, tmpSuffix + 1);
                                }
                            }
                        }
                        // WebFeatures may be null, and a feature with no auto-created lists is
                        // skipped.
                        if (siteTemplate.WebFeatures != null)
                        {
                            foreach (Guid featureId in siteTemplate.WebFeatures)
                            {
                                List<WebFeatureDescription> featureLists = WebFeatures.GetAutoCreatedList(featureId);
                                if (featureLists == null)
                                    continue;
                                foreach (WebFeatureDescription featureList in featureLists)
                                {
                                    if (!diffFolderRegex.IsMatch(featureList.RelativeUrl))
                                        continue;
                                    string numOfSuffix = diffFolderRegex.Match(featureList.RelativeUrl).Groups["suffix"].Value;
                                    if (numOfSuffix == string.Empty)
                                        numOfSuffix = "0";
                                    int tmpSuffix;
                                    if (int.TryParse(numOfSuffix.Trim(), out tmpSuffix) && tmpSuffix != -1)
                                    {
                                        suffix = Math.Max(suffix, tmpSuffix + 1);
                                    }
                                }
                            }
                        }
                    }
                    // Other composite children of the parent that will be deployed (options
                    // present, target type set and not IDoNotDeployOption) are recorded: Names
                    // starting with the base go into foldersUrl, and new URLs under the parent's
                    // new URL that end with the base go into VfoldersUrl. Any entry forces the
                    // suffix loop below, even when suffix is 0.
                    foreach (InfoItem child in compositeParent.Item)
                    {
                        if (!(child is CompositeInfoItem) || child == deployOptions.Item)
                            continue;
                        CompositeDeploymentOptions childOptions = deployItemsOptions[(CompositeInfoItem)child];
                        if (childOptions == null || childOptions.TargetType == null ||
                            childOptions.TargetType == typeof(IDoNotDeployOption))
                            continue;
                        if (child.Name.StartsWith(baseName))
                            foldersUrl.Add(child.Name);
                        if (childOptions.NewUrl.StartsWith(compositeParent.NewUrl) && childOptions.NewUrl.EndsWith(baseName))
                            VfoldersUrl.Add(childOptions.NewUrl);
                    }
                }
                else
                {
                    // Without parent options, the pattern is anchored to the deployment target's
                    // URL and allows one folder in between. It is checked against the new URLs of
                    // the other deployed items and the URLs of the target's existing composite
                    // children.
                    diffFolderRegex = new Regex(string.Format(@"{0}/([^/]*/)?{1}(?<suffix> \d+)?$",
                        Regex.Escape(deployItemsOptions.Target.Url), escapedName), RegexOptions.IgnoreCase);
                    foreach (InfoItem child in deployItemsOptions.Items)
                    {
                        if (!(child is CompositeInfoItem) || child == deployOptions.Item)
                            continue;
                        CompositeDeploymentOptions childOptions = deployItemsOptions[(CompositeInfoItem)child];
                        if (childOptions == null || childOptions.TargetType == null ||
                            childOptions.TargetType == typeof(IDoNotDeployOption))
                            continue;
                        if (diffFolderRegex.IsMatch(childOptions.NewUrl))
                        {
                            string numOfSuffix = diffFolderRegex.Match(childOptions.NewUrl).Groups["suffix"].Value;
                            if (numOfSuffix == string.Empty)
                                numOfSuffix = "0";
                            int tmpSuffix;
                            if (int.TryParse(numOfSuffix.Trim(), out tmpSuffix) && tmpSuffix != -1)
                            {
                                suffix = Math.Max(suffix, tmpSuffix + 1);
                            }
                        }
                    }
                    foreach (InfoItem child in deployItemsOptions.Target)
                    {
                        if (!(child is CompositeInfoItem) || !diffFolderRegex.IsMatch(child.Url))
                            continue;
                        string numOfSuffix = diffFolderRegex.Match(child.Url).Groups["suffix"].Value;
                        if (numOfSuffix == string.Empty)
                            numOfSuffix = "0";
                        int tmpSuffix;
                        if (int.TryParse(numOfSuffix.Trim(), out tmpSuffix) && tmpSuffix != -1)
                        {
                            suffix = Math.Max(suffix, tmpSuffix + 1);
                        }
                    }
                }
            }

            // With addSuffixIfDuplicate off, the cleaned name is returned without any suffix.
            if (addSuffixIfDuplicate)
            {
                if (suffix != 0 || foldersUrl.Any() || VfoldersUrl.Any())
                {
                    int suffixStrLen = 0;
                    InfoItem indb = null;
                    // For document libraries this loop keeps raising suffix while a target child
                    // URL ends with "/" plus the base and the suffix; for other types it runs
                    // once. When suffix is above 0 the base is rebuilt from newName with one space
                    // and cut to fit: maxNameLen 10, "Quarterly" and suffix 3 give newLength 11,
                    // so "Quarterl " and finally "Quarterl 3".
                    do
                    {
                        if (suffix > 0)
                        {
                            suffixStrLen = suffix.ToString().Length;
                            int newLength = newName.Length + suffixStrLen + 1 + extension.Length;
                            if (newLength <= maxNameLen)
                                baseName = newName + " ";
                            else baseName = newName.Substring(0, newName.Length - (newLength - maxNameLen)) + " ";
                        }

                        if (itemType == typeof(SPS2003DocumentLibrary))
                        {
                            var name = baseName + suffix;
                            indb = target.Children.FirstOrDefault(x => x.Url.EndsWith("/" + name, StringComparison.OrdinalIgnoreCase));
                            if (indb != null)
                                suffix++;
                        }

                    } while (indb != null);
                    while (true)
                    {
                        //Taking includePath into consideration
                        string testUrl;

                        // Root sites with an included path are tested under the target Url, the
                        // included path and a separator; everything else is tested directly under
                        // the target Url. The suffix is left out while it is 0.
                        if (itemType == typeof(SPS2003RootWss) && !string.IsNullOrEmpty(deployOptions.IncludedPath))
                        {
                            testUrl = string.Format("{0}/{1}{2}{3}{4}{5}",
                                              target.Url,
                                              deployOptions.IncludedPath,
                                              target.InfoStore.UrlSeparator,
                                              baseName,
                                              suffix != 0 ? suffix.ToString() : "",
                                              extension
                                              );
                        }
                        else
                        {
                            testUrl = string.Format("{0}{1}{2}{3}{4}",
                                                      target.Url,
                                                      target.InfoStore.UrlSeparator,
                                                      baseName,
                                                      suffix != 0 ? suffix.ToString() : "",
                                                      extension
                                                      );
                        }

                        // A candidate is accepted only when the base is not a recorded sibling
                        // Name, the URL is not a planned sibling URL, target has no child at that
                        // URL (GetChildByUrl with true), and IsSameOrEquivalentUrlExist finds none
                        // in the deployment.
                        if (!foldersUrl.Contains(baseName) && !VfoldersUrl.Contains(testUrl) && target.GetChildByUrl(testUrl, true) == null && !IsSameOrEquivalentUrlExist(deployItemsOptions, deployOptions, testUrl)) break;
                        suffix++;

                        // When the suffix gains a digit (0 to 1, 9 to 10), the base is rebuilt
                        // from newName. With maxNameLen 10, "Quarterly" and suffix 10, newLength
                        // is 12 and newBaseLen 7, giving "Quarter " and then "Quarter 10". If the
                        // full newName fits, it is kept whole.
                        if (suffix.ToString().Length - suffixStrLen > 0)
                        {
                            suffixStrLen = suffix.ToString().Length;
                            int newLength = newName.Length + suffix.ToString().Length + 1 + extension.Length;
                            int newBaseLen = newName.Length - (newLength - maxNameLen);
                            if (newBaseLen <= newName.Length)
                                baseName = newName.Substring(0, newBaseLen) + " ";
                            else
                                baseName = newName + " ";

                        }
                    }

                    // At suffix 0, baseName still holds the full cleaned name with its extension,
                    // so nothing is added.
                    if (suffix != 0)
                    {
                        baseName += suffix.ToString();
                        baseName += extension;
                    }
                }
            }

            // This step runs last, after every length check, so the result can only get shorter.
            baseName = Regex.Replace(baseName, @"\p{C}+", string.Empty); // Removing invalid UNICODE characters, if any exist.

            return baseName;
        }
    }
}
