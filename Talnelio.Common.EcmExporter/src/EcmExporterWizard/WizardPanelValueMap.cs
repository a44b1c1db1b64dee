using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using HtmlAgilityPack;
using Talnelio.Common;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Mapping;
using Talnelio.Common.EcmExporterWizard;
using Talnelio.Common.ServiceClientManager;
using Talnelio.Common.Threading;
using Talnelio.Common.Windows;
using Talnelio.Common.Windows.Wizard;
using Talnelio.O365ActiveDirectory.ServiceAndDataContract;
using Log = Talnelio.Common.Log;

namespace Talnelio.Common.EcmExporterWizard
{
    /// <summary>
    /// Represents the ecm exporter value mapping wizard panel
    /// </summary>
    public partial class WizardPanelValueMap : WizardPanel
    {
        #region Public Delegates

        /// <summary>
        /// Represents a source and target properties loaded event handler
        /// </summary>
        public delegate void SourceAndTargetPropertyLoadedEventHandler(object state);

        #endregion Public Delegates

        #region Private Delegates

        /// <summary>
        /// Represents the method that loads the source and target properties
        /// </summary>
        private delegate void LoadSourceAndTargetPropertiesThreadStart(Property sourceProperty, SpProperty targetProperty);

        /// <summary>
        /// Represents the method that loads the source and target properties choices
        /// </summary>
        private delegate void LoadSourceAndTargetPropertyChoicesThreadStart(ArrayList sourceChoices, List<string> targetChoices);

        #endregion Private Delegates

        #region Public Events

        /// <summary>
        /// Occurs when source property and target property were loaded successfully
        /// </summary>
        public event SourceAndTargetPropertyLoadedEventHandler PropertiesLoaded;

        #endregion Public Events

        #region Private Fields

        /// <summary>
        /// Currently selected item
        /// </summary>
        private string _currentSelectedItem;

        /// <summary>
        /// Indicates that the event was caused by properties load event
        /// </summary>
        private bool _eventCausedByPropertiesLoad = false;

        /// <summary>
        /// Indicates that the controls sizes are being changed
        /// </summary>
        private bool _eventCausedBySizeChange = false;

        /// <summary>
        /// Sp item
        /// </summary>
        private SpItem _spItem;

        /// <summary>
        /// Mapping configuration path
        /// </summary>
        private const string _mappingConfigurationsBasePath = @"C:\ProgramData\Talnelio\Global Configuration";

        /// <summary>
        /// Holds the ecm exporter manager instance
        /// </summary>
        private readonly IEcmXmlStoreExporter _exporter = default;

        /// <summary>
        /// Dictionary that contains location source values and mapping the locations names dictionary<LocationName, DisplayValue>
        /// </summary>
        private readonly Dictionary<string, string> _mappingLocationsDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Dictionary that contains property source values and mapping the property names dictionary<InternalName, DisplayValue>
        /// </summary>
        private readonly Dictionary<string, string> _mappingPropertyDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Dictionary that contains all the pair values of all the mapped values
        /// </summary>
        private readonly Dictionary<ListViewItem, ValuePair> _mappingValuePairs = new Dictionary<ListViewItem, ValuePair>();

        /// <summary>
        /// Mapping value pair list dictionary<ItemName, DictionaryList<ValuePair>>
        /// </summary>
        public Dictionary<string, List<ValuePair>> ValuePair = new Dictionary<string, List<ValuePair>>();

        /// <summary>
        /// Instance of the wizard manager
        /// </summary>
        private readonly WizardManager _wizardManager = default;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardPanelValueMap"/> class
        /// </summary>
        /// <param name="exporter">Ecm exporter instance</param>
        /// <param name="manager">Wizard manager for ecm exporter wizard</param>
        public WizardPanelValueMap(IEcmXmlStoreExporter exporter, WizardManager manager)
        {
            InitializeComponent();
            _exporter = exporter;
            _wizardManager = manager;
        }

        #endregion Public Constructors

        #region Override Methodes

