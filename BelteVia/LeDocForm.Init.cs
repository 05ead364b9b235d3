using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TelneLix;

namespace BelteVia
{
    partial class LeDocForm
    {
        #region 布局辅助
        /// <summary>
        /// 加入父控件并置于最前，按加入顺序停靠（Fill 的控件最后加入）
        /// </summary>
        private static T Add<T>(Control parent, T control, DockStyle dock, string name) where T : Control
        {
            control.Name = name;
            control.Dock = dock;
            parent.Controls.Add(control);
            // Docking is laid out from the back of the z-order, so each control brought to front
            // takes only the space left by those added before it.
            control.BringToFront();
            return control;
        }

        private SplitContainer Split(Control parent, string name, Orientation orientation, int distance)
        {
            // The 1200×800 size leaves room for splitter distances up to the 760 used later.
            // SplitContainer rejects a distance that does not fit its current size.
            SplitContainer split = new SplitContainer { Orientation = orientation, Size = new Size(1200, 800) };
            // Vertical splits keep the left panel's width when resized. Callers may override this
            // afterwards, as splitContainer5 does.
            split.FixedPanel = orientation == Orientation.Vertical ? FixedPanel.Panel1 : FixedPanel.None;
            Add(parent, split, DockStyle.Fill, name);
            split.SplitterDistance = distance;
            split.SplitterMoved += SplitContainer_SplitterMoved;
            return split;
        }

        private static ToolStrip Tools(Control parent, string name)
        {
            return Add(parent, new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, LayoutStyle = ToolStripLayoutStyle.Flow }, DockStyle.Top, name);
        }

        private static ToolStripButton Tsb(ToolStrip strip, string name, string text, EventHandler click)
        {
            ToolStripButton button = new ToolStripButton(text) { Name = name, DisplayStyle = ToolStripItemDisplayStyle.Text };
            // A null handler gives a button with no click action; menu items are handled through
            // ItemClicked instead.
            if (click != null)
                button.Click += click;
            strip.Items.Add(button);
            return button;
        }

