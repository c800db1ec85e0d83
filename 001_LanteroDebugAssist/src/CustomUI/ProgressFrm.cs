/*
 * Progress window with no control box, driven entirely by its caller through public setters. Init
 * clears both bars and labels. Each bar should then get its maximum before its values, since the
 * value setters clamp to the current maximum.
 */
using System;
using System.Windows.Forms;

namespace Lantero.DebugAssist.CustomUI
{
    /// <summary>
    /// Progress of loading debug info: the major bar counts modules, the minor bar files.
    /// </summary>
    public class ProgressFrm : Form
    {
        private System.Windows.Forms.Label lblMajor;
        private System.Windows.Forms.ProgressBar barMajor;
        private System.Windows.Forms.Label lblMinor;
        private System.Windows.Forms.ProgressBar barMinor;

        public ProgressFrm()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.lblMajor = new System.Windows.Forms.Label();
            this.barMajor = new System.Windows.Forms.ProgressBar();
            this.lblMinor = new System.Windows.Forms.Label();
            this.barMinor = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // lblMajor
            // 
            this.lblMajor.AutoEllipsis = true;
            this.lblMajor.Location = new System.Drawing.Point(12, 9);
            this.lblMajor.Name = "lblMajor";
            this.lblMajor.Size = new System.Drawing.Size(460, 16);
            // 
            // barMajor
            // 
            this.barMajor.Location = new System.Drawing.Point(12, 28);
            this.barMajor.Name = "barMajor";
            this.barMajor.Size = new System.Drawing.Size(460, 18);
            // 
            // lblMinor
            // 
            this.lblMinor.AutoEllipsis = true;
            this.lblMinor.Location = new System.Drawing.Point(12, 56);
            this.lblMinor.Name = "lblMinor";
            this.lblMinor.Size = new System.Drawing.Size(460, 16);
            // 
            // barMinor
            // 
            this.barMinor.Location = new System.Drawing.Point(12, 75);
            this.barMinor.Name = "barMinor";
            this.barMinor.Size = new System.Drawing.Size(460, 18);
            // 
            // ProgressFrm
            // 
            this.ClientSize = new System.Drawing.Size(484, 106);
            this.ControlBox = false;
            this.Controls.Add(this.lblMajor);
            this.Controls.Add(this.barMajor);
            this.Controls.Add(this.lblMinor);
            this.Controls.Add(this.barMinor);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ProgressFrm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Loading debug information";
            this.ResumeLayout(false);
        }
        #endregion

        public void Init()
        {
            barMajor.Value = 0;
            barMinor.Value = 0;
            lblMajor.Text = "";
            lblMinor.Text = "";
        }

        public void SetMaximumMajor(int max)
        {
            barMajor.Maximum = max;
        }

        public void SetValueMajor(int value)
        {
            // Only the upper bound is clamped: 12 with a Maximum of 10 shows 10. A value below
            // Minimum still throws ArgumentOutOfRangeException.
            barMajor.Value = Math.Min(value, barMajor.Maximum);
        }

        public void SetMessageMajor(string msg)
        {
            lblMajor.Text = msg;
        }

        public void SetMaximumMinor(int max)
        {
            barMinor.Maximum = max;
        }

        public void SetValueMinor(int value)
        {
            // The minor bar is clamped the same way as the major bar: only above its Maximum.
            barMinor.Value = Math.Min(value, barMinor.Maximum);
        }

        public void SetMessageMinor(string msg)
        {
            lblMinor.Text = msg;
        }
    }
}
