using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Reporting.WinForms;
using TelneLix;

namespace BelteVia
{
    partial class LeDocForm
    {
        /// <summary>
        /// 清单/子目详细值：列名与显示名称
        /// </summary>
        /// <summary>
        /// 分部分项表最后进入的行
        /// </summary>
        private DataRow foSlqEnteredRow;

        /// <summary>
        /// Keys are column names and values are their captions; an unknown key throws
        /// KeyNotFoundException on lookup.
        /// </summary>
        private Dictionary<string, string> foExInfoDict = new Dictionary<string, string>
        {
            { "rgf", "人工费" }, { "clf", "材料费" }, { "jxf", "机械费" }, { "zcf", "主材费" }, { "sbf", "设备费" },
            { "glf", "管理费" }, { "lr", "利润" }, { "fx", "风险费" }, { "zgj", "暂估价" }, { "gr", "工日" }
        };

        #region 构造、加载、保存、关闭
        public LeDocForm(MainForm parent, EngineeringManage manager, EngineeringNode root)
        {
            InitializeComponent();
            MdiParent = parent;
            WindowState = FormWindowState.Maximized;
            foManager = manager;
            foEngineeringRoot = root;
            // The root is added to the tree before it is selected, since only nodes in the tree
            // can be selected.
            tvwManage.Nodes.Add(foEngineeringRoot);
            foEngineeringRoot.ExpandAll();
            tvwManage.SelectedNode = foEngineeringRoot;
            foLeDoc = new LeDoc();
            // Document events are subscribed before the first load so that load already reaches
            // this form.
            foLeDoc.EnginneringInfoChanged += foLeDoc_EnginneringInfoChanged;
            foLeDoc.QuotaCalcCompleted += foLeDoc_QuotaCalcCompleted;
            foLeDoc.ProgressBarEvent += foLeDoc_ProgressBarEvent;
            // 只在单位工程中显示的Page
            foMovedPages = new TabPage[] { tbpProject, tbpMeasure, tbpOther, tbpCollect };
            // Kept so the page can be added back after TabPages.Clear.
            foCombinePage = tbpCombine;
        }

        /// <summary>
        /// 本窗体的工程文件管理器
        /// </summary>
        public EngineeringManage EngineeringManage
        {
            get { return foManager; }
        }

        private void LeDocForm_Load(object sender, EventArgs e)
        {
            // Directory.GetFiles throws if the list base directory does not exist. Items are names
            // without extension, matched later against Qdk.
            foreach (string qdk in Directory.GetFiles(Global.ListBaseDirection, "*.qdk"))
            {
                cmbQdgf.Items.Add(Path.GetFileNameWithoutExtension(qdk));
            }
            foreach (DataRow row in QuotaLib.ZmlbEnumTable.Rows)
            {
                cmbZmlb.Items.Add(row["describe"]);
            }
            cmbPrice.Items.AddRange(PriceLib.QuarterArray());

            // Grids are bound before the first load so the load fills tables that are already
            // shown.
            dgvSepLstQut.DataSource = foLeDoc.SepLstQutTable;
            txtBeiz.DataBindings.Add("Text", foLeDoc.SepLstQutTable, "beiz");
            dgvDetail.DataSource = foLeDoc.DetailResolveTable;
            SetComboColumn(dr_jsjs, foLeDoc.TzxmJsjsEnum, "jsjs");
            SetComboColumn(lqc_code, foLeDoc.CostCodeEnum, "code");
            SetComboColumn(code, foLeDoc.CollectCodeEnum, "code");

            LayoutLib.SetLayout(this);
            LoadEngineering(foEngineeringRoot, false);
            // 计价信息（Mono 绑定到空表后不再跟随行的改变，故在加载后绑定）
            Label[] labels = { infQdf, infCsf, infQtf, infGf, infAqwm, infZzj };
            string[] columns = { "qdf", "csf", "qtf", "gf", "aqwm", "zzj" };
            for (int i = 0; i < labels.Length; i++)
            {
                // Display-only binding: values are never written back, and 12345.6 shows as
                // "12,345.60元".
                labels[i].DataBindings.Add("Text", foLeDoc.Ds, "Info." + columns[i], true, DataSourceUpdateMode.Never, null, "#,##0.00元");
            }
            // Mono 的绑定不响应 INotifyPropertyChanged，计算值改变时直接写入标签
            PropertyChangedEventHandler calculated = (sender, e) =>
            {
                infQdrj.Text = foLeDoc.Qdrj.ToString("#,##0.00元");
                infJjzb.Text = foLeDoc.Jjzb;
                infZzjd.Text = foLeDoc.Zzjd;
            };
            foLeDoc.PropertyChanged += calculated;
            // Called once because no PropertyChanged has been raised yet for the first project.
            calculated(null, null);

            if (cmbPrice.Items.Count > 0)
            {
                // Selecting the last quarter starts the background load of its price tree; with no
                // quarters none is loaded.
                cmbPrice.SelectedIndex = cmbPrice.Items.Count - 1;
            }
            // 新建的空项目，先为项目命名
            if (foManager.Engineering == "" && foEngineeringRoot.Nodes.Count == 0)
            {
                tvwManage.LabelEdit = true;
                foEngineeringRoot.BeginEdit();
            }
        }

        /// <summary>
        /// The column must already belong to a grid, since its DataGridView is used.
        /// </summary>
        private static void SetComboColumn(DataGridViewComboBoxColumn column, DataTable table, string valueMember)
        {
            column.DataSource = table;
            column.ValueMember = valueMember;
            column.DisplayMember = "describe";
            // Every call adds the handler to the owning grid once more.
            column.DataGridView.CellValueChanged += Common.ComboColumn_CellValueChanged;
        }

        /// <summary>
        /// 工程信息控件的改变事件（加载时暂停）
        /// </summary>
        private void InfoEvents(bool attach)
        {
            // Flat list of triples (control, event name, handler), so its length must stay a
            // multiple of three. Removing works with fresh delegate instances because delegates
            // compare equal on target and method.
            object[] list =
            {
                txtGcmc, "TextChanged", new EventHandler(txtGcmc_TextChanged), txtGcbh, "TextChanged", new EventHandler(txtGcbh_TextChanged),
                cmbQdgf, "SelectedIndexChanged", new EventHandler(cmbQdgf_SelectedIndexChanged),
                cmbZybh, "SelectedIndexChanged", new EventHandler(cmbZybh_SelectedIndexChanged),
                cmbZydh, "SelectedIndexChanged", new EventHandler(cmbZydh_SelectedIndexChanged),
                cmbDedh, "SelectedIndexChanged", new EventHandler(cmbDedh_SelectedIndexChanged),
                rdbIsss, "CheckedChanged", new EventHandler(rdbIsss_CheckedChanged), rdbIstd, "CheckedChanged", new EventHandler(rdbIstd_CheckedChanged),
                nudHlws, "ValueChanged", new EventHandler(nudHlws_ValueChanged), chkZrdw, "CheckedChanged", new EventHandler(chkZrdw_CheckedChanged),
                cmbZbmc, "TextChanged", new EventHandler(cmbZbmc_TextChanged), txtJzmj, "TextChanged", new EventHandler(txtJzmj_TextChanged),
                cmbZbdw, "TextChanged", new EventHandler(cmbZbdw_TextChanged), txtJsdw, "TextChanged", new EventHandler(txtJsdw_TextChanged),
                txtJsfr, "TextChanged", new EventHandler(txtJsfr_TextChanged), txtSgqy, "TextChanged", new EventHandler(txtSgqy_TextChanged),
                txtSgfr, "TextChanged", new EventHandler(txtSgfr_TextChanged), txtZjzx, "TextChanged", new EventHandler(txtZjzx_TextChanged),
                txtZxfr, "TextChanged", new EventHandler(txtZxfr_TextChanged), txtZjs, "TextChanged", new EventHandler(txtZjs_TextChanged),
                txtZgzh, "TextChanged", new EventHandler(txtZgzh_TextChanged), txtZjy, "TextChanged", new EventHandler(txtZjy_TextChanged),
                dtpBzrq, "ValueChanged", new EventHandler(dtpBzrq_ValueChanged), txtFhr, "TextChanged", new EventHandler(txtFhr_TextChanged),
                dtpFhrq, "ValueChanged", new EventHandler(dtpFhrq_ValueChanged), nudSggq, "ValueChanged", new EventHandler(nudSggq_ValueChanged),
                cmbDblx, "SelectedIndexChanged", new EventHandler(cmbDblx_SelectedIndexChanged), nudBzje, "ValueChanged", new EventHandler(nudBzje_ValueChanged),
                txtZlcn, "TextChanged", new EventHandler(txtZlcn_TextChanged), txtXmjl, "TextChanged", new EventHandler(txtXmjl_TextChanged),
                chkNoChange, "CheckedChanged", new EventHandler(chkNoChange_CheckedChanged)
            };
            for (int i = 0; i < list.Length; i += 3)
            {
                // GetEvent returns null for a misspelt event name, and the next line then throws,
                // so names must match the control's real event.
                System.Reflection.EventInfo info = list[i].GetType().GetEvent((string)list[i + 1]);
                if (attach)
                    info.AddEventHandler(list[i], (Delegate)list[i + 2]);
                else
                    info.RemoveEventHandler(list[i], (Delegate)list[i + 2]);
            }
        }

