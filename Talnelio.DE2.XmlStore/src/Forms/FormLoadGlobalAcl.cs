using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Branding;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.EcmExporter.Mapping;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.XmlStore.Forms
{
    /// <summary>
    /// Global ACL mapping: the source's users, groups and roles (read from the global ACL file the
    /// source exporter writes) are paired with the target's, and the pairs are saved where the
    /// exporter wizard's security map reads them (Mappings\EntitiesMapping.xml, RolesMapping.xml).
    /// </summary>
    public class FormLoadGlobalAcl : Form
    {
        private readonly InfoStoreVisualManager _manager;
        private readonly ListView _sourceEntities = NewList("Source users and groups");
        private readonly ListView _targetEntities = NewList("Target users and groups");
        private readonly ListView _sourceRoles = NewList("Source roles");
        private readonly ListView _targetRoles = NewList("Target roles");
        private readonly ListView _mapped = NewList("Source");
        private readonly TextBox _targetUrl = new TextBox { Width = 300 };
        private readonly EntityMapping _entityMapping = new EntityMapping();
        private readonly RoleMapping _roleMapping = new RoleMapping();

        public FormLoadGlobalAcl(InfoStoreVisualManager manager)
        {
            _manager = manager;
            Text = Branding.ProductName + " - Global ACL";
            Width = 900;
            Height = 600;
            _mapped.Columns.Add("Target", 300);

            var lists = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3 };
            lists.Controls.Add(_sourceEntities, 0, 0);
            lists.Controls.Add(_targetEntities, 1, 0);
            lists.Controls.Add(_sourceRoles, 0, 1);
            lists.Controls.Add(_targetRoles, 1, 1);
            lists.Controls.Add(_mapped, 0, 2);
            lists.SetColumnSpan(_mapped, 2);
            for (int i = 0; i < 3; i++)
                lists.RowStyles.Add(new RowStyle(SizeType.Percent, 33));
            lists.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            lists.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 64 };
            buttons.Controls.Add(NewButton("Export source ACL", ExportSourceAcl));
            buttons.Controls.Add(NewButton("Load target file...", LoadTargetFromFile));
            buttons.Controls.Add(_targetUrl);
            buttons.Controls.Add(NewButton("Load target site", LoadTargetFromService));
            buttons.Controls.Add(NewButton("Map", MapSelected));
            buttons.Controls.Add(NewButton("Save", SaveMappings));
            buttons.Controls.Add(NewButton("Close", (s, e) => Close()));

            Controls.Add(lists);
            Controls.Add(buttons);

            LoadSource();
            Fill(_targetRoles, GlobalAclExtension.GetTargetRoles());
        }

        private static ListView NewList(string title)
        {
            var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
            list.Columns.Add(title, 300);
            return list;
        }

        private static Button NewButton(string text, EventHandler onClick)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += onClick;
            return button;
        }

        private static void Fill(ListView list, IEnumerable<ListViewItem> items)
        {
            list.Items.Clear();
            list.Items.AddRange(items.ToArray());
        }

        private void LoadSource()
        {
            var aclFile = GlobalAclExtension.GetGlobalAclExportPath(_manager);
            Fill(_sourceEntities, GlobalAclExtension.GetSourceUserAndGroups(aclFile));
            Fill(_sourceRoles, GlobalAclExtension.GetSourceRoles(aclFile));
        }

        private void ExportSourceAcl(object sender, EventArgs e)
        {
            var exporter = (_manager.GetSourceInfoStore() as XmlInfoStore)?.GetExporter();
            var securityExporter = exporter as ISecurityExporter;
            if (securityExporter == null)
            {
                MessageBox.Show(this, "The source exporter cannot export a global ACL.", Branding.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            try
            {
                securityExporter.ExportGlobalAcl(GlobalAclExtension.GetGlobalAclExportPath(_manager));
            }
            finally
            {
                exporter.Close();
            }
            LoadSource();
        }

        private async void LoadTargetFromFile(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                Fill(_targetEntities, await GlobalAclExtension.GetTargetUserAndGroupsFromXml(dialog.FileName));
            }
        }

        private async void LoadTargetFromService(object sender, EventArgs e)
        {
            try
            {
                Fill(_targetEntities, await GlobalAclExtension.GetTargetUserAndGroupsFromService(_targetUrl.Text));
            }
            catch (Exception exception)
            {
                Log.DebugWrite("FormLoadGlobalAcl", exception, "Failed to read the target users and groups");
                MessageBox.Show(this, exception.Message, Branding.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void MapSelected(object sender, EventArgs e)
        {
            // A selected pair of users/groups and a selected pair of roles are each mapped.
            if (_sourceEntities.SelectedItems.Count == 1 && _targetEntities.SelectedItems.Count == 1)
                AddPair(_entityMapping.Pair, _sourceEntities.SelectedItems[0].Text, _targetEntities.SelectedItems[0].Text);
            if (_sourceRoles.SelectedItems.Count == 1 && _targetRoles.SelectedItems.Count == 1)
                AddPair(_roleMapping.Pair, _sourceRoles.SelectedItems[0].Text, _targetRoles.SelectedItems[0].Text);
        }

        private void AddPair(List<MappingPair> pairs, string source, string target)
        {
            pairs.Add(new MappingPair { Source = source, Target = target });
            _mapped.Items.Add(new ListViewItem(new[] { source, target }));
        }

        private void SaveMappings(object sender, EventArgs e)
        {
            var folder = Path.Combine("C:\\", "Mappings");
            Directory.CreateDirectory(folder);
            _entityMapping.Save(Path.Combine(folder, "EntitiesMapping.xml"));
            _roleMapping.Save(Path.Combine(folder, "RolesMapping.xml"));
        }
    }
}
