/*
 * A fixed-size dialog that shows the license state. SetDemo switches the heading between trial and
 * registered and shows the contact link only for trial. SetText fills the message label, which is
 * empty by default. Clicking the link opens the link's data through the system shell.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace LibCommon
{
	/// <summary>
	/// Summary description for License.
	/// </summary>
    public class LicenseDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// The contact link, which the designer configures and the constructor marks up.
        /// </summary>
        private System.Windows.Forms.LinkLabel linkLabel1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public LicenseDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Marks 19 characters starting at index 8 of the link text, just after "Contact ", as
            // the clickable span. If that text changes, these offsets must change with it.
            linkLabel1.Links.Add(8, 19, "mailto:info@vendor.example?subject=license");
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, not during
            // finalization.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            this.label1 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 48);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(208, 40);
            this.label1.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(80, 128);
            this.button1.Name = "button1";
            this.button1.TabIndex = 1;
            this.button1.Text = "OK";
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label2.Location = new System.Drawing.Point(8, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(224, 32);
            this.label2.TabIndex = 2;
            this.label2.Text = "Trial version";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // linkLabel1
            // 
            this.linkLabel1.Location = new System.Drawing.Point(16, 96);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(208, 24);
            this.linkLabel1.TabIndex = 3;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Tag = "";
            this.linkLabel1.Text = "Contact info@vendor.example for a complete version";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // LicenseDialog
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.button1;
            this.ClientSize = new System.Drawing.Size(234, 168);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseDialog";
            this.Text = "Demo version";
            this.ResumeLayout(false);

        }
        #endregion

        public void SetText(string text)
        {
            // label1 has no text until this is called.
            label1.Text = text;
        }

        public void SetDemo(bool b)
        {
            // The designer already sets the trial heading, so this call matters mainly for
            // switching to the registered state.
            if (b)
            {
                label2.Text = "Trial version";
                linkLabel1.Visible = true;
            }
            else
            {
                label2.Text = "Registered version";
                linkLabel1.Visible = false;
            }
        }

        private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // Marks the clicked link as visited so it is drawn in the visited colour.
            linkLabel1.Links[linkLabel1.Links.IndexOf(e.Link)].Visited = true;
            // Only string data is launched; any other data type becomes null and the click does
            // nothing.
            string target = e.Link.LinkData as string;
            if (target != null)
                Process.Start(target);	
        }

    }
}
