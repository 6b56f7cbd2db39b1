/*
 * Shows one contact at a time, chosen from a drop-down list built from AppStartup.contacts.
 * Choosing a contact fills the left box with its profile fields, then refills the right box with
 * the texts from AppStartup.messages and the calls from AppStartup.calls that the contact's
 * HasPhoneNumber accepts. Nothing is read back from the text boxes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using App.Backup;
using App.Backup.Errors;
using App.Data;
using App.Export;
using ContactModels;
using Exporters;

namespace Backups
{
    class ContactForm : Form
    {
        /// <summary>
        /// Stays null unless designer-added components need it, and Dispose checks for that.
        /// </summary>
        private IContainer components = null;
        private ComboBox cmbActor;
        private TextBox txtDetails;
        private TextBox txtHistory;

        /// <summary>
        /// The list is filled once, when the form is built; contacts added to AppStartup.contacts
        /// later do not show up until a new form is created.
        /// </summary>
        public ContactForm()
        {
            InitializeComponent();

            foreach (Contact a in AppStartup.contacts)
                cmbActor.Items.Add(a);
        }

        /// <summary>
        /// Rebuilds both text boxes from scratch on each selection, so switching contacts never
        /// leaves stale text behind.
        /// </summary>
        private void cmbActor_SelectedIndexChanged(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();

            // Items are added only as Contact objects, so the cast matches what the list holds.
            Contact a = (Contact)cmbActor.SelectedItem;

            // ToStringOrEmpty is used so that a null and an empty nickname are both skipped.
            if (StringAndFileHelpers.ToStringOrEmpty(a.Nickname).Length > 0)
                sb.AppendFormat("Nickname: {0}\r\n", a.Nickname);

            foreach (EmailAddress email in a.Emails)
            {
                // Entries with no label get a plain "Email:" prefix; labelled ones show the label,
                // as in "home email: x@y".
                if (StringAndFileHelpers.ToStringOrEmpty(email.Label).Length == 0)
                    sb.AppendFormat("Email: {0}\r\n", email.Address);
                else
                    sb.AppendFormat("{0} email: {1}\r\n", email.Label, email.Address);
            }

            // The phone label and address kind are upper-cased directly, so each entry needs a
            // non-null Label and Kind.
            foreach (NamedEntry pn in a.Phones)
                sb.AppendFormat("{0} phone: {1}\r\n", pn.Label.ToUpper(), pn.Value);

            foreach (UrlEntry ua in a.Urls)
                sb.AppendFormat("URL: {0}\r\n", ua.Value);

            if (StringAndFileHelpers.ToStringOrEmpty(a.Organization).Length > 0)
                sb.AppendFormat("Company: {0}\r\n", a.Organization);

            if (StringAndFileHelpers.ToStringOrEmpty(a.Note).Length > 0)
                sb.AppendFormat("Note: {0}\r\n", a.Note);

            // Each address becomes a block of five lines followed by a blank line, with the kind
            // in upper case.
            foreach (PostalAddress ad in a.Addresses)
            {
                sb.AppendFormat("{0} address:\n{1}\n{2}\n{3}\n{4}\n\n", 
                    ad.Kind.ToUpper(), 
                    ad.Street,
                    ad.City, ad.State, ad.Country);
            }

            txtDetails.Text = sb.ToString();
            // The builder is emptied and reused for the history box once the details text has been
            // set.
            sb.Remove(0, sb.Length);

            // Each message is matched on its ServiceCenter value, and the entry is labelled
            // "Received" or "Sent".
            foreach (ContactEntry m in AppStartup.messages)
            {
                if (a.HasPhoneNumber(m.ServiceCenter))
                {
                    sb.AppendFormat("{0} text at {1}: '{2}'\r\n\r\n",
                        m.Received ? "Received" : "Sent",
                        m.Date, m.Message);
                }
            }

            // Each call is matched on its Address; incoming calls read "They called", outgoing
            // ones "You called".
            foreach (CallRecord c in AppStartup.calls)
            {
                if (a.HasPhoneNumber(c.Address))
                {
                    sb.AppendFormat("{0} called for {1} at {2}\r\n\r\n",
                        c.IsIncoming ? "They" : "You", c.Duration, c.Date);
                }
            }

            // Texts always come before calls, since both loops append to the same builder in that
            // order.
            txtHistory.Text = sb.ToString();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the container only on an explicit dispose call, not from the finalizer
            // path.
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
            this.cmbActor = new System.Windows.Forms.ComboBox();
            this.txtDetails = new System.Windows.Forms.TextBox();
            this.txtHistory = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // cmbActor
            // 
            this.cmbActor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbActor.FormattingEnabled = true;
            this.cmbActor.Location = new System.Drawing.Point(12, 49);
            this.cmbActor.Name = "cmbActor";
            this.cmbActor.Size = new System.Drawing.Size(339, 21);
            this.cmbActor.TabIndex = 0;
            this.cmbActor.SelectedIndexChanged += new System.EventHandler(this.cmbActor_SelectedIndexChanged);
            // 
            // txtDetails
            // 
            this.txtDetails.Location = new System.Drawing.Point(12, 76);
            this.txtDetails.Multiline = true;
            this.txtDetails.Name = "txtDetails";
            this.txtDetails.Size = new System.Drawing.Size(237, 334);
            this.txtDetails.TabIndex = 1;
            // 
            // txtHistory
            // 
            this.txtHistory.Location = new System.Drawing.Point(255, 76);
            this.txtHistory.Multiline = true;
            this.txtHistory.Name = "txtHistory";
            this.txtHistory.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtHistory.Size = new System.Drawing.Size(324, 334);
            this.txtHistory.TabIndex = 2;
            // 
            // ContactForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(591, 442);
            this.Controls.Add(this.txtHistory);
            this.Controls.Add(this.txtDetails);
            this.Controls.Add(this.cmbActor);
            this.Name = "ContactForm";
            this.Text = "ContactForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
