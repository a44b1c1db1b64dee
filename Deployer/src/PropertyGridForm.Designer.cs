using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using Talnelio.Common.Branding;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.GUI;

namespace Talnelio.DE2
{
    public class PropertyGridForm : Form
    {
        // Utilizato per le operazioni di Progettazione guidate
        private IContainer components;

        private System.Windows.Forms.Timer _timer;

        private readonly InfoItemPropertyGrid _propertyGrid;
        private BusinessLogic.InfoStoreVisualManager _visualManager;

        public PropertyGridForm()
        {
            this.InitializeComponent();
            _propertyGrid = new InfoItemPropertyGrid();
            // assign propertygridview to form
            this.Controls.Add(_propertyGrid.PropertyGrid);
            _propertyGrid.PropertyGrid.Dock = DockStyle.Fill;
        }
        public new Form Owner
        {
            get { return base.Owner; }
            set
            {
                if (this.Owner != null)
                {
                    ((IInfoStoreVisualContainer)this.Owner).ItemSelectionChanged -= OnItemSelectionChanged;
                }
                base.Owner = value;
                ((IInfoStoreVisualContainer)value).ItemSelectionChanged += OnItemSelectionChanged;
            }
        }

        /// <summary>
        /// Pulire le risorse in uso.
        /// </summary>
        /// <param name="disposing">ha valore true se le risorse gestite devono essere eliminate, false in caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Informazioni generate da Progettazione Windows Form

        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ResourceManager resources = new System.Resources.ResourceManager(typeof(PropertyGridForm));
            this._timer = new System.Windows.Forms.Timer(this.components);
            // 
            // _timer
            // 
            this._timer.Enabled = true;
            this._timer.Interval = 200;
            this._timer.Tick += new System.EventHandler(this._timer_Tick);
            // 
            // PropertyGridForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(344, 224);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = Branding.WindowsIcon;
            this.KeyPreview = true;
            this.Name = "PropertyGridForm";
            this.ShowInTaskbar = false;
            this.Text = "Properties";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.PropertyGridForm_Closing);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.PropertyGridForm_KeyPress);
            this.Load += new System.EventHandler(this.PropertyGridForm_Load);

        }


        private void PropertyGridForm_Closing(object sender, CancelEventArgs e)
        {
            _timer.Stop();

            Hide();

            if (_visualManager != null && _visualManager.VisualContainer != null && _visualManager.VisualContainer.CurrentForm != null)
            {
                _visualManager.VisualContainer.CurrentForm.Focus();
            }
            if (!_propertyGrid.RefreshFlag) // Resetta questo flag
            {
                _propertyGrid.RefreshFlag = true;
            }

            FormClosingEventArgs closingArgs = e as FormClosingEventArgs;
            e.Cancel = closingArgs == null || (closingArgs.CloseReason != CloseReason.FormOwnerClosing && closingArgs.CloseReason != CloseReason.ApplicationExitCall && closingArgs.CloseReason != CloseReason.WindowsShutDown && closingArgs.CloseReason != CloseReason.TaskManagerClosing);
        }

        /// <summary>
        /// Restore the Property Grid window to its once state.
        /// </summary>
        public void Restore()
        {
            _timer.Start();

            Show();
            if (_visualManager != null)
            {
                _propertyGrid.ShowItems(_visualManager, _visualManager.SelectedItems);
            }
        }

        private void OnItemSelectionChanged(object sender, BusinessLogic.InfoItemsEventArgs e)
        {
            _visualManager = (BusinessLogic.InfoStoreVisualManager)sender;
            if (_visualManager != null && this.Visible == true && _visualManager.SelectedItems != null)
            {
                _propertyGrid.ShowItems(_visualManager, _visualManager.SelectedItems);
            }
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            if (_visualManager != null && _visualManager.SelectedItems != null)
            {
                _propertyGrid.ShowItems(_visualManager, _visualManager.SelectedItems);
            }
        }

        private void PropertyGridForm_Load(object sender, EventArgs e)
        {
            _timer.Start();
        }

        private void PropertyGridForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (sender == this && e.KeyChar == (char)Keys.Escape)//27 is escape key
            {
                _timer.Stop();
                this.Hide();
            }
        }

        #endregion
    }
}
