/*
 * Information dialog with a documentation link. Clicking the link opens the label's own text
 * through the shell, and OK closes the form through its DialogResult.
 */
using System;
using System.Windows.Forms;

namespace Lantero.DebugAssist.CustomUI
{
    /// <summary>
    /// Shown the first time the Trace Window opens: where to read the documentation.
    /// </summary>
    public class GoDocFrm : Form
    {
        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.LinkLabel linkDoc;
        private System.Windows.Forms.Button btnOK;

        public GoDocFrm()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.lblInfo = new System.Windows.Forms.Label();
            this.linkDoc = new System.Windows.Forms.LinkLabel();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblInfo
            // 
            this.lblInfo.Location = new System.Drawing.Point(12, 12);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(380, 44);
            this.lblInfo.Text = "It is important to read the documentation before using Debug Assistant! It explains how to set the trace scope, start a trace and read the results:";
            // 
            // linkDoc
            // 
            this.linkDoc.AutoSize = true;
            this.linkDoc.Location = new System.Drawing.Point(12, 60);
            this.linkDoc.Name = "linkDoc";
            this.linkDoc.Text = "http://www.tracevendor.example/docda_toc.aspx";
            this.linkDoc.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkDoc_LinkClicked);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(316, 90);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(76, 22);
            this.btnOK.Text = "OK";
            // 
            // GoDocFrm
            // 
            this.AcceptButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(404, 124);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.linkDoc);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GoDocFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Debug Assistant Documentation";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private void linkDoc_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The target is the label's displayed text, so changing that text changes what opens.
            // Process.Start passes it to the default handler.
            System.Diagnostics.Process.Start(linkDoc.Text);
        }
    }
}
