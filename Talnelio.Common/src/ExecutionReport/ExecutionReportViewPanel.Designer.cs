namespace Talnelio.Common.ExecutionReport
{
    partial class ExecutionReportViewPanel
    {
        private void InitializeComponent()
        {
            this.components = new global::System.ComponentModel.Container();
            global::System.ComponentModel.ComponentResourceManager componentResourceManager = new global::System.ComponentModel.ComponentResourceManager(typeof(global::Talnelio.Common.ExecutionReport.ExecutionReportViewPanel));
            this.imageListView = new global::System.Windows.Forms.ImageList(this.components);
            this.columnHeaderMessage = new global::System.Windows.Forms.ColumnHeader();
            this.columnHeaderErrorCode = new global::System.Windows.Forms.ColumnHeader();
            this.checkBoxRemoveDetail = new global::System.Windows.Forms.CheckBox();
            this.buttonSave = new global::System.Windows.Forms.Button();
            this.tabControlView = new global::System.Windows.Forms.TabControl();
            this.tabPageView = new global::System.Windows.Forms.TabPage();
            this.textBoxExceptionTimestamp = new global::System.Windows.Forms.TextBox();
            this.textBoxType = new global::System.Windows.Forms.TextBox();
            this.labelTimestampValue = new global::System.Windows.Forms.Label();
            this.labelTypeValue = new global::System.Windows.Forms.Label();
            this.labelType = new global::System.Windows.Forms.Label();
            this.labelTimestamp = new global::System.Windows.Forms.Label();
            this.panelDetail = new global::System.Windows.Forms.Panel();
            this.textBoxErrorDetails = new global::System.Windows.Forms.TextBox();
            this.textBoxDescription = new global::System.Windows.Forms.TextBox();
            this.labelDetailsValue = new global::System.Windows.Forms.Label();
            this.labelDescriptionValue = new global::System.Windows.Forms.Label();
            this.labelDetails = new global::System.Windows.Forms.Label();
            this.labelDescription = new global::System.Windows.Forms.Label();
            this.tabPageDetail = new global::System.Windows.Forms.TabPage();
            this.textBoxDetail = new global::System.Windows.Forms.TextBox();
            this.splitContainerReport = new global::System.Windows.Forms.SplitContainer();
            this.listViewReport = new global::Talnelio.Common.Windows.ListViewVirtualModeFiltered();
            this.checkBoxWarnings = new global::System.Windows.Forms.CheckBox();
            this.listViewReport = new global::Talnelio.Common.Windows.ListViewVirtualModeFiltered();
            this.columnHeaderTixml = new global::System.Windows.Forms.ColumnHeader();
            this.columnHeaderMsg = new global::System.Windows.Forms.ColumnHeader();
            this.tabControlView.SuspendLayout();
            this.tabPageView.SuspendLayout();
            this.panelDetail.SuspendLayout();
            this.tabPageDetail.SuspendLayout();
            this.splitContainerReport.Panel1.SuspendLayout();
            this.splitContainerReport.Panel2.SuspendLayout();
            this.splitContainerReport.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageListView
            // 
            this.imageListView.ImageStream = ((global::System.Windows.Forms.ImageListStreamer)(componentResourceManager.GetObject("imageListView.ImageStream")));
            this.imageListView.TransparentColor = global::System.Drawing.Color.Fuchsia;
            this.imageListView.Images.SetKeyName(0, "");
            this.imageListView.Images.SetKeyName(1, "");
            this.imageListView.Images.SetKeyName(2, "");
            this.imageListView.Images.SetKeyName(3, "");
            this.imageListView.Images.SetKeyName(4, "");
            this.imageListView.Images.SetKeyName(5, "");
            this.imageListView.Images.SetKeyName(6, "");
            this.imageListView.Images.SetKeyName(7, "");
            // 
            // columnHeaderMessage
            // 
            this.columnHeaderMessage.Text = "Type";
            this.columnHeaderMessage.Width = 83;
            // 
            // columnHeaderErrorCode
            // 
            this.columnHeaderErrorCode.Text = "Description";
            this.columnHeaderErrorCode.Width = 356;
            // 
            // checkBoxRemoveDetail
            // 
            this.checkBoxRemoveDetail.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxRemoveDetail.AutoSize = true;
            this.checkBoxRemoveDetail.Location = new global::System.Drawing.Point(15, 353);
            this.checkBoxRemoveDetail.Name = "checkBoxRemoveDetail";
            this.checkBoxRemoveDetail.Size = new global::System.Drawing.Size(75, 17);
            this.checkBoxRemoveDetail.TabIndex = 2;
            this.checkBoxRemoveDetail.Text = "A";
            this.checkBoxRemoveDetail.CheckedChanged += new global::System.EventHandler(this.checkBoxRemoveDetail_CheckedChanged);
            // 
            // buttonSave
            // 
            this.buttonSave.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSave.FlatStyle = global::System.Windows.Forms.FlatStyle.System;
            this.buttonSave.Location = new global::System.Drawing.Point(374, 347);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new global::System.Drawing.Size(88, 23);
            this.buttonSave.TabIndex = 6;
            this.buttonSave.Text = "A";
            this.buttonSave.Click += new global::System.EventHandler(this.buttonSave_Click);
            // 
            // tabControlView
            // 
            this.tabControlView.Anchor = ((global::System.Windows.Forms.AnchorStyles)((((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom) 
            | global::System.Windows.Forms.AnchorStyles.Left) 
            | global::System.Windows.Forms.AnchorStyles.Right)));
            this.tabControlView.Controls.Add(this.tabPageView);
            this.tabControlView.Controls.Add(this.tabPageDetail);
            this.tabControlView.Location = new global::System.Drawing.Point(15, 11);
            this.tabControlView.Name = "tabControlView";
            this.tabControlView.SelectedIndex = 0;
            this.tabControlView.Size = new global::System.Drawing.Size(447, 301);
            this.tabControlView.TabIndex = 8;
            // 
            // tabPageView
            // 
            this.tabPageView.BackColor = global::System.Drawing.SystemColors.ControlLightLight;
            this.tabPageView.Controls.Add(this.textBoxExceptionTimestamp);
            this.tabPageView.Controls.Add(this.textBoxType);
            this.tabPageView.Controls.Add(this.labelTimestampValue);
            this.tabPageView.Controls.Add(this.labelTypeValue);
            this.tabPageView.Controls.Add(this.labelType);
            this.tabPageView.Controls.Add(this.labelTimestamp);
            this.tabPageView.Controls.Add(this.panelDetail);
            this.tabPageView.Location = new global::System.Drawing.Point(4, 22);
            this.tabPageView.Name = "tabPageView";
            this.tabPageView.Padding = new global::System.Windows.Forms.Padding(3);
            this.tabPageView.Size = new global::System.Drawing.Size(439, 275);
            this.tabPageView.TabIndex = 0;
            this.tabPageView.Text = "A";
            // 
            // textBoxExceptionTimestamp
            // 
            this.textBoxExceptionTimestamp.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left)));
            this.textBoxExceptionTimestamp.BackColor = global::System.Drawing.SystemColors.ControlLightLight;
            this.textBoxExceptionTimestamp.BorderStyle = global::System.Windows.Forms.BorderStyle.None;
            this.textBoxExceptionTimestamp.Location = new global::System.Drawing.Point(108, 243);
            this.textBoxExceptionTimestamp.Name = "textBoxExceptionTimestamp";
            this.textBoxExceptionTimestamp.ReadOnly = true;
            this.textBoxExceptionTimestamp.Size = new global::System.Drawing.Size(164, 13);
            this.textBoxExceptionTimestamp.TabIndex = 10;
            // 
            // textBoxType
            // 
            this.textBoxType.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left)));
            this.textBoxType.BackColor = global::System.Drawing.SystemColors.ControlLightLight;
            this.textBoxType.BorderStyle = global::System.Windows.Forms.BorderStyle.None;
            this.textBoxType.Location = new global::System.Drawing.Point(108, 218);
            this.textBoxType.Name = "textBoxType";
            this.textBoxType.ReadOnly = true;
            this.textBoxType.Size = new global::System.Drawing.Size(164, 13);
            this.textBoxType.TabIndex = 11;
            // 
            // labelTimestampValue
            // 
            this.labelTimestampValue.AutoSize = true;
            this.labelTimestampValue.Location = new global::System.Drawing.Point(101, 260);
            this.labelTimestampValue.Name = "labelTimestampValue";
            this.labelTimestampValue.Size = new global::System.Drawing.Size(0, 13);
            this.labelTimestampValue.TabIndex = 5;
            // 
            // labelTypeValue
            // 
            this.labelTypeValue.AutoSize = true;
            this.labelTypeValue.Location = new global::System.Drawing.Point(101, 234);
            this.labelTypeValue.Name = "labelTypeValue";
            this.labelTypeValue.Size = new global::System.Drawing.Size(0, 13);
            this.labelTypeValue.TabIndex = 4;
            // 
            // labelType
            // 
            this.labelType.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left)));
            this.labelType.AutoSize = true;
            this.labelType.Location = new global::System.Drawing.Point(10, 218);
            this.labelType.Name = "labelType";
            this.labelType.Size = new global::System.Drawing.Size(36, 13);
            this.labelType.TabIndex = 0;
            this.labelType.Text = "A";
            // 
            // labelTimestamp
            // 
            this.labelTimestamp.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left)));
            this.labelTimestamp.AutoSize = true;
            this.labelTimestamp.Location = new global::System.Drawing.Point(10, 243);
            this.labelTimestamp.Name = "labelTimestamp";
            this.labelTimestamp.Size = new global::System.Drawing.Size(58, 13);
            this.labelTimestamp.TabIndex = 3;
            this.labelTimestamp.Text = "A";
            // 
            // panelDetail
            // 
            this.panelDetail.Anchor = ((global::System.Windows.Forms.AnchorStyles)((((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom) 
            | global::System.Windows.Forms.AnchorStyles.Left) 
            | global::System.Windows.Forms.AnchorStyles.Right)));
            this.panelDetail.BackColor = global::System.Drawing.SystemColors.ControlLightLight;
            this.panelDetail.BorderStyle = global::System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelDetail.Controls.Add(this.textBoxErrorDetails);
            this.panelDetail.Controls.Add(this.textBoxDescription);
            this.panelDetail.Controls.Add(this.labelDetailsValue);
            this.panelDetail.Controls.Add(this.labelDescriptionValue);
            this.panelDetail.Controls.Add(this.labelDetails);
            this.panelDetail.Controls.Add(this.labelDescription);
            this.panelDetail.Location = new global::System.Drawing.Point(13, 6);
            this.panelDetail.Name = "panelDetail";
            this.panelDetail.Size = new global::System.Drawing.Size(413, 193);
            this.panelDetail.TabIndex = 0;
            // 
            // textBoxErrorDetails
            // 
            this.textBoxErrorDetails.Anchor = ((global::System.Windows.Forms.AnchorStyles)((((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom) 
            | global::System.Windows.Forms.AnchorStyles.Left) 
            | global::System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxErrorDetails.BackColor = global::System.Drawing.SystemColors.ControlLightLight;
            this.textBoxErrorDetails.BorderStyle = global::System.Windows.Forms.BorderStyle.None;
            this.textBoxErrorDetails.Location = new global::System.Drawing.Point(93, 96);
            this.textBoxErrorDetails.Multiline = true;
            this.textBoxErrorDetails.Name = "textBoxErrorDetails";
            this.textBoxErrorDetails.ReadOnly = true;
            this.textBoxErrorDetails.ScrollBars = global::System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxErrorDetails.Size = new global::System.Drawing.Size(302, 71);
            this.textBoxErrorDetails.TabIndex = 9;
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.Anchor = ((global::System.Windows.Forms.AnchorStyles)((((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom) 
            | global::System.Windows.Forms.AnchorStyles.Left) 
            | global::System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxDescription.BackColor = global::System.Drawing.SystemColors.ControlLightLight;
            this.textBoxDescription.BorderStyle = global::System.Windows.Forms.BorderStyle.None;
            this.textBoxDescription.Location = new global::System.Drawing.Point(93, 15);
            this.textBoxDescription.Multiline = true;
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.ReadOnly = true;
            this.textBoxDescription.ScrollBars = global::System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxDescription.Size = new global::System.Drawing.Size(302, 61);
            this.textBoxDescription.TabIndex = 8;
            // 
            // labelDetailsValue
            // 
            this.labelDetailsValue.AutoSize = true;
            this.labelDetailsValue.Location = new global::System.Drawing.Point(90, 96);
            this.labelDetailsValue.Name = "labelDetailsValue";
            this.labelDetailsValue.Size = new global::System.Drawing.Size(0, 13);
            this.labelDetailsValue.TabIndex = 6;
            // 
            // labelDescriptionValue
            // 
            this.labelDescriptionValue.AutoSize = true;
            this.labelDescriptionValue.Location = new global::System.Drawing.Point(90, 15);
            this.labelDescriptionValue.Name = "labelDescriptionValue";
            this.labelDescriptionValue.Size = new global::System.Drawing.Size(0, 13);
            this.labelDescriptionValue.TabIndex = 7;
            // 
            // labelDetails
            // 
            this.labelDetails.Anchor = ((global::System.Windows.Forms.AnchorStyles)((((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom) 
            | global::System.Windows.Forms.AnchorStyles.Left) 
            | global::System.Windows.Forms.AnchorStyles.Right)));
            this.labelDetails.AutoSize = true;
            this.labelDetails.Location = new global::System.Drawing.Point(3, 96);
            this.labelDetails.Name = "labelDetails";
            this.labelDetails.Size = new global::System.Drawing.Size(60, 13);
            this.labelDetails.TabIndex = 0;
            this.labelDetails.Text = "A";
            // 
            // labelDescription
            // 
            this.labelDescription.Anchor = ((global::System.Windows.Forms.AnchorStyles)((((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom) 
            | global::System.Windows.Forms.AnchorStyles.Left) 
            | global::System.Windows.Forms.AnchorStyles.Right)));
            this.labelDescription.AutoSize = true;
            this.labelDescription.Location = new global::System.Drawing.Point(3, 15);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new global::System.Drawing.Size(63, 13);
            this.labelDescription.TabIndex = 2;
            this.labelDescription.Text = "A";
            // 
            // tabPageDetail
            // 
            this.tabPageDetail.Controls.Add(this.textBoxDetail);
            this.tabPageDetail.Location = new global::System.Drawing.Point(4, 22);
            this.tabPageDetail.Name = "tabPageDetail";
            this.tabPageDetail.Padding = new global::System.Windows.Forms.Padding(3);
            this.tabPageDetail.Size = new global::System.Drawing.Size(439, 275);
            this.tabPageDetail.TabIndex = 1;
            this.tabPageDetail.Text = "A";
            this.tabPageDetail.UseVisualStyleBackColor = true;
            // 
            // textBoxDetail
            // 
            this.textBoxDetail.Anchor = ((global::System.Windows.Forms.AnchorStyles)((((global::System.Windows.Forms.AnchorStyles.Top | global::System.Windows.Forms.AnchorStyles.Bottom) 
            | global::System.Windows.Forms.AnchorStyles.Left) 
            | global::System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxDetail.BackColor = global::System.Drawing.SystemColors.ControlLightLight;
            this.textBoxDetail.Location = new global::System.Drawing.Point(11, 21);
            this.textBoxDetail.Multiline = true;
            this.textBoxDetail.Name = "textBoxDetail";
            this.textBoxDetail.ReadOnly = true;
            this.textBoxDetail.ScrollBars = global::System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxDetail.Size = new global::System.Drawing.Size(417, 232);
            this.textBoxDetail.TabIndex = 0;
            // 
            // splitContainerReport
            // 
            this.splitContainerReport.BorderStyle = global::System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitContainerReport.Dock = global::System.Windows.Forms.DockStyle.Fill;
            this.splitContainerReport.Location = new global::System.Drawing.Point(0, 0);
            this.splitContainerReport.Name = "splitContainerReport";
            this.splitContainerReport.Orientation = global::System.Windows.Forms.Orientation.Horizontal;
            this.splitContainerReport.Panel1.Controls.Add(this.checkBoxWarnings);
            this.splitContainerReport.Panel1.Controls.Add(this.checkBoxRemoveDetail);
            this.splitContainerReport.Panel1.Controls.Add(this.buttonSave);
            this.splitContainerReport.Panel1MinSize = 90;
            this.splitContainerReport.Panel2.Controls.Add(this.tabControlView);
            this.splitContainerReport.Panel2MinSize = 120;
            this.splitContainerReport.Size = new global::System.Drawing.Size(480, 712);
            this.splitContainerReport.SplitterDistance = 381;
            this.splitContainerReport.TabIndex = 9;
            // 
            // checkBoxWarnings
            // 
            this.checkBoxWarnings.Anchor = ((global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxWarnings.AutoSize = true;
            this.checkBoxWarnings.Location = new global::System.Drawing.Point(110, 353);
            this.checkBoxWarnings.Name = "checkBoxWarnings";
            this.checkBoxWarnings.Size = new global::System.Drawing.Size(93, 17);
            this.checkBoxWarnings.TabIndex = 10;
            this.checkBoxWarnings.Text = "A";
            this.checkBoxWarnings.CheckedChanged += new global::System.EventHandler(this.checkBoxWarnings_CheckedChanged);
            // 
            // listViewReport
            // 
            this.listViewReport.AllFilteredItems = ((global::System.Collections.ICollection)(componentResourceManager.GetObject("listViewReport.AllFilteredItems")));
            this.listViewReport.AllItems = ((global::System.Collections.ICollection)(componentResourceManager.GetObject("listViewReport.AllItems")));
            this.listViewReport.FilteringDelay = 100;
            this.listViewReport.FilterText = "";
            this.listViewReport.HideSelection = false;
            this.listViewReport.Location = new global::System.Drawing.Point(0, 0);
            this.listViewReport.Name = "listViewReport";
            this.listViewReport.Size = new global::System.Drawing.Size(121, 97);
            this.listViewReport.TabIndex = 0;
            this.listViewReport.UseCompatibleStateImageBehavior = false;
            // 
            // ExecutionReportViewPanel
            // 
            this.Controls.Add(this.splitContainerReport);
            this.Name = "ExecutionReportViewPanel";
            this.Size = new global::System.Drawing.Size(480, 712);
            this.Resize += new global::System.EventHandler(this.ExecutionReportViewPanel_Resize);
            this.tabControlView.ResumeLayout(false);
            this.tabPageView.ResumeLayout(false);
            this.tabPageView.PerformLayout();
            this.panelDetail.ResumeLayout(false);
            this.panelDetail.PerformLayout();
            this.tabPageDetail.ResumeLayout(false);
            this.tabPageDetail.PerformLayout();
            this.splitContainerReport.Panel1.ResumeLayout(false);
            this.splitContainerReport.Panel1.PerformLayout();
            this.splitContainerReport.Panel2.ResumeLayout(false);
            this.splitContainerReport.ResumeLayout(false);
            this.ResumeLayout(false);
            this.ReCreateListView();
        }
    }
}