        /// <summary>
        /// Returns a value indicating this panel is valid for next traversal
        /// </summary>
        /// <returns></returns>
        public override bool IsValid()
        {
            // This panel never blocks moving to the next step.
            return true;
        }

        /// <summary>
        /// Starts this wizard panel operations
        /// </summary>
        public override void Start()
        {
        }

        #endregion Override Methodes

        #region Public Methods

        /// <summary>
        /// Clears the current mapping frame
        /// </summary>
        public void ClearMapping()
        {
            _mappingValuePairs.Clear();
            lstMappedItems.Items.Clear();
        }

        /// <summary>
        /// Updates the panels with the new previews
        /// </summary>
        /// <param name="spItem"></param>
        /// <param name="sourceProperty"></param>
        /// <param name="targetProperty"></param>
        public void UpdatePanels(SpItem spItem, Property sourceProperty, SpProperty targetProperty)
        {
            // The item is kept for the configuration path and for the item name stored in each
            // pair.
            _spItem = spItem;
            _currentSelectedItem = spItem.Name
                + "_" + targetProperty.Name;
            // This replaces any earlier pair list for this item and target. Only pairs reloaded
            // from the configuration file or added afterwards survive.
            ValuePair[_currentSelectedItem] = new List<ValuePair>();
            lstProperty.Items.Clear();
            lstAvProperty.Items.Clear();
            _mappingLocationsDictionary.Clear();
            _mappingPropertyDictionary.Clear();
            ClearMapping();
            // The properties are loaded on a worker thread. Finished raises PropertiesLoaded only
            // if that load succeeded.
            var threadHelper = new ThreadHelper(new LoadSourceAndTargetPropertiesThreadStart(LoadSourceAndTargetProperties), sourceProperty,
                targetProperty);
            threadHelper.Start();
            threadHelper.Finished += threadHelper_Finished;
        }

        #endregion Public Methods

        private void btnMap_Click(object sender, EventArgs e)
        {
            // Although the source list allows several selections, a pair is made only when exactly
            // one source and one target are selected.
            if (lstProperty.SelectedItems.Count == 1 && lstAvProperty.SelectedItem != null)
                AddMapValues();
            else
                MessageBox.Show("Please select one item from each box.");
        }

        /// <summary>
        /// This runs on the worker thread. All list and control work is marshalled to the UI
        /// thread.
        /// </summary>
        private void LoadSourceAndTargetProperties(Property sourceProperty, SpProperty targetProperty)
        {
            try
            {
                // Exceptions thrown by the UI-thread work surface here through Invoke. Examples
                // are a duplicate choice, which makes a dictionary Add throw, or null target
                // choices. Either one sends the wizard to the error path.
                this.Invoke(new LoadSourceAndTargetPropertyChoicesThreadStart(LoadSourceAndTargetPropertyChoices), sourceProperty.Choices, targetProperty.Choices);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Low, this, "Failed to load Source or Target Properties", ex);
                // On the worker thread, InvokeRequired is true, so the dialog and the step changes
                // run on the UI thread.
                if (InvokeRequired)
                {
                    this.Invoke(new ParameterizedThreadStart(HandleErrorWithDialog), ex);
                }
                else
                {
                    HandleErrorWithDialog(ex);
                }
                return;
            }
            // This is set only when loading did not throw. Finished reads it to decide whether to
            // raise PropertiesLoaded.
            _eventCausedByPropertiesLoad = true;
        }

        /// <summary>
        /// Loads the source and target properties choices
        /// </summary>
        /// <param name="sourceChoices"></param>
        /// <param name="targetChoices"></param>
        private void LoadSourceAndTargetPropertyChoices(ArrayList sourceChoices, List<string> targetChoices)
        {
            // This method may be reached from either thread. It re-enters itself on the UI thread
            // before touching the lists.
            if (InvokeRequired)
            {
                Invoke(new LoadSourceAndTargetPropertyChoicesThreadStart(LoadSourceAndTargetPropertyChoices), sourceChoices, targetChoices);
                return;
            }
            // Null source choices leave the source list empty. Target choices are required.
            if (sourceChoices != null)
                LoadSourcePropertyChoices(sourceChoices);
            LoadTargetPropertyChoices(targetChoices);
            // Row lookups are cleared before reloading, so pairs from a previous item do not
            // remain.
            _mappingValuePairs.Clear();
            LoadMappingConfiguration();
        }

