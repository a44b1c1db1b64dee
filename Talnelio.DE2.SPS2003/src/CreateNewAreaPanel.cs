using System;
using System.Drawing;
using System.Windows.Forms;

using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;

namespace Talnelio.DE2.SPS2003
{
	/// <summary>
	/// Title, description and portal template of a new area, the area counterpart of
	/// CreateNewSitePanel; the templates offered are the portal site templates of the parent
	/// area's store.
	/// </summary>
	public class CreateNewAreaPanel : Panel
	{
		private readonly Label labelTitle;
		private readonly Label labelDescription;
		private readonly Label labelTemplate;
		private readonly TextBox textBoxTitle;
		private readonly TextBox textBoxDescription;
		private readonly ComboBox comboBoxTemplate;
		private readonly CompositeInfoItem _parentArea;
		private bool _updating;

		public event EventHandler Modified;

		public CreateNewAreaPanel(CompositeInfoItem parentArea)
		{
			_parentArea = parentArea;
			Size = new Size(415, 130);

			labelTitle = new Label { Text = "&Title:", Location = new Point(8, 11), Size = new Size(90, 16) };
			textBoxTitle = new TextBox { Location = new Point(104, 8), Size = new Size(300, 20) };
			labelDescription = new Label { Text = "&Description:", Location = new Point(8, 39), Size = new Size(90, 16) };
			textBoxDescription = new TextBox { Location = new Point(104, 36), Size = new Size(300, 50), Multiline = true };
			labelTemplate = new Label { Text = "Te&mplate:", Location = new Point(8, 97), Size = new Size(90, 16) };
			comboBoxTemplate = new ComboBox { Location = new Point(104, 94), Size = new Size(300, 21), DropDownStyle = ComboBoxStyle.DropDownList };

			textBoxTitle.TextChanged += OnControlChanged;
			textBoxDescription.TextChanged += OnControlChanged;
			comboBoxTemplate.SelectedIndexChanged += OnControlChanged;
			Controls.AddRange(new Control[] { labelTitle, textBoxTitle, labelDescription, textBoxDescription, labelTemplate, comboBoxTemplate });

			_updating = true;
			SPS2003InfoStore store = parentArea == null ? null : parentArea.InfoStore as SPS2003InfoStore;
			if (store != null)
			{
				foreach (SPS2003SiteTemplate template in store.PortalSiteTemplates)
				{
					comboBoxTemplate.Items.Add(template);
				}
			}
			if (comboBoxTemplate.Items.Count > 0)
			{
				comboBoxTemplate.SelectedIndex = 0;
			}
			_updating = false;
		}

		public string Title
		{
			get { return textBoxTitle.Text; }
			set { textBoxTitle.Text = value; }
		}

		public string Description
		{
			get { return textBoxDescription.Text; }
			set { textBoxDescription.Text = value; }
		}

		/// <summary>
		/// Only a template of the list can be selected; any other value leaves the selection.
		/// </summary>
		public SPS2003SiteTemplate Template
		{
			get { return (SPS2003SiteTemplate)comboBoxTemplate.SelectedItem; }
			set
			{
				if (value == null || !comboBoxTemplate.Items.Contains(value))
				{
					return;
				}
				comboBoxTemplate.SelectedItem = value;
			}
		}

		public bool IsTitleTextBoxEnabled
		{
			get { return textBoxTitle.Enabled; }
		}

		/// <summary>
		/// The first missing value wins: title, then template.
		/// </summary>
		public ErrorAtControl GetErrorMessageForParams(CompositeInfoItem target, string title, string template)
		{
			if (string.IsNullOrEmpty(title) || title.Trim().Length == 0)
			{
				return new ErrorAtControl("Title not specified", textBoxTitle);
			}
			if (string.IsNullOrEmpty(template))
			{
				return new ErrorAtControl("Template not specified", comboBoxTemplate);
			}
			return ErrorAtControl.Empty;
		}

		private void OnControlChanged(object sender, EventArgs e)
		{
			if (!_updating && Modified != null)
			{
				Modified(this, EventArgs.Empty);
			}
		}
	}
}
