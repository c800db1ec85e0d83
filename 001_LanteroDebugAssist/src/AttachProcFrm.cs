/*
 * Dialog that takes one snapshot of the running processes when it is constructed and lets the user
 * pick one to attach to. FillProcessList builds ProcItem entries, sorts them, and then fills the
 * list box in that same order, so each row index maps straight back to procList. Attach or a
 * double-click sets Accept and reads the chosen id into Selection. Cancel clears Accept.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;

namespace Lantero.DebugAssist
{
    /// <summary>
    /// Lists the running processes (sorted by name, then id) and hands back the chosen one's id.
    /// Selection is 0 when none was chosen.
    /// </summary>
    public class AttachProcFrm : Form
    {
        private System.Windows.Forms.ListBox lstProcesses;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Holds ProcItem entries in the same order as the rows of lstProcesses. btnOK_Click relies
        /// on this to turn SelectedIndex back into an id.
        /// </summary>
        private ArrayList procList = new ArrayList();

        public bool Accept = false;
        public uint Selection = 0;

        public AttachProcFrm()
        {
            InitializeComponent();
            FillProcessList();
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.lstProcesses = new System.Windows.Forms.ListBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lstProcesses
            // 
            this.lstProcesses.Location = new System.Drawing.Point(12, 12);
            this.lstProcesses.Name = "lstProcesses";
            this.lstProcesses.Size = new System.Drawing.Size(360, 264);
            this.lstProcesses.DoubleClick += new System.EventHandler(this.btnOK_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(212, 286);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(76, 22);
            this.btnOK.Text = "Attach";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(296, 286);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(76, 22);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // AttachProcFrm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(384, 320);
            this.Controls.Add(this.lstProcesses);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AttachProcFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Attach to Process";
            this.ResumeLayout(false);
        }
        #endregion

        private void FillProcessList()
        {
            foreach (Process p in Process.GetProcesses())
            {
                ProcItem item = new ProcItem();
                item.procId = p.Id.ToString();
                try
                {
                    item.procName = p.ProcessName;
                }
                catch (InvalidOperationException)
                {
                    continue; // it exited while the list was made
                }
                procList.Add(item);
            }
            // Sorting must happen before the rows are added, so that row order matches procList
            // order. ArrayList.Sort without a comparer needs ProcItem to be comparable.
            procList.Sort();
            foreach (ProcItem item in procList)
                lstProcesses.Items.Add(item.procName + " (" + item.procId + ")");
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Accept = true;
            // Accept can be true while Selection stays 0, when Attach is pressed with no row
            // selected, so callers should check both.
            Selection = 0;
            if (lstProcesses.SelectedIndex >= 0)
                Selection = uint.Parse(((ProcItem)procList[lstProcesses.SelectedIndex]).procId);
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Accept = false;
            this.Close();
        }
    }
}
