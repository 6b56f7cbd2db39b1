/*
 * Collects a name and a licence key, saves both, and has the key checked before the dialog can
 * close with OK. The name box starts filled from HardwareIdentifiers.GetRegisteredUser. The OK
 * handler writes the trimmed entries, calls AppStartup.UpdateRegistrationUi and then reads
 * AppStartup.isRegistered. Cancel or Escape closes the dialog without writing anything.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CalendarExport;

namespace Backups
{
    /// <summary>
    /// Takes the registered name and the licence key and stores them where
    /// AppStartup.UpdateRegistrationUi reads them; that method alone decides whether the key is
    /// valid.
    /// </summary>
    class RegisterForm : Form
    {
        private IContainer components = null;
        private Label lblName;
        internal TextBox txtName;
        private Label lblLicense;
        internal TextBox txtLicense;
        /// <summary>
        /// Unlike btnCancel, it has no DialogResult of its own, so only btnOK_Click can close the
        /// form with OK.
        /// </summary>
        internal Button btnOK;
        private Button btnCancel;

        public RegisterForm()
        {
            InitializeComponent();

            txtName.Text = HardwareIdentifiers.GetRegisteredUser();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The names are written as they are; ReadValue reverses the names it is given, which
            // is why UpdateRegistrationUi asks for "resu" and "esnecil".
            RegistryValueStore registry = new RegistryValueStore(Application.ProductName);
            // Trim drops leading and trailing spaces and line breaks, which the multiline key box
            // lets the user type, but it keeps any inside the text.
            registry.WriteValue("user", txtName.Text.Trim());
            registry.WriteValue("license", txtLicense.Text.Trim());

            // Runs only after both writes, so it checks the new values; if it fails, they stay
            // written.
            AppStartup.UpdateRegistrationUi();

            if (!AppStartup.isRegistered)
            {
                MessageBox.Show(this,
                    "The licence key was not accepted. Please check that the name and the key are exactly as they were sent to you.",
                    "Register", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Leaves DialogResult unset, so the form stays open and the user can correct the
                // entries.
                return;
            }

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblName = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.lblLicense = new System.Windows.Forms.Label();
            this.txtLicense = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(12, 15);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(38, 13);
            this.lblName.TabIndex = 0;
            this.lblName.Text = "&Name:";
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(90, 12);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(330, 20);
            this.txtName.TabIndex = 1;
            // 
            // lblLicense
            // 
            this.lblLicense.AutoSize = true;
            this.lblLicense.Location = new System.Drawing.Point(12, 44);
            this.lblLicense.Name = "lblLicense";
            this.lblLicense.Size = new System.Drawing.Size(68, 13);
            this.lblLicense.TabIndex = 2;
            this.lblLicense.Text = "&Licence key:";
            // 
            // txtLicense
            // 
            this.txtLicense.AcceptsReturn = true;
            this.txtLicense.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 8.25F);
            this.txtLicense.Location = new System.Drawing.Point(90, 41);
            this.txtLicense.Multiline = true;
            this.txtLicense.Name = "txtLicense";
            this.txtLicense.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLicense.Size = new System.Drawing.Size(330, 150);
            this.txtLicense.TabIndex = 3;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(264, 203);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(345, 203);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // RegisterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(432, 238);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.txtLicense);
            this.Controls.Add(this.lblLicense);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RegisterForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Register";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
