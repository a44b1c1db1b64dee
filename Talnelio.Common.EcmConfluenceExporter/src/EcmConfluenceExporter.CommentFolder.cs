/*
 * Finds or creates the "<name> Comments" folder that sits beside a folder, and builds sanitized
 * names for folders and files that do not clash with names already in a parent folder.
 */
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Web;
using System.Collections.Concurrent;

namespace Talnelio.Common.EcmConfluenceExporter
{
    public partial class EcmConfluenceExporter
    {

        private void GetOrCreateCommentFolder(Folder parent, ItemType commentFolderType, ref Folder commentFolder)
        {
            // The ref argument acts as a cache, so repeated calls look up or create the folder
            // only once.
            if (commentFolder != null)
                return;

            // A top-level parent has no parent of its own, so the lookup is skipped and a new
            // folder is always created.
            if (parent.Parent != null)
                commentFolder = parent.Parent.GetSubfolderByName(parent.Name + " Comments");

            if (commentFolder == null)
            {
                commentFolder = CreateFolder(parent.Parent, parent.Name + " Comments", commentFolderType);
                // A folder created at top level copies the parent's space key.
                if (parent.Parent == null)
                {
                    commentFolder.AddPropertyValue(ConfluenceProperties.SpaceKeyProperty, parent.GetPropertyValue(ConfluenceProperties.SpaceKeyProperty));
                }
            }
        }

        private static string GetValidName(string title, Folder parent, bool isFolder)
        {
            string name = FileUtil.GetValidFileSystemName(title);

            string sanitizeParameters;
            name = ConfluenceUtils.GetValidSPSFileName(name, 128, out sanitizeParameters, new char[0]);

            if (isFolder)
            {
                name = parent.GetUnusedName(name, name + " {0}", true);
            }
            else
            {
                // For files the counter goes before the extension, e.g. "report.pdf" gets the
                // pattern "report {0}.pdf"; a name like ".config" (dot at 0) becomes ".config
                // {0}".
                int pos = name.LastIndexOf('.');
                string ext;
                if (pos > 0)
                {
                    string extName = name.Substring(pos);
                    ext = name.Substring(0, pos) + " {0}" + extName;
                }
                else
                {
                    ext = name + " {0}";
                }
                name = parent.GetUnusedName(name, ext, false);
            }
            return name;
        }
    }
}
