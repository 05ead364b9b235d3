/*
 * Runs the main MDI window of the budget program, in which each opened project is a BeDocForm
 * child built from a TelneLix.EngineeringManage and its project tree. At start-up, Load picks the
 * default unpriced-item mode and Shown checks the hardware key before opening any path left in
 * GtbxInStartArgs. Later paths arrive from other processes as WM_COPYDATA messages in WndProc.
 * Every open request goes through OpenBeDoc, which sends .gtbx files to CreateEngineeringManager
 * and .gtb files to ImportBePro; ImportBePro repairs the old database, maps its Info tree to new
 * project files and copies each unit's tables through old-to-new id maps. SaveAsGtb runs the
 * reverse chain into a copy of Template.gtb, again writing parents before children so that each
 * step can translate the ids written by the step before it.
 */
namespace BePro
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.OleDb;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using TelneLix;

    /// <summary>
    /// MDI shell in which each open project is a BeDocForm child. It also runs the licence check,
    /// file open and save, and the .gtb import and export. These run on the UI thread and block it
    /// while they work.
    /// </summary>
    internal class MainForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MenuStrip MainMenu;
        private System.Windows.Forms.ToolStripMenuItem mnuFile;
        private System.Windows.Forms.ToolStripMenuItem mnuTool;
        private System.Windows.Forms.ToolStripMenuItem mnuWindow;
        private System.Windows.Forms.ToolStripMenuItem mnuHelp;
        private System.Windows.Forms.ToolStripButton tsbNew;
        private System.Windows.Forms.ToolStripButton tsbOpen;
        private System.Windows.Forms.ToolStripButton tsbSave;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        /// <summary>
        /// Internal rather than private, so other forms in the assembly can write status text here.
        /// AutoSize is off, so the label keeps a fixed width, and MainStatus_Resize sets that width
        /// to whatever the three right-hand labels leave free.
        /// </summary>
        internal System.Windows.Forms.ToolStripStatusLabel slbGeneralNote;
        private System.Windows.Forms.StatusStrip MainStatus;
        private System.Windows.Forms.ToolStripButton tsbAutoTurnDorletor;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        /// <summary>
        /// Public and hidden at start. ImportBePro and SaveAsGtb set its text to the current stage,
        /// "正在导入数据：" or "正在导出数据：", and show it only when more than two project entries are
        /// processed.
        /// </summary>
        public System.Windows.Forms.ToolStripLabel tsbProgressLabel;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem mnuFile_New;
        private System.Windows.Forms.ToolStripMenuItem mnuFile_Open;
        private System.Windows.Forms.ToolStripMenuItem mnuFile_Save;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem mnuFile_Exit;
        private System.Windows.Forms.ToolStripMenuItem mnuQuotaWebPage2024;
        private System.Windows.Forms.ToolStripMenuItem mnuQuotaWebPage2017;
        private System.Windows.Forms.ToolStripMenuItem mnuHelp_About;
        private System.Windows.Forms.ToolStripMenuItem mnuWindow_Cascade;
        private System.Windows.Forms.ToolStripMenuItem mnuWindow_TileHorizontal;
        private System.Windows.Forms.ToolStripMenuItem mnuWindow_TileVertical;
        private System.Windows.Forms.ToolStripLabel tslUnaddMothed;
        internal System.Windows.Forms.ToolStrip MainTool;
        /// <summary>
        /// Internal, so other classes in the assembly can read the chosen mode. Each change of
        /// selection is also copied into Global.MyUnaddExecuteMethod, so code that reads the global
        /// and code that reads this combo see the same choice.
        /// </summary>
        internal System.Windows.Forms.ToolStripComboBox tscUnaddMothed;
        /// <summary>
        /// Shared by ImportBePro and SaveAsGtb. Both set Step to 1 and Maximum to the number of
        /// project entries, and call PerformStep once per entry, so Value equals the number of
        /// finished entries while a run is in progress.
        /// </summary>
        internal System.Windows.Forms.ToolStripProgressBar tsbProgressBar;
        private System.Windows.Forms.ToolStripDropDownButton tsbSpecialChar;
        /// <summary>
        /// First of the twelve tsbSpecialChar entries. tsbSpecialChar_DropDownItemClicked inserts
        /// the clicked item's Text itself, so editing any of these Text values in the designer
        /// changes the character that gets typed.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem φToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem δToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem mToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem6;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem7;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem8;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem9;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem10;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripButton tsbQuotaWebPage2017;
        private System.Windows.Forms.ToolStripButton tsbQuotaWebPage2024;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        /// <summary>
        /// ActiveX host for the second kind of hardware key. ReadDog drives it by writing its
        /// properties and then calling OperateDog, and DogLegal treats an InvalidComObjectException
        /// from it as no key found.
        /// </summary>
        private AxUMHCONTROLLib.AxUMHControl UmhCtrl;
        /// <summary>
        /// Internal, like slbDecimalValue, so code outside this class can change these labels. This
        /// class never sets them at run time; they keep their designer caption and an empty value.
        /// </summary>
        internal System.Windows.Forms.ToolStripStatusLabel slbDecimalName;
        internal System.Windows.Forms.ToolStripStatusLabel slbDecimalValue;
        private System.Windows.Forms.ToolStripStatusLabel slbDecimalUnit;
        private System.Windows.Forms.ToolStripMenuItem mnuFile_SaveAs;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem mnuSaveAsGtbx;
        private System.Windows.Forms.ToolStripMenuItem mnuSaveAs_Gtb;
        private System.Windows.Forms.ToolStripDropDownButton tsbSaveAs;
        private System.Windows.Forms.ToolStripMenuItem tmnSaveAsGtbx;
        private System.Windows.Forms.ToolStripMenuItem tmnSaveAs_Gtb;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripMenuItem mnuCreategtbxAssociation;
        private System.Windows.Forms.ToolStripLabel toolStripLabel1;

        /// <summary>
        /// Path of a .gtbx handed over at start-up; null means none. It is read once, in
        /// MainForm_Shown.
        /// </summary>
        public string GtbxInStartArgs
        {
            get;
            set;
        }

        /// <summary>
        /// Only builds the controls. The key check and any start-up open wait for MainForm_Shown,
        /// so a caller can still set GtbxInStartArgs after construction and before the form is
        /// shown.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so this branch is skipped, and the
            // child controls are released by base.Dispose through the form's Controls collection.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Tools-menu quota-page items are wired to the toolbar handlers. The order of the four
        /// combo items is the enum order used in tscUnaddMothed_SelectedIndexChanged. UmhCtrl stays
        /// hidden and is used only by ReadDog.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.MainMenu = new System.Windows.Forms.MenuStrip();
            this.mnuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFile_New = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFile_Open = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFile_Save = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFile_SaveAs = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSaveAsGtbx = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSaveAs_Gtb = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuFile_Exit = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTool = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuQuotaWebPage2024 = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuQuotaWebPage2017 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuCreategtbxAssociation = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuWindow_Cascade = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuWindow_TileHorizontal = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuWindow_TileVertical = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuHelp_About = new System.Windows.Forms.ToolStripMenuItem();
            this.MainTool = new System.Windows.Forms.ToolStrip();
            this.tsbNew = new System.Windows.Forms.ToolStripButton();
            this.tsbOpen = new System.Windows.Forms.ToolStripButton();
            this.tsbSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbSaveAs = new System.Windows.Forms.ToolStripDropDownButton();
            this.tmnSaveAsGtbx = new System.Windows.Forms.ToolStripMenuItem();
            this.tmnSaveAs_Gtb = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbAutoTurnDorletor = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tslUnaddMothed = new System.Windows.Forms.ToolStripLabel();
            this.tscUnaddMothed = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbSpecialChar = new System.Windows.Forms.ToolStripDropDownButton();
            this.φToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.δToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.mToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.tsbQuotaWebPage2017 = new System.Windows.Forms.ToolStripButton();
            this.tsbQuotaWebPage2024 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbProgressLabel = new System.Windows.Forms.ToolStripLabel();
            this.tsbProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.MainStatus = new System.Windows.Forms.StatusStrip();
            this.slbGeneralNote = new System.Windows.Forms.ToolStripStatusLabel();
            this.slbDecimalName = new System.Windows.Forms.ToolStripStatusLabel();
            this.slbDecimalValue = new System.Windows.Forms.ToolStripStatusLabel();
            this.slbDecimalUnit = new System.Windows.Forms.ToolStripStatusLabel();
            this.UmhCtrl = new AxUMHCONTROLLib.AxUMHControl();
            this.MainMenu.SuspendLayout();
            this.MainTool.SuspendLayout();
            this.MainStatus.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UmhCtrl)).BeginInit();
            this.SuspendLayout();
            // 
            // MainMenu
            // 
            this.MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFile,
            this.mnuTool,
            this.mnuWindow,
            this.mnuHelp});
            this.MainMenu.Location = new System.Drawing.Point(0, 0);
            this.MainMenu.MdiWindowListItem = this.mnuWindow;
            this.MainMenu.Name = "MainMenu";
            this.MainMenu.Size = new System.Drawing.Size(1264, 25);
            this.MainMenu.TabIndex = 1;
            this.MainMenu.Text = "MainMenu";
            // 
            // mnuFile
            // 
            this.mnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFile_New,
            this.mnuFile_Open,
            this.mnuFile_Save,
            this.mnuFile_SaveAs,
            this.toolStripSeparator4,
            this.mnuFile_Exit});
            this.mnuFile.Name = "mnuFile";
            this.mnuFile.Size = new System.Drawing.Size(58, 21);
            this.mnuFile.Text = "文件(&F)";
            // 
            // mnuFile_New
            // 
            this.mnuFile_New.Image = ((System.Drawing.Image)(resources.GetObject("mnuFile_New.Image")));
            this.mnuFile_New.Name = "mnuFile_New";
            this.mnuFile_New.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
            this.mnuFile_New.Size = new System.Drawing.Size(165, 22);
            this.mnuFile_New.Text = "新建(&N)";
            this.mnuFile_New.Click += new System.EventHandler(this.mnuFile_New_Click);
            // 
            // mnuFile_Open
            // 
            this.mnuFile_Open.Image = ((System.Drawing.Image)(resources.GetObject("mnuFile_Open.Image")));
            this.mnuFile_Open.Name = "mnuFile_Open";
            this.mnuFile_Open.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.mnuFile_Open.Size = new System.Drawing.Size(165, 22);
            this.mnuFile_Open.Text = "打开(&O)";
            this.mnuFile_Open.Click += new System.EventHandler(this.mnuFile_Open_Click);
            // 
            // mnuFile_Save
            // 
            this.mnuFile_Save.Image = ((System.Drawing.Image)(resources.GetObject("mnuFile_Save.Image")));
            this.mnuFile_Save.Name = "mnuFile_Save";
            this.mnuFile_Save.Size = new System.Drawing.Size(165, 22);
            this.mnuFile_Save.Text = "保存";
            this.mnuFile_Save.Click += new System.EventHandler(this.mnuFile_Save_Click);
            // 
            // mnuFile_SaveAs
            // 
            this.mnuFile_SaveAs.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuSaveAsGtbx,
            this.mnuSaveAs_Gtb});
            this.mnuFile_SaveAs.Name = "mnuFile_SaveAs";
            this.mnuFile_SaveAs.Size = new System.Drawing.Size(165, 22);
            this.mnuFile_SaveAs.Text = "另存为(&A)...";
            this.mnuFile_SaveAs.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.mnuFile_SaveAs_DropDownItemClicked);
            // 
            // mnuSaveAsGtbx
            // 
            this.mnuSaveAsGtbx.Name = "mnuSaveAsGtbx";
            this.mnuSaveAsGtbx.Size = new System.Drawing.Size(177, 22);
            this.mnuSaveAsGtbx.Text = "2020版文件(.gtbx)";
            // 
            // mnuSaveAs_Gtb
            // 
            this.mnuSaveAs_Gtb.Name = "mnuSaveAs_Gtb";
            this.mnuSaveAs_Gtb.Size = new System.Drawing.Size(177, 22);
            this.mnuSaveAs_Gtb.Text = "2017版文件(.gtb)";
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(162, 6);
            // 
            // mnuFile_Exit
            // 
            this.mnuFile_Exit.Name = "mnuFile_Exit";
            this.mnuFile_Exit.Size = new System.Drawing.Size(165, 22);
            this.mnuFile_Exit.Text = "退出";
            this.mnuFile_Exit.Click += new System.EventHandler(this.mnuFile_Exit_Click);
            // 
            // mnuTool
            // 
            this.mnuTool.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuQuotaWebPage2024,
            this.mnuQuotaWebPage2017,
            this.toolStripSeparator8,
            this.mnuCreategtbxAssociation});
            this.mnuTool.Name = "mnuTool";
            this.mnuTool.Size = new System.Drawing.Size(59, 21);
            this.mnuTool.Text = "工具(&T)";
            // 
            // mnuQuotaWebPage2024
            // 
            this.mnuQuotaWebPage2024.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.mnuQuotaWebPage2024.Name = "mnuQuotaWebPage2024";
            this.mnuQuotaWebPage2024.Size = new System.Drawing.Size(261, 22);
            this.mnuQuotaWebPage2024.Text = "查看2024网页定额";
            this.mnuQuotaWebPage2024.Click += new System.EventHandler(this.tsbQuotaWebPage2024_Click);
            // 
            // mnuQuotaWebPage2017
            // 
            this.mnuQuotaWebPage2017.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.mnuQuotaWebPage2017.Name = "mnuQuotaWebPage2017";
            this.mnuQuotaWebPage2017.Size = new System.Drawing.Size(261, 22);
            this.mnuQuotaWebPage2017.Text = "查看2017网页定额";
            this.mnuQuotaWebPage2017.Click += new System.EventHandler(this.tsbQuotaWebPage2017_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(258, 6);
            // 
            // mnuCreategtbxAssociation
            // 
            this.mnuCreategtbxAssociation.Name = "mnuCreategtbxAssociation";
            this.mnuCreategtbxAssociation.Size = new System.Drawing.Size(261, 22);
            this.mnuCreategtbxAssociation.Text = "修复双击.gtbx文件不能打开的错误";
            this.mnuCreategtbxAssociation.Click += new System.EventHandler(this.mnuCreategtbxAssociation_Click);
            // 
            // mnuWindow
            // 
            this.mnuWindow.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuWindow_Cascade,
            this.mnuWindow_TileHorizontal,
            this.mnuWindow_TileVertical});
            this.mnuWindow.Name = "mnuWindow";
            this.mnuWindow.Size = new System.Drawing.Size(64, 21);
            this.mnuWindow.Text = "窗口(&W)";
            // 
            // mnuWindow_Cascade
            // 
            this.mnuWindow_Cascade.Name = "mnuWindow_Cascade";
            this.mnuWindow_Cascade.Size = new System.Drawing.Size(141, 22);
            this.mnuWindow_Cascade.Text = "层叠(&C)";
            this.mnuWindow_Cascade.Click += new System.EventHandler(this.mnuWindow_Cascade_Click);
            // 
            // mnuWindow_TileHorizontal
            // 
            this.mnuWindow_TileHorizontal.Name = "mnuWindow_TileHorizontal";
            this.mnuWindow_TileHorizontal.Size = new System.Drawing.Size(141, 22);
            this.mnuWindow_TileHorizontal.Text = "横向平铺(&H)";
            this.mnuWindow_TileHorizontal.Click += new System.EventHandler(this.mnuWindow_TileHorizontal_Click);
            // 
            // mnuWindow_TileVertical
            // 
            this.mnuWindow_TileVertical.Name = "mnuWindow_TileVertical";
            this.mnuWindow_TileVertical.Size = new System.Drawing.Size(141, 22);
            this.mnuWindow_TileVertical.Text = "纵向平铺(&V)";
            this.mnuWindow_TileVertical.Click += new System.EventHandler(this.mnuWindow_TileVertical_Click);
            // 
            // mnuHelp
            // 
            this.mnuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuHelp_About});
            this.mnuHelp.Name = "mnuHelp";
            this.mnuHelp.Size = new System.Drawing.Size(61, 21);
            this.mnuHelp.Text = "帮助(&H)";
            // 
            // mnuHelp_About
            // 
            this.mnuHelp_About.Name = "mnuHelp_About";
            this.mnuHelp_About.Size = new System.Drawing.Size(176, 22);
            this.mnuHelp_About.Text = "关于清单好帮手(&A)";
            this.mnuHelp_About.Click += new System.EventHandler(this.mnuHelp_About_Click);
            // 
            // MainTool
            // 
            this.MainTool.AutoSize = false;
            this.MainTool.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbNew,
            this.tsbOpen,
            this.tsbSave,
            this.toolStripSeparator5,
            this.tsbSaveAs,
            this.toolStripSeparator1,
            this.tsbAutoTurnDorletor,
            this.toolStripSeparator2,
            this.tslUnaddMothed,
            this.tscUnaddMothed,
            this.toolStripSeparator3,
            this.tsbSpecialChar,
            this.toolStripSeparator6,
            this.toolStripLabel1,
            this.tsbQuotaWebPage2017,
            this.tsbQuotaWebPage2024,
            this.toolStripSeparator7,
            this.tsbProgressLabel,
            this.tsbProgressBar});
            this.MainTool.Location = new System.Drawing.Point(0, 25);
            this.MainTool.Name = "MainTool";
            this.MainTool.Size = new System.Drawing.Size(1264, 30);
            this.MainTool.TabIndex = 2;
            this.MainTool.Text = "toolStrip1";
            // 
            // tsbNew
            // 
            this.tsbNew.Image = ((System.Drawing.Image)(resources.GetObject("tsbNew.Image")));
            this.tsbNew.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbNew.Name = "tsbNew";
            this.tsbNew.Size = new System.Drawing.Size(76, 27);
            this.tsbNew.Text = "新建项目";
            this.tsbNew.ToolTipText = "从无到有新建一个项目";
            this.tsbNew.Click += new System.EventHandler(this.tsbNew_Click);
            // 
            // tsbOpen
            // 
            this.tsbOpen.Image = ((System.Drawing.Image)(resources.GetObject("tsbOpen.Image")));
            this.tsbOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOpen.Name = "tsbOpen";
            this.tsbOpen.Size = new System.Drawing.Size(76, 27);
            this.tsbOpen.Text = "打开项目";
            this.tsbOpen.ToolTipText = "通过对话框选择项目并打开";
            this.tsbOpen.Click += new System.EventHandler(this.tsbOpen_Click);
            // 
            // tsbSave
            // 
            this.tsbSave.Image = ((System.Drawing.Image)(resources.GetObject("tsbSave.Image")));
            this.tsbSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSave.Name = "tsbSave";
            this.tsbSave.Size = new System.Drawing.Size(52, 27);
            this.tsbSave.Text = "保存";
            this.tsbSave.ToolTipText = "保存当前项目所有修改";
            this.tsbSave.Click += new System.EventHandler(this.tsbSave_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 30);
            // 
            // tsbSaveAs
            // 
            this.tsbSaveAs.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbSaveAs.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tmnSaveAsGtbx,
            this.tmnSaveAs_Gtb});
            this.tsbSaveAs.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSaveAs.Name = "tsbSaveAs";
            this.tsbSaveAs.Size = new System.Drawing.Size(57, 27);
            this.tsbSaveAs.Text = "另存为";
            this.tsbSaveAs.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.tsbSaveAs_DropDownItemClicked);
            // 
            // tmnSaveAsGtbx
            // 
            this.tmnSaveAsGtbx.Name = "tmnSaveAsGtbx";
            this.tmnSaveAsGtbx.Size = new System.Drawing.Size(177, 22);
            this.tmnSaveAsGtbx.Text = "2020版文件(.gtbx)";
            // 
            // tmnSaveAs_Gtb
            // 
            this.tmnSaveAs_Gtb.Name = "tmnSaveAs_Gtb";
            this.tmnSaveAs_Gtb.Size = new System.Drawing.Size(177, 22);
            this.tmnSaveAs_Gtb.Text = "2017版文件( .gtb)";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 30);
            // 
            // tsbAutoTurnDorletor
            // 
            this.tsbAutoTurnDorletor.CheckOnClick = true;
            this.tsbAutoTurnDorletor.Image = ((System.Drawing.Image)(resources.GetObject("tsbAutoTurnDorletor.Image")));
            this.tsbAutoTurnDorletor.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAutoTurnDorletor.Name = "tsbAutoTurnDorletor";
            this.tsbAutoTurnDorletor.Size = new System.Drawing.Size(23, 27);
            this.tsbAutoTurnDorletor.ToolTipText = "输入工程量时按项目单位自动折算";
            this.tsbAutoTurnDorletor.CheckedChanged += new System.EventHandler(this.tsbAutoTurnDorletor_CheckedChanged);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 30);
            // 
            // tslUnaddMothed
            // 
            this.tslUnaddMothed.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tslUnaddMothed.Image = ((System.Drawing.Image)(resources.GetObject("tslUnaddMothed.Image")));
            this.tslUnaddMothed.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tslUnaddMothed.Name = "tslUnaddMothed";
            this.tslUnaddMothed.Size = new System.Drawing.Size(116, 27);
            this.tslUnaddMothed.Text = "未计价项处理方式：";
            this.tslUnaddMothed.ToolTipText = "未计价项处理方式";
            // 
            // tscUnaddMothed
            // 
            this.tscUnaddMothed.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tscUnaddMothed.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.tscUnaddMothed.Items.AddRange(new object[] {
            "全部计入",
            "计入其它",
            "全部忽略",
            "逐个询问"});
            this.tscUnaddMothed.Name = "tscUnaddMothed";
            this.tscUnaddMothed.Size = new System.Drawing.Size(75, 30);
            this.tscUnaddMothed.ToolTipText = "点击向下箭头选择未计价项的处理方式";
            this.tscUnaddMothed.SelectedIndexChanged += new System.EventHandler(this.tscUnaddMothed_SelectedIndexChanged);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 30);
            // 
            // tsbSpecialChar
            // 
            this.tsbSpecialChar.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.φToolStripMenuItem,
            this.δToolStripMenuItem,
            this.toolStripMenuItem2,
            this.toolStripMenuItem3,
            this.toolStripMenuItem4,
            this.mToolStripMenuItem,
            this.toolStripMenuItem5,
            this.toolStripMenuItem6,
            this.toolStripMenuItem7,
            this.toolStripMenuItem8,
            this.toolStripMenuItem9,
            this.toolStripMenuItem10});
            this.tsbSpecialChar.Image = ((System.Drawing.Image)(resources.GetObject("tsbSpecialChar.Image")));
            this.tsbSpecialChar.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSpecialChar.Name = "tsbSpecialChar";
            this.tsbSpecialChar.Size = new System.Drawing.Size(85, 27);
            this.tsbSpecialChar.Text = "特殊字符";
            this.tsbSpecialChar.ToolTipText = "点击向下箭头选择常用特殊字符";
            this.tsbSpecialChar.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.tsbSpecialChar_DropDownItemClicked);
            // 
            // φToolStripMenuItem
            // 
            this.φToolStripMenuItem.Name = "φToolStripMenuItem";
            this.φToolStripMenuItem.Size = new System.Drawing.Size(93, 22);
            this.φToolStripMenuItem.Text = "Φ";
            // 
            // δToolStripMenuItem
            // 
            this.δToolStripMenuItem.Name = "δToolStripMenuItem";
            this.δToolStripMenuItem.Size = new System.Drawing.Size(93, 22);
            this.δToolStripMenuItem.Text = "δ";
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(93, 22);
            this.toolStripMenuItem2.Text = "∠";
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(93, 22);
            this.toolStripMenuItem3.Text = "×";
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(93, 22);
            this.toolStripMenuItem4.Text = "＋";
            // 
            // mToolStripMenuItem
            // 
            this.mToolStripMenuItem.Name = "mToolStripMenuItem";
            this.mToolStripMenuItem.Size = new System.Drawing.Size(93, 22);
            this.mToolStripMenuItem.Text = "M²";
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(93, 22);
            this.toolStripMenuItem5.Text = "≤";
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            this.toolStripMenuItem6.Size = new System.Drawing.Size(93, 22);
            this.toolStripMenuItem6.Text = "≥";
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            this.toolStripMenuItem7.Size = new System.Drawing.Size(93, 22);
            this.toolStripMenuItem7.Text = "℃";
            // 
            // toolStripMenuItem8
            // 
            this.toolStripMenuItem8.Name = "toolStripMenuItem8";
            this.toolStripMenuItem8.Size = new System.Drawing.Size(93, 22);
            this.toolStripMenuItem8.Text = "°";
            // 
            // toolStripMenuItem9
            // 
            this.toolStripMenuItem9.Name = "toolStripMenuItem9";
            this.toolStripMenuItem9.Size = new System.Drawing.Size(93, 22);
            this.toolStripMenuItem9.Text = "±";
            // 
            // toolStripMenuItem10
            // 
            this.toolStripMenuItem10.Name = "toolStripMenuItem10";
            this.toolStripMenuItem10.Size = new System.Drawing.Size(93, 22);
            this.toolStripMenuItem10.Text = "‰";
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 30);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(92, 27);
            this.toolStripLabel1.Text = "查看网页定额：";
            // 
            // tsbQuotaWebPage2017
            // 
            this.tsbQuotaWebPage2017.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbQuotaWebPage2017.Image = ((System.Drawing.Image)(resources.GetObject("tsbQuotaWebPage2017.Image")));
            this.tsbQuotaWebPage2017.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbQuotaWebPage2017.Name = "tsbQuotaWebPage2017";
            this.tsbQuotaWebPage2017.Size = new System.Drawing.Size(40, 27);
            this.tsbQuotaWebPage2017.Text = "2017";
            this.tsbQuotaWebPage2017.ToolTipText = "链接到2017计价依据官方网页";
            this.tsbQuotaWebPage2017.Click += new System.EventHandler(this.tsbQuotaWebPage2017_Click);
            // 
            // tsbQuotaWebPage2024
            // 
            this.tsbQuotaWebPage2024.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbQuotaWebPage2024.Image = ((System.Drawing.Image)(resources.GetObject("tsbQuotaWebPage2024.Image")));
            this.tsbQuotaWebPage2024.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbQuotaWebPage2024.Name = "tsbQuotaWebPage2024";
            this.tsbQuotaWebPage2024.Size = new System.Drawing.Size(40, 27);
            this.tsbQuotaWebPage2024.Text = "2024";
            this.tsbQuotaWebPage2024.ToolTipText = "链接到2024计价依据官方网页";
            this.tsbQuotaWebPage2024.Click += new System.EventHandler(this.tsbQuotaWebPage2024_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(6, 30);
            // 
            // tsbProgressLabel
            // 
            this.tsbProgressLabel.Name = "tsbProgressLabel";
            this.tsbProgressLabel.Size = new System.Drawing.Size(56, 27);
            this.tsbProgressLabel.Text = "进度条：";
            this.tsbProgressLabel.Visible = false;
            // 
            // tsbProgressBar
            // 
            this.tsbProgressBar.AutoSize = false;
            this.tsbProgressBar.Name = "tsbProgressBar";
            this.tsbProgressBar.Size = new System.Drawing.Size(100, 19);
            this.tsbProgressBar.Visible = false;
            // 
            // MainStatus
            // 
            this.MainStatus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.slbGeneralNote,
            this.slbDecimalName,
            this.slbDecimalValue,
            this.slbDecimalUnit});
            this.MainStatus.Location = new System.Drawing.Point(0, 703);
            this.MainStatus.Name = "MainStatus";
            this.MainStatus.Size = new System.Drawing.Size(1264, 26);
            this.MainStatus.TabIndex = 3;
            this.MainStatus.Resize += new System.EventHandler(this.MainStatus_Resize);
            // 
            // slbGeneralNote
            // 
            this.slbGeneralNote.AutoSize = false;
            this.slbGeneralNote.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.slbGeneralNote.Name = "slbGeneralNote";
            this.slbGeneralNote.Size = new System.Drawing.Size(400, 21);
            this.slbGeneralNote.Text = "空白";
            this.slbGeneralNote.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // slbDecimalName
            // 
            this.slbDecimalName.AutoSize = false;
            this.slbDecimalName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.slbDecimalName.Name = "slbDecimalName";
            this.slbDecimalName.Size = new System.Drawing.Size(70, 21);
            this.slbDecimalName.Text = "直接费：";
            this.slbDecimalName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // slbDecimalValue
            // 
            this.slbDecimalValue.AutoSize = false;
            this.slbDecimalValue.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.slbDecimalValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.slbDecimalValue.Name = "slbDecimalValue";
            this.slbDecimalValue.Size = new System.Drawing.Size(110, 21);
            this.slbDecimalValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // slbDecimalUnit
            // 
            this.slbDecimalUnit.AutoSize = false;
            this.slbDecimalUnit.Name = "slbDecimalUnit";
            this.slbDecimalUnit.Size = new System.Drawing.Size(20, 21);
            this.slbDecimalUnit.Text = "元";
            // 
            // UmhCtrl
            // 
            this.UmhCtrl.Enabled = true;
            this.UmhCtrl.Location = new System.Drawing.Point(29, 77);
            this.UmhCtrl.Name = "UmhCtrl";
            this.UmhCtrl.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("UmhCtrl.OcxState")));
            this.UmhCtrl.Size = new System.Drawing.Size(66, 39);
            this.UmhCtrl.TabIndex = 7;
            this.UmhCtrl.Visible = false;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1264, 729);
            this.Controls.Add(this.UmhCtrl);
            this.Controls.Add(this.MainStatus);
            this.Controls.Add(this.MainTool);
            this.Controls.Add(this.MainMenu);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.MainMenu;
            this.Name = "MainForm";
            this.Text = "预算好帮手";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.MainMenu.ResumeLayout(false);
            this.MainMenu.PerformLayout();
            this.MainTool.ResumeLayout(false);
            this.MainTool.PerformLayout();
            this.MainStatus.ResumeLayout(false);
            this.MainStatus.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UmhCtrl)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Created together with the window and public, so any code holding this form, such as the
        /// BeDocForm children that receive it in their constructors, reaches one shared clipboard
        /// instance for as long as the window lives.
        /// </summary>
        public QuotaClipBoard global_QuotaClipBoard = new QuotaClipBoard();

        /// <summary>
        /// 窗口载入事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Index 3 selects "逐个询问". Setting it raises SelectedIndexChanged, which is what first
            // writes Global.MyUnaddExecuteMethod.
            this.tscUnaddMothed.SelectedIndex = 3;
        }

        /// <summary>
        /// 窗口显示事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            // Runs in Shown rather than Load, so the messages appear over the visible main window.
            // A missing key only shows a warning; the program keeps running.
            if (!this.DogLegal())
            {
                // With no key found, only this notice is shown. DogDataDictionary is not called on
                // this path, so no feature flags are read, and start-up goes on to the start-up
                // path check below.
                MessageBox.Show("      未发现合法的加密锁，软件进入试用版！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                // DogDataDictionary searches for the token and reads the key again on its own; it
                // does not reuse anything DogLegal just read, so the key is accessed twice during
                // start-up.
                Dictionary<string, bool> dict = this.DogDataDictionary();
                // Both branches of DogDataDictionary add "De24", so this lookup always finds the
                // key.
                if (dict["De24"] == false)
                {
                    // A key that passes DogLegal but lacks the De24 field only gets this notice.
                    // Start-up continues, and any file passed in GtbxInStartArgs is still opened
                    // afterwards.
                    MessageBox.Show("    你的软件还未进行『2024』升级，请联系开发商升级加密锁！\n    最新2024版安装包下载地址：http://www.budget-helper.example。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }

            // 调用外部.gtbx文件
            if (this.GtbxInStartArgs != null)
            {
                // A start-up path is opened only after the key messages have been dismissed.
                this.OpenBeDoc(this.GtbxInStartArgs);
            }
        }

        /// <summary>
        /// Keeps the note label filling the spare width of the strip. With AutoSize off it would
        /// otherwise stay at its designer width of 400 pixels however the window is sized.
        /// </summary>
        private void MainStatus_Resize(object sender, EventArgs e)
        {
            // 220 = 70 + 110 + 20 for the three fixed-width labels on the right, plus 20 spare. A
            // 1264-pixel strip leaves 1044 for the note.
            this.slbGeneralNote.Width = this.MainStatus.Width - 220;
        }

        /// <summary>
        /// 重写WndPorc函数
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // 0x4A is WM_COPYDATA. Only messages whose WParam carries this exact tag are treated
            // as an open request, with the path in lpData; all others fall through to the base
            // handler.
            if (m.Msg == 0x4A && m.WParam == new IntPtr(0x01010001))
            {
                // Program.COPYDATASTRUCT mirrors the Win32 structure. GetLParam copies it out of
                // the memory that LParam points to, with lpData marshalled as a managed string.
                Program.COPYDATASTRUCT cd = new Program.COPYDATASTRUCT();
                cd = (Program.COPYDATASTRUCT)m.GetLParam(cd.GetType());
                // No existence check is made before OpenBeDoc. A path that no longer exists makes
                // File.GetAttributes inside OpenBeDoc throw FileNotFoundException while this
                // message is being handled.
                string newOpenFile = cd.lpData;
                // Returning skips base.WndProc, so the message is not processed a second time.
                this.OpenBeDoc(newOpenFile);
                return;
            }
            // Every other message, including WM_COPYDATA sent with a different WParam, gets the
            // default form handling.
            base.WndProc(ref m);
        }

        /// <summary>
        /// 未计价项的处理方式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tscUnaddMothed_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The item index is cast straight to the enum, so the item order must match enum
            // values 0–3.
            Global.MyUnaddExecuteMethod = (TelneLix.UnaddExecuteMethod)((byte)this.tscUnaddMothed.SelectedIndex);
        }

        /// <summary>
        /// 设置是否自动折算工程量
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tsbAutoTurnDorletor_CheckedChanged(object sender, EventArgs e)
        {
            // CheckOnClick flips Checked on every click, and every flip is written to the global.
            // The button starts unchecked, and nothing writes the global before the first click,
            // so until then it keeps its own starting value.
            Global.AutoTurnDorletor = this.tsbAutoTurnDorletor.Checked;
        }

        /// <summary>
        /// 判断加密锁是否合法
        /// </summary>
        /// <returns></returns>
        public bool DogLegal()
        {
            // A token with this product id is tried first. The ActiveX key on UmhCtrl is asked
            // only when no token is found, and a COM failure there counts as no key. Both paths
            // compare a fixed marker at offset 20.
            if (this.ET99_Find("8E64D523") > 0)
            {
                // Token path: 4 bytes at offset 20, decoded as ASCII text, must equal the marker
                // exactly. ET99_Read returns an empty string on any failure, and that never
                // matches, so a failed read counts as no key.
                return this.ET99_Read(20, 4) == "De08";
            }
            else
            {
                try
                {
                    // Control path: 8 characters starting at the same offset 20. ReadDog returns
                    // an empty string when OperateDog reports failure, and that also counts as no
                    // key.
                    return this.ReadDog(20, 8) == "20080610";
                }
                catch (InvalidComObjectException)
                {
                    // Only this COM exception is caught. Any other exception from the control
                    // propagates up to MainForm_Shown.
                    return false;
                }
            }
        }

        /// <summary>
        /// 读加密锁数据字典
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, bool> DogDataDictionary()
        {
            // Both branches fill the same six keys, so callers can index any of them. The token
            // path does one 40-byte read split into 4-character fields at 16, 20, …, 36; the last
            // field ends exactly at byte 40. The fallback reads each field separately with
            // lower-case markers. Its "List" marker needs 12 characters at 32–43, which is why
            // De16 starts at 44.
            Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
            // The token is searched for again rather than reusing DogLegal's result. Which branch
            // runs here therefore depends on whether the token is present now, not on what
            // DogLegal found.
            if (this.ET99_Find("8E64D523") > 0)
            {
                // One read covers every field. A failed read yields an empty string, and the
                // Substring calls below then throw ArgumentOutOfRangeException, because they need
                // text up to character 40.
                string temp = this.ET99_Read(0, 40);
                // Each field is compared as exact, case-sensitive text. A field holding anything
                // else reads as false rather than failing, so the dictionary always gets all six
                // entries on this branch once the read has succeeded.
                dictionary.Add("List", temp.Substring(16, 4) == "List");
                dictionary.Add("De08", temp.Substring(20, 4) == "De08");
                dictionary.Add("Xs10", temp.Substring(24, 4) == "Xs10");
                dictionary.Add("De16", temp.Substring(28, 4) == "De16");
                dictionary.Add("De17", temp.Substring(32, 4) == "De17");
                dictionary.Add("De24", temp.Substring(36, 4) == "De24");
            }
            else
            {
                // Each ReadDog call reprograms the control's properties and runs a fresh
                // operation, so this branch makes six separate key reads, one per flag.
                dictionary.Add("De08", this.ReadDog(20, 8) == "20080610");
                dictionary.Add("Xs10", this.ReadDog(28, 4) == "xs10");
                dictionary.Add("De16", this.ReadDog(44, 4) == "de16");
                dictionary.Add("De17", this.ReadDog(48, 4) == "de17");
                dictionary.Add("De24", this.ReadDog(52, 4) == "de24");
                // List is added last on this branch but first on the token branch. Lookups by key,
                // which is how MainForm_Shown uses the result, do not depend on that order.
                dictionary.Add("List", this.ReadDog(32, 12) == "ListEdit2008");
            }
            // A new dictionary is built on every call and nothing is cached, so each call reads
            // the key again.
            return dictionary;
        }

        /// <summary>
        /// Sets the request as control properties and runs command 2. A nonzero OperateDog result
        /// gives "", which matches no marker, so that field reads as false.
        /// </summary>
        private string ReadDog(short offset, short length)
        {
            // offset and length are passed straight into the control's properties. No range check
            // is made here.
            this.UmhCtrl.addr = offset;
            this.UmhCtrl.bytes = length;
            // The same fixed password and cas values are sent on every call; only addr and bytes
            // change between reads.
            this.UmhCtrl.password = 0x01010001;
            this.UmhCtrl.cas = 0;
            // The command value is set after all the other inputs, and OperateDog then runs with
            // the properties as they stand at that moment.
            this.UmhCtrl.command = 2;
            // Zero is the only result taken as success. memdata is read only in that case, so
            // after a failed operation the text from an earlier read is never handed back.
            if (this.UmhCtrl.OperateDog() == 0)
            {
                return this.UmhCtrl.memdata;
            }
            return "";
        }

        /// <summary>
        /// Opens the token with this id, verifies the user PIN, and reads length bytes from offset
        /// as ASCII. Any failed step returns "". The token is closed whenever it was opened.
        /// </summary>
        private string ET99_Read(ushort offset, int length)
        {
            string retString = "";
            // A zero handle, filled in by et_OpenToken through ref when the open succeeds.
            IntPtr hToken = new IntPtr(0);
            // Every ET99 call here reports success as zero. The product id string is sent as its
            // ASCII bytes, the same encoding that ET99_Find uses for its search.
            if (ET99_API.et_OpenToken(ref hToken, System.Text.Encoding.ASCII.GetBytes("8E64D523"), 1) == 0)
            {
                // The PIN must verify before any read. A failed check skips the read but still
                // reaches et_CloseToken below, because the close sits inside the open check only.
                if (ET99_API.et_Verify(hToken, 0, System.Text.Encoding.ASCII.GetBytes("<ET99-USER-PIN>")) == 0)
                {
                    // The buffer is sized to the request, so a successful read always yields
                    // exactly length characters: 40 bytes give a 40-character string.
                    byte[] databuf1 = new byte[length];
                    uint ret1 = ET99_API.et_Read(hToken, offset, length, databuf1);
                    if (ret1 == 0)
                    {
                        // ASCII decoding turns each byte into one character, with bytes above 0x7F
                        // becoming '?'. Byte offsets therefore equal string indexes, which the
                        // Substring positions in DogDataDictionary rely on.
                        retString = System.Text.Encoding.ASCII.GetString(databuf1);
                    }
                }
                // Runs whether the verify or the read failed, so an opened token is always closed
                // again before the method returns.
                ET99_API.et_CloseToken(hToken);
            }
            // Stays an empty string on any failure. Callers compare the result against marker
            // strings and never need a null check.
            return retString;
        }

        /// <summary>
        /// Returns the number of tokens with this product id; any API error counts as none.
        /// </summary>
        private int ET99_Find(string strPID)
        {
            // nCount starts at 0 and is returned only when the search call itself reports success.
            int nCount = 0;
            uint ret = 0;
            // The product id goes in as ASCII bytes, and the number of matching tokens comes back
            // through the out parameter.
            ret = ET99_API.et_FindToken(System.Text.Encoding.ASCII.GetBytes(strPID), out nCount);
            if (ret == 0)
            {
                return nCount;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 新建点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tsbNew_Click(object sender, EventArgs e)
        {
            // The toolbar button and the File menu's New item both call Run_New, so the two paths
            // behave identically.
            this.Run_New();
        }

        /// <summary>
        /// 打开点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tsbOpen_Click(object sender, EventArgs e)
        {
            // Shares Run_Open with the File menu's Open item.
            this.Run_Open();
        }

        private void tsbSave_Click(object sender, EventArgs e)
        {
            // Shares Run_Save with the File menu's Save item. Nothing happens, and no message is
            // shown, when no project window is active.
            this.Run_Save();
        }

        /// <summary>
        /// Toolbar counterpart of mnuFile_SaveAs_DropDownItemClicked. Each pair of items ends in
        /// the same SaveAsGtbx or SaveAsGtb method, so the toolbar and menu exports behave the
        /// same.
        /// </summary>
        private void tsbSaveAs_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Closes the drop-down before the modal save dialog. Items are told apart by Name, so
            // renaming them in the designer breaks this dispatch.
            this.tsbSaveAs.HideDropDown();
            if (e.ClickedItem.Name == "tmnSaveAsGtbx")
            {
                this.SaveAsGtbx();
            }
            else if (e.ClickedItem.Name == "tmnSaveAs_Gtb")
            {
                this.SaveAsGtb();
            }
        }

        /// <summary>
        /// Inserts the clicked item's Text into the focused TextBox of the active project window,
        /// so the twelve drop-down captions are exactly the characters typed.
        /// </summary>
        private void tsbSpecialChar_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The type is matched by name, so a subclass of BeDocForm is not matched.
            if (this.ActiveMdiChild != null && this.ActiveMdiChild.GetType().Name == "BeDocForm")
            {
                // The name check above guards this cast.
                BeDocForm bedocForm = (BeDocForm)this.ActiveMdiChild;
                // ActiveControl is null when nothing in the child has focus. null is neither a
                // ContainerControl nor a TextBox, so the loop and the test below then do nothing.
                Control control = bedocForm.ActiveControl;
                // Descends through nested containers to the innermost focused control. Only a
                // TextBox gets the character; for any other control the click does nothing.
                while (control is ContainerControl)
                {
                    // A nested container with no focused child yields null here, which ends the
                    // loop.
                    control = ((ContainerControl)control).ActiveControl;
                }
                // RichTextBox and other TextBoxBase types fail this test, because only TextBox and
                // classes derived from it match.
                if (control is TextBox)
                {
                    TextBox textBox = (TextBox)control;
                    // SelectedText replaces the selection, or inserts at the caret when nothing is
                    // selected.
                    textBox.SelectedText = e.ClickedItem.Text;
                }
            }
        }

        /// <summary>
        /// Opens the 2017 quota page. The 2017 item in the Tools menu is wired to this handler as
        /// well.
        /// </summary>
        private void tsbQuotaWebPage2017_Click(object sender, EventArgs e)
        {
            // Launches IEXPLORE.EXE by name; Process.Start throws if that program cannot be found.
            System.Diagnostics.Process.Start("IEXPLORE.EXE", "http://203.0.113.10/2017jjyj.asp#");
        }

        /// <summary>
        /// Opens the 2024 quota page. The 2024 item in the Tools menu is wired to this handler as
        /// well.
        /// </summary>
        private void tsbQuotaWebPage2024_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("IEXPLORE.EXE", "http://203.0.113.10/2024jjyj.asp#");
        }

        /// <summary>
        /// 新建文件
        /// </summary>
        private void Run_New()
        {
            // An empty path makes CreateEngineeringManager build a new project in a temp folder.
            TelneLix.EngineeringManage manager = this.CreateEngineeringManager("");
            // CreateEngineeringTree builds the tree that BeDocForm displays. OpenBeDoc and
            // ImportBePro build their trees in the same way before creating the window.
            TelneLix.EngineeringNode root = manager.CreateEngineeringTree();
            // Each project window gets this form, its own manager and the root of its own tree.
            BeDocForm beDoc = new BeDocForm(this, manager, root);
            // Show is not modal, so this method returns at once and several projects can be open
            // side by side.
            beDoc.Show();
        }

        /// <summary>
        /// 打开文件
        /// </summary>
        private void Run_Open()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = Global.ReadOpenPath(); //设置初始路径
            // Both the current .gtbx and the older .gtb are listed, and OpenBeDoc then picks the
            // route by extension.
            openFileDialog.Filter = "BePro文档（*.gtbx;*.gtb）|*.gtbx;*.gtb|All files (*.*)|*.*"; //设置文件类型
            openFileDialog.FilterIndex = 1;  //设置默认文件类型显示顺序
            openFileDialog.Title = "打开套价工程项目";
            // Cancel leaves everything as it was. The remembered folder is updated only inside
            // OpenBeDoc, after a file has been chosen.
            if (openFileDialog.ShowDialog() == DialogResult.OK) //点了打开
            {
                this.OpenBeDoc(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// Shared open path for the dialog, the start-up argument and WM_COPYDATA. It records the
        /// folder, drops a read-only flag, then routes by extension: a .gtbx that is already open
        /// is brought forward, otherwise it is extracted, backed up and shown; a .gtb is converted
        /// by ImportBePro; anything else is refused with a message.
        /// </summary>
        private void OpenBeDoc(string path)
        {
            // The folder becomes the initial folder of the next dialog, even when opening fails
            // later.
            Global.SaveOpenPath(Path.GetDirectoryName(path));

            //去除只读属性   
            FileAttributes fileAttributes = File.GetAttributes(path);
            // Only a file that carries ReadOnly is reset. Files without that flag keep all of
            // their attributes untouched.
            if (fileAttributes.HasFlag(FileAttributes.ReadOnly))  //文件属性包含只读
            {
                // Setting Normal replaces every attribute, not only ReadOnly; hidden and archive
                // flags are cleared as well.
                File.SetAttributes(path, FileAttributes.Normal);
            }

            // The match is case-sensitive, so "PLAN.GTBX" goes to the default branch.
            switch (Path.GetExtension(path))
            {
                case ".gtbx":
                    // Stays false unless an open window already shows this same path.
                    bool isOpening = false;
                    // Assumes every MDI child is a BeDocForm. The match compares the path text
                    // exactly.
                    foreach (BeDocForm beDocForm in this.MdiChildren)
                    {
                        // Example: D:\jobs\plan.gtbx and d:\jobs\plan.gtbx are different strings,
                        // so a file reached by both spellings opens in two windows.
                        if (beDocForm.Engineering == path)
                        {
                            // Bringing the existing window forward keeps a second manager from
                            // being created over the same working directory.
                            beDocForm.Activate();
                            isOpening = true;
                            break;
                        }
                    }
                    if (!isOpening)
                    {
                        #region 正常读取
                        // Extraction, and the restore prompt for a working directory left beside
                        // the file, both happen inside CreateEngineeringManager.
                        TelneLix.EngineeringManage manager = this.CreateEngineeringManager(path);
                        // null means extraction failed and the error has already been shown.
                        if (manager == null)
                        {
                            // Leaves the switch, so no backup copy is made and no window opens.
                            break;
                        }
                        TelneLix.EngineeringNode root;
                        try
                        {
                            // The try covers only tree building. Errors from the backup copy or
                            // from the BeDocForm constructor below are not caught here.
                            root = manager.CreateEngineeringTree();
                        }
                        catch
                        {
                            MessageBox.Show("    构造工程目录时发生错误，可能是索引和数据有损坏。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            // return and break end the method in the same way here, because
                            // nothing follows the switch.
                            return;
                        }

                        //在Bak目录保留包含隐藏数据的原文件
                        if (manager.Engineering != "")
                        {
                            // One backup folder per day under Bak. The copy is the file as it was
                            // before this session's edits. Clashing names get a counter:
                            // plan.gtbx, plan(1).gtbx, plan(2).gtbx.
                            string bakPath = Global.ApplicationStartupPath + "\\Bak\\" + DateTime.Now.Date.ToShortDateString();
                            // The folder name follows the current culture's short date pattern.
                            // CreateDirectory does nothing when the folder exists, so every open
                            // on the same day writes into the same folder.
                            Directory.CreateDirectory(bakPath);
                            // cycle counts up from 1 for each clash, so the first free suffix
                            // wins.
                            int cycle = 0;
                            string destFile = Path.Combine(bakPath, Path.GetFileName(path));
                            while (File.Exists(destFile))
                            {
                                destFile = Path.GetFileNameWithoutExtension(path) + string.Format("({0})", ++cycle) + Path.GetExtension(path);
                                destFile = Path.Combine(bakPath, destFile);
                            }
                            // Copies without overwrite, into the name that the loop above found
                            // free. An exception here propagates out of OpenBeDoc and no window
                            // opens.
                            File.Copy(path, destFile);
                        }

                        BeDocForm beDoc = new BeDocForm(this, manager, root);
                        // The window opens only after the backup copy exists.
                        beDoc.Show();
                        #endregion
                    }
                    break;

                case ".gtb":
                    // ImportBePro shows its own messages and opens its own window for the
                    // converted project; nothing more happens here.
                    this.ImportBePro(path);
                    break;

                default:
                    // Reached for every other extension. The remembered folder was already updated
                    // above, so the next dialog still starts in this folder.
                    MessageBox.Show("    文件类型错误，此文件不是好帮手套价工程文档。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }
        }

        /// <summary>
        /// CreateEngineeringManager 创建工程管理器
        /// </summary>
        /// <returns></returns>
        TelneLix.EngineeringManage CreateEngineeringManager(string engineering)
        {
            // Returns a manager for an existing .gtbx when engineering is a path, or for a new
            // project in a fresh temp directory when it is "". Returns null when extraction fails,
            // after showing the error.
            TelneLix.EngineeringManage manager = null;
            // Template paths in the system data folder. ImportBePro builds the same pair for the
            // manager it creates.
            string DPath = Global.SysDataDirection + "\\BeTemplate.dxgc";
            string CPath = Global.SysDataDirection + "\\BeTemplate.dwgc";

            //如果存在文件夹DecompressDirection，即认为非正常退出，提示修复
            if (engineering != "")
            {
                // FileInfo resolves the path, so DirectoryName gives the full folder even when
                // engineering is relative.
                FileInfo fileInfo = new FileInfo(engineering);
                // For D:\jobs\plan.gtbx the working directory is D:\jobs\$plan.gtbx.
                string decompressDirection = fileInfo.DirectoryName + "\\$" + fileInfo.Name;

                if (Directory.Exists(decompressDirection))
                {
                    // The dialog is disposed by the using block once its answer has been read.
                    using (RestoreMassageBox messageBox = new RestoreMassageBox())
                    {
                        //弹出提示框
                        DialogResult dialogResult = messageBox.ShowDialog();

                        //如果选是
                        if (dialogResult == DialogResult.Yes)
                        {
                            //重命令解压目录
                            string preName = fileInfo.DirectoryName + "\\$恢复的－" + fileInfo.Name.Remove(fileInfo.Name.Length - fileInfo.Extension.Length);
                            // cycle numbers clashes, and the first free name is taken.
                            int cycle = 0;
                            // The renamed directory is $恢复的－plan.gtbx, or $恢复的－plan(1).gtbx when
                            // that name is taken. The project then opens from the renamed
                            // directory, and the packed file is not read.
                            string suffName = preName + fileInfo.Extension;
                            while (Directory.Exists(suffName))
                            {
                                suffName = string.Format("{0}({1}){2}", preName, ++cycle, fileInfo.Extension);
                            }
                            DirectoryInfo renameDirectory = new DirectoryInfo(decompressDirection);
                            // MoveTo renames within the same folder, which frees the plain $name
                            // directory for the next normal open of this file.
                            renameDirectory.MoveTo(suffName);

                            manager = new TelneLix.EngineeringManage(suffName, DPath, CPath, TelneLix.ApplicationType.Be);
                        }
                    }
                }

                //解压工程文件
                if (manager == null)
                {
                    // Reached for a normal extraction, and also when the restore prompt was
                    // declined; in that case the old directory is still in place.
                    try
                    {
                        // The five-argument form receives both the packed file and the directory
                        // to extract it into.
                        manager = new TelneLix.EngineeringManage(engineering, decompressDirection, DPath, CPath, TelneLix.ApplicationType.Be);
                    }
                    catch
                    {
                        // manager stays null after the message, which tells OpenBeDoc to stop
                        // without opening a window.
                        MessageBox.Show("   文件无法正常打开，可能已经损坏或不是指定的格式。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            else
            {
                // New projects live in a GUID-named folder under the temp directory. SaveAsGtbx
                // recognises this case by the folder's parent.
                string decompressDirection = string.Format("{0}\\{1}", Global.TempDirection, Guid.NewGuid());
                // Guid.NewGuid gives each new project its own folder name, so two new projects
                // never share a working directory.
                manager = new TelneLix.EngineeringManage(decompressDirection, DPath, CPath, TelneLix.ApplicationType.Be);
            }
            // null only after a failed extraction. The new-project and restore branches do not
            // catch exceptions, so failures there propagate to the caller.
            return manager;
        }

        /// <summary>
        /// 保存文件
        /// </summary>
        private void Run_Save()
        {
            // Does nothing unless the active child is a BeDocForm holding a manager.
            if (this.ActiveMdiChild != null && this.ActiveMdiChild.GetType().Name == "BeDocForm")
            {
                BeDocForm beDoc = (BeDocForm)this.ActiveMdiChild;
                // A window whose manager is null is skipped without a message.
                if (beDoc.EngineeringManage != null)
                {
                    // Save decides the target itself. No dialog is shown here, unlike SaveAsGtbx
                    // and SaveAsGtb.
                    beDoc.Save();
                }
            }
        }

        /// <summary>
        /// SaveAsGtbx 另存为2020版.gtbx
        /// </summary>
        private void SaveAsGtbx()
        {
            // Proposes a name, refuses files that already exist (OverwritePrompt is off), points
            // the manager at the new path and saves. Cancel leaves the document untouched.
            if (this.ActiveMdiChild != null && this.ActiveMdiChild.GetType().Name == "BeDocForm")
            {
                BeDocForm beDoc = (BeDocForm)this.ActiveMdiChild;
                if (beDoc.EngineeringManage != null)
                {
                    #region 保存文件对话框
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.InitialDirectory = Global.ReadOpenPath(); //设置初始路径
                    // Only .gtbx is offered, so the dialog appends that extension when the user
                    // types a name without one.
                    saveFileDialog.Filter = "2020版格式（*.gtbx）|*.gtbx"; //设置文件类型
                    saveFileDialog.FilterIndex = 1;  //设置默认文件类型显示顺序
                    saveFileDialog.Title = "另存为.gtbx";
                    saveFileDialog.OverwritePrompt = false; //禁止系统自动提示文件已存在

                    string fileName = "";
                    // The proposed name comes, in order, from the packed file, from the project
                    // name of a new project that was never saved, or from the working-directory
                    // name of a restored one.
                    if (beDoc.EngineeringManage.Engineering != "")
                    {
                        FileInfo fileInfo = new FileInfo(beDoc.EngineeringManage.Engineering);
                        // Replace removes every occurrence of the extension text, not just the
                        // end: "a.gtbx.gtbx" gives "a".
                        fileName = fileInfo.Name.Replace(fileInfo.Extension, "");
                    }
                    else
                    {
                        DirectoryInfo di = new DirectoryInfo(beDoc.EngineeringManage.DeCompressDirection);
                        // Exact string comparison: Global.TempDirection must match DirectoryInfo's
                        // spelling, with no trailing separator.
                        if (di.Parent.FullName == Global.TempDirection)
                        {
                            // For a project that was never saved, the project name read from the
                            // root becomes the proposal.
                            fileName = beDoc.EngineeringManage.ExtractGcmc(beDoc.EngineeringManage.Root);
                        }
                        else
                        {
                            // "$plan(1).gtbx" → "plan(1)": the ".gtbx" and the leading "$" are
                            // stripped.
                            fileName = di.Name.Replace(".gtbx", "").Substring(1);
                        }
                    }

                    int cycle = 0;
                    // The first proposal is the plain name; the loop below adds a counter only
                    // when that name clashes.
                    saveFileDialog.FileName = fileName + ".gtbx";
                    // The proposal skips names already taken in the initial folder: plan.gtbx,
                    // plan(1).gtbx, plan(2).gtbx.
                    while (File.Exists(saveFileDialog.InitialDirectory + "\\" + saveFileDialog.FileName))
                    {
                        saveFileDialog.FileName = string.Format("{0}({1}).gtbx", fileName, ++cycle);
                    }

                    while (true)
                    {
                        // Cancel returns before any change to the manager, so the document keeps
                        // its current target.
                        if (saveFileDialog.ShowDialog() != DialogResult.OK) { return; }
                        FileInfo newFile = new FileInfo(saveFileDialog.FileName);
                        // A name that does not exist yet ends the loop and is accepted.
                        if (!newFile.Exists) { break; }
                        string mstr = string.Format("文件“{0}”已存在，请重新命名。", newFile.Name.Replace(newFile.Extension, ""));
                        MessageBox.Show(mstr, "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        // The reopened dialog starts with an empty name rather than the rejected
                        // one.
                        saveFileDialog.FileName = "";
                    }
                    // The manager takes the new path before Save, so from then on the document is
                    // bound to the new file.
                    beDoc.EngineeringManage.Engineering = saveFileDialog.FileName;
                    #endregion

                    // Save runs only after the dialog has produced a name that did not exist when
                    // it was checked.
                    beDoc.Save();
                }
            }
        }

        /// <summary>
        /// 【菜单】新建点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuFile_New_Click(object sender, EventArgs e)
        {
            this.Run_New();
        }

        /// <summary>
        /// 【菜单】打开点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuFile_Open_Click(object sender, EventArgs e)
        {
            this.Run_Open();
        }

        /// <summary>
        /// 【菜单】保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuFile_Save_Click(object sender, EventArgs e)
        {
            this.Run_Save();
        }

        /// <summary>
        /// 【菜单】另存为
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuFile_SaveAs_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Closes the whole File menu before the dialog opens. Items are matched by Name.
            this.mnuFile.HideDropDown();
            if (e.ClickedItem.Name == "mnuSaveAsGtbx")
            {
                this.SaveAsGtbx();
            }
            else if (e.ClickedItem.Name == "mnuSaveAs_Gtb")
            {
                this.SaveAsGtb();
            }
        }

        private void mnuFile_Exit_Click(object sender, EventArgs e)
        {
            // Close raises the usual closing events, so each MDI child gets its own FormClosing
            // first and can cancel the exit.
            this.Close();
        }

        private void mnuQuotaWebPage2024_Click(object sender, EventArgs e)
        {
            // Same launch as tsbQuotaWebPage2024_Click.
            System.Diagnostics.Process.Start("IEXPLORE.EXE", "http://203.0.113.10/2024jjyj.asp#");
        }

        private void mnuQuotaWebPage2017_Click(object sender, EventArgs e)
        {
            // Same launch as tsbQuotaWebPage2017_Click.
            System.Diagnostics.Process.Start("IEXPLORE.EXE", "http://203.0.113.10/2017jjyj.asp#");
        }

        private void mnuCreategtbxAssociation_Click(object sender, EventArgs e)
        {
            // The confirmation follows unconditionally. An exception from the call leaves the
            // handler before the message is shown.
            Global.CreateFileAssociation();
            MessageBox.Show("已完成对.gtbx文件关联的重建，请重启系统后测试效果。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void mnuWindow_Cascade_Click(object sender, EventArgs e)
        {
            // Arranges every open project window. The Window menu also lists them, because it is
            // set as the menu's MdiWindowListItem.
            this.LayoutMdi(MdiLayout.Cascade);
        }

        private void mnuWindow_TileHorizontal_Click(object sender, EventArgs e)
        {
            this.LayoutMdi(MdiLayout.TileHorizontal);
        }

        private void mnuWindow_TileVertical_Click(object sender, EventArgs e)
        {
            this.LayoutMdi(MdiLayout.TileVertical);
        }

        private void mnuHelp_About_Click(object sender, EventArgs e)
        {
            using (AboutBox aboutBox = new AboutBox())
            {
                // Modal; the using block disposes the box once it closes.
                aboutBox.ShowDialog();
            }
        }

        #region 导入BePro工程文件

        /// <summary>
        /// Converts a .gtb database into a new .gtbx project and opens it. The order matters:
        /// repair the file, build the project tree and its gcid → file map, then, for each entry,
        /// read that gcid's rows, load the matching project file and copy into it. Budget content
        /// is copied only for entries whose Dwgc is true; the others receive their Info fields
        /// only.
        /// </summary>
        void ImportBePro(string _gtb)
        {
            // The OLE DB provider opens the .gtb as an Access database. The using block closes the
            // connection even if the conversion below throws.
            using (OleDbConnection connection = new OleDbConnection(string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", _gtb)))
            {
                #region 修复minidb文件

                try
                {
                    // Open and both repairs share one try, so a failure in any of them stops the
                    // import before a working directory or manager exists.
                    connection.Open();
                    // The repairs write into the chosen .gtb itself, so its schema changes even if
                    // the converted project is never kept.
                    this.ImportBeProRepairMdbConstruct(connection);
                    // Runs after the schema repair, because its Cost cleanup needs the GCID column
                    // that ImportBeProRepairMdbConstruct may have just added.
                    this.ImportBeProRepairMdbDataError(connection);
                }
                catch
                {
                    MessageBox.Show("文件出现严重错误，请联系开发商尝试修复。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Closed explicitly before return; the using block would close it as well.
                    connection.Close();
                    return;
                }

                #endregion

                #region 创建引擎管理器及项目目录树
                // Only the folder and the name of the .gtb are used, to place the working
                // directory beside it.
                FileInfo fileInfo = new FileInfo(_gtb);
                // The working directory sits beside the .gtb. D:\jobs\plan.gtb uses
                // D:\jobs\$plan.gtbx, then $plan_1.gtbx or $plan_2.gtbx when taken. This is the
                // same "$name" form that CreateEngineeringManager checks for.
                string decompressDirection = fileInfo.DirectoryName + "\\$" + fileInfo.Name.Replace(fileInfo.Extension, ".gtbx");
                // cycle numbers clashes so that an existing $name.gtbx folder is never reused.
                int cycle = 0;

                while (Directory.Exists(decompressDirection))
                {
                    string fileName = fileInfo.Name.Replace(fileInfo.Extension, "");
                    decompressDirection = string.Format("{0}\\${1}_{2}.gtbx", fileInfo.DirectoryName, fileName, ++cycle);
                }

                string DPath = Global.SysDataDirection + "\\BeTemplate.dxgc";
                string CPath = Global.SysDataDirection + "\\BeTemplate.dwgc";
                // Same four-argument form that Run_New uses for a new project, rooted beside the
                // .gtb instead of in the temp folder.
                TelneLix.EngineeringManage manager = new TelneLix.EngineeringManage(decompressDirection, DPath, CPath, TelneLix.ApplicationType.Be);

                // Keys are source gcids and values the project files they were written to. The
                // loop below visits every pair once.
                Dictionary<int, string> dictionary = new Dictionary<int, string>();
                // Fills dictionary and creates the project files. Nothing is copied into them yet.
                this.ImportBeProManager(connection, manager, dictionary);
                #endregion

                // Built once with schema, keys and relations, then refilled for each gcid by
                // ImportBeProReadGTB.
                DataSet _ds = this.ImportBeProConstructDataSet(connection);
                // One BeDoc is reused for every entry. Each Load replaces its content, and it is
                // disposed after the loop.
                BeDoc gtbx = new BeDoc();

                // The progress bar shows only for more than two entries. PerformStep still runs
                // while it is hidden.
                if (dictionary.Count > 2)
                {
                    this.tsbProgressLabel.Text = "正在导入数据：";
                    this.tsbProgressLabel.Visible = true;
                    // Maximum is the number of entries and each entry does one PerformStep, so a
                    // full bar means every entry has been saved.
                    this.tsbProgressBar.Maximum = dictionary.Count;
                    this.tsbProgressBar.Value = 0;
                    this.tsbProgressBar.Step = 1;
                    this.tsbProgressBar.Visible = true;
                    this.MainTool.Refresh();
                }

                // Each pass converts one unit: read its rows, load its file, copy, save.
                foreach (KeyValuePair<int, string> item in dictionary)
                {
                    // Must run before ImportBeProInfo, which reads Info row 0 from _ds.
                    this.ImportBeProReadGTB(connection, item.Key, _ds);
                    // item.Value is the file that ImportBeProRecursiveManager created for this
                    // gcid, or the root file.
                    gtbx.Load(item.Value, false);
                    // Info fields are copied for every entry; fee data is copied as well when the
                    // document is Dwgc.
                    this.ImportBeProInfo(_ds, gtbx);

                    // The entry's type was chosen from the Info row's dwgc column when
                    // ImportBeProRecursiveManager created it.
                    if (gtbx.Dwgc)
                    {
                        // Old-to-new id maps for this unit only. They start empty for every entry,
                        // so ids from different units never meet.
                        Dictionary<int, int> dictionaryZmid = new Dictionary<int, int>();
                        Dictionary<int, int> dictionaryDtid = new Dictionary<int, int>();
                        Dictionary<int, int> dictionaryRsid = new Dictionary<int, int>();

                        #region 预算书
                        // Each new Separate is added with the id of the one added just before it,
                        // 0 for the first, in source xh order. daadx does the same for quotas and
                        // restarts at 0 in every Separate.
                        int daady = 0;

                        // Sorting on xh keeps the source order, which the chaining of AddSeparate
                        // then reproduces in the new document.
                        DataView separateView = new DataView(_ds.Tables["Separate"], "", "xh", DataViewRowState.CurrentRows);
                        foreach (DataRowView separate in separateView)
                        {
                            // AddSeparate gets the new fbid of the previous Separate, or 0 for the
                            // first.
                            DataRow new_fb = gtbx.AddSeparate(daady);
                            daady = (int)new_fb["fbid"];
                            // Field values are copied after the row exists, since the new fbid
                            // comes from AddSeparate.
                            this.ImportBeProSeparate(separate, new_fb);

                            int daadx = 0;

                            // SeparateQuota restricts the view to this Separate's Quota rows.
                            DataView quotaView = separate.CreateChildView("SeparateQuota");
                            quotaView.Sort = "xh";
                            foreach (DataRowView quota in quotaView)
                            {
                                // Must run before ImportBeProQuota and ImportBeProDetail copy the
                                // row values.
                                this.ImportBeProCorrectQuota(quota); //计算定额项直接费

                                // daady now holds the Separate just added, so the quota lands
                                // under it, after the quota added before it.
                                DataRow new_zm = gtbx.AddQuota(daadx, daady);
                                daadx = (int)new_zm["zmid"];
                                // Old ids are primary-key values loaded with AddWithKey, so Add
                                // never meets a repeat within one gcid. The three maps feed the
                                // blog rewrites below.
                                dictionaryZmid.Add((int)quota["zmid"], daadx);
                                this.ImportBeProQuota(quota, new_zm);

                                DataView detailView = quota.CreateChildView("QuotaDetail");
                                foreach (DataRowView detail in detailView)
                                {
                                    // Detail rows are taken in the child view's unsorted order,
                                    // unlike Separate and Quota, which are sorted on xh.
                                    DataRow new_cl = gtbx.AddDetail(new_zm, false);
                                    // dtid comes from the row AddDetail created. The map later
                                    // feeds ImportBeProConvertCombineBlog.
                                    dictionaryDtid.Add((int)detail["dtid"], (int)new_cl["dtid"]);
                                    this.ImportBeProDetail(detail, new_cl);

                                    // Resolve rows are likewise taken in unsorted order.
                                    DataView resolveView = detail.CreateChildView("DetailResolve");
                                    foreach (DataRowView resolve in resolveView)
                                    {
                                        DataRow new_rslv = gtbx.AddResolve(new_cl);
                                        // The rsid map lets Combine blogs reach these rows later.
                                        dictionaryRsid.Add((int)resolve["rsid"], (int)new_rslv["rsid"]);
                                        // The quota's dedh chooses the library from which
                                        // ImportBeProResolve may add Again rows.
                                        this.ImportBeProResolve(resolve, new_rslv, (string)quota["dedh"], gtbx);
                                    }
                                }
                            }
                        }
                        separateView.Dispose();
                        #endregion

                        #region 指定原定额为暂估项
                        // tzxx lists old zmids, which are replaced by the new ids; ids with no
                        // mapping are dropped. Example with 12→3 and 15 unmapped: "12,15" becomes
                        // "3".
                        DataView zg_view = new DataView(gtbx.Ds.Tables["Quota"], "tzxm=True", "", DataViewRowState.CurrentRows);
                        // The view reads the new document's Quota rows, where tzxx still holds ids
                        // from the source file.
                        foreach (DataRowView zg_row in zg_view)
                        {
                            string newstr = "";
                            // tzxx is a comma list of old zmids, e.g. "12,15".
                            string[] arr = ((string)zg_row["tzxx"]).Split(',');
                            foreach (string tzItem in arr)
                            {
                                if (tzItem != "")
                                {
                                    // Convert.ToInt32 throws on a non-numeric entry, which stops
                                    // the import.
                                    int old_zmid = Convert.ToInt32(tzItem);
                                    if (dictionaryZmid.ContainsKey(old_zmid))
                                    {
                                        int new_zmid = dictionaryZmid[old_zmid];
                                        newstr += string.Format(",{0}", new_zmid);
                                    }
                                }
                            }
                            zg_row["tzxx"] = (newstr != "") ? newstr.Substring(1) : "";
                        }
                        zg_view.Dispose();
                        #endregion

                        // Needs all three id maps complete, so it runs after the whole budget book
                        // is copied.
                        this.ImportBeProCombine(_ds.Tables["Combine"], gtbx.Ds.Tables["Combine"], dictionaryZmid, dictionaryDtid, dictionaryRsid);
                        // Reads the blog format that ImportBeProCombine has just written.
                        this.ImportBeProPerfectHjgzBlog(gtbx.Ds.Tables["Combine"], gtbx.Ds.Tables["Detail"]);
                        // Linked Other rows need the new zmids, so this runs after the budget book
                        // has been copied.
                        this.ImportBeProOther(_ds.Tables["Other"], gtbx, dictionaryZmid);
                        // Sbb rows become Equip rows; they use no id maps.
                        this.ImportBeProEquip(_ds.Tables["Sbb"], gtbx.Ds.Tables["Equip"]);

                        #region 工程取费
                        // Every Data row of this gcid is visited, including the summary row with
                        // an empty dedh.
                        DataView dataTableView = new DataView(_ds.Tables["Data"], "", "", DataViewRowState.CurrentRows);
                        foreach (DataRowView dataItem in dataTableView)
                        {
                            // Each Data row's fee tree starts at ParentID 0 and is tagged with
                            // that row's dedh.
                            this.ImportBeProCollect(dataItem.Row, _ds.Tables["Cost"], 0, gtbx.Ds.Tables["Collect"], 0);
                            // OrderCollect runs for each Data row's dedh after that row's Collect
                            // rows have been added.
                            gtbx.OrderCollect(this.ValidStr(dataItem["dedh"]), 0, "", 0);
                        }
                        dataTableView.Dispose();
                        #endregion

                        // Runs once the Combine rows exist, since it follows their blogs into
                        // Detail, Resolve and Again.
                        this.ImportBeProSynchronizeYssjIszc(gtbx); //同步数据后重新设置iszc

                        // Totals are recalculated once all rows are in place.
                        gtbx.WholeCalc();
                    }

                    // Entries without budget content are saved too, so their Info changes are
                    // kept.
                    gtbx.Save();
                    // One step per entry, counted whether or not the bar is shown.
                    this.tsbProgressBar.PerformStep();
                }
                // The connection is closed before the new project opens.
                gtbx.Dispose();
                // The using block would close it too; closing here releases the .gtb before the
                // new window opens.
                connection.Close();

                #region 打开.gtbx
                // The window opens only after every entry has been converted and saved.
                TelneLix.EngineeringNode root = manager.CreateEngineeringTree();
                BeDocForm bedocForm = new BeDocForm(this, manager, root);
                bedocForm.Show();
                #endregion
            }
            // Shown after the window opens and after the using block has released the connection.
            MessageBox.Show("       已从旧文件中成功导入数据，关闭时将存为.gtbx格式文件，建议将旧文件移除，或保存在其它位置，以免产生混淆。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            // The progress controls stay visible until the user dismisses the message above.
            this.tsbProgressLabel.Visible = false;
            this.tsbProgressBar.Visible = false;
            this.MainTool.Refresh();
        }

        /// <summary>
        /// Brings the source file's schema up to what the import reads. Both repair steps write
        /// into the chosen .gtb file itself. Each step checks for its column through the schema
        /// rowset (restrictions: catalog, schema, table, column) and is skipped when the column
        /// exists, so a second run changes nothing.
        /// </summary>
        void ImportBeProRepairMdbConstruct(OleDbConnection connection)
        {
            DataTable schemaTable;

            //为1.86所有版本Quota添加“Ylgs”字段
            schemaTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, "Quota", "Ylgs" });
            // Rows.Count is the number of columns that match the restriction, so 0 means Ylgs is
            // absent.
            if (schemaTable.Rows.Count == 0)
            {
                // Memo is the Access long-text type; the import later reads it through ValidStr.
                string adoString = "ALTER TABLE Quota ADD Ylgs Memo";
                OleDbCommand adoCommand = new OleDbCommand(adoString, connection);
                adoCommand.ExecuteNonQuery();
            }

            //添加Yssj列
            schemaTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, "Combine", "Yssj" });
            if (schemaTable.Rows.Count == 0)
            {
                // Currency DEFAULT 0 gives newly inserted rows a zero yssj.
                string adoString = "ALTER TABLE Combine ADD Yssj Currency DEFAULT 0";
                OleDbCommand adoCommand = new OleDbCommand(adoString, connection);
                adoCommand.ExecuteNonQuery();
                // The DEFAULT only fills rows inserted later, so rows already present get 0
                // explicitly.
                adoCommand = new OleDbCommand("UPDATE Combine SET Yssj = 0", connection);
                adoCommand.ExecuteNonQuery();
            }

            //Data添加TypeFilter列
            schemaTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, "Data", "TypeFilter" });
            if (schemaTable.Rows.Count == 0)
            {
                // Char(100) holds the filter text that ImportBeProInfo copies into a Data row's
                // expr.
                string adoString = "ALTER TABLE Data ADD TypeFilter Char(100)";
                OleDbCommand adoCommand = new OleDbCommand(adoString, connection);
                adoCommand.ExecuteNonQuery();
            }

            //Cost添加GCID列
            schemaTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, "Cost", "GCID" });
            if (schemaTable.Rows.Count == 0)
            {
                // Int, matching the Integer parameters used for gcid in the UPDATE below and in
                // the repairs that follow.
                OleDbCommand adoCommand = new OleDbCommand("ALTER TABLE Cost ADD GCID Int", connection);
                adoCommand.ExecuteNonQuery();
                // Fills the new GCID from Data: every Cost row whose daid equals a Data id takes
                // that Data row's gcid.
                adoCommand = new OleDbCommand("SELECT * FROM Data", connection);
                // Data rows are read one at a time while the updates run on the same connection.
                using (OleDbDataReader oleDbDataReader = adoCommand.ExecuteReader())
                {
                    while (oleDbDataReader.Read())
                    {
                        // A fresh command per Data row keeps its two parameters from piling up
                        // across rows.
                        adoCommand = new OleDbCommand("UPDATE Cost SET gcid=@gcid WHERE daid=@daid", connection);
                        adoCommand.Parameters.Add("@gcid", OleDbType.Integer).Value = oleDbDataReader["gcid"];
                        // Data's own id is matched against Cost.daid; the source values are passed
                        // on unchanged as objects.
                        adoCommand.Parameters.Add("@daid", OleDbType.Integer).Value = oleDbDataReader["id"];
                        adoCommand.ExecuteNonQuery();
                    }
                }
            }

            //Cost添加Print列
            schemaTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, "Cost", "Print" });
            if (schemaTable.Rows.Count == 0)
            {
                // Bit DEFAULT True makes every newly inserted Cost row printable.
                OleDbCommand adoCommand = new OleDbCommand("ALTER TABLE Cost ADD Print Bit DEFAULT True", connection);
                adoCommand.ExecuteNonQuery();
                // As with Yssj, existing rows get True explicitly.
                adoCommand = new OleDbCommand("UPDATE Cost SET Print=True", connection);
                adoCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes run parent first. Quota rows without a Separate go first, then Detail rows
        /// without a Quota (this also catches Detail rows orphaned by the first delete), then
        /// Resolve rows without a Detail. Reordering would leave orphans that make Fill throw.
        /// </summary>
        void ImportBeProRepairMdbDataError(OleDbConnection connection)
        {
            string adoString;
            //删除孤儿Quota记录
            adoString = "SELECT DISTINCT Quota.FBID FROM Quota LEFT JOIN Separate ON Quota.FBID = Separate.FBID WHERE Separate.FBID IS NULL";
            using (OleDbCommand adoCommand = new OleDbCommand(adoString, connection))
            {
                using (OleDbDataReader oleDbDataReader = adoCommand.ExecuteReader())
                {
                    while (oleDbDataReader.Read())
                    {
                        // A new command per orphan key, run while the reader on the same
                        // connection is still open.
                        OleDbCommand oleDbDataReaderCommand = new OleDbCommand("DELETE FROM Quota WHERE fbid = @fbid", connection);
                        oleDbDataReaderCommand.Parameters.Add("@fbid", OleDbType.Integer).Value = (int)oleDbDataReader["fbid"];
                        oleDbDataReaderCommand.ExecuteNonQuery();
                    }
                }
            }

            //删除孤儿Detail记录
            adoString = "SELECT DISTINCT Detail.ZMID FROM Detail LEFT JOIN Quota ON Detail.ZMID = Quota.ZMID WHERE Quota.ZMID IS NULL";
            using (OleDbCommand OleDbCommand = new OleDbCommand(adoString, connection))
            {
                using (OleDbDataReader oleDbDataReader = OleDbCommand.ExecuteReader())
                {
                    while (oleDbDataReader.Read())
                    {
                        // Removes every Detail row of one missing quota at once.
                        OleDbCommand oleDbDataReaderCommand = new OleDbCommand("DELETE FROM Detail WHERE zmid = @zmid", connection);
                        oleDbDataReaderCommand.Parameters.Add("@zmid", OleDbType.Integer).Value = (int)oleDbDataReader["zmid"];
                        oleDbDataReaderCommand.ExecuteNonQuery();
                    }
                }
            }

            //删除孤儿Resolve记录
            adoString = "SELECT DISTINCT Resolve.DTID FROM Resolve LEFT JOIN Detail ON Resolve.DTID = Detail.DTID WHERE Detail.DTID IS NULL";
            using (OleDbCommand adoCommand = new OleDbCommand(adoString, connection))
            {
                using (OleDbDataReader oleDbDataReader = adoCommand.ExecuteReader())
                {
                    while (oleDbDataReader.Read())
                    {
                        // Removes every Resolve row of one missing Detail at once.
                        OleDbCommand oleDbDataReaderCommand = new OleDbCommand("DELETE FROM Resolve WHERE dtid = @dtid", connection);
                        oleDbDataReaderCommand.Parameters.Add("@dtid", OleDbType.Integer).Value = (int)oleDbDataReader["dtid"];
                        oleDbDataReaderCommand.ExecuteNonQuery();
                    }
                }
            }

            //删除GCID为NULL的孤儿Cost记录
            adoString = "DELETE FROM Cost WHERE Cost.GCID IS NULL";
            // Runs after ImportBeProRepairMdbConstruct, so GCID exists. Cost rows that could not
            // be matched to a Data row are still NULL here and are removed.
            using (OleDbCommand adoCommand = new OleDbCommand(adoString, connection))
            {
                // A single DELETE; no reader is needed.
                adoCommand.ExecuteNonQuery();
            }

            //删除孤儿Cost记录
            adoString = "SELECT DISTINCT Cost.GCID, Cost.DAID FROM Cost LEFT JOIN Data ON (Cost.GCID = Data.GCID) AND (Cost.DAID = Data.ID) WHERE Data.ID IS NULL";
            // A Cost row is kept only when both gcid and daid match a Data row.
            using (OleDbCommand adoCommand = new OleDbCommand(adoString, connection))
            {
                using (OleDbDataReader oleDbDataReader = adoCommand.ExecuteReader())
                {
                    while (oleDbDataReader.Read())
                    {
                        // Both keys must match the returned pair, so only that unmatched
                        // combination is removed.
                        OleDbCommand oleDbDataReaderCommand = new OleDbCommand("DELETE FROM Cost WHERE gcid = @gcid AND daid = @daid", connection);
                        oleDbDataReaderCommand.Parameters.Add("@gcid", OleDbType.Integer).Value = oleDbDataReader["gcid"];
                        oleDbDataReaderCommand.Parameters.Add("@daid", OleDbType.Integer).Value = oleDbDataReader["daid"];
                        oleDbDataReaderCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// 读数据库文件，将工程目录导入到套价器
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="manager"></param>
        /// <param name="dictionary"></param>
        void ImportBeProManager(OleDbConnection connection, TelneLix.EngineeringManage manager, Dictionary<int, string> dictionary)
        {
            // Starts the walk at Parent 0 with an empty guid. It fills dictionary with gcid →
            // project file.
            this.ImportBeProRecursiveManager(connection, 0, "", manager, dictionary);
        }

        /// <summary>
        /// Walks Info top-down by Parent, in Xh order. Rows met while guid is empty map to
        /// manager.Root. Deeper rows get a new project entry under the file named by guid. Every
        /// row that yields a project file is added to dictionary by gcid. A dwgc row becomes a Qd
        /// leaf and is not descended into.
        /// </summary>
        void ImportBeProRecursiveManager(OleDbConnection connection, int parent, string guid, TelneLix.EngineeringManage manager, Dictionary<int, string> dictionary)
        {
            // ORDER BY Xh keeps sibling order, so new entries are created in the source order.
            using (OleDbCommand adoCommand = new OleDbCommand("SELECT * FROM Info WHERE Parent=@parent ORDER BY Xh", connection))
            {
                // parent is bound to the statement's one placeholder.
                adoCommand.Parameters.Add("@parent", OleDbType.Char).Value = parent;
                using (OleDbDataReader oleDbDataReader = adoCommand.ExecuteReader())
                {
                    while (oleDbDataReader.Read())
                    {
                        // The cast needs a non-null dwgc. The flag fixes both the new entry's type
                        // and whether the walk descends.
                        TelneLix.EngineeringType engineeringType = ((bool)oleDbDataReader["dwgc"]) ? TelneLix.EngineeringType.Dwgc : TelneLix.EngineeringType.Dxgc;
                        // Example: Info rows gcid 1 with Parent 0, and gcid 2 and 3 with Parent 1.
                        // Row 1 maps to manager.Root; the walk under 1 receives the root file's
                        // name as guid, so rows 2 and 3 become new entries under the root.
                        string engineering = manager.Root;
                        if (guid != "")
                        {
                            // NewEngineering creates the entry under the file named by guid and
                            // returns its path, or "" when nothing was created.
                            engineering = manager.NewEngineering(guid, engineeringType);
                        }
                        // An empty result is not recorded, and that row's children are attached
                        // under the current guid.
                        if (engineering != "")
                        {
                            dictionary.Add((int)oleDbDataReader["gcid"], engineering);
                        }
                        if(engineeringType != TelneLix.EngineeringType.Dwgc)
                        {
                            if (engineering != "")
                            {
                                FileInfo fileInfo = new FileInfo(engineering);
                                // The child guid is the project file name without its extension.
                                this.ImportBeProRecursiveManager(connection, (int)oleDbDataReader["gcid"], fileInfo.Name.Replace(fileInfo.Extension, ""), manager, dictionary);
                            }
                            else
                            {
                                this.ImportBeProRecursiveManager(connection, (int)oleDbDataReader["gcid"], guid, manager, dictionary);
                            }
                        }
                    }
                    // The using block would close the reader too.
                    oleDbDataReader.Close();
                }
            }
        }

        /// <summary>
        /// 创建原始DataSet结构对象
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        DataSet ImportBeProConstructDataSet(OleDbConnection connection)
        {
            // Table creation order is also the fill order in ImportBeProReadGTB. Separate comes
            // before Quota, Quota before Detail and Detail before Resolve, so parents are loaded
            // before their children.
            DataSet _ds = new DataSet();
            // One adapter is reused for every table by swapping CommandText.
            using (OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter())
            {
                oleDbDataAdapter.SelectCommand = new OleDbCommand();
                oleDbDataAdapter.SelectCommand.Connection = connection;
                oleDbDataAdapter.SelectCommand.CommandType = CommandType.Text;
                oleDbDataAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                // Each statement filters on the table's key column. FillSchema reads only columns
                // and keys, never rows.
                oleDbDataAdapter.SelectCommand.CommandText = "SELECT * FROM Info WHERE Gcid = 0";
                // Only the schema is read. AddWithKey sets the primary keys that Rows.Find relies
                // on, and the WHERE clause keeps the statement from returning rows.
                oleDbDataAdapter.FillSchema(_ds, SchemaType.Source, "Info");
                oleDbDataAdapter.SelectCommand.CommandText = "SELECT * FROM Data WHERE Gcid = 0";
                oleDbDataAdapter.FillSchema(_ds, SchemaType.Source, "Data");
                oleDbDataAdapter.SelectCommand.CommandText = "SELECT * FROM Separate WHERE Fbid = 0";
                oleDbDataAdapter.FillSchema(_ds, SchemaType.Source, "Separate");
                oleDbDataAdapter.SelectCommand.CommandText = "SELECT * FROM Quota WHERE Zmid = 0";
                oleDbDataAdapter.FillSchema(_ds, SchemaType.Source, "Quota");
                oleDbDataAdapter.SelectCommand.CommandText = "SELECT * FROM Detail WHERE Dtid = 0";
                oleDbDataAdapter.FillSchema(_ds, SchemaType.Source, "Detail");
                oleDbDataAdapter.SelectCommand.CommandText = "SELECT * FROM Resolve WHERE Rsid = 0";
                oleDbDataAdapter.FillSchema(_ds, SchemaType.Source, "Resolve");
                oleDbDataAdapter.SelectCommand.CommandText = "SELECT * FROM Combine WHERE Cbid = 0";
                oleDbDataAdapter.FillSchema(_ds, SchemaType.Source, "Combine");
                oleDbDataAdapter.SelectCommand.CommandText = "SELECT * FROM Other WHERE Qtid = 0";
                oleDbDataAdapter.FillSchema(_ds, SchemaType.Source, "Other");
                oleDbDataAdapter.SelectCommand.CommandText = "SELECT * FROM Sbb WHERE Sbid = 0";
                oleDbDataAdapter.FillSchema(_ds, SchemaType.Source, "Sbb");
                oleDbDataAdapter.SelectCommand.CommandText = "SELECT * FROM Cost WHERE ID = 0";
                // Cost can later be filtered by Gcid only because ImportBeProRepairMdbConstruct
                // added that column.
                oleDbDataAdapter.FillSchema(_ds, SchemaType.Source, "Cost");
            }
            // These relations back CreateChildView, GetParentRow and GetChildRows below. Adding a
            // relation also adds a foreign-key constraint, so Fill rejects child rows whose parent
            // is missing. That is why ImportBeProRepairMdbDataError removes orphan Quota, Detail
            // and Resolve rows before any read.
            _ds.Relations.Add("SeparateQuota", _ds.Tables["Separate"].Columns["Fbid"], _ds.Tables["Quota"].Columns["Fbid"]);
            // Quota rows are the parents of Detail rows through Zmid.
            _ds.Relations.Add("QuotaDetail", _ds.Tables["Quota"].Columns["Zmid"], _ds.Tables["Detail"].Columns["Zmid"]);
            _ds.Relations.Add("DetailResolve", _ds.Tables["Detail"].Columns["Dtid"], _ds.Tables["Resolve"].Columns["Dtid"]);
            // The same DataSet is reused for every gcid; only its rows change.
            return _ds;
        }

        /// <summary>
        /// Clears every table and refills it with the rows of one gcid, so _ds only ever holds one
        /// project at a time. Each table named here needs a Gcid column.
        /// </summary>
        void ImportBeProReadGTB(OleDbConnection connection, int gcid, DataSet _ds)
        {
            // Clear removes the rows but keeps columns, keys and relations.
            _ds.Clear();
            foreach (DataTable table in _ds.Tables)
            {
               // gcid is an int, so formatting it into the text cannot change the shape of the
               // statement.
               string cmdText = string.Format("SELECT * FROM `{0}` WHERE Gcid = {1}", table.TableName, gcid);
                // A new adapter per table. Table names come from the DataSet built above, not from
                // the file.
                using (OleDbDataAdapter adapter = new OleDbDataAdapter(cmdText, connection))
                {
                    adapter.SelectCommand.CommandType = CommandType.Text;
                    // With primary keys loaded, Fill merges a row whose key is already present
                    // instead of adding a second copy.
                    adapter.Fill(_ds, table.TableName);
                }
            }
        }

        /// <summary>
        /// Copies one Info row into the document's Info row, renaming gcbh→bdbh, bzrq→gxrq and
        /// qtmc→qtbt. The lookup by "info" finds "Info" because DataTableCollection ignores case
        /// when the name is unique. Both tables must hold at least one row, and the direct casts
        /// throw on DBNull.
        /// </summary>
        void ImportBeProInfo(DataSet _ds, BeDoc gtbx)
        {
            // Rows[0] is the Info row just filled for this gcid.
            DataRow info = _ds.Tables["info"].Rows[0];
            // The new document's Info row is overwritten field by field; fields not listed keep
            // the values they had after Load.
            DataRow newGtbxInfo = gtbx.Ds.Tables["info"].Rows[0];
            newGtbxInfo["gcmc"] = this.ValidStr(info["gcmc"]);
            newGtbxInfo["bdbh"] = this.ValidStr(info["gcbh"]);
            // zybh and hlws are unboxed as byte, so the source columns must hold byte values.
            newGtbxInfo["zybh"] = (byte)info["zybh"];
            newGtbxInfo["wjlb"] = ValidStr(info["wjlb"]);
            newGtbxInfo["dedh"] = ValidStr(info["dedh"]);
            newGtbxInfo["zrdw"] = (bool)info["zrdw"];
            newGtbxInfo["isss"] = (bool)info["isss"];
            newGtbxInfo["istd"] = (bool)info["istd"];
            newGtbxInfo["hlws"] = (byte)info["hlws"];
            newGtbxInfo["zbmc"] = ValidStr(info["zbmc"]);
            // jzmj goes through Convert, so any numeric column type is accepted, unlike the
            // decimal fields that are unboxed directly.
            newGtbxInfo["jzmj"] = Convert.ToDecimal(info["jzmj"]);
            newGtbxInfo["zbdw"] = ValidStr(info["zbdw"]);
            newGtbxInfo["gxrq"] = (DateTime)info["bzrq"];
            newGtbxInfo["zjqz"] = (bool)info["zjqz"];
            newGtbxInfo["qtbt"] = this.ValidStr(info["qtmc"]);
            newGtbxInfo["iszd"] = (bool)info["iszd"];
            newGtbxInfo["zdbt"] = this.ValidStr(info["zdbt"]);
            newGtbxInfo["dyrq"] = (bool)info["dyrq"];
            newGtbxInfo["dyrj"] = (bool)info["dyrj"];
            newGtbxInfo["dyb5"] = (bool)info["dyb5"];
            newGtbxInfo["jsdw"] = ValidStr(info["jsdw"]);
            newGtbxInfo["sgqy"] = ValidStr(info["sgqy"]);
            newGtbxInfo["bzdw"] = ValidStr(info["bzdw"]);
            newGtbxInfo["bzje"] = (decimal)info["bzje"];
            newGtbxInfo["shdw"] = ValidStr(info["shdw"]);
            newGtbxInfo["shje"] = (decimal)info["shje"];
            newGtbxInfo["sddw"] = ValidStr(info["sddw"]);
            newGtbxInfo["sdje"] = (decimal)info["sdje"];
            newGtbxInfo["gcxz"] = ValidStr(info["gcxz"]);
            newGtbxInfo["zjly"] = ValidStr(info["zjly"]);
            newGtbxInfo["glms"] = ValidStr(info["glms"]);
            newGtbxInfo["beiz"] = ValidStr(info["beiz"]);

            // Fee data is copied only for Dwgc documents; others keep just the Info fields above.
            if (gtbx.Dwgc)
            {
                using (DataView dataView = new DataView(_ds.Tables["Data"], "", "", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView qfRowView in dataView)
                    {
                        string datatype = this.ValidStr(qfRowView["dedh"]);
                        // a1, a2 and a3 read DBNull as 0, because their sum is written below.
                        decimal a1 = Convert.IsDBNull(qfRowView["a1"]) ? 0m : (decimal)qfRowView["a1"];
                        decimal a2 = Convert.IsDBNull(qfRowView["a2"]) ? 0m : (decimal)qfRowView["a2"];
                        decimal a3 = Convert.IsDBNull(qfRowView["a3"]) ? 0m : (decimal)qfRowView["a3"];

                        // The Data row with an empty dedh is the project-wide fee summary and goes
                        // into Info. Every other row becomes a Data row of its dedh type, keeping
                        // TypeFilter as the expression that selects quotas for R.
                        if (datatype == "")
                        {
                            newGtbxInfo["qfwj"] = this.ValidStr(qfRowView["qfwj"]);
                            // qfid is unboxed as int.
                            newGtbxInfo["qfid"] = (int)qfRowView["qfid"];
                            newGtbxInfo["qfms"] = this.ValidStr(qfRowView["qfms"]);
                            // a is the sum of its parts: 100 + 20 + 5 gives 125.
                            newGtbxInfo["a"] = a1 + a2 + a3;
                            newGtbxInfo["a1"] = a1;
                            newGtbxInfo["a2"] = a2;
                            newGtbxInfo["a3"] = a3;
                            // The summary row's fee values are unboxed directly, so a DBNull in
                            // any of them throws, while the branch below reads DBNull as 0.
                            newGtbxInfo["b"] = (decimal)qfRowView["b"];
                            newGtbxInfo["c"] = (decimal)qfRowView["c"];
                            newGtbxInfo["c1"] = (decimal)qfRowView["c1"];
                            newGtbxInfo["c2"] = (decimal)qfRowView["c2"];
                            newGtbxInfo["c3"] = (decimal)qfRowView["c3"];
                            newGtbxInfo["cc"] = (decimal)qfRowView["cc"];
                            newGtbxInfo["qtf"] = (decimal)qfRowView["qtf"];
                            newGtbxInfo["sbf"] = (decimal)qfRowView["sbf"];
                            // Computed from the Quota and Combine rows of this gcid rather than
                            // copied from the source.
                            newGtbxInfo["r"] = this.ImportBePro_CalcR(_ds, "");
                            newGtbxInfo["glf"] = (decimal)qfRowView["glf"];
                            newGtbxInfo["lr"] = (decimal)qfRowView["lr"];
                            newGtbxInfo["csf"] = (decimal)qfRowView["csf"];
                            newGtbxInfo["gf"] = (decimal)qfRowView["gf"];
                            newGtbxInfo["sj"] = (decimal)qfRowView["sj"];
                            newGtbxInfo["zzj"] = (decimal)qfRowView["zzj"];
                            // Formats the three parts with N2 in the current culture, e.g.
                            // "100.00元 / 20.00元 / 5.00元".
                            newGtbxInfo["a123"] = string.Format("{0:N2}元 / {1:N2}元 / {2:N2}元", newGtbxInfo["a1"], newGtbxInfo["a2"], newGtbxInfo["a3"]);
                            // Cost per area: zzj 1,250,000 over jzmj 500 gives "2,500.00". A zero
                            // area leaves the number empty, so jjzb reads "元/" followed by the
                            // unit.
                            string jdbzz = (decimal)newGtbxInfo["jzmj"] > 0m ? string.Format("{0:N2}", (decimal)newGtbxInfo["zzj"] / (decimal)newGtbxInfo["jzmj"]) : "";
                            newGtbxInfo["jjzb"] = string.Format("{0}元/{1}", jdbzz, newGtbxInfo["zbdw"]);
                            // Derived from the zzj written just above, so the two agree.
                            newGtbxInfo["zzjd"] = TelneLix.Common.ConvertToCapitalRMB((decimal)newGtbxInfo["zzj"]);
                        }
                        else
                        {
                            // Added to the table only after all fields are set, at the end of this
                            // branch.
                            DataRow newRow = gtbx.Ds.Tables["Data"].NewRow();
                            newRow["type"] = datatype;
                            newRow["name"] = this.ValidStr(qfRowView["qfwj"]);
                            // Kept as text; ImportBePro_CalcR below applies it as a row filter.
                            newRow["expr"] = this.ValidStr(qfRowView["TypeFilter"]);
                            newRow["a"] = a1 + a2 + a3;
                            newRow["a1"] = a1;
                            newRow["a2"] = a2;
                            newRow["a3"] = a3;
                            newRow["b"] = Convert.IsDBNull(qfRowView["b"]) ? 0m : (decimal)qfRowView["b"];
                            newRow["c"] = Convert.IsDBNull(qfRowView["c"]) ? 0m : (decimal)qfRowView["c"];
                            newRow["c1"] = Convert.IsDBNull(qfRowView["c1"]) ? 0m : (decimal)qfRowView["c1"];
                            newRow["c2"] = Convert.IsDBNull(qfRowView["c2"]) ? 0m : (decimal)qfRowView["c2"];
                            newRow["c3"] = Convert.IsDBNull(qfRowView["c3"]) ? 0m : (decimal)qfRowView["c3"];
                            newRow["cc"] = Convert.IsDBNull(qfRowView["cc"]) ? 0m : (decimal)qfRowView["cc"];
                            newRow["qtf"] = Convert.IsDBNull(qfRowView["qtf"]) ? 0m : (decimal)qfRowView["qtf"];
                            newRow["sbf"] = Convert.IsDBNull(qfRowView["sbf"]) ? 0m : (decimal)qfRowView["sbf"];
                            newRow["glf"] = Convert.IsDBNull(qfRowView["glf"]) ? 0m : (decimal)qfRowView["glf"];
                            newRow["lr"] = Convert.IsDBNull(qfRowView["lr"]) ? 0m : (decimal)qfRowView["lr"];
                            newRow["csf"] = Convert.IsDBNull(qfRowView["csf"]) ? 0m : (decimal)qfRowView["csf"];
                            newRow["gf"] = Convert.IsDBNull(qfRowView["gf"]) ? 0m : (decimal)qfRowView["gf"];
                            newRow["sj"] = Convert.IsDBNull(qfRowView["sj"]) ? 0m : (decimal)qfRowView["sj"];
                            newRow["zzj"] = Convert.IsDBNull(qfRowView["zzj"]) ? 0m : (decimal)qfRowView["zzj"];
                            // Uses this row's own filter. An empty TypeFilter selects every quota,
                            // as for the summary row.
                            newRow["r"] = ImportBePro_CalcR(_ds, (string)newRow["expr"]);
                            gtbx.Ds.Tables["Data"].Rows.Add(newRow);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sums R for the Quota rows matching typeFilter; an empty filter takes every Quota row of
        /// this gcid. Only class-1 Combine rows with |clyl| above 0.001 count. Each blog entry
        /// "zmid.index:amount" that points at a selected quota adds either that quota's hrgf (iswz
        /// rows) or cljg × amount. The result is rounded to cents away from zero, e.g. 12.345 →
        /// 12.35.
        /// </summary>
        decimal ImportBePro_CalcR(DataSet _ds, string typeFilter)
        {
            decimal rerult = 0m;

            List<int> list_A_or_B_Zmid = new List<int>();
            // typeFilter is a DataView RowFilter; an expression that does not parse against
            // Quota's columns throws here.
            using (DataView headerViewA_or_B = new DataView(_ds.Tables["Quota"], typeFilter, "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView quotaRowView in headerViewA_or_B)
                {
                    // Only zmids are kept; the hrgf lookup below goes back to the table by key.
                    list_A_or_B_Zmid.Add((int)quotaRowView["zmid"]);
                }
            }

            // The threshold lives in the view filter, so blogs are parsed only for rows that
            // count.
            using (DataView combineViewA1B1C1_YQGZC = new DataView(_ds.Tables["Combine"], "clbz=1 And (clyl>0.001 Or clyl<-0.001)", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView combineRowView in combineViewA1B1C1_YQGZC)
                {
                    // ToString turns a DBNull blog into "", which splits into one empty entry that
                    // is skipped.
                    string[] entries = combineRowView["blog"].ToString().Split(',');
                    foreach (string item in entries)
                    {
                        if (item.Length > 0)
                        {
                            // The text before ':' holds zmid and index; the amount after it is
                            // read only on the non-iswz path.
                            string header = item.Split(':')[0];
                            string[] codePart = header.Split('.');
                            // Convert.ToInt32 throws on a malformed entry, ending the calculation.
                            int combineIdZmid = Convert.ToInt32(codePart[0]);

                            if (list_A_or_B_Zmid.Contains(combineIdZmid))//前部分zmid存在于A_or_B表格，则累加R
                            {
                                if ((bool)combineRowView["iswz"])
                                {
                                    // Rows.Find works because ImportBeProConstructDataSet loaded
                                    // primary keys with AddWithKey. An iswz row that lists the
                                    // same quota twice adds its hrgf twice.
                                    DataRow quotaZwRow = _ds.Tables["Quota"].Rows.Find(combineIdZmid); //注意同项目多套定额，定额子目定额index不重复
                                    if (quotaZwRow != null)
                                    {
                                        rerult += (decimal)quotaZwRow["hrgf"];
                                    }
                                }
                                else
                                {
                                    // For "15.-3:2.5" the quota is 15 and the amount 2.5.
                                    decimal clyl = Convert.ToDecimal(item.Split(':')[1]);
                                    // Example: cljg 4.2 with an amount of 2.5 adds 10.50.
                                    rerult += (decimal)combineRowView["cljg"] * clyl;
                                }
                            }
                        }
                    }
                }
            }
            // Rounding happens once on the total, not on each entry.
            return decimal.Round(rerult, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Amounts are rounded to cents away from zero: 10.005 → 10.01.
        /// </summary>
        void ImportBeProSeparate(DataRowView _separate, DataRow separate)
        {
            // xh is copied as it is, so the new fbxh keeps the source order.
            separate["fbxh"] = _separate["xh"];
            separate["mc"] = ValidStr(_separate["mc"]);
            // Each total is rounded on its own; hj is not recomputed from the three parts.
            separate["hj"] = decimal.Round((decimal)_separate["hj"], 2, MidpointRounding.AwayFromZero);
            separate["hrgf"] = decimal.Round((decimal)_separate["hrgf"], 2, MidpointRounding.AwayFromZero);
            separate["hclf"] = decimal.Round((decimal)_separate["hclf"], 2, MidpointRounding.AwayFromZero);
            separate["hjxf"] = decimal.Round((decimal)_separate["hjxf"], 2, MidpointRounding.AwayFromZero);
            separate["beiz"] = ValidStr(_separate["bz"]);

            // hzfx decides the type, and SaveAsGtb_Separate maps it back. An hzfx that is neither
            // "#…" nor one of the two named values becomes type A with no bh, and is exported as
            // "直接费A".
            string hzfx = (string)_separate["hzfx"];
            // A value such as "#3" is kept as bh, so the export can write it back unchanged.
            if (hzfx.StartsWith("#"))//2008早期版本将自定义费用缺省设置为“#序号”
            {
                separate["bh"] = hzfx;
                separate["dedh"] = "A";
            }
            else
            {
                // Only the two exact values below select B or C.
                switch (hzfx)///2008晚期版本将自定义费用缺省设置为实释
                {
                    case "特直费B":
                        separate["dedh"] = "B";
                        break;

                    case "措施费C":
                        separate["dedh"] = "C";
                        break;

                    default:
                        separate["dedh"] = "A";
                        break;
                }
            }
        }

        /// <summary>
        /// Rewrites the source Quota's child rows in _ds before they are copied, so
        /// ImportBeProDetail copies the corrected rgf, clf, jxf, bz and isrs. Three passes run in
        /// order: spreading a labour adjustment over labour rows, recomputing class-2 rows from
        /// their Resolve rows, and recomputing class-4 rows the same way.
        /// </summary>
        void ImportBeProCorrectQuota(DataRowView _quota)
        {
            //合并人工费
            decimal drgfc = (decimal)_quota["rgfc"];
            // Zero means no adjustment, and the labour rows keep their rgf.
            if (drgfc != 0m) //存在工经费调整
            {
                //汇总处于工日内的人工
                decimal qdrgf = 0m;
                // Rows are collected first and written after the loop, because the per-row value
                // needs the total.
                List<DataRow> detailRows = new List<DataRow>();
                // The child view yields only this quota's Detail rows.
                using (DataView dataview = _quota.CreateChildView("QuotaDetail"))
                {
                    // Labour rows are those with class 1 and iswz set.
                    dataview.RowFilter = "clbz=1 And iswz=true";
                    foreach (DataRowView detailRowView in dataview)
                    {
                        detailRows.Add(detailRowView.Row);
                        // Convert.ToDecimal accepts clyl of any numeric column type.
                        qdrgf += Convert.ToDecimal(detailRowView["clyl"]);
                    }
                }

                if (qdrgf > 0m)
                {
                    // Example: rgfc 30 over labour rows with clyl 2.5 and 3.5 (total 6) gives rgf
                    // 5.0000 on each row. rgfc is then zeroed so the adjustment is not counted
                    // twice. With a zero total, the adjustment stays in rgfc and no row changes.
                    decimal drgf = decimal.Round(drgfc / qdrgf, 4, MidpointRounding.AwayFromZero);
                    _quota["rgfc"] = 0m;

                    foreach (DataRow dradr in detailRows)
                    {
                        // Every labour row gets the same value, whatever its own clyl.
                        dradr["rgf"] = drgf;
                    }
                }
            }

            //合并消耗量构成费
            using (DataView dataview = _quota.CreateChildView("QuotaDetail"))
            {
                // Class-2 rows are recomputed; labour rows only have their bz rewritten.
                dataview.RowFilter = "clbz=2 Or (clbz=1 And iswz=true)";
                foreach (DataRowView quotaDetail in dataview)
                {
                    // ValidStr keeps the split below from meeting DBNull.
                    string bz = this.ValidStr(quotaDetail["bz"]);
                    if ((byte)quotaDetail["clbz"] == 2)
                    {
                        decimal sumRgf = 0m;
                        decimal sumClf = 0m;

                        #region 重新计算分项
                        using (DataView dataViewQuotaDetailResolve = quotaDetail.CreateChildView("DetailResolve"))
                        {
                            // Each Resolve row adds to at most one bucket, chosen by field 5 of
                            // its bz.
                            foreach (DataRowView quotaResolve in dataViewQuotaDetailResolve)
                            {
                                // Resolve bz is a ';' list that must hold at least six fields.
                                // Fields 3 and 4 are multiplied, and field 5 picks the bucket: 1
                                // adds to labour and 3 to material. Any other value is left out of
                                // both, so it ends up in the machine remainder.
                                string[] xindex = ((string)quotaResolve["bz"]).Split(';');
                                // Example: fields 3 and 4 of 0.5 and 12 give 6, added to labour
                                // when field 5 is 1.
                                decimal he = Convert.ToDecimal(xindex[3]) * Convert.ToDecimal(xindex[4]);
                                switch (Convert.ToByte(xindex[5]))
                                {
                                    case 1:
                                        sumRgf += he;
                                        break;

                                    case 3:
                                        sumClf += he;
                                        break;
                                }
                            }
                        }

                        // Each bucket is rounded once after summing, before the remainder is
                        // taken.
                        sumRgf = decimal.Round(sumRgf, 2, MidpointRounding.AwayFromZero);
                        sumClf = decimal.Round(sumClf, 2, MidpointRounding.AwayFromZero);

                        string[] bzFields = bz.Split(';');
                        decimal jxf = 0m;
                        // Only a bz with exactly ten fields is rewritten; shorter or longer ones
                        // are kept as they are.
                        if (bzFields.Length == 10)
                        {
                            // Machine cost is the remainder. Example: field 3 = 100, labour 30.004
                            // (rounded to 30.00) and material 45.50 give jxf 24.50. A ten-field bz
                            // also gets fields 7–9 rewritten with these three values.
                            jxf = Convert.ToDecimal(bzFields[3]) - sumRgf - sumClf; //计算机械费
                            quotaDetail["bz"] = string.Format("{0};{1};{2};{3};{4};{5};{6};{7:F2};{8:F2};{9:F2}", bzFields[0], bzFields[1], bzFields[2], bzFields[3], bzFields[4], bzFields[5], bzFields[6], sumRgf, sumClf, jxf);
                        }
                        else
                        {
                            // Without a ten-field bz, the row price cljg is the base of the
                            // remainder.
                            jxf = Convert.ToDecimal(quotaDetail["cljg"]) - sumRgf - sumClf; //计算机械费
                        }

                        // Written into the source rows in _ds, not into the new document.
                        quotaDetail["rgf"] = sumRgf;
                        quotaDetail["clf"] = sumClf;
                        quotaDetail["jxf"] = jxf;
                        #endregion
                    }
                    else
                    {
                        string[] bzFields = bz.Split(';');
                        if (bzFields.Length == 10)
                        {
                            // rgf may already hold the spread value from the first pass.
                            decimal fj = Convert.ToDecimal(quotaDetail["rgf"]);
                            // Labour rows get only field 7 replaced, by their rgf with four
                            // decimals (possibly just spread above). Fields 8 and 9 are kept.
                            quotaDetail["bz"] = string.Format("{0};{1};{2};{3};{4};{5};{6};{7:F4};{8:F2};{9:F2}", bzFields[0], bzFields[1], bzFields[2], bzFields[3], bzFields[4], bzFields[5], bzFields[6], fj, bzFields[8], bzFields[9]);
                        }
                    }
                }
            }

            //读取机械、材料标号
            using (DataView dataview = _quota.CreateChildView("QuotaDetail"))
            {
                // Class-4 rows are rebuilt from their Resolve rows.
                dataview.RowFilter = "clbz=4";
                foreach (DataRowView zhubiao in dataview)
                {
                    decimal rgfsum = 0m, clfsum = 0m, jxfsum = 0m;
                    // Here the class comes from each Resolve row's own clbz: 1 is labour, 2
                    // machine, anything else material.
                    foreach (DataRow reRow in zhubiao.Row.GetChildRows("DetailResolve"))
                    {
                        // Convert reads clyl of any numeric type; cljg is unboxed as decimal.
                        decimal relyl = Convert.ToDecimal(reRow["clyl"]);
                        switch ((byte)reRow["clbz"])
                        {
                            case 1:
                                // Example: cljg 80 with clyl 0.25 adds 20 to labour.
                                rgfsum += (decimal)reRow["cljg"] * relyl;
                                break;

                            case 2:
                                jxfsum += (decimal)reRow["cljg"] * relyl;
                                break;

                            default:
                                clfsum += (decimal)reRow["cljg"] * relyl;
                                break;
                        }
                    }

                    // Rounded per bucket before the comparison with cljg below.
                    rgfsum = decimal.Round(rgfsum, 2, MidpointRounding.AwayFromZero);
                    clfsum = decimal.Round(clfsum, 2, MidpointRounding.AwayFromZero);
                    jxfsum = decimal.Round(jxfsum, 2, MidpointRounding.AwayFromZero);
                    zhubiao["rgf"] = rgfsum;
                    zhubiao["clf"] = clfsum;
                    zhubiao["jxf"] = jxfsum;

                    // When the price no longer equals the rounded sum of the three parts, isrs is
                    // cleared. ImportBeProDetail copies this flag as it stands.
                    if ((decimal)zhubiao["cljg"] != rgfsum+clfsum+jxfsum)
                    {
                        zhubiao["isrs"] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Renames xh→zmxh, debh→bh, bm→qdbm, dorletor→gcyl and bz→beiz. Totals are rounded to cents.
        /// </summary>
        void ImportBeProQuota(DataRowView _quota, DataRow quota)
        {
            // The four totals are rounded to cents; unit prices such as dj are copied unrounded.
            decimal hj = decimal.Round((decimal)_quota["hj"], 2, MidpointRounding.AwayFromZero);
            decimal hrgf = decimal.Round((decimal)_quota["hrgf"], 2, MidpointRounding.AwayFromZero);
            decimal hclf = decimal.Round((decimal)_quota["hclf"], 2, MidpointRounding.AwayFromZero);
            decimal hjxf = decimal.Round((decimal)_quota["hjxf"], 2, MidpointRounding.AwayFromZero);

            // xh becomes zmxh, the sort key that the export uses.
            quota["zmxh"] = _quota["xh"];
            quota["dedh"] = this.ValidStr(_quota["dedh"]);
            quota["bh"] = this.ValidStr(_quota["debh"]);
            quota["mc"] = this.ValidStr(_quota["mc"]);
            quota["dw"] = this.ValidStr(_quota["dw"]);
            quota["ylgs"] = ValidStr(_quota["ylgs"]);
            // Copied as an object, so a DBNull passes through unchanged, unlike the fields that go
            // through ValidStr.
            quota["gcyl"] = _quota["dorletor"];
            quota["dj"] = _quota["dj"];
            quota["drgf"] = _quota["drgf"];
            quota["dclf"] = _quota["dclf"];
            quota["djxf"] = _quota["djxf"];
            quota["hj"] = hj;
            quota["hrgf"] = hrgf;
            quota["hclf"] = hclf;
            quota["hjxf"] = hjxf;
            quota["rgfc"] = _quota["rgfc"];
            quota["clfc"] = _quota["clfc"];
            quota["jxfc"] = _quota["jxfc"];
            quota["rgxs"] = _quota["rgxs"];
            quota["clxs"] = _quota["clxs"];
            quota["jxxs"] = _quota["jxxs"];
            quota["zmlb"] = _quota["zmlb"];
            quota["csxm"] = _quota["csxm"];
            quota["tzxm"] = _quota["tzxm"];
            // ValidStr turns a DBNull tzxx into "", which the tzxx rewrite in ImportBePro relies
            // on.
            quota["tzxx"] = ValidStr(_quota["tzxx"]);
            quota["qdbm"] = this.ValidStr(_quota["bm"]);
            quota["deid"] = _quota["deid"];
            quota["mlid"] = _quota["mlid"];
            quota["chao"] = _quota["chao"];
            quota["xjws"] = _quota["xjws"];
            // bz is kept as beiz and is also scanned for the colour marks below.
            string bz = ValidStr(_quota["bz"]);
            quota["beiz"] = bz;
            // "*" wins when a note holds both marks. Otherwise fclr is left unset.
            if (bz.Contains("*"))
            {
                // fclr holds an ARGB integer.
                quota["fclr"] = Color.Red.ToArgb();
            }
            else if (bz.Contains("#"))
            {
                quota["fclr"] = Color.Green.ToArgb();
            }
        }

        /// <summary>
        /// Renames scjg→yssj and bz→blog. blog keeps the ';' layout that ImportBeProCorrectQuota
        /// rewrote.
        /// </summary>
        void ImportBeProDetail(DataRowView _detail, DataRow detail)
        {
            // Text fields pass through ValidStr, which drops control characters.
            detail["clbh"] = this.ValidStr(_detail["clbh"]);
            detail["clmc"] = this.ValidStr(_detail["clmc"]);
            detail["cldw"] = this.ValidStr(_detail["cldw"]);
            detail["jsjs"] = this.ValidStr(_detail["jsjs"]);
            // Convert.ToDecimal throws on DBNull, so these six numeric columns must be filled in
            // the source.
            detail["cljg"] = Convert.ToDecimal(_detail["cljg"]);
            detail["yssj"] = Convert.ToDecimal(_detail["scjg"]);
            detail["clyl"] = Convert.ToDecimal(_detail["clyl"]);
            // clbz, iswz, isrs and iszc are copied as objects, keeping the values that
            // ImportBeProCorrectQuota may have changed.
            detail["clbz"] = _detail["clbz"];
            detail["iswz"] = _detail["iswz"];
            detail["isrs"] = _detail["isrs"];
            detail["iszc"] = _detail["iszc"];
            detail["rgf"] = Convert.ToDecimal(_detail["rgf"]);
            detail["clf"] = Convert.ToDecimal(_detail["clf"]);
            detail["jxf"] = Convert.ToDecimal(_detail["jxf"]);
            detail["tpbh"] = this.ValidStr(_detail["tpbh"]);
            detail["blog"] = this.ValidStr(_detail["bz"]);
        }

        /// <summary>
        /// Copies one Resolve row. Rows of class 2 or 4 may also get second-level Again rows from
        /// the quota library.
        /// </summary>
        void ImportBeProResolve(DataRowView _resolve, DataRow resolve, string dedh, BeDoc bedoc)
        {
            string clbh = ValidStr(_resolve["clbh"]);
            // clbz is unboxed as byte; it decides isrs and whether Again rows are added.
            byte clbz = (byte)_resolve["clbz"];
            // cljg and scjg are unboxed directly, so a DBNull in either throws.
            decimal cljg = (decimal)_resolve["cljg"];
            decimal yssj = (decimal)_resolve["scjg"];
            decimal clyl = Convert.ToDecimal(_resolve["clyl"]);

            resolve["clbh"] = clbh;
            resolve["clmc"] = ValidStr(_resolve["clmc"]);
            resolve["cldw"] = ValidStr(_resolve["cldw"]);
            resolve["cljg"] = cljg;
            resolve["yssj"] = yssj;
            resolve["clyl"] = clyl;
            resolve["clbz"] = clbz;
            resolve["iswz"] = _resolve["iswz"];
            // isrs is derived from the class, not copied from the source.
            resolve["isrs"] = clbz == 2 || clbz == 4;
            resolve["iszc"] = _resolve["iszc"];
            // The source bz becomes blog, as for Detail rows.
            resolve["blog"] = ValidStr(_resolve["bz"]);

            if (clbz == 2 || clbz == 4)//B或C类定额，则可能存在二次分项
            {
                // When the quota library named by the quota's dedh exists, its items for this clbh
                // are added as Again rows; otherwise the resolve row gets no children. ysjg starts
                // equal to cljg.
                if (TelneLix.QuotaLib.IsExist(dedh))
                {
                    // The library object is disposed after the lookup.
                    using (TelneLix.Quota quota = TelneLix.QuotaLib.CreateQuota(dedh))
                    {
                        // Erxs gives the second-level items for this material code, or null.
                        List<TelneLix.Erx> erxs = quota.Erxs(clbh);
                        if (erxs != null)
                        {
                            foreach (TelneLix.Erx erx in erxs)
                            {
                                // AddAgain attaches the new row under this resolve.
                                DataRow erxAgainRow = bedoc.AddAgain(resolve);
                                erxAgainRow["clbh"] = erx.Clbh;
                                erxAgainRow["clmc"] = erx.Clmc;
                                erxAgainRow["cldw"] = erx.Cldw;
                                erxAgainRow["cljg"] = erx.Cljg;
                                erxAgainRow["clyl"] = erx.Clyl;
                                erxAgainRow["clbz"] = erx.Clbz;
                                erxAgainRow["iswz"] = erx.Iswz;
                                erxAgainRow["ysjg"] = erx.Cljg;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the source Combine rows into the new document and rewrites their blogs. It runs
        /// after the budget book because ImportBeProConvertCombineBlog needs all three id maps and
        /// looks up the new Resolve and Again rows.
        /// </summary>
        void ImportBeProCombine(DataTable gtbCombine, DataTable gtbxCombine, Dictionary<int, int> dictionaryZmid, Dictionary<int, int> dictionaryDtid, Dictionary<int, int> dictionaryRsid)
        {
            // xhao numbers the copied rows; fuel copies get no number.
            int xhao = 0;

            // Rows with clbz > 0 are numbered first, in clbh order, and rows with clbz 0 follow,
            // so xhao forms one unbroken run.
            using (DataView codedView = new DataView(gtbCombine, "clbz > 0", "clbh", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView oldCombine in codedView)
                {
                    DataRow newCombine = gtbxCombine.NewRow();
                    // Pre-increment, so the first row gets 1.
                    newCombine["xhao"] = ++xhao;
                    // clbs and clbh both start as the source code.
                    newCombine["clbs"] = this.ValidStr(oldCombine["clbh"]);
                    newCombine["clbh"] = newCombine["clbs"];
                    // isqd rows get the "(机械中)" suffix and the isjx flag.
                    newCombine["clmc"] = this.ValidStr(oldCombine["clmc"]) + (((bool)oldCombine["isqd"]) ? "(机械中)" : "");
                    newCombine["cldw"] = this.ValidStr(oldCombine["cldw"]);
                    // Convert.ToDecimal accepts any numeric clyl type.
                    newCombine["clyl"] = Convert.ToDecimal(oldCombine["clyl"]);
                    newCombine["cljg"] = oldCombine["cljg"];
                    newCombine["scjg"] = oldCombine["scjg"];
                    // The source cc becomes caic.
                    newCombine["caic"] = oldCombine["cc"];
                    newCombine["clbz"] = oldCombine["clbz"];
                    newCombine["iswz"] = oldCombine["iswz"];
                    newCombine["isjx"] = oldCombine["isqd"];
                    newCombine["iszc"] = oldCombine["iszc"];
                    newCombine["isdy"] = oldCombine["isdy"];
                    newCombine["isjg"] = oldCombine["isjg"];
                    // yssj may be DBNull in older files; 0 is written then.
                    newCombine["yssj"] = oldCombine["yssj"] is System.DBNull ? 0 : oldCombine["yssj"];
                    newCombine["beiz"] = this.ValidStr(oldCombine["bz"]);
                    // gtbxCombine.DataSet is the new document's DataSet, where the converted
                    // Resolve rows are looked up.
                    newCombine["blog"] = this.ImportBeProConvertCombineBlog(oldCombine.Row, dictionaryZmid, dictionaryDtid, dictionaryRsid, gtbxCombine.DataSet);
                    gtbxCombine.Rows.Add(newCombine);

                    //黏结剂调出时，同时判断是否需要添加燃油信息
                    if ((decimal)oldCombine["cc"] != 0 && (byte)oldCombine["clbz"] == 3 && !(bool)oldCombine["isqd"])
                    {
                        // Applies to material rows (class 3, not machine) with a non-zero cc whose
                        // name is one of the listed fuels. An extra machine copy is added when
                        // ImportBeProHaveFuel finds a link through a class-2 detail. The copy has
                        // no xhao, clbh or blog.
                        string clmc = ValidStr(oldCombine["clmc"]);
                        // The match on clmc is exact, after ValidStr.
                        if (clmc == "汽油" || clmc == "柴油" || clmc == "电" || clmc == "煤" || clmc == "木柴" || clmc == "水")
                        {
                            // The extra row is added only when some blog entry leads through a
                            // Resolve to a class-2 Detail.
                            if (this.ImportBeProHaveFuel(oldCombine))
                            {
                                DataRow fuelRow = gtbxCombine.NewRow();
                                fuelRow["clmc"] = clmc + "(机械中)";
                                fuelRow["cldw"] = ValidStr(oldCombine["cldw"]);
                                fuelRow["cljg"] = oldCombine["cljg"];
                                fuelRow["scjg"] = oldCombine["scjg"];
                                fuelRow["clbz"] = oldCombine["clbz"];
                                fuelRow["iszc"] = oldCombine["iszc"];
                                fuelRow["isjx"] = true;
                                fuelRow["yssj"] = oldCombine["yssj"] is System.DBNull ? 0 : oldCombine["yssj"];
                                // Added right after its source row; it has no xhao.
                                gtbxCombine.Rows.Add(fuelRow);
                            }
                        }

                    }
                }
            }

            // Rows of class 0 follow, unsorted, with no blog, no isjx and no fuel copy.
            using (DataView uncodedView = new DataView(gtbCombine, "clbz = 0", "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView oldCombine in uncodedView)
                {
                    DataRow newCombine = gtbxCombine.NewRow();
                    newCombine["xhao"] = ++xhao;
                    newCombine["clbs"] = this.ValidStr(oldCombine["clbh"]);
                    newCombine["clbh"] = newCombine["clbs"];
                    newCombine["clmc"] = this.ValidStr(oldCombine["clmc"]);
                    newCombine["cldw"] = this.ValidStr(oldCombine["cldw"]);
                    newCombine["clyl"] = Convert.ToDecimal(oldCombine["clyl"]);
                    newCombine["cljg"] = oldCombine["cljg"];
                    newCombine["scjg"] = oldCombine["scjg"];
                    newCombine["caic"] = oldCombine["cc"];
                    newCombine["clbz"] = oldCombine["clbz"];
                    newCombine["iswz"] = oldCombine["iswz"];
                    newCombine["iszc"] = oldCombine["iszc"];
                    newCombine["isdy"] = oldCombine["isdy"];
                    newCombine["isjg"] = oldCombine["isjg"];
                    newCombine["yssj"] = 0.0m;               //2008版本软件暂无此字段
                    newCombine["beiz"] = this.ValidStr(oldCombine["bz"]);
                    gtbxCombine.Rows.Add(newCombine);
                }
            }
        }

        /// <summary>
        /// Reads old-format entries "zmid.index:amount". Only negative indexes (Resolve links) are
        /// checked, and the result is true as soon as one resolve's parent Detail has class 2.
        /// </summary>
        bool ImportBeProHaveFuel(DataRowView _combine)
        {
            // Blog ids are old ones, so the lookup uses the source DataSet.
            DataSet _ds = _combine.Row.Table.DataSet;
            // The cast needs a non-null blog.
            string[] blog = ((string)_combine["blog"]).Split(',');
            foreach (string item in blog)
            {
                if (item != "")
                {
                    string[] dex = item.Split(':');
                    string header = dex[0];
                    string[] codePart = header.Split('.');
                    // codePart[1] is the index after the dot.
                    int index = Convert.ToInt32(codePart[1]);
                    if (index < 0)
                    {
                        //定额行－＞一缩分项行－>父行
                        DataRow resolveRow = _ds.Tables["Resolve"].Rows.Find(Math.Abs(index));
                        // DetailResolve gives the Detail that owns this resolve.
                        DataRow detailRow = resolveRow.GetParentRow("DetailResolve");
                        if ((byte)detailRow["clbz"] == 2)
                        {
                            // The first match ends the search.
                            return true;
                        }
                    }
                }
            }
            // Reached when no entry points through a class-2 Detail, including when the blog is
            // empty.
            return false;
        }
        
        /// <summary>
        /// Rewrites an old-format Combine blog into the new format. Old entries are comma-separated
        /// "zmid.index:amount". New entries are "zmid:id:amount;", with every id taken from the
        /// maps built while the budget book was copied. A non-negative index is a Detail id and a
        /// negative one a Resolve id. Entries whose quota, detail or resolve has no mapping are
        /// dropped. Example with 15→3, 7→40 and 9→88: "15.7:2.5,15.-9:1.2" becomes
        /// "3:40:2.5;3:-88:1.2;".
        /// </summary>
        string ImportBeProConvertCombineBlog(DataRow _combine, Dictionary<int, int> dictionaryZmid, Dictionary<int, int> dictionaryDtid, Dictionary<int, int> dictionaryRsid, DataSet gtbx_ds)
        {
            // Each kept entry ends with ';', so a non-empty result always ends in ';'.
            string newBlog = "";
            // The cast needs a non-null blog.
            string[] blog = ((string)_combine["blog"]).Split(',');
            foreach (string item in blog)
            {
                if (item != "")
                {
                    string[] dex = item.Split(':');
                    string header = dex[0];
                    string[] codePart = header.Split('.');
                    // codePart[0] is the old zmid.
                    int zmIndex = Convert.ToInt32(codePart[0]);
                    // Only entries whose quota was copied survive. The quota map holds every Quota
                    // row read for this gcid.
                    if (dictionaryZmid.ContainsKey(zmIndex))
                    {
                        // dex[1] is the amount, copied as text without parsing.
                        string bm = dex[1];
                        // codePart[1] is the signed index after the dot.
                        int index = Convert.ToInt32(codePart[1]);

                        //条件1:正分项行
                        if (index >= 0)
                        {
                            //条件2:key1映射存在
                            if (dictionaryDtid.ContainsKey(index))
                            {
                                // Index 0 also lands here and is looked up as a Detail key.
                                newBlog += string.Format("{0}:{1}:{2};", dictionaryZmid[zmIndex], dictionaryDtid[index], bm);
                            }
                        }
                        else
                        {
                            //条件2:key2映射存在
                            int oldRsid = Math.Abs(index);
                            if (dictionaryRsid.ContainsKey(oldRsid))
                            {
                                // rsid is the new id.
                                int rsid = dictionaryRsid[oldRsid];
                                // The Combine name, as stored in the source.
                                string cljgmc = (string)_combine["clmc"];
                                // The lookup uses the new rsid, so it reads the Resolve row that
                                // ImportBeProResolve added to the new document. Every mapped rsid
                                // has such a row.
                                DataRow resolveRow = gtbx_ds.Tables["Resolve"].Rows.Find(rsid);

                                //条件3:Combine相同名称
                                if ((string)resolveRow["clmc"] == cljgmc)
                                {
                                    // The entry is kept only when the Combine name equals the
                                    // resolve name. Otherwise the matching row is searched for
                                    // among that resolve's Again children.
                                    newBlog += string.Format("{0}:-{1}:{2};", dictionaryZmid[zmIndex], rsid, bm);
                                }
                                else//遍历子again，寻找相同cljgmc
                                {
                                    // ResolveAgain gives the Again rows that ImportBeProResolve
                                    // added from the library.
                                    foreach (DataRow againRow in resolveRow.GetChildRows("ResolveAgain"))
                                    {
                                        if ((string)againRow["clmc"] == cljgmc)
                                        {
                                            // Again links also carry a negative quota id, as in
                                            // "-3:-12:0.8;". ImportBeProSynchronizeYssjIszc reads
                                            // a negative first field as the third level. Only the
                                            // first Again row with the same name is linked.
                                            newBlog += string.Format("-{0}:-{1}:{2};", dictionaryZmid[zmIndex], (int)againRow["agid"], bm);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Returns "" when no entry survives.
            return newBlog;
        }

        /// <summary>
        /// 仅处理黄沙碎石等辅料，人工乘数就是Detail工日为1时的人工费
        /// </summary>
        /// <param name="tableCombine"></param>
        /// <param name="tableDetail"></param>
        void ImportBeProPerfectHjgzBlog(DataTable tableCombine, DataTable tableDetail)
        {
            // Must run after ImportBeProCombine, because it parses the new "zmid:dtid:amount;"
            // entries. It appends the Detail rgf, with four decimals, to each entry of a labour
            // Combine row. Example: "3:40:2.5;" becomes "3:40:2.5:5.0000;" when Detail 40 has rgf
            // 5. A missing Detail appends 0.0000, and so does a negative (Resolve or Again) id.
            using (DataView combineView = new DataView(tableCombine, "clbz=1 And iswz=true", "", DataViewRowState.CurrentRows))
            {
                // Only labour Combine rows are rewritten.
                foreach (DataRowView hjgzRowView in combineView)
                {
                    string new_blog = "";
                    // The blog is the one ImportBeProConvertCombineBlog wrote.
                    string old_blog = (string)hjgzRowView["blog"];
                    string[] xArray = old_blog.Split(';');
                    foreach (string xIndex in xArray)
                    {
                        if (xIndex != "")
                        {
                            string[] _index = xIndex.Split(':');
                            // _index[1] is the second field, a Detail id when it is positive.
                            int dtid = Convert.ToInt32(_index[1]);
                            DataRow detailRow = tableDetail.Rows.Find(dtid);
                            // rgf is unboxed as decimal.
                            decimal rygz = (detailRow != null) ? (decimal)detailRow["rgf"] : 0m;
                            new_blog += string.Format("{0}:{1:F4};", xIndex, rygz);
                        }
                    }
                    // The whole blog is replaced, with one rate per entry.
                    hjgzRowView["blog"] = new_blog;
                }
            }
        }

        /// <summary>
        /// Copies Other rows in xh order. Rows whose zmid maps to a copied quota also get a class-5
        /// Detail under that quota and a blog link, and a later row with the same name, unit and
        /// price as a linked row is merged into it. SaveAsGtb_Other splits each link back into its
        /// own row.
        /// </summary>
        void ImportBeProOther(DataTable gtbOther, BeDoc gtbx, Dictionary<int, int> dictionaryZmid)
        {
            // viewOther is sorted on clmc, cldw and cljg so Find can match. It is live, so rows
            // added in this loop are found by later rows.
            using (DataView viewOther = new DataView(gtbx.Ds.Tables["Other"], "", "clmc,cldw,cljg", DataViewRowState.CurrentRows))
            {
                using (DataView dataView = new DataView(gtbOther, "", "xh", DataViewRowState.CurrentRows))
                {
                    int otherXhao = 0;//null Other 记录
                    int daid = 0;//peer Data 记录
                    int daadx = 0;//peer Quota 记录

                    // Rows are processed in xh order, so the first of several identical rows is
                    // the one later rows merge into.
                    foreach (DataRowView oldOther in dataView)
                    {
                        string clmc = this.ValidStr(oldOther["clmc"]);
                        string cldw = this.ValidStr(oldOther["cldw"]);
                        // Convert reads each amount whatever its numeric type.
                        decimal cljg = Convert.ToDecimal(oldOther["cljg"]);
                        decimal clyl = Convert.ToDecimal(oldOther["clyl"]);
                        decimal hjje = Convert.ToDecimal(oldOther["hjje"]);
                        decimal ylyz = Convert.ToDecimal(oldOther["ylyz"]);

                        // A source row with a mapped zmid is linked to a quota. A class-5 Detail
                        // row is added under the new quota with clyl = ylyz, and the Other blog
                        // records "ylyz:clyl:dtid:zmid;".
                        bool isQuota = dictionaryZmid.ContainsKey((int)oldOther["zmid"]);
                        // isCombine stays false unless a linked row with the same key exists.
                        bool isCombine = false;
                        int combineIndex = -1;

                        //如果other标记为定额功能项，则需要保证对应名称的combine和data项存在
                        if (isQuota)
                        {
                            // When an Other row with the same name, unit and price already carries
                            // a link, the amounts, the link and the note are merged into it
                            // instead of adding a row.
                            combineIndex = viewOther.Find(new object[] { clmc, cldw, cljg });
                            if (combineIndex > -1)
                            {
                                // A matching row with an empty blog is not merged into; a new row
                                // is added instead.
                                isCombine = ((string)viewOther[combineIndex]["blog"]).Length > 0;
                            }

                            // daadx is the new zmid of the linked quota.
                            daadx = dictionaryZmid[(int)oldOther["zmid"]];
                            string oldClbh = oldOther["clbh"].ToString();
                            // A nine-character code keeps only its last four characters:
                            // "ABCDE1234" → "1234".
                            if (oldClbh.Length == 9)
                            {
                                oldClbh = oldClbh.Substring(5);
                            }

                            //创建Data记录
                            using (DataView dv = new DataView(gtbx.Ds.Tables["Detail"], "", "", DataViewRowState.CurrentRows))
                            {
                                // A new Detail row for the link, owned by the quota in daadx.
                                DataRow detail = gtbx.Ds.Tables["Detail"].NewRow();
                                // dtid is read from the new row before it is added. This is the
                                // value the Other blog stores.
                                daid = (int)detail["dtid"];
                                // dtxh counts every Detail row of the document, not only this
                                // quota's.
                                detail["dtxh"] = dv.Count + 1;
                                // zmid ties the link row to its quota.
                                detail["zmid"] = daadx;
                                detail["clbh"] = oldClbh;
                                detail["clmc"] = clmc;
                                detail["cldw"] = cldw;
                                detail["cljg"] = cljg;
                                detail["clyl"] = ylyz;
                                // Class 5 marks the row as an Other link; the export skips such
                                // rows in Detail and Resolve.
                                detail["clbz"] = 5;
                                // Follows the ten-field bz layout: code, name, unit, price, an
                                // empty field, ylyz, class 5 and three zero costs.
                                detail["blog"] = string.Format("{0};{1};{2};{3};{4};{5};{6};{7:F4};{8:F2};{9:F2}", oldClbh, clmc, cldw, cljg, "", ylyz, 5, 0, 0, 0);
                                gtbx.Ds.Tables["Detail"].Rows.Add(detail);
                            }
                        }

                        if (!isCombine)
                        {
                            DataRow newOther = gtbx.Ds.Tables["Other"].NewRow();
                            // otherXhao counts only new rows, so merged rows leave no gaps in the
                            // numbering.
                            newOther["xhao"] = ++otherXhao;
                            newOther["clmc"] = clmc;
                            newOther["cldw"] = cldw;
                            newOther["cljg"] = cljg;
                            newOther["clyl"] = clyl;
                            newOther["hjje"] = Convert.ToDecimal(oldOther["hjje"]);
                            newOther["beiz"] = this.ValidStr(oldOther["bz"]);

                            if (isQuota)
                            {
                                // Example: ylyz 0.5, clyl 2, dtid 40 and quota 3 give
                                // "0.5:2:40:3;".
                                newOther["blog"] = string.Format("{0}:{1}:{2}:{3};", ylyz, newOther["clyl"], daid, daadx);
                                // The note is prefixed so that linked rows stand out in the new
                                // document.
                                newOther["beiz"] = "关联项。" + (string)newOther["beiz"];
                            }
                            gtbx.Ds.Tables["Other"].Rows.Add(newOther);
                        }
                        else
                        {
                            // Amounts add up: a clyl of 2 merged into 3 gives 5.
                            viewOther[combineIndex]["clyl"] = (decimal)viewOther[combineIndex]["clyl"] + clyl;
                            viewOther[combineIndex]["hjje"] = (decimal)viewOther[combineIndex]["hjje"] + hjje;
                            // The existing blog already ends in ';', so this leaves an empty
                            // entry. Every reader of these blogs skips empty entries.
                            viewOther[combineIndex]["blog"] = (string)viewOther[combineIndex]["blog"] + ";" + string.Format("{0}:{1}:{2}:{3};", ylyz, clyl, daid, daadx);

                            string bz = this.ValidStr(oldOther["bz"]);
                            // An empty bz is contained in any string, so it never adds a stray
                            // space.
                            if (!((string)viewOther[combineIndex]["beiz"]).Contains(bz))
                            {
                                viewOther[combineIndex]["beiz"] = (string)viewOther[combineIndex]["beiz"] + " " + bz;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies Sbb rows in xh order, numbering xhao from 1 with no gaps.
        /// </summary>
        void ImportBeProEquip(DataTable gtbSbb, DataTable gtbxEquip)
        {
            int xhao = 0;

            using (DataView sbbView = new DataView(gtbSbb, "", "xh", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView oldEquip in sbbView)
                {
                    DataRow newEquip = gtbxEquip.NewRow();
                    newEquip["xhao"] = ++xhao;
                    newEquip["clmc"] = this.ValidStr(oldEquip["clmc"]);
                    newEquip["cldw"] = this.ValidStr(oldEquip["cldw"]);
                    // cljg and hjje are copied as objects; clyl goes through Convert.
                    newEquip["cljg"] = oldEquip["cljg"];
                    newEquip["clyl"] = Convert.ToDecimal(oldEquip["clyl"]);
                    newEquip["hjje"] = oldEquip["hjje"];
                    newEquip["beiz"] = this.ValidStr(oldEquip["bz"]);
                    gtbxEquip.Rows.Add(newEquip);
                }
            }
        }

        /// <summary>
        /// Copies the Cost tree of one Data row depth first. The children of parent (matched by
        /// daid and ParentID, in sn order) are added, and each one recurses with its own ID.
        /// </summary>
        void ImportBeProCollect(DataRow _data, DataTable tableCost, int parent, DataTable tableCollect, int dady)
        {
            // Both values are integers formatted into the filter.
            string expression = string.Format("daid={0} And ParentID={1}", _data["id"], parent);
            // Sorting on sn keeps the source fee order among siblings.
            using (DataView dataView = new DataView(tableCost, expression, "sn", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView _cost in dataView)
                {
                    // ValidStr turns a DBNull formula into "", which none of the rules below
                    // change.
                    string formula = this.ValidStr(_cost["formula"]);
                    // Only the first rule applies when both patterns occur. Every "+#tsf" is
                    // removed, so "#a+#tsf" becomes "#a".
                    if (formula.Contains("+(#tsf1+#tsf3)*0.35"))
                    {
                        formula = formula.Replace("+(#tsf1+#tsf3)*0.35", "-(#tsf.hrgf+#tsf.hjxf)*0.65");
                    }
                    else if (formula.Contains("+#tsf"))
                    {
                        formula = formula.Replace("+#tsf", "");
                    }

                    DataRow newCost = tableCollect.NewRow();
                    newCost["fyxh"] = _cost["sn"];
                    newCost["fymc"] = this.ValidStr(_cost["name"]);
                    newCost["jsgs"] = formula;
                    // rate goes through Convert; fee is copied as an object.
                    newCost["rate"] = Convert.ToDecimal(_cost["rate"]);
                    newCost["fees"] = _cost["fee"];
                    newCost["code"] = this.ValidStr(_cost["feecode"]);
                    newCost["beiz"] = this.ValidStr(_cost["notes"]);
                    // expd and isxs have opposite meanings; SaveAsGtb_Cost inverts the value back.
                    newCost["isxs"] = !(bool)_cost["expd"];
                    newCost["isdy"] = _cost["print"];
                    // dady is the new fyid of the parent, or 0 at the top.
                    newCost["dady"] = dady;
                    // type ties each Collect row to its Data row's dedh; the export selects
                    // Collect rows by it.
                    newCost["type"] = this.ValidStr(_data["dedh"]);
                    tableCollect.Rows.Add(newCost);

                    // fyid is read after Rows.Add, so the children get the id the table assigned
                    // to this row as their dady.
                    this.ImportBeProCollect(_data, tableCost, (int)_cost["ID"], tableCollect, (int)newCost["fyid"]);
                }
            }
        }

        /// <summary>
        /// 同步Data流入Detail,Resolve的数据hr、scjg、cljg、iszc
        /// </summary>
        void ImportBeProSynchronizeYssjIszc(BeDoc gtbx)
        {
            // Pushes yssj and iszc from class-3 Combine rows to the rows their blogs point at.
            // "q:d" with both ≥ 0 is a Detail, "q:-r" a Resolve and "-q:-a" an Again row. A
            // negative q with a non-negative second field is ignored. yssj is written only when
            // scjg differs from cljg.
            using (DataView combineView = new DataView(gtbx.Ds.Tables["Combine"], "clbz=3", "", DataViewRowState.CurrentRows))
            {
                // Only class-3 Combine rows push their prices.
                foreach (DataRowView siRowView in combineView)
                {
                    // scjg and cljg are unboxed as decimal.
                    decimal scjg = (decimal)siRowView["scjg"];
                    decimal cljg = (decimal)siRowView["cljg"];
                    // The blog is in the new format written by ImportBeProConvertCombineBlog.
                    string[] indexArray = ((string)siRowView["blog"]).Split(';');
                    foreach (string item in indexArray)
                    {
                        if (item != "")
                        {
                            string[] fields = item.Split(':');
                            // Convert.ToInt32 throws on a malformed field.
                            int qdid = System.Convert.ToInt32(fields[0]);
                            int ysid = System.Convert.ToInt32(fields[1]);

                            if (qdid >= 0)
                            {
                                if (ysid >= 0)  //一级
                                {
                                    DataRow detailRow = gtbx.Ds.Tables["Detail"].Rows.Find(ysid);
                                    // A Detail that cannot be found is skipped.
                                    if (detailRow != null)
                                    {
                                        detailRow["iszc"] = siRowView["iszc"];
                                        if (scjg != cljg)
                                        {
                                            detailRow["yssj"] = scjg;
                                        }
                                    }
                                }
                                else            //二级
                                {
                                    int rsid = System.Math.Abs(ysid);
                                    DataRow resolveRow = gtbx.Ds.Tables["Resolve"].Rows.Find(rsid);
                                    if (resolveRow != null)
                                    {
                                        if (scjg != cljg)
                                        {
                                            resolveRow["yssj"] = scjg;
                                        }

                                        // DetailResolve gives the parent Detail in the new
                                        // document.
                                        DataRow pDrow = resolveRow.GetParentRow("DetailResolve");
                                        if ((byte)pDrow["clbz"] == 4)
                                        {
                                            resolveRow["iszc"] = siRowView["iszc"]; //只有项响才赋值
                                        }
                                        else
                                        {
                                            // Resolve rows under a detail of any class other than
                                            // 4 always get iszc false.
                                            resolveRow["iszc"] = false;
                                        }
                                    }
                                }
                            }
                            else if (ysid < 0)      //三级
                            {
                                int agid = System.Math.Abs(ysid);
                                DataRow againRow = gtbx.Ds.Tables["Again"].Rows.Find(agid);
                                if (againRow != null)
                                {
                                    if (scjg != cljg)
                                    {
                                        againRow["yssj"] = scjg;
                                    }

                                    // ResolveAgain gives the Resolve that owns this Again row.
                                    DataRow pRrow = againRow.GetParentRow("ResolveAgain");
                                    if ((byte)pRrow["clbz"] == 4)
                                    {
                                        againRow["iszc"] = siRowView["iszc"]; //只有项响才赋值
                                    }
                                    else
                                    {
                                        againRow["iszc"] = false;
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// DBNull becomes "". Characters U+0000–U+001F are removed, including tab, CR and LF:
        /// "A\tB\r\n" → "AB". Any other non-string value throws on the cast.
        /// </summary>
        string ValidStr(object field)
        {
            string retStr = field is System.DBNull ? "" : (string)field;
            // IsMatch first, so strings with no control characters skip the Replace call.
            if (retStr.Length > 0 && Regex.IsMatch(retStr, @"[\u0000-\u001f]"))
            {
                retStr = Regex.Replace(retStr, @"[\u0000-\u001f]", "");
            }
            return retStr;
        }

        #endregion

        #region 导出2017的.gtb

        /// <summary>
        /// SaveAsGtb 另存为2017版.gtb
        /// </summary>
        private void SaveAsGtb()
        {
            // Uses the same name proposal and no-overwrite loop as SaveAsGtbx, but writes a .gtb
            // built from the project files.
            if (this.ActiveMdiChild != null && this.ActiveMdiChild.GetType().Name == "BeDocForm")
            {
                // The name check guards this cast.
                BeDocForm beDoc = (BeDocForm)this.ActiveMdiChild;
                if (beDoc.EngineeringManage != null)
                {
                    #region 保存文件对话框
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.InitialDirectory = Global.ReadOpenPath(); //设置初始路径
                    // Only .gtb is offered.
                    saveFileDialog.Filter = "2008版格式（*.gtb）|*.gtb"; //设置文件类型
                    saveFileDialog.FilterIndex = 1;  //设置默认文件类型显示顺序
                    saveFileDialog.Title = "另存为.gtb";
                    saveFileDialog.OverwritePrompt = false; //禁止系统自动提示文件已存在

                    string fileName = "";
                    // Same proposal order as SaveAsGtbx: packed file, new project's name,
                    // working-directory name.
                    if (beDoc.EngineeringManage.Engineering != "")
                    {
                        FileInfo fileInfo = new FileInfo(beDoc.EngineeringManage.Engineering);
                        fileName = fileInfo.Name.Replace(fileInfo.Extension, "");
                    }
                    else
                    {
                        DirectoryInfo di = new DirectoryInfo(beDoc.EngineeringManage.DeCompressDirection);
                        if (di.Parent.FullName == Global.TempDirection)
                        {
                            fileName = beDoc.EngineeringManage.ExtractGcmc(beDoc.EngineeringManage.Root);
                        }
                        else
                        {
                            fileName = di.Name.Replace(".gtbx", "").Substring(1);
                        }
                    }

                    int cycle = 0;
                    // The proposal starts as the plain name and gets a counter on a clash.
                    saveFileDialog.FileName = fileName + ".gtb";
                    while (File.Exists(saveFileDialog.InitialDirectory + "\\" + saveFileDialog.FileName))
                    {
                        saveFileDialog.FileName = string.Format("{0}({1}).gtb", fileName, ++cycle);
                    }

                    FileInfo newFile;
                    while (true)
                    {
                        // Cancel leaves everything as it was; nothing has been written yet.
                        if (saveFileDialog.ShowDialog() != DialogResult.OK) { return; }
                        newFile = new FileInfo(saveFileDialog.FileName);
                        if (!newFile.Exists) { break; }
                        string mstr = string.Format("文件“{0}”已存在，请重新命名。", newFile.Name.Replace(newFile.Extension, ""));
                        MessageBox.Show(mstr, "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        // The reopened dialog starts with an empty name.
                        saveFileDialog.FileName = "";
                    }
                    // The export reloads each project file from disk, so the active document is
                    // saved first.
                    beDoc.ActiveBeDoc.Save();

                    //写入.gtb文件
                    string newPath = newFile.FullName + ((newFile.Extension != ".gtb") ? ".gtb" : "");
                    // Template.gtb provides the empty tables that the export fills.
                    string oldPath = Global.SysDataDirection + "\\Template.gtb";
                    // The target starts as a copy of Template.gtb, replacing any file of that
                    // name. The export then only inserts and updates rows in it.
                    File.Copy(oldPath, newPath, true);
                    // The overload below does the writing, with its own connection.
                    this.SaveAsGtb(beDoc.EngineeringManage, newPath);
                    #endregion
                }
            }
        }

        /// <summary>
        /// WriteToGTB
        /// </summary>
        /// <param name="manager">manager</param>
        /// <param name="_gtb">_gtb</param>
        void SaveAsGtb(TelneLix.EngineeringManage manager, string _gtb)
        {
            // Writes every project file of manager into the .gtb. For each unit project the tables
            // are written parent first (Separate, Quota, Detail, Resolve), because each step needs
            // the id map from the step before. Combine needs all of these maps, and Other needs
            // the quota map.
            using (OleDbConnection connection = new OleDbConnection(string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", _gtb)))
            {
                // Open is not wrapped in try, so a failure propagates to the menu handler.
                connection.Open();

                Dictionary<string, int> dictionary = new Dictionary<string, int>();
                // Writes the Info tree first and fills dictionary with project file → new gcid.
                this.SaveAsGtb_Manager(manager, connection, dictionary);

                // The bar shows only for more than two entries, as in ImportBePro.
                if (dictionary.Count > 2)
                {
                    this.tsbProgressLabel.Text = "正在导出数据：";
                    this.tsbProgressLabel.Visible = true;
                    this.tsbProgressBar.Maximum = dictionary.Count;
                    this.tsbProgressBar.Value = 0;
                    this.tsbProgressBar.Step = 1;
                    this.tsbProgressBar.Visible = true;
                    this.MainTool.Refresh();
                }

                foreach (KeyValuePair<string, int> item in dictionary)
                {
                    // A new BeDoc per entry, loaded from disk.
                    BeDoc gtbx = new BeDoc();
                    gtbx.Load(item.Key, false);
                    // Info is written for every entry, Dwgc or not.
                    this.SaveAsGtb_UpdateInfo(gtbx, connection, item.Value);
                    if (gtbx.Dwgc)
                    {
                        // Fee data is written before the budget book.
                        this.SaveAsGtb_DataCost(gtbx, connection, item.Value);

                        // The maps are rebuilt for every entry.
                        Dictionary<int, int> dict_fbid = new Dictionary<int, int>();
                        Dictionary<int, int> dict_zmid = new Dictionary<int, int>();
                        Dictionary<int, int> dict_dtid = new Dictionary<int, int>();
                        Dictionary<int, int> dict_rsid = new Dictionary<int, int>();

                        this.SaveAsGtb_Separate(gtbx, connection, item.Value, dict_fbid);
                        this.SaveAsGtb_Quota(gtbx, connection, item.Value, dict_fbid, dict_zmid);
                        this.SaveAsGtb_Detail(gtbx, connection, item.Value, dict_zmid, dict_dtid);
                        this.SaveAsGtb_Resolve(gtbx, connection, item.Value, dict_zmid, dict_dtid, dict_rsid);
                        this.SaveAsGtb_Combine(gtbx, connection, item.Value, dict_zmid, dict_dtid, dict_rsid);
                        this.SaveAsGtb_Other(gtbx, connection, item.Value, dict_zmid);
                        this.SaveAsGtb_Sbb(gtbx, connection, item.Value);
                    }
                    // One step per entry.
                    this.tsbProgressBar.PerformStep();
                }
                connection.Close();
                this.tsbProgressLabel.Visible = false;
                this.tsbProgressBar.Visible = false;
                this.MainTool.Refresh();
            }
        }

        /// <summary>
        /// Root always gets gcid 1 with parent 0. Each top-level node is followed by its own
        /// children: root 1; A 2 with children 3 and 4; B 5 with parent 1. Only two levels below
        /// the root are written, and second-level nodes are always written as dwgc.
        /// </summary>
        void SaveAsGtb_Manager(TelneLix.EngineeringManage manager, OleDbConnection connection, Dictionary<string, int> dictionary)
        {
            // Root row: gcid 1, parent 0, xh 1, dwgc false.
            this.SaveAsGtb_InsertInfo(connection, 1, 0, 1, false);
            // The root file maps to gcid 1.
            dictionary.Add(manager.Root, 1);

            // gcid numbers every node in walk order; dady counts the xh of top-level nodes from 1.
            int gcid = 2, dady = 1;
            TelneLix.EngineeringNode root = manager.CreateEngineeringTree();
            // Keys are the working directory plus each node's FileName, the paths that BeDoc.Load
            // receives later.
            string path = manager.DeCompressDirection + "\\";

            foreach (TelneLix.EngineeringNode item in root.Nodes)
            {
                // Top-level nodes keep their own type; a Dxgc node is written with dwgc false.
                this.SaveAsGtb_InsertInfo(connection, gcid, 1, dady++, item.Type == TelneLix.EngineeringType.Dwgc);
                dictionary.Add(path + item.FileName, gcid);

                // topGcid keeps this node's gcid as the parent for its children.
                int topGcid = gcid++;
                // xhao restarts at 1 under each top-level node.
                int xhao = 1;
                foreach (TelneLix.EngineeringNode childNode in item.Nodes)
                {
                    this.SaveAsGtb_InsertInfo(connection, gcid, topGcid, xhao++, true);
                    dictionary.Add(path + childNode.FileName, gcid++);
                }
            }
        }

        /// <summary>
        /// OLE DB binds parameters by position, not by name, so the Add calls must follow the order
        /// of the VALUES list.
        /// </summary>
        void SaveAsGtb_InsertInfo(OleDbConnection connection, int gcid, int dady, int xhao, bool dwgc)
        {
            // Only the four structural columns are set here; SaveAsGtb_UpdateInfo fills the rest
            // for each entry.
            string insertSql = "INSERT INTO info (gcid,parent,xh,dwgc) VALUES (@gcid,@dady,@xhao,@dwgc)";
            using (OleDbCommand cmdInfo = new OleDbCommand(insertSql, connection))
            {
                cmdInfo.Parameters.Add("@gcid", OleDbType.Integer).Value = gcid;
                cmdInfo.Parameters.Add("@dady", OleDbType.Integer).Value = dady;
                cmdInfo.Parameters.Add("@xhao", OleDbType.Integer).Value = xhao;
                cmdInfo.Parameters.Add("@dady", OleDbType.Boolean).Value = dwgc;
                cmdInfo.ExecuteNonQuery();
            }
        }

        void SaveAsGtb_UpdateInfo(BeDoc gtbx, OleDbConnection connection, int gcid)
        {
            // Rows[0] is the document's single Info row.
            DataRow info = gtbx.Ds.Tables["Info"].Rows[0];
            // Reverses ImportBeProInfo's renames: bdbh→gcbh, gxrq→bzrq and qtbt→qtmc.
            string updateSql = "UPDATE Info SET gcmc=@gcmc,gcbh=@bdbh,zybh=@zybh,wjlb=@wjlb,dedh=@dedh,zrdw=@zrdw,isss=@isss,istd=@istd,hlws=@hlws,zbmc=@zbmc,jzmj=@jzmj,zbdw=@zbdw,bzrq=@gxrq,zjqz=@zjqz,qtmc=@qtbt,iszd=@iszd,zdbt=@zdbt,dyrq=@dyrq,dyrj=@dyrj,dyb5=@dyb5,jsdw=@jsdw,sgqy=@sgqy,bzdw=@bzdw,bzje=@bzje,shdw=@shdw,shje=@shje,sddw=@sddw,sdje=@sdje,gcxz=@gcxz,zjly=@zjly,glms=@glms,beiz=@beiz WHERE gcid=@gcid";
            using (OleDbCommand cmdInfo = new OleDbCommand(updateSql, connection))
            {
                cmdInfo.Parameters.Add("@gcmc", OleDbType.Char).Value = (string)info["gcmc"];
                cmdInfo.Parameters.Add("@bdbh", OleDbType.Char).Value = (string)info["bdbh"];
                cmdInfo.Parameters.Add("@zybh", OleDbType.TinyInt).Value = (byte)info["zybh"];
                cmdInfo.Parameters.Add("@wjlb", OleDbType.Char).Value = (string)info["wjlb"];
                cmdInfo.Parameters.Add("@dedh", OleDbType.Char).Value = (string)info["dedh"];
                cmdInfo.Parameters.Add("@zrdw", OleDbType.Boolean).Value = (bool)info["zrdw"];
                cmdInfo.Parameters.Add("@isss", OleDbType.Boolean).Value = (bool)info["isss"];
                cmdInfo.Parameters.Add("@istd", OleDbType.Boolean).Value = (bool)info["istd"];
                cmdInfo.Parameters.Add("@hlws", OleDbType.TinyInt).Value = (byte)info["hlws"];
                cmdInfo.Parameters.Add("@zbmc", OleDbType.Char).Value = (string)info["zbmc"];
                // jzmj is sent as Single, so its decimal value is narrowed.
                cmdInfo.Parameters.Add("@jzmj", OleDbType.Single).Value = (decimal)info["jzmj"];
                cmdInfo.Parameters.Add("@zbdw", OleDbType.Char).Value = (string)info["zbdw"];
                cmdInfo.Parameters.Add("@gxrq", OleDbType.Date).Value = (DateTime)info["gxrq"];
                cmdInfo.Parameters.Add("@zjqz", OleDbType.Boolean).Value = (bool)info["zjqz"];
                cmdInfo.Parameters.Add("@qtbt", OleDbType.Char).Value = (string)info["qtbt"];
                cmdInfo.Parameters.Add("@iszd", OleDbType.Boolean).Value = (bool)info["iszd"];
                cmdInfo.Parameters.Add("@zdbt", OleDbType.Char).Value = (string)info["zdbt"];
                cmdInfo.Parameters.Add("@dyrq", OleDbType.Boolean).Value = (bool)info["dyrq"];
                cmdInfo.Parameters.Add("@dyrj", OleDbType.Boolean).Value = (bool)info["dyrj"];
                cmdInfo.Parameters.Add("@dyb5", OleDbType.Boolean).Value = (bool)info["dyb5"];
                cmdInfo.Parameters.Add("@jsdw", OleDbType.Char).Value = (string)info["jsdw"];
                cmdInfo.Parameters.Add("@sgqy", OleDbType.Char).Value = (string)info["sgqy"];
                cmdInfo.Parameters.Add("@bzdw", OleDbType.Char).Value = (string)info["bzdw"];
                cmdInfo.Parameters.Add("@bzje", OleDbType.Decimal).Value = (decimal)info["bzje"];
                cmdInfo.Parameters.Add("@shdw", OleDbType.Char).Value = (string)info["shdw"];
                cmdInfo.Parameters.Add("@shje", OleDbType.Decimal).Value = (decimal)info["shje"];
                cmdInfo.Parameters.Add("@sddw", OleDbType.Char).Value = (string)info["sddw"];
                cmdInfo.Parameters.Add("@sdje", OleDbType.Decimal).Value = (decimal)info["sdje"];
                cmdInfo.Parameters.Add("@gcxz", OleDbType.Char).Value = (string)info["gcxz"];
                cmdInfo.Parameters.Add("@zjly", OleDbType.Char).Value = (string)info["zjly"];
                cmdInfo.Parameters.Add("@glms", OleDbType.Char).Value = (string)info["glms"];
                cmdInfo.Parameters.Add("@beiz", OleDbType.Char).Value = (string)info["beiz"];
                // gcid is added last because it fills the WHERE placeholder, the last one in the
                // statement.
                cmdInfo.Parameters.Add("@gcid", OleDbType.Integer).Value = gcid;
                cmdInfo.ExecuteNonQuery();
            }
        }

        void SaveAsGtb_DataCost(BeDoc gtbx, OleDbConnection connection, int gcid)
        {
            // SaveAsGtb already checks Dwgc before calling.
            if(!gtbx.Dwgc) { return; }

            DataRow info = gtbx.Ds.Tables["Info"].Rows[0];
            using (OleDbCommand command = new OleDbCommand())
            {
                command.Connection = connection;
                // The largest existing id is read so that new ids continue after it.
                command.CommandText = "SELECT TOP 1 id FROM Data ORDER BY id DESC";
                // New ids continue after the largest existing id. On an empty table ExecuteScalar
                // returns null and Convert.ToInt32(null) is 0, so the first id is 1. Cost,
                // Separate, Quota, Detail and Resolve follow the same rule.
                int id = Convert.ToInt32(command.ExecuteScalar()) + 1;
                // Example: zzj 300,000 over jzmj 240 gives 1,250, rounded to cents when bound
                // below; a zero area gives 0.
                decimal jdbz = (decimal)info["jzmj"] > 0 ? (decimal)info["zzj"] / (decimal)info["jzmj"] : 0;

                // The summary row is written with an empty dedh and TypeFilter, which is the row
                // ImportBeProInfo reads back into Info.
                string cmdData = "INSERT INTO Data (id,gcid,dedh,typefilter,qfwj,qfid,qfms,a,a1,a2,a3,b,c,c1,c2,c3,cc,qtf,sbf,glf,lr,csf,gf,sj,zzj,zzjd,jjzb) VALUES (@daid,@gcid,@dedh,@expr,@qfwj,@qfid,@qfms,@a,@a1,@a2,@a3,@b,@c,@c1,@c2,@c3,@cc,@qtf,@sbf,@glf,@lr,@csf,@gf,@sj,@zzj,@zzjd,@jjzb)";
                command.CommandText = cmdData;
                command.Parameters.Clear();
                command.Parameters.Add("@daid", OleDbType.Integer).Value = id;
                command.Parameters.Add("@gcid", OleDbType.Integer).Value = gcid;
                // The summary row's dedh and TypeFilter are both empty.
                command.Parameters.Add("@dedh", OleDbType.Char).Value = "";
                command.Parameters.Add("@expr", OleDbType.Char).Value = "";
                command.Parameters.Add("@qfwj", OleDbType.Char).Value = (string)info["qfwj"];
                command.Parameters.Add("@qfid", OleDbType.Integer).Value = (int)info["qfid"];
                command.Parameters.Add("@qfms", OleDbType.Char).Value = (string)info["qfms"];
                command.Parameters.Add("@a", OleDbType.Decimal).Value = (decimal)info["a"];
                command.Parameters.Add("@a1", OleDbType.Decimal).Value = (decimal)info["a1"];
                command.Parameters.Add("@a2", OleDbType.Decimal).Value = (decimal)info["a2"];
                command.Parameters.Add("@a3", OleDbType.Decimal).Value = (decimal)info["a3"];
                command.Parameters.Add("@b", OleDbType.Decimal).Value = (decimal)info["b"];
                command.Parameters.Add("@c", OleDbType.Decimal).Value = (decimal)info["c"];
                command.Parameters.Add("@c1", OleDbType.Decimal).Value = (decimal)info["c1"];
                command.Parameters.Add("@c2", OleDbType.Decimal).Value = (decimal)info["c2"];
                command.Parameters.Add("@c3", OleDbType.Decimal).Value = (decimal)info["c3"];
                command.Parameters.Add("@cc", OleDbType.Decimal).Value = (decimal)info["cc"];
                command.Parameters.Add("@qtf", OleDbType.Decimal).Value = (decimal)info["qtf"];
                command.Parameters.Add("@sbf", OleDbType.Decimal).Value = (decimal)info["sbf"];
                command.Parameters.Add("@glf", OleDbType.Decimal).Value = (decimal)info["glf"];
                command.Parameters.Add("@lr", OleDbType.Decimal).Value = (decimal)info["lr"];
                command.Parameters.Add("@csf", OleDbType.Decimal).Value = (decimal)info["csf"];
                command.Parameters.Add("@gf", OleDbType.Decimal).Value = (decimal)info["gf"];
                command.Parameters.Add("@sj", OleDbType.Decimal).Value = (decimal)info["sj"];
                command.Parameters.Add("@zzj", OleDbType.Decimal).Value = (decimal)info["zzj"];
                command.Parameters.Add("@zzjd", OleDbType.Char).Value = (string)info["zzjd"];
                command.Parameters.Add("@jjzb", OleDbType.Decimal).Value = decimal.Round(jdbz, 2, MidpointRounding.AwayFromZero);
                command.ExecuteNonQuery();

                // id++ passes the current id and then advances, so each Data row's Cost rows carry
                // that row's own daid.
                this.SaveAsGtb_Cost(gtbx, "", connection, gcid, id++);

                // Each typed Data row is written next, with the following ids.
                using (DataView dataView = new DataView(gtbx.Ds.Tables["Data"], "", "", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView dataRowView in dataView)
                    {
                        // This statement omits qfid, qfms, zzjd and jjzb, which only the summary
                        // row carries.
                        command.CommandText = "INSERT INTO Data (id,gcid,dedh,typefilter,qfwj,a,a1,a2,a3,b,c,c1,c2,c3,cc,qtf,sbf,glf,lr,csf,gf,sj,zzj) VALUES (@daid,@gcid,@type,@expr,@name,@a,@a1,@a2,@a3,@b,@c,@c1,@c2,@c3,@cc,@qtf,@sbf,@glf,@lr,@csf,@gf,@sj,@zzj)";
                        command.Parameters.Clear();
                        // id continues from the summary row's id.
                        command.Parameters.Add("@daid", OleDbType.Integer).Value = id;
                        command.Parameters.Add("@gcid", OleDbType.Integer).Value = gcid;
                        command.Parameters.Add("@type", OleDbType.Char).Value = (string)dataRowView["type"];
                        command.Parameters.Add("@expr", OleDbType.Char).Value = (string)dataRowView["expr"];
                        command.Parameters.Add("@name", OleDbType.Char).Value = (string)dataRowView["name"];
                        command.Parameters.Add("@a", OleDbType.Decimal).Value = (decimal)dataRowView["a"];
                        command.Parameters.Add("@a1", OleDbType.Decimal).Value = (decimal)dataRowView["a1"];
                        command.Parameters.Add("@a2", OleDbType.Decimal).Value = (decimal)dataRowView["a2"];
                        command.Parameters.Add("@a3", OleDbType.Decimal).Value = (decimal)dataRowView["a3"];
                        command.Parameters.Add("@b", OleDbType.Decimal).Value = (decimal)dataRowView["b"];
                        command.Parameters.Add("@c", OleDbType.Decimal).Value = (decimal)dataRowView["c"];
                        command.Parameters.Add("@c1", OleDbType.Decimal).Value = (decimal)dataRowView["c1"];
                        command.Parameters.Add("@c2", OleDbType.Decimal).Value = (decimal)dataRowView["c2"];
                        command.Parameters.Add("@c3", OleDbType.Decimal).Value = (decimal)dataRowView["c3"];
                        command.Parameters.Add("@cc", OleDbType.Decimal).Value = (decimal)dataRowView["cc"];
                        command.Parameters.Add("@qtf", OleDbType.Decimal).Value = (decimal)dataRowView["qtf"];
                        command.Parameters.Add("@sbf", OleDbType.Decimal).Value = (decimal)dataRowView["sbf"];
                        command.Parameters.Add("@glf", OleDbType.Decimal).Value = (decimal)dataRowView["glf"];
                        command.Parameters.Add("@lr", OleDbType.Decimal).Value = (decimal)dataRowView["lr"];
                        command.Parameters.Add("@csf", OleDbType.Decimal).Value = (decimal)dataRowView["csf"];
                        command.Parameters.Add("@gf", OleDbType.Decimal).Value = (decimal)dataRowView["gf"];
                        command.Parameters.Add("@sj", OleDbType.Decimal).Value = (decimal)dataRowView["sj"];
                        command.Parameters.Add("@zzj", OleDbType.Decimal).Value = (decimal)dataRowView["zzj"];
                        command.ExecuteNonQuery();

                        // The Data row's type selects its own Collect rows in SaveAsGtb_Cost.
                        this.SaveAsGtb_Cost(gtbx, (string)dataRowView["type"], connection, gcid, id++);
                    }
                }
            }
        }

        /// <summary>
        /// Rows are written in "index" order, and each child looks up its parent's new id in
        /// newCollect. A parent must therefore come before its children in that order.
        /// </summary>
        void SaveAsGtb_Cost(BeDoc gtbx, string type, OleDbConnection connection, int gcid, int daid)
        {
            Dictionary<int, int> newCollect = new Dictionary<int, int>();
            int fyid = 0;

            using (OleDbCommand readcommand = new OleDbCommand("SELECT TOP 1 id FROM Cost ORDER BY id DESC", connection))
            {
                // New Cost ids continue after the largest existing one.
                fyid = Convert.ToInt32(readcommand.ExecuteScalar()) + 1;
            }

            // An empty type selects the summary tree, which ImportBeProCollect tagged with the
            // empty dedh.
            string filter = string.Format("type='{0}'", type);
            using (DataView dataView = new DataView(gtbx.Ds.Tables["Collect"], filter, "index", DataViewRowState.CurrentRows))
            {
                string sql_fy = "INSERT INTO Cost (sn,name,formula,rate,fee,feecode,notes,expd,print,id,parentid,daid,gcid) VALUES (@fyxh,@fymc,@jsgs,@rate,@fees,@code,@beiz,@isxs,@isdy,@fyid,@dady,@daid,@gcid)";
                using (OleDbCommand writecommand_fy = new OleDbCommand(sql_fy, connection))
                {
                    foreach (DataRowView gtbxCollect in dataView)
                    {
                        // Top-level fee rows have dady 0 and keep parentid 0.
                        int dady = 0;
                        if ((int)gtbxCollect["dady"] > 0)
                        {
                            dady = newCollect[(int)gtbxCollect["dady"]];
                        }

                        string formula = (string)gtbxCollect["jsgs"];
                        // Example: "-(#tsf.hrgf+#tsf.hjxf)*0.65" becomes
                        // "-(@tsf.hrgf+@tsf.hjxf)*0.65".
                        formula = formula.Replace("#tsf.", "@tsf.");

                        writecommand_fy.Parameters.Clear();
                        // fyxh is sent as TinyInt.
                        writecommand_fy.Parameters.Add("@fyxh", OleDbType.TinyInt).Value = (int)gtbxCollect["fyxh"];
                        writecommand_fy.Parameters.Add("@fymc", OleDbType.Char).Value = (string)gtbxCollect["fymc"];
                        writecommand_fy.Parameters.Add("@jsgs", OleDbType.Char).Value = formula;
                        writecommand_fy.Parameters.Add("@rate", OleDbType.Single).Value = (decimal)gtbxCollect["rate"];
                        writecommand_fy.Parameters.Add("@fees", OleDbType.Decimal).Value = (decimal)gtbxCollect["fees"];
                        writecommand_fy.Parameters.Add("@code", OleDbType.Char).Value = (string)gtbxCollect["code"];
                        writecommand_fy.Parameters.Add("@beiz", OleDbType.Char).Value = (string)gtbxCollect["beiz"];
                        // isxs is inverted back to expd, reversing ImportBeProCollect.
                        writecommand_fy.Parameters.Add("@isxs", OleDbType.Boolean).Value = !(bool)gtbxCollect["isxs"];
                        writecommand_fy.Parameters.Add("@isdy", OleDbType.Boolean).Value = (bool)gtbxCollect["isdy"];
                        writecommand_fy.Parameters.Add("@fyid", OleDbType.Integer).Value = fyid;
                        writecommand_fy.Parameters.Add("@dady", OleDbType.Integer).Value = dady;
                        writecommand_fy.Parameters.Add("@daid", OleDbType.Integer).Value = daid;
                        writecommand_fy.Parameters.Add("@gcid", OleDbType.Integer).Value = gcid;
                        writecommand_fy.ExecuteNonQuery();
                        // Maps the document's fyid to the new id, for this row's children.
                        newCollect.Add((int)gtbxCollect["fyid"], fyid++);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the document's Separate rows in fbxh order, with new fbids continuing after the
        /// largest existing one, and records old → new in dict_fbid for SaveAsGtb_Quota.
        /// </summary>
        void SaveAsGtb_Separate(BeDoc gtbx, OleDbConnection connection, int gcid, Dictionary<int, int> dict_fbid)
        {
            using (OleDbCommand command = new OleDbCommand())
            {
                command.Connection = connection;
                command.CommandText = "SELECT TOP 1 fbid FROM Separate ORDER BY fbid DESC";
                int id = Convert.ToInt32(command.ExecuteScalar()) + 1;

                //分部数据插入Separate表
                command.CommandText = "INSERT INTO Separate (hzfx,xh,mc,hj,hrgf,hclf,hjxf,bz,fbid,gcid) VALUES (@hzfx,@fbxh,@mc,@hj,@hrgf,@hclf,@hjxf,@beiz,@fbid,@gcid)";
                using (DataView dataView = new DataView(gtbx.Ds.Tables["Separate"], "", "fbxh", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView separate in dataView)
                    {
                        // Reverses ImportBeProSeparate. Type A with a bh writes that bh, any other
                        // type A writes "直接费A", and B and C write their named values.
                        string hzfx = "直接费A";
                        switch ((string)separate["dedh"])
                        {
                            case "A":
                                if ((string)separate["bh"] != "") { hzfx = (string)separate["bh"]; }
                                break;

                            case "B":
                                hzfx = "特直费B";
                                break;

                            case "C":
                                hzfx = "措施费C";
                                break;
                        }

                        command.Parameters.Clear();
                        command.Parameters.Add("@hzfx", OleDbType.Char).Value = hzfx;
                        // fbxh is sent as SmallInt.
                        command.Parameters.Add("@fbxh", OleDbType.SmallInt).Value = (int)separate["fbxh"];
                        command.Parameters.Add("@mc", OleDbType.Char).Value = (string)separate["mc"];
                        command.Parameters.Add("@hj", OleDbType.Decimal).Value = (decimal)separate["hj"];
                        command.Parameters.Add("@hrgf", OleDbType.Decimal).Value = (decimal)separate["hrgf"];
                        command.Parameters.Add("@hclf", OleDbType.Decimal).Value = (decimal)separate["hclf"];
                        command.Parameters.Add("@hjxf", OleDbType.Decimal).Value = (decimal)separate["hjxf"];
                        command.Parameters.Add("@beiz", OleDbType.Char).Value = (string)separate["beiz"];
                        // id is the new fbid.
                        command.Parameters.Add("@fbid", OleDbType.Integer).Value = id;
                        command.Parameters.Add("@gcid", OleDbType.Integer).Value = gcid;

                        command.ExecuteNonQuery();
                        // id advances only after the insert has succeeded.
                        dict_fbid.Add((int)separate["fbid"], id++);
                    }
                }
            }
        }

        /// <summary>
        /// Writes Quota rows grouped by Separate in fbxh order and by zmxh within each, with new
        /// zmids continuing after the largest existing one. It records old → new in dict_zmid for
        /// every later step.
        /// </summary>
        void SaveAsGtb_Quota(BeDoc gtbx, OleDbConnection connection, int gcid, Dictionary<int, int> dict_fbid, Dictionary<int, int> dict_zmid)
        {
            // tzxx is first written empty and filled in a second pass, because it may name quotas
            // that only get their new id later in the loop.
            Dictionary<int, string> gtbxQuotaTzxx = new Dictionary<int, string>();

            using (OleDbCommand command = new OleDbCommand())
            {
                command.Connection = connection;
                command.CommandText = "SELECT TOP 1 zmid FROM Quota ORDER BY zmid DESC";
                // New zmids continue after the largest existing one.
                int id = Convert.ToInt32(command.ExecuteScalar()) + 1;

                command.CommandText = "INSERT INTO Quota (xh,dedh,debh,bm,mc,dw,dorletor,dj,drgf,dclf,djxf,hj,hrgf,hclf,hjxf,bz,zmid,fbid,gcid,rgfc,clfc,jxfc,rgxs,clxs,jxxs,zmlb,csxm,tzxm,tzxx,deid,mlid,chao,xjws,ylgs) VALUES (@xh,@dedh,@debh,@bm,@mc,@dw,@dorletor,@dj,@drgf,@dclf,@djxf,@hj,@hrgf,@hclf,@hjxf,@bz,@zmid,@fbid,@gcid,@rgfc,@clfc,@jxfc,@rgxs,@clxs,@jxxs,@zmlb,@csxm,@tzxm,@tzxx,@deid,@mlid,@chao,@xjws,@ylgs)";
                using (DataView separateView = new DataView(gtbx.Ds.Tables["Separate"], "", "fbxh", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView separate in separateView)
                    {
                        using (DataView quotaView = separate.CreateChildView("SeparateQuota"))
                        {
                            // zmxh order within each Separate.
                            quotaView.Sort = "zmxh";
                            foreach (DataRowView quota in quotaView)
                            {
                                if ((bool)quota["tzxm"])
                                {
                                    // Keyed by the new zmid, with tzxx still holding old ids.
                                    gtbxQuotaTzxx.Add(id, (string)quota["tzxx"]);
                                }

                                command.Parameters.Clear();
                                command.Parameters.Add("@xh", OleDbType.SmallInt).Value = (int)quota["zmxh"];
                                command.Parameters.Add("@dedh", OleDbType.Char).Value = (string)quota["dedh"];
                                command.Parameters.Add("@debh", OleDbType.Char).Value = (string)quota["bh"];
                                command.Parameters.Add("@bm", OleDbType.Char).Value = (string)quota["qdbm"];
                                command.Parameters.Add("@mc", OleDbType.Char).Value = (string)quota["mc"];
                                command.Parameters.Add("@dw", OleDbType.Char).Value = (string)quota["dw"];
                                // gcyl goes back out as dorletor, sent as Double.
                                command.Parameters.Add("@dorletor", OleDbType.Double).Value = (decimal)quota["gcyl"];
                                command.Parameters.Add("@dj", OleDbType.Decimal).Value = (decimal)quota["dj"];
                                command.Parameters.Add("@drgf", OleDbType.Decimal).Value = (decimal)quota["drgf"];
                                command.Parameters.Add("@dclf", OleDbType.Decimal).Value = (decimal)quota["dclf"];
                                command.Parameters.Add("@djxf", OleDbType.Decimal).Value = (decimal)quota["djxf"];
                                command.Parameters.Add("@hj", OleDbType.Decimal).Value = (decimal)quota["hj"];
                                command.Parameters.Add("@hrgf", OleDbType.Decimal).Value = (decimal)quota["hrgf"];
                                command.Parameters.Add("@hclf", OleDbType.Decimal).Value = (decimal)quota["hclf"];
                                command.Parameters.Add("@hjxf", OleDbType.Decimal).Value = (decimal)quota["hjxf"];
                                command.Parameters.Add("@bz", OleDbType.Char).Value = (string)quota["beiz"];
                                command.Parameters.Add("@zmid", OleDbType.Integer).Value = id;
                                // dict_fbid translates the parent Separate; it holds every
                                // Separate written above.
                                command.Parameters.Add("@fbid", OleDbType.Integer).Value = dict_fbid[(int)quota["fbid"]];
                                command.Parameters.Add("@gcid", OleDbType.Integer).Value = gcid;
                                //定额附加项
                                command.Parameters.Add("@rgfc", OleDbType.Decimal).Value = (decimal)quota["rgfc"];
                                command.Parameters.Add("@clfc", OleDbType.Decimal).Value = (decimal)quota["clfc"];
                                command.Parameters.Add("@jxfc", OleDbType.Decimal).Value = (decimal)quota["jxfc"];
                                command.Parameters.Add("@rgxs", OleDbType.Single).Value = (decimal)quota["rgxs"];
                                command.Parameters.Add("@clxs", OleDbType.Single).Value = (decimal)quota["clxs"];
                                command.Parameters.Add("@jxxs", OleDbType.Single).Value = (decimal)quota["jxxs"];
                                command.Parameters.Add("@zmlb", OleDbType.TinyInt).Value = (byte)quota["zmlb"];
                                command.Parameters.Add("@csxm", OleDbType.Boolean).Value = (bool)quota["csxm"];
                                command.Parameters.Add("@tzxm", OleDbType.Boolean).Value = (bool)quota["tzxm"];
                                // Written empty here; the second pass fills it.
                                command.Parameters.Add("@tzxx", OleDbType.Char).Value = "";
                                command.Parameters.Add("@deid", OleDbType.Integer).Value = (int)quota["deid"];
                                command.Parameters.Add("@mlid", OleDbType.Integer).Value = (int)quota["mlid"];
                                command.Parameters.Add("@chao", OleDbType.TinyInt).Value = (byte)quota["chao"];
                                command.Parameters.Add("@xjws", OleDbType.TinyInt).Value = (byte)quota["xjws"];
                                command.Parameters.Add("@ylgs", OleDbType.Char).Value = (string)quota["ylgs"];
                                command.ExecuteNonQuery();
                                // Records the mapping, then advances id.
                                dict_zmid.Add((int)quota["zmid"], id++);
                            }
                        }
                    }
                }

                //重写暂估项base
                command.CommandText = "UPDATE Quota SET tzxx=@tzxx WHERE zmid=@zmid";
                // Keys are the new zmids. Old ids "3,40" with 3→12 and 40 unmapped give "12".
                foreach (KeyValuePair<int, string> item in gtbxQuotaTzxx)
                {
                    // bm collects the translated ids.
                    string bm = "";
                    string[] zmids = item.Value.Split(',');
                    foreach (string zmid in zmids)
                    {
                        if (zmid != "")
                        {
                            int oldZmid = Convert.ToInt32(zmid);
                            if (dict_zmid.ContainsKey(oldZmid))
                            {
                                bm += ((bm != "") ? "," : "") + dict_zmid[oldZmid].ToString();
                            }
                        }
                    }
                    command.Parameters.Clear();
                    command.Parameters.Add("@tzxx", OleDbType.Char).Value = bm;
                    // item.Key is the new zmid recorded in the first pass.
                    command.Parameters.Add("@zmid", OleDbType.Integer).Value = item.Key;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes Detail rows in the same Separate, quota and dtxh order, skipping class-5 link
        /// rows, and records old → new dtids in dict_dtid.
        /// </summary>
        void SaveAsGtb_Detail(BeDoc gtbx, OleDbConnection connection, int gcid, Dictionary<int, int> dict_zmid, Dictionary<int, int> dict_dtid)
        {
            using (OleDbCommand command = new OleDbCommand())
            {
                command.Connection = connection;
                command.CommandText = "SELECT TOP 1 dtid FROM Detail ORDER BY dtid DESC";
                // New dtids continue after the largest existing one.
                int id = Convert.ToInt32(command.ExecuteScalar()) + 1;

                command.CommandText = "INSERT INTO Detail (clbh,clmc,cldw,cljg,scjg,jsjs,clyl,clbz,isrs,iszc,dtid,zmid,gcid,iswz,rgf,clf,jxf,tpbh,bz) VALUES (@clbh,@clmc,@cldw,@cljg,@scjg,@jsjs,@clyl,@clbz,@isrs,@iszc,@dtid,@zmid,@gcid,@iswz,@rgf,@clf,@jxf,@tpbh,@bz)";
                using (DataView separateView = new DataView(gtbx.Ds.Tables["Separate"], "", "fbxh", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView separate in separateView)
                    {
                        using (DataView quotaView = separate.CreateChildView("SeparateQuota"))
                        {
                            quotaView.Sort = "zmxh";
                            foreach (DataRowView quota in quotaView)
                            {
                                // The quota's new zmid, from SaveAsGtb_Quota.
                                int zmid = dict_zmid[(int)quota["zmid"]];
                                using (DataView detailView = quota.CreateChildView("QuotaDetail"))
                                {
                                    // Class-5 rows are the quota links made by ImportBeProOther.
                                    // They are written through the Other table instead.
                                    detailView.RowFilter = "clbz<>5";
                                    // dtxh order within each quota.
                                    detailView.Sort = "dtxh";
                                    foreach (DataRowView detail in detailView)
                                    {
                                        command.Parameters.Clear();
                                        command.Parameters.Add("@clbh", OleDbType.Char).Value = (string)detail["clbh"];
                                        command.Parameters.Add("@clmc", OleDbType.Char).Value = (string)detail["clmc"];
                                        command.Parameters.Add("@cldw", OleDbType.Char).Value = (string)detail["cldw"];
                                        command.Parameters.Add("@cljg", OleDbType.Decimal).Value = (decimal)detail["cljg"];
                                        // yssj goes back out as scjg.
                                        command.Parameters.Add("@scjg", OleDbType.Decimal).Value = (decimal)detail["yssj"];
                                        command.Parameters.Add("@jsjs", OleDbType.Char).Value = (string)detail["jsjs"];
                                        command.Parameters.Add("@clyl", OleDbType.Double).Value = (decimal)detail["clyl"];
                                        command.Parameters.Add("@clbz", OleDbType.TinyInt).Value = (byte)detail["clbz"];
                                        command.Parameters.Add("@isrs", OleDbType.Boolean).Value = (bool)detail["isrs"];
                                        command.Parameters.Add("@iszc", OleDbType.Boolean).Value = (bool)detail["iszc"];
                                        command.Parameters.Add("@dtid", OleDbType.Integer).Value = id;
                                        command.Parameters.Add("@zmid", OleDbType.Integer).Value = zmid;
                                        command.Parameters.Add("@gcid", OleDbType.Integer).Value = gcid;
                                        command.Parameters.Add("@iswz", OleDbType.Boolean).Value = (bool)detail["iswz"];
                                        command.Parameters.Add("@rgf", OleDbType.Decimal).Value = (decimal)detail["rgf"];
                                        command.Parameters.Add("@clf", OleDbType.Decimal).Value = (decimal)detail["clf"];
                                        command.Parameters.Add("@jxf", OleDbType.Decimal).Value = (decimal)detail["jxf"];
                                        command.Parameters.Add("@tpbh", OleDbType.Char).Value = (string)detail["tpbh"];
                                        // blog goes back out as bz.
                                        command.Parameters.Add("@bz", OleDbType.Char).Value = (string)detail["blog"];
                                        command.ExecuteNonQuery();
                                        dict_dtid.Add((int)detail["dtid"], id++);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes Resolve rows under each written Detail in rsxh order, and records old → new rsids
        /// in dict_rsid.
        /// </summary>
        void SaveAsGtb_Resolve(BeDoc gtbx, OleDbConnection connection, int gcid, Dictionary<int, int> dict_zmid, Dictionary<int, int> dict_dtid, Dictionary<int, int> dict_rsid)
        {
            using (OleDbCommand command = new OleDbCommand())
            {
                command.Connection = connection;
                command.CommandText = "SELECT TOP 1 rsid FROM Resolve ORDER BY rsid DESC";
                // New rsids continue after the largest existing one.
                int id = Convert.ToInt32(command.ExecuteScalar()) + 1;

                command.CommandText = "INSERT INTO Resolve (clbh,clmc,cldw,cljg,scjg,clyl,clbz,iszc,rsid,dtid,zmid,gcid,iswz,bz) VALUES (@clbh,@clmc,@cldw,@cljg,@scjg,@clyl,@clbz,@iszc,@rsid,@dtid,@zmid,@gcid,@iswz,@bz)";
                using (DataView separateView = new DataView(gtbx.Ds.Tables["Separate"], "", "fbxh", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView separate in separateView)
                    {
                        using (DataView quotaView = separate.CreateChildView("SeparateQuota"))
                        {
                            quotaView.Sort = "zmxh";
                            foreach (DataRowView quota in quotaView)
                            {
                                // New zmid of the owning quota.
                                int zmid = dict_zmid[(int)quota["zmid"]];
                                using (DataView detailView = quota.CreateChildView("QuotaDetail"))
                                {
                                    // Must use the same filter as SaveAsGtb_Detail, so that every
                                    // Detail visited here has an entry in dict_dtid.
                                    detailView.RowFilter = "clbz<>5";
                                    detailView.Sort = "dtxh";
                                    foreach (DataRowView detail in detailView)
                                    {
                                        // New dtid of the owning Detail.
                                        int dtid = dict_dtid[(int)detail["dtid"]];
                                        using (DataView resolveView = detail.CreateChildView("DetailResolve"))
                                        {
                                            // rsxh order within each Detail.
                                            resolveView.Sort = "rsxh";
                                            foreach (DataRowView resolve in resolveView)
                                            {
                                                command.Parameters.Clear();
                                                command.Parameters.Add("@clbh", OleDbType.Char).Value = (string)resolve["clbh"];
                                                command.Parameters.Add("@clmc", OleDbType.Char).Value = (string)resolve["clmc"];
                                                command.Parameters.Add("@cldw", OleDbType.Char).Value = (string)resolve["cldw"];
                                                command.Parameters.Add("@cljg", OleDbType.Decimal).Value = (decimal)resolve["cljg"];
                                                // yssj goes back out as scjg.
                                                command.Parameters.Add("@scjg", OleDbType.Decimal).Value = (decimal)resolve["yssj"];
                                                command.Parameters.Add("@clyl", OleDbType.Double).Value = (decimal)resolve["clyl"];
                                                command.Parameters.Add("@clbz", OleDbType.TinyInt).Value = (byte)resolve["clbz"];
                                                command.Parameters.Add("@iszc", OleDbType.Boolean).Value = (bool)resolve["iszc"];
                                                command.Parameters.Add("@rsid", OleDbType.Integer).Value = id;
                                                command.Parameters.Add("@dtid", OleDbType.Integer).Value = dtid;
                                                command.Parameters.Add("@zmid", OleDbType.Integer).Value = zmid;
                                                command.Parameters.Add("@gcid", OleDbType.Integer).Value = gcid;
                                                command.Parameters.Add("@iswz", OleDbType.Boolean).Value = (bool)resolve["iswz"];
                                                // blog goes back out as bz.
                                                command.Parameters.Add("@bz", OleDbType.Char).Value = (string)resolve["blog"];
                                                command.ExecuteNonQuery();
                                                dict_rsid.Add((int)resolve["rsid"], id++);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes Combine rows in xhao order, with their blogs converted back to the old comma
        /// format through the three id maps.
        /// </summary>
        void SaveAsGtb_Combine(BeDoc gtbx, OleDbConnection connection, int gcid, Dictionary<int, int> dict_zmid, Dictionary<int, int> dict_dtid, Dictionary<int, int> dict_rsid)
        {
            string sql_cb = "INSERT INTO Combine (gcid,clbh,clmc,cldw,clyl,cljg,scjg,cc,clbz,iszc,isqd,iswz,isdy,isjg,bz,blog,yssj) VALUES (@gcid,@clbh,@clmc,@cldw,@clyl,@cljg,@scjg,@cc,@clbz,@iszc,@isqd,@iswz,@isdy,@isjg,@bz,@blog,@yssj)";
            using (OleDbCommand command_cb = new OleDbCommand(sql_cb, connection))
            {
                using (DataView gtbxCombineRowview = new DataView(gtbx.Ds.Tables["Combine"], "", "xhao", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView cbrow in gtbxCombineRowview)
                    {
                        string cbBlog = "";
                        // Converts "zmid:id:amount[:rate];" back to the old comma list
                        // "zmid.id:amount", dropping any fourth field. Example with 3→12 and
                        // 40→77: "3:40:2.5:5.0000;" → "12.77:2.5". Entries with a negative quota
                        // id (Again links) or unmapped ids are dropped. A second field of 0 goes
                        // to the Resolve branch.
                        string[] blog = ((string)cbrow["blog"]).Split(';');
                        foreach (string item in blog)
                        {
                            if (item != "")
                            {
                                string[] zm = item.Split(':');
                                // zm[0] is the quota id in the new format.
                                int zmIndex = Convert.ToInt32(zm[0]);
                                if (zmIndex > 0 && dict_zmid.ContainsKey(zmIndex))
                                {
                                    int xIndex = Convert.ToInt32(zm[1]);
                                    // A positive second field is a Detail id.
                                    if (xIndex > 0)
                                    {
                                        if (dict_dtid.ContainsKey(xIndex))
                                        {
                                            cbBlog += ((cbBlog != "") ? "," : "") + string.Format("{0}.{1}:{2}", dict_zmid[zmIndex], dict_dtid[xIndex], zm[2]);
                                        }
                                    }
                                    else
                                    {
                                        // Negative or zero: looked up as a Resolve id.
                                        int absIndex = System.Math.Abs(xIndex);
                                        if (dict_rsid.ContainsKey(absIndex))
                                        {
                                            cbBlog += ((cbBlog != "") ? "," : "") + string.Format("{0}.-{1}:{2}", dict_zmid[zmIndex], dict_rsid[absIndex], zm[2]);
                                        }
                                    }
                                }
                            }
                        }
                        string clmc = (string)cbrow["clmc"];
                        // The "(机械中)" suffix is removed only for class-3 isjx rows, so fuel copies
                        // go back out under the plain fuel name.
                        if ((byte)cbrow["clbz"] == 3 && (bool)cbrow["isjx"])
                        {
                            clmc = clmc.Replace("(机械中)", "");
                        }

                        command_cb.Parameters.Clear();
                        command_cb.Parameters.Add("@gcid", OleDbType.Integer).Value = gcid;
                        command_cb.Parameters.Add("@clbh", OleDbType.Char).Value = (string)cbrow["clbh"];
                        command_cb.Parameters.Add("@clmc", OleDbType.Char).Value = clmc;
                        command_cb.Parameters.Add("@cldw", OleDbType.Char).Value = (string)cbrow["cldw"];
                        command_cb.Parameters.Add("@clyl", OleDbType.Double).Value = (decimal)cbrow["clyl"];
                        command_cb.Parameters.Add("@cljg", OleDbType.Decimal).Value = (decimal)cbrow["cljg"];
                        command_cb.Parameters.Add("@scjg", OleDbType.Decimal).Value = (decimal)cbrow["scjg"];
                        // caic goes back out as cc.
                        command_cb.Parameters.Add("@cc", OleDbType.Double).Value = (decimal)cbrow["caic"];
                        command_cb.Parameters.Add("@clbz", OleDbType.TinyInt).Value = (byte)cbrow["clbz"];
                        command_cb.Parameters.Add("@iszc", OleDbType.Boolean).Value = (bool)cbrow["iszc"];
                        // isjx goes back out as isqd.
                        command_cb.Parameters.Add("@isqd", OleDbType.Boolean).Value = (bool)cbrow["isjx"];
                        command_cb.Parameters.Add("@iswz", OleDbType.Boolean).Value = (bool)cbrow["iswz"];
                        command_cb.Parameters.Add("@isdy", OleDbType.Boolean).Value = (bool)cbrow["isdy"];
                        command_cb.Parameters.Add("@isjg", OleDbType.Boolean).Value = (bool)cbrow["isjg"];
                        command_cb.Parameters.Add("@bz", OleDbType.Char).Value = (string)cbrow["beiz"];
                        command_cb.Parameters.Add("@blog", OleDbType.Char).Value = cbBlog;
                        // yssj is unboxed as decimal.
                        command_cb.Parameters.Add("@yssj", OleDbType.Decimal).Value = (decimal)cbrow["yssj"];
                        command_cb.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Writes Other rows in xhao order. A row with links is written once per link; a row
        /// without links is written once.
        /// </summary>
        void SaveAsGtb_Other(BeDoc gtbx, OleDbConnection connection, int gcid, Dictionary<int, int> dict_zmid)
        {
            using (DataView other_view = new DataView(gtbx.Ds.Tables["Other"], "", "xhao", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView other in other_view)
                {
                    // blog holds the links made by ImportBeProOther.
                    string blog = (string)other["blog"];
                    if (blog != "")
                    {
                        // Each link entry "ylyz:clyl:dtid:zmid" becomes its own Other row, and all
                        // of them share one xh. Example: "0.5:2:40:3;" writes clyl 2, ylyz 0.5 and
                        // the new id of quota 3. clbh is "dedh.clbh", taken from the linked Detail
                        // and its quota; it is empty when the Detail is gone.
                        string[] zmArray = blog.Split(';');
                        foreach (string zmItem in zmArray)
                        {
                            if (zmItem != "")
                            {
                                string[] lItems = zmItem.Split(':');
                                // ylyz is read as double to match the Double parameter.
                                double ylyz = System.Convert.ToDouble(lItems[0]);
                                decimal clyl = System.Convert.ToDecimal(lItems[1]);
                                // dict_zmid translates field 3, the document's zmid, into the id
                                // written to the .gtb.
                                int dy_dtid = dict_zmid[System.Convert.ToInt32(lItems[3])];
                                string clbh = "";
                                // Field 2 is the dtid of the class-5 link Detail.
                                int id = System.Convert.ToInt32(lItems[2]);
                                DataRow resourceRow = gtbx.Ds.Tables["Detail"].Rows.Find(id);
                                if (resourceRow != null)
                                {
                                    DataRow pRow = resourceRow.GetParentRow("QuotaDetail");
                                    // Example: quota dedh "A" and Detail clbh "1234" give
                                    // "A.1234".
                                    clbh = string.Format("{0}.{1}", pRow["dedh"], resourceRow["clbh"]);
                                }
                                this.SaveAsGtb_InsertOtherRow(connection, other, gcid, dy_dtid, clbh, clyl, ylyz);
                            }
                        }
                    }
                    else
                    {
                        decimal clyl = (decimal)other["clyl"];
                        // A row without links is written once with zmid 0.
                        this.SaveAsGtb_InsertOtherRow(connection, other, gcid, 0, "", clyl, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts one Other row with the given zmid, clbh, clyl and ylyz; name, unit, price, xhao
        /// and note come from the document row.
        /// </summary>
        void SaveAsGtb_InsertOtherRow(OleDbConnection connection, DataRowView other, int gcid, int zmid, string clbh, decimal clyl, double ylyz)
        {
            string sql_zu = "INSERT INTO Other (gcid,xh,clbh,clmc,cldw,cljg,clyl,hjje,zmid,ylyz,bz) VALUES (@gcid,@xhao,@clbh,@clmc,@cldw,@cljg,@clyl,@hjje,@zmid,@ylyz,@beiz)";
            using (OleDbCommand command_zu = new OleDbCommand(sql_zu, connection))
            {
                // hjje is recomputed from the clyl passed in: 12.5 × 3 = 37.50.
                decimal hjje = decimal.Round((decimal)other["cljg"] * clyl, 2, MidpointRounding.AwayFromZero);
                command_zu.Parameters.Add("@gcid", OleDbType.Integer).Value = gcid;
                // Rows split from one linked row all share this xh.
                command_zu.Parameters.Add("@xhao", OleDbType.SmallInt).Value = (int)other["xhao"];
                command_zu.Parameters.Add("@clbh", OleDbType.Char).Value = clbh;
                command_zu.Parameters.Add("@clmc", OleDbType.Char).Value = (string)other["clmc"];
                command_zu.Parameters.Add("@cldw", OleDbType.Char).Value = (string)other["cldw"];
                command_zu.Parameters.Add("@cljg", OleDbType.Decimal).Value = (decimal)other["cljg"];
                command_zu.Parameters.Add("@clyl", OleDbType.Double).Value = clyl;
                command_zu.Parameters.Add("@hjje", OleDbType.Decimal).Value = hjje;
                command_zu.Parameters.Add("@zmid", OleDbType.Integer).Value = zmid;
                command_zu.Parameters.Add("@ylyz", OleDbType.Double).Value = ylyz;
                command_zu.Parameters.Add("@beiz", OleDbType.Char).Value = (string)other["beiz"];
                command_zu.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes Equip rows as Sbb rows in xhao order.
        /// </summary>
        private void SaveAsGtb_Sbb(BeDoc gtbx, OleDbConnection connection, int gcid)
        {
            string sql_zu = "INSERT INTO Sbb (gcid,xh,clmc,cldw,cljg,clyl,hjje,bz) VALUES (@gcid,@xhao,@clmc,@cldw,@cljg,@clyl,@hjje,@beiz)";
            using (OleDbCommand command_zu = new OleDbCommand(sql_zu, connection))
            {
                using (DataView equipView = new DataView(gtbx.Ds.Tables["Equip"], "", "xhao", DataViewRowState.CurrentRows))
                {
                    foreach (DataRowView equip in equipView)
                    {
                        command_zu.Parameters.Clear();
                        command_zu.Parameters.Add("@gcid", OleDbType.Integer).Value = gcid;
                        // xhao goes back out as xh, sent as SmallInt.
                        command_zu.Parameters.Add("@xhao", OleDbType.SmallInt).Value = (int)equip["xhao"];
                        command_zu.Parameters.Add("@clmc", OleDbType.Char).Value = (string)equip["clmc"];
                        command_zu.Parameters.Add("@cldw", OleDbType.Char).Value = (string)equip["cldw"];
                        command_zu.Parameters.Add("@cljg", OleDbType.Decimal).Value = (decimal)equip["cljg"];
                        command_zu.Parameters.Add("@clyl", OleDbType.Double).Value = (decimal)equip["clyl"];
                        command_zu.Parameters.Add("@hjje", OleDbType.Decimal).Value = (decimal)equip["hjje"];
                        command_zu.Parameters.Add("@beiz", OleDbType.Char).Value = (string)equip["beiz"];
                        command_zu.ExecuteNonQuery();
                    }
                }
            }
        }

        #endregion
    }
}
