/*
 * Places a PropertyMappingPanel inside a wizard step. The constructor rejects a null mapper, keeps
 * the source and target collections, builds the inner panel, subscribes to its four events and
 * only then loads the data into it. Each inner event is raised again from this panel with the same
 * arguments, so the wizard subscribes here rather than to the inner control. Mapping, SourceSet,
 * TargetSet, RefreshMapping and UpdateMissingProps all pass straight through to the inner panel.
 * IsValid always returns true and Start does nothing, so this step never holds up navigation.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common.Windows.Wizard;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.Wizards
{
  public class DeployWizardPanelPropertiesMapping : WizardPanel
  {
    /// <summary>
    /// These events mirror the inner panel's events one for one, with this panel as the sender.
    /// </summary>
    public event EventHandler<AddMissingClickedArgs> AddMissingClicked;
    public event EventHandler<AddContentTypeClickedArgs> AddContentTypeClicked;
    public event EventHandler<AddContentTypeClickedArgs> PropertysetToCTClicked;
    public event EventHandler<ValueMappingLoadedArgs> ValueMappingLoaded;

    /// <summary>
    /// Skipping the call when nobody has subscribed avoids invoking a null delegate. The three
    /// Raise methods below follow the same pattern.
    /// </summary>
    private void RaiseAddMissingClicked(AddMissingClickedArgs e)
    {
      if (AddMissingClicked != null)
      {
        this.AddMissingClicked(this, e);
      }
    }

    private void RaiseAddContentTypeClicked(AddContentTypeClickedArgs e)
    {
      if (AddContentTypeClicked != null)
      {
        this.AddContentTypeClicked(this, e);
      }
    }

    private void RaiseOnPropertysetToCTClicked(AddContentTypeClickedArgs e)
    {
      if (PropertysetToCTClicked != null)
      {
        this.PropertysetToCTClicked(this, e);
      }
    }

    private void RaiseValueMappingLoaded(ValueMappingLoadedArgs e)
    {
      if (ValueMappingLoaded != null)
      {
        this.ValueMappingLoaded(this, e);
      }
    }

    /// <summary>
    /// Creates ne instance of mapping panel.
    /// </summary>
    public DeployWizardPanelPropertiesMapping(PropertyMapping mapper,
      InfoItemCollection sourceItems,
      InfoItemCollection targetItems)
      : base()
    {
      // Only the mapper is checked here. The two item collections are passed on as given.
      if (mapper == null)
        throw new NullReferenceException("mapper");

      this._sourceItems = sourceItems;
      this._targetItems = targetItems;

      // Has to come before the subscriptions below, because propertyMappingPanel1 is created here.
      InitializeComponent();

      this.propertyMappingPanel1.AddMissingClicked += new EventHandler<AddMissingClickedArgs>(OnAddMissingClicked);
      this.propertyMappingPanel1.AddContentTypeClicked += new EventHandler<AddContentTypeClickedArgs>(OnAddContentTypeClicked);
      this.propertyMappingPanel1.PropertysetToCTClicked += new EventHandler<AddContentTypeClickedArgs>(OnPropertysetToCTClicked);
      this.propertyMappingPanel1.ValueMappingLoaded += new EventHandler<ValueMappingLoadedArgs>(OnValueMappingLoaded);
      // Runs after the handlers are attached, so any event the inner panel raises while loading is
      // already forwarded to this panel's subscribers.
      this.propertyMappingPanel1.SetData(mapper, this._sourceItems, this._targetItems);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The inner panel is disposed explicitly, and the components container only if it was
        // assigned.
        if (this.propertyMappingPanel1 != null)
        {
          this.propertyMappingPanel1.Dispose();
        }

        if (components != null)
        {
          components.Dispose();
        }
      }

      base.Dispose(disposing);
    }

    public void RefreshMapping(PropertyMapping mapper)
    {
      this.propertyMappingPanel1.RefreshMapping(mapper);
    }

    public void UpdateMissingProps()
    {
      // Checks missing properties against the source collection captured by the constructor, not a
      // new one.
      this.propertyMappingPanel1.UpdateMissingProps(this._sourceItems);
    }

    public override void Start()
    {
    }

    public override bool IsValid()
    {
      return true;
    }

    /// <summary>
    /// Gets source set.
    /// </summary>
    public InfoItemPropertySet SourceSet
    {
      get
      {
        return this.propertyMappingPanel1.SourceSet;
      }
    }

    /// <summary>
    /// Gets target set.
    /// </summary>
    public InfoItemPropertySet TargetSet
    {
      get
      {
        return this.propertyMappingPanel1.TargetSet;
      }
    }

    /// <summary>
    /// Gets or sets value of property mapping info.
    /// </summary>
    public PropertyMapping Mapping
    {
      get
      {
        return this.propertyMappingPanel1.Mapping;
      }
      set
      {
        this.propertyMappingPanel1.Mapping = value;
      }
    }

    /// <summary>
    /// Created in InitializeComponent and used by every pass-through member of this class.
    /// </summary>
    private PropertyMappingPanel propertyMappingPanel1;

    /// <summary>
    /// Fixed at construction, so UpdateMissingProps always works on these same collections.
    /// </summary>
    private readonly InfoItemCollection _sourceItems;
    private readonly InfoItemCollection _targetItems;

    /// <summary>
    /// Gets max Targrt property Order in propsets
    /// </summary>
    public int MaxTargetPropertyOrder
    {
      get
      {
        // Goes through Mapping, so Mapping and its TargetSet must be set. For orders 3, 7 and 5
        // the result is 7. For an empty set, DefaultIfEmpty supplies 0, so the result is 0.
        return this.Mapping.TargetSet.Properties.Select(p => p.Order).DefaultIfEmpty().Max();
      }
    }

    private System.ComponentModel.IContainer components;

    #region Designer generated code

    private void InitializeComponent()
    {
      this.propertyMappingPanel1 = new Talnelio.DE2.BusinessLogic.PropertyMappingPanel();
      this.SuspendLayout();
      // 
      // propertyMappingPanel1
      // 
      this.propertyMappingPanel1.BackColor = System.Drawing.SystemColors.Control;
      this.propertyMappingPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.propertyMappingPanel1.Location = new System.Drawing.Point(0, 0);
      this.propertyMappingPanel1.Mapping = null;
      this.propertyMappingPanel1.Name = "propertyMappingPanel1";
      this.propertyMappingPanel1.ShowMissingProperties = true;
      this.propertyMappingPanel1.Size = new System.Drawing.Size(597, 338);
      this.propertyMappingPanel1.TabIndex = 0;
      // 
      // DeployWizardPanelPropertiesMapping
      // 
      this.BackColor = System.Drawing.SystemColors.Control;
      this.ClientSize = new System.Drawing.Size(597, 338);
      this.Controls.Add(this.propertyMappingPanel1);
      this.Name = "DeployWizardPanelPropertiesMapping";
      this.Text = "DeployWizardPanelPropertiesMapping";
      this.ResumeLayout(false);
    }
    #endregion

    /// <summary>
    /// Replaces the inner panel as sender with this panel and keeps the arguments. The three
    /// handlers below do the same for their events.
    /// </summary>
    private void OnAddMissingClicked(object sender, AddMissingClickedArgs e)
    {
      this.RaiseAddMissingClicked(e);
    }

    private void OnAddContentTypeClicked(object sender, AddContentTypeClickedArgs e)
    {
      this.RaiseAddContentTypeClicked(e);
    }

    private void OnPropertysetToCTClicked(object sender, AddContentTypeClickedArgs e)
    {
      this.RaiseOnPropertysetToCTClicked(e);
    }

    private void OnValueMappingLoaded(object sender, ValueMappingLoadedArgs e)
    {
      this.RaiseValueMappingLoaded(e);
    }
  }
}
