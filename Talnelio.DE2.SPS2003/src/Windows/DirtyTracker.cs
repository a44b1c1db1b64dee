using System;
using System.Windows.Forms;

namespace Talnelio.Common.Windows.WinFormDirtyTracker
{
	/// <summary>
	/// Tells whether the user changed any input control of a form or panel since the last
	/// MarkAsClean: it listens to the value-change events of every text box, check box, radio
	/// button, combo box, list box, numeric box and date picker in the given controls and in
	/// their children.
	/// </summary>
	public class DirtyTracker
	{
		private bool _isDirty;

		public DirtyTracker(Control.ControlCollection controls)
		{
			Track(controls);
		}

		public bool IsDirty
		{
			get { return _isDirty; }
		}

		public void MarkAsClean()
		{
			_isDirty = false;
		}

		private void Track(Control.ControlCollection controls)
		{
			foreach (Control control in controls)
			{
				if (control is TextBoxBase)
					control.TextChanged += OnChanged;
				else if (control is CheckBox)
					((CheckBox)control).CheckedChanged += OnChanged;
				else if (control is RadioButton)
					((RadioButton)control).CheckedChanged += OnChanged;
				else if (control is ComboBox)
				{
					((ComboBox)control).SelectedIndexChanged += OnChanged;
					control.TextChanged += OnChanged;
				}
				else if (control is CheckedListBox)
					((CheckedListBox)control).ItemCheck += OnChanged;
				else if (control is ListBox)
					((ListBox)control).SelectedIndexChanged += OnChanged;
				else if (control is NumericUpDown)
					((NumericUpDown)control).ValueChanged += OnChanged;
				else if (control is DateTimePicker)
					((DateTimePicker)control).ValueChanged += OnChanged;

				if (control.HasChildren)
					Track(control.Controls);
			}
		}

		private void OnChanged(object sender, EventArgs e)
		{
			_isDirty = true;
		}
	}
}
