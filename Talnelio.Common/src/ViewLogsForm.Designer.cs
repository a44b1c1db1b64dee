using System;
using System.Resources;
using System.Windows.Forms;

using Talnelio.Common.Branding;

namespace Talnelio.Common
{
    public partial class ViewLogsForm : Form
    {
        #region Поля
        /// <summary>Используется при разработке</summary>
        private System.ComponentModel.IContainer components;

        private Windows.ListViewVirtualModeFiltered lvLogFiles;
        private ColumnHeader chTime;
        private ColumnHeader chPath;
        private Button bClose;

        #endregion

        #region Функции
        /// <summary>
        /// Очистить используемые ресурсы
        /// </summary>
        /// <param name="disposing">true если управляемые ресурсы должны быть удалены иначе false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Обязательный метод для поддержки конструктора - не изменяйте
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewLogsForm));
            this.lvLogFiles = new Windows.ListViewVirtualModeFiltered();
            this.chTime = new System.Windows.Forms.ColumnHeader();
            this.chPath = new System.Windows.Forms.ColumnHeader();
            this.bClose = new System.Windows.Forms.Button();
            this.SuspendLayout();

            // 
            // lvLogFiles
            // 
            this.lvLogFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lvLogFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chTime,
            this.chPath});
            this.lvLogFiles.Location = new System.Drawing.Point(12, 12);
            this.lvLogFiles.Name = "_logFileListView";
            this.lvLogFiles.Size = new System.Drawing.Size(560, 311);
            this.lvLogFiles.TabIndex = 0;
            this.lvLogFiles.UseCompatibleStateImageBehavior = false;
            this.lvLogFiles.View = System.Windows.Forms.View.Details;
            this.lvLogFiles.VirtualMode = true;
            this.lvLogFiles.Sorting = System.Windows.Forms.SortOrder.Descending;
            this.lvLogFiles.FilterText = "";
            this.lvLogFiles.FilteringDelay = 100;
            this.lvLogFiles.FullRowSelect = true;
            this.lvLogFiles.DoubleClick += new EventHandler(onDblClick);

            // 
            // chTime
            // 
            this.chTime.Text = Res.GetString(26842);
            this.chTime.Width = 95;
            // 
            // chPath
            // 
            this.chPath.Text = Res.GetString(26853);
            this.chPath.Width = 430;
            // 
            // bClose
            // 
            this.bClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.bClose.Location = new System.Drawing.Point(484, 329);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(88, 23);
            this.bClose.TabIndex = 3;
            this.bClose.Text = "OK";

            // 
            // ViewLogsForm
            //
            this.AcceptButton = this.bClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bClose;
            this.ClientSize = new System.Drawing.Size(584, 364);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.lvLogFiles);
            this.Icon = Branding.Branding.WindowsIcon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "_viewLogsForm";
            this.ShowInTaskbar = false;
            this.Text = Res.GetString(26832);
            this.ResumeLayout(false);
        }

        #endregion

        #endregion
    }
}
