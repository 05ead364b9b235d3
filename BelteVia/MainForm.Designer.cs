namespace BelteVia
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MenuStrip MainMenu;
        private System.Windows.Forms.ToolStripMenuItem mnuFile;
        private System.Windows.Forms.ToolStripMenuItem mnuFile_New;
        private System.Windows.Forms.ToolStripMenuItem mnuFile_Open;
        private System.Windows.Forms.ToolStripMenuItem mnuFile_Save;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem mnuFile_Exit;
        private System.Windows.Forms.ToolStripMenuItem mnuTool;
        private System.Windows.Forms.ToolStripMenuItem mnuTool_EpImport;
        private System.Windows.Forms.ToolStripMenuItem mnuTool_ExportLntb;
        private System.Windows.Forms.ToolStripMenuItem mnuTool_ExportLnzb;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem mnuTool_ImportBePro;
        private System.Windows.Forms.ToolStripMenuItem mnuTool_ImportLe2008;
        private System.Windows.Forms.ToolStripMenuItem mnuWindow;
        private System.Windows.Forms.ToolStripMenuItem mnuWindow_Cascade;
        private System.Windows.Forms.ToolStripMenuItem mnuWindow_TileHorizontal;
        private System.Windows.Forms.ToolStripMenuItem mnuWindow_TileVertical;
        private System.Windows.Forms.ToolStripMenuItem mnuHelp;
        private System.Windows.Forms.ToolStripMenuItem mnuHelp_About;
        internal System.Windows.Forms.ToolStrip MainTool;
        private System.Windows.Forms.StatusStrip MainStatus;
        internal System.Windows.Forms.ToolStripStatusLabel StatusLabel;
        private AxUMHCONTROLLib.AxUMHControl UmhCtrl;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.MainMenu = new System.Windows.Forms.MenuStrip();
            this.mnuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFile_New = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFile_Open = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFile_Save = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuFile_Exit = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTool = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTool_EpImport = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTool_ExportLntb = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTool_ExportLnzb = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuTool_ImportBePro = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTool_ImportLe2008 = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuWindow_Cascade = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuWindow_TileHorizontal = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuWindow_TileVertical = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuHelp_About = new System.Windows.Forms.ToolStripMenuItem();
            this.MainTool = new System.Windows.Forms.ToolStrip();
            this.tsbProgressLabel = new System.Windows.Forms.ToolStripLabel();
            this.tsbProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.MainStatus = new System.Windows.Forms.StatusStrip();
            this.StatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.UmhCtrl = new AxUMHCONTROLLib.AxUMHControl();
            this.MainMenu.SuspendLayout();
            this.MainTool.SuspendLayout();
            this.MainStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // MainMenu
            // 
            this.MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFile,
            this.mnuTool,
            this.mnuWindow,
            this.mnuHelp});
            this.MainMenu.MdiWindowListItem = this.mnuWindow;
            this.MainMenu.Name = "MainMenu";
            // 
            // mnuFile
            // 
            this.mnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFile_New,
            this.mnuFile_Open,
            this.mnuFile_Save,
            this.toolStripSeparator1,
            this.mnuFile_Exit});
            this.mnuFile.Name = "mnuFile";
            this.mnuFile.Text = "文件(&F)";
            this.mnuFile_New.Name = "mnuFile_New";
            this.mnuFile_New.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N;
            this.mnuFile_New.Text = "新建(&N)";
            this.mnuFile_New.Click += new System.EventHandler(this.mnuFile_New_Click);
            this.mnuFile_Open.Name = "mnuFile_Open";
            this.mnuFile_Open.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O;
            this.mnuFile_Open.Text = "打开(&O)";
            this.mnuFile_Open.Click += new System.EventHandler(this.mnuFile_Open_Click);
            this.mnuFile_Save.Name = "mnuFile_Save";
            this.mnuFile_Save.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S;
            this.mnuFile_Save.Text = "保存(&S)";
            this.mnuFile_Save.Click += new System.EventHandler(this.mnuFile_Save_Click);
            this.mnuFile_Exit.Name = "mnuFile_Exit";
            this.mnuFile_Exit.Text = "退出(&X)";
            this.mnuFile_Exit.Click += new System.EventHandler(this.mnuFile_Exit_Click);
            // 
            // mnuTool
            // 
            this.mnuTool.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuTool_EpImport,
            this.mnuTool_ExportLntb,
            this.mnuTool_ExportLnzb,
            this.toolStripSeparator2,
            this.mnuTool_ImportBePro,
            this.mnuTool_ImportLe2008});
            this.mnuTool.Name = "mnuTool";
            this.mnuTool.Text = "工具(&T)";
            this.mnuTool_EpImport.Name = "mnuTool_EpImport";
            this.mnuTool_EpImport.Text = "数据接口";
            this.mnuTool_EpImport.Click += new System.EventHandler(this.mnuTool_EpImport_Click);
            this.mnuTool_ExportLntb.Name = "mnuTool_ExportLntb";
            this.mnuTool_ExportLntb.Text = "导出临定价表格";
            this.mnuTool_ExportLntb.Click += new System.EventHandler(this.mnuTool_ExportLntb_Click);
            this.mnuTool_ExportLnzb.Name = "mnuTool_ExportLnzb";
            this.mnuTool_ExportLnzb.Text = "导出临定价指标";
            this.mnuTool_ExportLnzb.Click += new System.EventHandler(this.mnuTool_ExportLnzb_Click);
            this.mnuTool_ImportBePro.Name = "mnuTool_ImportBePro";
            this.mnuTool_ImportBePro.Text = "导入企业定额";
            this.mnuTool_ImportBePro.Click += new System.EventHandler(this.mnuTool_ImportBePro_Click);
            this.mnuTool_ImportLe2008.Name = "mnuTool_ImportLe2008";
            this.mnuTool_ImportLe2008.Text = "导入Le2008清单文件";
            this.mnuTool_ImportLe2008.Click += new System.EventHandler(this.mnuTool_ImportLe2008_Click);
            // 
            // mnuWindow
            // 
            this.mnuWindow.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuWindow_Cascade,
            this.mnuWindow_TileHorizontal,
            this.mnuWindow_TileVertical});
            this.mnuWindow.Name = "mnuWindow";
            this.mnuWindow.Text = "窗口(&W)";
            this.mnuWindow_Cascade.Name = "mnuWindow_Cascade";
            this.mnuWindow_Cascade.Text = "层叠排列(&C)";
            this.mnuWindow_Cascade.Click += new System.EventHandler(this.mnuWindow_Cascade_Click);
            this.mnuWindow_TileHorizontal.Name = "mnuWindow_TileHorizontal";
            this.mnuWindow_TileHorizontal.Text = "水平平铺(&H)";
            this.mnuWindow_TileHorizontal.Click += new System.EventHandler(this.mnuWindow_TileHorizontal_Click);
            this.mnuWindow_TileVertical.Name = "mnuWindow_TileVertical";
            this.mnuWindow_TileVertical.Text = "垂直平铺(&V)";
            this.mnuWindow_TileVertical.Click += new System.EventHandler(this.mnuWindow_TileVertical_Click);
            // 
            // mnuHelp
            // 
            this.mnuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuHelp_About});
            this.mnuHelp.Name = "mnuHelp";
            this.mnuHelp.Text = "帮助(&H)";
            this.mnuHelp_About.Name = "mnuHelp_About";
            this.mnuHelp_About.Text = "关于(&A)";
            this.mnuHelp_About.Click += new System.EventHandler(this.mnuHelp_About_Click);
            // 
            // MainTool
            // 
            this.MainTool.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbProgressLabel,
            this.tsbProgressBar});
            this.MainTool.Name = "MainTool";
            this.tsbProgressLabel.Name = "tsbProgressLabel";
            this.tsbProgressLabel.Text = "进度条：";
            this.tsbProgressLabel.Visible = false;
            this.tsbProgressBar.AutoSize = false;
            this.tsbProgressBar.Name = "tsbProgressBar";
            this.tsbProgressBar.Size = new System.Drawing.Size(100, 19);
            this.tsbProgressBar.Visible = false;
            // 
            // MainStatus
            // 
            this.MainStatus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StatusLabel});
            this.MainStatus.Name = "MainStatus";
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Spring = true;
            this.StatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // UmhCtrl
            // 
            this.UmhCtrl.Name = "UmhCtrl";
            this.UmhCtrl.Visible = false;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1264, 729);
            this.Controls.Add(this.MainStatus);
            this.Controls.Add(this.MainTool);
            this.Controls.Add(this.MainMenu);
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.MainMenu;
            this.Name = "MainForm";
            this.Text = "清单好帮手";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.MainMenu.ResumeLayout(false);
            this.MainMenu.PerformLayout();
            this.MainTool.ResumeLayout(false);
            this.MainTool.PerformLayout();
            this.MainStatus.ResumeLayout(false);
            this.MainStatus.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
