/*
 * Read-only text window. The caller sets strText before showing the form, and the Load handler
 * copies it into the box.
 */
using System;
using System.Windows.Forms;

namespace Lantero.DebugAssist.CustomUI
{
    /// <summary>
    /// Shows the functions called inside a node, read-only.
    /// </summary>
    public class ShowFuncListFrm : Form
    {
        private System.Windows.Forms.TextBox txtList;

        public string strText = "";

        public ShowFuncListFrm()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.txtList = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtList
            // 
            this.txtList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtList.Multiline = true;
            this.txtList.Name = "txtList";
            this.txtList.ReadOnly = true;
            this.txtList.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtList.WordWrap = false;
            // 
            // ShowFuncListFrm
            // 
            this.ClientSize = new System.Drawing.Size(420, 320);
            this.Controls.Add(this.txtList);
            this.Name = "ShowFuncListFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Function Calls";
            this.Load += new System.EventHandler(this.ShowFuncListFrm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Text assigned to strText after Load is never shown, because the copy happens only here.
        /// </summary>
        private void ShowFuncListFrm_Load(object sender, EventArgs e)
        {
            txtList.Text = strText;
            // Collapses the selection to the start, so the text is not shown highlighted when the
            // box takes focus.
            txtList.Select(0, 0);
        }
    }
}