        private static ToolStripMenuItem Cmi(ToolStrip menu, string name, string text)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text) { Name = name };
            menu.Items.Add(item);
            return item;
        }

        private static DataGridView Grid(Control parent, string name)
        {
            DataGridView grid = new DataGridView
            {
                AutoGenerateColumns = false,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                BackgroundColor = SystemColors.Window,
                RowHeadersWidth = 24
            };
            return Add(parent, grid, DockStyle.Fill, name);
        }

        private static T Col<T>(DataGridView grid, T column, string name, string header, string property, int width) where T : DataGridViewColumn
        {
            column.Name = name;
            column.HeaderText = header;
            column.DataPropertyName = property;
            column.Width = width;
            grid.Columns.Add(column);
            return column;
        }

        private static TableLayoutPanel Table(Control parent, string name)
        {
            // Four columns hold two caption/control pairs per row. Field always adds two cells, so
            // pairs stay aligned even with an empty caption.
            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 4, AutoSize = true, Padding = new Padding(8, 4, 8, 4) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 260));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 260));
            return Add(parent, table, DockStyle.Top, name);
        }

        /// <summary>
        /// 信息表中的一栏：标题和控件，回车跳到下一栏
        /// </summary>
        private void Field(TableLayoutPanel table, string caption, Control control)
        {
            table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Right });
            control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            // For a Flow group, this handler goes on the panel, not on the radio buttons inside
            // it.
            control.KeyPress += EnterSendTab;
            table.Controls.Add(control);
        }

        private static FlowLayoutPanel Flow(params Control[] controls)
        {
            FlowLayoutPanel flow = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            foreach (Control control in controls)
            {
                control.Margin = new Padding(0, 3, 8, 0);
                flow.Controls.Add(control);
            }
            return flow;
        }

        private static RadioButton Radio(string name, string text)
        {
            return new RadioButton { Name = name, Text = text, AutoSize = true };
        }

        private static ListView List(Control parent, string name, params ColumnHeader[] columns)
        {
            ListView list = new ListView { View = View.Details, FullRowSelect = true, HideSelection = false };
            list.Columns.AddRange(columns);
            return Add(parent, list, DockStyle.Fill, name);
        }

        private static ColumnHeader Header(string text, int width)
        {
            return new ColumnHeader { Text = text, Width = width };
        }
        #endregion

        /// <summary>
        /// rdbList.Checked is set after its handler is wired, so that handler runs during
        /// construction. rdbQdbj.Checked is set before wiring, so its handler does not.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1200, 800);
            imlManage = new ImageList(components);
            foreach (string key in new string[] { "root", "dxgc", "dwgc", "root_load", "dxgc_load", "dwgc_load" })
            {
                imlManage.Images.Add(key, new Bitmap(16, 16));
            }
            imlCollapseExpand = new ImageList(components);
            for (int i = 0; i < 4; i++)
            {
                imlCollapseExpand.Images.Add(new Bitmap(16, 16));
            }
            Timer = new Timer(components);
            Timer.Tick += Timer_Tick;
            toolTip1 = new ToolTip(components);
            AsyncGuide = new BackgroundWorker();
            AsyncGuide.DoWork += AsyncGuide_DoWork;
            AsyncGuide.RunWorkerCompleted += AsyncGuide_RunWorkerCompleted;
            AsyncPrice = new BackgroundWorker();
            AsyncPrice.DoWork += AsyncPrice_DoWork;
            AsyncPrice.RunWorkerCompleted += AsyncPrice_RunWorkerCompleted;
            AsyncPriceTree = new BackgroundWorker();
            AsyncPriceTree.DoWork += AsyncPriceTree_DoWork;
            AsyncPriceTree.RunWorkerCompleted += AsyncPriceTree_RunWorkerCompleted;
            ReportDs = new ReportDs();

            #region 项目管理
            splitContainer1 = Split(this, "splitContainer1", Orientation.Vertical, 270);
            tlsManage = Tools(splitContainer1.Panel1, "tlsManage");
            tsbManageLoad = Tsb(tlsManage, "tsbManageLoad", "加载", tsbManageLoad_Click);
            tsbManageDxgc = Tsb(tlsManage, "tsbManageDxgc", "单项工程", tsbManageDxgc_Click);
            tsbManageDwgc = Tsb(tlsManage, "tsbManageDwgc", "单位工程", tsbManageDwgc_Click);
            tsbManageDelete = Tsb(tlsManage, "tsbManageDelete", "删除", tsbManageDelete_Click);
            tlsManageAssistant = Tools(splitContainer1.Panel1, "tlsManageAssistant");
            tsbManageCopy = Tsb(tlsManageAssistant, "tsbManageCopy", "复制", tsbManageCopy_Click);
            tsbManageCut = Tsb(tlsManageAssistant, "tsbManageCut", "剪切", tsbManageCut_Click);
            tsbManagePaste = Tsb(tlsManageAssistant, "tsbManagePaste", "粘贴", tsbManagePaste_Click);
            tlsManageAssistant.Items.Add(new ToolStripSeparator());
            tsbManageRecycle = Tsb(tlsManageAssistant, "tsbManageRecycle", "回收", tsbManageRecycle_Click);
            tvwManage = Add(splitContainer1.Panel1, new TreeView { ImageList = imlManage, HideSelection = false }, DockStyle.Fill, "tvwManage");
            tvwManage.AfterLabelEdit += tvwManage_AfterLabelEdit;
            tvwManage.AfterSelect += tvwManage_AfterSelect;
            tvwManage.Enter += tvwManage_Enter;
            tvwManage.Leave += tvwManage_Leave;
            tvwManage.NodeMouseClick += tvwManage_NodeMouseClick;
            cmsManage = new ContextMenuStrip(components);
            cmiManageLoad = Cmi(cmsManage, "cmiManageLoad", "加载");
            cmiManageDxgc = Cmi(cmsManage, "cmiManageDxgc", "单项工程");
            cmiManageDwgc = Cmi(cmsManage, "cmiManageDwgc", "单位工程");
            cmiManageDelete = Cmi(cmsManage, "cmiManageDelete", "删除");
            cmsManage.Items.Add(new ToolStripSeparator());
            cmiManageCopy = Cmi(cmsManage, "cmiManageCopy", "复制");
            cmiManageCut = Cmi(cmsManage, "cmiManageCut", "剪切");
            cmiManagePaste = Cmi(cmsManage, "cmiManagePaste", "粘贴");
            cmsManage.Items.Add(new ToolStripSeparator());
            cmiManagerUp = Cmi(cmsManage, "cmiManagerUp", "上移");
            cmiManagerUp.Click += cmiManagerUp_Click;
            cmiManagerDn = Cmi(cmsManage, "cmiManagerDn", "下移");
            cmiManagerDn.Click += cmiManagerDn_Click;
            cmsManage.Items.Add(new ToolStripSeparator());
            cmiWholeCalc = Cmi(cmsManage, "cmiWholeCalc", "全项计算");
            cmiManageRecycle = Cmi(cmsManage, "cmiManageRecycle", "回收");
            cmsManage.ItemClicked += cmsManage_ItemClicked;

            tabLeDoc = Add(splitContainer1.Panel2, new TabControl(), DockStyle.Fill, "tabLeDoc");
            tbpInfo = new TabPage("工程信息") { Name = "tbpInfo", AutoScroll = true };
            tbpProject = new TabPage("分部分项") { Name = "tbpProject" };
            tbpMeasure = new TabPage("措施项目") { Name = "tbpMeasure" };
            tbpOther = new TabPage("其它项目") { Name = "tbpOther" };
            tbpCombine = new TabPage("工料机汇总") { Name = "tbpCombine" };
            tbpCollect = new TabPage("费用汇总") { Name = "tbpCollect" };
            tbpReport = new TabPage("报表") { Name = "tbpReport" };
            tabLeDoc.TabPages.AddRange(new TabPage[] { tbpInfo, tbpProject, tbpMeasure, tbpOther, tbpCombine, tbpCollect, tbpReport });
            foreach (TabPage page in tabLeDoc.TabPages)
                components.Add(page);
            tabLeDoc.SelectedIndexChanged += tabLeDoc_SelectedIndexChanged;
            tabLeDoc.Deselected += tabLeDoc_Deselected;
            foreach (TabPage page in tabLeDoc.TabPages)
            {
                page.Size = tabLeDoc.DisplayRectangle.Size;
            }
            #endregion

            #region 工程信息
            tlpGeneralInfo = Table(tbpInfo, "tlpGeneralInfo");
            Field(tlpGeneralInfo, "工程名称：", txtGcmc = new TextBox { Name = "txtGcmc" });
            Field(tlpGeneralInfo, "标段编号：", txtGcbh = new TextBox { Name = "txtGcbh" });
            Field(tlpGeneralInfo, "清单规范：", cmbQdgf = new ComboBox { Name = "cmbQdgf", DropDownStyle = ComboBoxStyle.DropDownList });
            Field(tlpGeneralInfo, "专业类别：", cmbZybh = new ComboBox { Name = "cmbZybh", DropDownStyle = ComboBoxStyle.DropDownList });
            Field(tlpGeneralInfo, "指引章节：", cmbZydh = new ComboBox { Name = "cmbZydh", DropDownStyle = ComboBoxStyle.DropDownList });
            Field(tlpGeneralInfo, "默认定额：", cmbDedh = new ComboBox { Name = "cmbDedh", DropDownStyle = ComboBoxStyle.DropDownList });
            Field(tlpGeneralInfo, "石料类别：", Flow(rdbIsls = Radio("rdbIsls", "砾石"), rdbIsss = Radio("rdbIsss", "碎石")));
            Field(tlpGeneralInfo, "垂直机械：", Flow(rdbIsjy = Radio("rdbIsjy", "卷扬机"), rdbIstd = Radio("rdbIstd", "塔吊")));
            Field(tlpGeneralInfo, "工程量保留：", Flow(nudHlws = new NumericUpDown { Name = "nudHlws", Maximum = 6, Width = 50 }, new Label { Text = "位小数", AutoSize = true }));
            Field(tlpGeneralInfo, "", chkZrdw = new CheckBox { Name = "chkZrdw", Text = "按自然单位导入定额项目", AutoSize = true });
            Field(tlpGeneralInfo, "指标名称：", cmbZbmc = new ComboBox { Name = "cmbZbmc" });
            Field(tlpGeneralInfo, "指标数量：", txtJzmj = new TextBox { Name = "txtJzmj" });
            Field(tlpGeneralInfo, "指标单位：", cmbZbdw = new ComboBox { Name = "cmbZbdw" });
            cmbZbmc.Items.AddRange(new object[] { "建筑面积", "道路面积", "管道长度" });
            cmbZbdw.Items.AddRange(new object[] { "平方米", "米" });

            pnlBiddingInfo = Add(tbpInfo, new FlowLayoutPanel { Height = 24 }, DockStyle.Top, "pnlBiddingInfo");
            pnlBiddingInfo.Controls.Add(lblBiddingInfo = new Label { Name = "lblBiddingInfo", Text = "招标、投标及编制信息：", AutoSize = true, Margin = new Padding(8, 6, 0, 0) });
            pnlBiddingInfo.Controls.Add(lblBiddingExFd = new Label { Name = "lblBiddingExFd", Text = "点击隐藏", AutoSize = true, ForeColor = Color.Blue, Cursor = Cursors.Hand, Margin = new Padding(8, 6, 0, 0) });
            lblBiddingExFd.Click += lblBiddingExFd_Click;
            tlpBiddingInfo = Table(tbpInfo, "tlpBiddingInfo");
            Field(tlpBiddingInfo, "招 标 人：", txtJsdw = new TextBox { Name = "txtJsdw" });
            Field(tlpBiddingInfo, "法定代表人：", txtJsfr = new TextBox { Name = "txtJsfr" });
            Field(tlpBiddingInfo, "投 标 人：", txtSgqy = new TextBox { Name = "txtSgqy" });
            Field(tlpBiddingInfo, "法定代表人：", txtSgfr = new TextBox { Name = "txtSgfr" });
            Field(tlpBiddingInfo, "造价咨询人：", txtZjzx = new TextBox { Name = "txtZjzx" });
            Field(tlpBiddingInfo, "法定代表人：", txtZxfr = new TextBox { Name = "txtZxfr" });
            Field(tlpBiddingInfo, "编 制 人：", txtZjs = new TextBox { Name = "txtZjs" });
            Field(tlpBiddingInfo, "资格证号：", txtZgzh = new TextBox { Name = "txtZgzh" });
            Field(tlpBiddingInfo, "造 价 员：", txtZjy = new TextBox { Name = "txtZjy" });
            Field(tlpBiddingInfo, "编制日期：", dtpBzrq = new DateTimePicker { Name = "dtpBzrq" });
            Field(tlpBiddingInfo, "复 核 人：", txtFhr = new TextBox { Name = "txtFhr" });
            Field(tlpBiddingInfo, "复核日期：", dtpFhrq = new DateTimePicker { Name = "dtpFhrq" });
            Field(tlpBiddingInfo, "工    期：", nudSggq = new NumericUpDown { Name = "nudSggq", Maximum = 9999 });
            Field(tlpBiddingInfo, "担保类型：", cmbDblx = new ComboBox { Name = "cmbDblx", DropDownStyle = ComboBoxStyle.DropDownList });
            Field(tlpBiddingInfo, "保证金额：", nudBzje = new NumericUpDown { Name = "nudBzje", Maximum = 999999999, DecimalPlaces = 2 });
            Field(tlpBiddingInfo, "质量承诺：", txtZlcn = new TextBox { Name = "txtZlcn" });
            Field(tlpBiddingInfo, "项目经理：", txtXmjl = new TextBox { Name = "txtXmjl" });
            cmbDblx.Items.AddRange(new object[] { "投标保证金", "投标保函" });

            Add(tbpInfo, new Label { Text = "计算信息：", Height = 20 }, DockStyle.Top, "label56");
            tlpCalcInfo = Table(tbpInfo, "tlpCalcInfo");
            Field(tlpCalcInfo, "清单计价：", infQdf = new Label { Name = "infQdf" });
            Field(tlpCalcInfo, "措施项目：", infCsf = new Label { Name = "infCsf" });
            Field(tlpCalcInfo, "其它项目：", infQtf = new Label { Name = "infQtf" });
            Field(tlpCalcInfo, "规    费：", infGf = new Label { Name = "infGf" });
            Field(tlpCalcInfo, "安全文明：", infAqwm = new Label { Name = "infAqwm" });
            Field(tlpCalcInfo, "清单人材费：", infQdrj = new Label { Name = "infQdrj" });
            Field(tlpCalcInfo, "工程造价：", infZzj = new Label { Name = "infZzj" });
            Field(tlpCalcInfo, "经济指标：", infJjzb = new Label { Name = "infJjzb" });
            Field(tlpCalcInfo, "（大写）：", infZzjd = new Label { Name = "infZzjd" });
            #endregion

            #region 分部分项
            splitContainer2 = Split(tbpProject, "splitContainer2", Orientation.Vertical, 300);
            panel13 = Add(splitContainer2.Panel1, new Panel { Height = 50 }, DockStyle.Top, "panel13");
            panel13.Controls.Add(Flow(rdbList = Radio("rdbList", "清单"), rdbQuota = Radio("rdbQuota", "定额"), chkAllQuota = new CheckBox { Name = "chkAllQuota", Text = "全部定额", AutoSize = true }));
            foreach (ComboBox box in new ComboBox[] { cmbList = new ComboBox { Name = "cmbList" }, cmbQuota = new ComboBox { Name = "cmbQuota" } })
            {
                box.DropDownStyle = ComboBoxStyle.DropDownList;
                box.SetBounds(2, 26, 290, 21);
                box.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
                panel13.Controls.Add(box);
            }
            rdbList.CheckedChanged += rdbList_CheckedChanged;
            rdbQuota.CheckedChanged += rdbQuota_CheckedChanged;
            chkAllQuota.CheckedChanged += chkAllQuota_CheckedChanged;
            cmbList.SelectedIndexChanged += cmbList_SelectedIndexChanged;
            cmbQuota.SelectedIndexChanged += cmbQuota_SelectedIndexChanged;
            splitContainer3 = Split(splitContainer2.Panel1, "splitContainer3", Orientation.Horizontal, 380);
            tvwQuotaCatalogue = Add(splitContainer3.Panel1, new TreeView { HideSelection = false }, DockStyle.Fill, "tvwQuotaCatalogue");
            tvwQuotaCatalogue.AfterExpand += tvwQuotaCatalogue_AfterExpand;
            tvwQuotaCatalogue.AfterSelect += tvwQuotaCatalogue_AfterSelect;
            tvwQuotaCatalogue.NodeMouseClick += tvwQuotaCatalogue_NodeMouseClick;
            tvwListCatalogue = Add(splitContainer3.Panel1, new TreeView { HideSelection = false }, DockStyle.Fill, "tvwListCatalogue");
            tvwListCatalogue.AfterExpand += tvwListCatalogue_AfterExpand;
            tvwListCatalogue.AfterSelect += tvwListCatalogue_AfterSelect;
            tvwListCatalogue.NodeMouseDoubleClick += tvwListCatalogue_NodeMouseDoubleClick;
            lvwQuotaItem = List(splitContainer3.Panel2, "lvwQuotaItem", bh = Header("编号", 45), mc = Header("名称", 150), dw = Header("单位", 43), dj = Header("基价", 60));
            lvwQuotaItem.ShowItemToolTips = true;
            lvwQuotaItem.DoubleClick += lvwQuotaItem_DoubleClick;
            lvwQuotaItem.ItemSelectionChanged += lvwQuotaItem_ItemSelectionChanged;
            lvwQuotaItem.KeyDown += lvwQuotaItem_KeyDown;
            lvwQuotaItem.MouseClick += lvwQuotaItem_MouseClick;
            tvwGuide = Add(splitContainer3.Panel2, new TreeView { HideSelection = false }, DockStyle.Fill, "tvwGuide");
            tvwGuide.MouseClick += tvwGuide_MouseClick;
            tvwGuide.NodeMouseDoubleClick += tvwGuide_NodeMouseDoubleClick;

            splitContainer4 = Split(splitContainer2.Panel2, "splitContainer4", Orientation.Horizontal, 420);
            tlsProject = Tools(splitContainer4.Panel1, "tlsProject");
            tsbAddSeparate = Tsb(tlsProject, "tsbAddSeparate", "分部", tsbAddSeparate_Click);
            tsbAddList = Tsb(tlsProject, "tsbAddList", "清单", tsbAddList_Click);
            tsbAddQuota = Tsb(tlsProject, "tsbAddQuota", "子目", tsbAddQuota_Click);
            tsbSlqDelete = Tsb(tlsProject, "tsbSlqDelete", "删除", tsbSlqDelete_Click);
            tlsProject.Items.Add(new ToolStripSeparator());
            tsbSlqRowUp = Tsb(tlsProject, "tsbSlqRowUp", "上移", tsbSlqRowUp_Click);
            tsbSlqRowDn = Tsb(tlsProject, "tsbSlqRowDn", "下移", tsbSlqRowDn_Click);
            tlsProject.Items.Add(new ToolStripSeparator());
            tsbCopyListQuota = Tsb(tlsProject, "tsbCopyListQuota", "复制", tsbCopyListQuota_Click);
            tsbPasteListQuota = Tsb(tlsProject, "tsbPasteListQuota", "粘贴", tsbPasteListQuota_Click);
            tlsProject.Items.Add(new ToolStripSeparator());
            tsbSetAdjust = Tsb(tlsProject, "tsbSetAdjust", "调整", tsbSetAdjust_Click);
            tsbSaveAsUserQuota = Tsb(tlsProject, "tsbSaveAsUserQuota", "存为用户定额", tsbSaveAsUserQuota_Click);
            tsbFontColor = Tsb(tlsProject, "tsbFontColor", "颜色", tsbFontColor_Click);
            tlsProject.Items.Add(new ToolStripSeparator());
            tsbFindListInTree = Tsb(tlsProject, "tsbFindListInTree", "定位清单", tsbFindListInTree_Click);
            tsbFindQuotaInTree = Tsb(tlsProject, "tsbFindQuotaInTree", "定位定额", tsbFindQuotaInTree_Click);
            tsbQuotaFind = Tsb(tlsProject, "tsbQuotaFind", "查询定额", tsbQuotaFind_Click);
            tsbAutoSetQuotaItem = Tsb(tlsProject, "tsbAutoSetQuotaItem", "自动套项", tsbAutoSetQuotaItem_Click);
            tsbPromoteQuota = Tsb(tlsProject, "tsbPromoteQuota", "推广", tsbPromoteQuota_Click);
            tsbSelectCost = Tsb(tlsProject, "tsbSelectCost", "取费", tsbSelectCost_Click);
            tlsProject.Items.Add(new ToolStripSeparator());
            tsbImportExcel = Tsb(tlsProject, "tsbImportExcel", "导入Excel", tsbImportExcel_Click);
            dgvSepLstQut = Grid(splitContainer4.Panel1, "dgvSepLstQut");
            dgvSepLstQut.VirtualMode = true;
            slq_id = Col(dgvSepLstQut, new DataGridViewTextBoxColumn { Visible = false }, "slq_id", "id", "id", 40);
            slq_qdxh = Col(dgvSepLstQut, new DataGridViewTextBoxColumn { ReadOnly = true }, "slq_qdxh", "序号", "", 40);
            slq_bh = Col(dgvSepLstQut, new DataGridViewTextBoxColumn(), "slq_bh", "编码", "bh", 100);
            slq_band = Col(dgvSepLstQut, new DataGridViewTextBoxColumn { ReadOnly = true }, "slq_band", "类别", "", 60);
            slq_mc = Col(dgvSepLstQut, new DataGridViewTextBoxColumn(), "slq_mc", "名称", "mc", 240);
            slq_dw = Col(dgvSepLstQut, new DataGridViewTextBoxColumn(), "slq_dw", "单位", "dw", 50);
            slq_gcyl = Col(dgvSepLstQut, new DataGridViewTextBoxColumn(), "slq_gcyl", "工程量", "gcyl", 80);
            slq_dj = Col(dgvSepLstQut, new DataGridViewTextBoxColumn(), "slq_dj", "单价", "dj", 80);
            slq_hj = Col(dgvSepLstQut, new DataGridViewTextBoxColumn { ReadOnly = true }, "slq_hj", "合价", "hj", 90);
            slq_beiz = Col(dgvSepLstQut, new DataGridViewTextBoxColumn(), "slq_beiz", "备注", "beiz", 120);
            dgvSepLstQut.CellBeginEdit += dgvSepLstQut_CellBeginEdit;
            dgvSepLstQut.CellMouseEnter += dgvSepLstQut_CellMouseEnter;
            dgvSepLstQut.CellToolTipTextNeeded += dgvSepLstQut_CellToolTipTextNeeded;
            dgvSepLstQut.CellValueChanged += dgvSepLstQut_CellValueChanged;
            dgvSepLstQut.CellValueNeeded += dgvSepLstQut_CellValueNeeded;
            dgvSepLstQut.DataError += dgvSepLstQut_DataError;
            dgvSepLstQut.EditingControlShowing += dgvSepLstQut_EditingControlShowing;
            dgvSepLstQut.RowEnter += dgvSepLstQut_RowEnter;
            dgvSepLstQut.RowPostPaint += dgvSepLstQut_RowPostPaint;
            cmsSepLstQut = new ContextMenuStrip(components);
            cmiAddSeparate = Cmi(cmsSepLstQut, "cmiAddSeparate", "增加分部");
            cmiAddList = Cmi(cmsSepLstQut, "cmiAddList", "增加清单");
            cmiAddQuota = Cmi(cmsSepLstQut, "cmiAddQuota", "增加子目");
            cmiSlqDelete = Cmi(cmsSepLstQut, "cmiSlqDelete", "删除");
            cmiSlqRowUp = Cmi(cmsSepLstQut, "cmiSlqRowUp", "上移");
            cmiSlqRowDn = Cmi(cmsSepLstQut, "cmiSlqRowDn", "下移");
            cmsSepLstQut.Items.Add(new ToolStripSeparator());
            cmiCopyListQuota = Cmi(cmsSepLstQut, "cmiCopyListQuota", "复制");
            cmiPasteListQuota = Cmi(cmsSepLstQut, "cmiPasteListQuota", "粘贴");
            cmsSepLstQut.Items.Add(new ToolStripSeparator());
            cmiSetAdjust = Cmi(cmsSepLstQut, "cmiSetAdjust", "设置调整");
            cmiAdjustQddj = Cmi(cmsSepLstQut, "cmiAdjustQddj", "直接输入清单单价");
            cmiDorletorFormula = Cmi(cmsSepLstQut, "cmiDorletorFormula", "工程量计算式");
            cmiSaveAsUserQuota = Cmi(cmsSepLstQut, "cmiSaveAsUserQuota", "存为用户定额");
            cmiFontColor = Cmi(cmsSepLstQut, "cmiFontColor", "字体颜色");
            cmiFindListInTree = Cmi(cmsSepLstQut, "cmiFindListInTree", "定位清单");
            cmiFindQuotaInTree = Cmi(cmsSepLstQut, "cmiFindQuotaInTree", "定位定额");
            cmiQuotaFind = Cmi(cmsSepLstQut, "cmiQuotaFind", "查询定额");
            cmsSepLstQut.Items.Add(new ToolStripSeparator());
            cmiAutoSetQuotaItem = Cmi(cmsSepLstQut, "cmiAutoSetQuotaItem", "自动套项");
            cmiSelectCost = Cmi(cmsSepLstQut, "cmiSelectCost", "选择取费");
            cmiImportExcel = Cmi(cmsSepLstQut, "cmiImportExcel", "导入Excel");
            cmsSepLstQut.ItemClicked += cmsSepLstQut_ItemClicked;
            dgvSepLstQut.ContextMenuStrip = cmsSepLstQut;

            splitContainer5 = Split(splitContainer4.Panel2, "splitContainer5", Orientation.Vertical, 760);
            splitContainer5.FixedPanel = FixedPanel.Panel2;
            tlsDetail = Tools(splitContainer5.Panel1, "tlsDetail");
            tsbDrAppend = Tsb(tlsDetail, "tsbDrAppend", "增加", tsbDrAppend_Click);
            tsbDrDelete = Tsb(tlsDetail, "tsbDrDelete", "删除", tsbDrDelete_Click);
            tlsDetail.Items.Add(new ToolStripSeparator());
            tsbDrRowUp = Tsb(tlsDetail, "tsbDrRowUp", "上移", tsbDrRowUp_Click);
            tsbDrRowDn = Tsb(tlsDetail, "tsbDrRowDn", "下移", tsbDrRowDn_Click);
            tlsDetail.Items.Add(new ToolStripSeparator());
            tsbRecovery = Tsb(tlsDetail, "tsbRecovery", "恢复", tsbRecovery_Click);
            tabProject = Add(splitContainer5.Panel1, new TabControl(), DockStyle.Fill, "tabProject");
            tpgDetail = new TabPage("子目详细") { Name = "tpgDetail" };
            tpgCost = new TabPage("单价计算") { Name = "tpgCost" };
            tpgFeature = new TabPage("项目特征") { Name = "tpgFeature" };
            tpgNotes = new TabPage("备注") { Name = "tpgNotes" };
            tabProject.TabPages.AddRange(new TabPage[] { tpgDetail, tpgCost, tpgFeature, tpgNotes });
            tabProject.SelectedIndexChanged += tabProject_SelectedIndexChanged;
            // 页面增删后重新选一次当前页，使其显示（Mono 插入页面后仍显示原来的页）
            MethodInvoker reselect = () =>
            {
                int selected = tabProject.SelectedIndex;
                if (selected > -1)
                {
                    tabProject.SelectedIndex = tabProject.TabPages.Count > 1 ? (selected == 0 ? 1 : 0) : -1;
                    tabProject.SelectedIndex = selected;
                }
            };
            ControlEventHandler pagesChanged = (sender, e) => { if (tabProject.IsHandleCreated) tabProject.BeginInvoke(reselect); };
            tabProject.ControlAdded += pagesChanged;
            tabProject.ControlRemoved += pagesChanged;
            foreach (TabPage page in tabProject.TabPages)
            {
                page.Size = tabProject.DisplayRectangle.Size;
            }

            panel15 = Add(tpgDetail, new FlowLayoutPanel { Height = 30 }, DockStyle.Top, "panel15");
            panel15.Controls.Add(new Label { Text = "子目类别：", AutoSize = true, Margin = new Padding(3, 7, 0, 0) });
            panel15.Controls.Add(cmbZmlb = new ComboBox { Name = "cmbZmlb", DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 });
            foreach (string caption in new string[] { "人工系数：", "材料系数：", "机械系数：" })
            {
                panel15.Controls.Add(new Label { Text = caption, AutoSize = true, Margin = new Padding(8, 7, 0, 0) });
                panel15.Controls.Add(new NumericUpDown { Name = caption == "人工系数：" ? "nudRgxs" : caption == "材料系数：" ? "nudClxs" : "nudJxxs", Width = 60, DecimalPlaces = 3, Increment = 0.01M, Maximum = 100 });
            }
            nudRgxs = (NumericUpDown)panel15.Controls["nudRgxs"];
            nudClxs = (NumericUpDown)panel15.Controls["nudClxs"];
            nudJxxs = (NumericUpDown)panel15.Controls["nudJxxs"];
            dgvDetail = Grid(tpgDetail, "dgvDetail");
            dgvDetail.VirtualMode = true;
            dr_imag = Col(dgvDetail, new DataGridViewImageColumn { ReadOnly = true }, "dr_imag", "", "", 20);
            dr_clbh = Col(dgvDetail, new DataGridViewTextBoxColumn(), "dr_clbh", "编号", "clbh", 70);
            dr_clmc = Col(dgvDetail, new DataGridViewTextBoxColumn(), "dr_clmc", "名称", "clmc", 180);
            dr_cldw = Col(dgvDetail, new DataGridViewTextBoxColumn(), "dr_cldw", "单位", "cldw", 50);
            dr_cljg = Col(dgvDetail, new DataGridViewTextBoxColumn { ReadOnly = true }, "dr_cljg", "定额价", "cljg", 70);
            dr_scjg = Col(dgvDetail, new DataGridViewTextBoxColumn(), "dr_scjg", "市场价", "scjg", 70);
            dr_jsjs = Col(dgvDetail, new DataGridViewComboBoxColumn(), "dr_jsjs", "计算基数", "jsjs", 90);
            dr_clyl = Col(dgvDetail, new DataGridViewTextBoxColumn(), "dr_clyl", "含量", "clyl", 70);
            dr_clbz = Col(dgvDetail, new DataGridViewTextBoxColumn(), "dr_clbz", "类别", "", 60);
            dr_isrs = Col(dgvDetail, new DataGridViewCheckBoxColumn(), "dr_isrs", "分解", "isrs", 40);
            dr_iszc = Col(dgvDetail, new DataGridViewCheckBoxColumn(), "dr_iszc", "主材", "iszc", 40);
            dr_iszg = Col(dgvDetail, new DataGridViewCheckBoxColumn(), "dr_iszg", "暂估", "iszg", 40);
            dgvDetail.CellBeginEdit += dgvDetail_CellBeginEdit;
            dgvDetail.Leave += dgvDetail_Leave;
            dgvDetail.CellFormatting += dgvDetail_CellFormatting;
            dgvDetail.CellValueChanged += dgvDetail_CellValueChanged;
            dgvDetail.RowPostPaint += dgvDetail_RowPostPaint;
            dgvDetail.CellValueNeeded += dgvDetail_CellValueNeeded;
            dgvDetail.CellContentClick += dgvDetail_CellContentClick;
            dgvDetail.CellPainting += dgvDetail_CellPainting;
            dgvDetail.DataError += dgvDetail_DataError;
            dgvDetail.RowEnter += dgvDetail_RowEnter;
            dgvDetail.CurrentCellChanged += dgvDetail_CurrentCellChanged;
            dgvDetail.Scroll += dgvDetail_Scroll;
            dgvDetail.ColumnWidthChanged += dgvDetail_ColumnWidthChanged;
            dgvDetail.EditingControlShowing += dgvDetail_EditingControlShowing;
            cmbBcphs = new ComboBox { Name = "cmbBcphs", DropDownStyle = ComboBoxStyle.DropDownList, Visible = false };
            dgvDetail.Controls.Add(cmbBcphs);

            panel14 = Add(tpgCost, new FlowLayoutPanel { Height = 30 }, DockStyle.Top, "panel14");
            panel14.Controls.Add(chkLockCost = new CheckBox { Name = "chkLockCost", Text = "锁定手动调整", AutoSize = true, Margin = new Padding(3, 6, 8, 0) });
            panel14.Controls.Add(btnSelectCost = new Button { Name = "btnSelectCost", Text = "选择取费", AutoSize = true });
            panel14.Controls.Add(btnPromoteCost = new Button { Name = "btnPromoteCost", Text = "推广取费", AutoSize = true });
            btnSelectCost.Click += tsbSelectCost_Click;
            btnPromoteCost.Click += btnPromoteCost_Click;
            dgvCost = Grid(tpgCost, "dgvCost");
            lqc_fyxh = Col(dgvCost, new DataGridViewTextBoxColumn(), "lqc_fyxh", "序号", "fyxh", 40);
            lqc_fymc = Col(dgvCost, new DataGridViewTextBoxColumn(), "lqc_fymc", "费用名称", "fymc", 150);
            lqc_jsgs = Col(dgvCost, new DataGridViewTextBoxColumn(), "lqc_jsgs", "计算公式", "jsgs", 150);
            lqc_rate = Col(dgvCost, new DataGridViewTextBoxColumn(), "lqc_rate", "费率", "rate", 60);
            lqc_fees = Col(dgvCost, new DataGridViewTextBoxColumn { ReadOnly = true }, "lqc_fees", "金额", "fees", 80);
            lqc_code = Col(dgvCost, new DataGridViewComboBoxColumn(), "lqc_code", "代码", "code", 80);

            splitContainer6 = Split(tpgFeature, "splitContainer6", Orientation.Vertical, 460);
            dgvFeature = Grid(splitContainer6.Panel1, "dgvFeature");
            ft_tzxh = Col(dgvFeature, new DataGridViewTextBoxColumn(), "ft_tzxh", "序号", "tzxh", 40);
            ft_tzmc = Col(dgvFeature, new DataGridViewTextBoxColumn(), "ft_tzmc", "特征", "tzmc", 150);
            ft_tzms = Col(dgvFeature, new DataGridViewTextBoxColumn(), "ft_tzms", "特征描述", "tzms", 220);
            dgvFeature.RowEnter += dgvFeature_RowEnter;
            lblJsgz = Add(splitContainer6.Panel2, new Label(), DockStyle.Fill, "lblJsgz");
            txtBeiz = Add(tpgNotes, new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical }, DockStyle.Fill, "txtBeiz");
            lvwDetailedValue = List(splitContainer5.Panel2, "lvwDetailedValue", columnName = Header("项目", 80), columnValue = Header("金额", 100));
            #endregion

            #region 措施项目
            splitContainer12 = Split(tbpMeasure, "splitContainer12", Orientation.Vertical, 300);
            splitContainer13 = Split(splitContainer12.Panel1, "splitContainer13", Orientation.Horizontal, 420);
            panel27 = Add(splitContainer13.Panel1, new FlowLayoutPanel { Height = 24 }, DockStyle.Top, "panel27");
            panel27.Controls.Add(lklSelectMeasureNode = new LinkLabel { Name = "lklSelectMeasureNode", Text = "选用措施项目", AutoSize = true });
            panel27.Controls.Add(lklBatchMeasureNodes = new LinkLabel { Name = "lklBatchMeasureNodes", Text = "批量选用", AutoSize = true });
            lklSelectMeasureNode.Click += lklSelectMeasureNode_LinkClicked;
            lklBatchMeasureNodes.Click += lklBatchMeasureNodes_LinkClicked;
            tvwMeasure = Add(splitContainer13.Panel1, new TreeView { HideSelection = false }, DockStyle.Fill, "tvwMeasure");
            tvwMeasure.NodeMouseDoubleClick += (sender, e) => AddMeasureNode(e.Node as MeasureNode);
            lklSelectMeasureRate = Add(splitContainer13.Panel2, new LinkLabel { Text = "选用计算公式" }, DockStyle.Top, "lklSelectMeasureRate");
            lklSelectMeasureRate.Click += lklSelectMeasureRate_LinkClicked;
            lvwMeasureRate = List(splitContainer13.Panel2, "lvwMeasureRate", mr_mc = Header("名称", 120), mr_js = Header("计算基数", 100), mr_bl = Header("费率", 60));
            lvwMeasureRate.DoubleClick += lklSelectMeasureRate_LinkClicked;
            tlsMeasure = Tools(splitContainer12.Panel2, "tlsMeasure");
            tsbAddMeasure = Tsb(tlsMeasure, "tsbAddMeasure", "增加", tsbAddMeasure_Click);
            tlsDelMeasure = Tsb(tlsMeasure, "tlsDelMeasure", "删除", tlsDelMeasure_Click);
            tlsMeasure.Items.Add(new ToolStripSeparator());
            tsbMeasureRowMoveUp = Tsb(tlsMeasure, "tsbMeasureRowMoveUp", "上移", tsbMeasureRowMoveUp_Click);
            tsbMeasureRowMoveDn = Tsb(tlsMeasure, "tsbMeasureRowMoveDn", "下移", tsbMeasureRowMoveDn_Click);
            dgvMeasure = Grid(splitContainer12.Panel2, "dgvMeasure");
            csxh = Col(dgvMeasure, new DataGridViewTextBoxColumn(), "csxh", "序号", "csxh", 40);
            csmc = Col(dgvMeasure, new DataGridViewTextBoxColumn(), "csmc", "项目名称", "mc", 220);
            csgs = Col(dgvMeasure, new DataGridViewTextBoxColumn(), "csgs", "计算基数", "gs", 120);
            csbl = Col(dgvMeasure, new DataGridViewTextBoxColumn(), "csbl", "费率", "bl", 60);
            csje = Col(dgvMeasure, new DataGridViewTextBoxColumn { ReadOnly = true }, "csje", "金额", "je", 90);
            csbz = Col(dgvMeasure, new DataGridViewTextBoxColumn(), "csbz", "备注", "beiz", 150);
            #endregion

            #region 其它项目
            splitContainer7 = Split(tbpOther, "splitContainer7", Orientation.Horizontal, 300);
            tlsOther = Tools(splitContainer7.Panel1, "tlsOther");
            tsbAddOther = Tsb(tlsOther, "tsbAddOther", "增加", tsbAddOther_Click);
            tsbDelOther = Tsb(tlsOther, "tsbDelOther", "删除", tsbDelOther_Click);
            tlsOther.Items.Add(new ToolStripSeparator());
            tsbOtherRowUp = Tsb(tlsOther, "tsbOtherRowUp", "上移", tsbOtherRowUp_Click);
            tsbOtherRowDn = Tsb(tlsOther, "tsbOtherRowDn", "下移", tsbOtherRowDn_Click);
            tlsOther.Items.Add(new ToolStripControlHost(chkOtherHaveSub = new CheckBox { Name = "chkOtherHaveSub", Text = "有明细", Width = 80 }));
            chkOtherHaveSub.CheckedChanged += chkOtherHaveSub_CheckedChanged;
            dgvOther = Grid(splitContainer7.Panel1, "dgvOther");
            ot_xh = Col(dgvOther, new DataGridViewTextBoxColumn(), "ot_xh", "序号", "xh", 50);
            ot_mc = Col(dgvOther, new DataGridViewTextBoxColumn(), "ot_mc", "项目名称", "mc", 240);
            ot_dw = Col(dgvOther, new DataGridViewTextBoxColumn(), "ot_dw", "单位", "dw", 50);
            ot_je = Col(dgvOther, new DataGridViewTextBoxColumn(), "ot_je", "金额", "je", 90);
            ot_beiz = Col(dgvOther, new DataGridViewTextBoxColumn(), "ot_beiz", "备注", "beiz", 150);
            dgvOther.RowEnter += dgvOther_RowEnter;
            tlsOtherSub = Tools(splitContainer7.Panel2, "tlsOtherSub");
            tsbAddOtsub = Tsb(tlsOtherSub, "tsbAddOtsub", "增加明细", tsbAddOtsub_Click);
            tsbDelOtsub = Tsb(tlsOtherSub, "tsbDelOtsub", "删除明细", tsbDelOtsub_Click);
            tlsOtherSub.Items.Add(new ToolStripSeparator());
            tsbOtsubRowUp = Tsb(tlsOtherSub, "tsbOtsubRowUp", "上移", tsbOtsubRowUp_Click);
            tsbOtsubRowDn = Tsb(tlsOtherSub, "tsbOtsubRowDn", "下移", tsbOtsubRowDn_Click);
            dgvOtherSub = Grid(splitContainer7.Panel2, "dgvOtherSub");
            os_xh = Col(dgvOtherSub, new DataGridViewTextBoxColumn(), "os_xh", "序号", "xh", 50);
            os_bh = Col(dgvOtherSub, new DataGridViewTextBoxColumn(), "os_bh", "编号", "bh", 80);
            os_mc = Col(dgvOtherSub, new DataGridViewTextBoxColumn(), "os_mc", "名称", "mc", 200);
            os_dw = Col(dgvOtherSub, new DataGridViewTextBoxColumn(), "os_dw", "单位", "dw", 50);
            os_sl = Col(dgvOtherSub, new DataGridViewTextBoxColumn(), "os_sl", "数量", "sl", 70);
            os_dj = Col(dgvOtherSub, new DataGridViewTextBoxColumn(), "os_dj", "单价", "dj", 70);
            os_je = Col(dgvOtherSub, new DataGridViewTextBoxColumn(), "os_je", "金额", "je", 90);
            os_beiz = Col(dgvOtherSub, new DataGridViewTextBoxColumn(), "os_beiz", "备注", "beiz", 150);
            #endregion

            #region 工料机汇总
            splitContainer8 = Split(tbpCombine, "splitContainer8", Orientation.Vertical, 160);
            tvwCombine = Add(splitContainer8.Panel1, new TreeView { HideSelection = false }, DockStyle.Fill, "tvwCombine");
            TreeNode combine = tvwCombine.Nodes.Add("", "工料机汇总");
            string[] keys = { "rg", "jx", "cl", "zc", "zg", "wj", "sb", "rl", "dy", "jg" };
            string[] texts = { "人工", "机械", "材料", "主要材料", "暂估材料", "未计价材料", "设备", "机械燃料动力", "评标材料", "甲供材料" };
            for (int i = 0; i < keys.Length; i++)
            {
                combine.Nodes.Add(keys[i], texts[i]);
            }
            combine.Expand();
            tvwCombine.AfterSelect += tvwCombine_AfterSelect;
            splitContainer9 = Split(splitContainer8.Panel2, "splitContainer9", Orientation.Horizontal, 420);
            tlsCombine = Tools(splitContainer9.Panel1, "tlsCombine");
            tsbAntiLook = Tsb(tlsCombine, "tsbAntiLook", "反查", tsbAntiLook_Click);
            tsbLabourPrice = Tsb(tlsCombine, "tsbLabourPrice", "人工单价", tsbLabourPrice_Click);
            tsbWholeCombine = Tsb(tlsCombine, "tsbWholeCombine", "整体工料机", tsbWholeCombine_Click);
            grdCombine = Add(splitContainer9.Panel1, new FlexCell.Grid(), DockStyle.Fill, "grdCombine");
            grdCombine.Cols = 16;
            grdCombine.Rows = 1;
            string[] headers = { "", "评标", "编号", "名称", "单位", "数量", "市场价", "实用价", "合价", "主材", "暂估", "甲供", "含量", "厂家", "产地", "备注" };
            for (int i = 1; i < headers.Length; i++)
            {
                grdCombine.Cell(0, i).Text = headers[i];
            }
            foreach (int i in new int[] { 1, 9, 10, 11 })
            {
                grdCombine.Column(i).CellType = FlexCell.CellTypeEnum.CheckBox;
            }
            grdCombine.GetCellText += CombineGrid_GetCellText;
            grdCombine.SetCellText += CombineGrid_SetCellText;
            grdCombine.RowColChange += CombineGrid_RowColChange;
            grdCombine.CellChange += CombineGrid_CellChange;
            grdCombine.SelChange += CombineGrid_SelChange;
            grdCombine.KeyDown += CombineGrid_KeyDown;
            grdCombine.MouseUp += CombineGrid_MouseUp;
            grdCombine.MouseClick += CombineGrid_MouseClick;
            cmsCombine = new ContextMenuStrip(components);
            cmiCombineAnalyse = Cmi(cmsCombine, "cmiCombineAnalyse", "工料机分析");
            cmiCombinePrice = Cmi(cmsCombine, "cmiCombinePrice", "价格");
            cmiAntiLook = Cmi(cmsCombine, "cmiAntiLook", "反查");
            cmiCombinePrice.DropDownItems.AddRange(new ToolStripItem[] {
                ddiPriceHistory = new ToolStripMenuItem("使用历史价格") { Name = "ddiPriceHistory" },
                ddiPriceAllHistory = new ToolStripMenuItem("全部材料使用历史价格") { Name = "ddiPriceAllHistory" },
                ddiPriceZcHistory = new ToolStripMenuItem("主材使用历史价格") { Name = "ddiPriceZcHistory" },
                new ToolStripSeparator(),
                ddiPriceRemove = new ToolStripMenuItem("恢复原价") { Name = "ddiPriceRemove" } });
            cmsCombine.ItemClicked += cmsCombine_ItemClicked;
            cmiCombinePrice.DropDownItemClicked += cmiCombinePrice_DropDownItemClicked;

            splitContainer10 = Split(splitContainer9.Panel2, "splitContainer10", Orientation.Vertical, 300);
            panel17 = Add(splitContainer10.Panel1, new FlowLayoutPanel { Height = 60 }, DockStyle.Top, "panel17");
            panel17.Controls.Add(cmbPrice = new ComboBox { Name = "cmbPrice", DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 });
            panel17.Controls.Add(txtSeekPrice = new TextBox { Name = "txtSeekPrice", Width = 110 });
            panel17.Controls.Add(btnSeekPrice = new Button { Name = "btnSeekPrice", Text = "查询", AutoSize = true });
            panel17.Controls.Add(new Label { Text = "历史价格：", AutoSize = true, Margin = new Padding(3, 6, 0, 0) });
            panel17.Controls.Add(txtHistory = new TextBox { Name = "txtHistory", Width = 100, ReadOnly = true });
            cmbPrice.SelectedIndexChanged += cmbPrice_SelectedIndexChanged;
            btnSeekPrice.Click += btnSeekPrice_Click;
            tvwPrice = Add(splitContainer10.Panel1, new TreeView { HideSelection = false }, DockStyle.Fill, "tvwPrice");
            tvwPrice.AfterSelect += tvwPrice_AfterSelect;
            lvwPrice = List(splitContainer10.Panel2, "lvwPrice", columnHeader0 = Header("名称", 160), columnHeader1 = Header("单位", 50),
                columnHeader2 = Header("不含税价", 70), columnHeader3 = Header("税率", 50), columnHeader4 = Header("含税价", 70), columnHeader5 = Header("分类", 60));
            cmsPrice = new ContextMenuStrip(components);
            cmiPriceCopyName = Cmi(cmsPrice, "cmiPriceCopyName", "复制名称");
            cmsPrice.Items.Add(new ToolStripSeparator());
            cmiPriceUseBhsjg = Cmi(cmsPrice, "cmiPriceUseBhsjg", "使用不含税价格");
            cmiPriceUseHsjg = Cmi(cmsPrice, "cmiPriceUseHsjg", "使用含税价格");
            cmsPrice.ItemClicked += cmsPrice_ItemClicked;
            lvwPrice.ContextMenuStrip = cmsPrice;
            #endregion

            #region 费用汇总
            splitContainer11 = Split(tbpCollect, "splitContainer11", Orientation.Vertical, 240);
            tvwCollectModule = Add(splitContainer11.Panel1, new TreeView { HideSelection = false }, DockStyle.Fill, "tvwCollectModule");
            tvwCollectModule.AfterSelect += tvwCollectModule_AfterSelect;
            tvwCollectModule.NodeMouseDoubleClick += tvwCollectModule_NodeMouseDoubleClick;
            panel23 = Add(splitContainer11.Panel1, new Panel { Height = 120 }, DockStyle.Bottom, "panel23");
            lblSelectCostRule = Add(panel23, new Label { Text = "使用选中的取费程序", ForeColor = Color.Blue, Cursor = Cursors.Hand, Height = 24 }, DockStyle.Top, "lblSelectCostRule");
            lblSelectCostRule.Click += lblSelectCostRule_Click;
            lblCollectModuleNote = Add(panel23, new Label(), DockStyle.Fill, "lblCollectModuleNote");
            tlsCollect = Tools(splitContainer11.Panel2, "tlsCollect");
            tsbCollectInsertRow = Tsb(tlsCollect, "tsbCollectInsertRow", "插入", tsbCollectInsertRow_Click);
            tsbCollectAppendSub = Tsb(tlsCollect, "tsbCollectAppendSub", "增加子项", tsbCollectAppendSub_Click);
            tsbCollectDeleteRow = Tsb(tlsCollect, "tsbCollectDeleteRow", "删除", tsbCollectDeleteRow_Click);
            tlsCollect.Items.Add(new ToolStripSeparator());
            tsbCollectRowMoveUp = Tsb(tlsCollect, "tsbCollectRowMoveUp", "上移", tsbCollectRowMoveUp_Click);
            tsbCollectRowMoveDn = Tsb(tlsCollect, "tsbCollectRowMoveDn", "下移", tsbCollectRowMoveDn_Click);
            tlsCollect.Items.Add(new ToolStripControlHost(chkNoChange = new CheckBox { Name = "chkNoChange", Text = "造价取整", Width = 90 }));
            dgvCollect = Grid(splitContainer11.Panel2, "dgvCollect");
            xsxh = Col(dgvCollect, new DataGridViewTextBoxColumn { ReadOnly = true }, "xsxh", "序号", "xsxh", 50);
            fymc = Col(dgvCollect, new DataGridViewTextBoxColumn(), "fymc", "费用名称", "fymc", 200);
            jsgs = Col(dgvCollect, new DataGridViewTextBoxColumn(), "jsgs", "计算公式", "jsgs", 160);
            rate = Col(dgvCollect, new DataGridViewTextBoxColumn(), "rate", "费率", "rate", 60);
            fees = Col(dgvCollect, new DataGridViewTextBoxColumn { ReadOnly = true }, "fees", "金额", "fees", 100);
            code = Col(dgvCollect, new DataGridViewComboBoxColumn(), "code", "费用代码", "code", 100);
            beiz = Col(dgvCollect, new DataGridViewTextBoxColumn(), "beiz", "备注", "beiz", 150);
            dgvCollect.CurrentCellChanged += dgvCollect_CurrentCellChanged;
            dgvCollect.ColumnWidthChanged += dgvCollect_ColumnWidthChanged;
            dgvCollect.Scroll += dgvCollect_Scroll;
            dgvCollect.DataError += dgvCollect_DataError;
            dgvCollect.EditingControlShowing += dgvCollect_EditingControlShowing;
            btnCollectGrid = new Button { Name = "btnCollectGrid", Visible = false };
            btnCollectGrid.Click += btnCollectGrid_Click;
            dgvCollect.Controls.Add(btnCollectGrid);
            lvwEmbedded = new ListView { Name = "lvwEmbedded", View = View.Details, FullRowSelect = true, Visible = false };
            lvwEmbedded.Columns.AddRange(new ColumnHeader[] { Header("名称", 150), Header("", 0), Header("", 0) });
            Controls.Add(lvwEmbedded);
            #endregion

            #region 报表
            splitContainer14 = Split(tbpReport, "splitContainer14", Orientation.Vertical, 260);
            panel12 = Add(splitContainer14.Panel1, new FlowLayoutPanel { Height = 54 }, DockStyle.Top, "panel12");
            panel12.Controls.Add(rdbQdbz = Radio("rdbQdbz", "清单编制"));
            panel12.Controls.Add(rdbQdbj = Radio("rdbQdbj", "清单报价"));
            panel12.Controls.Add(chkDyrj = new CheckBox { Name = "chkDyrj", Text = "打印软件名", AutoSize = true });
            panel12.Controls.Add(chkDyrq = new CheckBox { Name = "chkDyrq", Text = "打印日期", AutoSize = true });
            rdbQdbj.Checked = true;
            rdbQdbz.CheckedChanged += rdbQdbj_CheckedChanged;
            rdbQdbj.CheckedChanged += rdbQdbj_CheckedChanged;
            chkDyrj.CheckedChanged += chkDyrj_CheckedChanged;
            chkDyrq.CheckedChanged += chkDyrj_CheckedChanged;
            tvwReport = Add(splitContainer14.Panel1, new TreeView { CheckBoxes = true, HideSelection = false }, DockStyle.Fill, "tvwReport");
            tvwReport.AfterSelect += tvwReport_AfterSelect;
            tvwReport.AfterCheck += tvwReport_AfterCheck;
            panel2 = Add(splitContainer14.Panel1, new FlowLayoutPanel { Height = 32 }, DockStyle.Bottom, "panel2");
            panel2.Controls.Add(btnPrints = new Button { Name = "btnPrints", Text = "连续打印", AutoSize = true });
            panel2.Controls.Add(btnExcel = new Button { Name = "btnExcel", Text = "导出Excel", AutoSize = true });
            btnPrints.Click += btnPrints_Click;
            btnExcel.Click += btnExcel_Click;
            reportViewer = Add(splitContainer14.Panel2, new Microsoft.Reporting.WinForms.ReportViewer(), DockStyle.Fill, "reportViewer");
            reportViewer.Print += reportViewer_Print;
            reportViewer.ReportExport += reportViewer_ReportExport;
            #endregion

            rdbList.Checked = true;
            InfoEvents(true);
            Name = "LeDocForm";
            Text = "LeDocForm";
            Load += LeDocForm_Load;
            FormClosing += LeDocForm_FormClosing;
            ResumeLayout(false);
        }
    }
}
