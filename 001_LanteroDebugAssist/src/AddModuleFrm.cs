/*
 * Modal dialog that collects one module path, typed or picked through a file dialog, and leaves
 * the result in two public fields for the caller to read after it closes. OK trims the text and
 * sets retValue to 1 only when the path is not empty. Cancel and Escape both set retValue to 0.
 */
using System;
using System.Windows.Forms;

namespace Lantero.DebugAssist
{
    /// <summary>
    /// Asks for a module file (.exe or .dll) to add to Extra Modules: retValue is greater than 0
    /// when one was given and accepted.
    /// </summary>
    public class AddModuleFrm : Form
    {
        private System.Windows.Forms.Label lblModFile;
        private System.Windows.Forms.TextBox txtModFile;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Stays 0 if the window is closed from its title bar, because neither button handler runs
        /// then.
        /// </summary>
        public int retValue = 0;
        public string modFile = "";

        public AddModuleFrm()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.lblModFile = new System.Windows.Forms.Label();
            this.txtModFile = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblModFile
            // 
            this.lblModFile.AutoSize = true;
            this.lblModFile.Location = new System.Drawing.Point(12, 12);
            this.lblModFile.Name = "lblModFile";
            this.lblModFile.Text = "Module file (.exe or .dll):";
            // 
            // txtModFile
            // 
            this.txtModFile.Location = new System.Drawing.Point(12, 32);
            this.txtModFile.Name = "txtModFile";
            this.txtModFile.Size = new System.Drawing.Size(320, 20);
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(338, 31);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(51, 22);
            this.btnBrowse.Text = "...";
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(229, 64);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(76, 22);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(313, 64);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(76, 22);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // AddModuleFrm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(401, 98);
            this.Controls.Add(this.lblModFile);
            this.Controls.Add(this.txtModFile);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddModuleFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add Module";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog OpenFileDialog = new OpenFileDialog();
            // The first filter pair lists only .exe and .dll files, and the second lets the user
            // pick any file.
            OpenFileDialog.Filter = "Module files (*.exe;*.dll)|*.exe;*.dll|All files (*.*)|*.*";
            OpenFileDialog.Title = "Select a module file";
            if (OpenFileDialog.ShowDialog() == DialogResult.OK)
                txtModFile.Text = OpenFileDialog.FileName;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            modFile = txtModFile.Text.Trim();
            // A box holding only spaces trims to "", so it gives 0, the same as Cancel.
            retValue = modFile.Length > 0 ? 1 : 0;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            retValue = 0;
            this.Close();
        }
    }
}
