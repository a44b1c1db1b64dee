/*
 * Describes a SharePoint 2016 info store on top of the 2013 store: it sets the title, tags the
 * network configuration as SP2016, and hands out the 2016 visual manager, the 2010 reader and the
 * 2010 committer. Most of the code makes file and folder names fit for the server. Both name
 * methods resolve the invalid-characters map from the IoC container and give '#' a default mapping
 * to '_'. They then replace the first hit of each mapped key, sweep out the remaining illegal
 * characters, and report what happened through the out error string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    public class SPS2016InfoStore : SPS2013InfoStore
    {
        public SPS2016InfoStore() : this(InfoStoreType.SPS2016)
        {
        }

        protected SPS2016InfoStore(InfoStoreType type) : base(type)
        {
        }

        /// <summary>
        /// Because || binds tighter than ?:, the prefix is Source whenever no project is attached
        /// or the store is on the source side; only an attached, non-source store shows Target.
        /// </summary>
        public override string Title
        {
            get
            {
                return string.Format("{0} SharePoint 2016",
                    _infoProject == null || Location == InfoStoreLocation.Source ? "Source" : "Target");
            }
        }

        /// <summary>
        /// Builds the same wrapper as the base store but with SharePointType set to SP2016, so the
        /// configuration carries the 2016 server type.
        /// </summary>
        internal override SPS2003NetworkConfigurationWrapper CreateNetworkConfiguration(string serverName, string userName, string password)
        {
            return new SPS2003NetworkConfigurationWrapper(serverName, userName, password) { SharePointType = SharePointType.SP2016 };
        }

        public override InfoStoreVisualManager CreateVisualManager()
        {
            return new SPS2016InfoStoreVisualManager(this);
        }
        public override IReader CreateReader()
        {
            return new SPS2010Reader(this);
        }

        /// <summary>
        /// Returns the cleaned, trimmed name. The error text is set only when the illegal-character
        /// sweep finds something, so replacements made by the mapped-key pass alone leave error
        /// null.
        /// </summary>
        protected override string GetValidSPSFileName(string name, out string error, bool isSitePage)
        {
            error = null;
            string newChar = "_";
            string oldChar = "";
            string res = Utils.UrlDecode(name);
            // The '#' default is written into the resolved map itself, so later lookups through
            // that object see it too.
            var mapping = Talnelio.Common.IoC.Container.Current.Resolve<IInvalidCharsMap>();
            if (string.IsNullOrEmpty(mapping.GetValue("#")))
            {
                mapping.SetMapping("#", "_");
            }

            if (mapping != null)
            {
                try
                {
                    // Reserved names from InvalidCharsMap.ReserveName are skipped. Any exception,
                    // including from the cast, ends the pass silently, and the name keeps the
                    // replacements already made. Only the first hit per key is replaced: with '#'
                    // mapped to '_', "a#b#c" becomes "a_b#c" here, and the second '#' changes only
                    // if the sweep below treats it as illegal.
                    foreach (var item in (Dictionary<string, string>)mapping)
                    {
                        {
                            if (InvalidCharsMap.ReserveName.Contains(item.Key)) continue;
                        }
                        {
                            var n = res.IndexOf(item.Key);
                            if (n >= 0)
                            {
                                // The replacement is looked up by the single character at the hit,
                                // and only that one character is swapped.
                                oldChar = res[n].ToString();
                                newChar = mapping.GetMapping(oldChar);
                                res = GetValidNameReplacingInvalidChar(newChar, res, n);
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            // Each pass rescans the whole current name for the next illegal character under the
            // site-page rule and replaces it. The loop therefore relies on every replacement value
            // being legal itself.
            var ch = SPSUtils.IndexOfIllegalCharInUrlLeafName(res, isSitePage,
                SPSFileInvalidCharacters.ToList());
            while (ch > -1)
            {
                // Only one message is recorded, however many characters are replaced.
                if (string.IsNullOrEmpty(error)) error = "File name contains illegal character(s).";
                if (mapping != null)
                {
                    oldChar = res[ch].ToString();
                    newChar = mapping.GetMapping(oldChar);
                }

                res = GetValidNameReplacingInvalidChar(newChar, res, ch);

                ch = SPSUtils.IndexOfIllegalCharInUrlLeafName(res, isSitePage,
                    SPSFileInvalidCharacters.ToList());
            }
            return res.Trim();
        }

        /// <summary>
        /// Splices newChar in place of the one character at illegalCharIndex; newChar may be empty
        /// or several characters long. Example: ("_", "a#b", 1) gives "a" + "_" + "b" = "a_b". The
        /// first-index and last-index branches give the same result the general splice would.
        /// </summary>
        private static string GetValidNameReplacingInvalidChar(string newChar, string destName, int illegalCharIndex)
        {
            if (illegalCharIndex == 0)
            {
                destName = newChar + destName.Substring(1);
            }
            else if (illegalCharIndex == destName.Length - 1)
            {
                destName = destName.Substring(0, destName.Length - 1) + newChar;
            }
            else
            {
                destName = destName.Substring(0, illegalCharIndex) + newChar +
                           destName.Substring(illegalCharIndex + 1);
            }

            return destName;
        }

        /// <summary>
        /// Builds the folder name in stages and appends a message line to error for each rule that
        /// fires. '_vti_' collapses to '_', a leading '.' or '~' gets a '_' prefix, and invalid
        /// endings or a blocked extension get a '_' suffix. Mapped keys are then replaced, control
        /// and invalid characters are mapped, and a blank result becomes "(Untitled)".
        /// </summary>
        protected override string GetValidSPSFolderName(string folderName, string[] blockedExtensions, out string error)
        {
            if (blockedExtensions == null) blockedExtensions = Talnelio.Common.Collection.EmptyArray<string>.Instance;
            error = null;
            string res = folderName;
            // The replacement lowercases the whole name, so "My_VTI_Docs" becomes "my_docs". This
            // message ends in a line break and later messages start with one, so the two are
            // separated by a blank line.
            if (res.Trim().ToLower().Contains("_vti_"))
            {
                res = res.ToLower().Replace("_vti_", "_");
                error = $"Folder name cannot contain '_vti_'\r\n";
            }

            if (res.StartsWith("."))
            {
                if (error != null) error += "\r\nFolder name cannot start with '.'";
                else error = "Folder name cannot start with '.'";
                res = "_" + res.TrimStart(StringSplits.Period);
            }

            if (res.StartsWith("~"))
            {
                if (error != null) error += "\r\nFolder names can't begin with: . ~";
                else error = "Folder names can't begin with: . ~";
                res = "_" + res.TrimStart(StringSplits.Period);
            }

            // destName is a trimmed lowercase copy used only for suffix tests. After an ending
            // matches, destName is set to res with '_' appended, and the later endings and
            // extensions are tested against that.
            string destName = res.Trim().ToLower();
            foreach (string str in Talnelio.Common.SPS2003Handler.Constants.SPSFoldersInvalidEndings)
            {
                if (destName.EndsWith(str, StringComparison.CurrentCultureIgnoreCase))
                {
                    res += "_";
                    destName = res;
                    if (error != null) error += $"\r\nFolder name cannot end with '{str}'";
                    else error = $"Folder name cannot end with '{str}'";
                }
            }

            // Extensions are compared with a leading dot, so "exe" and ".exe" behave alike. Both
            // branches break after one match, so at most one '_' and one message are added:
            // "setup.exe" with "exe" blocked gives "setup.exe_".
            foreach (string extension in blockedExtensions)
            {
                string value = extension.StartsWith(".") ? extension : "." + extension;
                if (destName.EndsWith(value, StringComparison.CurrentCultureIgnoreCase))
                {
                    res += "_";
                    if (error != null)
                    {
                        error +=
                            $"\r\nFolder name cannot end with '{value}' - it is a blocked extension.";
                        break;
                    }

                    error = $"Folder name cannot end with '{value}' - it is a blocked extension.";
                    break;
                }
            }

            var mapping = Talnelio.Common.IoC.Container.Current.Resolve<IInvalidCharsMap>();
            if (string.IsNullOrEmpty(mapping.GetValue("#"))) mapping.SetMapping("#", "_");
            // Decoding happens only after the ending and extension checks, which therefore test
            // the name as given.
            string file = Utils.UrlDecode(res);
            if (mapping != null)
            {
                try
                {
                    foreach (var item in (Dictionary<string, string>)mapping)
                    {
                        {
                            if (InvalidCharsMap.ReserveName.Contains(item.Key)) continue;
                        }
                        {
                            var n = file.IndexOf(item.Key);
                            if (n >= 0)
                            {
                                var oldChar = file[n].ToString();
                                file = GetValidNameReplacingInvalidChar(mapping.GetMapping(oldChar), file, n);
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            StringBuilder builder = new StringBuilder();
            bool hasIllegalChar = false;
            char[] invalidChars = SPSFolderInvalidCharacters;
            // Characters below space, or listed in SPSFolderInvalidCharacters, are replaced by the
            // map's value for that character. Unlike the file-name sweep this is a single pass,
            // and replacements are not rescanned.
            foreach (char c in file)
            {
                if (c < ' ' || Array.IndexOf(invalidChars, c) >= 0)
                {
                    hasIllegalChar = true;

                    if (mapping != null) builder.Append(mapping.GetMapping(c));
                    else builder.Append('_');
                }
                else
                {
                    builder.Append(c);
                }
            }

            if (hasIllegalChar)
            {
                if (error != null) error += "\r\nFolder name contains illegal character.";
                else error = "Folder name contains illegal character.";
            }

            res = builder.ToString().Trim();
            // A name that is blank after all steps falls back to "(Untitled)", so an empty string
            // is never returned.
            if (res.Trim().Length == 0) res = "(Untitled)";
            return res;
        }

        protected override ICommitter CreateCommitter()
        {
            return new SPS2010Committer(this);
        }

        public override bool SupportsContentTypes => true;
    }
}
