using System;
using System.IO;
using System.Windows.Forms;
using Talnelio.Common.Branding;

namespace Talnelio.DE2.XmlStore.Forms
{
    /// <summary>
    /// Picks the export specification file an automatic export runs with: the specification files
    /// of the project's folder are listed, and any other file can be browsed to.
    /// </summary>
    public class LoadSpecificationFileForm : Form
    {
        private readonly IWin32Window _owner;
        private readonly string _defaultDirectory;
        private readonly ListBox _files = new ListBox { Dock = DockStyle.Fill };

        public LoadSpecificationFileForm(IWin32Window owner, string defaultDirectory)
        {
            _owner = owner;
            _defaultDirectory = defaultDirectory;
            Text = Branding.ProductName + " - Specification file";
            Width = 500;
            Height = 350;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK" };
            var browse = new Button { Text = "Browse..." };
            ok.Click += (s, e) => Accept(_files.SelectedItem as string);
            browse.Click += Browse;
            _files.DoubleClick += (s, e) => Accept(_files.SelectedItem as string);
            buttons.Controls.AddRange(new Control[] { cancel, ok, browse });
            CancelButton = cancel;

            Controls.Add(_files);
            Controls.Add(buttons);

            if (Directory.Exists(defaultDirectory))
                _files.Items.AddRange(Directory.GetFiles(defaultDirectory, "*.xml"));
            if (_files.Items.Count > 0)
                _files.SelectedIndex = 0;
        }

        /// <summary>
        /// The chosen specification file.
        /// </summary>
        public string SpecificationFilePath { get; private set; }

        public new DialogResult ShowDialog()
        {
            return ShowDialog(_owner);
        }

        private void Browse(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = "Specification files (*.xml)|*.xml|All files (*.*)|*.*" })
            {
                if (Directory.Exists(_defaultDirectory))
                    dialog.InitialDirectory = _defaultDirectory;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    Accept(dialog.FileName);
            }
        }

        private void Accept(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;
            SpecificationFilePath = path;
            DialogResult = DialogResult.OK;
        }
    }
}
