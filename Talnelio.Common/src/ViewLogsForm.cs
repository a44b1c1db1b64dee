/*
 * A dialog that lists the containers.log.* files in the project's Log folder, showing creation
 * time and path. Double-clicking a row opens that file through Utils.ExecuteFile.
 */
using System;
using System.IO;
using System.Windows.Forms;

using Talnelio.Common.Branding;
using Talnelio.Common.Windows;

namespace Talnelio.Common
{
    /// <summary> Форма просмотра списка файлов журнала
    /// </summary>
    public partial class ViewLogsForm : Form
    {
        /// <summary> Конструктор - инициализируем компоненты </summary>
        public ViewLogsForm(string projectPath)
        {
            InitializeComponent();

            // Registers the factory that turns each stored string[] into a ListViewItem.
            lvLogFiles.SetCreateListViewItemDelegate(CreateListViewItem);
            //Показать список файлов containers.log.*
            String[] existingLogFiles = Directory.GetFiles(Path.Combine(projectPath, "Log"), "containers.log.*");
            for (int i = 0; i < existingLogFiles.Length; i++)
            {
                var fileName = existingLogFiles[i];
                // Each row is stored as {creation time, path}. CreateListViewItem reads the path
                // from index 1.
                lvLogFiles.AddItem(new string[] { new FileInfo(fileName).CreationTime.ToString(System.Globalization.CultureInfo.CurrentCulture), fileName });
            }
        }

        private void onDblClick(object sender, EventArgs e)
        {
            int selectedItemsCount = lvLogFiles.SelectedItems.Count;
            // With nothing selected, double-clicking does nothing.
            if (selectedItemsCount <= 0)
                return;

            string selectedFilePath = CreateListViewItem(lvLogFiles.SelectedItems[0]).Tag as string;

            if (String.IsNullOrEmpty(selectedFilePath))
                return;

            Utils.ExecuteFile(selectedFilePath, true);
        }

        /// <summary>
        /// Anything other than string[] throws TalnelioException. The Tag holds the full path taken
        /// from the second element.
        /// </summary>
        static ListViewItem CreateListViewItem(object item)
        {
            if (!(item is string[]))
                throw new TalnelioException(Res.GetString(26924));
            ListViewItem toRet = new ListViewItem((string[])item);
            FileInfo file = new FileInfo(((string[])item)[1]);
            toRet.Tag = file.FullName;
            return toRet;
        }
    }
}
