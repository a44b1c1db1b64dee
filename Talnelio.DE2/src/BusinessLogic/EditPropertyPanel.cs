using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System;

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// Base for type-specific option panels; every hook here accepts everything or does nothing, so
    /// a type with no special options can use this class directly.
    /// </summary>
    public class EditPropertyPanel : UserControl
    {
        private Container components;
        private bool _isChoiceProperty;
        private bool _isOutcomeChoiceProperty;

        protected bool _allowMultipleValues;
        protected InfoItemProperty _property;
        protected InfoStore _infoStore;

        /// <summary>
        /// Leaves the designer setup and fields to the derived class.
        /// </summary>
        protected EditPropertyPanel()
            : base()
        {
        }

        public EditPropertyPanel(InfoStore infoStore, PropertyType propertyType, InfoItemProperty property)
            : base()
        {
            InitializeComponent();
            _infoStore = infoStore;
            _property = property;
            // Choice, Multiple Choice and Outcome Choice count as choice types; Outcome Choice
            // also sets the outcome flag. The form overwrites both flags after creating the panel.
            if (
                (propertyType == PropertyType.Choice)
                || (propertyType == PropertyType.MultipleChoice)
                || (propertyType == PropertyType.OutcomeChoice)
            )
            {
                _isChoiceProperty = true;
                if (propertyType == PropertyType.OutcomeChoice)
                {
                    _isOutcomeChoiceProperty = true;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public event EventHandler PanelChanged;
        /// <summary>
        /// Derived panels call this after any edit so the form revalidates and may rewrite its
        /// default value.
        /// </summary>
        protected void RaisePanelChanged()
        {
            if (PanelChanged != null)
            {
                PanelChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called by the form to ensure that the current state of the form is valid, that there is nothing 
        /// that is invalid either on the form, or which is being warned about
        /// </summary>
        public virtual bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Called by the form to determine if the current default value entered is valid and doesn't require
        /// changing
        /// </summary>
        /// <param name="currentDefaultValue">The default value to evaluate</param>
        /// <param name="fixedDefaultValue">A fixed version of the default value, or null if none available</param>
        public virtual bool DefaultValueIsValid(string currentDefaultValue, out string fixedDefaultValue)
        {
            fixedDefaultValue = currentDefaultValue;
            return true;
        }

        public virtual void UpdateDisplay()
        {

        }

        public virtual void ReplacePropertyType()
        {
        }

        public virtual void UpdateProperty(InfoItemProperty property)
        {
        }

        public virtual bool AllowMultipleValues
        {
            get
            {
                return _allowMultipleValues;
            }
            set
            {
                _allowMultipleValues = value;
            }
        }

        public bool IsChoiceProperty
        {
            get
            {
                return _isChoiceProperty;
            }
            // Setting the flag refreshes the panel at once, unlike IsOutcomeChoiceProperty, so the
            // form sets the outcome flag after this one.
            set
            {
                _isChoiceProperty = value;
                UpdateDisplay();
            }
        }

        public bool IsOutcomeChoiceProperty
        {
            get
            {
                return _isOutcomeChoiceProperty;
            }
            set
            {
                _isOutcomeChoiceProperty = value;
            }
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            //
            // EditPropertyPanel
            //
            Name = "EditPropertyPanel";
            Size = new System.Drawing.Size(300, 300);
            ResumeLayout(false);
        }
        #endregion
    }
}
