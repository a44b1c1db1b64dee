namespace Talnelio.DE2.OptionPanels
{
    partial class MemberShipProvider
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;


        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblUserName = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.grpBoxCredentials = new System.Windows.Forms.GroupBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.grpBoxCredentials.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblUserName
            // 
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new System.Drawing.Point(16, 31);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Size = new System.Drawing.Size(86, 13);
            this.lblUserName.TabIndex = 0;
            this.lblUserName.Text = "Enter Username:";
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(16, 58);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(84, 13);
            this.lblPassword.TabIndex = 1;
            this.lblPassword.Text = "Enter Password:";
            // 
            // grpBoxCredentials
            // 
            this.grpBoxCredentials.Controls.Add(this.txtPassword);
            this.grpBoxCredentials.Controls.Add(this.txtUserName);
            this.grpBoxCredentials.Controls.Add(this.lblUserName);
            this.grpBoxCredentials.Controls.Add(this.lblPassword);
            this.grpBoxCredentials.Location = new System.Drawing.Point(3, -2);
            this.grpBoxCredentials.Name = "grpBoxCredentials";
            this.grpBoxCredentials.Size = new System.Drawing.Size(284, 87);
            this.grpBoxCredentials.TabIndex = 2;
            this.grpBoxCredentials.TabStop = false;
            this.grpBoxCredentials.Text = "Please enter the credential of a FBA user.";

            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(105, 55);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(170, 20);
            this.txtPassword.TabIndex = 3;
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new System.Drawing.Point(105, 28);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(170, 20);
            this.txtUserName.TabIndex = 2;

            // 
            // MemberShipProvider
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grpBoxCredentials);
            this.Name = "MemberShipProvider";
            this.Size = new System.Drawing.Size(480, 342);
            this.grpBoxCredentials.ResumeLayout(false);
            this.grpBoxCredentials.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.GroupBox grpBoxCredentials;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
