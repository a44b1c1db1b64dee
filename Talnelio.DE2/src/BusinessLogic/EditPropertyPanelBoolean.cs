using System;
using System.ComponentModel;
using System.Windows.Forms;
using Talnelio.Common;

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// Panel for BIT / BOOL properties (actually empty at the moment)
    /// </summary>
    public class EditPropertyPanelBoolean : EditPropertyPanel
    {
        public EditPropertyPanelBoolean(InfoStore infoStore, PropertyType propertyType, InfoItemProperty property)
			: base(infoStore, propertyType, property)
        {
            _property = property;
            _infoStore = infoStore;

            InitializeComponent();

            UpdateDisplay();

        }

        /// <summary>
        /// Always valid.
        /// </summary>
        /// <returns>True</returns>
        public override bool IsValid()
        {
            // The panel has no fields of its own, so there is nothing to reject.
            return true;
        }

        /// <summary>
        /// Valid when the default value can be converted to a boolean.
        /// </summary>
        /// <returns>True if the value converts to a boolean</returns>
        public override bool DefaultValueIsValid(string currentDefaultValue, out string fixedDefaultValue)
        {
			// The default value is never rewritten. It is only accepted or rejected.
			fixedDefaultValue = currentDefaultValue;
            try
            {
                // The value is valid only if conversion to bool neither throws nor returns null.
                object convertValue = Utils.Convert(currentDefaultValue, typeof(bool));
                return convertValue != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The panel has no controls to fill.
        /// </summary>
        public override void UpdateDisplay()
        {

        }
        
        /// <summary>
        /// The panel writes no extra data to the property.
        /// </summary>
        public override void UpdateProperty(InfoItemProperty property)
        {

        }

    	/// <summary>
		/// Clean up any resources being used.
		/// </summary>
        /// <param name="disposing">True to dispose managed resources</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		#region # Designer generated


		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// EditPropertyPanelBoolean
			// 
			this.Name = "EditPropertyPanelBoolean";
			this.ResumeLayout(false);
			this.PerformLayout();

		}


		#endregion // # Designer generated

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
    }
}