        /// <summary>
        /// 加载工程节点：需要时先保存当前工程，再读入节点文件并刷新窗体
        /// </summary>
        private void LoadEngineering(EngineeringNode en, bool askSave)
        {
            // Only unit projects ask before saving; other levels are saved without asking.
            if (askSave && foLeDoc.HasChanges())
            {
                if (!foLeDoc.Dwgc || MessageBox.Show("工程「" + foLeDoc.Gcmc + "」已修改，是否保存？", "保存", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    foLeDoc.Save();
                }
            }
            // Handlers are detached before the controls are filled, so writing loaded values into
            // them does not echo back into foLeDoc as edits; InfoEvents(true) near the end must
            // stay paired with this call.
            InfoEvents(false);

            // Only the root and single projects are gathered from the tree before their file is
            // read; a unit project's file is read as it is.
            if (en.Type != EngineeringType.Dwgc)
            {
                foManager.GatherTree(en, ApplicationType.Le);
            }
            foLeDoc.Load(foManager.DeCompressDirection + "\\" + en.FileName, true);
            // The previous node is kept so that, once foLoadingNode points at the new node, the
            // old one gets its plain image back and the new one the "_load" image. On the first
            // load the previous node is null, which SetNodeImag ignores.
            EngineeringNode loadingNode = foLoadingNode;
            foLoadingNode = en;
            SetNodeImag(loadingNode);
            SetNodeImag(foLoadingNode);

            txtGcmc.Text = foLeDoc.Gcmc;
            txtGcbh.Text = foLeDoc.Bdbh;
            rdbIsss.Checked = foLeDoc.Isss;
            rdbIsls.Checked = !foLeDoc.Isss;
            rdbIstd.Checked = foLeDoc.Istd;
            rdbIsjy.Checked = !foLeDoc.Istd;
            nudHlws.Value = foLeDoc.Hlws;
            chkZrdw.Checked = foLeDoc.Zrdw;
            cmbZbmc.Text = foLeDoc.Zbmc;
            // Two decimals, for example 1234.5 becomes "1234.50".
            txtJzmj.Text = string.Format("{0:F2}", foLeDoc.Jzmj);
            cmbZbdw.Text = foLeDoc.Zbdw;
            txtJsdw.Text = foLeDoc.Jsdw;
            txtJsfr.Text = foLeDoc.Jsfr;
            txtSgqy.Text = foLeDoc.Sgqy;
            txtSgfr.Text = foLeDoc.Sgfr;
            txtZjzx.Text = foLeDoc.Zjzx;
            txtZxfr.Text = foLeDoc.Zxfr;
            txtZjs.Text = foLeDoc.Zjs;
            txtZgzh.Text = foLeDoc.Zgzh;
            txtZjy.Text = foLeDoc.Zjy;
            dtpBzrq.Value = foLeDoc.Bzrq;
            txtFhr.Text = foLeDoc.Fhr;
            dtpFhrq.Value = foLeDoc.Fhrq;
            nudSggq.Value = foLeDoc.Sggq;
            // An index beyond the item list leaves no selection instead of throwing.
            cmbDblx.SelectedIndex = foLeDoc.Dblx < cmbDblx.Items.Count ? foLeDoc.Dblx : -1;
            nudBzje.Value = foLeDoc.Bzje;
            txtZlcn.Text = foLeDoc.Zlcn;
            txtXmjl.Text = foLeDoc.Xmjl;
            chkNoChange.Checked = foLeDoc.Zjqz;
            // Runs while handlers are detached, so rebuilding the combos does not change the
            // project.
            ShowListBase();

            // 单位工程显示全部Page，项目根另显示工料机汇总（焦点先离开页面，Mono 移除含焦点的页面会出错）
            tvwManage.Select();
            // Pages are cleared and re-added from a fixed list, so the tab order is the same after
            // every load whatever was shown before.
            tabLeDoc.TabPages.Clear();
            foreach (TabPage page in new TabPage[] { tbpInfo, tbpProject, tbpMeasure, tbpOther, tbpCombine, tbpCollect, tbpReport })
            {
                // A unit project shows every page. Other levels drop the unit-only pages, and only
                // the root keeps the combine page. A single project thus shows Info and Report,
                // and the root shows Info, Combine and Report.
                if (foLeDoc.Dwgc || (Array.IndexOf(foMovedPages, page) < 0 && (page != foCombinePage || en == foEngineeringRoot)))
                {
                    tabLeDoc.TabPages.Add(page);
                }
            }
            if (foLeDoc.Dwgc)
            {
                dgvMeasure.DataSource = foLeDoc.GetMeasureView();
                dgvOther.DataSource = new DataView(foLeDoc.Ds.Tables["Other"], "", "index", DataViewRowState.CurrentRows);
                dgvCollect.DataSource = foLeDoc.GetCollectView();
                // The row held belongs to the previously loaded document, and the current row is
                // entered explicitly below.
                foSlqEnteredRow = null;
                if (dgvSepLstQut.CurrentRow != null)
                {
                    dgvSepLstQut_RowEnter(dgvSepLstQut, new DataGridViewCellEventArgs(0, dgvSepLstQut.CurrentRow.Index));
                }
            }
            // The first root of the combine tree must have a child named "cl".
            tvwCombine.SelectedNode = tvwCombine.Nodes[0].Nodes["cl"];
            foreach (TreeNode node in tvwCombine.Nodes)
            {
                // Tags hold the cursor positions of the previous project's categories, which must
                // not be restored against the new project's rows.
                ClearTreeNodeTag(node);
            }

            InfoEvents(true);
            SetThisFormText();
        }

        /// <summary>
        /// 按工程的清单规范显示指引章节、专业、定额及相关目录（不改变工程数据）
        /// </summary>
        private void ShowListBase()
        {
            // Qdk must equal one of the .qdk file names without extension added at load; otherwise
            // nothing is selected and none of the dependent lists are rebuilt.
            cmbQdgf.SelectedItem = foLeDoc.Qdk;
            if (cmbQdgf.SelectedItem == null)
            {
                return;
            }
            using (ListBase listBase = Global.CreateListBase(foLeDoc.Qdk))
            {
                cmbZydh.Items.Clear();
                cmbZydh.Items.AddRange(listBase.GuideArray());
                cmbZydh.SelectedIndex = foLeDoc.Zydh < cmbZydh.Items.Count ? foLeDoc.Zydh : -1;
                cmbZybh.ValueMember = "zybh";
                cmbZybh.DisplayMember = "zylb";
                cmbZybh.DataSource = listBase.ZybhZylbTable();
                cmbZybh.SelectedValue = foLeDoc.Zybh;
                cmbDedh.ValueMember = "dedh";
                cmbDedh.DisplayMember = "demc";
                cmbDedh.DataSource = listBase.DefaultQuotaTable(foLeDoc.Zydh);
                cmbDedh.SelectedValue = foLeDoc.Dedh;
                if (foLeDoc.Dwgc)
                {
                    // The handler is detached while DataSource and the -1 index are set, then
                    // reattached. The final assignment from cmbZybh then raises it exactly once,
                    // or not at all when that index is also -1.
                    cmbList.SelectedIndexChanged -= cmbList_SelectedIndexChanged;
                    cmbList.ValueMember = "zybh";
                    cmbList.DisplayMember = "zylb";
                    cmbList.DataSource = listBase.ZybhZylbTable();
                    cmbList.SelectedIndex = -1;
                    cmbList.SelectedIndexChanged += cmbList_SelectedIndexChanged;
                    // Raises cmbList's handler once with the speciality of the project.
                    cmbList.SelectedIndex = cmbZybh.SelectedIndex;

                    // With the handler detached, setting SelectedValue does not rebuild the
                    // catalogue, so ShowQuotaCatalogue is called once explicitly below.
                    cmbQuota.SelectedIndexChanged -= cmbQuota_SelectedIndexChanged;
                    // The check box switches between the whole quota library and the optional
                    // quotas for Zydh.
                    cmbQuota.DataSource = chkAllQuota.Checked ? QuotaLib.QuotaTable() : listBase.OptionalQuotaTable(foLeDoc.Zydh);
                    cmbQuota.DisplayMember = "demc";
                    cmbQuota.ValueMember = "dedh";
                    cmbQuota.SelectedValue = foLeDoc.Dedh;
                    cmbQuota.SelectedIndexChanged += cmbQuota_SelectedIndexChanged;
                    ShowQuotaCatalogue(foLeDoc.Dedh);

                    tvwMeasure.Nodes.Clear();
                    foreach (TreeNode measureNode in listBase.MeasureTree(-1).Nodes)
                    {
                        tvwMeasure.Nodes.Add(measureNode);
                    }
                    // No change event is raised during load, so the "qfid" handler is run
                    // directly.
                    foLeDoc_EnginneringInfoChanged("qfid");
                    tvwCollectModule.Nodes.Clear();
                    tvwCollectModule.Nodes.Add(listBase.CollectCatalogue());
                    tvwCollectModule.ExpandAll();
                    lblSelectCostRule.Enabled = false;
                }
            }
        }

        /// <summary>
        /// 保存：先保存当前工程，新项目先确定文件名，再写入项目文件
        /// </summary>
        public void Save()
        {
            // The whole-project combine result is written back only when the root is loaded and
            // its combine page is showing, and before the document is saved.
            if (foLoadingNode == foEngineeringRoot && tabLeDoc.SelectedTab == foCombinePage)
            {
                WholeCombineReWrite();
            }
            foLeDoc.Save();
            // A project without a file asks for a name after the document is saved. If the dialog
            // is cancelled, Engineering stays empty and SaveEngineering still runs.
            if (foManager.Engineering == "")
            {
                DetermineEngineeringFileName();
            }
            foManager.SaveEngineering();
            SetThisFormText();
        }

        private void DetermineEngineeringFileName()
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.InitialDirectory = Global.ReadOpenPath();
                dialog.Filter = "好帮手清单文档 (*.gtlx)|*.gtlx|All files (*.*)|*.*";
                dialog.FilterIndex = 1;
                dialog.Title = "保存清单项目";
                // Overwrite is not prompted because existing files are refused by the loop below.
                dialog.OverwritePrompt = false;
                DirectoryInfo info = new DirectoryInfo(foManager.DeCompressDirection);
                // 新建项目以项目名称为文件名，导入的项目以解压目录名（去掉"$"）为文件名
                dialog.FileName = info.Parent.FullName == Global.TempDirection ? foEngineeringRoot.Text + ".gtlx" : info.Name.Substring(1);
                // Repeats until a name for a file that does not exist is accepted, or the dialog
                // is cancelled.
                while (dialog.ShowDialog() == DialogResult.OK)
                {
                    // A name typed with another extension gets .gtlx added, and is refused when that file exists.
                    FileInfo file = new FileInfo(dialog.FileName + (Path.GetExtension(dialog.FileName) != ".gtlx" ? ".gtlx" : ""));
                    if (file.Exists)
                    {
                        // Replace removes ".gtlx" wherever it occurs in the name, not only at the
                        // end.
                        MessageBox.Show(string.Format("项目“{0}”已存在，请重新命名。", file.Name.Replace(".gtlx", "")), "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // The name is cleared so the dialog reopens empty after a refusal.
                        dialog.FileName = "";
                        continue;
                    }
                    foManager.Engineering = file.FullName;
                    Global.SaveOpenPath(file.DirectoryName);
                    break;
                }
            }
        }

