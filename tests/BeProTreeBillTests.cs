using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using BePro;
using TelneLix;
using Xunit;
using static Tests.Ui;

namespace Tests
{
    // BePro's project tree, project information and bill jobs, worked through MainForm and BeDocForm as a
    // user works them. There is no key: QuotaLib gets the book a 2024 key would allow, and the jobs the
    // licence check refuses are run from just behind it.
    public class BeProTreeBillTests : IDisposable
    {
        readonly MainForm main;
        readonly BeDocForm doc;
        readonly Timer answerer = new Timer { Interval = 100 };
        // Modal dialogs are worked in turn by these (each returns true once it has answered); any other
        // message box gets its first button (OK / Yes). The message box texts are kept.
        readonly List<Func<Form, bool>> answers = new List<Func<Form, bool>>();
        readonly List<string> messages = new List<string>();
        readonly string file = Path.Combine(Path.GetTempPath(), "bp" + Guid.NewGuid().ToString("N") + ".gtbx");

        public BeProTreeBillTests()
        {
            new Global("BePro");
            typeof(Global).GetField("applicationStartupPath", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            new QuotaLib(Global.QuotaDirection, new List<string> { "De24" });
            new PriceLib(Global.PriceDirection);
            new CostModule(Global.CostModuleDireection);
            new HistoryPrice(Global.UserDataDirection);
            new LayoutLib(Global.UserDataDirection, ApplicationType.Be);
            new ReportTree(Global.ReportTreeXml);
            answerer.Tick += delegate
            {
                // One dialog a tick, message boxes first; a step that opens a message box clicks with BeginInvoke.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).OrderBy(f => f.GetType().Name != "MessageBoxForm").ToList())
                {
                    Func<Form, bool> answer = answers.FirstOrDefault(a => a(box));
                    if (answer != null) answers.Remove(answer);
                    else if (box.GetType().Name == "MessageBoxForm") Press(box, "OK", "Yes");
                    else continue;
                    break;
                }
            };
            answerer.Start();
            main = new MainForm();
            main.Show();
            Application.DoEvents();
            Call(main, "Run_New");
            doc = (BeDocForm)main.MdiChildren.Single();
            Application.DoEvents();
        }

        public void Dispose()
        {
            doc.EngineeringManage.Engineering = file;
            doc.Close();
            main.Close();
            answerer.Dispose();
            File.Delete(file);
        }

        void Press(Form box, params string[] buttons)
        {
            if (box.GetType().Name == "MessageBoxForm") messages.Add(Field<string>(box, "msgbox_text").Trim());
            box.Controls.OfType<Button>().First(b => buttons.Contains(b.Text.Replace("&", ""))).PerformClick();
        }

        // The next dialog of type T is worked by the action.
        void OnDialog<T>(Action<T> work) where T : Form => answers.Add(f => { if (!(f is T)) return false; work((T)f); return true; });

        static object Call(object target, string method, params object[] args)
        {
            try { return target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).First(x => x.Name == method && x.GetParameters().Length == args.Length).Invoke(target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        T Find<T>(string name) where T : class => doc.Controls.Find(name, true).FirstOrDefault() as T ?? Field<T>(doc, name);
        void Click(string item) { Field<ToolStripItem>(doc, item).PerformClick(); Application.DoEvents(); }
        void Menu(string item) => Call(doc, "cmsManage_ItemClicked", null, new ToolStripItemClickedEventArgs(Field<ToolStripItem>(doc, item)));
        void Select(TreeNode node) => Tree.SelectedNode = node;
        TreeView Tree => Find<TreeView>("tvwManage");
        EngineeringNode Root => (EngineeringNode)Tree.Nodes[0];
        EngineeringNode Loaded => Field<EngineeringNode>(doc, "foLoadingNode");
        FlexCell.Grid Grid => Find<FlexCell.Grid>("grdSepQut");
        TreeView Library => Find<TreeView>("tvwQuotaCatalogue");
        ListView Items => Find<ListView>("lvwQuotaItem");
        DataGridView Detail => Find<DataGridView>("dgvDetail");
        DataRow Info => doc.ActiveBeDoc.Ds.Tables["Info"].Rows[0];
        string Cell(int row, int col) => Grid.Cell(row, col).Text;
        DataRow Row(int row) => doc.ActiveBeDoc.GetSeparateQuotaDataRow(doc.ActiveBeDoc.SeparateQuotaTable.DefaultView[row - 1]);
        void Go(int row, int col = 2) { Grid.Range(row, col, row, col).SelectCells(); Application.DoEvents(); }

        // A new project 教学楼 with the single-item work 一号楼 holding the unit work 土建, which is loaded.
        EngineeringNode NewUnit()
        {
            Find<TextBox>("txtGcmc").Text = "教学楼";
            Click("tsbManageDxgc");
            Find<TextBox>("txtGcmc").Text = "一号楼";
            Click("tsbManageDwgc");
            Find<TextBox>("txtGcmc").Text = "土建";
            Find<TabControl>("tabBeDoc").SelectedTab = Find<TabControl>("tabBeDoc").TabPages["tbpProject"];
            Application.DoEvents();
            return Loaded;
        }

        // Types text into the grid cell as a user's edit; Enter after a code shows the row's content.
        void Type(int row, int col, string text)
        {
            Go(row, col);
            Grid.Controls.OfType<DataGridView>().Single()[col - 1, row - 1].Value = text;
            if (col == 2) Call(doc, "SepQutGridEnterRow", doc.ActiveBeDoc.SeparateQuotaTable.DefaultView[row - 1]);
            Application.DoEvents();
        }

        // Shows the library node (by path of node texts) and double-clicks its item with the code.
        void Insert(string code, params string[] path)
        {
            Show(path);
            Items.Items.Cast<ListViewItem>().Single(i => i.Text == code).Selected = true;
            Call(doc, "lvwQuotaItem_DoubleClick", Items, EventArgs.Empty);
            Application.DoEvents();
        }

        void Show(params string[] path)
        {
            TreeNodeCollection nodes = Library.Nodes;
            foreach (string text in path)
            {
                Library.SelectedNode = nodes.Cast<TreeNode>().Single(n => n.Text == text);
                Library.SelectedNode.Expand();
                nodes = Library.SelectedNode.Nodes;
            }
            Application.DoEvents();
            Items.SelectedItems.Clear();
        }

        [Fact]
        public void NewSingleAndUnitTakeTheProjectInfoAndEachNodeLoads()
        {
            Find<TextBox>("txtJsdw").Text = "市教育局";
            EngineeringNode unit = NewUnit();
            Assert.Equal(new[] { "教学楼", "一号楼", "土建" }, new[] { Root.Text, unit.Parent.Text, unit.Text });
            // The unit inherits the builder and the quota book the project root was given.
            Assert.Equal("市教育局", doc.ActiveBeDoc.Jsdw);
            Assert.Equal("De24", doc.ActiveBeDoc.Dedh);
            Assert.Equal(new[] { "直接费A", "De24" }, new[] { Cell(1, 1), Cell(2, 1) });
            Assert.Single(messages);

            Select(Root);
            Click("tsbManageLoad");
            Assert.Same(Root, Loaded);
            Assert.Equal(3, Find<TabControl>("tabBeDoc").TabPages.Count);
            Select(unit);
            Menu("cmiManageLoad");
            Assert.Same(unit, Loaded);
            Assert.Equal(5, Find<TabControl>("tabBeDoc").TabPages.Count);

            // Renaming in the tree: an empty name is refused, another goes to the unit and the caption.
            Call(doc, "tvwManage_AfterLabelEdit", Tree, new NodeLabelEditEventArgs(unit, ""));
            Assert.Equal("土建", unit.Text);
            Call(doc, "tvwManage_AfterLabelEdit", Tree, new NodeLabelEditEventArgs(unit, "土建工程"));
            Assert.Equal(new[] { "土建工程", "土建工程" }, new[] { unit.Text, doc.ActiveBeDoc.Gcmc });
            Assert.EndsWith("土建工程", doc.Text);
        }

        [Fact]
        public void NodesMoveCollapseAndDeleteToTheRecycleFolder()
        {
            EngineeringNode civil = NewUnit();
            EngineeringNode single = (EngineeringNode)civil.Parent;
            Select(single);
            Click("tsbManageDwgc");
            Find<TextBox>("txtGcmc").Text = "安装";
            Select(Loaded);
            Menu("cmiManagerUp");
            Assert.Equal(new[] { "安装", "土建" }, single.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Menu("cmiManageCollapse");
            Assert.False(single.IsExpanded);

            // Deleting the loaded unit asks first, moves its file to the recycle folder and loads the node
            // the tree goes to, or the root when none is left selected.
            string recycled = Loaded.Gcid;
            Select(Loaded);
            Click("tsbManageDelete");
            Assert.Equal("确定要删除单位工程「安装」吗？", messages.Last());
            Assert.Single(Directory.GetFiles(Global.RecycleDirection, "*" + recycled + ".删除的预算"));
            Assert.Same(civil, Loaded);
            Select(Loaded);
            Click("tsbManageDelete");
            Assert.Empty(single.Nodes);
            Assert.Same(Root, Loaded);
            Assert.False(doc.ActiveBeDoc.Dwgc);
        }

        [Fact]
        public void CopyPasteAndRestoreRefuseWithoutAKeyAndWorkBehindTheCheck()
        {
            EngineeringNode civil = NewUnit();
            EngineeringNode single = (EngineeringNode)civil.Parent;
            Select(single);
            Click("tsbManageCopy");
            Select(Root);
            Click("tsbManagePaste");
            Click("tsbManageRecycle");
            Assert.Equal(3, messages.Count(m => m == "未发现好帮手软件加密狗，请正确插入！"));
            Assert.Single(Root.Nodes);

            // What the check guards: the single-item work with its unit is copied and pasted under the root.
            doc.EngineeringManage.Copy(single, Global.PasteDirection);
            doc.EngineeringManage.Paste(Root, Global.PasteDirection);
            EngineeringNode copy = (EngineeringNode)Root.Nodes[1];
            Assert.Equal(new[] { "一号楼", "土建" }, new[] { copy.Text, copy.Nodes[0].Text });
            // A deleted unit is chosen in the recycle dialog and comes back under the single-item work.
            Select(copy.Nodes[0]);
            Click("tsbManageDelete");
            OnDialog<RecycleDialog>(d => { d.Controls.OfType<ListView>().Single().Items[0].Checked = true; ((Button)d.AcceptButton).PerformClick(); });
            using (var dialog = new RecycleDialog(doc.EngineeringManage.RecyclingFileInfos(Global.RecycleDirection)))
            {
                Assert.Equal(DialogResult.OK, dialog.ShowDialog());
                foreach (string f in dialog.RecyclingFiles)
                {
                    // A unit takes no unit under it: the file stays in the recycle folder.
                    doc.EngineeringManage.Recovery(civil, f);
                    Assert.True(File.Exists(f));
                    doc.EngineeringManage.Recovery(copy, f);
                }
            }
            Assert.Equal("土建", copy.Nodes.Cast<TreeNode>().Single().Text);
            Assert.Equal(2, doc.EngineeringManage.DwgcFileList().Count);
        }

        [Fact]
        public void WholeCalcRepricesTheUnitFromItsContent()
        {
            NewUnit();
            Type(2, 2, "1-1");
            Type(2, 5, "2");
            // A content price changed without the grid (as in a file from elsewhere) is taken in.
            doc.ActiveBeDoc.Ds.Tables["Detail"].Rows[0]["cljg"] = 120m;
            Assert.Equal(6600m, (decimal)Row(2)["hj"]);
            Select(Loaded);
            Menu("cmiWholeCalc");
            Assert.Equal(7200m, (decimal)Row(2)["hj"]);
            Assert.Equal(7200m, (decimal)Info["a"]);
        }

        [Fact]
        public void ProjectInformationIsEditedShownAndSaved()
        {
            NewUnit();
            Type(2, 2, "1-1");
            Type(2, 5, "2");
            Find<TabControl>("tabBeDoc").SelectedTab = Find<TabControl>("tabBeDoc").TabPages["tbpInfo"];
            Find<TextBox>("txtBdbh").Text = "BD-01";
            Find<TextBox>("txtJzmj").Text = "1250.5";
            Find<TextBox>("txtJzmj").Text = "12a";
            Assert.Equal("1250.50", Find<TextBox>("txtJzmj").Text);
            Find<ComboBox>("cmbZybh").SelectedIndex = 2;
            OnDialog<EditBeiz>(d => { d.Controls.OfType<TextBox>().Single().Text = "一、说明\r\n二、范围"; d.Controls.OfType<Button>().First(b => b.Text == "确定").PerformClick(); });
            Call(doc, "btnEditBeiz_Click", null, EventArgs.Empty);
            Assert.Equal("一、说明\r\n二、范围", Find<TextBox>("txtBeiz").Text);
            // The totals follow the bill on the form and in the status bar.
            Assert.Equal("6,600.00元", Find<Label>("infA").Text);
            Assert.Equal("6,600.00", main.slbDecimalValue.Text);

            doc.EngineeringManage.Engineering = file;
            Call(doc, "Save");
            XElement info = XElement.Load(Path.Combine(doc.EngineeringManage.DeCompressDirection, Loaded.FileName)).Element("Info");
            Assert.Equal(new[] { "BD-01", "1250.50", "2", "6600" }, new[] { "bdbh", "jzmj", "zybh", "a" }.Select(n => info.Element(n).Value));
            Assert.Equal("一、说明\n二、范围", info.Element("beiz").Value.Replace("\r", ""));
        }

        [Fact]
        public void LibraryShowsChaptersItemsPreviewsAndNotesFindsByWordAndLocatesARow()
        {
            NewUnit();
            Assert.Equal(new[] { "第一章 土石方工程", "第四章 砌筑工程", "用户定额", "工料机" }, Library.Nodes.Cast<TreeNode>().Select(n => n.Text));
            string note = null, preview = null;
            OnDialog<ExplainPreview>(d => { note = d.Controls[0].Text; d.Close(); });
            Call(doc, "tvwQuotaCatalogue_NodeMouseClick", Library, new TreeNodeMouseClickEventArgs(Library.Nodes[0], MouseButtons.Right, 1, 0, 0));
            Assert.StartsWith("本章包括人工土方", note);
            Show("第一章 土石方工程", "一、人工土方");
            Assert.Equal(new[] { "1-1", "1-2" }, Items.Items.Cast<ListViewItem>().Select(i => i.Text));
            Items.Items[1].Selected = true;
            OnDialog<QuotaPreview>(d => { preview = Field<Label>(d, "lblXmmc").Text + " " + Field<ListView>(d, "lvwDetail").Items.Count; d.Close(); });
            Call(doc, "lvwQuotaItem_MouseClick", Items, new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0));
            Assert.Equal("人工挖土方 三类土 1", preview);

            // Find by a word in one book (an empty word is refused) or in all books of its year.
            OnDialog<QuotaFind>(d => d.BeginInvoke((Action)((Button)d.AcceptButton).PerformClick));
            OnDialog<QuotaFind>(d => { d.txtFindText.Text = "挖掘机"; ((Button)d.AcceptButton).PerformClick(); });
            Click("tsbQuotaFind");
            Assert.Equal("请输入要查找的文字并选择定额。", messages.Last());
            Assert.Equal(new[] { "1-3" }, Items.Items.Cast<ListViewItem>().Select(i => i.Text));
            OnDialog<QuotaFind>(d => { d.rdbByYear.Checked = true; d.txtFindText.Text = "人工"; ((Button)d.AcceptButton).PerformClick(); });
            Click("tsbQuotaFind");
            Assert.Equal(new[] { "1-1", "1-2", "1-4", "1-5" }, Items.Items.Cast<ListViewItem>().Select(i => i.Text));
            // The row's item is found in the library tree.
            Type(2, 2, "4-1");
            Click("tsbFindQuotaInTree");
            Assert.Equal("一、砖基础", Library.SelectedNode.Text);
            Assert.Equal("4-1", Items.SelectedItems[0].Text);
        }

        [Fact]
        public void LibraryInsertsQuotasAskingForUnpricedAndAdjustedOnesAndAMaterialIntoTheContent_CombinedFeeInOrOut()
        {
            NewUnit();
            Insert("1-1", "第一章 土石方工程", "一、人工土方");
            Type(2, 5, "2");
            Go(2);
            OnDialog<AskUnadd>(d => { d.Controls.OfType<DataGridView>().Single().Rows[0].Cells[2].Value = 4500m; d.AcceptButton.PerformClick(); });
            Insert("4-2", "第四章 砌筑工程", "二、砌体加筋");
            Type(3, 5, "2");
            Assert.Equal(new[] { "1-1", "4-2" }, new[] { Cell(2, 2), Cell(3, 2) });
            // 15 工日 × 110 + 1.02 t × 4500 (the price given for the unpriced steel) + 297 combined fee, × 2;
            // the combined fee goes out of the base price and in again.
            Assert.Equal("13074.00", Cell(3, 7));
            CheckBox zhfy = Find<CheckBox>("chkZhfy");
            Assert.True(zhfy.Enabled && zhfy.Checked);
            zhfy.Checked = false;
            Assert.Equal(new[] { "6240.00", "12480.00" }, new[] { Cell(3, 6), Cell(3, 7) });
            zhfy.Checked = true;
            Assert.Equal("6537.00", Cell(3, 6));
            // The adjustment item asks which rows it adjusts: 10% of the labour of 1-1.
            OnDialog<SetAdjust>(d => { foreach (ListViewItem i in d.Controls.OfType<ListView>().Single().Items) i.Checked = i.Text == "1-1"; ((Button)d.AcceptButton).PerformClick(); });
            Insert("1-5", "第一章 土石方工程", "三、土方调整");
            Assert.Equal(new[] { "调整", "1-5", "660.00" }, new[] { Cell(4, 1), Cell(4, 2), Cell(4, 7) });

            // A material double-clicked in the library replaces the current content row.
            Go(2);
            Detail.CurrentCell = Detail.Rows[0].Cells["dr_clmc"];
            Insert("1005", "工料机", "材料");
            Assert.Equal("1005", Row(2).GetChildRows("QuotaDetail")[0]["clbh"]);
            Assert.Equal("1-1换", Cell(2, 2));
        }

        [Fact]
        public void TypedCodeAndQuantityPriceTheRowAndMistakesLeaveItAsItWas()
        {
            NewUnit();
            Type(2, 2, "4-1");
            Type(2, 5, "3");
            Assert.Equal(new[] { "砖基础 M5水泥砂浆", "10m3", "3.0000", "3845.43", "11536.29" }, new[] { 3, 4, 5, 6, 7 }.Select(c => Cell(2, c)));
            Type(2, 5, "abc");
            Type(2, 2, "9-9");
            Assert.StartsWith("输入的定额编号不存在", messages.Last());
            // The grid and the document both keep the row as it was.
            Assert.Equal(new[] { "4-1", "3.0000", "11536.29" }, new[] { Cell(2, 2), Cell(2, 5), Cell(2, 7) });
            Assert.Equal(new object[] { "4-1", 3m, 11536.29m }, new[] { Row(2)["bh"], Row(2)["gcyl"], Row(2)["hj"] });
            Assert.Equal(11536.29m, (decimal)Info["a"]);
        }

        [Fact]
        public void DivisionsAndRowsAreAddedMovedAndDeleted()
        {
            NewUnit();
            Type(2, 2, "1-1");
            Go(2);
            Click("tsbAddQuota");
            Type(3, 2, "1-2");
            Go(1);
            Click("tsbAddSeparate");
            Type(5, 2, "4-1");
            Assert.Equal(new[] { "直接费A", "1-1", "1-2", "直接费A", "4-1" }, new[] { Cell(1, 1), Cell(2, 2), Cell(3, 2), Cell(4, 1), Cell(5, 2) });
            Go(3);
            Click("tsbSqRowUp");
            Assert.Equal(new[] { "1-2", "1-1" }, new[] { Cell(2, 2), Cell(3, 2) });
            Go(1);
            Click("tsbSqRowDn");
            Assert.Equal(new[] { "直接费A", "4-1", "直接费A", "1-2", "1-1" }, new[] { Cell(1, 1), Cell(2, 2), Cell(3, 1), Cell(4, 2), Cell(5, 2) });
            // A division holding coded rows is not deleted alone; its rows go first, after a question.
            Go(1, 3);
            Click("tsbSqDelete");
            Assert.Equal("此分部包含有已录入的定额，如要删除请先删除其中的子目。", messages.Last());
            Grid.Range(1, 0, 2, 0).SelectCells();
            Click("tsbSqDelete");
            Assert.Equal("是否确定要删除选择的行？", messages.Last());
            Assert.Equal(new[] { "直接费A", "1-2", "1-1" }, new[] { Cell(1, 1), Cell(2, 2), Cell(3, 2) });
            Assert.Equal(4, Grid.Rows);
        }

        [Fact]
        public void AdjustmentRowIsSetToTheRowsItAdjusts()
        {
            NewUnit();
            Type(2, 2, "1-1");
            Type(2, 5, "2");
            Click("tsbAddQuota");
            Type(3, 2, "1-2");
            Type(3, 5, "1");
            Click("tsbAddQuota");
            OnDialog<SetAdjust>(d => ((Button)d.AcceptButton).PerformClick());
            Type(4, 2, "1-5");
            Assert.Equal("", Cell(4, 7));
            Go(3);
            Go(4);
            OnDialog<SetAdjust>(d => { foreach (ListViewItem i in d.Controls.OfType<ListView>().Single().Items) i.Checked = true; ((Button)d.AcceptButton).PerformClick(); });
            Click("tsbSetAdjust");
            // 10% of the labour of 1-1 (6600) and 1-2 (4950)
            Assert.Equal("1155.00", Cell(4, 7));
            Assert.Equal(12705m, (decimal)Info["a"]);
        }

        [Fact]
        public void QuantityFormulaGivesTheQuantityAndABadOneIsRefused()
        {
            NewUnit();
            Type(2, 2, "1-1");
            Go(2, 5);
            OnDialog<DorletorFormula>(d => { d.txtDorletorFomula.Text = "2*(1.5"; d.BeginInvoke((Action)Field<Button>(d, "btnCalculate").PerformClick); });
            OnDialog<DorletorFormula>(d => { d.txtDorletorFomula.Text = "2*(1.5+0.5){两道墙}"; Field<Button>(d, "btnCalculate").PerformClick(); });
            Call(doc, "SepQutGrid_ButtonClick", Grid, new FlexCell.Grid.ButtonClickEventArgs(2, 5));
            Assert.Equal("公式中存在错误，请检查！", messages.Last());
            Assert.Equal(new[] { "4.0000", "13200.00" }, new[] { Cell(2, 5), Cell(2, 7) });
            Assert.Equal("2*(1.5+0.5){两道墙}", Row(2)["ylgs"]);
        }

        [Fact]
        public void RowSavedAsUserQuotaIsListedInsertedAndDeleted()
        {
            File.Delete(Global.UserQuotaFile("De24"));
            NewUnit();
            Type(2, 2, "1-1");
            Detail.Rows[0].Cells["dr_clyl"].Value = 36m;
            OnDialog<SaveAsUserQuota>(d => { d.Controls.OfType<TextBox>().First().Text = "Y1-1"; ((Button)d.AcceptButton).PerformClick(); });
            Click("tsbSaveAsUserQuota");
            Assert.Equal("Y1-1", Cell(2, 2));
            Show("用户定额");
            Assert.Equal("Y1-1 3960.00", Items.Items[0].Text + " " + Items.Items[0].SubItems[3].Text);
            Click("tsbAddQuota");
            Type(3, 2, "Y1-1");
            Assert.Equal("3960.00", Cell(3, 6));

            Items.Items[0].Selected = true;
            Call(doc, "lvwQuotaItem_KeyDown", Items, new KeyEventArgs(Keys.Delete));
            Assert.Equal("是否确认要删除此项用户定额？", messages.Last());
            Assert.Empty(Items.Items);
            using (var user = new UserQuota(Global.UserQuotaFile("De24")))
                Assert.Empty(user.BasicQuotaItemList());
            // A library file holding other types than the library's own is refused.
            string other = Path.GetTempFileName();
            using (FileStream stream = File.Create(other))
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, new System.Collections.ArrayList());
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => new UserQuota(other));
            File.Delete(other);
        }

        [Fact]
        public void CopiedRowsPasteRefusesWithoutAKeyAndPastesBehindTheCheck()
        {
            NewUnit();
            Type(2, 2, "1-1");
            Type(2, 5, "2");
            Click("tsbAddQuota");
            Type(3, 2, "1-2");
            Type(3, 5, "1");
            Grid.Range(2, 0, 3, 0).SelectCells();
            Click("tsbQuotaCopy");
            Go(3);
            Click("tsbQuotaPaste");
            Assert.Equal("未发现本软件加密狗，请正确插入！", messages.Last());
            Assert.Equal(4, Grid.Rows);

            // What the check guards: the rows go in after the current row, quantities copied.
            doc.ActiveBeDoc.QuotaClipBoard_Paste(main.global_QuotaClipBoard, doc.ActiveBeDoc.SeparateQuotaTable.DefaultView[2], true);
            Call(doc, "DrawSepQutGrid");
            Assert.Equal(new[] { "1-1", "1-2", "1-1", "1-2" }, new[] { 2, 3, 4, 5 }.Select(r => Cell(r, 2)));
            Assert.Equal(new[] { "2.0000", "1.0000" }, new[] { Cell(4, 5), Cell(5, 5) });
            Assert.Equal(23100m, (decimal)Info["a"]);
        }

        [Fact]
        public void ExcelBillReplacesTheRowsAndMarksTheUnknownOnesRed()
        {
            NewUnit();
            Type(2, 2, "1-1");
            string xls = Ui.Workbook("预算", new object[] { "序号", "编号", "名称", "单位", "工程量" }, new object[] { 1, "1-2", "人工挖土方 三类土", "100m3", 1.5 },
                new object[] { "", "分部", "砌筑工程" }, new object[] { 2, "4-1", "砖基础", "10m3", 2 }, new object[] { 3, "X-9", "自编子目", "m3", 4 });
            // The file is chosen in the open dialog, then the import dialog reads it.
            answers.Add(f =>
            {
                Button open = f.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "Open");
                if (open == null) return false;
                f.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.Text == "").Text = xls;
                open.PerformClick();
                return true;
            });
            OnDialog<ImportXlsBudget>(d => d.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<Button>()).First(b => b.Text == "导入").PerformClick());
            Click("tsbXlsBudget");
            File.Delete(xls);
            Assert.Equal("有 1 项子目没有正确导入，显示为红色，请手动输入。", messages.Last());
            Assert.Equal(new[] { "1-2", "砌筑工程", "4-1", "X-9" }, new[] { Cell(2, 2), Cell(3, 3), Cell(4, 2), Cell(5, 2) });
            Assert.Equal(new[] { "1.5000", "2.0000", "7425.00", "7690.86" }, new[] { Cell(2, 5), Cell(4, 5), Cell(2, 7), Cell(4, 7) });
            Assert.Equal(System.Drawing.Color.Red.ToArgb(), (int)Row(5)["fclr"]);
            Assert.Equal(15115.86m, (decimal)Info["a"]);
        }

        [Fact]
        public void RowColourCategoryCoefficientsAndRemark()
        {
            NewUnit();
            Type(2, 2, "4-1");
            Type(2, 5, "3");
            Find<NumericUpDown>("nudRgxs").Value = 1.5m;
            Find<ComboBox>("cmbZmlb").SelectedIndex = 2;
            Find<TextBox>("txtSepQutBeiz").Text = "按图纸";
            Assert.Equal(new[] { "4-1调", "砖基础 M5水泥砂浆[人工×1.5]", "13516.29", "按图纸" }, new[] { 2, 3, 7, 8 }.Select(c => Cell(2, c)));
            Assert.Equal((byte)2, Row(2)["zmlb"]);
            answers.Add(f =>
            {
                if (f.GetType().Name != "DialogForm" || !f.Controls.Cast<Control>().Any(c => c.GetType().Name == "BaseColorControl")) return false;
                Control red = f.Controls.Cast<Control>().Single(c => c.GetType().Name == "BaseColorControl").Controls.Cast<Control>()
                    .First(c => Field<System.Drawing.Color>(c, "internalcolor").ToArgb() == System.Drawing.Color.Red.ToArgb());
                red.GetType().GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(red, new object[] { EventArgs.Empty });
                f.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                return true;
            });
            Grid.Range(1, 0, 2, 0).SelectCells();
            Click("tsbFontColor");
            Assert.Equal(new[] { System.Drawing.Color.Red.ToArgb(), System.Drawing.Color.Red.ToArgb() }, new[] { (int)Row(1)["fclr"], (int)Row(2)["fclr"] });
        }

        [Fact]
        public void ContentRowsAreEditedAddedDeletedAndRestored()
        {
            NewUnit();
            Type(2, 2, "4-1");
            Type(2, 5, "1");
            Go(2);
            Assert.Equal(new[] { "0001", "1003", "4001", "1004", "3002" }, Detail.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["dr_clbh"].Value));
            Assert.True(Find<TabPage>("tpgDetail").Visible);
            Detail.CurrentCell = Detail.Rows[0].Cells["dr_clyl"];
            Detail.Rows[0].Cells["dr_clyl"].Value = 13m;
            Assert.Equal(new[] { "4-1调", "3955.43" }, new[] { Cell(2, 2), Cell(2, 7) });
            // Letters typed as a quantity are refused when the edit ends: the quantity stays and the grid goes on.
            Detail.BeginEdit(true);
            Detail.EditingControl.Text = "abc";
            Detail.EndEdit();
            Assert.Equal("13.000", Detail.Rows[0].Cells["dr_clyl"].EditedFormattedValue);
            // A row is added and given a material by its code; a code not in the book is refused.
            Click("tsbDrAppend");
            Detail.CurrentRow.Cells["dr_clbh"].Value = "X99";
            Assert.Equal("", Detail.CurrentRow.Cells["dr_clbh"].Value);
            Detail.CurrentRow.Cells["dr_clbh"].Value = "1002";
            Detail.CurrentRow.Cells["dr_clyl"].Value = 2m;
            Assert.Equal(new[] { "中砂", "4145.43" }, new[] { Detail.CurrentRow.Cells["dr_clmc"].Value, Cell(2, 7) });
            Click("tsbDrDelete");
            Assert.Equal(5, Detail.Rows.Count);
            Detail.CurrentCell = Detail.Rows[0].Cells["dr_clmc"];
            Click("tsbRecovery");
            Assert.Equal(new object[] { 12m, "3845.43" }, new[] { Detail.Rows[0].Cells["dr_clyl"].Value, Cell(2, 7) });

            // A material chosen in the library goes in as unpriced, counted in the other materials.
            Show("工料机", "材料");
            Items.Items.Cast<ListViewItem>().Single(i => i.Text == "1006").Selected = true;
            Click("tsbInsUnadd");
            Assert.Contains(Detail.Rows.Cast<DataGridViewRow>(), r => (string)r.Cells["dr_clbh"].Value == "1006" && (string)r.Cells["dr_clbz"].Value == "计入其它");
            Assert.Equal("钢筋 HPB300 φ6.5", doc.ActiveBeDoc.Ds.Tables["Other"].Rows.Cast<DataRow>().Single()["clmc"]);
        }
    }
}
