using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BelteVia;
using TelneLix;
using Xunit;
using static Tests.Ui;

namespace Tests
{
    /// <summary>
    /// BelteVia's project tree, information, bill and quota-detail jobs, worked through the document form as a user
    /// would. There is no key: QuotaLib gets the books a key would allow, and the checks that need the key are
    /// tried for their refusal and then from just behind them.
    /// </summary>
    public class BelteViaBillTests
    {
        static readonly List<string> Messages = new List<string>();
        static readonly Queue<Action<Form>> Dialogs = new Queue<Action<Form>>();
        static bool answering;

        /// <summary>
        /// Answers the modal windows as a user would: a message box with its first button (OK, Yes), keeping its
        /// text in Messages; any other dialog with the next action queued in Dialogs.
        /// </summary>
        static Timer Answering()
        {
            Messages.Clear();
            Dialogs.Clear();
            answering = false;
            Timer timer = new Timer { Interval = 50, Enabled = true };
            timer.Tick += delegate
            {
                Form modal = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (modal == null)
                    return;
                if (modal.GetType().Name.Contains("MessageBox"))
                {
                    Messages.Add(string.Join(" ", modal.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                        .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(modal))));
                    modal.Controls.OfType<Button>().OrderBy(b => b.Left).First().PerformClick();
                }
                else if (Dialogs.Count > 0 && !answering)
                {
                    // The answer runs after this tick: it may open a message box of its own.
                    Action<Form> answer = Dialogs.Dequeue();
                    answering = true;
                    modal.BeginInvoke((Action)(() => { answering = false; answer(modal); }));
                }
            };
            return timer;
        }

