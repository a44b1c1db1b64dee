/*
 * Static helpers for file names and contents: they shorten names to a length limit, replace
 * characters a path can't hold, find a free name in a folder, write text to a temp file and read
 * files back, get and format on-disk sizes through Win32 calls, and load blocked extensions from
 * an XML file. The methods share no state; GetUnusedFileName builds on GetValidFileSystemName, and
 * TruncateFilename gates TruncateItem on the global Options flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Talnelio.Common.Interop.WinApi;

namespace Talnelio.Common
{
    public class FileUtil
    {
        public static string TruncateFilename(string name, int maxLength, bool isForFolder = false)
        {
            // Folders are always truncated, while files are truncated only when the option is on;
            // folders are passed on as items without an extension.
            if ((Options.OptionAutoTruncateLongFiles || isForFolder))
            {
                name = TruncateItem(name, isForFolder, maxLength);
            }
            return name;
        }

        public static string TruncateItem(string name, bool isItemWithoutExtension, int maxLength)
        {
            // Example: "report.docx" with maxLength 8 keeps the 5-character ".docx", cuts "report"
            // to "rep" and gives "rep.docx".
            if (name.Length > maxLength)
            {
                string fileExtension = isItemWithoutExtension ? string.Empty : Path.GetExtension(name);
                if (maxLength > fileExtension.Length)
                {
                    name = isItemWithoutExtension ? name : Path.GetFileNameWithoutExtension(name);
                    name = name.Substring(0, maxLength - fileExtension.Length);
                    name = name + fileExtension;
                    // Percent signs are stripped after cutting, so the result can end up shorter
                    // than maxLength.
                    while (name.IndexOf("%") != -1)
                    {
                        name = name.Replace("%", "");
                    }
                }
                else
                {
                    Log.WriteLine(LogLevel.Normal, typeof(FileUtil), string.Format("Couldn't truncate '{0}' to max length {1}. Extension is: {2}", name, maxLength, fileExtension), new object[0]);
                    // When the extension alone doesn't fit, the extension is dropped and the name
                    // is cut to one below maxLength.
                    name = name.Substring(0, maxLength - 1);
                }
            }
            return name;
        }

        /// <summary>
        /// Check is this filename valid acording to current endpoint file-system.
        /// Check invalid characters and max path length.
        /// </summary>
        /// <param name="filename">UNC or Relative path, not resolved. </param>
        public static bool IsValidFilename(string filename)
        {
            try
            {
                // Only the FileInfo constructor runs, so the disk is not touched; any exception it
                // throws, such as for bad characters or a bad path, yields false.
                FileInfo fileInfo = new FileInfo(filename);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string GetValidFileSystemName(string name)
        {
            if (name != null)
            {
                // Dots and underscores both end up as '_', so the output holds no '.' at all, e.g.
                // "a.b/c" becomes "a_b_c".
                string avalid = "._";
                foreach (char c in avalid)
                {
                    name = name.Replace(c, '_');
                }
                char[] invalidPathChars = Path.GetInvalidPathChars();
                for (int j = 0; j < invalidPathChars.Length; j++)
                {
                    char inv = invalidPathChars[j];
                    name = name.Replace(inv, '_');
                }
                name = name.Replace(Path.AltDirectorySeparatorChar, '_');
                name = name.Replace(Path.DirectorySeparatorChar, '_');
                name = name.Replace(Path.PathSeparator, '_');
                name = name.Replace(Path.VolumeSeparatorChar, '_');
                // Characters in StringSplits.PeriodAndSpace are trimmed from both ends after all
                // replacements; a null name is returned unchanged.
                name = name.Trim(StringSplits.PeriodAndSpace);
            }
            return name;
        }

        public static string GetUnusedFileName(string filePath, string fileName, string nameWithSuffixFormat)
        {
            string newName;
            if (fileName != null)
            {
                newName = GetValidFileSystemName(fileName);
            }
            else
            {
                newName = "talnelio";
            }
            int fileIndex = 1;
            // The sanitized name is tried first, then the format with 1, 2, 3 and so on; "f
            // ({0}).txt" gives "f (1).txt", then "f (2).txt", until no file with that name exists.
            while (File.Exists(Path.Combine(filePath, newName))) 
            {
                newName = String.Format(nameWithSuffixFormat, fileIndex++);
            }
            return newName;
        }

        public static string DumpTextToTempFile(string text)
        {
            // GetTempFileName already creates an empty file with a unique name; the writer then
            // overwrites it, and the file stays on disk for the caller.
            string tempFileName = Path.GetTempFileName();
            string tempFile = tempFileName;
            StreamWriter writer = null;
            try
            {
                writer = new StreamWriter(tempFile, false);
                writer.Write(text);
            }
            finally
            {
                // The writer is closed even if Write throws, so the file handle is released.
                if (writer != null)
                {
                    writer.Close();
                }
            }
            return tempFile;
        }

        public static string LoadTextFromFile(string fileName)
        {
            StreamReader reader = null;
            try
            {
                reader = new StreamReader(fileName);
                return reader.ReadToEnd();
            }
            finally
            {
                // The finally block still closes the reader after ReadToEnd has produced the
                // return value.
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        public static int GetFileSize(string filepath)
        {
            int harg = 0;
            int ret = 0;

            // The returned value is the low-order part of the compressed size, and harg receives
            // the high part; on the -1 failure value the wide-character call is tried.
            ret = Kernel32Dll.GetCompressedFileSizeA(filepath, ref harg);
            if (ret == -1) {
                ret = Kernel32Dll.GetCompressedFileSizeW(filepath, ref harg);
            }

            return ret;
        }

        public static string GetFileSizeStr(long file_size)
        {
            StringBuilder buffer = new StringBuilder(20);
            // StrFormatByteSize writes a short text such as "1.00 KB" into the 20-character
            // buffer.
            ShlwApiDll.StrFormatByteSize(file_size, buffer, 20);
            return buffer.ToString();
        }

        public static List<string> GetBlockedExtensionsFromFile(string blockedExtFilePath)
        {
            XmlNodeList allValidElements = null;
            List < string > BlockedExtensions = new List<string>();
            // An empty or relative path is resolved against the executable's folder.
            if (string.IsNullOrEmpty(blockedExtFilePath) || (!Path.IsPathRooted(blockedExtFilePath)))
            {
                blockedExtFilePath = Path.Combine(Utils.GetExeFilePath(), "" + "" + blockedExtFilePath);
            }
            if (File.Exists(blockedExtFilePath))
            {
                XmlDocument extensionsFile = new XmlDocument();
                // With no resolver set, external DTDs and entities are not loaded.
                extensionsFile.XmlResolver = null;
                extensionsFile.Load(blockedExtFilePath);
                allValidElements = extensionsFile.SelectNodes("");
                if (allValidElements != null)
                {
                    foreach (XmlElement valid in allValidElements)
                    {
                        BlockedExtensions.Add("" + valid.InnerText.Trim());
                    }
                }
            }
            // A missing file gives an empty list.
            return BlockedExtensions;
        }
    }
}
