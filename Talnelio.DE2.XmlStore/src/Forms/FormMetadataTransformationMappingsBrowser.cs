/*
 * Lets the user build a set of CSV mapping files, each turned into a string DataTable plus a
 * per-file default-value dictionary, and exposes them through two static dictionaries keyed by the
 * file path shown in the list box. Adding a file reads its header, asks FormMetadataColumnMapping
 * how the columns map, then loads the remaining lines as rows. Remove, View, Import and Export all
 * look entries up by that same path key, so the list and both dictionaries must stay in step. The
 * constructor clears both dictionaries, so opening a new browser discards earlier mappings.
 * Closing with an empty list ends with DialogResult.Cancel, while Save & Close ends with OK.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.CSV;
using Talnelio.Common.Branding;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.XmlStore.Models;

namespace Talnelio.DE2.XmlStore.Forms
{
    public partial class FormMetadataTransformationMappingsBrowser : Form
    {
        public static bool UseTransformation { get; internal set; }
        public string[] SourceProperties
        {
            get
            {
                // Each property-set name becomes a "$"-prefixed token, e.g. "Title" gives
                // "$Title"; when NameToPropertySet is null an empty array is returned instead of
                // null.
                return LoadXmlFileForm.NameToPropertySet?
                    .Select(x => string.Concat("$", x.Key))
                    .ToArray() ?? new string[0];
            }
        }

        /// <summary>
        /// Keyed by mapping-file path; the value holds one string column per CSV column and one row
        /// per data line.
        /// </summary>
        public static IDictionary<string, DataTable> TransformationData { get; } = new Dictionary<string, DataTable>();
        /// <summary>
        /// Same keys as TransformationData; every add, remove and import below changes both
        /// together, which Export relies on when it indexes this by TransformationData's keys.
        /// </summary>
        public static IDictionary<string, IDictionary<string, string>> DefaultValueMapping { get; } = new Dictionary<string, IDictionary<string, string>>();

        public FormMetadataTransformationMappingsBrowser()
        {
            InitializeComponent();

            Icon = Branding.WindowsIcon;

            // The dictionaries are static, so without clearing them a new browser would start with
            // entries that its empty list box does not show.
            TransformationData.Clear();
            DefaultValueMapping.Clear();
        }

        private void MappingFiles_SelectedValueChanged(object sender, EventArgs e)
        {
            // Remove and View act on the selected entry, so they are enabled only while one is
            // selected.
            if (lbMappingFiles.SelectedItem == null)
            {
                btnRemove.Enabled = false;
                btnView.Enabled = false;
                return;
            }

            btnRemove.Enabled = true;
            btnView.Enabled = true;
        }

        private void FormMetadataTransformationMappingsBrowser_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only an empty list prompts; with files present the form closes with whatever
            // DialogResult is already set.
            if (lbMappingFiles.Items.Count == 0)
            {
                var result = MessageBox.Show("You have not selected any files so the transformation will not be applied.\n Press 'OK' to continue without applying transformation and 'CANCEL' to continue adding mapping files",
                    "No Files Selected",
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Warning);
                // Cancel keeps the form open so more files can be added; OK closes it with
                // DialogResult.Cancel, telling the caller not to apply the transformation.
                e.Cancel = result == DialogResult.Cancel;
                if (!e.Cancel)
                    DialogResult = DialogResult.Cancel;
            }
        }

        private void AddMapping_Click(object sender, EventArgs e)
        {
            var ofd = new OpenFileDialog
            {
                RestoreDirectory = true,
                Multiselect = true,
                Filter = "CSV File (*.csv)|*.csv"
            };
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // Each chosen file is handled on its own, so each gets its own duplicate and lock
                // check and its own mapping dialog.
                foreach (var filename in ofd.FileNames)
                {
                    AddFileMapping(filename);
                }
            }
        }

        private void AddFileMapping(string filename)
        {
            // Besides the message, this guard keeps TransformationData.Add below from throwing on
            // a repeated key.
            if (lbMappingFiles.Items.Contains(filename))
            {
                MessageBox.Show("File is already added. It will not be added to the list",
                    "File already exists",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The check opens the file with FileShare.None, so it fails whenever any other handle
            // is open on it.
            if (IsFileLocked(new FileInfo(filename)))
            {
                MessageBox.Show("File is locked by another process. Please check if another app is using this file and close that app and try again",
                                        "File Locked",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Only the first line is read here, as the header that supplies column names; an empty
            // file is reported and skipped before any dialog opens.
            var headerLine = File.ReadLines(filename, Encoding.Default).FirstOrDefault();
            if (headerLine == null)
            {
                MessageBox.Show("File is empty. It will not be added to the list",
                    "Empty file",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The header's fields are the column names passed to the mapping dialog and used to
            // build the table.
            var columnNames = CsvParser.GetNextRow(headerLine);
            var table = new DataTable();

            var newMap = new FormMetadataColumnMapping(columnNames, LoadXmlFileForm.NameToPropertySet, filename);
            if (newMap.ShowDialog() == DialogResult.OK)
            {
                foreach (var column in columnNames)
                {
                    // Columns whose header starts with "$" are named by the choice made in the
                    // mapping dialog; all other columns keep their header text.
                    if (column.StartsWith("$"))
                        table.Columns.Add(newMap.SourceConditionMap[column], typeof(string));
                    else
                        table.Columns.Add(column, typeof(string));
                }
            }
            else
            {
                // Cancelling the mapping dialog adds nothing to the list or the dictionaries.
                MessageBox.Show("No mapping selected", "Invalid mappings");
                return;
            }

            foreach (var data in File.ReadLines(filename, Encoding.Default).Skip(1))
            {
                var row = CsvParser.GetNextRow(data);
                // Take trims extra fields, because adding more values than the table has columns
                // throws; a row with fewer fields leaves its remaining columns at their default
                // value.
                table.Rows.Add(row.Take(table.Columns.Count).ToArray());
            }

            // The list item, the data and the defaults are stored only after every line has
            // loaded, so an exception while parsing leaves all three unchanged.
            lbMappingFiles.Items.Add(filename);

            TransformationData.Add(filename, table);
            // The dialog's default-value map is copied into a new dictionary stored under the same
            // path key as the table.
            DefaultValueMapping.Add(filename, newMap.DefaultValueMap.ToDictionary(x => x.Key, x => x.Value));
        }

        private void Remove_Click(object sender, EventArgs e)
        {
            if (lbMappingFiles.SelectedItem == null)
                return;

            // The selected item's text is the path key, so removing by it drops the file's entries
            // from both dictionaries.
            DefaultValueMapping.Remove(lbMappingFiles.SelectedItem.ToString());
            TransformationData.Remove(lbMappingFiles.SelectedItem.ToString());
            lbMappingFiles.Items.Remove(lbMappingFiles.SelectedItem);
        }

        private void View_Click(object sender, EventArgs e)
        {
            if (lbMappingFiles.SelectedItem == null)
                return;

            var filename = lbMappingFiles.SelectedItem.ToString();
            // The stored table is copied so the marker row added below never becomes part of the
            // saved mapping data.
            var copyTable = TransformationData[filename].Copy();
            var lstFront = new List<string>();

            foreach (DataColumn column in copyTable.Columns)
            {
                var col = column.ColumnName;
                // The marker row holds "*" under each "$" column, a default value under a column
                // that has one, and an empty string otherwise.
                if (col.StartsWith("$"))
                    lstFront.Add("*");
                else
                {
                    var defaultValues = DefaultValueMapping[filename];
                    if (defaultValues.ContainsKey(col))
                    {
                        var ss = defaultValues[col];
                        // A default starting with "**" is shown with that prefix removed, and any
                        // other default is shown wrapped in "$$", e.g. "**abc" shows "abc" and
                        // "abc" shows "$$abc$$".
                        if (ss.StartsWith("**"))
                            lstFront.Add(ss.Substring(2));
                        else
                            lstFront.Add("$$" + defaultValues[col] + "$$");
                    }
                    else
                    {
                        lstFront.Add(string.Empty);
                    }
                }
            }

            copyTable.Rows.Add(lstFront.ToArray());

            var f = new FormViewMappings(copyTable, filename);
            f.ShowDialog();
        }

        private bool IsFileLocked(FileInfo file)
        {
            try
            {
                // The stream is opened only to test access and is closed at once.
                using (var stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                    stream.Close();
            }
            catch (IOException)
            {
                // Only IOException counts as locked.
                return true;
            }

            //file is not locked
            return false;
        }

		private void SaveAndClose_Click(object sender, EventArgs e)
		{
			// Setting DialogResult closes a modal form, and because the list is not empty the
			// closing prompt is skipped.
			DialogResult = DialogResult.OK;
		}
		
		private void ImportMapping_Click(object sender, EventArgs e)
		{
		    var sfd = new OpenFileDialog
		    {
		        FileName = "mapping.xml",
		        Filter = "Xml File|*.xml|All Files|*.*",
		        Title = "Import Mapping Configuration",
		        RestoreDirectory = true,
		        DefaultExt = "xml",
		        Multiselect = false,
		    };
		    if (sfd.ShowDialog() != DialogResult.OK)
			    return;

		    try
		    {
		        this.buttonImportMapping.Enabled = false;
		        // The current list and dictionaries are cleared only after the XML file has
		        // loaded, so a load failure leaves them unchanged.
		        var xmlModel = MetadataMappingXmlModel.Load(sfd.FileName);
			lbMappingFiles.Items.Clear();
			TransformationData.Clear();
			DefaultValueMapping.Clear();
			
			    foreach (var file in xmlModel.Files)
		        {
		            // Each file's Location becomes both the list item and the key into both
		            // dictionaries, matching what AddFileMapping stores.
		            lbMappingFiles.Items.Add(file.Location);

		            var table = new DataTable();
		            foreach (var column in file.Columns)
		                table.Columns.Add(column, typeof (string));
		            foreach (var row in file.Rows)
                        table.Rows.Add(row.Values);

		            TransformationData.Add(file.Location, table);
		            var dv = file.DefaultValues.ToDictionary(x => x.Key, y => y.Value);
		            DefaultValueMapping.Add(file.Location, dv);
		        }
		    }
		    catch (Exception x)
		    {
		        Log.DebugWrite("FormMetadataTransformationMappingsBrowser", x, "Failed to import mapping data");

				MessageBox.Show(x.Message, "Failed to import", MessageBoxButtons.OK, MessageBoxIcon.Error);
		    }
		    finally
            {
                // The button is enabled again whether the import succeeded or failed.
                this.buttonImportMapping.Enabled = true;
            }
		}

    
	private void Exportmapping_Click(object sender, EventArgs e)
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.FileName = "mapping.xml";
			sfd.Filter = "Xml File|*.xml|All Files|*.*";
			sfd.Title = "Export Mapping Configuration";
            sfd.OverwritePrompt = true;
			sfd.CreatePrompt = true;
            sfd.RestoreDirectory = true;
			sfd.DefaultExt = "xml";
			if (sfd.ShowDialog() != DialogResult.OK)
			    return;

		    try
		    {
		        this.buttonExportmapping.Enabled = false;
		        var xml = new MetadataMappingXmlModel
		        {
		            Files = new FileModel[TransformationData.Count]
		        };
		        // The array is sized from TransformationData.Count and filled in dictionary order
		        // through i.
		        var i = 0;
		        foreach (var dictData in TransformationData)
		        {
		            var file = new FileModel
		            {
		                Location = dictData.Key,
		                Columns = dictData.Value.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToArray(),
		                Rows = dictData.Value.Rows.Cast<DataRow>()
		                    .Select(x => new Row
		                    {
		                        Values = x.ItemArray.Select(y => y.ToString()).ToArray()
		                    })
		                    .ToArray(),
		                DefaultValues = DefaultValueMapping[dictData.Key]
		                    .Select(x => new KeyPair
		                    {
		                        Key = x.Key,
		                        Value = x.Value
		                    })
		                    .ToArray()
		            };
		            xml.Files[i++] = file;
		        }

		        // The file is written only after every FileModel is built, so an error while
		        // building writes nothing.
		        xml.Save(sfd.FileName);

		        MessageBox.Show(@"Mapping exported to " + sfd.FileName + @" successfully", "Export Complete",
		            MessageBoxButtons.OK, MessageBoxIcon.Information);
		    }
		    catch (Exception x)
		    {
		        Log.DebugWrite("FormMetadataTransformationMappingsBrowser", x, "Failed to export mapping data");

		        MessageBox.Show(x.Message, "Failed to export", MessageBoxButtons.OK, MessageBoxIcon.Error);
		    }
		    finally
		    {
		        this.buttonExportmapping.Enabled = true;
		    } 
		}
	}
}
