/*
 * Modal dialog that shows a message label above either read-only multi-line text or a table in a
 * list view, with Save As writing whichever is visible to a text file. The constructor sets owner,
 * title and label, then resizes the label to fit its text and moves the text box down so its
 * bottom edge stays put. Setting TextMessage shows the text box and hides the table, and setting
 * ListViewItems does the reverse. Whichever setter runs last decides what appears and what Save As
 * writes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

using Talnelio.Common.MessageBoxes;

namespace Talnelio.Common
{
	public class RemarkTextSaveAsForm : Form
	{
		private System.Windows.Forms.Label labelMessage;
		private System.Windows.Forms.TextBox textBox;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button saveAsButton;
		private System.Windows.Forms.ListView listViewResults;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			this.labelMessage = new System.Windows.Forms.Label();
			this.textBox = new System.Windows.Forms.TextBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.saveAsButton = new System.Windows.Forms.Button();
			this.listViewResults = new System.Windows.Forms.ListView();
			this.SuspendLayout();
			// 
			// labelMessage
			// 
			this.labelMessage.Location = new System.Drawing.Point(8, 8);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(280, 80);
			this.labelMessage.TabIndex = 0;
			this.labelMessage.Text = "labelMessage";
			// 
			// textBox
			// 
			this.textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox.Location = new System.Drawing.Point(16, 96);
			this.textBox.Multiline = true;
			this.textBox.Name = "textBox";
			this.textBox.ReadOnly = true;
			this.textBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBox.Size = new System.Drawing.Size(272, 144);
			this.textBox.TabIndex = 1;
			this.textBox.Text = "";
			this.textBox.WordWrap = false;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(24, 256);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "OK";
			// 
			// saveAsButton
			// 
			this.saveAsButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.saveAsButton.Location = new System.Drawing.Point(192, 256);
			this.saveAsButton.Name = "saveAsButton";
			this.saveAsButton.TabIndex = 3;
			this.saveAsButton.Text = "Save As";
			this.saveAsButton.Click += new System.EventHandler(this.saveAs_Click);
			// 
			// listViewResults
			// 
			this.listViewResults.Location = new System.Drawing.Point(8, 80);
			this.listViewResults.Name = "listViewResults";
			this.listViewResults.Size = new System.Drawing.Size(264, 168);
			this.listViewResults.TabIndex = 8;
			this.listViewResults.View = System.Windows.Forms.View.Details;
			// 
			// RemarkTextSaveAsForm
			// 
			this.ClientSize = new System.Drawing.Size(294, 288);
			this.Controls.Add(this.textBox);
			this.Controls.Add(this.listViewResults);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.saveAsButton);
			this.Controls.Add(this.labelMessage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RemarkTextSaveAsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Remarks";
			this.AcceptButton = this.cancelButton;
			this.CancelButton = this.cancelButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ResumeLayout(false);

		}

		public RemarkTextSaveAsForm() : this(null, null, null, null)
		{
		}
		public RemarkTextSaveAsForm(Form parent, string title, string labelMessage, string textMessage)
		{
			// Owner is assigned before InitializeComponent so CenterParent can centre on it.
			if (parent != null)
			{
				var o = parent;
				StartPosition = FormStartPosition.CenterParent;
				this.Owner = o;
			}

			InitializeComponent();
			if (title != null)
				this.Text = title;
			if (labelMessage != null)
				this.LabelMessage = labelMessage;
			int last;
			// Measures the text wrapped at the label's fixed width to get the height it needs.
			using (Graphics g = this.labelMessage.CreateGraphics())
			{
				SizeF labelSizeF = g.MeasureString(labelMessage, this.labelMessage.Font, this.labelMessage.Width);
				last = (int)labelSizeF.Height;
			}
			this.labelMessage.Height = last + 5;


			// Keeps the text box bottom fixed: with a measured height of 26 the label becomes 31,
			// the top becomes 8+31+5=44, and the height becomes 240-44=196.
			last = textBox.Bottom;
			textBox.Top = this.labelMessage.Top + this.labelMessage.Height + 5;
			textBox.Height = last - textBox.Top;

			if (textMessage != null)
			{
				TextMessage = textMessage;
			}


		}

		private void saveAs_Click(object sender, System.EventArgs e)
		{
			using (SaveFileDialog sfd = new SaveFileDialog())
			{
				sfd.Filter = "Text File (*.txt)|*.txt";
				if (sfd.ShowDialog(this) != DialogResult.OK)
					return;
				try
				{
					using (StreamWriter writer = new StreamWriter(sfd.FileName))
					{
						// Visible text is written verbatim; otherwise one header line of column
						// titles is written, then one line per row, with cells separated by tabs.
						if (textBox.Visible)
						{
							writer.Write(textBox.Text);
						}
						else
						{
							bool firstElement = true;
							foreach (ColumnHeader col in listViewResults.Columns)
							{
								if (firstElement == false)
									writer.Write('\t');
								firstElement = false;
								writer.Write(col.Text);
							}

							writer.WriteLine("");

							foreach (ListViewItem item in listViewResults.Items)
							{
								firstElement = true;
								foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
								{
									if (firstElement == false)
										writer.Write('\t');
									firstElement = false;
									writer.Write(subItem.Text);
								}

								writer.WriteLine("");
							}
						}
					}

				}
				catch (Exception ex)
				{
					// Any failure while creating or writing the file is reported in a message box
					// carrying the exception message.
					MessageBoxManager.Instance.Show(this, "Failed to open save to file '{0}'.", new object[] { ex.Message });
				}
			}
		}

		public string LabelMessage
		{
			get { return labelMessage.Text; }
			set { labelMessage.Text = value; }
		}

		public string TextMessage
		{
			get
			{
				return textBox.Text;
			}
			set
			{
				listViewResults.Visible = false;
				textBox.Text = value.Replace(Environment.NewLine, "@#$").Replace("@#$", Environment.NewLine);
				// Puts the caret at the start with no text highlighted.
				textBox.Select(0, 0);
				textBox.Visible = true;
			}
		}

		public string[] ListViewItems
		{
			// The first string is the header, split on the separator into columns 100 pixels wide.
			// Each later string is split into at most that many cells, so with 2 columns "x,y,z"
			// becomes "x" and "y,z". An empty array leaves an empty, visible list.
			set
			{
				bool newLine = true;
				int numCols = 0;
				listViewResults.Visible = true;
				textBox.Visible = false;
				listViewResults.Items.Clear();
				listViewResults.Columns.Clear();
				for (int i = 0; i < value.Length; i++)
				{
					string currLine = value[i];
					if (newLine) //this is column Line
					{
						string[] splits = currLine.Split(StringSplits.ZeroChar);
						for (int j = 0; j < splits.Length; j++)
						{
							string innerString = splits[j];
							listViewResults.Columns.Add(innerString, 100, HorizontalAlignment.Left);
							numCols++;
						}
						newLine = false;
						continue;
					}

					ListViewItem lvi = new ListViewItem(currLine.Split(StringSplits.ZeroChar, numCols));
					listViewResults.Items.Add(lvi);
				}
			}
		}


	}
}
