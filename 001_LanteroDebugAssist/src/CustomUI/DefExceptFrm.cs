/*
 * Dialog that edits one ProjectEntry's default exception settings. The constructor fills the
 * checked list from DefaultExceptList's names and descriptions, then ShowList sets each box from
 * the entry's own list or from its parent's. OK turns the unchecked rows into the index list
 * expList and copies the inherit flag. The caller reads those fields when Accepted is true.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Lantero.DebugAssist.CustomUI
{
    /// <summary>
    /// Edits which default (MFC) exception functions apply to an entry. A checked item stays
    /// excluded from the trace; expList holds the indexes switched off (unchecked), as
    /// ProjectEntry.SysExceptList stores them.
    /// </summary>
    public class DefExceptFrm : Form
    {
        private System.Windows.Forms.CheckBox chkInherit;
        private System.Windows.Forms.CheckedListBox lstExcept;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        private ProjectEntry entry;

        public bool Accepted = false;
        public bool InheritParent = true;
        public ArrayList expList = new ArrayList();

        public DefExceptFrm(ProjectEntry pe)
        {
            entry = pe;
            InitializeComponent();
            ArrayList names = DefaultExceptList.GetExceptList();
            ArrayList descs = DefaultExceptList.GetExceptListDesc();
            // Names and descriptions are paired by index, so both lists must keep the same order,
            // with at least as many descriptions as names.
            for (int i = 0; i < names.Count; i++)
                lstExcept.Items.Add((string)names[i] + "  (" + (string)descs[i] + ")");
            // When this turns the box on, CheckedChanged already runs ShowList once. The explicit
            // call below covers the case where the box stays off.
            chkInherit.Checked = pe.InheritSysException;
            ShowList();
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.chkInherit = new System.Windows.Forms.CheckBox();
            this.lstExcept = new System.Windows.Forms.CheckedListBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // chkInherit
            // 
            this.chkInherit.AutoSize = true;
            this.chkInherit.Location = new System.Drawing.Point(12, 10);
            this.chkInherit.Name = "chkInherit";
            this.chkInherit.Text = "Inherit from parent";
            this.chkInherit.CheckedChanged += new System.EventHandler(this.chkInherit_CheckedChanged);
            // 
            // lstExcept
            // 
            this.lstExcept.CheckOnClick = true;
            this.lstExcept.Location = new System.Drawing.Point(12, 34);
            this.lstExcept.Name = "lstExcept";
            this.lstExcept.Size = new System.Drawing.Size(380, 200);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(232, 244);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(76, 22);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(316, 244);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(76, 22);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // DefExceptFrm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(404, 278);
            this.Controls.Add(this.chkInherit);
            this.Controls.Add(this.lstExcept);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DefExceptFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Default Exceptions";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Shows the entry's own list, or the parent's (read-only) while inheriting.
        /// </summary>
        private void ShowList()
        {
            ArrayList off = entry.SysExceptList;
            if (chkInherit.Checked)
                entry.GetParentSysExceptList(ref off);
            // A null list, whether the entry's own or the parent's, is treated as empty, so every
            // item shows checked.
            if (off == null)
                off = new ArrayList();
            for (int i = 0; i < lstExcept.Items.Count; i++)
                lstExcept.SetItemChecked(i, !off.Contains(i));
            lstExcept.Enabled = !chkInherit.Checked;
        }

        private void chkInherit_CheckedChanged(object sender, EventArgs e)
        {
            ShowList();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            expList = new ArrayList();
            for (int i = 0; i < lstExcept.Items.Count; i++)
            {
                // Rows are collected even while inheriting, so expList then mirrors the parent's
                // list that was on screen.
                if (!lstExcept.GetItemChecked(i))
                    expList.Add(i);
            }
            InheritParent = chkInherit.Checked;
            Accepted = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Accepted = false;
            this.Close();
        }
    }
}