        /// <summary>
        /// Loads the mapping configuration
        /// </summary>
        private void LoadMappingConfiguration()
        {
            try
            {
                var spItemPath = Path.Combine(_mappingConfigurationsBasePath, _spItem.GUID.ToString());
                if (Directory.Exists(spItemPath))
                {
                    // The file path is base\GUID\ItemName_TargetName.configuration. For an item
                    // "Docs" with target "Status", that is ...\Global
                    // Configuration\<GUID>\Docs_Status.configuration.
                    var itemName = Path.Combine(spItemPath, _currentSelectedItem + ".configuration");
                    if (File.Exists(itemName))
                    {
                        var doc = new XmlDocument();
                        // The resolver is cleared so that loading the file never fetches external
                        // DTDs or entities. Only the file named below is read.
                        doc.XmlResolver = null;
                        doc.Load(itemName);
                        // The expected shape is <MappingItem><Mappings><value key="..."
                        // data="..."/>. A value lacking either attribute throws, and the inner
                        // catch skips only that entry. The outer catch leaves whatever pairs were
                        // stored before the failure, so a missing directory or a malformed file
                        // yields a partial or empty mapping with no message.
                        foreach (XmlNode values in doc.SelectNodes("/MappingItem/Mappings/value"))
                        {
                            try
                            {
                                var getKey = values.Attributes["key"].Value;
                                var getData = values.Attributes["data"].Value;
                                // A stored data value that is no longer among the target choices
                                // is still added as a pair. Its removal from the available list
                                // then has no effect.
                                StoreMapValues(getKey, getData);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads the source property choices
        /// </summary>
        /// <param name="sourceChoices"></param>
        private void LoadSourcePropertyChoices(ArrayList sourceChoices)
        {
            foreach (string location in sourceChoices)
            {
                int index = lstProperty.Items.Add(location);
                // The lookup key is the text the list box shows for the added entry. Because the
                // list is sorted, the returned index must be used to read it back.
                _mappingLocationsDictionary.Add(lstProperty.Items[index].ToString(), location);
            }
        }

        /// <summary>
        /// Loads the target property choices
        /// </summary>
        /// <param name="targetChoices"></param>
        private void LoadTargetPropertyChoices(List<string> targetChoices)
        {
            foreach (string choices in targetChoices)
            {
                int index = lstAvProperty.Items.Add(choices);
                _mappingPropertyDictionary.Add(lstAvProperty.Items[index].ToString(), choices);
            }
        }

        /// <summary>
        /// Thread finished event handler
        /// </summary>
        /// <param name="state">Thread helper instance</param>
        private void threadHelper_Finished(object state)
        {
            // The flag is reset after use, so a later failed load does not raise the event on the
            // strength of an earlier success.
            if (_eventCausedByPropertiesLoad == true)
            {
                if (PropertiesLoaded != null)
                {
                    PropertiesLoaded(this);
                }
                _eventCausedByPropertiesLoad = false;
            }
        }

        /// <summary>
        /// Returns a value indicating whether the property can be mapped
        /// </summary>
        /// <param name="property">The property that the mapping property will map to</param>
        /// <returns></returns>
        public bool CanMapTo(SpProperty property)
        {
            // Hidden, Blob, Note and read-only properties cannot be targets of a value mapping.
            if (property.IsHidden)
                return false;

            if (property.PropertyType == SpPropertyType.Blob)
                return false;

            if (property.PropertyType == SpPropertyType.Note)
                return false;

            return !property.IsReadOnly;
        }

        /// <summary>
        /// Handles exception with dialog
        /// </summary>
        /// <param name="state">Exception instance</param>
        private void HandleErrorWithDialog(object state)
        {
            Exception ex = state as Exception;
            // A load failure shows the error, disables the Folders, Filters, Mapping and Progress
            // steps, and clears the folders to export. It then moves on instead of leaving the
            // user on this step.
            MessageBoxes.MessageBoxManager.Instance.Show(FindForm(), "ecmexporter.failed_to_load_or_verify_input", ex.Message);
            ((ExporterWizard)_wizardManager).UpdateStepsState(ExportWizardSteps.Folders, false);
            ((ExporterWizard)_wizardManager).UpdateStepsState(ExportWizardSteps.Filters, false);
            ((ExporterWizard)_wizardManager).UpdateStepsState(ExportWizardSteps.Mapping, false);
            ((ExporterWizard)_wizardManager).UpdateStepsState(ExportWizardSteps.Progress, false);
            ((ExporterWizard)_wizardManager).Parameters.FoldersToExport = null;
            _wizardManager.ProceedToNextStep();
        }

        private void AddMapValues()
        {
            string targetvalue = _mappingPropertyDictionary[lstAvProperty.SelectedItem.ToString()];
            
            foreach (var selectedSource in lstProperty.SelectedItems)
            {
                string sourceValue = _mappingLocationsDictionary[selectedSource.ToString()];
                StoreMapValues(sourceValue, targetvalue);
            }
            // The target selection is cleared so that the next Map needs a new target choice.
            lstAvProperty.SelectedItems.Clear();
        }

        private void StoreMapValues(String locValue, String propValue)
        {
            ListViewItem listViewItem;
            var valuePair = new ValuePair(locValue, propValue, _spItem.Name);
            listViewItem = new ListViewItem(new string[] { valuePair.SourceValue, valuePair.TargetValue });
            lstMappedItems.Items.Add(listViewItem);
            // Pairs are keyed by the ListViewItem instance, so unmapping must look them up with
            // the same row object that was added here.
            _mappingValuePairs.Add(listViewItem, valuePair);
            ValuePair[_currentSelectedItem].Add(valuePair);
            // Once a target choice is paired, it leaves the available list and its lookup. Each
            // target value can therefore be used by at most one pair, while a source value may be
            // paired repeatedly. Unmapping puts the target choice back.
            lstAvProperty.Items.Remove(propValue);
            _mappingPropertyDictionary.Remove(propValue);
        }

        private void lstMappedItems_SizeChanged(object sender, EventArgs e)
        {
            if (!_eventCausedBySizeChange)
            {
                // Setting the column widths can raise SizeChanged again. The flag stops that
                // nested call from recomputing the widths.
                _eventCausedBySizeChange = true;
                var listView = sender as ListView;
                if (listView != null)
                {
                    float totalColumnWidth = 0;
                    for (int i = 0; i <= listView.Columns.Count - 1; i++)
                    {
                        totalColumnWidth += Convert.ToInt32(listView.Columns[i].Tag);
                    }
                    for (int i = 0; i <= listView.Columns.Count - 1; i++)
                    {
                        // Each column's Tag holds its relative weight. With both Tags at "50" and
                        // a client width of 600, each column gets 50/100 × 600 = 300.
                        float colPercentage = Convert.ToInt32(listView.Columns[i].Tag) / totalColumnWidth;
                        listView.Columns[i].Width = (int)(colPercentage * listView.ClientRectangle.Width);
                    }
                }
            }
            _eventCausedBySizeChange = false;
        }

        private void btnUnMap_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem itemToRemove in lstMappedItems.SelectedItems)
            {
                ValuePair valuePair = _mappingValuePairs[itemToRemove];

                ValuePair[_currentSelectedItem].Remove(valuePair);
                lstMappedItems.Items.Remove(itemToRemove);
                // The target value returns to the available list and its lookup, so it can be
                // paired again.
                int index = lstAvProperty.Items.Add(valuePair.TargetValue);
                _mappingPropertyDictionary.Add(lstAvProperty.Items[index].ToString(), valuePair.TargetValue);
            }
        }
    }
}
