/*
 * Static helpers that check and repair file names, path lengths and machine names. ToValidFileName
 * and IsValidFileName share the lazily built InvalidFileChars set. IsValidPathLength and
 * ToValidPathLength share the MaximumAllowedPathLength limit. ToValidPathLength shortens a path
 * that is too long by renaming the file to a GUID and then dropping parent folders until the path
 * fits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Talnelio.Common;

namespace Talnelio.Common
{
    public class Validation
    {
        /// <summary>
        /// IsValidPathLength and ToValidPathLength both measure paths against this limit.
        /// </summary>
        protected const Int32 MaximumAllowedPathLength = 242;
        static Char[] _invalidFileChars = null;

        /// <summary>
        /// A null name gives null. Each invalid character becomes '_', so "a*b?c" becomes "a_b_c".
        /// </summary>
        public static String ToValidFileName(String fileName)
        {
            if (fileName == null)
                return null;
            // A leading or trailing backslash is replaced explicitly here, before the character
            // loop runs.
            if (fileName.StartsWith(@"\"))
            {
                fileName = '_' + fileName.Substring(1);
            }
            if (fileName.EndsWith(@"\"))
            {
                fileName = fileName.Substring(0, fileName.Length - 1) + '_';
            }
            Char[] fileChars = InvalidFileChars;
            for (Int32 i = 0; i < fileChars.Length; i++)
            {
                Char c = fileChars[i];
                fileName = fileName.Replace(c, '_');
            }
            return fileName;
        }

        //Только на основе длины пути проверяем
        //Дело в том, что много схем не будет работать, 
        //если указать более длиннные пути
        //DirectoryInfo длиннее. Но при этом работать будет
        public static Boolean IsValidPathLength(String path)
        {
            return Validation.IsValidPathLength(path, 0);
        }

        public static Boolean IsValidPathLength(String path, Int32 additionalLength)
        {
            // Whitespace is trimmed before counting, and the extra length is added to the total.
            // For example, 240 + 5 = 245 is over 242, so the result is false. A null path throws.
            if ((path.Trim().Length + additionalLength) > Validation.MaximumAllowedPathLength)
                return false;
            return true;
        }

        /// <summary>
        /// A path at or under the limit is returned unchanged.
        /// </summary>
        public static String ToValidPathLength(String fullPath)
        {
            String oldPath = fullPath;
            if (fullPath.Length > Validation.MaximumAllowedPathLength)
            {
                // The split uses the last separator from StringSplits.Slashes. The left part goes
                // into fileName and the last segment into fileNameWithoutExtension, as the
                // variables are named.
                Int32 lastIndex = fullPath.LastIndexOfAny(StringSplits.Slashes);
                String fileName;
                String fileNameWithoutExtension;
                if (lastIndex >= 0)
                {
                    fileNameWithoutExtension = fullPath.Substring(lastIndex + 1);
                    fileName = fullPath.Substring(0, lastIndex);
                }
                else
                {
                    fileName = "";
                    fileNameWithoutExtension = fullPath;
                }
                // The last segment is replaced by a new GUID. If the segment has a dot, the text
                // after its last dot is appended as the extension, joined with the resource
                // separator.
                lastIndex = fileNameWithoutExtension.LastIndexOf('.');
                if(lastIndex < 0)
                {
                    Guid newFileName = Guid.NewGuid();
                    fileNameWithoutExtension = newFileName.ToString();
                }
                else
                {
                    String extension = fileNameWithoutExtension.Substring(lastIndex + 1);
                    Guid newFileName = Guid.NewGuid();
                    fileNameWithoutExtension = newFileName.ToString() + Res.GetString(36739) + extension;
                }

                // When there was no separator, fileName is empty and Path.Combine returns only the
                // new name.
                fullPath = Path.Combine(fileName, fileNameWithoutExtension);
                // Each pass removes the folder directly above the last segment. For example,
                // C:\a\b\c\x.log becomes C:\a\b\x.log. It throws, quoting the original path, when
                // fewer than two separators remain.
                while (fullPath.Length > Validation.MaximumAllowedPathLength)
                {
                    Int32 secondLastIndex = fullPath.LastIndexOfAny(StringSplits.Slashes);

                    fileNameWithoutExtension = fullPath.Substring(secondLastIndex + 1);
                    if (secondLastIndex < 0)
                        throw new Exception(Res.GetString(26945) + oldPath);
                    String preceedingPath = fullPath.Substring(0, secondLastIndex);
                    secondLastIndex = preceedingPath.LastIndexOfAny(StringSplits.Slashes);
                    if (secondLastIndex < 0)
                        throw new Exception(Res.GetString(26945) + oldPath);
                    fullPath = Path.Combine(preceedingPath.Substring(0, secondLastIndex), fileNameWithoutExtension);
                }
            }
            return fullPath;

        }

        /// <summary>
        /// A valid name is non-null and non-empty. It has no trailing whitespace, does not start
        /// with '.', and does not end with a backslash. It also contains no doubled backslash and
        /// none of InvalidFileChars. A whitespace-only name fails the TrimEnd check.
        /// </summary>
        public static Boolean IsValidFileName(String name)
        {
            if (name == null)
                return false;
            if (name != name.TrimEnd())
                return false;
            if (name.Length <= 0)
                return false;
            if (name[0] == '.')
                return false;
            if (name.EndsWith(@"\"))
                return false;
            if (name.IndexOf(@"\\") != -1)
                return false;
            return name.IndexOfAny(Validation.InvalidFileChars) == -1;
        }

        public static Char[] InvalidFileChars
        {
            get
            {
                // The array is built on first use and cached in the static field. Overlapping
                // entries do no harm, because Replace and IndexOfAny give the same result for
                // them.
                if (_invalidFileChars == null)
                {
                    List<Char> invalidFileChars = new List<Char>();
                    invalidFileChars.AddRange(new Char[]
                                                  {
                                                      Path.VolumeSeparatorChar, Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar
                                                  });
                    invalidFileChars.AddRange(Path.GetInvalidPathChars());
                    invalidFileChars.Add('\r');
                    invalidFileChars.Add('\n');
                    invalidFileChars.Add('*');
                    invalidFileChars.Add('?');
                    invalidFileChars.Add('"');
                    invalidFileChars.Add(':');
                    invalidFileChars.Add(';');
                    _invalidFileChars = invalidFileChars.ToArray();
                }
                return _invalidFileChars;
            }
        }

        //Проверяем имя сервера на корректность
        public static Boolean IsValidMachineName(String machineName)
        {
            // The name is rejected if it contains any character of the resource string.
            String invalidChars = Res.GetString(26896);
            foreach(Char ch in invalidChars)
            {
                if (machineName.Contains(ch.ToString()))
                    return false;
            }
            return true;
        }
    }
}
