/*
 * Adds shell autocomplete to a text box. Flags set through the constructor or the property are
 * applied once the handle exists, and setter changes made later are applied at once. When no flags
 * were supplied, nothing is applied and the default flag value goes unused.
 */
namespace Talnelio.Common.Windows
{
    using System;
    using System.Windows.Forms;

    using Talnelio.Common.Interop.WinApi;

    using df = dotfuscator.df;

    public class AutoCompleteTextBox : TextBox
    {
        public AutoCompleteTextBox()
        : base()
        {
        }

        public AutoCompleteTextBox(SHAutoCompleteFlags autoCompleteFlags)
            : this()
        {
            this.autoCompleteFlags = autoCompleteFlags;
            this.usesCustomAutoCompleteFlags = true;
        }

        /// <summary>
        /// This value is applied only after the constructor or setter has set
        /// usesCustomAutoCompleteFlags.
        /// </summary>
        private SHAutoCompleteFlags autoCompleteFlags = SHAutoCompleteFlags.SHACF_FILESYS_ONLY;

        public SHAutoCompleteFlags AutoCompleteFlags
        {
            get
            {
                return this.autoCompleteFlags;
            }
            set
            {
                this.autoCompleteFlags = value;
                this.usesCustomAutoCompleteFlags = true;

                if (this.handleIsCreated == true)
                    this.UpdateAutoComplete();
            }
        }

        private bool usesCustomAutoCompleteFlags;

        private bool handleIsCreated;

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // In the designer, handleIsCreated stays false, so neither this path nor the setter
            // touches the shell.
            if (this.DesignMode == false)
            {
                this.handleIsCreated = true;

                if (this.usesCustomAutoCompleteFlags == true)
                    this.UpdateAutoComplete();
            }
        }

        private void UpdateAutoComplete()
        {
            // A text box handle is itself the edit control, so it goes directly to SHAutoComplete,
            // with no child lookup as in the combo box.
            ShlwApiDll.SHAutoComplete(this.Handle, this.autoCompleteFlags);
        }
    }
}
