/*
 * Lets the user pair source properties, taken from the exporter's property sets, with target
 * properties that a service reports for one item. UpdatePanels resets the panel and starts a
 * background load. LoadProperties fetches both lists and hands them to the UI thread through
 * Invoke, where PopulateProperties fills the list boxes and LoadPropertyMap reapplies a saved
 * mapping file and then an embedded default mapping. Each list box text is also the key into
 * sourceProperties or targetProperties, and mappingItems links each list view row to its
 * PropertyPair. PropetySetPair collects the pairs per item; PropertiesLoaded fires only after a
 * successful load.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.MessageBoxes;
using Talnelio.Common.EcmExporter.Mapping;
using Talnelio.Common.ServiceClientManager;
using Talnelio.Common.Threading;
using Talnelio.Common.Windows.Wizard;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;

namespace Talnelio.Common.EcmExporterWizard
{
    public class WizardPanelPropertyMap : WizardPanel
    {
        #region  Events

        /// <summary>
        /// Raised from OnLoadingFinished, and only when the background load ended without an
        /// exception.
        /// </summary>
        public delegate void SourceAndTargetPropertyLoadedEventHandler(Object sender);
        public event SourceAndTargetPropertyLoadedEventHandler PropertiesLoaded;

        #endregion

        #region Constants
        
        private const String SvCustomPropertiesMappingDirectory =
                @"C:\ProgramData\Talnelio\Global Configuration\PropertyMappings";

        #endregion

        #region Constructors
        /// <summary>
        /// The manager must really be an ExporterWizard: OnLoadFailed casts it to that type and
        /// would throw otherwise.
        /// </summary>
        public WizardPanelPropertyMap(IEcmXmlStoreExporter exporter, WizardManager manager)
        {
            InitializeComponent();
            this.exporter = exporter;
            wizardManager = manager;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Always true, so this panel never blocks the wizard, even when no mapping has been made.
        /// </summary>
        public override bool IsValid()
        {
            return true;
        }

        public override void Start()
        {
        }

        /// <summary>
        /// Only the visible rows and the row-to-pair lookup are cleared; PropetySetPair and the
        /// target list keep their contents.
        /// </summary>
        public void ClearMapping()
        {
            mappingItems.Clear();
            mappingListView.Items.Clear();
        }

        /// <summary>
        /// Assigning a new empty list replaces any pairs built earlier for the same item. The
        /// source list box is not cleared here, so LoadProperties sees it is filled and loads
        /// source properties only the first time. Nothing is shown until the background thread
        /// calls back into PopulateProperties.
        /// </summary>
        public void UpdatePanels(SpItem spItem)
        {
            currentItem = spItem;

            ClearMapping();
            PropetySetPair[currentItem] = new List<PropertyPair>();
            targetProperties.Clear();
            targetPropertiesListBox.Items.Clear();

            // The item is passed in an object array and becomes the single argument of
            // LoadProperties on the worker thread.
            var threadHelper = new ThreadHelper(new LoadPropertiesHandler(LoadProperties), new object[] { spItem });
            threadHelper.Start();
            threadHelper.Finished += new ThreadHelper.FinishedEventHandler(OnLoadingFinished);
        }

        /// <summary>
        /// Hidden targets, Computed and Recurrence types and read-only targets are rejected. For
        /// example, a visible, writable Computed property still returns false because the type
        /// switch runs before the read-only check.
        /// </summary>
        public bool CanMapTo(SpProperty property)
        {
            if (property.IsHidden) return false;
            switch (property.PropertyType)
            {
                case SpPropertyType.Computed:
                case SpPropertyType.Recurrence:
                    return false;
            }
            return !property.IsReadOnly;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Runs on the ThreadHelper thread. properties stays null when the source list box already
        /// has entries, and PopulateProperties then leaves that box alone.
        /// </summary>
        private void LoadProperties(SpItem item)
        {
            List<Property> properties = null;

            try
            {
                var count = sourcePropertiesListBox.Items.Count;
                if (count < 1)
                {
                    // Properties that appear in several sets are kept once, by the Property type's
                    // own equality.
                    properties = exporter.GetPropertiesSets().SelectMany(set => set.Properties).Distinct().ToList();
                }
                var spProperties = O365ADServiceClient.ReadFromService(service => service.GetItemProperties(item), true);
                // Control.Invoke blocks until PopulateProperties has finished on the UI thread and
                // rethrows its exceptions here, so a failure while filling the lists also reaches
                // OnLoadFailed.
                Invoke(new PopulatePropertiesHandler(PopulateProperties), properties, spProperties);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Low, this, bi.arm(18368), ex);
                // This method normally runs off the UI thread, so the first branch is the usual
                // one; the second covers a direct call on the UI thread.
                if (InvokeRequired)
                {
                    Invoke(new System.Threading.ParameterizedThreadStart(OnLoadFailed), ex);
                }
                else
                {
                    OnLoadFailed(ex);
                }
                return;
            }

            // Set only when both fetching and populating succeeded; OnLoadingFinished reads and
            // resets it.
            loadSucceeded = true;
        }

        /// <summary>
        /// Calls itself again through Invoke when reached from another thread, so every list box
        /// change happens on the UI thread. mappingItems is emptied before saved mappings are
        /// reapplied.
        /// </summary>
        private void PopulateProperties(List<Property> properties, List<SpProperty> spProperties)
        {
            if (InvokeRequired)
            {
                Invoke(new PopulatePropertiesHandler(PopulateProperties), new object[] { properties, spProperties });
                return;
            }

            if (properties != null)
            {
                PopulatePropertyBox(properties);
            }
            PopulateSpPropertyBox(spProperties);
            mappingItems.Clear();
            LoadPropertyMap();
        }

        /// <summary>
        /// Two passes use the same node layout: first a file in a folder named after the item's
        /// GUID, then an embedded resource. In each mapping node the first child describes the
        /// source and the second the target. Keys are rebuilt exactly like FormatProperty and
        /// FormatSpProperty, so they match list box text. AddMappingPair removes each matched
        /// target from targetProperties, so a target mapped from the file is no longer found in the
        /// embedded pass.
        /// </summary>
        private void LoadPropertyMap()
        {
            try
            {
                var mappingDirectory = Path.Combine(bi.arm(18238), currentItem.GUID.ToString());
                if (Directory.Exists(mappingDirectory))
                {
                    var mappingFile = Path.Combine(mappingDirectory, bi.arm(18299));
                    if (File.Exists(mappingFile))
                    {
                        // With no resolver, external resources referenced by the file are not
                        // fetched while it loads.
                        var document = new XmlDocument { XmlResolver = null };
                        document.Load(mappingFile);
                        foreach (XmlNode mappingNode in document.SelectNodes(bi.arm(18287)))
                        {
                            // The try is per node, so a malformed node is logged and skipped while
                            // the remaining nodes are still applied.
                            try
                            {
                                var sourceNode = mappingNode.ChildNodes[0];
                                var sourceTitle = sourceNode.Attributes[bi.arm(18241)].Value;
                                var sourceId = sourceNode.Attributes[bi.arm(18253)].Value;
                                // The value is discarded; reading it only makes a node that lacks
                                // this attribute throw and be skipped.
                                _ = sourceNode.Attributes[bi.arm(17590)].Value;
                                var sourceKey = sourceTitle + bi.arm(17571) + sourceId + bi.arm(17574);
                                if (sourceProperties.ContainsKey(sourceKey))
                                {
                                    var property = sourceProperties[sourceKey];
                                    var targetNode = mappingNode.ChildNodes[1];
                                    var targetDisplayName = targetNode.Attributes[bi.arm(18241)].Value;
                                    var targetName = targetNode.Attributes[bi.arm(18253)].Value;
                                    _ = targetNode.Attributes[bi.arm(17590)].Value;
                                    var targetKey = targetDisplayName + bi.arm(17571) + targetName + bi.arm(17574);
                                    if (targetProperties.ContainsKey(targetKey))
                                    {
                                        var spProperty = targetProperties[targetKey];
                                        AddMappingPair(property, spProperty);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLine(LogLevel.Low, this, bi.arm(17572), ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Low, this, bi.arm(17546), ex);
            }

            // Embedded defaults are applied after the saved file and have their own try, so a
            // failure in either pass does not stop the other.
            try
            {
                var document = new XmlDocument();
                using (var stream = EmbeddedResourcesManager.GetStream(typeof(WizardPanelPropertyMap),
                    bi.arm(17640)))
                {
                    document.Load(stream);
                    foreach (XmlNode mappingNode in document.SelectNodes(bi.arm(18287)))
                    {
                        try
                        {
                            var sourceNode = mappingNode.ChildNodes[0];
                            var sourceTitle = sourceNode.Attributes[bi.arm(18241)].Value;
                            var sourceId = sourceNode.Attributes[bi.arm(18253)].Value;
                            _ = sourceNode.Attributes[bi.arm(17590)].Value;
                            var sourceKey = sourceTitle + bi.arm(17571) + sourceId + bi.arm(17574);
                            if (sourceProperties.ContainsKey(sourceKey))
                            {
                                var property = sourceProperties[sourceKey];
                                var targetNode = mappingNode.ChildNodes[1];
                                var targetDisplayName = targetNode.Attributes[bi.arm(18241)].Value;
                                var targetName = targetNode.Attributes[bi.arm(18253)].Value;
                                _ = targetNode.Attributes[bi.arm(17590)].Value;
                                var targetKey = targetDisplayName + bi.arm(17571) + targetName + bi.arm(17574);
                                if (targetProperties.ContainsKey(targetKey))
                                {
                                    var spProperty = targetProperties[targetKey];
                                    AddMappingPair(property, spProperty);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Low, this, bi.arm(17606), ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Low, this, bi.arm(17439), ex);
            }
        }

        /// <summary>
        /// The list box is sorted, so Add returns the sorted position; reading the item back at
        /// that index yields the stored text, which becomes the key. Dictionary.Add throws when two
        /// properties format to the same text, and that exception reaches the catch in
        /// LoadProperties.
        /// </summary>
        private void PopulatePropertyBox(List<Property> properties)
        {
            foreach (var property in properties)
            {
                var items = sourcePropertiesListBox.Items;
                var text = FormatProperty(property);
                sourceProperties.Add(items[items.Add(text)].ToString(), property);
            }
        }

        /// <summary>
        /// Only targets accepted by CanMapTo get a list entry and a key, so only they can be
        /// selected or matched by LoadPropertyMap.
        /// </summary>
        private void PopulateSpPropertyBox(List<SpProperty> spProperties)
        {
            foreach (var spProperty in spProperties)
            {
                if (!CanMapTo(spProperty))
                    continue;

                var index = targetPropertiesListBox.Items.Add(FormatSpProperty(spProperty));
                targetProperties.Add(targetPropertiesListBox.Items[index].ToString(), spProperty);
            }
        }

        /// <summary>
        /// The result is both the displayed text and the dictionary key, and it must stay identical
        /// to the key built in LoadPropertyMap.
        /// </summary>
        private static string FormatProperty(Property property)
        {
            return property.Title + bi.arm(17571) + property.Id + bi.arm(17574);
        }

        private static string FormatSpProperty(SpProperty property)
        {
            return property.DisplayName + bi.arm(17571) + property.Name + bi.arm(17574);
        }

        /// <summary>
        /// Runs when the ThreadHelper finishes. The flag is reset so the next load has to succeed
        /// again before the event fires.
        /// </summary>
        private void OnLoadingFinished(object sender)
        {
            if (!loadSucceeded) return;
            if (PropertiesLoaded != null)
            {
                PropertiesLoaded.Invoke(this);
            }
            loadSucceeded = false;
        }

        /// <summary>
        /// After showing the error, four wizard steps are disabled and the folder selection is
        /// cleared before the wizard moves on.
        /// </summary>
        private void OnLoadFailed(Object value)
        {
            var exception = value as Exception;

            MessageBoxManager.Instance.Show(FindForm(), bi.arm(17519), exception.Message);
            ((ExporterWizard)wizardManager).UpdateStepsState(ExportWizardSteps.Folders, false);
            ((ExporterWizard)wizardManager).UpdateStepsState(ExportWizardSteps.Filters, false);
            ((ExporterWizard)wizardManager).UpdateStepsState(ExportWizardSteps.DestinationFolder, false);
            ((ExporterWizard)wizardManager).UpdateStepsState(ExportWizardSteps.PropertyMapping, false);
            ((ExporterWizard)wizardManager).Parameters.FoldersToExport = null;
            wizardManager.ProceedToNextStep();
        }

        /// <summary>
        /// Mapping to an existing target needs exactly one source and one target selected;
        /// otherwise a message is shown.
        /// </summary>
        private void MapButtonClick(Object sender, EventArgs e)
        {
            if (sourcePropertiesListBox.SelectedItems.Count == 1 && targetPropertiesListBox.SelectedItem != null)
            {
                MapSelectedProperties();
                return;
            }
            MessageBox.Show(bi.arm(17472));
        }

        /// <summary>
        /// Mapping as new needs at least one selected source and no target, since each target is
        /// created from its source.
        /// </summary>
        private void MapAsNewButtonClick(Object sender, EventArgs e)
        {
            if (sourcePropertiesListBox.SelectedItems.Count > 0)
            {
                MapSelectedAsNewProperties();
                return;
            }
            MessageBox.Show(bi.arm(17472));
        }

        /// <summary>
        /// The target is looked up by its list text. AddMappingPair then removes it from the list,
        /// so during one load an existing target can belong to only one pair until that pair is
        /// removed.
        /// </summary>
        private void MapSelectedProperties()
        {
            var spProperty = targetProperties[targetPropertiesListBox.SelectedItem.ToString()];
            foreach (var selectedItem in sourcePropertiesListBox.SelectedItems)
            {
                var property = sourceProperties[selectedItem.ToString()];
                AddMappingPair(property, spProperty);
            }
            targetPropertiesListBox.SelectedItems.Clear();
        }

        /// <summary>
        /// The false flag marks a pair with an existing target. Removing the target's text from the
        /// list box and from targetProperties keeps it from being chosen twice; RemoveButtonClick
        /// puts it back.
        /// </summary>
        private void AddMappingPair(Property property, SpProperty spProperty)
        {
            var pair = new PropertyPair(property, spProperty, currentItem, false);
            var listViewItem = new ListViewItem(new[] { FormatProperty(pair.SourceProperty), FormatSpProperty(pair.TargetProperty) });
            mappingListView.Items.Add(listViewItem);
            mappingItems.Add(listViewItem, pair);
            PropetySetPair[currentItem].Add(pair);
            targetPropertiesListBox.Items.Remove(FormatSpProperty(spProperty));
            targetProperties.Remove(FormatSpProperty(spProperty));
        }

        /// <summary>
        /// Each selected source gets a new target built from its Title, Id and converted type,
        /// flagged as new. The target list is not touched because that target does not exist there.
        /// </summary>
        private void MapSelectedAsNewProperties()
        {
            foreach (var selectedItem in sourcePropertiesListBox.SelectedItems)
            {
                var property = sourceProperties[selectedItem.ToString()];
                var spProperty = new SpProperty
                {
                    DisplayName = property.Title,
                    Name = property.Id,
                    PropertyType = PropertyPair.GetSpPropertyType(property.PropertyType)
                };

                var pair = new PropertyPair(property, spProperty, currentItem, true);
                var listViewItem = new ListViewItem(new[] { FormatProperty(pair.SourceProperty), FormatSpProperty(pair.TargetProperty) });

                mappingListView.Items.Add(listViewItem);
                mappingItems.Add(listViewItem, pair);
                PropetySetPair[currentItem].Add(pair);
            }
        }

        /// <summary>
        /// Column widths follow the integer weights stored in each header's Tag. Both headers use
        /// the same Tag value, so with a client width of 600 each column gets 300. The flag skips
        /// re-entry if setting widths raises SizeChanged again.
        /// </summary>
        private void MappingListViewSizeChanged(Object sender, EventArgs e)
        {
            if (!resizingColumns)
            {
                resizingColumns = true;
                var listView = sender as ListView;
                if (listView != null)
                {
                    float total = 0;
                    for (var index = 0; index < listView.Columns.Count; index++)
                    {
                        total += Convert.ToInt32(listView.Columns[index].Tag);
                    }
                    for (var index = 0; index < listView.Columns.Count; index++)
                    {
                        var ratio = Convert.ToInt32(listView.Columns[index].Tag) / total;
                        listView.Columns[index].Width = (int)(ratio * listView.ClientRectangle.Width);
                    }
                }
            }
            resizingColumns = false;
        }

        /// <summary>
        /// Each selected row's pair is dropped from the current item's list and the row removed.
        /// </summary>
        private void RemoveButtonClick(Object sender, EventArgs e)
        {
            foreach (ListViewItem listViewItem in mappingListView.SelectedItems)
            {
                var pair = mappingItems[listViewItem];
                PropetySetPair[currentItem].Remove(pair);
                mappingListView.Items.Remove(listViewItem);

                // Only existing targets that pass CanMapTo go back into the target list. The
                // re-added text is again used as the dictionary key.
                if (!pair.IsNew && CanMapTo(pair.TargetProperty))
                {
                    var index = targetPropertiesListBox.Items.Add(FormatSpProperty(pair.TargetProperty));
                    targetProperties.Add(targetPropertiesListBox.Items[index].ToString(), pair.TargetProperty);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// The source list allows extended multi-selection for mapping as new; the target list
        /// allows only a single selection, which MapSelectedProperties reads through SelectedItem.
        /// </summary>
        private void InitializeComponent()
        {
            mainSplitContainer = new SplitContainer();
            propertiesSplitContainer = new SplitContainer();
            sourcePropertiesListBox = new ListBox();
            targetPropertiesListBox = new ListBox();
            mappingListView = new ListView();
            sourceColumnHeader = new ColumnHeader();
            targetColumnHeader = new ColumnHeader();
            mapButton = new Button();
            removeButton = new Button();
            mapAsNewButton = new Button();
            sourceLabel = new Label();
            targetLabel = new Label();
            mainSplitContainer.Panel1.SuspendLayout();
            mainSplitContainer.Panel2.SuspendLayout();
            mainSplitContainer.SuspendLayout();
            propertiesSplitContainer.Panel1.SuspendLayout();
            propertiesSplitContainer.Panel2.SuspendLayout();
            propertiesSplitContainer.SuspendLayout();
            SuspendLayout();

            mainSplitContainer.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            mainSplitContainer.Location = new Point(8, 8);
            mainSplitContainer.Name = bi.arm(17683);
            mainSplitContainer.Orientation = Orientation.Horizontal;
            mainSplitContainer.Panel1.Controls.Add(propertiesSplitContainer);
            mainSplitContainer.Panel2.Controls.Add(mappingListView);
            mainSplitContainer.Size = new Size(625, 475);
            mainSplitContainer.SplitterDistance = 301;
            mainSplitContainer.TabIndex = 8;

            propertiesSplitContainer.Dock = DockStyle.Fill;
            propertiesSplitContainer.Location = new Point(0, 0);
            propertiesSplitContainer.Name = bi.arm(17664);
            propertiesSplitContainer.Panel1.Controls.Add(sourceLabel);
            propertiesSplitContainer.Panel1.Controls.Add(sourcePropertiesListBox);
            propertiesSplitContainer.Panel2.Controls.Add(targetLabel);
            propertiesSplitContainer.Panel2.Controls.Add(targetPropertiesListBox);
            propertiesSplitContainer.Size = new Size(625, 301);
            propertiesSplitContainer.SplitterDistance = 301;
            propertiesSplitContainer.TabIndex = 2;

            sourcePropertiesListBox.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            sourcePropertiesListBox.Location = new Point(0, 18);
            sourcePropertiesListBox.Name = bi.arm(17809);
            sourcePropertiesListBox.SelectionMode = SelectionMode.MultiExtended;
            sourcePropertiesListBox.Size = new Size(301, 251);
            sourcePropertiesListBox.Sorted = true;
            sourcePropertiesListBox.TabIndex = 0;

            targetPropertiesListBox.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            targetPropertiesListBox.Location = new Point(0, 18);
            targetPropertiesListBox.Name = bi.arm(17889);
            targetPropertiesListBox.Size = new Size(320, 251);
            targetPropertiesListBox.Sorted = true;
            targetPropertiesListBox.TabIndex = 0;

            mappingListView.Columns.AddRange(new[] { sourceColumnHeader, targetColumnHeader });
            mappingListView.Dock = DockStyle.Fill;
            mappingListView.FullRowSelect = true;
            mappingListView.HideSelection = false;
            mappingListView.Location = new Point(0, 0);
            mappingListView.Name = bi.arm(17723);
            mappingListView.Size = new Size(625, 170);
            mappingListView.TabIndex = 0;
            mappingListView.UseCompatibleStateImageBehavior = false;
            mappingListView.View = View.Details;
            mappingListView.SizeChanged += new EventHandler(MappingListViewSizeChanged);

            sourceColumnHeader.Tag = bi.arm(17792);
            sourceColumnHeader.Text = bi.arm(17798);
            sourceColumnHeader.Width = 290;

            targetColumnHeader.Tag = bi.arm(17792);
            targetColumnHeader.Text = bi.arm(17904);
            targetColumnHeader.Width = 300;

            mapButton.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            mapButton.Location = new Point(640, 25);
            mapButton.Name = bi.arm(17915);
            mapButton.Size = new Size(65, 25);
            mapButton.TabIndex = 9;
            mapButton.Text = bi.arm(17737);
            mapButton.UseVisualStyleBackColor = true;
            mapButton.Click += new EventHandler(MapButtonClick);

            removeButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            removeButton.Location = new Point(640, 290);
            removeButton.Name = bi.arm(17765);
            removeButton.Size = new Size(65, 23);
            removeButton.TabIndex = 10;
            removeButton.Text = bi.arm(17801);
            removeButton.UseVisualStyleBackColor = true;
            removeButton.Click += new EventHandler(RemoveButtonClick);

            mapAsNewButton.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            mapAsNewButton.Location = new Point(640, 56);
            mapAsNewButton.Name = bi.arm(17872);
            mapAsNewButton.Size = new Size(65, 25);
            mapAsNewButton.TabIndex = 11;
            mapAsNewButton.Text = bi.arm(17857);
            mapAsNewButton.UseVisualStyleBackColor = true;
            mapAsNewButton.Click += new EventHandler(MapAsNewButtonClick);

            sourceLabel.AutoSize = true;
            sourceLabel.Location = new Point(5, 1);
            sourceLabel.Name = bi.arm(19843);
            sourceLabel.Size = new Size(91, 13);
            sourceLabel.TabIndex = 1;
            sourceLabel.Text = bi.arm(17783);

            targetLabel.AutoSize = true;
            targetLabel.Location = new Point(5, 2);
            targetLabel.Name = bi.arm(19801);
            targetLabel.Size = new Size(88, 13);
            targetLabel.TabIndex = 2;
            targetLabel.Text = bi.arm(17861);

            ClientSize = new Size(714, 483);
            Controls.Add(mapAsNewButton);
            Controls.Add(removeButton);
            Controls.Add(mapButton);
            Controls.Add(mainSplitContainer);
            Location = new Point(8, 32);
            Name = bi.arm(17750);
            mainSplitContainer.Panel1.ResumeLayout(false);
            mainSplitContainer.Panel2.ResumeLayout(false);
            mainSplitContainer.ResumeLayout(false);
            propertiesSplitContainer.Panel1.ResumeLayout(false);
            propertiesSplitContainer.Panel1.PerformLayout();
            propertiesSplitContainer.Panel2.ResumeLayout(false);
            propertiesSplitContainer.Panel2.PerformLayout();
            propertiesSplitContainer.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        #endregion

        #region Readonly and Static Fields
        private readonly IEcmXmlStoreExporter exporter;
        private readonly WizardManager wizardManager;
        /// <summary>
        /// Keyed by the source list box text; filled once per panel, since the source box is not
        /// refilled.
        /// </summary>
        private readonly Dictionary<String, Property> sourceProperties = new Dictionary<String, Property>(0);
        /// <summary>
        /// Keyed by the target list box text. It holds only mappable targets not yet used in a pair
        /// for the current load.
        /// </summary>
        private readonly Dictionary<String, SpProperty> targetProperties = new Dictionary<String, SpProperty>(0);
        /// <summary>
        /// Links each mapping row to its pair so RemoveButtonClick can find the pair from a
        /// selected row.
        /// </summary>
        private readonly Dictionary<ListViewItem, PropertyPair> mappingItems = new Dictionary<ListViewItem, PropertyPair>();
        /// <summary>
        /// Holds the pairs built for each item. UpdatePanels replaces the list for the current
        /// item, and all mapping actions add to that list.
        /// </summary>
        public Dictionary<SpItem, List<PropertyPair>> PropetySetPair = new Dictionary<SpItem, List<PropertyPair>>();

        #endregion

        #region Non-Readonly Fields

        private SplitContainer mainSplitContainer;
        private SplitContainer propertiesSplitContainer;
        private ListView mappingListView;
        private Button mapButton;
        private Button removeButton;
        private ColumnHeader sourceColumnHeader;
        private ColumnHeader targetColumnHeader;
        private ListBox sourcePropertiesListBox;
        private ListBox targetPropertiesListBox;
        private Button mapAsNewButton;
        /// <summary>
        /// Set by UpdatePanels. AddMappingPair and RemoveButtonClick index PropetySetPair by it, so
        /// it must be set before any mapping is made.
        /// </summary>
        private SpItem currentItem;
        private Boolean loadSucceeded;
        private Boolean resizingColumns;
        private Label sourceLabel;
        private Label targetLabel;
        #endregion

        #region Delegates

        /// <summary>
        /// Lets LoadProperties be handed to ThreadHelper as a delegate that takes the item.
        /// </summary>
        private delegate void LoadPropertiesHandler(SpItem item);

        /// <summary>
        /// Used with Invoke to run PopulateProperties on the UI thread with both property lists.
        /// </summary>
        private delegate void PopulatePropertiesHandler(List<Property> properties, List<SpProperty> spProperties);

        #endregion
    }
}
