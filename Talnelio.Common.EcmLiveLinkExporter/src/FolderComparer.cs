/*
 * Sorts folders by Name with culture-sensitive string.Compare; any object that is not an
 * EcmExporter.Folder, null included, sorts after real folders.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    class FolderComparer : IComparer
    {
        public int Compare(Object x, Object y)
        {
            EcmExporter.Folder folder1 = x as EcmExporter.Folder;
            EcmExporter.Folder folder2 = y as EcmExporter.Folder;

            if (folder1 == null)
                return 1; // x is bigger

            if (folder2 == null)
                return -1; // x smaller value

            return string.Compare(folder1.Name, folder2.Name);
        }
    }
}
