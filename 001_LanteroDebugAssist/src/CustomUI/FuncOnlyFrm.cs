/*
 * Trace-mode dialog. OK sets bAccept and copies the function-only choice into bFuncOnly. Cancel
 * clears bAccept and leaves bFuncOnly unchanged. The caller reads both fields after the form
 * closes.
 */
using System;
using System.Windows.Forms;

namespace Lantero.DebugAssist.CustomUI
{
    /// <summary>
    /// Asked before a trace starts: trace every source line, or function entries and exits only.
    /// </summary>
    public class FuncOnlyFrm : Form
    {
        private System.Windows.Forms.RadioButton rdoAllLines;
        private System.Windows.Forms.RadioButton rdoFuncOnly;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Both fields stay false if the window is closed from its title bar, since neither handler
        /// runs.
        /// </summary>
        public bool bAccept = false;
        public bool bFuncOnly = false;

        public FuncOnlyFrm()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.rdoAllLines = new System.Windows.Forms.RadioButton();
            this.rdoFuncOnly = new System.Windows.Forms.RadioButton();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // rdoAllLines
            // 
            this.rdoAllLines.AutoSize = true;
            this.rdoAllLines.Checked = true;
            this.rdoAllLines.Location = new System.Drawing.Point(16, 14);
            this.rdoAllLines.Name = "rdoAllLines";
            this.rdoAllLines.Text = "Trace every source line";
            // 
            // rdoFuncOnly
            // 
            this.rdoFuncOnly.AutoSize = true;
            this.rdoFuncOnly.Location = new System.Drawing.Point(16, 38);
            this.rdoFuncOnly.Name = "rdoFuncOnly";
            this.rdoFuncOnly.Text = "Trace function entries and exits only";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(132, 72);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(76, 22);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(216, 72);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(76, 22);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // FuncOnlyFrm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(304, 106);
            this.Controls.Add(this.rdoAllLines);
            this.Controls.Add(this.rdoFuncOnly);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FuncOnlyFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Trace Mode";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private void btnOK_Click(object sender, EventArgs e)
        {
            bAccept = true;
            bFuncOnly = rdoFuncOnly.Checked;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            bAccept = false;
            this.Close();
        }
    }
}
