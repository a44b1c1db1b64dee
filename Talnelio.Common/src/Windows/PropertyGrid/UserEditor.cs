/*
 * Supplies a modal property-grid editor that lets the user pick one person or several from a given
 * list through PeopleSearchForm. The constructor captures the candidate list, the current value
 * normalized to a string array, and the multi-select flag. EditValue opens the form through the
 * grid's editor service and turns the selection back into a value: a deduplicated string array
 * when multi-select is on, otherwise a single string.
 */
namespace Talnelio.Common.Windows.PropertyGrid
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using System.Security.Permissions;

    public class UserEditor : UITypeEditor
    {
        readonly IEnumerable<string> people;
        readonly string[] existingValue;
        readonly bool allowMultiSelect;

        public UserEditor() : this(null, null, false)
        {
        }

        public UserEditor(string[] people, object existingValue, bool allowMultiSelect)
        {
            this.people = people;
            this.allowMultiSelect = allowMultiSelect;
            // A single string becomes a one-item array and a string array is kept as given, while
            // any other value, including null, leaves existingValue null.
            if (existingValue is string)
            {
                this.existingValue = new[] {existingValue.ToString()};
            }
            else if (existingValue is string[])
            {
                this.existingValue = (string[]) existingValue;
            }
        }

        /// <summary>
        /// Determines which style this editor uses.
        /// </summary>
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Edits the specified object's value using the editor style
        /// indicated by the GetEditStyle method.
        /// </summary>
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var windowsFormsEditorService = provider.GetService(
                typeof (IWindowsFormsEditorService)) as
                IWindowsFormsEditorService;

            // Without the editor service the incoming value is returned unchanged.
            if (windowsFormsEditorService != null)
            {
                using (var peopleSearchForm = new PeopleSearchForm(people, existingValue, allowMultiSelect))
                {
                    DialogResult dialogResult = windowsFormsEditorService.ShowDialog(peopleSearchForm);

                    // Cancel or any other dialog result returns the original value untouched.
                    if (dialogResult == DialogResult.OK)
                    {
                        List<string> values = peopleSearchForm.Value;
                        if (values != null && values.Count > 0)
                        {
                            if (allowMultiSelect)
                            {
                                var result = new List<string>();
                                // Duplicates are dropped while keeping first-seen order, so a
                                // selection of a, b, a gives {a, b}.
                                foreach (string str in values)
                                {
                                    if (!result.Contains(str))
                                    {
                                        result.Add(str);
                                    }
                                }
                                value = result.ToArray();
                            }
                            else
                            {
                                // Only the first selected name is kept when multi-select is off.
                                value = peopleSearchForm.Value[0];
                            }
                        }
                        else if (allowMultiSelect)
                        {
                            // An empty selection clears the value: an empty array in multi-select
                            // mode, null otherwise.
                            value = Collection.EmptyArray<string>.Instance;
                        }
                        else
                        {
                            value = null;
                        }
                    }
                }
            }

            return value;
        }
    }
}