        private void LeDocForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The filter is removed first so double-clicks on the tree no longer reach this
            // closing form.
            Application.RemoveMessageFilter(this);
            if (foLeDoc.HasChanges())
            {
                // Documents other than unit projects, and projects without a file, are saved
                // without asking. Closing is never cancelled here.
                if (!foLeDoc.Dwgc || foManager.Engineering == "" || MessageBox.Show("工程「" + foLeDoc.Gcmc + "」已修改，是否保存？", "保存", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    foLeDoc.Save();
                }
            }
            // If the file dialog is cancelled, CloseEngineering still runs with no file name.
            if (foManager.Engineering == "")
            {
                DetermineEngineeringFileName();
            }
            foManager.CloseEngineering();
        }

        /// <summary>
        /// 双击项目树加载节点
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            // Returning true consumes the message, so the tree does not also run its own
            // double-click handling.
            if (m.Msg == 0x0203 && m.HWnd.Equals(tvwManage.Handle))  // WM_LBUTTONDBLCLK
            {
                LoadEngineering((EngineeringNode)tvwManage.SelectedNode, true);
                tsbManageLoad.Enabled = false;
                return true;
            }
            return false;
        }
        #endregion

        #region 项目树
        private void SetEngineeringImag(EngineeringNode node)
        {
            SetNodeImag(node);
            foreach (EngineeringNode child in node.Nodes)
            {
                SetEngineeringImag(child);
            }
        }

        private void SetNodeImag(EngineeringNode node)
        {
            if (node != null)
            {
                // Image key from type plus load state; for a loaded Dwgc node this is "dwgc_load",
                // otherwise "dwgc". The image list must hold both forms for every type.
                node.ImageKey = node.SelectedImageKey = node.Type.ToString().ToLower() + (node == foLoadingNode ? "_load" : "");
            }
        }

        private void SetThisFormText()
        {
            string en = "未命名";
            if (foManager.Engineering != "")
            {
                en = Path.GetFileName(foManager.Engineering);
            }
            else
            {
                DirectoryInfo di = new DirectoryInfo(foManager.DeCompressDirection);
                // An imported project without a file shows its decompression directory name as it
                // is, without the first character dropped when naming the file.
                if (di.Parent.FullName != Global.TempDirection)
                {
                    en = di.Name;
                }
            }
            // foLoadingNode must already be set, so this is called only after a project is loaded.
            Text = string.Format("{0} ：{1}", en, foLoadingNode.Gcmc);
        }

        private void tsbManageLoad_Click(object sender, EventArgs e)
        {
            LoadEngineering((EngineeringNode)tvwManage.SelectedNode, true);
            tsbManageLoad.Enabled = false;
        }

        private void tsbManageDxgc_Click(object sender, EventArgs e)
        {
            AddEngineering(EngineeringType.Dxgc);
        }

        private void tsbManageDwgc_Click(object sender, EventArgs e)
        {
            AddEngineering(EngineeringType.Dwgc);
        }

        /// <summary>
        /// 添加单项/单位工程，继承上级工程的信息；新单位工程带一个分部和一条空清单
        /// </summary>
        private void AddEngineering(EngineeringType type)
        {
            EngineeringNode node = (EngineeringNode)tvwManage.SelectedNode;
            // The loaded parent is saved first so that its file holds current values when its
            // information fields are copied to the new node.
            if (node == foLoadingNode)
            {
                foLeDoc.Save();
            }
            EngineeringNode newNode = foManager.AddEngineering(node, type, LeDoc.NeedCopyInfoFileds(), LeDoc.NeedSetDateFields());
            if (newNode != null)
            {
                node.Expand();
                tvwManage.SelectedNode = newNode;
                LoadEngineering(newNode, true);
                // A new unit project whose file has no separates gets one separate with one empty
                // list, saved at once.
                if (type == EngineeringType.Dwgc && foLeDoc.Ds.Tables["Separate"].Rows.Count == 0)
                {
                    DataRow separate = foLeDoc.AddSeparate(0);
                    foLeDoc.AddList(0, (int)separate["fbid"]);
                    foLeDoc.Save();
                }
                // Label editing is turned on so the new node can be named straight away.
                tvwManage.LabelEdit = true;
                newNode.BeginEdit();
            }
        }

