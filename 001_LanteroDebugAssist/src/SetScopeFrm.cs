/*
 * Shows a dialog where the user picks which solution projects, extra modules, folders and files to
 * trace. For each entry it also edits the module file, the alternative debug data path and the
 * lists of excluded functions. EnumSolutionModules builds a sorted ProjectEntry tree from the
 * process's solution hierarchy, carries over settings from the previous tree by matching names,
 * and mirrors it into the tree view; each node's Tag holds its entry. Edits stay in the controls
 * until SaveNodeChange writes them back, which happens before the selection changes, on OK and on
 * closing; AfterSelect then loads the new entry into the controls. Modules outside the solution,
 * with the folders and files the user adds to them, sit under a separate group entry that is
 * edited through the right-click menu. Closing, OK and Cancel only hide the form, so its public
 * fields keep their values after it is dismissed.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using EnvDTE;
using Microsoft.Win32;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Project = EnvDTE.Project;
using VSSpecific90 = Lantero.DebugAssist.VSSpecific80;

namespace Lantero.DebugAssist
{
    /// <summary>
    /// Form to set trace scope: modules, functions(exclude), command argument.
    /// </summary>
    public class SetScopeFrm : Form
    {
        private System.ComponentModel.IContainer components;

        private MultiStateTreeView.MultiStateTreeView trvSelectModule;
        private System.Windows.Forms.Label lblSelModule;
        private System.Windows.Forms.Button btnAddModule;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.TextBox textModFile;
        private System.Windows.Forms.Label lblModFile;
        private System.Windows.Forms.Button btnDefault;
        private System.Windows.Forms.ToolTip tipAddMod;
        private System.Windows.Forms.ToolTip tipModFile;
        private System.Windows.Forms.ToolTip tipException;
        private System.Windows.Forms.ToolTip tipInclude;

        private Hashtable CppFileList = new Hashtable();

        private System.Windows.Forms.ContextMenuStrip ctMenuStripNode;
        private System.Windows.Forms.ToolStripMenuItem addFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addVirtualToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteNodeToolStripMenuItem;
        private System.Windows.Forms.Label lblAltDbgPath;
        private System.Windows.Forms.TextBox txtAltDbgPath;
        private System.Windows.Forms.Button btnBrAltPath;
        private System.Windows.Forms.ToolTip tipAltPathTxt;
        private System.Windows.Forms.ToolTip tipAltPathBtn;
        private System.Windows.Forms.ToolStripMenuItem addFolderIncSubToolStripMenuItem;
        private System.Windows.Forms.Label lblStartProg;
        private System.Windows.Forms.TextBox txtStartProg;
        private System.Windows.Forms.Button btnStartProg;
        private System.Windows.Forms.TextBox txtCommArg;
        private System.Windows.Forms.Label lblCommArg;
        private System.Windows.Forms.GroupBox grpStartup;
        /// <summary>
        /// Kept in step with the startup group's text boxes: their TextChanged handlers store the
        /// trimmed text on every edit, and Load copies these values back into the boxes.
        /// </summary>
        public string startProgram = "";
        public string commandArg = "";
        private System.Windows.Forms.TextBox textExceptions;
        private System.Windows.Forms.CheckBox chkFromParent;
        private System.Windows.Forms.GroupBox grpExceptions;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnDefExcept;

        /// <summary>
        /// Pending result of the Default Exceptions dialog for the selected node. tmp_DefModified
        /// is set only when that dialog is accepted, and SaveNodeChange applies the other two
        /// fields only then; selecting another node or enumerating again resets all three.
        /// </summary>
        private bool tmp_InheritDefExcepts = true;
        private ArrayList tmp_DefExceptList;
        private bool tmp_DefModified = false;

        /// <summary>
        /// Working tree for the current solution. After EnumSolutionModules, moduleList refers to
        /// the same object, and the next enumeration reads the old settings from moduleList before
        /// peRoot is replaced.
        /// </summary>
        private ProjectEntry peRoot = new ProjectEntry();
        public ProjectEntry moduleList;
        /// <summary>
        /// Group entry for modules outside the solution. It is created on demand and is not rebuilt
        /// by EnumSolutionModules, so user-added modules persist across enumerations.
        /// </summary>
        public ProjectEntry extraModuleList;
        private DAProcess daProcess;
        private Label lblFileCount;
        /// <summary>
        /// Set only by the OK and Cancel buttons; closing the window leaves its last value.
        /// </summary>
        public bool bAccept = false;

        /// <summary>
        /// Cleaning up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer's components container, which owns the tooltips and the context
            // menu, is disposed here; base.Dispose handles the controls on the form.
            if (disposing)
            {
                if (components != null)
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
            this.components = new System.ComponentModel.Container();
            this.trvSelectModule = new MultiStateTreeView.MultiStateTreeView();
            this.lblSelModule = new System.Windows.Forms.Label();
            this.btnAddModule = new System.Windows.Forms.Button();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.textModFile = new System.Windows.Forms.TextBox();
            this.lblModFile = new System.Windows.Forms.Label();
            this.btnDefault = new System.Windows.Forms.Button();
            this.tipAddMod = new System.Windows.Forms.ToolTip(this.components);
            this.tipModFile = new System.Windows.Forms.ToolTip(this.components);
            this.tipException = new System.Windows.Forms.ToolTip(this.components);
            this.tipInclude = new System.Windows.Forms.ToolTip(this.components);
            this.ctMenuStripNode = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addFolderIncSubToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addVirtualToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteNodeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lblAltDbgPath = new System.Windows.Forms.Label();
            this.txtAltDbgPath = new System.Windows.Forms.TextBox();
            this.btnBrAltPath = new System.Windows.Forms.Button();
            this.tipAltPathTxt = new System.Windows.Forms.ToolTip(this.components);
            this.tipAltPathBtn = new System.Windows.Forms.ToolTip(this.components);
            this.lblStartProg = new System.Windows.Forms.Label();
            this.txtStartProg = new System.Windows.Forms.TextBox();
            this.btnStartProg = new System.Windows.Forms.Button();
            this.txtCommArg = new System.Windows.Forms.TextBox();
            this.lblCommArg = new System.Windows.Forms.Label();
            this.grpStartup = new System.Windows.Forms.GroupBox();
            this.textExceptions = new System.Windows.Forms.TextBox();
            this.chkFromParent = new System.Windows.Forms.CheckBox();
            this.grpExceptions = new System.Windows.Forms.GroupBox();
            this.btnDefExcept = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblFileCount = new System.Windows.Forms.Label();
            this.ctMenuStripNode.SuspendLayout();
            this.grpStartup.SuspendLayout();
            this.grpExceptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // trvSelectModule
            // 
            this.trvSelectModule.HideSelection = false;
            this.trvSelectModule.HotTracking = true;
            this.trvSelectModule.ImageIndex = 1;
            this.trvSelectModule.Location = new System.Drawing.Point(12, 32);
            this.trvSelectModule.Name = "trvSelectModule";
            this.trvSelectModule.SelectedImageIndex = 1;
            this.trvSelectModule.Size = new System.Drawing.Size(297, 329);
            this.trvSelectModule.TabIndex = 0;
            this.trvSelectModule.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.trvSelectModule_AfterCheck);
            this.trvSelectModule.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.trvSelectModule_AfterSelect);
            this.trvSelectModule.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.trvSelectModule_NodeMouseClick);
            this.trvSelectModule.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.trvSelectModule_BeforeSelect);
            // 
            // lblSelModule
            // 
            this.lblSelModule.AutoSize = true;
            this.lblSelModule.Location = new System.Drawing.Point(9, 11);
            this.lblSelModule.Name = "lblSelModule";
            this.lblSelModule.Size = new System.Drawing.Size(130, 13);
            this.lblSelModule.TabIndex = 1;
            this.lblSelModule.Text = "Select module(s) for trace:";
            // 
            // btnAddModule
            // 
            this.btnAddModule.Location = new System.Drawing.Point(231, 6);
            this.btnAddModule.Name = "btnAddModule";
            this.btnAddModule.Size = new System.Drawing.Size(78, 22);
            this.btnAddModule.TabIndex = 11;
            this.btnAddModule.Text = "Add Module";
            this.btnAddModule.UseVisualStyleBackColor = true;
            this.btnAddModule.Click += new System.EventHandler(this.btnAddModule_Click);
            // 
            // btnBrowse
            // 
            this.btnBrowse.Enabled = false;
            this.btnBrowse.Location = new System.Drawing.Point(670, 23);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(51, 22);
            this.btnBrowse.TabIndex = 10;
            this.btnBrowse.Text = "Browse";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // textModFile
            // 
            this.textModFile.Enabled = false;
            this.textModFile.Location = new System.Drawing.Point(321, 49);
            this.textModFile.Name = "textModFile";
            this.textModFile.Size = new System.Drawing.Size(400, 20);
            this.textModFile.TabIndex = 9;
            this.textModFile.TextChanged += new System.EventHandler(this.textModFile_TextChanged);
            // 
            // lblModFile
            // 
            this.lblModFile.AutoSize = true;
            this.lblModFile.Enabled = false;
            this.lblModFile.Location = new System.Drawing.Point(321, 32);
            this.lblModFile.Name = "lblModFile";
            this.lblModFile.Size = new System.Drawing.Size(101, 13);
            this.lblModFile.TabIndex = 8;
            this.lblModFile.Text = "Module file location:";
            // 
            // btnDefault
            // 
            this.btnDefault.Enabled = false;
            this.btnDefault.Location = new System.Drawing.Point(612, 23);
            this.btnDefault.Name = "btnDefault";
            this.btnDefault.Size = new System.Drawing.Size(51, 22);
            this.btnDefault.TabIndex = 12;
            this.btnDefault.Text = "Default";
            this.btnDefault.UseVisualStyleBackColor = true;
            this.btnDefault.Click += new System.EventHandler(this.btnDefault_Click);
            // 
            // ctMenuStripNode
            // 
            this.ctMenuStripNode.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addFileToolStripMenuItem,
            this.addFolderToolStripMenuItem,
            this.addFolderIncSubToolStripMenuItem,
            this.addVirtualToolStripMenuItem,
            this.deleteNodeToolStripMenuItem});
            this.ctMenuStripNode.Name = "ctMenuStripNode";
            this.ctMenuStripNode.ShowImageMargin = false;
            this.ctMenuStripNode.Size = new System.Drawing.Size(221, 114);
            // 
            // addFileToolStripMenuItem
            // 
            this.addFileToolStripMenuItem.Name = "addFileToolStripMenuItem";
            this.addFileToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.addFileToolStripMenuItem.Text = "Add File";
            this.addFileToolStripMenuItem.ToolTipText = "Add file(s) to module";
            this.addFileToolStripMenuItem.Click += new System.EventHandler(this.addFileToolStripMenuItem_Click);
            // 
            // addFolderToolStripMenuItem
            // 
            this.addFolderToolStripMenuItem.Name = "addFolderToolStripMenuItem";
            this.addFolderToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.addFolderToolStripMenuItem.Text = "Add Folder (Exclude Subfolders)";
            this.addFolderToolStripMenuItem.ToolTipText = "Add a folder and its included files. Ignore subfolders";
            this.addFolderToolStripMenuItem.Click += new System.EventHandler(this.addFolderToolStripMenuItem_Click);
            // 
            // addFolderIncSubToolStripMenuItem
            // 
            this.addFolderIncSubToolStripMenuItem.Name = "addFolderIncSubToolStripMenuItem";
            this.addFolderIncSubToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.addFolderIncSubToolStripMenuItem.Text = "Add Folder (Including Subfolders)";
            this.addFolderIncSubToolStripMenuItem.ToolTipText = "Add a folder and the full file structure inside it";
            this.addFolderIncSubToolStripMenuItem.Click += new System.EventHandler(this.addFolderIncSubToolStripMenuItem_Click);
            // 
            // addVirtualToolStripMenuItem
            // 
            this.addVirtualToolStripMenuItem.Name = "addVirtualToolStripMenuItem";
            this.addVirtualToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.addVirtualToolStripMenuItem.Text = "Add Virtual Folder";
            this.addVirtualToolStripMenuItem.ToolTipText = "Add virtual folder to module to put files in";
            this.addVirtualToolStripMenuItem.Click += new System.EventHandler(this.addVirtualToolStripMenuItem_Click);
            // 
            // deleteNodeToolStripMenuItem
            // 
            this.deleteNodeToolStripMenuItem.Name = "deleteNodeToolStripMenuItem";
            this.deleteNodeToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
            this.deleteNodeToolStripMenuItem.Text = "Delete Node";
            this.deleteNodeToolStripMenuItem.ToolTipText = "Delete this node and all its children";
            this.deleteNodeToolStripMenuItem.Click += new System.EventHandler(this.deleteNodeToolStripMenuItem_Click);
            // 
            // lblAltDbgPath
            // 
            this.lblAltDbgPath.AutoSize = true;
            this.lblAltDbgPath.Location = new System.Drawing.Point(323, 319);
            this.lblAltDbgPath.Name = "lblAltDbgPath";
            this.lblAltDbgPath.Size = new System.Drawing.Size(226, 13);
            this.lblAltDbgPath.TabIndex = 13;
            this.lblAltDbgPath.Text = "Alternative debug data search dir (.pdb, .dbg) :";
            // 
            // txtAltDbgPath
            // 
            this.txtAltDbgPath.Location = new System.Drawing.Point(323, 341);
            this.txtAltDbgPath.Name = "txtAltDbgPath";
            this.txtAltDbgPath.Size = new System.Drawing.Size(340, 20);
            this.txtAltDbgPath.TabIndex = 14;
            // 
            // btnBrAltPath
            // 
            this.btnBrAltPath.Enabled = false;
            this.btnBrAltPath.Location = new System.Drawing.Point(670, 339);
            this.btnBrAltPath.Name = "btnBrAltPath";
            this.btnBrAltPath.Size = new System.Drawing.Size(51, 22);
            this.btnBrAltPath.TabIndex = 15;
            this.btnBrAltPath.Text = "Browse";
            this.btnBrAltPath.UseVisualStyleBackColor = true;
            this.btnBrAltPath.Click += new System.EventHandler(this.btnBrAltPath_Click);
            // 
            // lblStartProg
            // 
            this.lblStartProg.AutoSize = true;
            this.lblStartProg.Location = new System.Drawing.Point(102, 24);
            this.lblStartProg.Name = "lblStartProg";
            this.lblStartProg.Size = new System.Drawing.Size(86, 13);
            this.lblStartProg.TabIndex = 17;
            this.lblStartProg.Text = "Startup Program:";
            // 
            // txtStartProg
            // 
            this.txtStartProg.Location = new System.Drawing.Point(231, 22);
            this.txtStartProg.Name = "txtStartProg";
            this.txtStartProg.Size = new System.Drawing.Size(269, 20);
            this.txtStartProg.TabIndex = 18;
            this.txtStartProg.TextChanged += new System.EventHandler(this.txtStartProg_TextChanged);
            // 
            // btnStartProg
            // 
            this.btnStartProg.Location = new System.Drawing.Point(506, 19);
            this.btnStartProg.Name = "btnStartProg";
            this.btnStartProg.Size = new System.Drawing.Size(51, 22);
            this.btnStartProg.TabIndex = 19;
            this.btnStartProg.Text = "Browse";
            this.btnStartProg.UseVisualStyleBackColor = true;
            this.btnStartProg.Click += new System.EventHandler(this.btnStartProg_Click);
            // 
            // txtCommArg
            // 
            this.txtCommArg.Location = new System.Drawing.Point(231, 47);
            this.txtCommArg.Name = "txtCommArg";
            this.txtCommArg.Size = new System.Drawing.Size(326, 20);
            this.txtCommArg.TabIndex = 21;
            this.txtCommArg.TextChanged += new System.EventHandler(this.txtCommArg_TextChanged);
            // 
            // lblCommArg
            // 
            this.lblCommArg.AutoSize = true;
            this.lblCommArg.Location = new System.Drawing.Point(102, 50);
            this.lblCommArg.Name = "lblCommArg";
            this.lblCommArg.Size = new System.Drawing.Size(110, 13);
            this.lblCommArg.TabIndex = 20;
            this.lblCommArg.Text = "Command Arguments:";
            // 
            // grpStartup
            // 
            this.grpStartup.Controls.Add(this.txtCommArg);
            this.grpStartup.Controls.Add(this.lblCommArg);
            this.grpStartup.Controls.Add(this.btnStartProg);
            this.grpStartup.Controls.Add(this.txtStartProg);
            this.grpStartup.Controls.Add(this.lblStartProg);
            this.grpStartup.Location = new System.Drawing.Point(12, 384);
            this.grpStartup.Name = "grpStartup";
            this.grpStartup.Size = new System.Drawing.Size(710, 79);
            this.grpStartup.TabIndex = 22;
            this.grpStartup.TabStop = false;
            // 
            // textExceptions
            // 
            this.textExceptions.Enabled = false;
            this.textExceptions.Location = new System.Drawing.Point(14, 42);
            this.textExceptions.Multiline = true;
            this.textExceptions.Name = "textExceptions";
            this.textExceptions.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textExceptions.Size = new System.Drawing.Size(371, 143);
            this.textExceptions.TabIndex = 5;
            // 
            // chkFromParent
            // 
            this.chkFromParent.AutoSize = true;
            this.chkFromParent.Location = new System.Drawing.Point(14, 20);
            this.chkFromParent.Name = "chkFromParent";
            this.chkFromParent.Size = new System.Drawing.Size(138, 17);
            this.chkFromParent.TabIndex = 6;
            this.chkFromParent.Text = "Inherit from parent node";
            this.chkFromParent.UseVisualStyleBackColor = true;
            this.chkFromParent.CheckedChanged += new System.EventHandler(this.chkFromParent_CheckedChanged);
            // 
            // grpExceptions
            // 
            this.grpExceptions.Controls.Add(this.btnDefExcept);
            this.grpExceptions.Controls.Add(this.chkFromParent);
            this.grpExceptions.Controls.Add(this.textExceptions);
            this.grpExceptions.Location = new System.Drawing.Point(321, 86);
            this.grpExceptions.Name = "grpExceptions";
            this.grpExceptions.Size = new System.Drawing.Size(400, 220);
            this.grpExceptions.TabIndex = 23;
            this.grpExceptions.TabStop = false;
            this.grpExceptions.Text = "Trace all functions except:";
            // 
            // btnDefExcept
            // 
            this.btnDefExcept.Location = new System.Drawing.Point(270, 191);
            this.btnDefExcept.Name = "btnDefExcept";
            this.btnDefExcept.Size = new System.Drawing.Size(115, 23);
            this.btnDefExcept.TabIndex = 7;
            this.btnDefExcept.Text = "Default Exceptions";
            this.btnDefExcept.UseVisualStyleBackColor = true;
            this.btnDefExcept.Click += new System.EventHandler(this.btnDefExcept_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(557, 480);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(76, 22);
            this.btnOK.TabIndex = 24;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(645, 479);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(76, 22);
            this.btnCancel.TabIndex = 25;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblFileCount
            // 
            this.lblFileCount.AutoSize = true;
            this.lblFileCount.Location = new System.Drawing.Point(13, 368);
            this.lblFileCount.Name = "lblFileCount";
            this.lblFileCount.Size = new System.Drawing.Size(13, 13);
            this.lblFileCount.TabIndex = 26;
            this.lblFileCount.Text = "  ";
            // 
            // SetScopeFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(734, 516);
            this.Controls.Add(this.lblFileCount);
            this.Controls.Add(this.btnAddModule);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.grpExceptions);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnBrAltPath);
            this.Controls.Add(this.lblSelModule);
            this.Controls.Add(this.grpStartup);
            this.Controls.Add(this.btnDefault);
            this.Controls.Add(this.txtAltDbgPath);
            this.Controls.Add(this.lblAltDbgPath);
            this.Controls.Add(this.trvSelectModule);
            this.Controls.Add(this.textModFile);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.lblModFile);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetScopeFrm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Setup Trace Scope";
            this.Load += new System.EventHandler(this.SetScopeFrm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SetScopeFrm_FormClosing);
            this.ctMenuStripNode.ResumeLayout(false);
            this.grpStartup.ResumeLayout(false);
            this.grpStartup.PerformLayout();
            this.grpExceptions.ResumeLayout(false);
            this.grpExceptions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public SetScopeFrm(DAProcess proc)
        {
            // daProcess must be set before the form is used: it supplies the solution hierarchy
            // and receives the over-limit flags.
            daProcess = proc;
            InitializeComponent();
            // The designer gives the label two spaces of text; clearing it hides the count until
            // the first check change calls UpdateCheckedNumber.
            lblFileCount.Text = "";
        }
        public void EnumSolutionModules()
        {
            // Without an open solution the method returns at once, and the tree keeps whatever it
            // showed before.
            DTE dte = (DTE)Package.GetGlobalService(typeof(DTE));
            if (dte == null || dte.Solution == null || dte.Solution.IsOpen == false)
                return;

            FileInfo oSln = new FileInfo(dte.Solution.FullName);
            // solname is the file name with its extension, for example MyApp.sln. It becomes the
            // root entry's name, and a later call uses that name to recognise the same solution.
            string solname = oSln.Name;

            peRoot.Name = solname;

            // The root's children are cleared when there is no previous tree, or when moduleList
            // is a separate object that carries this solution's name.
            if (moduleList == null || (moduleList != peRoot && moduleList.Name == peRoot.Name))
            {
                peRoot.Children.Clear();
                peRoot.ChildrenHash.Clear();
            }

            // GetCurrentSolutionInfo fills daProcess.prjHierarchy. If that stays null, the method
            // returns before the tree view is cleared, so the old nodes remain shown.
            SolutionInfo.GetCurrentSolutionInfo(daProcess);
            if (daProcess.prjHierarchy == null)
            {
                return;
            }
            // peRoot now refers to what Clone returns, and every later check or edit in this form
            // goes to that object.
            peRoot = daProcess.prjHierarchy.Clone();

            // The previous tree has the same solution name, so the root's settings are carried
            // over, and RestoreModuleSettings does the same for descendants matched by name.
            if (moduleList != null && moduleList.Name == peRoot.Name)
            {
                peRoot.checkState = moduleList.checkState;
                peRoot.ModuleFile = moduleList.ModuleFile;
                peRoot.InheritException = moduleList.InheritException;
                peRoot.ExceptList = moduleList.ExceptList;
                peRoot.ExceptHash = moduleList.ExceptHash;
                peRoot.ExclusiveList = moduleList.ExclusiveList;
                peRoot.ExclusiveHash = moduleList.ExclusiveHash;
                peRoot.InheritSysException = moduleList.InheritSysException;
                peRoot.SysExceptList = moduleList.SysExceptList;

                RestoreModuleSettings(moduleList, peRoot);
            }
            // Sorting must come before PopulateSolutionTreeView, because nodes are added in the
            // order of Children.
            SortProjectHierarchy(peRoot);
            moduleList = peRoot;

            // For MyApp.sln the root node reads MyApp (current solution).
            string x = solname.Replace(".sln", " (current solution)");
            trvSelectModule.Nodes.Clear();
            TreeNode tnodeRoot = new TreeNode(x);

            tnodeRoot.Tag = peRoot;
            trvSelectModule.SetChecked(tnodeRoot, peRoot.checkState);
            PopulateSolutionTreeView(tnodeRoot, peRoot);

            trvSelectModule.Nodes.Add(tnodeRoot);
            // The extra group is created if it is missing, but it is shown only when it has at
            // least one module; btnAddModule_Click adds the group node on first use.
            if (extraModuleList == null)
            {
                extraModuleList = new ProjectEntry();
                extraModuleList.Name = "Extra Modules";
                extraModuleList.bExtraNode = true;
            }
            if (extraModuleList.Children.Count > 0)
            {
                SortProjectHierarchy(extraModuleList);
                TreeNode extranode = new TreeNode(extraModuleList.Name);
                extranode.Tag = extraModuleList;
                trvSelectModule.SetChecked(extranode, extraModuleList.checkState);
                PopulateSolutionTreeView(extranode, extraModuleList);
                trvSelectModule.Nodes.Add(extranode);
                extranode.Expand();
            }
            // bPrjEntryDirty is cleared once the tree has been rebuilt from the process hierarchy.
            daProcess.bPrjEntryDirty = false;
            // checked_num counts the direct children of both groups, projects plus extra modules,
            // whatever their check state. For example, 4 solution projects and 2 extra modules
            // give 6. bProjectsOverLimit is set when that exceeds Licensing.PRJLIMIT and the
            // edition is not PEDITION_ENT.
            int checked_num = moduleList.Children.Count + extraModuleList.Children.Count;
            if (Licensing.prodEdition != ProductEdition.PEDITION_ENT && checked_num > Licensing.PRJLIMIT)
                daProcess.bProjectsOverLimit = true;
            else
                daProcess.bProjectsOverLimit = false;

            // Only the solution root is expanded here; the extra group was expanded when it was
            // added above.
            tnodeRoot.Expand();

            // The tree was rebuilt, so any pending Default Exceptions result no longer belongs to
            // a node and is discarded.
            tmp_InheritDefExcepts = true;
            tmp_DefExceptList = null;
            tmp_DefModified = false;
        }
        /// <summary>
        /// Copies saved settings from the previous tree (peLast) onto the fresh one (pe), one level
        /// at a time. Children are matched by Name through peLast.ChildrenHash; entries that are
        /// new to the solution keep the values the hierarchy gave them.
        /// </summary>
        void RestoreModuleSettings(ProjectEntry peLast, ProjectEntry pe)
        {
            ProjectEntry peLast_Child;
            foreach (ProjectEntry pe_child in pe.Children)
            {
                if (!peLast.ChildrenHash.ContainsKey(pe_child.Name))
                    continue;

                peLast_Child = (ProjectEntry)peLast.ChildrenHash[pe_child.Name];
                // When a name now belongs to an entry of another type, for example a project that
                // became a folder, neither that entry nor anything beneath it receives old
                // settings.
                if (pe_child.Type == peLast_Child.Type)        // if the types are the same
                {
                    pe_child.checkState = peLast_Child.checkState;
                    pe_child.ModuleFile = peLast_Child.ModuleFile;
                    pe_child.AltDbgDataPath = peLast_Child.AltDbgDataPath;
                    pe_child.InheritException = peLast_Child.InheritException;
                    pe_child.ExceptList = peLast_Child.ExceptList;
                    pe_child.ExceptHash = peLast_Child.ExceptHash;
                    pe_child.ExclusiveList = peLast_Child.ExclusiveList;
                    pe_child.ExclusiveHash = peLast_Child.ExclusiveHash;
                    pe_child.InheritSysException = peLast_Child.InheritSysException;
                    pe_child.SysExceptList = peLast_Child.SysExceptList;
                    // Recursion follows only matched children, so the walk stops wherever the two
                    // trees diverge.
                    RestoreModuleSettings(peLast_Child, pe_child);
                }
            }
        }
        /// <summary>
        /// Sorts each level's Children in place with ProjectEntry's own ordering, parent level
        /// first, then each subtree.
        /// </summary>
        void SortProjectHierarchy(ProjectEntry pe)
        {
            pe.Children.Sort();
            foreach (ProjectEntry pe_child in pe.Children)
            {
                SortProjectHierarchy(pe_child);
            }
        }
        /// <summary>
        /// Mirrors pe0's children under tnode recursively. Each node's Tag is its ProjectEntry,
        /// which every handler casts back, so this method never creates a node without a Tag.
        /// </summary>
        void PopulateSolutionTreeView(TreeNode tnode, ProjectEntry pe0)
        {
            TreeNode ChildNode;
            foreach (ProjectEntry pe_child in pe0.Children)
            {
                ChildNode = new TreeNode(pe_child.Name);
                ChildNode.Tag = pe_child;
                trvSelectModule.SetChecked(ChildNode, pe_child.checkState);
                // Modules get a text suffix and files a dark blue colour. Modules that
                // IsTracibleModule rejects are then greyed, and AfterSelect disables all editing
                // for them.
                if(pe_child.IsModule() )
                    ChildNode.Text += " (module)";
                else if(pe_child.IsFile())
                    ChildNode.ForeColor = Color.DarkBlue;

                if (pe_child.IsModule() && !pe_child.IsTracibleModule())
                    ChildNode.ForeColor = Color.DarkGray;

                tnode.Nodes.Add(ChildNode);
                PopulateSolutionTreeView(ChildNode, pe_child);
            }
        }

        /// <summary>
        /// Disables every per-entry control and clears its text; used at load and for modules that
        /// cannot be traced. Setting chkFromParent.Checked runs its handler, which enables
        /// textExceptions, so disabling textExceptions must come after that line.
        /// </summary>
        private void CtrlNotToTrace()
        {
            lblModFile.Enabled = false;
            textModFile.Text = "";
            textModFile.Enabled = false;
            btnBrowse.Enabled = false;
            btnDefault.Enabled = false;

            grpExceptions.Enabled = false;

            chkFromParent.Checked = false;
            chkFromParent.Enabled = false;

            textExceptions.Text = "";
            textExceptions.Enabled = false;

            btnDefExcept.Enabled = false;

            btnBrAltPath.Enabled = false;
            lblAltDbgPath.Enabled = false;
            txtAltDbgPath.Enabled = false;
        }
        /// <summary>
        /// For traceable modules all controls are enabled. Nothing is cleared, because AfterSelect
        /// fills in the module file and the lists right after.
        /// </summary>
        private void CtrlTraceModule()
        {
            lblModFile.Enabled = true;
            textModFile.Enabled = true;
            btnBrowse.Enabled = true;
            btnDefault.Enabled = true;

            grpExceptions.Enabled = true;

            chkFromParent.Enabled = true;

            textExceptions.Enabled = true;
            btnDefExcept.Enabled = true;

            btnBrAltPath.Enabled = true;
            lblAltDbgPath.Enabled = true;
            txtAltDbgPath.Enabled = true;
        }
        /// <summary>
        /// For folders, files and group roots only the function lists apply, so the module file and
        /// debug path controls are disabled and the module file text is cleared.
        /// </summary>
        private void CtrlTraceNonModule()
        {
            lblModFile.Enabled = false;
            textModFile.Text = "";
            textModFile.Enabled = false;
            btnBrowse.Enabled = false;
            btnDefault.Enabled = false;

            grpExceptions.Enabled = true;
            
            chkFromParent.Enabled = true;

            textExceptions.Enabled = true;
            btnDefExcept.Enabled = true;

            btnBrAltPath.Enabled = false;
            lblAltDbgPath.Enabled = false;
            txtAltDbgPath.Enabled = false;
        }
        /// <summary>
        /// Loads the newly selected entry into the controls. BeforeSelect has already saved the
        /// node being left, including any pending Default Exceptions result, so the tmp_ fields are
        /// reset before anything else.
        /// </summary>
        private void trvSelectModule_AfterSelect(object sender, TreeViewEventArgs e)
        {
            tmp_InheritDefExcepts = true;
            tmp_DefExceptList = null;
            tmp_DefModified = false;

            if (e.Node.Tag == null)
                return;

            ProjectEntry pe = (ProjectEntry)e.Node.Tag;

            if (pe.IsModule())
            {
                if (pe.IsTracibleModule())
                {
                    CtrlTraceModule();
                    textModFile.Text = pe.ModuleFile;
                }
                else
                {
                    // An untraceable module returns before its lists are shown, leaving the
                    // cleared and disabled controls.
                    CtrlNotToTrace();
                    return;
                }
            }
            else
            {
                CtrlTraceNonModule();
            }
            
            // refresh the function exception list for this module, first use the checkbox value
            chkFromParent.Checked = pe.InheritException;

            ArrayList peList = new ArrayList();
            Hashtable peHash = new Hashtable();
            ArrayList exclList = new ArrayList();
            Hashtable exclHash = new Hashtable();
            // An inheriting entry shows, read-only, the lists GetParentExceptList gathers from its
            // ancestors; any other entry shows its own lists, editable.
            if (pe.InheritException)
            {
                pe.GetParentExceptList(ref peList, ref peHash, ref exclList, ref exclHash);
                textExceptions.Enabled = false;
            }
            else
            {
                peList = pe.ExceptList;
                exclList = pe.ExclusiveList;
                textExceptions.Enabled = true;
            }
            // The text uses the format ParseFunctionList reads back: plain names joined by '; ', a
            // line break, then the exclusive names in one pair of braces. With ExceptList [a, b]
            // and ExclusiveList [x, y] the text is a; b, a CRLF, then {x; y}. An empty exclusive
            // list adds no braces.
            string exceptPre = "";
            foreach (string str in peList)
            {
                if (exceptPre.Length > 0)
                    exceptPre += "; ";
                exceptPre += str;
            }
            if (exceptPre.Length > 0)
                exceptPre += "\r\n";
            string exceptExclusive = "";
            for (int i = 0; i < exclList.Count; i++)
            {
                string mod = (string)exclList[i];
                if (i == 0)
                    exceptExclusive = "{";

                // After the opening brace the string has length 1, so a separator goes only before
                // the second and later names.
                if (exceptExclusive.Length > 1)
                    exceptExclusive += "; ";
                exceptExclusive += mod;

                if (i == exclList.Count-1)
                    exceptExclusive += "}";
            }

            textExceptions.Text = exceptPre + exceptExclusive;
            txtAltDbgPath.Text = pe.AltDbgDataPath;            
        }

        /// <summary>
        /// Centres the form on the primary screen, whichever screen the owner is on. With integer
        /// division, a 750-pixel-wide form on a 1920-pixel screen gets Left 585; a form larger than
        /// the screen gets a negative offset.
        /// </summary>
        public void CenterForm()
        {
            Screen myScreen;
            int screenHeight, screenWidth;

            myScreen = Screen.PrimaryScreen;
            screenHeight = myScreen.Bounds.Height;
            screenWidth = myScreen.Bounds.Width;

            this.Left = (screenWidth - this.Width) / 2;
            this.Top = (screenHeight - this.Height) / 2;
        }
        /// <summary>
        /// Load runs on the first show, before anything is selected, so every per-entry control
        /// starts cleared and disabled.
        /// </summary>
        private void SetScopeFrm_Load(object sender, EventArgs e)
        {
            tipAddMod.SetToolTip(btnAddModule, "Add extra module not in current solution");
            txtStartProg.Text = startProgram;
            txtCommArg.Text = commandArg;
            txtAltDbgPath.Text = "";
            textModFile.Text = "";
            CtrlNotToTrace();
            CenterForm();
        }

        private void textModFile_TextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closing is cancelled and the form is hidden instead, so the instance, its tree and its
        /// edits remain for the next show. The selected node's edits are saved as with OK, but
        /// bAccept keeps whatever value it had.
        /// </summary>
        private void SetScopeFrm_FormClosing(object sender, FormClosingEventArgs e)
        {
            SaveNodeChange();
            this.Hide();
            e.Cancel = true;
        }
        /// <summary>
        /// Runs while the old node is still selected, so SaveNodeChange writes the controls into
        /// the entry being left before AfterSelect overwrites them.
        /// </summary>
        private void trvSelectModule_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            SaveNodeChange();
        }

        /// <summary>
        /// Writes the edit controls back into the selected entry. The module file and alternative
        /// debug path are stored only for traceable modules; an untraceable module shows no settings
        /// and keeps its own. The function list is parsed only when
        /// it is not inherited. The default exception settings are applied only when the Default
        /// Exceptions dialog was accepted for this node.
        /// </summary>
        private void SaveNodeChange()
        {
            if (trvSelectModule.SelectedNode == null)
                return;
            if (trvSelectModule.SelectedNode.Tag == null)
                return;

            ProjectEntry pe = (ProjectEntry)trvSelectModule.SelectedNode.Tag;
            if (pe.IsModule() && !pe.IsTracibleModule())
                return;

            if (pe.IsTracibleModule())
            {
                pe.ModuleFile = textModFile.Text.Trim();
                pe.AltDbgDataPath = txtAltDbgPath.Text.Trim();
            }
            
            pe.InheritException = chkFromParent.Checked;
            if (!pe.InheritException)
            {
                ParseFunctionList(pe);
            }

            if (tmp_DefModified)
            {
                pe.InheritSysException = tmp_InheritDefExcepts;
                pe.SysExceptList = tmp_DefExceptList;
            }
        }

        /// <summary>
        /// Empty tokens from runs of separators are skipped. A name entered twice appears twice in
        /// ExclusiveList but is added to ExclusiveHash only once. Both are rebuilt from the text.
        /// </summary>
        private void ParseExlusiveFuncs(ProjectEntry pe, string str)
        {
            // Semicolons, spaces, commas, tabs, braces and line breaks all separate names; for
            // example x, y;z yields x, y and z.
            char[] separator = { ';', ' ', ',', '\t', '{', '}', '\x0A', '\x0D' };

            pe.ExclusiveList.Clear();
            pe.ExclusiveHash.Clear();

            string[] splittedString = str.Split(separator);

            foreach (string subString in splittedString)
            {
                string funcName = subString.Trim();
                if (funcName.Length == 0)
                    continue;
                pe.ExclusiveList.Add(funcName);

                if (!pe.ExclusiveHash.ContainsKey(funcName))
                    pe.ExclusiveHash.Add(funcName, funcName);
            }
        }
        /// <summary>
        /// Removes every {...} section from the exceptions text, passes their combined contents to
        /// ParseExlusiveFuncs, and returns the rest. For a; b, CRLF, {x; y} the exclusive names are
        /// x and y, and the returned text is a; b followed by CRLF and a space.
        /// </summary>
        private string ParseExclusives(ProjectEntry pe)
        {
            string excluStr = "";
            string orgStr = textExceptions.Text.Trim();

            while (true)
            {
                int bracketIdx = orgStr.IndexOf('{');
                // The loop ends when no section remains or when a '{' has no closing '}'; such a
                // leftover brace is later dropped as a separator by ParseFunctionList.
                if (bracketIdx == -1)
                    break;

                int rBracketIdx = orgStr.IndexOf('}', bracketIdx);
                if (rBracketIdx == -1)        // { with no } makes no sense
                    break;

                // The section is replaced by a space rather than removed, so names on either side,
                // as in a{x}b, stay apart.
                excluStr += orgStr.Substring(bracketIdx + 1, rBracketIdx - bracketIdx - 1);
                orgStr = orgStr.Substring(0, bracketIdx) + " " + orgStr.Substring(rBracketIdx+1);
            }
            ParseExlusiveFuncs(pe, excluStr);
            return orgStr;
        }
        /// <summary>
        /// Rebuilds ExceptList and ExceptHash from the exceptions text once the braced exclusive
        /// names are taken out. The list keeps order and repeats; the hash holds each name once.
        /// </summary>
        private void ParseFunctionList(ProjectEntry pe)
        {
            char[] separator = {';', ' ', ',', '\t', '{', '}', '\x0A','\x0D'};
            string str = "";

            // ParseExclusives must run first: it rebuilds the exclusive lists, and what it returns
            // is the text left for the plain list.
            str = ParseExclusives(pe);

            pe.ExceptList.Clear();
            pe.ExceptHash.Clear();

            string[] splittedString = str.Split(separator);

            foreach (string subString in splittedString)
            {
                string funcName = subString.Trim();
                if (funcName.Length == 0)
                    continue;
                pe.ExceptList.Add(funcName);

                if (!pe.ExceptHash.ContainsKey(funcName))
                    pe.ExceptHash.Add(funcName, funcName);
            }
        }
        /// <summary>
        /// Adds up GetTotalChecked over both groups and shows the total below the tree. The red
        /// text and the over-limit flag apply only for PEDITION_PS above Licensing.FILELIMIT;
        /// otherwise the count shows in blue and the flag is cleared. The method returns true in
        /// every case.
        /// </summary>
        bool UpdateCheckedNumber()
        {
            bool bRet = true;
            int check_num = 0;

            if (moduleList != null)
                check_num += moduleList.GetTotalChecked();
            if (extraModuleList != null)
                check_num += extraModuleList.GetTotalChecked();

            if (Licensing.prodEdition == ProductEdition.PEDITION_PS && check_num > Licensing.FILELIMIT)
            {
                lblFileCount.ForeColor = Color.Red;
                lblFileCount.Text = check_num.ToString() + " files selected (over limit)";
                daProcess.bSelectedFileOverLimit = true;
            }
            else
            {
                lblFileCount.ForeColor = Color.Blue;
                lblFileCount.Text = check_num.ToString() + " files selected";
                daProcess.bSelectedFileOverLimit = false;
            }

            return bRet;
        }
        private void trvSelectModule_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Every node created in this form carries a ProjectEntry Tag, so the cast holds. The
            // entry takes the tree's state for this node, and the count is refreshed.
            ProjectEntry pe = (ProjectEntry)e.Node.Tag;
            pe.checkState = trvSelectModule.GetChecked(e.Node);

            UpdateCheckedNumber();
        }
        /// <summary>
        /// Resolves a module file setting. Text without $(ProjectOutputFile) is returned unchanged;
        /// text that contains it is replaced as a whole by the output file of the C++ project named
        /// prjname. An empty string comes back when no solution is open or no C++ project has that
        /// name.
        /// </summary>
        public static string EvaluateModOutputFile(string prjname, string strraw)
        {
            string str = "";
            if (strraw.Contains("$(ProjectOutputFile)") == false)
            {
                str = strraw;
                return str;
            }

            DTE dte = (DTE)Package.GetGlobalService(typeof(DTE));
            if (dte == null || dte.Solution == null || dte.Solution.IsOpen == false)
                return str;

            foreach (Project prj in dte.Solution.Projects)
            {
                DAProjectEntryType t = SolutionInfo.GetProjectKind(prj.Kind);
                if (prjname == prj.Name)
                {
                    if (t == DAProjectEntryType.pjCppProject)
                    {
                        string strVersion = CommonUtil.GetDTEVersion();
                        if (strVersion == "9.0")
                        {
                            str = VSSpecific90.SysTool.EvaluateVCOutputFile(prj);
                        }
                        else
                        {
                            str = VSSpecific80.SysTool.EvaluateVCOutputFile(prj);
                        }
                        // The first C++ project with that name ends the search; a project of
                        // another kind with the same name is passed over.
                        break;
                    }
                }
            }

            return str;
        }
        /// <summary>
        /// Lets the user pick a file for the selected traceable module. The dialog starts in the
        /// folder of the current file when that file can be resolved.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog OpenFileDialog = new OpenFileDialog();
            if (trvSelectModule.SelectedNode == null)
                return;
            if (trvSelectModule.SelectedNode.Tag == null)
                return;

            ProjectEntry pe = (ProjectEntry)trvSelectModule.SelectedNode.Tag;
            if (!pe.IsTracibleModule())
                return;

            string modFile = EvaluateModOutputFile(pe.Name, textModFile.Text);

            // With no module file (none set, or its project not found) the browser opens with no
            // start folder.
            FileInfo fi = null;
            if (modFile.Length > 0)
            {
                fi = new FileInfo(modFile);
                OpenFileDialog.InitialDirectory = fi.DirectoryName;
            }
            OpenFileDialog.Filter = "Executable files (*.exe)|*.exe|DLL files (*.dll)|*.dll|All files (*.*)|*.*";
            // When the current file is a DLL, the DLL filter is listed first so the dialog opens
            // on it.
            if (fi != null && fi.Extension.ToLower() == ".dll")
                OpenFileDialog.Filter = "DLL files (*.dll)|*.dll|Executable files (*.exe)|*.exe|All files (*.*)|*.*"; ;
            OpenFileDialog.Title = "Select a module file for trace";
            if (OpenFileDialog.ShowDialog() == DialogResult.OK)
            {
                string fileName = OpenFileDialog.FileName.Trim();
                FileInfo testFile = new FileInfo(fileName);
                // The path is checked after the dialog returns; a missing file leaves the text box
                // unchanged.
                if (!testFile.Exists)
                {
                    MessageBox.Show("module file does not exist");
                    return;
                }
                textModFile.Text = OpenFileDialog.FileName;
            }
        }

        private void btnDefault_Click(object sender, EventArgs e)
        {
            // The macro is stored as text and resolved later by EvaluateModOutputFile against the
            // module's project.
            textModFile.Text = "$(ProjectOutputFile)";
        }

        /// <summary>
        /// Adds a module file chosen in AddModuleFrm as a child of the extra group. A retValue of
        /// zero or less means nothing was chosen.
        /// </summary>
        private void btnAddModule_Click(object sender, EventArgs e)
        {
            AddModuleFrm addFile = new AddModuleFrm();
            addFile.ShowDialog(this);
            if (addFile.retValue <= 0)
                return;
            string str = addFile.modFile;

            FileInfo ofi = new FileInfo(str);
            ProjectEntry pe = new ProjectEntry();
            pe.ModuleFile = str;
            pe.Type = DAProjectEntryType.dfUserDefinedModule;
            pe.bExtraNode = true;

            string filename = ofi.Name;
            // The name is the file name without its extension, so tool.dll becomes tool; it is
            // also the key in ChildrenHash.
            pe.Name = filename.Replace(ofi.Extension, "");
            if (extraModuleList == null)
            {
                extraModuleList = new ProjectEntry();
                extraModuleList.Name = "Extra Modules";
                extraModuleList.bExtraNode = true;
            }
            pe.Parent = extraModuleList;

            // Names must be unique within the group, because ChildrenHash.Add below would throw on
            // a duplicate key. tool.dll and tool.exe both map to tool and therefore clash.
            if (extraModuleList.ChildrenHash.ContainsKey(pe.Name))
            {
                MessageBox.Show("Module " + pe.Name + " already exists");
                return;
            }
            // The group node is added once; it stays in the tree when its modules are deleted.
            bool bGroupShown = false;
            foreach (TreeNode tnode in trvSelectModule.Nodes)
                bGroupShown |= tnode.Tag == extraModuleList;
            if (!bGroupShown)
            {
                TreeNode tnodeExtra = new TreeNode(extraModuleList.Name);
                tnodeExtra.Tag = extraModuleList;
                trvSelectModule.SetChecked(tnodeExtra, extraModuleList.checkState);
                trvSelectModule.Nodes.Add(tnodeExtra);
            }
            extraModuleList.Children.Add(pe);
            extraModuleList.ChildrenHash.Add(pe.Name, pe);

            // The node takes the new entry's check state and is appended under the group node,
            // which is found by its Tag.
            TreeNode tnodeMod = new TreeNode(pe.Name + "(module)");
            tnodeMod.Tag = pe;
            trvSelectModule.SetChecked(tnodeMod, pe.checkState);

            foreach (TreeNode tnode in trvSelectModule.Nodes)
            {
                if (tnode.Tag == extraModuleList)
                {
                    tnode.Nodes.Add(tnodeMod);
                    tnodeMod.EnsureVisible();
                    break;
                }
            }
        }
        /// <summary>
        /// Shows the context menu only for right clicks on user-added modules and folders; solution
        /// entries and files get no menu. The clicked node is stored in each item's Tag because the
        /// handlers act on that node, which need not be the selected one.
        /// </summary>
        private void trvSelectModule_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node.Tag == null)
                return;
            if (e.Button == MouseButtons.Right)
            {
                ProjectEntry pe = (ProjectEntry)e.Node.Tag;
                if (!pe.bExtraNode)
                    return;

                if (pe.IsModule() || pe.IsFolder())
                {
                    addFileToolStripMenuItem.Visible = true;
                    addFolderToolStripMenuItem.Visible = true;
                    addFolderIncSubToolStripMenuItem.Visible = true;
                    addVirtualToolStripMenuItem.Visible = true;
                    deleteNodeToolStripMenuItem.Visible = true;

                    addFileToolStripMenuItem.Tag = e.Node;
                    addFolderToolStripMenuItem.Tag = e.Node;
                    addFolderIncSubToolStripMenuItem.Tag = e.Node;
                    addVirtualToolStripMenuItem.Tag = e.Node;
                    deleteNodeToolStripMenuItem.Tag = e.Node;
                }
                else   // file node
                {
                    return;
                }
                // e.X and e.Y are tree view coordinates, so they are converted to screen
                // coordinates for Show.
                Point pt = new Point(e.X, e.Y);
                Point ptScreen = trvSelectModule.PointToScreen(pt);
                ctMenuStripNode.Show(ptScreen);
            }
        }

        /// <summary>
        /// Adds the chosen files under the clicked node. A file whose name already exists under
        /// that node is skipped silently, so of two same-named files from different folders only
        /// the first is added.
        /// </summary>
        private void addFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (addFileToolStripMenuItem.Tag == null)
                return;
            TreeNode tnode = (TreeNode)addFileToolStripMenuItem.Tag;
            if (tnode.Tag == null)
                return;
            ProjectEntry pe = (ProjectEntry)tnode.Tag;

            OpenFileDialog OpenFileDialog = new OpenFileDialog();
            OpenFileDialog.InitialDirectory = "";
            OpenFileDialog.Filter = "C++ code files (*.cpp;*.c;*.cxx;*.cc)|*.cpp;*.c;*.cxx;*.cc" +
                                    "|C++ header files (*.h;*.hpp;*.hxx;*.hh;*.tli;*.tlh;*.inl;*.inc;*.idl)|*.h;*.hpp;*.hxx;*.hh;*.tli;*.tlh;*.inl;*.inc;*.idl" +
                                    "|All files (*.*)|*.*";
            OpenFileDialog.Title = "Select one or more files";
            OpenFileDialog.Multiselect = true;
            if (OpenFileDialog.ShowDialog() == DialogResult.OK)
            {
                TreeNode tnodeFirst = null;
                foreach (string str in OpenFileDialog.FileNames)
                {
                    if (!pe.ChildrenHash.ContainsKey(Path.GetFileName(str)))
                    {
                        ProjectEntry child = new ProjectEntry();
                        child.Type = DAProjectEntryType.flPhysicalFile;
                        child.bExtraNode = true;
                        child.Parent = pe;
                        FileInfo ofi = new FileInfo(str);
                        child.Name = ofi.Name;
                        child.FilePath = str;
                        pe.Children.Add(child);
                        pe.ChildrenHash.Add(child.Name, child);

                        TreeNode node = new TreeNode(child.Name);
                        node.Tag = child;
                        node.ForeColor = Color.DarkBlue;
                        tnode.Nodes.Add(node);
                        // Only the first added node is scrolled into view; when every file was a
                        // duplicate, nothing is expanded.
                        if (tnodeFirst == null)
                            tnodeFirst = node;
                    }
                }
                if (tnodeFirst != null)
                {
                    tnode.Expand();
                    tnodeFirst.EnsureVisible();
                }
            }
        }
        /// <summary>
        /// Adds a directory as a folder entry and tree node under node. Subfolders are added before
        /// files when include_subdir is set. Only C++ files whose names are new to the folder are
        /// added. Returns null when node has no entry or already holds an entry of that name.
        /// </summary>
        TreeNode AddFolder(TreeNode node, DirectoryInfo di, bool include_subdir)
        {
            if (node.Tag == null)
                return null;
            ProjectEntry pe = (ProjectEntry)node.Tag;
            if (pe.ChildrenHash.ContainsKey(di.Name))
            {
                MessageBox.Show("Folder " + di.Name + " already exists");
                return null;
            }

            ProjectEntry folder = new ProjectEntry();
            folder.Name = di.Name;
            folder.FilePath = di.FullName;
            // A disk folder gets the dfUserDefinedModule type, the same as a module from
            // btnAddModule_Click and a virtual folder.
            folder.Type = DAProjectEntryType.dfUserDefinedModule;
            folder.bExtraNode = true;
            folder.Parent = pe;

            pe.Children.Add(folder);
            pe.ChildrenHash.Add(folder.Name, folder);

            TreeNode node_folder = new TreeNode(folder.Name);
            node_folder.Tag = folder;
            node.Nodes.Add(node_folder);
            // Subfolders are added before the files are listed, so they come first in the tree. A
            // subfolder whose name is already taken shows a message and is skipped, and the others
            // continue.
            if (include_subdir)
            {
                DirectoryInfo[] dis = di.GetDirectories();
                foreach (DirectoryInfo sub_di in dis)
                {
                    AddFolder(node_folder, sub_di, include_subdir);
                }
            }
            FileInfo[] fis = di.GetFiles();
            foreach (FileInfo fi in fis)
            {
                // The ChildrenHash check also stops a file from taking a name already used by a
                // subfolder just added.
                if (!folder.ChildrenHash.ContainsKey(fi.Name) && CodeFileType.IsCppFile(fi.Extension))
                {
                    ProjectEntry file = new ProjectEntry();
                    file.Type = DAProjectEntryType.flPhysicalFile;
                    file.bExtraNode = true;
                    file.Name = fi.Name;
                    file.FilePath = fi.FullName;
                    file.Parent = folder;
                    folder.Children.Add(file);
                    folder.ChildrenHash.Add(file.Name, file);

                    TreeNode node_file = new TreeNode(file.Name);
                    node_file.Tag = file;
                    node_file.ForeColor = Color.DarkBlue;
                    node_folder.Nodes.Add(node_file);
                }
            }
            return node_folder;
        }
        /// <summary>
        /// Adds the chosen directory and only its own C++ files. The item for including subfolders
        /// differs only in passing true to AddFolder.
        /// </summary>
        private void addFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (addFolderToolStripMenuItem.Tag == null)
                return;
            TreeNode tnode = (TreeNode)addFolderToolStripMenuItem.Tag;
            if (tnode.Tag == null)
                return;
            ProjectEntry pe = (ProjectEntry)tnode.Tag;

            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.Description = "Choose a directory...";
            if (fbd.ShowDialog() != DialogResult.OK)
                return;
            string str = fbd.SelectedPath;
            DirectoryInfo di = new DirectoryInfo(str);

            TreeNode node_first = AddFolder(tnode, di, false);
            if (node_first != null)
            {
                // node_first is the new folder node; it is expanded, and its first child,
                // subfolder or file, is scrolled into view.
                node_first.Expand();
                if(node_first.Nodes.Count>0)
                    node_first.Nodes[0].EnsureVisible();
            }
        }

        private void addFolderIncSubToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (addFolderIncSubToolStripMenuItem.Tag == null)
                return;
            TreeNode tnode = (TreeNode)addFolderIncSubToolStripMenuItem.Tag;
            if (tnode.Tag == null)
                return;
            ProjectEntry pe = (ProjectEntry)tnode.Tag;

            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.Description = "Choose a directory...";
            if (fbd.ShowDialog() != DialogResult.OK)
                return;
            string str = fbd.SelectedPath;
            DirectoryInfo di = new DirectoryInfo(str);

            // With subfolders, the whole directory tree is walked recursively within this one
            // call.
            TreeNode node_first = AddFolder(tnode, di, true);
            if (node_first != null)
            {
                node_first.Expand();
                if (node_first.Nodes.Count > 0)
                    node_first.Nodes[0].EnsureVisible();
            }
        }
        /// <summary>
        /// Adds a folder entry that has no directory behind it, for grouping files. A blank name
        /// adds nothing.
        /// </summary>
        private void addVirtualToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (addVirtualToolStripMenuItem.Tag == null)
                return;
            TreeNode tnode = (TreeNode)addVirtualToolStripMenuItem.Tag;
            if (tnode.Tag == null)
                return;
            ProjectEntry pe = (ProjectEntry)tnode.Tag;

            AddVFolderFrm dlg = new AddVFolderFrm();
            dlg.ShowDialog(this);
            string vfoldername = dlg.folderName;
            vfoldername = vfoldername.Trim();
            if (vfoldername.Length == 0)
                return;
            if (pe.ChildrenHash.ContainsKey(vfoldername))
            {
                MessageBox.Show("Folder " + vfoldername + " already exists");
                return;
            }

            ProjectEntry child = new ProjectEntry();
            child.Name = vfoldername;
            // The folder has no directory, so FilePath is left empty.
            child.FilePath = "";
            child.Type = DAProjectEntryType.dfUserDefinedModule;
            child.bExtraNode = true;
            child.Parent = pe;
            pe.Children.Add(child);
            pe.ChildrenHash.Add(child.Name, child);

            TreeNode node = new TreeNode(child.Name);
            node.Tag = child;
            tnode.Nodes.Add(node);
            tnode.Expand();
            node.EnsureVisible();
        }

        /// <summary>
        /// Deletes the clicked node and its subtree after confirmation. The entry is unlinked from
        /// its parent's Children and ChildrenHash so the name can be reused; with no Parent, only
        /// the tree node is removed.
        /// </summary>
        private void deleteNodeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (deleteNodeToolStripMenuItem.Tag == null)
                return;
            TreeNode tnode = (TreeNode)deleteNodeToolStripMenuItem.Tag;
            if (tnode.Tag == null)
                return;
            ProjectEntry pe = (ProjectEntry)tnode.Tag;

            DialogResult result = MessageBox.Show("Are you sure to delete this node and all its children?",
                                        "Confirm Delete",
                                        MessageBoxButtons.OKCancel);

            if (result != DialogResult.OK)
                return;

            if (pe.Parent != null)
            {
                pe.Parent.Children.Remove(pe);
                pe.Parent.ChildrenHash.Remove(pe.Name);
            }

            tnode.Remove();
        }
        /// <summary>
        /// Stores the chosen path on the entry at once as well as in the text box; SaveNodeChange
        /// writes the same trimmed text again later.
        /// </summary>
        private void btnBrAltPath_Click(object sender, EventArgs e)
        {
            if (trvSelectModule.SelectedNode == null)
                return;
            if (trvSelectModule.SelectedNode.Tag == null)
                return;

            ProjectEntry pe = (ProjectEntry)trvSelectModule.SelectedNode.Tag;
            if (!pe.IsTracibleModule())
                return;
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.Description = "Choose a directory...";
            if (fbd.ShowDialog() != DialogResult.OK)
                return;
            string str = fbd.SelectedPath;
            str = str.Trim();
            txtAltDbgPath.Text = str;
            pe.AltDbgDataPath = str;
        }

        /// <summary>
        /// Setting the text box also runs txtStartProg_TextChanged, which stores the same trimmed
        /// name.
        /// </summary>
        private void btnStartProg_Click(object sender, EventArgs e)
        {
            OpenFileDialog OpenFileDialog = new OpenFileDialog();
            OpenFileDialog.InitialDirectory = "";
            OpenFileDialog.Filter = "Executable files (*.exe)|*.exe";
            OpenFileDialog.Title = "Select startup program";
            OpenFileDialog.Multiselect = false;
            if (OpenFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtStartProg.Text = OpenFileDialog.FileName;
                startProgram = OpenFileDialog.FileName.Trim();
            }
        }

        private void txtStartProg_TextChanged(object sender, EventArgs e)
        {
            startProgram = txtStartProg.Text.Trim();
        }

        private void txtCommArg_TextChanged(object sender, EventArgs e)
        {
            commandArg = txtCommArg.Text.Trim();
        }

        /// <summary>
        /// Checking the box marks the selected entry as inheriting at once and shows its ancestors'
        /// lists read-only, in the same format AfterSelect uses. Unchecking only re-enables the
        /// text, so the inherited text becomes the start of the entry's own list, which is parsed
        /// when SaveNodeChange runs. AfterSelect and CtrlNotToTrace set Checked themselves, which
        /// also runs this handler.
        /// </summary>
        private void chkFromParent_CheckedChanged(object sender, EventArgs e)
        {
            if (chkFromParent.Checked)
            {
                if (trvSelectModule.SelectedNode == null)
                    return;
                if (trvSelectModule.SelectedNode.Tag == null)
                    return;

                ProjectEntry pe = (ProjectEntry)trvSelectModule.SelectedNode.Tag;
                pe.InheritException = true;

                // refresh the function exception list for this module
                ArrayList peList = new ArrayList();
                Hashtable peHash = new Hashtable();
                ArrayList exclList = new ArrayList();
                Hashtable exclHash = new Hashtable();
                pe.GetParentExceptList(ref peList, ref peHash, ref exclList, ref exclHash);

                string str = "";

                foreach (string exfun in peList)
                {
                    if (str.Length > 0)
                        str += "; ";
                    str += exfun;
                }
                if (str.Length > 0)
                    str += "\r\n";

                string exceptExclusive = "";
                for (int i = 0; i < exclList.Count; i++)
                {
                    string mod = (string)exclList[i];
                    if (i == 0)
                        exceptExclusive = "{";

                    if (exceptExclusive.Length > 1)
                        exceptExclusive += "; ";
                    exceptExclusive += mod;

                    if (i == exclList.Count - 1)
                        exceptExclusive += "}";
                }
                textExceptions.Text = str + exceptExclusive;
                textExceptions.Enabled = false;
            }
            else
            {
                textExceptions.Enabled = true;
            }
        }

        /// <summary>
        /// Both buttons only hide the form; OK first saves the selected node's edits. bAccept tells
        /// the caller which one was pressed, and the instance is kept for reuse.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            SaveNodeChange();
            bAccept = true;
            this.Hide();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            bAccept = false;
            this.Hide();
        }

        /// <summary>
        /// Opens the Default Exceptions dialog on a Clone of the selected entry, so the dialog
        /// works on that copy. It starts from the pending result if one was accepted since this
        /// node was selected, and otherwise from the list GetSysExceptList returns. An accepted
        /// result stays in the tmp_ fields until SaveNodeChange applies it.
        /// </summary>
        private void btnDefExcept_Click(object sender, EventArgs e)
        {
            if (trvSelectModule.SelectedNode == null)
                return;
            if (trvSelectModule.SelectedNode.Tag == null)
                return;

            ProjectEntry pe = (ProjectEntry)trvSelectModule.SelectedNode.Tag;
            
            ArrayList defPeList = new ArrayList();
            Hashtable defPeHash = new Hashtable();
            pe.GetSysExceptList(ref defPeList, ref defPeHash);

            ProjectEntry pe_tmp = pe.Clone();

            if (tmp_DefModified)
            {
                pe_tmp.InheritSysException = tmp_InheritDefExcepts;
                pe_tmp.SysExceptList = tmp_DefExceptList;
            }
            else
            {
                pe_tmp.SysExceptList = defPeList;
            }

            Lantero.DebugAssist.CustomUI.DefExceptFrm exceptFrm = new Lantero.DebugAssist.CustomUI.DefExceptFrm(pe_tmp);
            exceptFrm.ShowDialog();
            // Cancelling leaves any earlier pending result in place.
            if (exceptFrm.Accepted)
            {
                tmp_InheritDefExcepts = exceptFrm.InheritParent;
                tmp_DefExceptList = exceptFrm.expList;
                tmp_DefModified = true;
            }
        }
    }
}
