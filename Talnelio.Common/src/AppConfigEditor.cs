/*
 * A Windows Forms dialog that shows application settings in property grids, with one tab for each
 * view name. On construction it reads Service.Configuration.xml from the executable's folder. For
 * each setting element it builds an AppSetting and a PropertySpec, then adds the spec to the
 * PropertyBag for that tab, creating the tab, grid and bag the first time a view name appears. The
 * grids hold no values: each bag's GetValue and SetValue events look up the AppSetting by its
 * spec, so every read or edit goes straight to AppSetting.Value. Reset writes every default and
 * refreshes the grids, and closing reloads the appSettings section.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common.Windows.PropertyGrid;

#endregion

namespace Talnelio.Common
{
    public class AppConfigEditor : Form
    {
        /// <summary>
        /// Keyed by the lowercased view name, so "Email" and "email" share one tab, whose caption
        /// is the spelling seen first.
        /// </summary>
        private readonly Dictionary<string, PropertyBag> _propertyBags =
            new Dictionary<string, PropertyBag>();

        /// <summary>
        /// Each setting element yields a new spec object, so two elements with the same name still
        /// get separate entries here.
        /// </summary>
        private readonly Dictionary<PropertySpec, AppSetting> _properties =
            new Dictionary<PropertySpec, AppSetting>();

        /// <summary>
        /// Kept so that Reset can refresh every grid and Dispose can release them.
        /// </summary>
        private readonly List<System.Windows.Forms.PropertyGrid> _propertyGrids =
            new List<System.Windows.Forms.PropertyGrid>();

        private IContainer components;
        private TabControl tabControl1;
        private Button buttonOK;
        private Button buttonReset;

        public AppConfigEditor()
        {
            InitializeComponent();
            // LoadConfig adds tabs to tabControl1, so it must run after InitializeComponent has
            // created it.
            LoadConfig();
        }

        private void ConfigurationEditor_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Drops the cached appSettings so that later reads in this process see the values
            // written through the grids.
            ConfigurationManager.RefreshSection("appSettings");
        }

        //gets the propertygrid page for this setting category or creates
        //one if it doesn't yet exist. The Propertygrid will be bound
        //to the PropertyBag
        private PropertyBag GetPropertyBag(string category)
        {
            if (_propertyBags.ContainsKey(category.ToLower()))
                return _propertyBags[category.ToLower()];

            var tabPage = new TabPage(category);
            var propertyBag = new PropertyBag();
            System.Windows.Forms.PropertyGrid propertyGrid = new System.Windows.Forms.PropertyGrid
            {
                Dock = DockStyle.Fill,
                ToolbarVisible = false,
                SelectedObject = propertyBag
            };

            _propertyGrids.Add(propertyGrid);

            tabPage.Controls.Add(propertyGrid);
            // The handlers are attached before the bag is returned, so the grid never reads a
            // property without going through OnGetValue.
            propertyBag.GetValue += OnGetValue;
            propertyBag.SetValue += OnSetValue;

            _propertyBags.Add(category.ToLower(), propertyBag);
            tabControl1.TabPages.Add(tabPage);

            return propertyBag;
        }

        //reads the settings description file and creates the appropriate
        //Property specs to be used in the property grid.
        private void LoadConfig()
        {
            _properties.Clear();
            XmlDocument appConfig = new XmlDocument();
            appConfig.Load(Path.Combine(Utils.GetExeFilePath(), "Service.Configuration.xml"));
            // The "//setting" path matches setting elements at any depth, not only children of the
            // root.
            XmlNodeList nodes = appConfig.SelectNodes("//setting");
            if (nodes == null)
                return;

            foreach (XmlNode node in nodes)
            {
                if (node.Attributes == null)
                    continue;

                String name = node.Attributes["name"].Value;
                String mainCategory = XmlUtils.GetNodeAttrStr(node, "viewname", "Uncategorized");
                var category = XmlUtils.GetNodeAttrStr(node, "category", "General");
                var description = XmlUtils.GetNodeAttrStr(node, "description", name);
                var defaultValue = XmlUtils.GetNodeAttrStr(node, "default", null);
                // Unknown names fall back to string; for example, "integer" gives int? and "text"
                // gives string.
                var type = GetType(node.Attributes["type"].Value);
                var setting = new AppSetting(name, type)
                {
                    Description = description,
                    MainCategory = mainCategory,
                    SubCategory = category,
                    DefaultValue = defaultValue
                };

                var prop = new PropertySpec(setting.Name, setting.Type)
                {
                    Category = setting.SubCategory,
                    Description = setting.Description,
                    DefaultValue = defaultValue
                };

                // The spec must be registered here before it reaches a bag, because OnGetValue and
                // OnSetValue index this map without checking.
                _properties.Add(prop, setting);
                // The view name chooses the tab, while the spec's Category groups rows inside that
                // tab's grid.
                GetPropertyBag(mainCategory).Properties.Add(prop);
            }
        }

        //The app.config file for .NET 2.0 doesn't specify the type
        //of the value stored in the config file. So this is used
        //to convert a string type to actual .NET type.
        //To support more than standard string, int32, and bool types,
        //an additional option must be supplied to signify the type in the
        //app.config file.
        private static Type GetType(string sTypeName)
        {
            // The third argument makes every comparison ignore case, so "Integer" and "INTEGER"
            // both map to int?.
            if (String.Compare(sTypeName, "integer", true) == 0)
                return typeof(int?);
            if (String.Compare(sTypeName, "numbers", true) == 0)
                return typeof(double?);
            if (String.Compare(sTypeName, "boolean", true) == 0)
                return typeof(bool);
            return typeof(string);
        }

        private void OnSetValue(object sender, PropertySpecEventArgs e)
        {
            // The indexer throws KeyNotFoundException for a spec that LoadConfig did not register.
            AppSetting setting = _properties[e.Property];
            setting.Value = e.Value;
        }

        private void OnGetValue(object sender, PropertySpecEventArgs e)
        {
            AppSetting setting = _properties[e.Property];
            e.Value = setting.Value;
        }

        /// <summary>
        /// Each ResetToDefault call writes to the config file straight away, so resets are not
        /// undone by closing the dialog.
        /// </summary>
        private void OnDefaultButtonClick(object sender, EventArgs e)
        {
            // reset all appsettings to their respective defaults
            foreach (KeyValuePair<PropertySpec, AppSetting> kvp in _properties)
                kvp.Value.ResetToDefault();

            // refresh the property grid 
            foreach (System.Windows.Forms.PropertyGrid pg in _propertyGrids)
                pg.Refresh();
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///    Required method for Designer support - do not modify
        ///    the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            tabControl1 = new TabControl();
            buttonOK = new Button();
            buttonReset = new Button();
            SuspendLayout();
            // 
            // tabControl1
            // 
            tabControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tabControl1.Location = new System.Drawing.Point(12, 12);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new System.Drawing.Size(413, 429);
            tabControl1.TabIndex = 1;
            // 
            // buttonOK
            // 
            buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Location = new System.Drawing.Point(350, 447);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(75, 23);
            buttonOK.TabIndex = 2;
            buttonOK.Text = "&OK";
            buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonReset
            // 
            buttonReset.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonReset.Location = new System.Drawing.Point(12, 447);
            buttonReset.Name = "buttonReset";
            buttonReset.Size = new System.Drawing.Size(75, 23);
            buttonReset.TabIndex = 3;
            buttonReset.Text = "&Reset";
            buttonReset.UseVisualStyleBackColor = true;
            buttonReset.Click += OnDefaultButtonClick;
            // 
            // ConfigurationEditor
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonOK;
            ClientSize = new System.Drawing.Size(437, 482);
            Controls.Add(buttonReset);
            Controls.Add(buttonOK);
            Controls.Add(tabControl1);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            KeyPreview = true;
            Name = "ConfigurationEditor";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "Talnelio Deployer " + Branding.Branding.ProductVersion + " Configuration";
            FormClosing += ConfigurationEditor_FormClosing;
            ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The grids are also children of the tab pages; they are disposed here and then
                // dropped from the list.
                foreach (System.Windows.Forms.PropertyGrid p in _propertyGrids)
                    p.Dispose();

                _propertyGrids.Clear();

                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