        private void tsbManageDelete_Click(object sender, EventArgs e)
        {
            EngineeringNode node = (EngineeringNode)tvwManage.SelectedNode;
            // True when the deleted node is the loaded node or lies below it.
            bool removeLoading = foLoadingNode == node || foLoadingNode.Nodes.Find(node.Name, true).Length > 0;
            // True when the loaded node is the deleted node or lies below it.
            bool loadingOwner = foLoadingNode == node || node.Nodes.Find(foLoadingNode.Name, true).Length > 0;
            string msg = "确定要删除单位工程「" + node.Gcmc + "」吗？";
            if (node.Type != EngineeringType.Dwgc)
            {
                // A single project or root without children is deleted without confirmation.
                // Deleting at the root removes all children and keeps the root.
                msg = node.Nodes.Count == 0 ? "" : node.Type == EngineeringType.Root
                    ? "在项目的根上执行删除，将删除所有的单项、单位工程，仅保留根。确定要继续吗？"
                    : "单项工程「" + node.Gcmc + "」包含单位工程，确定要继续删除吗？";
            }
            if (msg != "" && MessageBox.Show(msg, "删除工程", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
            {
                return;
            }
            // The loaded unit project is saved before Remove acts on its files.
            if (loadingOwner && foLoadingNode.Type == EngineeringType.Dwgc)
            {
                foLeDoc.Save();
            }
            foManager.Remove(node, Global.RecycleDirection);
            ReloadAfterTreeChange(removeLoading);
        }

        /// <summary>
        /// 项目树改变后：当前工程已被删除则加载选中节点，否则按需重新汇总加载
        /// </summary>
        private void ReloadAfterTreeChange(bool reload)
        {
            // The loaded node is looked up by name; when it is gone, the selected node is loaded
            // without asking to save. With no selection, foLoadingNode still refers to the removed
            // node.
            if (tvwManage.Nodes.Find(foLoadingNode.Name, true).Length == 0)
            {
                if (tvwManage.SelectedNode != null)
                {
                    LoadEngineering((EngineeringNode)tvwManage.SelectedNode, false);
                    tsbManageLoad.Enabled = false;
                }
            }
            else if (reload)
            {
                // Only the document is regathered and reloaded; the information controls are not
                // refilled.
                foManager.GatherTree(foLoadingNode, ApplicationType.Le);
                foLeDoc.Load(foManager.DeCompressDirection + "\\" + foLoadingNode.FileName, true);
            }
        }

        /// <summary>
        /// 复制、剪切、粘贴项目节点需要加密锁
        /// </summary>
        private bool ManageDogLegal()
        {
            foDogLegal = ((MainForm)MdiParent).DogLegal();
            if (!foDogLegal)
            {
                MessageBox.Show("      未发现好帮手软件加密狗，请正确插入！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return foDogLegal;
        }

        private void tsbManageCopy_Click(object sender, EventArgs e)
        {
            if (ManageDogLegal())
            {
                EngineeringNode source = (EngineeringNode)tvwManage.SelectedNode;
                // The loaded document is saved when it is the source or lies inside it, so the
                // copy includes unsaved edits.
                if (foLoadingNode == source || source.Nodes.Find(foLoadingNode.Name, true).Length > 0)
                {
                    foLeDoc.Save();
                }
                foManager.Copy(source, Global.PasteDirection);
            }
        }

        private void tsbManageCut_Click(object sender, EventArgs e)
        {
            if (ManageDogLegal())
            {
                EngineeringNode source = (EngineeringNode)tvwManage.SelectedNode;
                // Reload is needed when the cut node is the loaded node or lies below it, since
                // the loaded summary then changes.
                bool loadingOwner = foLoadingNode == source || foLoadingNode.Nodes.Find(source.Name, true).Length > 0;
                // The loaded document is saved when it is inside the cut subtree, so the copy
                // carries its latest edits.
                if (foLoadingNode == source || source.Nodes.Find(foLoadingNode.Name, true).Length > 0)
                {
                    foLeDoc.Save();
                }
                // A cut is a copy to the paste folder followed by removal to the recycle folder,
                // in that order.
                foManager.Copy(source, Global.PasteDirection);
                foManager.Remove(source, Global.RecycleDirection);
                ReloadAfterTreeChange(loadingOwner);
            }
        }

        private void tsbManagePaste_Click(object sender, EventArgs e)
        {
            if (ManageDogLegal())
            {
                EngineeringNode target = (EngineeringNode)tvwManage.SelectedNode;
                // Nothing is pasted onto a unit project.
                if (target.Type != EngineeringType.Dwgc)
                {
                    foManager.Paste(target, Global.PasteDirection);
                    // Images are reset over the whole target subtree so pasted nodes get their
                    // type images.
                    SetEngineeringImag(target);
                    target.ExpandAll();
                    // Reloads when the root is loaded, or when the paste target is the loaded
                    // node, since either summary includes the pasted nodes.
                    ReloadAfterTreeChange(foLoadingNode == foEngineeringRoot || foLoadingNode == target);
                }
            }
        }
        #endregion

        #region 分部分项
        /// <summary>
        /// 分部分项表当前行对应的分部、清单或子目行
        /// </summary>
        private DataRow CurrentSlq()
        {
            return dgvSepLstQut.CurrentRow == null ? null : foLeDoc.GetSlqDataRow((DataRowView)dgvSepLstQut.CurrentRow.DataBoundItem);
        }

        private static DataRow CurrentRow(DataGridView grid)
        {
            return grid.CurrentRow == null ? null : ((DataRowView)grid.CurrentRow.DataBoundItem).Row;
        }

        private bool IsTable(DataRow row, string tableName)
        {
            return row != null && row.Table.TableName == tableName;
        }

        /// <summary>
        /// 移动光标到分部分项表指定的行
        /// </summary>
        private void SelectSlq(byte band, int id)
        {
            DataView view = foLeDoc.SepLstQutTable.DefaultView;
            for (int i = 0; i < view.Count; i++)
            {
                // Unboxing casts require band to be stored as byte and id as int; any other column
                // type throws InvalidCastException.
                if ((byte)view[i]["band"] == band && (int)view[i]["id"] == id)
                {
                    // The view index is used as the grid row index, so grid rows must be in
                    // DefaultView order.
                    dgvSepLstQut.CurrentCell = dgvSepLstQut.Rows[i].Cells["slq_bh"];
                    SepLstQutRowEnter(view[i]);
                    return;
                }
            }
        }

        private void SelectSlq(DataRow row)
        {
            if (row != null)
            {
                string table = row.Table.TableName;
                // Maps a row to its band and key. For example, a List row with qdid 7 becomes
                // SelectSlq(1, 7), a Separate row uses band 0 with fbid, and a Quota row uses band
                // 2 with zmid.
                SelectSlq((byte)(table == "Separate" ? 0 : table == "List" ? 1 : 2), (int)row[table == "Separate" ? "fbid" : table == "List" ? "qdid" : "zmid"]);
            }
        }

        private void tsbAddSeparate_Click(object sender, EventArgs e)
        {
            DataRow slq = CurrentSlq();
            // A quota takes the fbid of its parent list; with no current row the separate is added
            // with 0.
            int fbid = slq == null ? 0 : (int)(IsTable(slq, "Quota") ? slq.GetParentRow("ListQuota") : slq)["fbid"];
            DataRow separate = foLeDoc.AddSeparate(fbid);
            if (separate != null)
            {
                // A new separate gets one empty list, and that list is selected.
                SelectSlq(foLeDoc.AddList(0, (int)separate["fbid"]));
            }
        }

        private void tsbAddList_Click(object sender, EventArgs e)
        {
            DataRow slq = CurrentSlq();
            // With no current row, a separate is created first so the list has a parent.
            if (slq == null)
            {
                slq = foLeDoc.AddSeparate(0);
            }
            // Under a separate the list is added by fbid; under a list or quota it is added by
            // that row's qdid.
            DataRow list = IsTable(slq, "Separate") ? foLeDoc.AddList(0, (int)slq["fbid"]) : foLeDoc.AddList((int)slq["qdid"], 0);
            SelectSlq(list);
        }

        private void tsbAddQuota_Click(object sender, EventArgs e)
        {
            DataRow slq = CurrentSlq();
            if (IsTable(slq, "List") || IsTable(slq, "Quota"))
            {
                // Separates and empty grids get no quota; a list adds by qdid and a quota adds by
                // zmid.
                SelectSlq(IsTable(slq, "List") ? foLeDoc.AddQuota(0, (int)slq["qdid"]) : foLeDoc.AddQuota((int)slq["zmid"], 0));
            }
        }

        private void tsbSlqDelete_Click(object sender, EventArgs e)
        {
            // Rows are collected before any deletion, because deleting changes the grid's selected
            // rows while iterating them.
            List<DataRow> rows = new List<DataRow>();
            foreach (DataGridViewRow row in dgvSepLstQut.SelectedRows)
            {
                rows.Add(foLeDoc.GetSlqDataRow((DataRowView)row.DataBoundItem));
            }
            // With no selected rows, only the current row is deleted.
            if (rows.Count == 0 && CurrentSlq() != null)
            {
                rows.Add(CurrentSlq());
            }
            foreach (DataRow row in rows)
            {
                // Deleting a separate or list can already have deleted child rows collected in
                // this list, so rows in Deleted state map to "" and match no case.
                switch (row.RowState == DataRowState.Deleted ? "" : row.Table.TableName)
                {
                    case "Separate": foLeDoc.DelSeparate(row); break;
                    case "List": foLeDoc.DelList(row); break;
                    case "Quota": foLeDoc.DelQuota(row); break;
                }
            }
            if (dgvSepLstQut.CurrentRow != null)
            {
                SepLstQutRowEnter((DataRowView)dgvSepLstQut.CurrentRow.DataBoundItem);
            }
        }

        private void tsbSlqRowUp_Click(object sender, EventArgs e)
        {
            MoveSlq(true);
        }

        private void tsbSlqRowDn_Click(object sender, EventArgs e)
        {
            MoveSlq(false);
        }

        private void MoveSlq(bool up)
        {
            DataRow slq = CurrentSlq();
            switch (slq == null ? "" : slq.Table.TableName)
            {
                case "Separate": if (up) foLeDoc.SeparateMoveUp(slq); else foLeDoc.SeparateMoveDn(slq); break;
                case "List": if (up) foLeDoc.ListMoveUp(slq); else foLeDoc.ListMoveDn(slq); break;
                case "Quota": if (up) foLeDoc.QuotaMoveUp(slq); else foLeDoc.QuotaMoveDn(slq); break;
            }
            // The moved row is selected again by its key because its position has changed.
            SelectSlq(slq);
        }

        private void tsbSetAdjust_Click(object sender, EventArgs e)
        {
            DataRow slq = CurrentSlq();
            if (IsTable(slq, "Quota") && (bool)slq["tzxm"])
            {
                foLeDoc.ShowSetAdjustDialog(slq);
            }
        }

        private void tsbSaveAsUserQuota_Click(object sender, EventArgs e)
        {
            DataRow slq = CurrentSlq();
            // Only quota rows are extracted, and ExtractQuotaItem may return null; each Dedh has
            // its own user quota file.
            QuotaItem item = IsTable(slq, "Quota") ? foLeDoc.ExtractQuotaItem(slq) : null;
            if (item != null)
            {
                using (UserQuota userQuota = new UserQuota(Global.UserQuotaFile(item.Dedh)))
                {
                    userQuota.Add(item);
                    userQuota.Save();
                }
                QuotaCatalogueNode node = tvwQuotaCatalogue.SelectedNode as QuotaCatalogueNode;
                // The quota list is refreshed only when it is currently showing the user quotas of
                // the same Dedh.
                if (node != null && node.Type == QuotaCatalogueNodeType.UserQuota && node.Dedh == item.Dedh)
                {
                    ShowQuotaList(node);
                }
            }
        }

        private void tsbFontColor_Click(object sender, EventArgs e)
        {
            using (ColorDialog dialog = new ColorDialog())
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    foreach (DataGridViewRow row in dgvSepLstQut.SelectedRows)
                    {
                        foLeDoc.GetSlqDataRow((DataRowView)row.DataBoundItem)["fclr"] = dialog.Color.ToArgb();
                    }
                    dgvSepLstQut.Invalidate();
                }
            }
        }

        private void tsbCopyListQuota_Click(object sender, EventArgs e)
        {
            List<DataRow> rows = new List<DataRow>();
            foreach (DataGridViewRow row in dgvSepLstQut.SelectedRows)
            {
                DataRow slq = foLeDoc.GetSlqDataRow((DataRowView)row.DataBoundItem);
                if (!IsTable(slq, "Separate"))
                {
                    // Each row is inserted at the front, so the copy order is the reverse of the
                    // SelectedRows order. Separate rows are never copied.
                    rows.Insert(0, slq);
                }
            }
            if (rows.Count == 0 && CurrentSlq() != null && !IsTable(CurrentSlq(), "Separate"))
            {
                rows.Add(CurrentSlq());
            }
            foLeDoc.ListQuotaClipBoard_Copy(rows, ((MainForm)MdiParent).global_ListQuotaClipBoard);
            // The clipboard lives on MainForm, so a paste can go to another open document.
            tsbPasteListQuota.Enabled = rows.Count > 0;
        }

        private void tsbPasteListQuota_Click(object sender, EventArgs e)
        {
            DataRow slq = CurrentSlq();
            if (slq != null)
            {
                // Paste position follows the current row type. For a separate, only fbid is set.
                // For a list, only qdid is set. For a quota, zmid and its own qdid are set.
                int fbid = IsTable(slq, "Separate") ? (int)slq["fbid"] : 0;
                int zmid = IsTable(slq, "Quota") ? (int)slq["zmid"] : 0;
                int qdid = IsTable(slq, "Separate") ? 0 : (int)slq["qdid"];
                foLeDoc.ListQuotaClipBoard_Paste(((MainForm)MdiParent).global_ListQuotaClipBoard, fbid, qdid, zmid);
                // The whole project is recalculated after every paste.
                foLeDoc.WholeCalc();
            }
        }

        /// <summary>
        /// 查询定额：在定额列表中列出当前定额中名称含有输入文字的子目
        /// </summary>
        private void tsbQuotaFind_Click(object sender, EventArgs e)
        {
            string dedh = cmbQuota.SelectedValue as string ?? foLeDoc.Dedh;
            // InputBox returns "" on cancel, which ends the search.
            string word = Microsoft.VisualBasic.Interaction.InputBox("名称中含有：", "查询定额", "").Trim();
            if (word == "" || !QuotaLib.IsExist(dedh))
                return;
            rdbQuota.Checked = true;
            lvwQuotaItem.Items.Clear();
            // Column 3 is retitled because other lists reuse it with a different header.
            lvwQuotaItem.Columns[3].Text = "基价";
            using (Quota quota = QuotaLib.CreateQuota(dedh))
            {
                foreach (BasicQuotaItem item in quota.FindQuotaByWord(word))
                {
                    QuotaViewItem viewItem = new QuotaViewItem(item.Debh, dedh, QuotaViewItemType.Quota) { Name = item.Deid.ToString(), ToolTipText = item.Gznr };
                    viewItem.SubItems.AddRange(new string[] { item.Xmmc, item.Dedw, item.Dedj.ToString("f2") });
                    lvwQuotaItem.Items.Add(viewItem);
                }
            }
        }

        /// <summary>
        /// 沿目录路径（自上而下的目录号）在树中逐级找到节点，未加载下级的节点先加载；找不到时为 null
        /// </summary>
        private static TreeNode FindPath(TreeView tree, IEnumerable<int> path, Action<TreeNode> addChildren)
        {
            TreeNode node = null;
            foreach (int id in path)
            {
                // Children are loaded only when a node has none, so a node without children is
                // asked again on every visit.
                if (node != null && node.Nodes.Count == 0)
                    addChildren(node);
                // Search by key in one level only; node names must be the catalogue ids as text,
                // for example path 3, 12, 40.
                TreeNode[] nodes = (node == null ? tree.Nodes : node.Nodes).Find(id.ToString(), false);
                if (nodes.Length == 0)
                    return null;
                node = nodes[0];
            }
            return node;
        }

        /// <summary>
        /// 在清单目录树中找到当前清单（子目所在的清单）
        /// </summary>
        private void tsbFindListInTree_Click(object sender, EventArgs e)
        {
            DataRow slq = CurrentSlq();
            DataRow list = IsTable(slq, "Quota") ? slq.GetParentRow("ListQuota") : slq;
            // qdbm is passed by ref, and the value QdbmToMlid leaves in it is the key later
            // searched under the found catalogue node.
            string qdbm = IsTable(list, "List") ? (string)list["bh"] : "";
            using (ListBase listBase = Global.CreateListBase(foLeDoc.Qdk))
            {
                // An mlid of zero or less means the list code was not found in the library.
                int mlid = qdbm == "" ? 0 : listBase.QdbmToMlid(ref qdbm);
                if (mlid > 0)
                {
                    rdbList.Checked = true;
                    // The speciality is switched before the path search so the catalogue tree
                    // belongs to that speciality.
                    cmbList.SelectedValue = listBase.MlidToZybh(mlid);
                    TreeNode node = FindPath(tvwListCatalogue, listBase.GetQdmlPath(mlid), parent => listBase.AddCatalogueNode((ListCatalogueNode)parent));
                    TreeNode[] items = node == null ? new TreeNode[0] : node.Nodes.Find(qdbm, false);
                    if (items.Length > 0)
                    {
                        tvwListCatalogue.SelectedNode = items[0];
                        items[0].EnsureVisible();
                        return;
                    }
                }
            }
            // Reached on every failure path; success returns early.
            MessageBox.Show("未在清单库中查找到指定的清单项目。", "消息", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// 在定额目录树中找到当前子目，并在定额列表中选中它
        /// </summary>
        private void tsbFindQuotaInTree_Click(object sender, EventArgs e)
        {
            DataRow quota = CurrentQuota();
            string dedh = quota == null || (string)quota["bh"] == "" ? "" : (string)quota["dedh"];
            if (QuotaLib.IsExist(dedh))
            {
                rdbQuota.Checked = true;
                cmbQuota.SelectedValue = dedh;
                // Setting SelectedValue only raises the combo's handler when dedh is in its
                // current list (for example, not in the optional list of another speciality), so
                // the catalogue is shown explicitly in that case.
                if (cmbQuota.SelectedValue as string != dedh)
                    ShowQuotaCatalogue(dedh);
                QuotaCatalogueNode node;
                using (Quota library = QuotaLib.CreateQuota(dedh))
                {
                    // The library is disposed after the search; the nodes it added stay in the
                    // tree.
                    node = (QuotaCatalogueNode)FindPath(tvwQuotaCatalogue, library.GetDemlPath((int)quota["mlid"]), parent => library.AddCatalogueNode((QuotaCatalogueNode)parent));
                }
                if (node != null)
                {
                    tvwQuotaCatalogue.SelectedNode = node;
                    node.EnsureVisible();
                    ShowQuotaList(node);
                    ListViewItem[] items = lvwQuotaItem.Items.Find(quota["deid"].ToString(), false);
                    if (items.Length > 0)
                    {
                        items[0].Selected = true;
                        items[0].EnsureVisible();
                        return;
                    }
                }
            }
            MessageBox.Show("未在定额库中查找到指定的定额子目。", "消息", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void tsbImportExcel_Click(object sender, EventArgs e)
        {
            ImportExcel();
        }

        private void tsbAutoSetQuotaItem_Click(object sender, EventArgs e)
        {
            foLeDoc.AutoSetQuotaItem(true);
        }

        private void tsbPromoteQuota_Click(object sender, EventArgs e)
        {
            DataRow slq = CurrentSlq();
            if (slq != null && !IsTable(slq, "Separate"))
            {
                foLeDoc.ShowPromoteQuota(slq);
            }
        }

        private void tsbSelectCost_Click(object sender, EventArgs e)
        {
            DataRow slq = CurrentSlq();
            foLeDoc.ShowSelectCostDialog(IsTable(slq, "Quota") ? slq : null);
        }

        private void btnPromoteCost_Click(object sender, EventArgs e)
        {
            DataRow slq = CurrentSlq();
            if (IsTable(slq, "Quota"))
            {
                foLeDoc.ShowPromoteCostDialog(slq);
            }
        }

        private void cmsSepLstQut_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The menu is closed before the action so dialogs do not open over it.
            cmsSepLstQut.Close();
            DataRow slq = CurrentSlq();
            switch (e.ClickedItem.Name)
            {
                case "cmiAdjustQddj":
                    if (IsTable(slq, "List")) foLeDoc.AdjustDirectDj(slq);
                    break;
                case "cmiDorletorFormula":
                    if (slq != null) foLeDoc.ShowDorletorFomulaDialog((DataRowView)dgvSepLstQut.CurrentRow.DataBoundItem);
                    break;
                default:
                    // A menu item maps to the toolbar button with the same suffix, for example
                    // "cmiAddList" to "tsbAddList"; without such a button nothing happens.
                    ToolStripItem item = tlsProject.Items["tsb" + e.ClickedItem.Name.Substring(3)];
                    if (item != null) item.PerformClick();
                    break;
            }
        }

        /// <summary>
        /// 试用版清单行数超过限制时禁止修改工程量
        /// </summary>
        private bool DogIllegalAndListRowsMore()
        {
            bool flag = false;
            // The dongle is checked only above ten list rows, so eleven rows without a dongle
            // block editing.
            if (foLeDoc.ListRowCount() > 10)
            {
                foDogLegal = ((MainForm)MdiParent).DogLegal();
                if (!foDogLegal)
                {
                    flag = true;
                    MessageBox.Show("      试用版清单数量超过限制行数，禁止编辑工程量！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return flag;
        }
        #endregion

        #region 子目详细、单价计算表、项目特征
        private DataRow CurrentQuota()
        {
            DataRow slq = CurrentSlq();
            return IsTable(slq, "Quota") ? slq : null;
        }

        private void ZmlbChanged(object sender, EventArgs e)
        {
            DataRow quota = CurrentQuota();
            if (quota != null)
            {
                quota["zmlb"] = (byte)cmbZmlb.SelectedIndex;
            }
        }

        private void QuotaRateChanged(object sender, EventArgs e)
        {
            DataRow quota = CurrentQuota();
            if (quota != null)
            {
                quota["rgxs"] = nudRgxs.Value;
                quota["clxs"] = nudClxs.Value;
                quota["jxxs"] = nudJxxs.Value;
                // The quota is recalculated first and then gathered into its list.
                foLeDoc.CalcQuota(quota);
                foLeDoc.QdGather();
            }
        }

        private void LockCostChanged(object sender, EventArgs e)
        {
            DataRow quota = CurrentQuota();
            if (quota != null)
            {
                quota["sdqf"] = chkLockCost.Checked;
            }
        }

        private void tsbDrAppend_Click(object sender, EventArgs e)
        {
            DataRow slq = CurrentSlq();
            if (tabProject.SelectedTab == tpgDetail && IsTable(slq, "Quota"))
                foLeDoc.AddDetail(slq, true);
            else if (tabProject.SelectedTab == tpgCost && IsTable(slq, "Quota"))
                foLeDoc.AddCost(slq);
            else if (tabProject.SelectedTab == tpgFeature && IsTable(slq, "List"))
                foLeDoc.AddFeature(slq);
        }

        private void tsbDrDelete_Click(object sender, EventArgs e)
        {
            if (tabProject.SelectedTab == tpgDetail && dgvDetail.CurrentRow != null)
                foLeDoc.DelDetail(foLeDoc.GetDetailRow((int)((DataRowView)dgvDetail.CurrentRow.DataBoundItem)["id"]));
            else if (tabProject.SelectedTab == tpgCost && dgvCost.CurrentRow != null)
                foLeDoc.DelCost(CurrentRow(dgvCost));
            else if (tabProject.SelectedTab == tpgFeature && dgvFeature.CurrentRow != null)
                foLeDoc.DelFeature(CurrentRow(dgvFeature));
        }

        private void tsbRecovery_Click(object sender, EventArgs e)
        {
            if (dgvDetail.CurrentRow != null)
            {
                DataRowView view = (DataRowView)dgvDetail.CurrentRow.DataBoundItem;
                // Band 0 is a detail row; any other band is a resolve row.
                if ((byte)view["band"] == 0)
                    foLeDoc.RecoveryDetail(foLeDoc.GetDetailRow((int)view["id"]));
                else
                    foLeDoc.RecoveryResolve(foLeDoc.GetResolveRow((int)view["id"]));
                SetDetailTool(dgvDetail, dgvDetail.CurrentRow);
                dgvDetail.Invalidate();
            }
        }

        private void tsbDrRowUp_Click(object sender, EventArgs e)
        {
            if (tabProject.SelectedTab == tpgCost && dgvCost.CurrentRow != null)
                foLeDoc.CostMoveUp(CurrentRow(dgvCost));
            else if (tabProject.SelectedTab == tpgFeature && dgvFeature.CurrentRow != null)
                foLeDoc.FeatureMoveUp(CurrentRow(dgvFeature));
        }

        private void tsbDrRowDn_Click(object sender, EventArgs e)
        {
            if (tabProject.SelectedTab == tpgCost && dgvCost.CurrentRow != null)
                foLeDoc.CostMoveDn(CurrentRow(dgvCost));
            else if (tabProject.SelectedTab == tpgFeature && dgvFeature.CurrentRow != null)
                foLeDoc.FeatureMoveDn(CurrentRow(dgvFeature));
        }
        #endregion

        #region 措施项目
        private void tsbAddMeasure_Click(object sender, EventArgs e)
        {
            foLeDoc.AddMeasure(CurrentRow(dgvMeasure));
        }

        private void tlsDelMeasure_Click(object sender, EventArgs e)
        {
            if (dgvMeasure.CurrentRow != null)
                foLeDoc.DelMeasure(CurrentRow(dgvMeasure));
        }

        private void tsbMeasureRowMoveUp_Click(object sender, EventArgs e)
        {
            if (dgvMeasure.CurrentRow != null)
                foLeDoc.MeasureRowMoveUp(CurrentRow(dgvMeasure));
        }

        private void tsbMeasureRowMoveDn_Click(object sender, EventArgs e)
        {
            if (dgvMeasure.CurrentRow != null)
                foLeDoc.MeasureRowMoveDn(CurrentRow(dgvMeasure));
        }

        /// <summary>
        /// 将措施项目节点加入措施项目表
        /// </summary>
        private void AddMeasureNode(MeasureNode node)
        {
            // Nodes without Csxm, such as category nodes, add nothing.
            if (node != null && node.Csxm != null)
            {
                DataRow measure = foLeDoc.AddMeasure(CurrentRow(dgvMeasure));
                measure["bm"] = node.Csxm.Qdbm;
                measure["mc"] = node.Csxm.Qdmc;
            }
        }

        private void lklSelectMeasureNode_LinkClicked(object sender, EventArgs e)
        {
            AddMeasureNode(tvwMeasure.SelectedNode as MeasureNode);
        }

        private void lklBatchMeasureNodes_LinkClicked(object sender, EventArgs e)
        {
            // Only direct children of the selected node are added.
            if (tvwMeasure.SelectedNode != null)
            {
                foreach (TreeNode node in tvwMeasure.SelectedNode.Nodes)
                {
                    AddMeasureNode(node as MeasureNode);
                }
            }
        }

        private void lklSelectMeasureRate_LinkClicked(object sender, EventArgs e)
        {
            if (lvwMeasureRate.SelectedItems.Count > 0 && dgvMeasure.CurrentRow != null)
            {
                foLeDoc.InputFormulaRate(CurrentRow(dgvMeasure), (FormulaRate)lvwMeasureRate.SelectedItems[0].Tag);
            }
        }
        #endregion

        #region 其它项目
        private void dgvOther_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            // A row being removed has no bound item any more.
            if (dgvOther.Rows[e.RowIndex].DataBoundItem == null)
                return;
            DataRow other = ((DataRowView)dgvOther.Rows[e.RowIndex].DataBoundItem).Row;
            dgvOtherSub.DataSource = foLeDoc.GetOtherSubView(other);
            // The handler is detached so showing the flag does not write it back and recalculate.
            chkOtherHaveSub.CheckedChanged -= chkOtherHaveSub_CheckedChanged;
            chkOtherHaveSub.Checked = (bool)other["have"];
            chkOtherHaveSub.CheckedChanged += chkOtherHaveSub_CheckedChanged;
            tlsOtherSub.Enabled = (bool)other["have"];
        }

        private void chkOtherHaveSub_CheckedChanged(object sender, EventArgs e)
        {
            DataRow other = CurrentRow(dgvOther);
            if (other != null)
            {
                other["have"] = chkOtherHaveSub.Checked;
                tlsOtherSub.Enabled = chkOtherHaveSub.Checked;
                foLeDoc.CalcOther();
            }
        }

        private void tsbAddOther_Click(object sender, EventArgs e)
        {
            foLeDoc.AddOther();
        }

        private void tsbDelOther_Click(object sender, EventArgs e)
        {
            foLeDoc.DelOther(CurrentRow(dgvOther));
            // 删除的行已不再进入，此处显示新的当前行
            if (dgvOther.CurrentRow != null)
                dgvOther_RowEnter(dgvOther, new DataGridViewCellEventArgs(0, dgvOther.CurrentRow.Index));
        }

        private void tsbOtherRowUp_Click(object sender, EventArgs e)
        {
            if (dgvOther.CurrentRow != null)
                foLeDoc.OtherMoveUp(CurrentRow(dgvOther));
        }

        private void tsbOtherRowDn_Click(object sender, EventArgs e)
        {
            if (dgvOther.CurrentRow != null)
                foLeDoc.OtherMoveDn(CurrentRow(dgvOther));
        }

        private void tsbAddOtsub_Click(object sender, EventArgs e)
        {
            DataRow other = CurrentRow(dgvOther);
            if (other != null)
                foLeDoc.AddOtherSub((int)other["otid"], 0);
        }

        private void tsbDelOtsub_Click(object sender, EventArgs e)
        {
            foLeDoc.DelOtherSub(CurrentRow(dgvOtherSub));
        }

        private void tsbOtsubRowUp_Click(object sender, EventArgs e)
        {
            if (dgvOtherSub.CurrentRow != null)
                foLeDoc.OtherSubMoveUp(CurrentRow(dgvOtherSub));
        }

        private void tsbOtsubRowDn_Click(object sender, EventArgs e)
        {
            if (dgvOtherSub.CurrentRow != null)
                foLeDoc.OtherSubMoveDn(CurrentRow(dgvOtherSub));
        }
        #endregion

        #region 工料机汇总、材料价格
        private void tabLeDoc_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabLeDoc.SelectedTab == foCombinePage)
            {
                // The root recombines every time the page opens; other levels analyse only when
                // NeedAnalyse is set.
                if (foLoadingNode == foEngineeringRoot)
                    WholeCombine();
                else if (foLeDoc.NeedAnalyse)
                    foLeDoc.Analyse();
                DrawCombineGrid(tvwCombine.SelectedNode, true);
            }
            else if (tabLeDoc.SelectedTab == tbpReport)
            {
                BuildReportTree();
            }
        }

        /// <summary>
        /// 离开单位工程的分部分项或工料机汇总：改过的子目重新汇总到清单，需要时重新分析工料机，并重算措施、甲供与费用汇总
        /// </summary>
        private void tabLeDoc_Deselected(object sender, TabControlEventArgs e)
        {
            // Runs only for unit projects with changes: lists are gathered from quotas first and
            // the summary is calculated last.
            if (foLeDoc.Dwgc && (e.TabPage == foCombinePage || e.TabPage == tbpProject) && foLeDoc.HasChanges())
            {
                foLeDoc.QdGather();
                if (foLeDoc.NeedAnalyse)
                    foLeDoc.Analyse();
                foLeDoc.CalcMeasure();
                foLeDoc.CalcJgf();
                foLeDoc.CalcCollect();
            }
        }

        private void tvwCombine_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (tabLeDoc.SelectedTab == foCombinePage)
            {
                DrawCombineGrid(e.Node, true);
            }
        }

        /// <summary>
        /// 按选中的分类重绘工料机表；reload 时光标回到该分类上次所在的行列
        /// </summary>
        private void DrawCombineGrid(TreeNode node, bool reload)
        {
            DataView dv = foLeDoc.GetCombineView(node.Name);
            // Redraw is off while every row is styled so the grid paints once, at the Refresh
            // below.
            grdCombine.AutoRedraw = false;
            // Row 0 is the header, so 25 view rows give 26 grid rows, with data in rows 1 to 25.
            grdCombine.Rows = dv.Count + 1;
            for (int i = 1; i < grdCombine.Rows; i++)
            {
                SetCombineRowStyle(dv, i);
            }
            grdCombine.AutoRedraw = true;
            grdCombine.Refresh();
            // A Point tag stores the last position for this category: X is the cbid of the
            // material row and Y the column. Tags are cleared on every project load.
            if (reload && node.Tag is Point)
            {
                Point point = (Point)node.Tag;
                for (int i = 0; i < dv.Count; i++)
                {
                    if ((int)dv[i]["cbid"] == point.X)
                    {
                        grdCombine.Range(i + 1, point.Y, i + 1, point.Y).SelectCells();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 工料机表的行样式：改过价格的显示为蓝色；未计价的人工机械材料不可编辑
        /// </summary>
        private void SetCombineRowStyle(DataView dv, int row)
        {
            // Grid rows are 1-based with a header at 0, while view rows are 0-based, hence row -
            // 1.
            if (row > 0 && row - 1 < dv.Count)
            {
                DataRowView drv = dv[row - 1];
                bool locked = (bool)drv["iswz"] && (byte)drv["clbz"] > 1;
                // Order matters here: columns 1 to 15 are first locked or unlocked as a whole,
                // then columns 3 to 6 and column 8 are always locked, and column 9 opens only for
                // unlocked rows whose clbz is 3 or more. Moving the whole-row line after these
                // would undo them.
                grdCombine.Range(row, 1, row, 15).Locked = locked;
                grdCombine.Range(row, 3, row, 6).Locked = true;
                grdCombine.Cell(row, 8).Locked = true;
                grdCombine.Cell(row, 9).Locked = locked || (byte)drv["clbz"] < 3;
                grdCombine.Cell(row, 7).BackColor = Color.WhiteSmoke;
                // Prices changed from cljg are shown in blue; the colour is recomputed whenever
                // scjg is written.
                grdCombine.Range(row, 6, row, 8).ForeColor = (decimal)drv["scjg"] != (decimal)drv["cljg"] ? Color.Blue : Color.Black;
            }
        }

        private void cmbPrice_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A change made while the worker is busy is dropped, leaving the tree of the earlier
            // quarter.
            if (!AsyncPriceTree.IsBusy)
            {
                AsyncPriceTree.RunWorkerAsync(cmbPrice.Text);
            }
        }

        private void AsyncPriceTree_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs off the UI thread; the tree node is only added to the TreeView in
            // RunWorkerCompleted.
            e.Result = PriceLib.PriceCatalogue((string)e.Argument);
        }

        private void AsyncPriceTree_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The tree is cleared even when loading fails.
            tvwPrice.Nodes.Clear();
            if (e.Error == null && e.Result != null)
            {
                tvwPrice.Nodes.Add((TreeNode)e.Result);
                tvwPrice.Nodes[0].Expand();
            }
        }

        private void tvwPrice_AfterSelect(object sender, TreeViewEventArgs e)
        {
            PriceLib.CatalogueNode node = e.Node as PriceLib.CatalogueNode;
            if (node != null)
            {
                // The table is disposed after ShowPrice, which has already copied its values into
                // the list items.
                using (DataTable dt = PriceLib.PriceTable(cmbPrice.Text, node.Mlid))
                {
                    ShowPrice(dt);
                }
            }
        }

        private void AsyncPrice_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = PriceLib.SeekPrice((PriceLib.QueryArgs)e.Argument);
        }

        private void AsyncPrice_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                ShowPrice((DataTable)e.Result);
            }
        }

        /// <summary>
        /// 显示材料价格：名称、单位、价格、增值税率（不含税价格库）、含税价格
        /// </summary>
        private void ShowPrice(DataTable dt)
        {
            lvwPrice.Items.Clear();
            // A zzsl column marks a price table without tax: scjg is then the pre-tax price and
            // the with-tax price is derived from the rate.
            bool noTax = dt.Columns.Contains("zzsl");
            foreach (DataRow row in dt.Rows)
            {
                decimal price = Convert.ToDecimal(row["scjg"]);
                decimal rate = noTax ? Convert.ToDecimal(row["zzsl"]) : 0M;
                ListViewItem item = lvwPrice.Items.Add(Convert.ToString(row["clmc"]));
                item.SubItems.Add(Convert.ToString(row["cldw"]));
                item.SubItems.Add(noTax ? price.ToString("F2") : "");
                // Shown as, for example, "13%" for 13 and "9.5%" for 9.5.
                item.SubItems.Add(noTax ? rate.ToString("0.##") + "%" : "");
                // For price 100 and rate 13, this gives 100 × 1.13 = "113.00".
                item.SubItems.Add((price * (1 + rate / 100)).ToString("F2"));
                item.SubItems.Add(Convert.ToString(row["flsy"]));
                // The tag is {price without tax, price with tax}. For a price of 100 at a rate of
                // 13, the tag is {100, 113}. Without a zzsl column the rate is 0, so both entries
                // equal the listed price.
                item.Tag = new decimal[] { noTax ? price : price / (1 + rate / 100), price * (1 + rate / 100) };
            }
        }

        /// <summary>
        /// 将选中的信息价（不含税或含税）用作当前材料的实用价
        /// </summary>
        private void UsePrice(bool bhsjg)
        {
            // Row 0 means either the header or no active cell; both are ignored.
            int row = grdCombine.ActiveCell == null ? 0 : grdCombine.ActiveCell.Row;
            if (lvwPrice.SelectedItems.Count > 0 && row > 0)
            {
                DataView dv = foLeDoc.GetCombineView(tvwCombine.SelectedNode.Name);
                decimal[] prices = (decimal[])lvwPrice.SelectedItems[0].Tag;
                // Rounding is away from zero, so 112.345 becomes 112.35 where the default banker's
                // rounding would give 112.34.
                dv[row - 1]["scjg"] = decimal.Round(prices[bhsjg ? 0 : 1], 2, MidpointRounding.AwayFromZero);
                grdCombine.Cell(row, 7).Refresh();
                grdCombine.Cell(row, 8).Refresh();
                // The row is restyled because its colour and lock state depend on the price just
                // written.
                SetCombineRowStyle(dv, row);
            }
        }
        #endregion

        #region 费用汇总
        private void tsbCollectInsertRow_Click(object sender, EventArgs e)
        {
            DataRow collect = CurrentRow(dgvCollect);
            if (collect != null)
                foLeDoc.AddCollect((int)collect["fyid"]);
        }

        private void tsbCollectAppendSub_Click(object sender, EventArgs e)
        {
            DataRow collect = CurrentRow(dgvCollect);
            if (collect != null)
                foLeDoc.AddSubCollect((int)collect["fyid"]);
        }

        private void tsbCollectDeleteRow_Click(object sender, EventArgs e)
        {
            DataRow collect = CurrentRow(dgvCollect);
            if (collect != null)
                foLeDoc.DelCollect(collect);
        }

        private void tsbCollectRowMoveUp_Click(object sender, EventArgs e)
        {
            DataRow collect = CurrentRow(dgvCollect);
            if (collect != null)
                foLeDoc.CollectRowMoveUp(collect);
        }

        private void tsbCollectRowMoveDn_Click(object sender, EventArgs e)
        {
            DataRow collect = CurrentRow(dgvCollect);
            if (collect != null)
                foLeDoc.CollectRowMoveDn(collect);
        }
        #endregion

        #region 进度条
        private void foLeDoc_ProgressBarEvent(bool visible, int maximum, int value, string label)
        {
            MainForm mdiParent = (MainForm)MdiParent;
            // The bar is shown on every event. The visible flag only starts the timer that hides
            // it 2000 ms later.
            mdiParent.tsbProgressBar.Visible = true;
            // Maximum is set before Value because Value must lie between Minimum and Maximum or
            // the assignment throws.
            mdiParent.tsbProgressBar.Maximum = maximum;
            mdiParent.tsbProgressBar.Value = value;
            // A value of 0 marks the start of an operation: the label and wait cursor are set only
            // then.
            if (value == 0)
            {
                mdiParent.tsbProgressLabel.Visible = true;
                mdiParent.tsbProgressLabel.Text = label;
                // The tool strip is repainted at once so the label appears before the work
                // continues.
                mdiParent.MainTool.Refresh();
                Cursor = Cursors.WaitCursor;
            }
            if (!visible)
            {
                Timer.Interval = 2000;
                Timer.Enabled = true;
                Cursor = Cursors.Default;
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            MainForm mdiParent = (MainForm)MdiParent;
            mdiParent.tsbProgressBar.Visible = false;
            mdiParent.tsbProgressLabel.Visible = false;
            Timer.Enabled = false;
        }
        #endregion

        #region 报表
        /// <summary>
        /// 报表类型：单位工程分清单编制与清单报价，项目及单项工程为汇总
        /// </summary>
        private ReportType CurrentReportType
        {
            get
            {
                // Unit projects choose between Tb and Zb by the radio button; the root uses Xm and
                // single projects use Dx.
                if (foLeDoc.Dwgc)
                    return rdbQdbj.Checked ? ReportType.Tb : ReportType.Zb;
                return foLoadingNode.Type == EngineeringType.Root ? ReportType.Xm : ReportType.Dx;
            }
        }

        private void BuildReportTree()
        {
            tvwReport.Nodes.Clear();
            if (File.Exists(ReportTree.ReportsXml))
            {
                // AfterCheck is detached while the tree is built, so restoring saved check states
                // is not written back through SaveCheck.
                tvwReport.AfterCheck -= tvwReport_AfterCheck;
                tvwReport.Nodes.Add(ReportTree.ReportNode(CurrentReportType));
                tvwReport.ExpandAll();
                tvwReport.AfterCheck += tvwReport_AfterCheck;
            }
        }

        private void rdbQdbj_CheckedChanged(object sender, EventArgs e)
        {
            // Both radios raise this handler, so the tree is rebuilt only for the one that became
            // checked.
            if (((RadioButton)sender).Checked)
            {
                BuildReportTree();
            }
        }

        private void tvwReport_AfterCheck(object sender, TreeViewEventArgs e)
        {
            ReportNode node = (ReportNode)e.Node;
            // Check states are stored per report type and rdlc name.
            ReportTree.SaveCheck(CurrentReportType, node.Rdlc, node.Checked);
        }

        private void tvwReport_AfterSelect(object sender, TreeViewEventArgs e)
        {
            ShowReport(e.Node as ReportNode);
        }

        private void chkDyrj_CheckedChanged(object sender, EventArgs e)
        {
            ShowReport(tvwReport.SelectedNode as ReportNode);
        }

        /// <summary>
        /// 报表需要的数据、格式和参数
        /// </summary>
        private void PrepareReport(ReportNode node)
        {
            FillReportTable(node.Table);
            string path = string.Format("{0}\\{1}.rdlc", Global.ReportDirection, node.Rdlc);
            // The rdlc file is rewritten using Hlws before ReportPath is set, so the viewer loads
            // the adjusted layout.
            if (node.Gcyl)
                Common.ResetRdlcFormat(path, "gcyl", foLeDoc.Hlws);
            // The embedded resource is cleared so the report is taken from ReportPath.
            reportViewer.LocalReport.ReportEmbeddedResource = null;
            reportViewer.LocalReport.ReportPath = path;
            foreach (ReportParameterInfo info in reportViewer.LocalReport.GetParameters())
            {
                // A parameter named "gcmc" is looked up as the property "Gcmc". Parameter names
                // must be at least one character long.
                string name = info.Name.Substring(0, 1).ToUpper() + info.Name.Substring(1);
                // dyrj and dyrq come from the check boxes as "True" or "False". Parameters with no
                // matching property get "".
                string value = info.Name == "dyrj" ? chkDyrj.Checked.ToString() : info.Name == "dyrq" ? chkDyrq.Checked.ToString()
                    : Common.ContainProperty(foLeDoc, name) ? Convert.ToString(typeof(LeDoc).GetProperty(name).GetValue(foLeDoc, null)) : "";
                reportViewer.LocalReport.SetParameters(new ReportParameter(info.Name, value));
            }
            reportViewer.LocalReport.DataSources.Clear();
            // The data source name is the table name, so it must match the dataset name inside the
            // rdlc.
            reportViewer.LocalReport.DataSources.Add(new ReportDataSource(node.Table, ReportDs.Tables[node.Table]));
        }

        private void ShowReport(ReportNode node)
        {
            if (node != null && !string.IsNullOrEmpty(node.Rdlc))
            {
                PrepareReport(node);
                reportViewer.SetDisplayMode(DisplayMode.PrintLayout);
                reportViewer.RefreshReport();
            }
        }

        private List<ReportNode> CheckedReports(TreeNodeCollection nodes, List<ReportNode> list)
        {
            foreach (ReportNode node in nodes)
            {
                // Folder nodes without an Rdlc are never collected, but their children are still
                // visited, giving depth-first order.
                if (node.Checked && !string.IsNullOrEmpty(node.Rdlc))
                    list.Add(node);
                CheckedReports(node.Nodes, list);
            }
            return list;
        }

        private bool ReportDogLegal()
        {
            foDogLegal = ((MainForm)MdiParent).DogLegal();
            if (!foDogLegal)
            {
                MessageBox.Show("      未发现好帮手软件加密狗，请正确插入！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return foDogLegal;
        }

        private void btnPrints_Click(object sender, EventArgs e)
        {
            if (ReportDogLegal())
            {
                foreach (ReportNode node in CheckedReports(tvwReport.Nodes, new List<ReportNode>()))
                {
                    // Every checked report is prepared in turn on the same LocalReport before it
                    // is printed.
                    PrepareReport(node);
                    using (ReportNoPreview report = new ReportNoPreview(reportViewer.LocalReport, node.Infeed))
                        report.Run();
                }
            }
        }

        private void btnExcel_Click(object sender, EventArgs e)
        {
            if (ReportDogLegal())
            {
                List<string> list = CheckedReports(tvwReport.Nodes, new List<ReportNode>()).ConvertAll(node => node.Rdlc);
                if (list.Count == 0)
                {
                    MessageBox.Show("      导出的Excel与连续打印的报表一一对应，你没有复选任何报表！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                using (ExportXls export = new ExportXls(foLeDoc, this, list, foLoadingNode.Type, rdbQdbj.Checked))
                {
                    export.ShowDialog();
                }
            }
        }

        private void reportViewer_Print(object sender, ReportPrintEventArgs e)
        {
            // Printing and export are cancelled when no dongle is found.
            e.Cancel = !ReportDogLegal();
        }

        private void reportViewer_ReportExport(object sender, ReportExportEventArgs e)
        {
            e.Cancel = !ReportDogLegal();
        }

        /// <summary>
        /// 由工程数据填充报表数据集中的表
        /// </summary>
        internal void FillReportTable(string tableName)
        {
            // Unknown table names are ignored, leaving the report with no rows.
            if (!ReportDs.Tables.Contains(tableName))
                return;
            DataTable table = ReportDs.Tables[tableName];
            // The table is emptied first, so each fill replaces rather than appends.
            table.Clear();
            DataSet ds = foLeDoc.Ds;
            int xh = 0;
            switch (tableName)
            {
                case "Fbfx":
                    // Separates with tzxm set are left out. Separates are ordered by fbxh, and
                    // their lists are ordered by qdxh through the SeparateList relation.
                    foreach (DataRowView separate in new DataView(ds.Tables["Separate"], "tzxm = false", "fbxh", DataViewRowState.CurrentRows))
                    {
                        // Rows.Add is positional, so argument order must follow the column order
                        // of the ReportDs table. The second value, 0 or 1, distinguishes separate
                        // rows from list rows.
                        table.Rows.Add(0, 0, "", separate["bh"], separate["mc"], "", "", null, null, separate["hj"], separate["zgj"], separate["beiz"]);
                        DataView lists = separate.CreateChildView("SeparateList");
                        lists.Sort = "qdxh";
                        foreach (DataRowView list in lists)
                            table.Rows.Add(0, 1, (++xh).ToString(), list["bh"], list["mc"], foLeDoc.XmtzString(list), list["dw"], list["gcyl"], list["dj"], list["hj"], list["zgj"], list["beiz"]);
                    }
                    break;
                case "Csxm":
                    foreach (DataRowView m in foLeDoc.GetMeasureView())
                        table.Rows.Add(0, m["csxh"].ToString(), m["mc"], m["gs"], m["js"], m["bl"], m["je"], m["beiz"]);
                    break;
                case "Qtxm":
                    foreach (DataRowView o in new DataView(ds.Tables["Other"], "", "index", DataViewRowState.CurrentRows))
                        table.Rows.Add(0, o["xh"], o["mc"], o["dw"], o["je"], o["beiz"]);
                    break;
                case "Qtmx":
                    // Sorted by otid first, so sub rows of one other item stay together.
                    foreach (DataRowView s in new DataView(ds.Tables["OtherSub"], "", "otid, index", DataViewRowState.CurrentRows))
                        table.Rows.Add(0, s["otid"], s["xh"], s["bh"], s["mc"], s["dw"], s["sl"], s["dj"], s["je"], s["beiz"]);
                    break;
                case "Rcj":
                    foreach (DataRowView c in foLeDoc.GetCombineView(""))
                        table.Rows.Add(0, (++xh).ToString(), c["clbh"], c["clmc"], c["cldw"], c["clyl"], c["scjg"], c["schj"], c["beiz"]);
                    break;
                case "Fyhz":
                    foreach (DataRowView c in foLeDoc.GetCollectView())
                        table.Rows.Add(0, c["xsxh"], c["fymc"], c["jsgs"], c["rate"], c["fees"], c["beiz"]);
                    break;
                case "Gcxm":
                    // Only direct children of the loaded node are listed, not deeper levels.
                    foreach (EngineeringNode node in foLoadingNode.Nodes)
                    {
                        // Values come back in the order of the names asked for: zzj, aqwm, gf,
                        // zgj.
                        decimal[] values = foManager.GetDecimalInfos(node, "zzj", "aqwm", "gf", "zgj");
                        table.Rows.Add(0, (++xh).ToString(), node.Gcmc, values[0], values[1], values[2], values[3]);
                    }
                    break;
            }
        }
        #endregion
    }
}
