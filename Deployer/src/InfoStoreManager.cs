using System;
using System.Linq;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2
{
    /// <summary>
    /// Finds the info stores of the project open in the main form by name.
    /// </summary>
    internal static class InfoStoreManager
    {
        private static readonly string[] SideWords = { "Source ", "Target " };

        /// <summary>
        /// Returns the open project's target store whose title, trimmed of its leading
        /// "Source"/"Target" word, is the given name (case ignored); null when the project has none.
        /// </summary>
        public static InfoStore FindBySecurityTrimmedName(string name)
        {
            var project = MainForm.Instance.CurrentProject;
            if (project == null)
            {
                return null;
            }

            return project.InfoStores.FirstOrDefault(s => s.IsTarget && string.Equals(TrimmedName(s.Title), name, StringComparison.OrdinalIgnoreCase));
        }

        private static string TrimmedName(string title)
        {
            if (title == null)
            {
                return null;
            }

            foreach (var word in SideWords)
            {
                if (title.StartsWith(word, StringComparison.OrdinalIgnoreCase))
                {
                    return title.Substring(word.Length);
                }
            }
            return title;
        }
    }
}
