/*
 * Manages the document window from creation to closing. The constructor puts the engineering root
 * into the management tree and creates the BeDoc core. Load wires the Enter handling, the grid
 * events, the combo sources and the layout hooks. Shown loads the root engineering and binds
 * labels and grids to foBeDoc.Ds. Closing and Save both rewrite the combined data when the root is
 * loaded on the combine tab, save the BeDoc, ask for a .gtbx name when the manager has none, and
 * then close or save the engineering through foManager. Tab events run analysis, summaries or
 * report rebuilding as pages change, a message filter turns double clicks on the management tree
 * into loads, and a background worker fills the cost module tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;
using TelneLix;

namespace BePro
{
    internal partial class BeDocForm : System.Windows.Forms.Form, System.Windows.Forms.IMessageFilter
    {

        #region 字段

        /// <summary>
        /// 工程文件名，由文件管理器提供。
        /// </summary>
        public string Engineering
        {
            // Reads through to the manager on every call, so it reflects a file name that
            // DetermineEngineeringFileName assigns later.
            get
            {
                return foManager.Engineering;
            }
        }
        /// <summary>
        /// 返回本窗体的工程文件管理器。
        /// </summary>
        public EngineeringManage EngineeringManage
        {
            get
            {
                return foManager;
            }
        }

        /// <summary>
        /// 算法核心
        /// </summary>
        public BeDoc ActiveBeDoc
        {
            get { return foBeDoc; }
        }

        #endregion // 字段

        #region 构造函数

        /// <summary>
        /// Parents the form into the MDI window maximized, shows and selects the given root in
        /// tvwManage, and creates an empty BeDoc; engineering data is loaded later, in
        /// BeDocForm_Shown.
        /// </summary>
        public BeDocForm(MainForm parent, EngineeringManage manager, EngineeringNode root)
        {
            InitializeComponent();
            this.MdiParent = parent;
            WindowState = System.Windows.Forms.FormWindowState.Maximized;
            foManager = manager;
            foEngineeringRoot = root;

            // The root is added to tvwManage before it is expanded and selected, so these calls
            // act on a node that the tree shows.
            tvwManage.Nodes.Add(foEngineeringRoot);
            SetEngineeringImag(foEngineeringRoot);
            foEngineeringRoot.ExpandAll();
            tvwManage.SelectedNode = foEngineeringRoot;
            // Every data binding made in BeDocForm_Shown points at this object's Ds, so replacing
            // foBeDoc afterwards would leave those bindings on the old instance.
            foBeDoc = new BeDoc();

            // 需要移动的Page
            foMovedPages = new System.Windows.Forms.TabPage[]
                {
                    tabBeDoc.TabPages["tbpCollect"],
                    tabBeDoc.TabPages["tbpCombine"],
                    tabBeDoc.TabPages["tbpProject"]
                };
            // TabPages lookups by key return null for a missing page, so these names must match
            // the page names of the tab control.
            foCombinePage = tabBeDoc.TabPages["tbpCombine"];
        }

        #endregion

        #region BeDocForm_Load，窗体加载事项

        /// <summary>
        /// Runs once before Shown. It stores the parent's DogLegal() result in foDogLegal and fills
        /// the combos, grids and trees whose content does not depend on the loaded engineering.
        /// </summary>
        private void BeDocForm_Load(object sender, EventArgs e)
        {
            foDogLegal = ((MainForm)this.MdiParent).DogLegal();

            // Each of these info-page inputs shares EnterSendTab, so a new input gets the same
            // Enter handling only if it is added to this list.
            txtGcmc.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            txtBdbh.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            cmbDedh.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            cmbWjlb.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            cmbZybh.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            chkZrdw.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            chkZhfy.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            rdbIsss.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            rdbIsls.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            rdbIstd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            rdbIsjy.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            cmbZbmc.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            txtJzmj.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            cmbZbdw.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            nudHlws.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            txtJsdw.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            txtSgqy.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            txtBzdw.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            txtBzje.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            txtShdw.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            txtShje.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            txtSddw.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            txtSdje.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            txtGcxz.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            txtZjly.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            txtGlms.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);
            txtBeiz.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EnterSendTab);

            InitializeEmbeddedListView();

            // 初始化定额表
            cmbDedh.DataSource = TelneLix.QuotaLib.QuotaTable(new byte[] { 1, 2, 3, 4, 5 });
            // The combo shows column demc and reports column dedh as its SelectedValue.
            cmbDedh.ValueMember = "dedh";
            cmbDedh.DisplayMember = "demc";
            // With no quota book allowed (no dongle) the table is empty and nothing is selected.
            if (cmbDedh.Items.Count > 0) cmbDedh.SelectedIndex = 0;

            // cmbBcphs starts hidden and sits in dgvDetail's control collection, so its location
            // is measured relative to the grid; DropDownList allows only the listed values.
            InitializeSepQutGrid();
            cmbBcphs = new ComboBox();
            cmbBcphs.Visible = false;
            cmbBcphs.DropDownStyle = ComboBoxStyle.DropDownList;
            dgvDetail.Controls.Add(cmbBcphs);

            // 初始化增加表
            cmbZmlb.Items.Clear();
            foreach (DataRow row in TelneLix.QuotaLib.ZmlbEnumTable.Rows)
            {
                cmbZmlb.Items.Add(row["describe"]);
            }
            // Setting SelectedIndex to 0 throws if ZmlbEnumTable has no rows, so that table must
            // hold at least one entry.
            cmbZmlb.SelectedIndex = 0;

            #region 初始化工料表
            txtSepQutBeiz.TextChanged += new System.EventHandler(SepQutBeizChanged);
            #endregion

            #region 初始化其他表

            // GetCellText and SetCellText are attached as a pair, so the grid's cell text is both
            // supplied by and written back through the CmbOthGrid handlers.
            grdCmbOth.GetCellText += new FlexCell.Grid.GetCellTextEventHandler(CmbOthGrid_GetCellText);
            grdCmbOth.SetCellText += new FlexCell.Grid.SetCellTextEventHandler(CmbOthGrid_SetCellText);
            grdCmbOth.RowColChange += new FlexCell.Grid.RowColChangeEventHandler(CmbOthGrid_RowColChange);
            grdCmbOth.CellChange += new FlexCell.Grid.CellChangeEventHandler(CmbOthGrid_CellChange);
            grdCmbOth.SelChange += new FlexCell.Grid.SelChangeEventHandler(CmbOthGrid_SelChange);
            grdCmbOth.KeyDown += new FlexCell.Grid.KeyDownEventHandler(CmbOthGrid_KeyDown);
            grdCmbOth.MouseUp += new FlexCell.Grid.MouseUpEventHandler(CmbOthGrid_MouseUp);
            grdCmbOth.MouseClick += new MouseEventHandler(CmbOthGrid_MouseClick);
            #endregion

            #region 初始化材价表
            // The quarter dictionary is refreshed from Global.PriceDirection before QuarterArray
            // is read, so cmbPrice lists the quarters found there now; Shown later selects the
            // last one.
            TelneLix.PriceLib.RefreshQuarterDictionary(Global.PriceDirection);
            cmbPrice.Items.AddRange(TelneLix.PriceLib.QuarterArray());
            #endregion

            // The order matters. Node 0 receives the catalogue from the background worker, and
            // node 1 is reached as Nodes[0].NextNode when tabBeDoc_Selected refills it with the
            // other Dwgc nodes.
            tvwCostModule.Nodes.Add(new TreeNode("取费模板"));
            tvwCostModule.Nodes.Add(new TreeNode("拷贝单位工程取费表"));

            #region 初始化汇总用DatagridView
            // A hidden button hosted inside dgvCollect, with its Click routed to
            // btnCollectGrid_Click.
            btnCollectGrid = new Button();
            btnCollectGrid.Visible = false;
            this.dgvCollect.Controls.Add(btnCollectGrid);
            this.btnCollectGrid.Click += new EventHandler(btnCollectGrid_Click);
            #endregion // 初始化汇总用DatagridView

            // Progress that the BeDoc core reports during long operations is passed to
            // foBeDoc_ProgressBarEvent.
            foBeDoc.ProgressBarEvent += new BeDoc.ProgressBarEventHandler(this.foBeDoc_ProgressBarEvent);

            // 给布局库准备参数
            TelneLix.LayoutLib.SetLayout(this);

            // 为设置布局事件
            this.splitContainer1.SplitterMoved += new SplitterEventHandler(SplitContainer_SplitterMoved);
            // These handlers are attached after SetLayout, so any splitter moves or column width
            // changes made while SetLayout runs do not reach them.
            this.splitContainer2.SplitterMoved += new SplitterEventHandler(SplitContainer_SplitterMoved);
            this.splitContainer4.SplitterMoved += new SplitterEventHandler(SplitContainer_SplitterMoved);
            this.dgvDetail.ColumnWidthChanged += new DataGridViewColumnEventHandler(dgvDetail_ColumnWidthChanged);
            this.dgvCollect.ColumnWidthChanged += new DataGridViewColumnEventHandler(dgvCollect_ColumnWidthChanged);
        }

        #endregion

        /// <summary>
        /// Runs after the form is first shown. It loads the root engineering, binds the info and
        /// cost labels and both grids to foBeDoc, opens a new root for renaming or focuses the
        /// tree, starts the cost catalogue worker if it is idle, and selects the newest price
        /// quarter.
        /// </summary>
        private void BeDocForm_Shown(object sender, EventArgs e)
        {
            // 获得父窗口
            MainForm mForm = (MainForm)this.MdiParent;
            // The status label belongs to the MDI parent, so this hint replaces whatever another
            // child window wrote there.
            mForm.slbGeneralNote.Text = "工程信息：双击项目管理树的节点，可打开节点代表的工程。";

            // 加载工程保存文件名和项目选择菜单
            // (before the bindings below: Mono does not refresh a binding made while Info has no row)
            LoadEngineering(foEngineeringRoot, true);

            // 绑定工程信息
            lblGxrq.DataBindings.Add("Text", foBeDoc.Ds, "info.gxrq");
            // With DataSourceUpdateMode.Never the binding only formats values for display: typing
            // in txtBzje does not write back to info.bzje through it. The pattern #,##0.00 shows
            // 12345.6 as 12,345.60.
            txtBzje.DataBindings.Add("Text", foBeDoc.Ds, "info.bzje", true, 
                DataSourceUpdateMode.Never, null, "#,##0.00");
            // The same pattern followed by 元 shows 1234.5 as 1,234.50元.
            infA.DataBindings.Add("Text", foBeDoc.Ds, "info.a", true,
                DataSourceUpdateMode.Never, null, "#,##0.00元");
            infCc.DataBindings.Add("Text", foBeDoc.Ds, "info.cc", true,
                DataSourceUpdateMode.Never, null, "#,##0.00元");
            infQtf.DataBindings.Add("Text", foBeDoc.Ds, "info.qtf", true,
                DataSourceUpdateMode.Never, null, "#,##0.00元");
            infGlf.DataBindings.Add("Text", foBeDoc.Ds, "info.glf", true,
                DataSourceUpdateMode.Never, null, "#,##0.00元");
            infLr.DataBindings.Add("Text", foBeDoc.Ds, "info.lr", true,
                DataSourceUpdateMode.Never, null, "#,##0.00元");
            infCsf.DataBindings.Add("Text", foBeDoc.Ds, "info.csf", true,
                DataSourceUpdateMode.Never, null, "#,##0.00元");
            infAqcs.DataBindings.Add("Text", foBeDoc.Ds, "info.aqcs", true,
                DataSourceUpdateMode.Never, null, "#,##0.00元");
            infGf.DataBindings.Add("Text", foBeDoc.Ds, "info.gf", true,
                DataSourceUpdateMode.Never, null, "#,##0.00元");
            infSj.DataBindings.Add("Text", foBeDoc.Ds, "info.sj", true,
                DataSourceUpdateMode.Never, null, "#,##0.00元");
            infZzj.DataBindings.Add("Text", foBeDoc.Ds, "info.zzj", true,
                DataSourceUpdateMode.Never, null, "#,##0.00元");
            // These are bound without a format string, so each value is shown in its default text
            // form.
            infA123.DataBindings.Add("Text", foBeDoc.Ds, "info.a123");
            infJjzb.DataBindings.Add("Text", foBeDoc.Ds, "info.jjzb");
            infZzjd.DataBindings.Add("Text", foBeDoc.Ds, "info.zzjd");

            // 绑定造价文件信息
            lblA.DataBindings.Add("Text", foBeDoc.Ds, "info.a", true,
                DataSourceUpdateMode.Never, null, "#,##0.00元");
            lblA1.DataBindings.Add("Text", foBeDoc.Ds, "info.a1", true,
                DataSourceUpdateMode.Never, null, "#,##0.00元");
            lblA2.DataBindings.Add("Text", foBeDoc.Ds, "info.a2", true,
                DataSourceUpdateMode.Never, null, "#,##0.00元");
            lblA3.DataBindings.Add("Text", foBeDoc.Ds, "info.a3", true,
                DataSourceUpdateMode.Never, null, "#,##0.00元");
            // lblGczj shows the same info.zzj column that infZzj shows on the info page.
            lblGczj.DataBindings.Add("Text", foBeDoc.Ds, "info.zzj", true,
                DataSourceUpdateMode.Never, null, "#,##0.00元");
            lblJjzb.DataBindings.Add("Text", foBeDoc.Ds, "info.jjzb");

            // 绑定工程明细标准表
            dgvDetail.AutoGenerateColumns = false;
            // Because AutoGenerateColumns is off, only the existing columns appear, each mapped to
            // a table field by the DataPropertyName assignments below; VirtualMode affects only
            // unbound columns.
            dgvDetail.VirtualMode = true;
            dgvDetail.DataSource = foBeDoc.DetailResolveTable;
            dgvDetail.Columns["dr_clbh"].DataPropertyName = "clbh";
            dgvDetail.Columns["dr_clmc"].DataPropertyName = "clmc";
            dgvDetail.Columns["dr_cldw"].DataPropertyName = "cldw";
            dgvDetail.Columns["dr_cljg"].DataPropertyName = "cljg";
            dgvDetail.Columns["dr_yssj"].DataPropertyName = "yssj";
            dgvDetail.Columns["dr_jsjs"].DataPropertyName = "jsjs";
            dgvDetail.Columns["dr_clyl"].DataPropertyName = "clyl";
            dgvDetail.Columns["dr_isrs"].DataPropertyName = "isrs";
            dgvDetail.Columns["dr_iszc"].DataPropertyName = "iszc";
            // dr_jsjs is a combo column that stores the jsjs field of TzxmJsjsEnum and displays
            // Describe, so every jsjs value in DetailResolveTable needs a matching row or the grid
            // raises DataError.
            DataGridViewComboBoxColumn colJsjs = (DataGridViewComboBoxColumn)dgvDetail.Columns["dr_jsjs"];
            colJsjs.DataSource = foBeDoc.TzxmJsjsEnum;
            colJsjs.ValueMember = "jsjs";
            colJsjs.DisplayMember = "Describe";
            // dgvCollect attaches the same shared handler further down.
            dgvDetail.CellValueChanged += Common.ComboColumn_CellValueChanged;

            tvwCombine.ExpandAll();

            // 绑定单位工程造价表
            lblCaicaTotal.DataBindings.Add("Text", foBeDoc.Ds, "info.cc", true,
                System.Windows.Forms.DataSourceUpdateMode.Never, null, "#,##0.00元");
            lblOtherTotal.DataBindings.Add("Text", foBeDoc.Ds, "info.qtf", true,
                System.Windows.Forms.DataSourceUpdateMode.Never, null, "#,##0.00元");
            lblEquipTotal.DataBindings.Add("Text", foBeDoc.Ds, "info.sbf", true,
                System.Windows.Forms.DataSourceUpdateMode.Never, null, "#,##0.00元");

            this.dgvCollect.AutoGenerateColumns = false;
            this.dgvCollect.VirtualMode = true;
            // Unlike dgvDetail, these column names equal their data field names.
            this.dgvCollect.Columns["xsxh"].DataPropertyName = "xsxh";
            this.dgvCollect.Columns["fymc"].DataPropertyName = "fymc";
            this.dgvCollect.Columns["jsgs"].DataPropertyName = "jsgs";
            this.dgvCollect.Columns["rate"].DataPropertyName = "rate";
            this.dgvCollect.Columns["fees"].DataPropertyName = "fees";
            this.dgvCollect.Columns["code"].DataPropertyName = "code";
            this.dgvCollect.Columns["beiz"].DataPropertyName = "beiz";
            this.dgvCollect.Columns["isdy"].DataPropertyName = "isdy";

            this.dgvCollect.DataSource = foBeDoc.GetCollectView("");

            // Like dr_jsjs, the code column stores Code and displays Describe from
            // CollectCodeEnum, so each code in the collect view needs a matching entry.
            DataGridViewComboBoxColumn colCode = (DataGridViewComboBoxColumn)dgvCollect.Columns["code"];
            colCode.DataSource = foBeDoc.CollectCodeEnum;
            colCode.ValueMember = "Code";
            colCode.DisplayMember = "Describe";
            dgvCollect.CellValueChanged += Common.ComboColumn_CellValueChanged;

            // -----------------------------------------------

            if (foManager.Engineering == "" && foEngineeringRoot.Nodes.Count == 0)
            {
                // 筹备新工程，则开启文字编辑
                tvwManage.LabelEdit = true;
                // A blank manager file name together with a root that has no children marks a new
                // engineering, so the root label is opened for typing.
                // DetermineEngineeringFileName later proposes this text as the file name.
                foEngineeringRoot.BeginEdit();
            }
            else
            {
                // Otherwise an existing engineering was opened, and focus goes to the management
                // tree, where a double click loads a node.
                tvwManage.Focus();
            }
            // ---------------------------------------------------
            if (!AsyncCostModule.IsBusy) AsyncCostModule.RunWorkerAsync();

            // 默认选择最新一期材价
            cmbPrice.SelectedIndex = cmbPrice.Items.Count - 1;
        }

        #region BeDocForm_FormClosing，窗体关闭，保存文档

        /// <summary>
        /// Removes the message filter first so that double clicks no longer reach this closing
        /// form. It finishes the combine page for a loaded root, saves or offers to save changes,
        /// asks for a file name if none exists, and always ends with CloseEngineering.
        /// </summary>
        private void BeDocForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            System.Windows.Forms.Application.RemoveMessageFilter(this);

            // Reads foLoadingNode.Type and SelectedTab.Name directly, so both must be non-null
            // when the form closes.
            if (foLoadingNode.Type == EngineeringType.Root && tabBeDoc.SelectedTab.Name == "tbpCombine")
            {
                // 先触发CellChanged事件，再强制保存当前页面
                tvwCombine.Focus();
                // The manager supplies the list of Dwgc files, which is passed whole to
                // WholeCombineReWrite.
                List<string> pDwgcList = foManager.DwgcFileList();
                foBeDoc.WholeCombineReWrite(pDwgcList);
                // Once rewritten, the Combine table is emptied, and the parent's progress bar and
                // label are hidden.
                foBeDoc.Ds.Tables["Combine"].Clear();

                // 清空父窗口项目联合进度条
                MainForm pOwnForm = this.MdiParent as MainForm;
                pOwnForm.tsbProgressBar.Visible = false;
                pOwnForm.tsbProgressLabel.Visible = false;
            }
            // 询问是否保存
            if (foBeDoc.HasChanges())
            {
                // The user is asked only for a Dwgc document that already has a file name. In
                // every other case changes are saved without a prompt, including a new engineering
                // whose name is still blank.
                if (foBeDoc.Dwgc && foManager.Engineering != "")
                {
                    if (System.Windows.Forms.MessageBox.Show("工程「" + foBeDoc.Gcmc + "」已修改，是否保存？", "保存",
                        System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                    {
                        foBeDoc.Save();
                    }
                }
                else
                {
                    foBeDoc.Save();
                }
            }

            // 如果本窗口是以创建项目方式启动的，则进行项目文件保存
            if (foManager.Engineering == "")
            {
                // If the dialog is cancelled, Engineering stays blank and CloseEngineering still
                // runs.
                DetermineEngineeringFileName();
            }
            foManager.CloseEngineering();
        }

        #endregion

        /// <summary>
        /// Does the same combine rewrite as closing but keeps the Combine table and refocuses
        /// grdCmbOth to run cell checks. It then saves the document, asks for a name if needed,
        /// saves the engineering and refreshes the caption.
        /// </summary>
        public void Save()
        {
            // 保存前先将当前编辑工程重新汇总，让写入文档的汇总数据总保持最新
            if (foLoadingNode.Type == EngineeringType.Root && tabBeDoc.SelectedTab.Name == "tbpCombine")
            {
                // 先触发CellChanged事件，再强制保存当前页面
                tvwCombine.Focus();
                List<string> pDwgcList = foManager.DwgcFileList();
                foBeDoc.WholeCombineReWrite(pDwgcList);
                grdCmbOth.Focus();          // 强制执行单元检验
            }

            foBeDoc.Save();
            if (foManager.Engineering == "")
            {
                DetermineEngineeringFileName();
            }
            // SaveEngineering comes after DetermineEngineeringFileName, so a newly chosen name is
            // in place before the manager writes.
            foManager.SaveEngineering();
            // The caption is refreshed because the file name may have changed.
            SetThisFormText();
        }

        #region DetermineEngineeringFileName确定工程文件名

        /// <summary>
        /// Shows a save dialog until the user chooses a name with no existing file or cancels. On
        /// success the full path goes to foManager.Engineering and its folder is remembered as the
        /// next open path.
        /// </summary>
        private void DetermineEngineeringFileName()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.InitialDirectory = Global.ReadOpenPath();
            dialog.Filter = "好帮手套价文档 (*.gtbx)|*.gtbx|All files (*.*)|*.*";
            dialog.FilterIndex = 1;
            dialog.Title = "新建套价项目";
            // The prompt is turned off because the loop below rejects any existing file itself
            // instead of offering to replace it.
            dialog.OverwritePrompt = false;

            // 当foManager.Engineering == ""的时候，说明工程文件以默认方式（新建工程，或初始化打开都属于这种情况）打开。
            System.IO.DirectoryInfo pInfo = new System.IO.DirectoryInfo(foManager.DeCompressDirection);
            // A decompress folder directly under Global.TempDirection marks a new engineering, so
            // the root's text is proposed as the name: a root named Project1 gives Project1.gtbx.
            if (pInfo.Parent.FullName == Global.TempDirection)
            {
                dialog.FileName = foEngineeringRoot.Text + ".gtbx";
            }
            else
            {
                // For example, a decompress folder named Tdemo.gtbx proposes demo.gtbx.
                dialog.FileName = pInfo.Name.Substring(1);      // 在这里必须把那个T去掉
            }

            FileInfo pfInfo;
            while (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // .gtbx is appended unless the name already ends in it, and the test is case
                // sensitive: abc gives abc.gtbx, abc.gtbx stays as it is, and abc.GTBX gives
                // abc.GTBX.gtbx.
                pfInfo = new System.IO.FileInfo(dialog.FileName + (System.IO.Path.GetExtension(dialog.FileName) != ".gtbx" ? ".gtbx" : ""));
                if (pfInfo.Exists)
                {
                    string pMsg = string.Format("项目“{0}”已存在，请重新命名。", pfInfo.Name.Replace(".gtbx", ""));
                    System.Windows.Forms.MessageBox.Show(pMsg, "提示",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    // Clearing FileName reopens the dialog with an empty name for the next try;
                    // cancelling it leaves Engineering unchanged.
                    dialog.FileName = "";
                    continue;
                }
                foManager.Engineering = pfInfo.FullName;
                Global.SaveOpenPath(pfInfo.DirectoryName);
                break;
            }
        }

        #endregion

        /// <summary>
        /// Intercepts Enter. It follows ActiveControl down to the innermost focused control, and
        /// when that is dgvDetail or its text editing control, DetailNavigation moves the cell.
        /// Every other key, and any Enter that navigation does not use, goes to the base handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
        {
            bool pResult = false;
            if (keyData == Keys.Return)
            {
                Control pContainerControl = ActiveControl;
                // The walk descends only while the control's direct base type is ContainerControl:
                // Form, UserControl and SplitContainer qualify, but a class derived from
                // UserControl stops it. A container with no active control swallows Enter by
                // returning true.
                while (pContainerControl.GetType().BaseType == typeof(ContainerControl))
                {
                    pContainerControl = ((ContainerControl)pContainerControl).ActiveControl;
                    if (pContainerControl == null) return true;
                }
                // Controls are matched by type name, so Enter in a combo editing control of
                // dgvDetail reaches neither branch and falls through to the base handling.
                if (pContainerControl.GetType().Name.Equals("DataGridViewTextBoxEditingControl"))
                {
                    DataGridView dgv = ((DataGridViewTextBoxEditingControl)pContainerControl).EditingControlDataGridView;
                    if (dgv.Equals(dgvDetail))
                    {
                        pResult = DetailNavigation();
                    }
                }
                else if (pContainerControl.GetType().Name.Equals("DataGridView"))
                {
                    DataGridView dgv = (DataGridView)pContainerControl;
                    if (dgv.Equals(dgvDetail))
                    {
                        pResult = DetailNavigation();
                    }
                }
            }

            if (!pResult)
            {
                // When navigation did not handle the key, the base result is returned.
                pResult = base.ProcessCmdKey(ref msg, keyData);
            }

            return pResult;
        }

        #region IMessageFilter 成员
        /// <summary>
        /// 消息过滤器
        /// </summary>
        public bool PreFilterMessage(ref System.Windows.Forms.Message m)
        {
            // The filter sees messages for the whole application thread, not only this form. A
            // double click on tvwManage loads the node that the first click selected and consumes
            // the message, so the tree's own double-click expand or collapse does not run.
            if (m.Msg == 0x0203)  // WM_LBUTTONDBLCLK
            {
                if (m.HWnd.Equals(tvwManage.Handle))
                {
                    // The cast assumes every node in tvwManage is an EngineeringNode and that a
                    // node is selected.
                    EngineeringNode pEngNode = (EngineeringNode)tvwManage.SelectedNode;
                    LoadEngineering(pEngNode, true);
                    // The toolbar's load button is disabled once the node has been loaded this
                    // way.
                    tsbManageLoad.Enabled = false;
                    return true;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// DetailNavigation
        /// </summary>
        private bool DetailNavigation()
        {
            // Moves Enter along the row from dr_clbh to dr_clmc, dr_cldw, dr_cljg and then
            // dr_clyl, committing the edit before each move. Any other column, or no current row,
            // returns false so the key gets default handling.
            bool pResult = false;
            if (dgvDetail.CurrentRow != null)
            {
                string pColumnName = dgvDetail.CurrentCell.OwningColumn.Name;
                if (pColumnName == "dr_clbh")
                {
                    dgvDetail.EndEdit();
                    dgvDetail.CurrentCell = dgvDetail["dr_clmc", dgvDetail.CurrentRow.Index];
                    pResult = true;
                }
                else if (pColumnName == "dr_clmc")
                {
                    dgvDetail.EndEdit();
                    dgvDetail.CurrentCell = dgvDetail["dr_cldw", dgvDetail.CurrentRow.Index];
                    pResult = true;
                }
                else if (pColumnName == "dr_cldw")
                {
                    dgvDetail.EndEdit();
                    dgvDetail.CurrentCell = dgvDetail["dr_cljg", dgvDetail.CurrentRow.Index];
                    pResult = true;
                }
                else if (pColumnName == "dr_cljg")
                {
                    dgvDetail.EndEdit();
                    dgvDetail.CurrentCell = dgvDetail["dr_clyl", dgvDetail.CurrentRow.Index];
                    pResult = true;
                }
            }
            return pResult;
        }

        /// <summary>
        /// DetailResolveNavigation
        /// </summary>
        private bool DetailResolveNavigation()
        {
            // Jumps from dr_clbh straight to dr_clyl in the same row and repaints that row; it
            // needs a current cell and a current row.
            bool pResult = false;
            if (dgvDetail.CurrentCell.ColumnIndex == dgvDetail.Columns["dr_clbh"].Index)
            {
                dgvDetail.EndEdit();
                dgvDetail.CurrentCell = dgvDetail["dr_clyl", dgvDetail.CurrentRow.Index];
                dgvDetail.InvalidateRow(dgvDetail.CurrentRow.Index);
                pResult = true;
            }
            return pResult;
        }

        #region Tabbed Event

        /// <summary>
        /// Handles the page being left. Leaving the project page runs any pending analysis and
        /// collects changed totals. Leaving the combine page detaches AfterSelect and then either
        /// collects a Dwgc or rewrites the whole combination for the root. Leaving the report page
        /// clears ReportDs.
        /// </summary>
        private void tabBeDoc_Deselected(object sender, TabControlEventArgs e)
        {
            if (e.TabPage == tabBeDoc.TabPages["tbpProject"])
            {
                // NeedAnalyse guards Analyse, so leaving the page with nothing pending skips it,
                // and SummaryCollect runs only when the document reports changes.
                if (foBeDoc.NeedAnalyse) foBeDoc.Analyse();
                if (foBeDoc.HasChanges())
                {
                    foBeDoc.SummaryCollect();
                }
            }
            else if (e.TabPage == tabBeDoc.TabPages["tbpCombine"])
            {
                // The handler is attached again in tabBeDoc_SelectedIndexChanged, so tree
                // selection reacts only while the combine page is shown; removing a handler that
                // is not attached has no effect.
                tvwCombine.AfterSelect -= new TreeViewEventHandler(tvwCombine_AfterSelect);

                // 如果加载的是单位工程，则联合后直接进行单位工程汇总，项目文件不用管这些
                if (foLoadingNode.Type == EngineeringType.Dwgc)
                {
                    if (foBeDoc.HasChanges())
                    {
                        foBeDoc.SummaryCollect();
                    }
                }
                else if (foLoadingNode.Type == EngineeringType.Root)
                {
                    WholeCombineReWrite();
                    return;
                }
            }
            else if (e.TabPage == tabBeDoc.TabPages["tbpReport"])
            {
                ReportDs.Clear();
            }
        }

        /// <summary>
        /// Prepares the page being entered. The combine page merges all combinations for a root,
        /// the collect page rebuilds the list of units it can copy from, and the report page
        /// rebuilds the report tree.
        /// </summary>
        private void tabBeDoc_Selected(object sender, TabControlEventArgs e)
        {
            if (e.TabPage == tabBeDoc.TabPages["tbpCombine"])
            {
                if (foLoadingNode.Type == EngineeringType.Root)
                {
                    MergeMultiCombine();
                }
                // The combine toolbar is enabled for any loaded node except the root.
                tlsCombine.Enabled = (foLoadingNode.Type == EngineeringType.Root ? false : true);
            }
            else if (e.TabPage == tabBeDoc.TabPages["tbpCollect"])
            {
                // NextNode of node 0 is the copy node added in Load. Its children are rebuilt each
                // time from a fresh engineering tree, leave out the loaded node's own Gcid, and
                // end with an extra 其它项目... entry.
                TreeNode dwgcNode = tvwCostModule.Nodes[0].NextNode;
                dwgcNode.Nodes.Clear();
                RecursiveDwgc(foManager.CreateEngineeringTree().Nodes, dwgcNode, foLoadingNode.Gcid);
                dwgcNode.Nodes.Add(new TreeNode("其它项目..."));
            }
            else if (e.TabPage == tabBeDoc.TabPages["tbpReport"])
            {
                // The handlers stay detached while BuildReportTree fills and checks nodes, so
                // those changes do not trigger report display; they are attached again afterwards.
                tvwReport.AfterSelect -= new TreeViewEventHandler(tvwReport_AfterSelect);
                tvwReport.AfterCheck -= new TreeViewEventHandler(tvwReport_AfterCheck);
                BuildReportTree();
                tvwReport.AfterSelect += new TreeViewEventHandler(tvwReport_AfterSelect);
                tvwReport.AfterCheck += new TreeViewEventHandler(tvwReport_AfterCheck);

                if (tvwReport.SelectedNode != null)
                {
                    // If the rebuilt tree keeps a selected node, its report is shown at once; the
                    // as cast yields null for a node that is not a ReportNode.
                    ShowReport(tvwReport.SelectedNode as ReportNode, true);
                }
            }
        }

        /// <summary>
        /// Walks the engineering tree depth first and adds every Dwgc node whose Gcid differs from
        /// nowGcid under dwgcNode. Other node types are only searched, and the children of a Dwgc
        /// node are never searched.
        /// </summary>
        private void RecursiveDwgc(TreeNodeCollection engineeringNodes, TreeNode dwgcNode, string nowGcid)
        {
            foreach (EngineeringNode node in engineeringNodes)
            {
                if (node.Type == EngineeringType.Dwgc)
                {
                    if (node.Gcid != nowGcid)
                        dwgcNode.Nodes.Add(node);
                }
                else
                {
                    RecursiveDwgc(node.Nodes, dwgcNode, nowGcid);
                }
            }
        }

        /// <summary>
        /// Sets the status hint and the focus for the page just selected. Pages not listed in the
        /// switch keep the current hint.
        /// </summary>
        private void tabBeDoc_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabBeDoc.SelectedTab != null)
            {
                MainForm pForm = (MainForm)this.MdiParent;
                switch (tabBeDoc.SelectedTab.Name)
                {
                    case "tbpInfo":
                        pForm.slbGeneralNote.Text = "工程信息：双击项目管理树的节点，可打开节点代表的工程。";
                        tvwManage.Focus();
                        break;
                    case "tbpProject":
                        if (grdSepQut.Rows > 1)
                        {
                            // With data rows present but header row 0 active, selection moves to
                            // the cell at row 1, column 3.
                            if (grdSepQut.ActiveCell.Row == 0)
                                grdSepQut.Range(1, 3, 1, 3).SelectCells();
                        }
                        else
                        {
                            // A grid holding only its header row (Rows ≤ 1) is treated as empty.
                            SepQutTableIsEmpty();
                        }
                        grdSepQut.Focus();
                        break;
                    case "tbpCombine":
                        tvwCombine.AfterSelect += new TreeViewEventHandler(tvwCombine_AfterSelect);
                        // Calling the handler once by hand shows the current node's data;
                        // SelectedNode may be null here.
                        tvwCombine_AfterSelect(tvwCombine, new TreeViewEventArgs(tvwCombine.SelectedNode));
                        grdCmbOth.Focus();      // 解决报表等页面上的保存功能不正常的问题
                        break;
                    case "tbpCollect":
                        pForm.slbGeneralNote.Text = "工程造价：选择取费程序并进行必要调整。";
                        dgvCollect.Focus();
                        break;
                    case "tbpReport":
                        pForm.slbGeneralNote.Text = "报表输出：打印报表或以电子表格方式输出。";
                        tvwReport.Focus();
                        break;
                }
            }
        }

        /// <summary>
        /// 当没有工料费用输入的时候，会调用该方法进行工具栏按钮的设置和清除界面信息行为
        /// </summary>
        private void SepQutTableIsEmpty()
        {
            // Each row-editing button is disabled because there is no row to act on.
            tsbAddQuota.Enabled = false;
            tsbSqDelete.Enabled = false;
            tsbSqRowUp.Enabled = false;
            tsbSqRowDn.Enabled = false;
            tsbSetAdjust.Enabled = false;
            tsbSaveAsUserQuota.Enabled = false;
            tsbQuotaCopy.Enabled = false;
            tsbFontColor.Enabled = false;
            tsbFindQuotaInTree.Enabled = false;

            // tpgDetail is taken out of tbcDetail while the table has no rows.
            if (tbcDetail.TabPages.Contains(tpgDetail))
            {
                tbcDetail.TabPages.Remove(tpgDetail);
            }

            MainForm pForm = (MainForm)this.MdiParent;
            pForm.slbGeneralNote.Text = "";

            SetDetailTool(null, null);
        }

        #endregion

        /// <summary>
        /// When this MDI child becomes active again on the info page, focus goes back to tvwManage.
        /// </summary>
        private void BeDocForm_Activated(object sender, EventArgs e)
        {
            if (tabBeDoc.SelectedTab != null && tabBeDoc.SelectedTab.Name == "tbpInfo")
            {
                tvwManage.Focus();
            }
        }

        #region BackGroundWorker事件

        /// <summary>
        /// Runs on a worker thread and only builds the catalogue TreeNode; no control is touched
        /// here.
        /// </summary>
        private void AsyncCostModule_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = TelneLix.CostModule.CatalogueTree();
        }

        private void AsyncCostModule_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork. The children of the returned catalogue node are
            // moved under node 0, which is then expanded.
            TreeNode nodeFyList = this.tvwCostModule.Nodes[0];
            foreach (TreeNode childNode in (e.Result as TreeNode).Nodes)
            {
                nodeFyList.Nodes.Add(childNode);
            }
            nodeFyList.Expand();
        }

        #endregion // End BackGroundWorker事件

    }
}