        /// <summary>
        /// The program's start on the test folder, where the build put the shipped data; QuotaLib gets the given books.
        /// </summary>
        static MainForm Start(params string[] books)
        {
            new Global("BelteVia");
            typeof(Global).GetField("applicationStartupPath", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            new LayoutLib(Global.UserDataDirection, ApplicationType.Le);
            new HistoryPrice(Global.UserDataDirection);
            new PriceLib(Global.PriceDirection);
            new ReportTree(Global.ReportTreeXml);
            new QuotaLib(Global.QuotaDirection, books.ToList());
            MainForm main = new MainForm();
            main.Shown -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), main, "MainForm_Shown");
            main.Show();
            return main;
        }

        /// <summary>
        /// A new project on the LN2017 standard with one single item holding one unit, the unit loaded.
        /// </summary>
        static LeDocForm NewUnit(MainForm main)
        {
            Call(main, "Run_New");
            LeDocForm doc = (LeDocForm)main.MdiChildren.Last();
            Application.DoEvents();
            Find<TextBox>(doc, "txtGcmc").Text = "教学楼";
            Find<ComboBox>(doc, "cmbQdgf").SelectedItem = "LN2017";
            Click(doc, "tlsManage", "tsbManageDxgc");
            Find<TextBox>(doc, "txtGcmc").Text = "一号楼";
            Click(doc, "tlsManage", "tsbManageDwgc");
            Find<TextBox>(doc, "txtGcmc").Text = "土建";
            Find<TabControl>(doc, "tabLeDoc").SelectedTab = Find<TabPage>(doc, "tbpProject");
            return doc;
        }

        /// <summary>
        /// Closes the document as a user would, saving it to a file that is then removed.
        /// </summary>
        static void Discard(LeDocForm doc)
        {
            doc.EngineeringManage.Engineering = Path.Combine(Path.GetTempPath(), "bv" + Guid.NewGuid().ToString("N") + ".gtlx");
            doc.Close();
            File.Delete(doc.EngineeringManage.Engineering);
        }

        /// <summary>
        /// Double-clicks a list of the list catalogue into the bill, on the grid's first list row.
        /// </summary>
        static void CatalogueList(LeDocForm doc, string qdbm)
        {
            Row(doc, v => (byte)v["band"] == 1);
            DoubleClick(doc, "tvwListCatalogue_NodeMouseDoubleClick", Find<TreeView>(doc, "tvwListCatalogue").Nodes.Find(qdbm, true).Single());
        }

        static EngineeringNode Node(LeDocForm doc, string gcmc)
        {
            return All(Find<TreeView>(doc, "tvwManage").Nodes).Single(n => n.Gcmc == gcmc);
        }

        static IEnumerable<EngineeringNode> All(TreeNodeCollection nodes)
        {
            return nodes.Cast<EngineeringNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));
        }

        static void Select(LeDocForm doc, string gcmc)
        {
            Find<TreeView>(doc, "tvwManage").SelectedNode = Node(doc, gcmc);
            Application.DoEvents();
        }

        /// <summary>
        /// Puts the cursor on the first row of the bill grid that matches, as a click on it would.
        /// </summary>
        static DataRowView Row(LeDocForm doc, Func<DataRowView, bool> match)
        {
            DataGridView grid = Find<DataGridView>(doc, "dgvSepLstQut");
            DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().First(r => match((DataRowView)r.DataBoundItem));
            grid.CurrentCell = row.Cells["slq_bh"];
            Application.DoEvents();
            return (DataRowView)row.DataBoundItem;
        }

        /// <summary>
        /// The bill grid as text, one row a line: code, name, quantity, unit price, amount.
        /// </summary>
        static string[] Bill(LeDocForm doc)
        {
            return Find<DataGridView>(doc, "dgvSepLstQut").Rows.Cast<DataGridViewRow>().Select(r => (DataRowView)r.DataBoundItem)
                .Select(v => string.Format("{0} {1} {2:0.##} {3:0.##} {4:0.##}", v["bh"], v["mc"], v["gcyl"], v["dj"], v["hj"]).Trim()).ToArray();
        }

        static void DoubleClick(LeDocForm doc, string handler, TreeNode node)
        {
            Call(doc, handler, node.TreeView, new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 2, 0, 0));
            Application.DoEvents();
        }

        /// <summary>
        /// Picks the guide for a list (or the measures of a measure node) in the list catalogue, and waits for the guide
        /// tree it fills in the background; gives its quota (or measure) of that code.
        /// </summary>
        static TreeNode Guide(LeDocForm doc, string qdbm, string debh)
        {
            TreeView catalogue = Find<TreeView>(doc, "tvwListCatalogue");
            TreeView guide = Find<TreeView>(doc, "tvwGuide");
            guide.Nodes.Clear();
            catalogue.SelectedNode = catalogue.Nodes.Find(qdbm, true).Single();
            for (int i = 0; i < 100 && guide.GetNodeCount(true) == 0; i++)
            {
                System.Threading.Thread.Sleep(20);
                Application.DoEvents();
            }
            return Nest(guide.Nodes).First(n => n is GuideCkzmNode ? ((GuideCkzmNode)n).Debh == debh : n is MeasureNode && ((MeasureNode)n).Csxm.Qdbm == debh);
        }

        static IEnumerable<TreeNode> Nest(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nest(n.Nodes)));
        }

        static IEnumerable<Control> Nest(Control.ControlCollection controls)
        {
            return controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Nest(c.Controls)).Concat(c is ListView ? ((ListView)c).Items.Cast<ListViewItem>()
                .Select(i => new Label { Text = string.Join(" ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(t => t.Text)) }) : new Control[0]));
        }

        /// <summary>
        /// Shows a chapter of the quota book and double-clicks one of its quotas in the quota list.
        /// </summary>
        static void LibraryQuota(LeDocForm doc, string mlid, string debh)
        {
            Find<RadioButton>(doc, "rdbQuota").Checked = true;
            TreeView catalogue = Find<TreeView>(doc, "tvwQuotaCatalogue");
            catalogue.SelectedNode = catalogue.Nodes.Find(mlid, true).Single();
            ListView quotas = Find<ListView>(doc, "lvwQuotaItem");
            quotas.SelectedItems.Clear();
            quotas.Items.Cast<ListViewItem>().Single(i => i.Text == debh).Selected = true;
            Call(doc, "lvwQuotaItem_DoubleClick", quotas, EventArgs.Empty);
            Application.DoEvents();
        }

        /// <summary>
        /// In the fee program dialog: picks a node (the tree's root when the id is not found) and presses OK.
        /// </summary>
        static Action<Form> PickCost(string id)
        {
            return form =>
            {
                TreeView tree = Nest(form.Controls).OfType<TreeView>().Single();
                tree.SelectedNode = tree.Nodes.Find(id, true).FirstOrDefault() ?? tree.Nodes[0];
                Nest(form.Controls).OfType<Button>().Single(b => b.Text == "确定").PerformClick();
            };
        }

        static void Menu(LeDocForm doc, string menu, string item)
        {
            ContextMenuStrip strip = Field<ContextMenuStrip>(doc, menu);
            Call(doc, menu + "_ItemClicked", strip, new ToolStripItemClickedEventArgs(strip.Items[item]));
            Application.DoEvents();
        }

        [Fact]
        public void ProjectTreeAddsLoadsMovesRenamesDeletesAndRefusesKeyedActions()
        {
            using (Answering())
            using (MainForm main = Start("De24", "De16"))
            {
                LeDocForm doc = NewUnit(main);
                EngineeringManage manager = doc.EngineeringManage;
                Select(doc, "一号楼");
                Click(doc, "tlsManage", "tsbManageDwgc");
                Find<TextBox>(doc, "txtGcmc").Text = "装饰";
                EngineeringNode single = Node(doc, "一号楼");
                Assert.Equal(new[] { "土建", "装饰" }, single.Nodes.Cast<EngineeringNode>().Select(n => n.Gcmc));
                // A new unit takes the standard from its parents and starts with one section and one list.
                LeDoc leDoc = Field<LeDoc>(doc, "foLeDoc");
                Assert.Equal("LN2017", leDoc.Qdk);
                Assert.Equal(2, Find<DataGridView>(doc, "dgvSepLstQut").Rows.Count);

                // Move the unit up, rename it in the tree; an empty name is refused and editing starts again.
                Call(doc, "cmiManagerUp_Click", null, EventArgs.Empty);
                Assert.Equal(new[] { "装饰", "土建" }, single.Nodes.Cast<EngineeringNode>().Select(n => n.Gcmc));
                NodeLabelEditEventArgs empty = new NodeLabelEditEventArgs(Node(doc, "装饰"), "");
                Call(doc, "tvwManage_AfterLabelEdit", null, empty);
                Assert.True(empty.CancelEdit);
                Call(doc, "tvwManage_AfterLabelEdit", null, new NodeLabelEditEventArgs(Node(doc, "装饰"), "安装"));
                Assert.Equal("安装", leDoc.Gcmc);
                Assert.Equal("安装", single.Nodes[0].Text);

                // Load the root: it shows no bill pages; then load the unit again.
                Select(doc, "教学楼");
                Click(doc, "tlsManage", "tsbManageLoad");
                Assert.False(leDoc.Dwgc);
                Assert.DoesNotContain(Find<TabControl>(doc, "tabLeDoc").TabPages.Cast<TabPage>(), p => p.Name == "tbpProject");
                Select(doc, "土建");
                Click(doc, "tlsManage", "tsbManageLoad");
                Assert.True(leDoc.Dwgc);
                Assert.Equal("土建", Find<TextBox>(doc, "txtGcmc").Text);

                // Delete a unit to the recycle folder (after the warning).
                Select(doc, "安装");
                Click(doc, "tlsManage", "tsbManageDelete");
                Assert.Contains("安装", Messages.Last());
                Assert.Equal(new[] { "土建" }, single.Nodes.Cast<EngineeringNode>().Select(n => n.Gcmc));
                RecyclingFileInfo deleted = manager.RecyclingFileInfos(Global.RecycleDirection).Where(r => r.dwgc == "安装").OrderBy(r => r.date).Last();

                // Without a key, restore, copy, cut and paste refuse and change nothing.
                Select(doc, "一号楼");
                Messages.Clear();
                foreach (string button in new[] { "tsbManageRecycle", "tsbManageCopy", "tsbManageCut", "tsbManagePaste" })
                    Click(doc, "tlsManageAssistant", button);
                Assert.Equal(4, Messages.Count(m => m.Contains("加密狗")));
                Assert.Single(single.Nodes);

                // Behind the key check: restore from the recycle folder, copy the single item and paste it under the root.
                manager.Recovery(single, deleted.file);
                Assert.Equal(new[] { "土建", "安装" }, single.Nodes.Cast<EngineeringNode>().Select(n => n.Gcmc));
                manager.Copy(single, Global.PasteDirection);
                manager.Paste(Node(doc, "教学楼"), Global.PasteDirection);
                Assert.Equal(2, Node(doc, "教学楼").Nodes.Count);
                Assert.Equal(4, All(Node(doc, "教学楼").Nodes).Count(n => n.Type == EngineeringType.Dwgc));
                Discard(doc);
            }
        }

        [Fact]
        public void InformationAndListStandardAreKeptAndTheStandardNeedsItsQuotaBook()
        {
            string file = Path.Combine(Path.GetTempPath(), "bv" + Guid.NewGuid().ToString("N") + ".gtlx");
            using (Answering())
            using (MainForm main = Start())
            {
                // No key: no quota book, so the standard cannot be chosen.
                Call(main, "Run_New");
                LeDocForm doc = (LeDocForm)main.MdiChildren.Single();
                Application.DoEvents();
                ComboBox cmbQdgf = Find<ComboBox>(doc, "cmbQdgf");
                cmbQdgf.SelectedItem = "LN2017";
                Assert.Contains("未安装此清单规范对应的定额", Messages.Single());
                Assert.Null(cmbQdgf.SelectedItem);

                // With the books a key gives: the standard, its guide chapter and default book, then the specialty.
                new QuotaLib(Global.QuotaDirection, new List<string> { "De24", "De16" });
                cmbQdgf.SelectedItem = "LN2017";
                Assert.Equal("2024定额指引", Find<ComboBox>(doc, "cmbZydh").Text);
                Assert.Equal("De24", Find<ComboBox>(doc, "cmbDedh").SelectedValue);
                Find<ComboBox>(doc, "cmbZybh").SelectedIndex = 1;

                // Project and bidder information; a quantity that is not a number goes back to the last one.
                Find<TextBox>(doc, "txtGcmc").Text = "教学楼";
                Find<TextBox>(doc, "txtJsdw").Text = "市教育局";
                Find<TextBox>(doc, "txtSgqy").Text = "市建一公司";
                Find<NumericUpDown>(doc, "nudSggq").Value = 180;
                Find<ComboBox>(doc, "cmbDblx").SelectedIndex = 1;
                Find<TextBox>(doc, "txtJzmj").Text = "1200";
                Find<TextBox>(doc, "txtJzmj").Text = "12o0";
                Assert.Equal("1200.00", Find<TextBox>(doc, "txtJzmj").Text);
                doc.EngineeringManage.Engineering = file;
                Call(main, "Run_Save");
                doc.Close();

                Call(main, "OpenLeDoc", file);
                doc = (LeDocForm)main.MdiChildren.Single();
                Application.DoEvents();
                Assert.Equal("LN2017", Find<ComboBox>(doc, "cmbQdgf").SelectedItem);
                Assert.Equal("装饰装修工程", Find<ComboBox>(doc, "cmbZybh").Text);
                Assert.Equal("市教育局", Find<TextBox>(doc, "txtJsdw").Text);
                Assert.Equal("市建一公司", Find<TextBox>(doc, "txtSgqy").Text);
                Assert.Equal(180, Find<NumericUpDown>(doc, "nudSggq").Value);
                Assert.Equal("投标保函", Find<ComboBox>(doc, "cmbDblx").Text);
                Assert.Equal("1200.00", Find<TextBox>(doc, "txtJzmj").Text);
                doc.Close();
            }
            File.Delete(file);
        }

        [Fact]
        public void BillRowsComeFromTheCatalogueGuideAndQuotaBookAndAreEditedMovedFoundAndDeleted()
        {
            using (Answering())
            using (MainForm main = Start("De24", "De16"))
            {
                LeDocForm doc = NewUnit(main);
                // A list from the catalogue fills the new unit's empty list; a quota from its guide, one from the book.
                CatalogueList(doc, "010101002");
                DoubleClick(doc, "tvwGuide_NodeMouseDoubleClick", Guide(doc, "010101002", "1-1"));
                LibraryQuota(doc, "2", "1-2");
                // The list's quantity goes to its quotas in their unit; names and codes are edited in the grid.
                Row(doc, v => (byte)v["band"] == 1)["gcyl"] = 500m;
                Row(doc, v => (byte)v["band"] == 0)["mc"] = "土石方工程";
                Assert.Equal(new[] { "土石方工程 0 0 0", "010101002001 挖一般土方 500 0 0", "1-1 人工挖土方 一、二类土 5 0 0", "1-2 人工挖土方 三类土 5 0 0" }, Bill(doc));

                // A quota needs a list or quota row: on a section the book's quota is refused with a message.
                LibraryQuota(doc, "5", "4-1");
                Assert.Contains("请先在分部分项表中指定要写入定额的清单或子目", Messages.Last());

                // Add a section (it comes with an empty list), type a list code, add a quota row under it and search the book.
                Click(doc, "tlsProject", "tsbAddSeparate");
                Row(doc, v => (byte)v["band"] == 0 && (string)v["mc"] == "")["mc"] = "砌筑工程";
                Row(doc, v => (byte)v["band"] == 1 && (string)v["bh"] == "")["bh"] = "010401001";
                Dialogs.Enqueue(box => { box.Controls.OfType<TextBox>().Single().Text = "砂浆"; box.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick(); });
                Click(doc, "tlsProject", "tsbQuotaFind");
                ListView found = Find<ListView>(doc, "lvwQuotaItem");
                Assert.Equal(new[] { "4-1" }, found.Items.Cast<ListViewItem>().Select(i => i.Text));
                found.Items[0].Selected = true;
                Call(doc, "lvwQuotaItem_DoubleClick", found, EventArgs.Empty);
                Click(doc, "tlsProject", "tsbAddQuota");
                Assert.Equal(new[] { "砌筑工程 0 0 0", "010401001001 砖基础 0 0 0", "4-1 砖基础 M5水泥砂浆 0 0 0", "0 0 0" }, Bill(doc).Skip(4));

                // Find the rows' list and quota in the catalogue trees.
                Row(doc, v => (string)v["bh"] == "1-2");
                Click(doc, "tlsProject", "tsbFindListInTree");
                Assert.Equal("010101002", Find<TreeView>(doc, "tvwListCatalogue").SelectedNode.Name);
                Click(doc, "tlsProject", "tsbFindQuotaInTree");
                Assert.Equal("1-2", Find<ListView>(doc, "lvwQuotaItem").SelectedItems.Cast<ListViewItem>().Single().Text);

                // Move a section and a quota, delete the empty quota and the first section with its rows.
                Row(doc, v => (string)v["bh"] == "1-2");
                Click(doc, "tlsProject", "tsbSlqRowUp");
                Row(doc, v => (string)v["mc"] == "砌筑工程");
                Click(doc, "tlsProject", "tsbSlqRowUp");
                Assert.Equal(new[] { "砌筑工程", "010401001001", "4-1", "0", "土石方工程", "010101002001", "1-2", "1-1" }, Bill(doc).Select(b => b.Split(' ')[0]));
                Row(doc, v => (byte)v["band"] == 2 && (string)v["bh"] == "");
                Click(doc, "tlsProject", "tsbSlqDelete");
                Row(doc, v => (string)v["mc"] == "土石方工程");
                Click(doc, "tlsProject", "tsbSlqDelete");
                Assert.Equal(new[] { "砌筑工程", "010401001001", "4-1" }, Bill(doc).Select(b => b.Split(' ')[0]));

                // The catalogue's measure node lists the measures in the guide; two go in as lists after the current one.
                Row(doc, v => (string)v["bh"] == "010401001001");
                TreeNode safety = Guide(doc, "8", "011707001");
                DoubleClick(doc, "tvwGuide_NodeMouseDoubleClick", safety);
                DoubleClick(doc, "tvwGuide_NodeMouseDoubleClick", safety.NextNode);
                Assert.Equal(new[] { "011707001 安全文明施工 1 0 0", "011707002 夜间施工 1 0 0" }, Bill(doc).Skip(3));
                Discard(doc);
            }
        }

        [Fact]
        public void QuotaBookIsBrowsedPreviewedAndAQuotaKeptAsUserQuotaIsUsedAndDeleted()
        {
            using (Answering())
            using (MainForm main = Start("De24", "De16"))
            {
                File.Delete(Global.UserQuotaFile("De24"));
                LeDocForm doc = NewUnit(main);
                Row(doc, v => (byte)v["band"] == 1);
                LibraryQuota(doc, "2", "1-2");
                ListView quotas = Find<ListView>(doc, "lvwQuotaItem");
                Assert.Equal(new[] { "1-1", "1-2" }, quotas.Items.Cast<ListViewItem>().Select(i => i.Text));

                // Right clicks preview the quota and the chapter's explanation.
                List<string> shown = new List<string>();
                Action<Form> look = form => { shown.Add(string.Join(" ", Nest(form.Controls).Select(c => c.Text))); form.Close(); };
                Dialogs.Enqueue(look);
                Call(doc, "lvwQuotaItem_MouseClick", quotas, new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0));
                Dialogs.Enqueue(look);
                TreeNode chapter = Find<TreeView>(doc, "tvwQuotaCatalogue").Nodes.Find("1", false).Single();
                Call(doc, "tvwQuotaCatalogue_NodeMouseClick", null, new TreeNodeMouseClickEventArgs(chapter, MouseButtons.Right, 1, 0, 0));
                Assert.Contains("人工挖土方 三类土", shown[0]);
                Assert.Contains("综合工日", shown[0]);
                Assert.Contains("土壤类别按一、二类土综合考虑", shown[1]);

                // Keep the quota in the document as a user quota; it is listed under the user quotas and used from there.
                Row(doc, v => (string)v["bh"] == "1-2")["mc"] = "人工挖土方 三类土 湿土";
                Click(doc, "tlsProject", "tsbSaveAsUserQuota");
                LibraryQuota(doc, "8", "1-2");
                Assert.Equal("人工挖土方 三类土 湿土", quotas.Items[0].SubItems[1].Text);
                Assert.Equal(2, Bill(doc).Count(b => b.StartsWith("1-2 人工挖土方 三类土 湿土")));

                // The Del key deletes it from the user quotas after asking.
                quotas.Items[0].Selected = true;
                Call(doc, "lvwQuotaItem_KeyDown", quotas, new KeyEventArgs(Keys.Delete));
                Assert.Contains("删除此项用户定额", Messages.Last());
                Assert.Empty(quotas.Items);
                using (UserQuota userQuota = new UserQuota(Global.UserQuotaFile("De24")))
                    Assert.False(userQuota.Exists("1-2"));
                // The other book a key allows is browsed the same way.
                Find<ComboBox>(doc, "cmbQuota").SelectedValue = "De16";
                Assert.Equal(new[] { "De16", "De16", "De16" }, Find<TreeView>(doc, "tvwQuotaCatalogue").Nodes.Cast<QuotaCatalogueNode>().Select(n => n.Dedh));
                Discard(doc);
            }
        }

        [Fact]
        public void FeeProgramPricesQuotasIsPromotedAndTheProjectIsRecalculatedAndAListPricedDirectly()
        {
            using (Answering())
            using (MainForm main = Start("De24", "De16"))
            {
                LeDocForm doc = NewUnit(main);
                CatalogueList(doc, "010101002");
                DoubleClick(doc, "tvwGuide_NodeMouseDoubleClick", Guide(doc, "010101002", "1-1"));
                LibraryQuota(doc, "2", "1-2");
                Row(doc, v => (byte)v["band"] == 1)["gcyl"] = 500m;

                // The fee program for all quotas: the catalogue's root is refused, then the building program is taken.
                Dialogs.Enqueue(PickCost("0"));
                Dialogs.Enqueue(PickCost("2"));
                Click(doc, "tlsProject", "tsbSelectCost");
                Assert.Contains("请选择一个取费程序", Messages.Single());
                Assert.Equal(new[] { "010101002001 挖一般土方 500 103.13 51565", "1-1 人工挖土方 一、二类土 5 4125 20625", "1-2 人工挖土方 三类土 5 6187.5 30937.5" }, Bill(doc).Skip(1));

                // The first quota's overhead rate raised in its cost table, then promoted to the second quota.
                Row(doc, v => (string)v["bh"] == "1-1");
                Find<TabControl>(doc, "tabProject").SelectedTab = Find<TabPage>(doc, "tpgCost");
                Application.DoEvents();
                DataView costs = (DataView)Find<DataGridView>(doc, "dgvCost").DataSource;
                costs.Cast<DataRowView>().Single(c => (string)c["fymc"] == "管理费")["rate"] = 20m;
                Dialogs.Enqueue(form => { Nest(form.Controls).OfType<ListView>().Single().Items[0].Checked = true; Nest(form.Controls).OfType<Button>().Single(b => b.Text == "推广").PerformClick(); });
                Find<Button>(doc, "btnPromoteCost").PerformClick();
                Assert.Equal(new[] { "010101002001 挖一般土方 500 107.25 53625", "1-1 人工挖土方 一、二类土 5 4290 21450", "1-2 人工挖土方 三类土 5 6435 32175" }, Bill(doc).Skip(1));

                // A list without quotas priced directly: all of its price goes to material here.
                Click(doc, "tlsProject", "tsbAddList");
                DataRowView list = Row(doc, v => (byte)v["band"] == 1 && (string)v["bh"] == "");
                list["bh"] = "010401001";
                list["gcyl"] = 10m;
                Dialogs.Enqueue(form => { Nest(form.Controls).OfType<NumericUpDown>().First().Value = 400m; Nest(form.Controls).OfType<Button>().Single(b => b.Text == "确定").PerformClick(); });
                Menu(doc, "cmsSepLstQut", "cmiAdjustQddj");
                Assert.Equal("010401001001 砖基础 10 400 4000", Bill(doc).Last());

                // The whole calculation fills the fee summary; the root gathers the total and shows it in words.
                Menu(doc, "cmsManage", "cmiWholeCalc");
                LeDoc leDoc = Field<LeDoc>(doc, "foLeDoc");
                Assert.Equal(57625m, leDoc.Qdf);
                Assert.Equal("78,997.75元", Find<Label>(doc, "infZzj").Text);
                Select(doc, "教学楼");
                Click(doc, "tlsManage", "tsbManageLoad");
                Assert.Equal("78,997.75元", Find<Label>(doc, "infZzj").Text);
                Assert.Equal("柒万捌仟玖佰玖拾柒元柒角伍分", Find<Label>(doc, "infZzjd").Text);
                Discard(doc);
            }
        }

        [Fact]
        public void QuotaDetailMaterialsTypeCoefficientsCostTableAndListFeaturesAreEdited()
        {
            using (Answering())
            using (MainForm main = Start("De24", "De16"))
            {
                LeDocForm doc = NewUnit(main);
                CatalogueList(doc, "010101002");
                Dialogs.Enqueue(PickCost("2"));
                Click(doc, "tlsProject", "tsbSelectCost");
                LibraryQuota(doc, "2", "1-1");
                Row(doc, v => (byte)v["band"] == 1)["gcyl"] = 100m;
                Row(doc, v => (string)v["bh"] == "1-1");
                LeDoc leDoc = Field<LeDoc>(doc, "foLeDoc");
                DataRow quota = leDoc.Ds.Tables["Quota"].Rows.Cast<DataRow>().Single();
                TabControl pages = Find<TabControl>(doc, "tabProject");
                DataGridView details = Find<DataGridView>(doc, "dgvDetail");
                Func<string, DataRowView> detail = clbh => details.Rows.Cast<DataGridViewRow>().Select(r => (DataRowView)r.DataBoundItem).Single(v => (string)v["clbh"] == clbh);

                // Materials: add water from the book's material list, change the labour's amount, then restore and delete.
                pages.SelectedTab = Find<TabPage>(doc, "tpgDetail");
                // Letters typed as an amount are refused when the edit ends: the amount stays and the grid goes on.
                details.CurrentCell = details.Rows[0].Cells["dr_clyl"];
                details.BeginEdit(true);
                details.EditingControl.Text = "abc";
                details.EndEdit();
                Assert.Equal("30.000", details.Rows[0].Cells["dr_clyl"].EditedFormattedValue);
                Click(doc, "tlsDetail", "tsbDrAppend");
                details.CurrentCell = details.Rows[1].Cells["dr_clbh"];
                LibraryQuota(doc, "12", "1004");
                detail("1004")["clyl"] = 2m;
                detail("0001")["clyl"] = 35m;
                Assert.Equal(3850m + 10m, (decimal)quota["rgf"] + (decimal)quota["clf"]);
                details.CurrentCell = details.Rows[0].Cells["dr_clbh"];
                Click(doc, "tlsDetail", "tsbRecovery");
                details.CurrentCell = details.Rows[1].Cells["dr_clbh"];
                Click(doc, "tlsDetail", "tsbDrDelete");
                Assert.Equal(new[] { "0001 30" }, details.Rows.Cast<DataGridViewRow>().Select(r => (DataRowView)r.DataBoundItem).Select(v => string.Format("{0} {1:0.##}", v["clbh"], v["clyl"])));
                Assert.Equal(3300m, (decimal)quota["rgf"] + (decimal)quota["clf"]);

                // Type, coefficients and the cost lock.
                Find<ComboBox>(doc, "cmbZmlb").SelectedIndex = 1;
                Find<NumericUpDown>(doc, "nudRgxs").Value = 1.1m;
                Find<CheckBox>(doc, "chkLockCost").Checked = true;
                Assert.Equal(1, (byte)quota["zmlb"]);
                Assert.Equal(3630m, (decimal)quota["rgf"]);
                Assert.True((bool)quota["sdqf"]);

                // The cost table: a row added, given a formula and rate, moved up and deleted.
                pages.SelectedTab = Find<TabPage>(doc, "tpgCost");
                DataGridView costs = Find<DataGridView>(doc, "dgvCost");
                Click(doc, "tlsDetail", "tsbDrAppend");
                DataRowView cost = costs.Rows.Cast<DataGridViewRow>().Select(r => (DataRowView)r.DataBoundItem).Last();
                cost["fymc"] = "风险费";
                cost["jsgs"] = "RGF";
                cost["rate"] = 5m;
                Pick(costs, costs.Rows[costs.Rows.Count - 1], "lqc_code", "风  险");
                Assert.Equal(181.5m, (decimal)quota["fx"]);
                costs.CurrentCell = costs.Rows[costs.Rows.Count - 1].Cells[0];
                Click(doc, "tlsDetail", "tsbDrRowUp");
                Assert.Equal("风险费", ((DataRowView)costs.Rows[costs.Rows.Count - 2].DataBoundItem)["fymc"]);
                costs.CurrentCell = costs.Rows[costs.Rows.Count - 2].Cells[0];
                Click(doc, "tlsDetail", "tsbDrDelete");
                Assert.Equal(0m, (decimal)quota["fx"]);

                // The list's features: a description typed, a feature added and moved up; and its notes.
                Row(doc, v => (byte)v["band"] == 1);
                pages.SelectedTab = Find<TabPage>(doc, "tpgFeature");
                DataGridView features = Find<DataGridView>(doc, "dgvFeature");
                ((DataRowView)features.Rows[0].DataBoundItem)["tzms"] = "三类土";
                Click(doc, "tlsDetail", "tsbDrAppend");
                ((DataRowView)features.Rows[3].DataBoundItem)["tzmc"] = "地下水位";
                features.CurrentCell = features.Rows[3].Cells["ft_tzmc"];
                Click(doc, "tlsDetail", "tsbDrRowUp");
                pages.SelectedTab = Find<TabPage>(doc, "tpgNotes");
                TextBox notes = Find<TextBox>(doc, "txtBeiz");
                notes.Focus();
                notes.Text = "含场内运输";
                Find<DataGridView>(doc, "dgvSepLstQut").Focus();
                Application.DoEvents();
                Assert.Equal("1.土壤类别:三类土。\r\n2.挖土深度。\r\n3.地下水位。\r\n4.弃土运距。\r\n含场内运输", leDoc.XmtzString(leDoc.Ds.Tables["List"].DefaultView[0]));
                Row(doc, v => (byte)v["band"] == 0);
                Assert.Equal("", notes.Text);
                Row(doc, v => (byte)v["band"] == 1);
                Assert.Equal("含场内运输", notes.Text);
                Discard(doc);
            }
        }

        [Fact]
        public void ListToolsCopyPastePromoteAutoSetFormulaColourAndAdjustmentWork()
        {
            using (Answering())
            using (MainForm main = Start("De24", "De16"))
            {
                LeDocForm doc = NewUnit(main);
                LeDoc leDoc = Field<LeDoc>(doc, "foLeDoc");
                CatalogueList(doc, "010101002");
                Dialogs.Enqueue(PickCost("2"));
                Click(doc, "tlsProject", "tsbSelectCost");
                LibraryQuota(doc, "2", "1-1");
                LibraryQuota(doc, "2", "1-2");
                Row(doc, v => (byte)v["band"] == 1)["gcyl"] = 500m;

                // An adjustment quota asks at once which quotas it adjusts: 18% more labour on the first one.
                Dialogs.Enqueue(form => { Nest(form.Controls).OfType<ListView>().Single().Items.Cast<ListViewItem>().First(i => i.Text == "1-1").Checked = true; Nest(form.Controls).OfType<Button>().First(b => b.Text == "确定").PerformClick(); });
                LibraryQuota(doc, "6", "1-4");
                Assert.Equal(new[] { "010101002001 挖一般土方 500 110.55 55275", "1-4 人工挖湿土 人工费增加 0 3712.5 3712.5" }, Bill(doc).Skip(1).Take(2));
                Row(doc, v => (string)v["bh"] == "1-4");
                Dialogs.Enqueue(form => { Nest(form.Controls).OfType<ListView>().Single().Items.Cast<ListViewItem>().Single(i => i.Text == "1-2").Checked = true; Nest(form.Controls).OfType<Button>().First(b => b.Text == "确定").PerformClick(); });
                Click(doc, "tlsProject", "tsbSetAdjust");
                Assert.Equal("1-4 人工挖湿土 人工费增加 0 9281.25 9281.25", Bill(doc)[2]);

                // Without the key the Excel import refuses.
                Click(doc, "tlsProject", "tsbImportExcel");
                Assert.Contains("加密狗", Messages.Last());

                // Promote the list's quotas to a similar list by its quantity; a list without quotas cannot be promoted.
                Click(doc, "tlsProject", "tsbAddList");
                DataRowView second = Row(doc, v => (byte)v["band"] == 1 && (string)v["bh"] == "");
                second["bh"] = "010101002";
                second["gcyl"] = 200m;
                Click(doc, "tlsProject", "tsbPromoteQuota");
                Assert.Contains("不具备推广条件", Messages.Last());
                Row(doc, v => (string)v["bh"] == "010101002001");
                Dialogs.Enqueue(form => Nest(form.Controls).OfType<Button>().Single(b => b.Text == "推广").PerformClick());
                Click(doc, "tlsProject", "tsbPromoteQuota");
                Assert.Equal(new[] { "010101002002 挖一般土方 200 149.53 29906", "1-1 人工挖土方 一、二类土 2 4125 8250", "1-2 人工挖土方 三类土 2 6187.5 12375" }, Bill(doc).Skip(5).Take(3));

                // Quantity by formula: a mistake is shown, then the corrected formula gives the quantity.
                Row(doc, v => (string)v["bh"] == "010101002002");
                Dialogs.Enqueue(form => { Nest(form.Controls).OfType<TextBox>().First().Text = "20*"; Nest(form.Controls).OfType<Button>().Single(b => b.Text == "计算").PerformClick(); });
                Dialogs.Enqueue(form => { Nest(form.Controls).OfType<TextBox>().First().Text = "20*15{长*宽}"; Nest(form.Controls).OfType<Button>().Single(b => b.Text == "计算").PerformClick(); });
                Menu(doc, "cmsSepLstQut", "cmiDorletorFormula");
                Assert.Contains("公式中存在错误", Messages.Last());
                Assert.Equal(new[] { "010101002002 挖一般土方 300 134.07 40221", "1-1 人工挖土方 一、二类土 3 4125 12375" }, Bill(doc).Skip(5).Take(2));

                // Copy the list with its quotas and paste it after itself with the next code.
                Click(doc, "tlsProject", "tsbCopyListQuota");
                Dialogs.Enqueue(form => Nest(form.Controls).OfType<Button>().Single(b => b.Text == "粘贴").PerformClick());
                Click(doc, "tlsProject", "tsbPasteListQuota");
                Assert.Equal(new[] { "010101002003 挖一般土方 300 134.07 40221", "1-1 人工挖土方 一、二类土 3 4125 12375" }, Bill(doc).Skip(9).Take(2));

                // Quotas set from the guide for a masonry list.
                Click(doc, "tlsProject", "tsbAddList");
                Row(doc, v => (byte)v["band"] == 1 && (string)v["bh"] == "")["bh"] = "010401001";
                Click(doc, "tlsProject", "tsbAutoSetQuotaItem");
                Assert.Contains("部分清单已套用定额", Messages.Last());
                Assert.Contains("4-1 砖基础 M5水泥砂浆 0 4190.06 0", Bill(doc));

                // Font colour for the selected rows.
                DataGridView grid = Find<DataGridView>(doc, "dgvSepLstQut");
                grid.Rows[1].Selected = true;
                Dialogs.Enqueue(form => form.DialogResult = DialogResult.OK);
                Click(doc, "tlsProject", "tsbFontColor");
                Assert.Equal(System.Drawing.Color.Black.ToArgb(), leDoc.Ds.Tables["List"].Rows[0]["fclr"]);

                // Without the key, quantities stop being editable once there are more than ten lists.
                DataGridViewCellCancelEventArgs edit = new DataGridViewCellCancelEventArgs(grid.Columns["slq_gcyl"].Index, 1);
                Call(doc, "dgvSepLstQut_CellBeginEdit", grid, edit);
                Assert.False(edit.Cancel);
                while (leDoc.ListRowCount() <= 10)
                    Click(doc, "tlsProject", "tsbAddList");
                Call(doc, "dgvSepLstQut_CellBeginEdit", grid, edit);
                Assert.True(edit.Cancel);
                Assert.Contains("试用版清单数量超过限制行数", Messages.Last());

                // Behind the key check: an Excel bill, chosen in the wizard, replaces the sections with its own.
                string xls = Workbook("清单", new object[] { "序号", "项目编码", "定额编号", "项目名称", "项目特征", "计量单位", "工程量" },
                    new object[] { 1, "010101002001", "1-1", "挖一般土方", "三类土", "m3", 100 }, new object[] { "", "A.4", "", "砌筑工程" },
                    new object[] { 2, "010401001001", "4-1", "砖基础", "M5水泥砂浆", "m3", 20 });
                Dialogs.Enqueue(form =>
                {
                    Nest(form.Controls).OfType<Button>().Single(b => b.Text == "浏览…").PerformClick();
                    Nest(form.Controls).OfType<Button>().Single(b => b.Text == "导入").PerformClick();
                });
                Dialogs.Enqueue(form =>
                {
                    System.Threading.Thread.Sleep(300);
                    Application.DoEvents();
                    Nest(form.Controls).Where(c => c.GetType() == typeof(ComboBox)).ElementAt(1).Text = xls;
                    Nest(form.Controls).OfType<Button>().Single(b => b.Text == "Open").PerformClick();
                });
                Call(doc, "ImportExcelList");
                File.Delete(xls);
                Assert.Equal(new[] { "0 0 4125", "010101002001 挖一般土方 100 41.25 4125", "1-1 人工挖土方 一、二类土 1 4125 4125",
                    "A.4 砌筑工程 0 0 8380.12", "010401001001 砖基础 20 419.01 8380.2", "4-1 砖基础 M5水泥砂浆 2 4190.06 8380.12" }, Bill(doc));
                Discard(doc);
            }
        }
    }
}
