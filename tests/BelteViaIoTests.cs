/*
 * Drives the BelteVia main window through whole editing workflows on a new project. The workflows
 * cover measures, other items, material prices, fee summaries, reports, tender export and import,
 * and imports from other file formats. Start builds the global libraries and opens a MainForm, and
 * NewUnit and AddUnit then fill a unit with two priced lists. OnModal and PickFile must be armed
 * before the call that opens a dialog, because that call blocks until the dialog closes. Each test
 * reaches private fields and handlers by reflection, checks the document's data tables and totals,
 * and deletes the temp files it wrote.
 */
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
    public class BelteViaIoTests
    {
        /// <summary>
        /// Reads a non-public instance field by name from the runtime type; private fields declared
        /// only on a base class are not found this way.
        /// </summary>
        static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>Runs act on the next modal form (dialog or message box) once it is shown.</summary>
        static void OnModal(Action<Form> act)
        {
            // The handler unhooks itself, so it needs a variable that exists before the lambda is
            // assigned.
            EventHandler idle = null;
            idle = (s, e) =>
            {
                // Called on every idle pass; the newest visible modal form is the one the blocking
                // call has just shown, and nothing happens until such a form exists.
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form != null)
                {
                    // Unhooked before act runs, so act runs only once, and act can arm another
                    // OnModal for the next dialog without this handler catching it.
                    Application.Idle -= idle;
                    act(form);
                }
            };
            // Idle is raised inside the modal message loop, so the handler fires while ShowDialog
            // or MessageBox.Show is still blocking the test.
            Application.Idle += idle;
        }

        /// <summary>
        /// The constructors below fill the globals that MainForm and the documents read, each from
        /// a directory that Global provides, so Global comes first.
        /// </summary>
        static MainForm Start()
        {
            new Global("BelteVia");
            // Points the startup path at the test's base directory with trailing slashes trimmed,
            // so the data directories derived from it resolve next to the test binaries.
            typeof(Global).GetField("applicationStartupPath", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            // These constructors are called only for their effect on shared library state; the
            // returned objects are dropped.
            new LayoutLib(Global.UserDataDirection, ApplicationType.Le);
            new HistoryPrice(Global.UserDataDirection);
            new PriceLib(Global.PriceDirection);
            new ReportTree(Global.ReportTreeXml);
            // The books a key would allow.
            new QuotaLib(Global.QuotaDirection, new List<string> { "De16", "De24" });
            // The two books passed to QuotaLib are the only ones the tests open: De24 for new
            // units and De16 for the labour and import cases.
            MainForm main = new MainForm();
            // Removes the form's own MainForm_Shown handler before Show, so whatever it does at
            // startup does not run during the tests.
            main.Shown -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), main, "MainForm_Shown");
            main.Show();
            return main;
        }

        /// <summary>A new project with one unit on LN2017 holding two priced lists.</summary>
        static LeDocForm NewUnit(MainForm main)
        {
            // Run_New opens the new project as the last MDI child, which is why the form is read
            // from the end of the list.
            Call(main, "Run_New");
            LeDocForm doc = (LeDocForm)main.MdiChildren.Last();
            // The project name 教学楼 is what the tender export later reads back as Xmmc.
            Find<TextBox>(doc, "txtGcmc").Text = "教学楼";
            // The unit gets 100 for the dig list and 20 for the brick list; later asserts build on
            // these amounts, for example 20 × 10.472 bricks.
            AddUnit(doc, "土建", 100m, 20m);
            return doc;
        }

        /// <summary>A unit under the project root with a dig (1-1) and a brick base (4-1) list, priced by the fee program 建筑工程.</summary>
        static void AddUnit(LeDocForm doc, string name, decimal dig, decimal brick)
        {
            TreeView tree = Find<TreeView>(doc, "tvwManage");
            // The root must be selected so that tsbManageDwgc adds the unit directly under the
            // project.
            tree.SelectedNode = tree.Nodes[0];
            // The unit shown so far is saved when asked.
            if (tree.Nodes[0].Nodes.Count > 0)
                OnModal(f => f.DialogResult = DialogResult.Yes);
            Click(doc, "tlsManage", "tsbManageDwgc");
            Find<TextBox>(doc, "txtGcmc").Text = name;
            Find<ComboBox>(doc, "cmbQdgf").SelectedItem = "LN2017";
            // Lets the combo box change take effect before the project page and its grid are used.
            Application.DoEvents();
            Page(doc, "tbpProject");
            // Puts a current cell in the list grid so that the inserts below have a current row to
            // work against.
            Grid(doc, "dgvSepLstQut").CurrentCell = Grid(doc, "dgvSepLstQut").Rows[0].Cells["slq_bh"];
            LeDoc ld = (LeDoc)Field(doc, "foLeDoc");
            // A new unit already holds one List row, and the first list item goes into it.
            DataRow list = ld.Ds.Tables["List"].Rows[0];
            using (ListBase lb = Global.CreateListBase("LN2017"))
            {
                // A nine-digit item code becomes a full list code with a suffix, as the asserts
                // show: 010101002 is read back later as 010101002001.
                ld.InputListItem(list, lb.ListItem(0, "010101002"), false);
                list["gcyl"] = dig;
                // Adds a second list after the first, whose qdid it takes as its position.
                DataRow list2 = ld.AddList((int)list["qdid"], 0);
                ld.InputListItem(list2, lb.ListItem(0, "010401001"), false);
                list2["gcyl"] = brick;
                // Quotas come from De24 while the lists use LN2017; the tests rely on this pairing
                // throughout.
                using (Quota quota = QuotaLib.CreateQuota("De24"))
                {
                    // Each quota is tied to its list by the list's qdid: 1-1 goes under the dig
                    // list and 4-1 under the brick list.
                    ld.InputQuotaItem(ld.AddQuota(0, (int)list["qdid"]), quota.FindQuotaItem("1-1", false, false), false, false);
                    ld.InputQuotaItem(ld.AddQuota(0, (int)list2["qdid"]), quota.FindQuotaItem("4-1", false, false), false, false);
                }
            }
            // The fee program for all quotas (dialog 选择取费程序: 建筑工程).
            OnModal(f =>
            {
                TreeView costs = (TreeView)f.Controls[0];
                costs.SelectedNode = costs.Nodes.Find("2", true)[0];
                ((Button)f.Controls.Cast<Control>().First(c => c.Text == "确定")).PerformClick();
            });
            Click(doc, "tlsProject", "tsbSelectCost");
        }

        static DataGridView Grid(Form form, string name)
        {
            return Find<DataGridView>(form, name);
        }

        /// <summary>
        /// Switches the document's tab and pumps messages, so that handlers filling the new page
        /// have run before the test reads it.
        /// </summary>
        static void Page(Form form, string page)
        {
            TabControl tab = Find<TabControl>(form, "tabLeDoc");
            tab.SelectedTab = tab.TabPages[page];
            Application.DoEvents();
        }

        [Fact]
        public void MeasureAndOtherItemsAreEditedAndTotalled()
        {
            using (MainForm main = Start())
            {
                LeDocForm doc = NewUnit(main);
                LeDoc ld = (LeDoc)Field(doc, "foLeDoc");
                // The fee program brought two measure rates; a measure from the tree, then a rate for it.
                Page(doc, "tbpMeasure");
                DataGridView measures = Grid(doc, "dgvMeasure");
                // The first measure's amount is (Rgf + Jxf) × 16.5 / 100, rounded to two places
                // away from zero, so 0.005 goes up.
                Assert.Equal(Math.Round((ld.Rgf + ld.Jxf) * 16.5m / 100, 2, MidpointRounding.AwayFromZero), ld.GetMeasureView()[0]["je"]);
                TreeView tree = Find<TreeView>(doc, "tvwMeasure");
                // The first child of the second tree node is inserted at the second grid row, so
                // it lands third after the two measures from the fee program.
                tree.SelectedNode = tree.Nodes[1].Nodes[0];
                measures.CurrentCell = measures.Rows[1].Cells[1];
                Call(doc, "lklSelectMeasureNode_LinkClicked", null, EventArgs.Empty);
                Assert.Equal(new[] { "安全文明施工费", "夜间施工增加费", "综合脚手架" }, ld.GetMeasureView().Cast<DataRowView>().Select(r => (string)r["mc"]));
                measures.CurrentCell = measures.Rows[2].Cells[1];
                ListView rates = Find<ListView>(doc, "lvwMeasureRate");
                // Only the second rate is selected; a formula RGF at 1.5 follows, giving Rgf × 1.5
                // / 100 rounded to two places.
                rates.Items[0].Selected = false;
                rates.Items[1].Selected = true;
                Call(doc, "lklSelectMeasureRate_LinkClicked", null, EventArgs.Empty);
                DataRow third = ld.GetMeasureView()[2].Row;
                Assert.Equal("RGF", third["gs"]);
                Assert.Equal(Math.Round(ld.Rgf * 1.5m / 100, 2), third["je"]);
                // The third measure moves up to second place, and its csxh changes from 3 to 2.
                Click(doc, "tlsMeasure", "tsbMeasureRowMoveUp");
                Assert.Equal(2, third["csxh"]);
                // A formula naming nothing known is reported and counts 0.
                OnModal(f => f.Close());
                third["gs"] = "RGF+ABC";
                Assert.Equal(0m, third["je"]);
                OnModal(f => f.Close());
                third["gs"] = "@1";    // a category token without its item too
                Assert.Equal(0m, third["je"]);
                measures.CurrentCell = measures.Rows[1].Cells[1];
                // Deletes the row now second, leaving two; the asserts expect the remaining
                // amounts to add up to Csf1.
                Click(doc, "tlsMeasure", "tlsDelMeasure");
                Assert.Equal(2, ld.GetMeasureView().Count);
                Assert.Equal(ld.Csf1, ld.GetMeasureView().Cast<DataRowView>().Sum(r => (decimal)r["je"]));

                // The template's provisional sum, daywork and an added item.
                Page(doc, "tbpOther");
                DataGridView others = Grid(doc, "dgvOther");
                // The template brings six numbered other items, including the two sub-items 2.1
                // and 2.2.
                Assert.Equal(new[] { "1", "2", "2.1", "2.2", "3", "4" }, others.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));
                others.CurrentCell = others.Rows[0].Cells[1];
                // Two detail rows are added under item 1, which then carries 1000 + 500 = 1500.
                Click(doc, "tlsOtherSub", "tsbAddOtsub");
                Click(doc, "tlsOtherSub", "tsbAddOtsub");
                DataGridView subs = Grid(doc, "dgvOtherSub");
                ((DataRowView)subs.Rows[0].DataBoundItem)["je"] = 1000m;
                ((DataRowView)subs.Rows[1].DataBoundItem)["je"] = 500m;
                // Row 4 is item 3; a detail with otid -5 is attached to the first detail's osid,
                // and 10 × 150 = 1500.
                others.CurrentCell = others.Rows[4].Cells[1];
                DataRowView labour = (DataRowView)subs.Rows[0].DataBoundItem;
                DataRow worker = ld.AddOtherSub(-5, (int)labour["osid"]);
                worker["sl"] = 10m;
                worker["dj"] = 150m;
                // The added item becomes row 6 with 300, so Qtf is 1500 + 1500 + 300 = 3300.
                Click(doc, "tlsOther", "tsbAddOther");
                others.CurrentCell = others.Rows[6].Cells[1];
                ((DataRowView)others.Rows[6].DataBoundItem)["je"] = 300m;
                Assert.Equal(1500m + 1500m + 300m, ld.Qtf);
                // Deleting the added item drops its 300, leaving 3000.
                Click(doc, "tlsOther", "tsbDelOther");
                Assert.Equal(3000m, ld.Qtf);
                others.CurrentCell = others.Rows[0].Cells[1];
                // The test expects the first template item to survive deletion, so six rows
                // remain.
                Click(doc, "tlsOther", "tsbDelOther");
                Assert.Equal(6, others.Rows.Count);
                // Two items; the last, moved up so that it is no longer last, is deleted and the project saves.
                Click(doc, "tlsOther", "tsbAddOther");
                Click(doc, "tlsOther", "tsbAddOther");
                ((DataRowView)others.Rows[6].DataBoundItem)["je"] = 300m;
                ((DataRowView)others.Rows[7].DataBoundItem)["je"] = 200m;
                // The second added item (200) moves above the first, so deleting row 6 removes the
                // 200 and keeps the 300, and the numbers run on to 5.
                others.CurrentCell = others.Rows[7].Cells[1];
                Click(doc, "tlsOther", "tsbOtherRowUp");
                others.CurrentCell = others.Rows[6].Cells[1];
                Click(doc, "tlsOther", "tsbDelOther");
                Assert.Equal(new[] { "1", "2", "2.1", "2.2", "3", "4", "5" }, others.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));
                // 有明细 and the detail grid show the new current row.
                DataRowView current = (DataRowView)others.CurrentRow.DataBoundItem;
                // After the delete, the check box and the detail grid's filter must follow the row
                // that became current.
                Assert.Equal((bool)current["have"], Find<CheckBox>(doc, "chkOtherHaveSub").Checked);
                Assert.Equal("otid = " + current["otid"], ((DataView)Grid(doc, "dgvOtherSub").DataSource).RowFilter);
                // 3000 + 300 = 3300 is checked again after the project is saved and one unit file
                // is reloaded from the unpacked directory.
                Assert.Equal(3300m, ld.Qtf);
                // A GUID name in the temp directory keeps parallel or repeated runs from
                // colliding.
                string file = Path.Combine(Path.GetTempPath(), "bv" + Guid.NewGuid().ToString("N") + ".gtlx");
                doc.EngineeringManage.Engineering = file;
                // Run_Save acts on the active child, so the document is activated first.
                doc.Activate();
                Call(main, "Run_Save");
                LeDoc saved = new LeDoc();
                saved.Load(doc.EngineeringManage.DeCompressDirection + "\\" + ((EngineeringNode)Find<TreeView>(doc, "tvwManage").Nodes[0].Nodes[0]).FileName, false);
                Assert.Equal(3300m, saved.Qtf);
                File.Delete(file);
            }
        }

        /// <summary>
        /// Calls a private click handler with the item's owner as sender and event arguments built
        /// from the item.
        /// </summary>
        static void Menu(Form form, string handler, ToolStripItem item)
        {
            Call(form, handler, item.Owner, new ToolStripItemClickedEventArgs(item));
        }

        [Fact]
        public void MaterialPricesAreEditedTakenFromHistoryAndMarketAndReachTheBill()
        {
            using (MainForm main = Start())
            {
                LeDocForm doc = NewUnit(main);
                LeDoc ld = (LeDoc)Field(doc, "foLeDoc");
                // The brick list is located by its full code, so the comparison does not depend on
                // row order.
                DataRow brickList = ld.Ds.Tables["List"].Select("bh = '010401001001'")[0];
                decimal before = (decimal)brickList["hj"], qdf = ld.Qdf;
                // The materials page lists the bricks at 380; the user types 400.
                Page(doc, "tbpCombine");
                FlexCell.Grid grid = Find<FlexCell.Grid>(doc, "grdCombine");
                Assert.Equal("标准砖 240×115×53", grid.Cell(1, 3).Text);
                grid.Range(1, 7, 1, 7).SelectCells();
                // A non-numeric value is refused and the cell keeps 380.00.
                Call(grid, "Commit", 1, 7, "abc");
                Assert.Equal("380.00", grid.Cell(1, 7).Text);
                Call(grid, "Commit", 1, 7, "400");
                // The amount column is quantity × price: 10.472 × 400 = 4188.80.
                Assert.Equal("4188.80", grid.Cell(1, 8).Text);
                // The typed price is also stored as a history price; the key joins the book with
                // 1003.
                Assert.Equal(400m, HistoryPrice.ReadPrice("De24.1003", 0m));
                // Flag the mortar as an estimated price: it shows under 暂估材料 and in the other items.
                Call(grid, "Commit", 3, 10, "True");
                Find<TreeView>(doc, "tvwCombine").SelectedNode = Find<TreeView>(doc, "tvwCombine").Nodes[0].Nodes["zg"];
                Assert.Equal(2, grid.Rows);
                Assert.Equal("水泥砂浆 M5", grid.Cell(1, 3).Text);
                // The filter goes back to cl before the page is left.
                Find<TreeView>(doc, "tvwCombine").SelectedNode = Find<TreeView>(doc, "tvwCombine").Nodes[0].Nodes["cl"];
                // Leaving the page sums the new brick price into the bill and the totals.
                Page(doc, "tbpOther");
                // 20 m3 of brick base take 10.472 thousand bricks: 209.44 more, give or take the unit price's rounding.
                Assert.InRange((decimal)brickList["hj"] - before, 209m, 210m);
                // The list total grows by 20 m3 × 10.472 × (400 − 380) / 10 ... as the test
                // states, by 209.44 in Qdf, while the list's own total may differ by rounding.
                Assert.Equal(qdf + 209.44m, ld.Qdf);
                Grid(doc, "dgvOther").CurrentCell = Grid(doc, "dgvOther").Rows[2].Cells[1];
                // Row 2 of the other items is the estimated-material item, whose detail now lists
                // the mortar.
                Assert.Equal("水泥砂浆 M5", Grid(doc, "dgvOtherSub").Rows[0].Cells["os_mc"].Value);

                // Back to the book price, then the history price again.
                Page(doc, "tbpCombine");
                grid.Range(1, 7, 1, 7).SelectCells();
                ToolStripMenuItem price = (ToolStripMenuItem)((ContextMenuStrip)Field(doc, "cmsCombine")).Items["cmiCombinePrice"];
                // ddiPriceRemove restores the book price of 380; ddiPriceHistory brings back the
                // stored 400.
                Menu(doc, "cmiCombinePrice_DropDownItemClicked", price.DropDownItems["ddiPriceRemove"]);
                Assert.Equal("380.00", grid.Cell(1, 7).Text);
                Menu(doc, "cmiCombinePrice_DropDownItemClicked", price.DropDownItems["ddiPriceHistory"]);
                Assert.Equal("400.00", grid.Cell(1, 7).Text);

                // The market price of the quarter, without tax and with tax.
                Find<TextBox>(doc, "txtSeekPrice").Text = "砖";
                Find<Button>(doc, "btnSeekPrice").PerformClick();
                ListView prices = Find<ListView>(doc, "lvwPrice");
                Assert.Equal("标准砖 240×115×53", prices.Items.Cast<ListViewItem>().Single().Text);
                prices.Items[0].Selected = true;
                ContextMenuStrip menu = prices.ContextMenuStrip;
                Menu(doc, "cmsPrice_ItemClicked", menu.Items["cmiPriceUseBhsjg"]);
                Assert.Equal("380.00", grid.Cell(1, 7).Text);
                // The with-tax item gives 429.40 where the without-tax item gave 380.00.
                Menu(doc, "cmsPrice_ItemClicked", menu.Items["cmiPriceUseHsjg"]);
                Assert.Equal("429.40", grid.Cell(1, 7).Text);
            }
        }

        [Fact]
        public void MaterialsAreTracedToQuotasLabourPricedAndEditedAcrossTheProject()
        {
            using (MainForm main = Start())
            {
                LeDocForm doc = NewUnit(main);
                LeDoc ld = (LeDoc)Field(doc, "foLeDoc");
                // The bricks come from quota 4-1; 定位 jumps to it in the bill.
                Page(doc, "tbpCombine");
                FlexCell.Grid grid = Find<FlexCell.Grid>(doc, "grdCombine");
                grid.Range(1, 3, 1, 3).SelectCells();
                // Armed before tsbAntiLook; the trace dialog lists a blank header row and the
                // quota 4-1, and choosing 4-1 then the locate button jumps to the bill.
                OnModal(f =>
                {
                    DataGridView rows = (DataGridView)f.Controls.Find("DataGridView", false)[0];
                    Assert.Equal(new[] { "", "4-1" }, rows.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["debh"].Value));
                    rows.CurrentCell = rows.Rows[1].Cells[2];
                    ((Button)f.Controls.Cast<Control>().Single(c => c.Text == "在分部分项表中定位")).PerformClick();
                });
                Click(doc, "tlsCombine", "tsbAntiLook");
                // Locating switches to the project page and makes 4-1 the current row.
                Assert.Equal("tbpProject", Find<TabControl>(doc, "tabLeDoc").SelectedTab.Name);
                Assert.Equal("4-1", Grid(doc, "dgvSepLstQut").CurrentRow.Cells["slq_bh"].Value);

                // The labour tool is for the 2008-2016 books; on De24 it only explains.
                Page(doc, "tbpCombine");
                string said = null;
                // On De24 the labour tool only shows a message box with the title 消息, which the
                // test records and closes.
                OnModal(f => { said = f.Text; f.Close(); });
                Click(doc, "tlsCombine", "tsbLabourPrice");
                Assert.Equal("消息", said);
                // On a unit of the 2016 book the labour price is raised from 110 to 130.
                ld.Dedh = "De16";
                DataRow digList = ld.Ds.Tables["List"].Select("bh = '010101002001'")[0];
                decimal dig = (decimal)digList["hj"];
                OnModal(f =>
                {
                    DataGridView labours = (DataGridView)f.Controls[0];
                    Assert.Equal("综合工日", labours.Rows[0].Cells["clmc"].Value);
                    // Raising the labour price from 110 to 130 must reach the materials table and
                    // raise the dig list's total.
                    labours.Rows[0].Cells["scjg"].Value = 130m;
                    ((Button)f.Controls.Cast<Control>().Single(c => c.Text == "确定")).PerformClick();
                });
                Click(doc, "tlsCombine", "tsbLabourPrice");
                Assert.Equal(130m, ld.Ds.Tables["Combine"].Select("clmc = '综合工日'")[0]["scjg"]);
                Assert.True((decimal)digList["hj"] > dig);
                ld.Dedh = "De24";

                // A second unit; on the project the bricks of both units are one row, re-priced for both.
                AddUnit(doc, "二号楼", 50m, 10m);
                // From the unit's materials, 整体工料机 saves it and shows the project's.
                string file = Path.Combine(Path.GetTempPath(), "bv" + Guid.NewGuid().ToString("N") + ".gtlx");
                doc.EngineeringManage.Engineering = file;
                Page(doc, "tbpCombine");
                // The first click saves the project to the file and shows the project-wide
                // materials.
                Click(doc, "tlsCombine", "tsbWholeCombine");
                Assert.True(File.Exists(file));
                File.Delete(file);
                TreeView tree = Find<TreeView>(doc, "tvwManage");
                Assert.Equal("tbpCombine", Find<TabControl>(doc, "tabLeDoc").SelectedTab.Name);
                Assert.Equal("标准砖 240×115×53", grid.Cell(1, 3).Text);
                // Both units' bricks share one row: 10.472 + 5.236 = 15.708.
                Assert.Equal("15.708", grid.Cell(1, 5).Text);
                grid.Range(1, 7, 1, 7).SelectCells();
                Call(grid, "Commit", 1, 7, "420");
                // Armed for the confirmation that the second click raises before it writes the new
                // price into every unit.
                OnModal(f => f.DialogResult = DialogResult.OK);
                Click(doc, "tlsCombine", "tsbWholeCombine");
                Assert.Equal("420.00", grid.Cell(1, 7).Text);
                // Each unit file is reloaded from disk to check that 420 reached both.
                foreach (EngineeringNode unit in tree.Nodes[0].Nodes)
                {
                    LeDoc saved = new LeDoc();
                    saved.Load(doc.EngineeringManage.DeCompressDirection + "\\" + unit.FileName, false);
                    Assert.Equal(420m, saved.Ds.Tables["Detail"].Select("clmc = '标准砖 240×115×53'")[0]["scjg"]);
                }
            }
        }

        [Fact]
        public void FeeSummaryTemplateIsChosenAndItsRowsEdited()
        {
            using (MainForm main = Start())
            {
                LeDocForm doc = NewUnit(main);
                LeDoc ld = (LeDoc)Field(doc, "foLeDoc");
                Page(doc, "tbpCollect");
                DataGridView rows = Grid(doc, "dgvCollect");
                // Looks up a summary row by its fee name; it throws when no row matches.
                Func<string, DataRow> fee = name => ld.Ds.Tables["Collect"].Select(string.Format("fymc = '{0}'", name))[0];
                // The fee program brought the summary; choosing the template again asks first, No keeps the rows.
                TreeView modules = Find<TreeView>(doc, "tvwCollectModule");
                modules.SelectedNode = modules.Nodes[0].Nodes[0];
                fee("税金")["rate"] = 3m;
                // No keeps the edited tax rate of 3; Yes on the double-click reapplies the
                // template, whose tax rate is 9.
                OnModal(f => f.DialogResult = DialogResult.No);
                Call(doc, "lblSelectCostRule_Click", null, EventArgs.Empty);
                Assert.Equal(3m, fee("税金")["rate"]);
                OnModal(f => f.DialogResult = DialogResult.Yes);
                Call(doc, "tvwCollectModule_NodeMouseDoubleClick", null, null);
                Assert.Equal(9m, fee("税金")["rate"]);
                Assert.Equal(new[] { "1", "2", "3", "4", "5", "6" }, rows.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["xsxh"].Value));
                decimal zzj = ld.Zzj;
                Assert.Equal((decimal)fee("工程造价")["fees"], zzj);

                // A row inserted after 其他项目费 renumbers the later rows, and the sums that ran over its place take it in.
                rows.CurrentCell = rows.Rows[2].Cells["fymc"];
                Click(doc, "tlsCollect", "tsbCollectInsertRow");
                // Formulas that summed over the insertion point take the new number in: 1+2+3+4
                // becomes 1+2+3+4+5.
                Assert.Equal("1+2+3+4+5", fee("税金")["jsgs"]);
                Assert.Equal("1+2+3+4+5+6", fee("工程造价")["jsgs"]);
                DataRow added = ld.Ds.Tables["Collect"].Select("xsxh = '4'")[0];
                added["fymc"] = "创优费";
                added["jsgs"] = "QDF";
                added["rate"] = 2m;
                // The new row's fee is Qdf × 2 / 100, rounded to two places.
                Assert.Equal(Math.Round(ld.Qdf * 0.02m, 2), added["fees"]);
                // Picking a code by the pattern 安全文明* fills the row's code with AQWM.
                Pick(rows, rows.Rows[3], "code", "安全文明*");
                Assert.Equal("AQWM", added["code"]);
                // The total grows by the new fee plus 9% tax on it, compared to zero decimal
                // places.
                Assert.Equal(zzj + (decimal)added["fees"] + Math.Round((decimal)added["fees"] * 0.09m, 2), ld.Zzj, 0);
                // A formula naming nothing known counts 0.
                added["jsgs"] = "QDF+XYZ";
                Assert.Equal(0m, added["fees"]);
                added["jsgs"] = "QDF+@jsj";
                Assert.Equal(0m, added["fees"]);
                rows.CurrentCell = rows.Rows[3].Cells["fymc"];
                // Moving the row up renumbers it from 4 to 3; the sub-row appended to it is then
                // numbered 3.1.
                Click(doc, "tlsCollect", "tsbCollectRowMoveUp");
                Assert.Equal("3", added["xsxh"]);
                rows.CurrentCell = rows.Rows[2].Cells["fymc"];
                Click(doc, "tlsCollect", "tsbCollectAppendSub");
                Assert.Equal("3.1", ld.Ds.Tables["Collect"].Select("dady = " + added["fyid"])[0]["xsxh"]);
                rows.CurrentCell = rows.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["xsxh"].Value == "3").Cells["fymc"];
                // Deleting the parent row also removes its sub-row, leaving six rows, the old
                // formula and the old total.
                Click(doc, "tlsCollect", "tsbCollectDeleteRow");
                Assert.Equal(6, rows.Rows.Count);
                Assert.Equal("1+2+3+4", fee("税金")["jsgs"]);
                Assert.Equal(zzj, ld.Zzj);
            }
        }

        [Fact]
        public void ReportsArePreviewedPrintedAndExportedFromBehindTheKeyCheck()
        {
            using (MainForm main = Start())
            {
                LeDocForm doc = NewUnit(main);
                LeDoc ld = (LeDoc)Field(doc, "foLeDoc");
                Find<TextBox>(doc, "txtJsdw").Text = "市教育局";
                Page(doc, "tbpReport");
                TreeView tree = Find<TreeView>(doc, "tvwReport");
                Microsoft.Reporting.WinForms.ReportViewer viewer = Find<Microsoft.Reporting.WinForms.ReportViewer>(doc, "reportViewer");
                // The bid version lists the priced reports; the bill report shows the lists with 4-place quantities.
                Assert.Equal("单位工程费用汇总表", tree.Nodes[0].Nodes[1].Text);
                // The third report node is tb2-0, the bill with the unit's name as the gcmc
                // parameter and a blank header row before the two lists.
                tree.SelectedNode = tree.Nodes[0].Nodes[2];
                Assert.EndsWith("tb2-0.rdlc", viewer.LocalReport.ReportPath);
                Assert.Equal("土建", viewer.LocalReport.Parameters["gcmc"][0]);
                DataTable bill = (DataTable)viewer.LocalReport.DataSources.Single().Value;
                Assert.Equal(new[] { "", "010101002001", "010401001001" }, bill.Rows.Cast<DataRow>().Select(r => (string)r["bh"]));
                // The report file's format string is what gives quantities four decimal places.
                Assert.Contains("<Format>0.0000;-0.0000;\\</Format>", File.ReadAllText(viewer.LocalReport.ReportPath));
                // The preparation version has the unpriced bill.
                Find<RadioButton>(doc, "rdbQdbz").Checked = true;
                Assert.Equal("分部分项工程量清单", tree.Nodes[0].Nodes[1].Text);
                Find<RadioButton>(doc, "rdbQdbj").Checked = true;
                tree.Nodes[0].Nodes[6].Checked = true;

                // Without a key printing and export refuse.
                int refused = 0;
                // Each button shows one message box, so a separate closer is armed before each
                // click and the count must be 2.
                OnModal(f => { refused++; f.Close(); });
                Find<Button>(doc, "btnPrints").PerformClick();
                OnModal(f => { refused++; f.Close(); });
                Find<Button>(doc, "btnExcel").PerformClick();
                Assert.Equal(2, refused);
                // Behind the check: each ticked report is prepared and sent to the printer (the stand-in renders no page).
                List<ReportNode> ticked = (List<ReportNode>)Call(doc, "CheckedReports", tree.Nodes, new List<ReportNode>());
                // The ticked reports are collected in tree order; six rdlc names are expected.
                Assert.Equal(new[] { "tb0-0", "tb1-0", "tb2-0", "tb3-0", "tb4-0", "tb5-0" }, ticked.Select(n => n.Rdlc));
                foreach (ReportNode node in ticked)
                {
                    // Each report is prepared into the shared viewer before it is run, so the
                    // viewer ends with the last report's data source, Rcj.
                    Call(doc, "PrepareReport", node);
                    using (ReportNoPreview report = new ReportNoPreview(viewer.LocalReport, node.Infeed))
                        report.Run();
                }
                Assert.Equal("Rcj", viewer.LocalReport.DataSources.Single().Name);
                // ... and exported to an .xls workbook, one sheet per ticked report.
                string xls = Path.Combine(Path.GetTempPath(), "bv" + Guid.NewGuid().ToString("N") + ".xls");
                // The export dialog gets the document, the ticked report names and the target
                // path, which is typed into its private text box.
                using (ExportXls export = new ExportXls(ld, doc, ticked.ConvertAll(n => n.Rdlc), EngineeringType.Dwgc, true))
                {
                    ((TextBox)Field(export, "txtXlsPath")).Text = xls;
                    // 导出 writes the file, and the same button, now 完成, closes the dialog.
                    OnModal(f => { ((Button)Field(f, "btnExport")).PerformClick(); ((Button)Field(f, "btnExport")).PerformClick(); });
                    // ShowDialog blocks until the armed handler has clicked the button twice, once
                    // to export and once to close.
                    export.ShowDialog();
                }
                using (FileStream stream = File.OpenRead(xls))
                {
                    NPOI.HSSF.UserModel.HSSFWorkbook book = new NPOI.HSSF.UserModel.HSSFWorkbook(stream);
                    // NPOI reads back one sheet per ticked report, in the same order.
                    Assert.Equal(new[] { "封面", "单位工程费用汇总表", "分部分项工程量清单与计价表", "措施项目清单与计价表", "其他项目清单与计价表", "人材机汇总表" },
                        Enumerable.Range(0, book.NumberOfSheets).Select(i => book.GetSheetName(i)));
                    Assert.Equal("招 标 人：市教育局", book.GetSheet("封面").GetRow(2).GetCell(0).StringCellValue);
                    NPOI.SS.UserModel.ISheet sheet = book.GetSheet("分部分项工程量清单与计价表");
                    Assert.Equal("010401001001", sheet.GetRow(5).GetCell(1).StringCellValue);
                    // Row 5 holds the brick list; its 20 appears as 20.0000 and row 6 holds Qdf
                    // with two places.
                    Assert.Equal("20.0000", sheet.GetRow(5).GetCell(5).StringCellValue);
                    Assert.Equal(string.Format("{0:F2}", ld.Qdf), sheet.GetRow(6).GetCell(7).StringCellValue);
                }
                File.Delete(xls);

                // On the project the summary report lists its units.
                decimal zzj = ld.Zzj;
                // Selecting the root and loading it, with Yes for the save prompt, puts the
                // project itself in the document.
                Find<TreeView>(doc, "tvwManage").SelectedNode = Find<TreeView>(doc, "tvwManage").Nodes[0];
                OnModal(f => f.DialogResult = DialogResult.Yes);
                Click(doc, "tlsManage", "tsbManageLoad");
                Page(doc, "tbpReport");
                tree.SelectedNode = tree.Nodes[0].Nodes[0];
                // The project summary report lists its single unit with the unit's total saved
                // before the switch.
                DataTable units = (DataTable)viewer.LocalReport.DataSources.Single().Value;
                Assert.Equal("土建", units.Rows.Cast<DataRow>().Single()["gcmc"]);
                Assert.Equal(zzj, units.Rows[0]["zzj"]);
            }
        }

        static IEnumerable<Control> Nest(Control.ControlCollection controls)
        {
            // Flattens a control tree depth-first, each control followed by all its descendants.
            return controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Nest(c.Controls)));
        }

        /// <summary>Answers the next file dialog with path (Cancel when null), then runs next on the modal after it.</summary>
        static void PickFile(string path, Action<Form> next = null)
        {
            // Armed before the call that opens the file dialog; the first modal after that call is
            // assumed to be the dialog.
            OnModal(f =>
            {
                // Mono's file dialog fills its folder view from a worker thread; closing it first crashes that thread.
                System.Threading.Thread.Sleep(300);
                // The sleep and message pump let the dialog finish filling before it is touched.
                Application.DoEvents();
                // The follow-up handler is armed before the dialog closes, so it catches the modal
                // that the action opens next.
                if (next != null)
                    OnModal(next);
                if (path == null)
                {
                    f.Close();
                    return;
                }
                // Matches the exact ComboBox type only, and the second such combo box takes the
                // path.
                Nest(f.Controls).Where(c => c.GetType() == typeof(ComboBox)).ElementAt(1).Text = path;
                // Exactly one button must read Open or Save, or Single throws.
                Nest(f.Controls).OfType<Button>().Single(b => b.Text == "Open" || b.Text == "Save").PerformClick();
            });
        }

        [Fact]
        public void TenderFileIsExportedFromAProjectAndImportedBack()
        {
            string file = Path.Combine(Path.GetTempPath(), "bv" + Guid.NewGuid().ToString("N") + ".gtlx");
            // The tender file is read from the project's path with the .lnzb extension.
            string tender = Path.ChangeExtension(file, ".lnzb");
            using (MainForm main = Start())
            {
                LeDocForm doc = NewUnit(main);
                LeDoc ld = (LeDoc)Field(doc, "foLeDoc");
                Find<TextBox>(doc, "txtGcbh").Text = "TJ-01";
                // Two otid -1 details and one otid -5 detail are added; they are read back later
                // from the tender file and from the import.
                ld.AddOtherSub(-1, 0)["mc"] = "设计变更";
                ld.AddOtherSub(-1, 0)["mc"] = "政策调整";
                ld.AddOtherSub(-5, 1)["mc"] = "普工";
                AddUnit(doc, "二号楼", 50m, 10m);
                doc.EngineeringManage.Engineering = file;
                doc.Activate();
                Call(main, "Run_Save");
                // Closing the document asks whether to save, and the handler answers Yes only to a
                // dialog titled 保存.
                OnModal(f => { if (f.Text == "保存") f.DialogResult = DialogResult.Yes; });
                doc.Close();

                // The code holds nothing to write for the Lntb tables; the item says so.
                string lntb = null;
                OnModal(f => { lntb = f.Text; f.Close(); });
                // The Lntb export only shows a 提示 message.
                Call(main, "Run_ExportLntb");
                Assert.Equal("提示", lntb);
                // Cancelling the file choice does nothing; choosing the saved project writes the tender file.
                PickFile(null);
                // Cancelling the file dialog must leave no tender file.
                Call(main, "Run_ExportLnzb");
                Assert.False(File.Exists(tender));
                string said = null;
                // The follow-up message after the export is captured and closed.
                PickFile(file, f => { said = f.Text; f.Close(); });
                Call(main, "Run_ExportLnzb");
                Assert.Equal("提示", said);
                DataSet read = new DataSet();
                // The schema is loaded before the data, so the tables and relations such as
                // Gcxx_Qdxm exist when the XML is read.
                read.ReadXmlSchema(Path.Combine(Global.SysDataDirection, "新点招标架构(3.0).xsd"));
                read.ReadXml(tender);
                DataRow summary = read.Tables["JingJiBiao"].Rows.Cast<DataRow>().Single();
                Assert.Equal("教学楼", summary["Xmmc"]);
                Assert.Equal(new[] { "土建", "二号楼" }, read.Tables["Gcxx"].Rows.Cast<DataRow>().Select(r => (string)r["Dwgcmc"]));
                DataRow first = read.Tables["Gcxx"].Rows[0];
                Assert.Equal("TJ-01", first["Dwgcbh"]);
                // The lists are reached through the relations Gcxx to Qdxm to QdBt to QdMx of the
                // first unit.
                DataRow[] lists = first.GetChildRows("Gcxx_Qdxm")[0].GetChildRows("Qdxm_QdBt")[0].GetChildRows("QdBt_QdMx");
                Assert.Equal(new[] { "010101002001", "010401001001" }, lists.Select(r => (string)r["Qdbm"]));
                Assert.Equal(100m, lists[0]["Sl"]);
                // List features are written as numbered descriptions joined by semicolons.
                Assert.Equal("1.土壤类别;2.挖土深度;3.弃土运距", lists[0]["Xmtz"]);
                Assert.Equal(new[] { "1", "2", "2.1", "2.2", "3", "4" }, first.GetChildRows("Gcxx_Qtxm")[0].GetChildRows("Qtxm_QtxmMx").Select(r => (string)r["Xmlb"]));
                Assert.Equal(new[] { "设计变更", "政策调整" }, first.GetChildRows("Gcxx_Zlje")[0].GetChildRows("Zlje_ZljeMx").Select(r => (string)r["Mc"]));
                Assert.Equal(2, first.GetChildRows("Gcxx_Csxm")[0].GetChildRows("Csxm_Csxm1")[0].GetChildRows("Csxm1_Csxm1Mx").Length);

                // The tender file opens as a new project with both units, their lists, features, measures and other items.
                PickFile(tender);
                // The import opens the tender file as the only MDI child; its first unit must be
                // loaded before its data can be checked.
                Call(main, "Run_EpImport");
                LeDocForm imported = (LeDocForm)main.MdiChildren.Single();
                TreeView tree = Find<TreeView>(imported, "tvwManage");
                Assert.Equal("教学楼", tree.Nodes[0].Text);
                Assert.Equal(new[] { "土建", "二号楼" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                tree.SelectedNode = tree.Nodes[0].Nodes[0];
                Click(imported, "tlsManage", "tsbManageLoad");
                // The unit keeps TJ-01 as Bdbh, and the three features come back in tzxh order.
                LeDoc unit = (LeDoc)Field(imported, "foLeDoc");
                Assert.Equal("TJ-01", unit.Bdbh);
                Assert.Equal(new[] { "010101002001", "010401001001" }, unit.Ds.Tables["List"].Rows.Cast<DataRow>().Select(r => (string)r["bh"]));
                Assert.Equal(new[] { "土壤类别", "挖土深度", "弃土运距" }, unit.Ds.Tables["Feature"].Select("qdid = " + unit.Ds.Tables["List"].Rows[0]["qdid"], "tzxh").Select(r => (string)r["tzms"]));
                Assert.Equal(2, unit.GetMeasureView().Count);
                Assert.Equal(new[] { "设计变更", "政策调整" }, unit.GetOtherSubView(-1).Cast<DataRowView>().Select(r => (string)r["mc"]));
                Assert.Equal("普工", unit.Ds.Tables["OtherSub"].Select("otid = -5 and dady = 1")[0]["mc"]);
                // A distinct .imported name keeps the saved import from overwriting the exported
                // project; the cleanup below deletes it with the rest.
                imported.EngineeringManage.Engineering = Path.ChangeExtension(file, ".imported.gtlx");
                OnModal(f => { if (f.Text == "保存") f.DialogResult = DialogResult.Yes; });
                imported.Close();
            }
            // Deletes every file sharing the GUID name: the project, the tender file and the
            // imported project.
            foreach (string f in Directory.GetFiles(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + "*"))
                File.Delete(f);
        }

        /// <summary>A BePro project (.gtbx) written by BePro's document class: one unit on the book, a section with two quotas.</summary>
        static string BeProProject(string dedh)
        {
            // Builds a project file of the Be application type from the Be templates, in a fresh
            // temp directory.
            string file = Path.Combine(Path.GetTempPath(), "bv" + Guid.NewGuid().ToString("N") + ".gtbx");
            EngineeringManage project = new EngineeringManage(Path.Combine(Global.TempDirection, Guid.NewGuid().ToString()),
                Global.SysDataDirection + "\\BeTemplate.dxgc", Global.SysDataDirection + "\\BeTemplate.dwgc", ApplicationType.Be);
            BePro.BeDoc bd = new BePro.BeDoc();
            // The root document is loaded, named and saved before the unit is created from it.
            bd.Load(project.Root, false);
            bd.Gcmc = "综合楼";
            bd.Dedh = dedh;
            bd.Save();
            // NewEngineering adds unit "0" as a single unit, and bd loads it to fill it.
            bd.Load(project.NewEngineering("0", EngineeringType.Dwgc), false);
            bd.Gcmc = "土建";
            bd.Dedh = dedh;
            // The fee file name ends with the year from the book code: De16 gives 建筑工程2016 and
            // De24 gives 建筑工程2024.
            bd.Qfwj = "建筑工程20" + dedh.Substring(2);
            // qfid 2 is what the import is expected to carry over as Qfid.
            bd.Ds.Tables["Info"].Rows[0]["qfid"] = 2;
            DataRow separate = bd.AddSeparate(0);
            separate["mc"] = "土石方";
            using (Quota quota = QuotaLib.CreateQuota(dedh))
            {
                DataRow dig = bd.AddQuota(0, (int)separate["fbid"]);
                bd.InputQuotaItem(dig, quota.FindQuotaItem("1-1", false, false), UnaddExecuteMethod.Add);
                dig["gcyl"] = 2m;
                // The brick quota is placed after the dig quota by its zmid; the quantities are 2
                // and 3.
                DataRow brick = bd.AddQuota((int)dig["zmid"], 0);
                bd.InputQuotaItem(brick, quota.FindQuotaItem("4-1", false, false), UnaddExecuteMethod.Add);
                brick["gcyl"] = 3m;
            }
            bd.Save();
            project.Engineering = file;
            // The project is saved to the file and closed, and only its path is returned.
            project.SaveEngineering();
            project.CloseEngineering();
            return file;
        }

        [Fact]
        public void BeProProjectIsImportedAsABillProject()
        {
            // A fresh main window is opened for each book, since the using sits inside the loop.
            foreach (string dedh in new[] { "De16", "De24" })
            using (MainForm main = Start())
            {
                string gtbx = BeProProject(dedh);
                // Each quota of the BePro project becomes a list with that quota, priced by the fee program mapped from its fee file;
                // a 2024 book keeps the template's list standard.
                PickFile(gtbx);
                Call(main, "Run_ImportBePro");
                LeDocForm doc = (LeDocForm)main.MdiChildren.Single();
                TreeView tree = Find<TreeView>(doc, "tvwManage");
                Assert.Equal("综合楼", tree.Nodes[0].Text);
                tree.SelectedNode = tree.Nodes[0].Nodes[0];
                Click(doc, "tlsManage", "tsbManageLoad");
                LeDoc ld = (LeDoc)Field(doc, "foLeDoc");
                Assert.Equal("土建", ld.Gcmc);
                Assert.Equal("LN2017", ld.Qdk);
                Assert.Equal(2, ld.Qfid);
                // The BePro profession 0 maps to 建筑工程, which must also fill the list catalogue.
                Assert.Equal("建筑工程", Find<ComboBox>(doc, "cmbZybh").Text);    // BePro's profession 0, with its list catalogue
                Assert.NotEmpty(Find<TreeView>(doc, "tvwListCatalogue").Nodes);
                Assert.Equal(new[] { "1-1", "4-1" }, ld.Ds.Tables["Quota"].Select("", "zmid").Select(r => (string)r["bh"]));
                DataRow[] lists = ld.Ds.Tables["List"].Select("", "qdxh");
                Assert.Equal(2, lists.Length);
                Assert.True((decimal)lists[1]["hj"] > 0);
                // The summary's 分部分项工程费 row must equal Qdf after the import.
                Assert.Equal(ld.Qdf, ld.Ds.Tables["Collect"].Select("fymc = '分部分项工程费'")[0]["fees"]);
                doc.EngineeringManage.Engineering = Path.ChangeExtension(gtbx, ".gtlx");
                OnModal(f => { if (f.Text == "保存") f.DialogResult = DialogResult.Yes; });
                doc.Close();
                File.Delete(gtbx);
                File.Delete(Path.ChangeExtension(gtbx, ".gtlx"));
            }
        }

        /// <summary>Runs SQL on a Jet file, which the programs' OleDb replacement keeps as SQLite, with the sqlite3 tool the build uses.</summary>
        static void Sql(string file, string sql)
        {
            // -bail makes sqlite3 stop at the first failing statement and exit with a nonzero
            // code; the path is quoted so spaces survive.
            using (System.Diagnostics.Process tool = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("sqlite3", "-bail \"" + file + "\"")
            { RedirectStandardInput = true, UseShellExecute = false }))
            {
                tool.StandardInput.Write(sql);
                // Closing stdin signals end of input, so the tool finishes and WaitForExit
                // returns.
                tool.StandardInput.Close();
                tool.WaitForExit();
                // Any SQL error fails the test here through the exit code.
                Assert.Equal(0, tool.ExitCode);
            }
        }

        [Fact]
        public void LegacyBeProFileIsImportedAsABillProject()
        {
            string gtb = Path.Combine(Path.GetTempPath(), "bv" + Guid.NewGuid().ToString("N") + ".gtb");
            using (MainForm main = Start())
            {
                // A 2008 BePro file: the project, a unit on De16 with one section of two quotas, its fees and a measure.
                File.Copy(Path.Combine(Global.SysDataDirection, "Template.gtb"), gtb);
                const string info = "(gcid, parent, xh, dwgc, gcmc, gcbh, zybh, wjlb, dedh, zrdw, isss, istd, hlws, zbmc, jzmj, zbdw, bzrq, zjqz, qtmc, iszd, zdbt, " +
                    "dyrq, dyrj, dyb5, jsdw, sgqy, bzdw, bzje, shdw, shje, sddw, sdje, gcxz, zjly, glms, beiz, bzrn, bzzh, shrn, shrq)";
                const string quota = "(zmid, fbid, gcid, xh, dedh, debh, bm, mc, dw, dorletor, dj, drgf, dclf, djxf, hj, hrgf, hclf, hjxf, bz, rgfc, clfc, jxfc, " +
                    "rgxs, clxs, jxxs, zmlb, csxm, tzxm, tzxx, deid, mlid, chao, xjws, ylgs)";
                const string detail = "(dtid, zmid, gcid, clbh, clmc, cldw, cljg, scjg, jsjs, clyl, clbz, isrs, iszc, iswz, rgf, clf, jxf, tpbh, bz)";
                // Quota 1-1 is 3 × 2400 = 7200 and quota 4-1 is 2 × 3485.43 = 6970.86, so the
                // first Cost row holds 7200 + 6970.86 = 14170.86.
                Sql(gtb,
                    "INSERT INTO Info " + info + " VALUES (1, 0, 1, 0, '实验楼', '', 0, '', 'De16', 0, 0, 0, 2, '建筑面积', 800, '平方米', '2025-03-01', 0, '', 0, '', 0, 0, 0, '市教育局', '', '', 0, '', 0, '', 0, '', '', '', '', '', '', '', '2025-03-01');" +
                    "INSERT INTO Info " + info + " VALUES (2, 1, 1, 1, '土建', 'SY-01', 0, '', 'De16', 0, 0, 0, 2, '建筑面积', 800, '平方米', '2025-03-01', 0, '', 0, '', 0, 0, 0, '市教育局', '建工集团', '', 0, '', 0, '', 0, '', '', '', '', '李四', 'A001', '王五', '2025-03-02');" +
                    "INSERT INTO Separate (fbid, gcid, hzfx, xh, mc, hj, hrgf, hclf, hjxf, bz) VALUES (1, 2, '', 1, '基础工程', 0, 0, 0, 0, '');" +
                    "INSERT INTO Quota " + quota + " VALUES (1, 1, 2, 1, 'De16', '1-1', '010101003', '人工挖土方 一、二类土', '100m3', 3, 2400, 2400, 0, 0, 7200, 7200, 0, 0, '', 0, 0, 0, 1, 1, 1, 5, 0, 0, '', 1, 2, 0, 3, '');" +
                    "INSERT INTO Quota " + quota + " VALUES (2, 1, 2, 2, 'De16', '4-1', '010301001', '砖基础 M5水泥砂浆', '10m3', 2, 3485.43, 960, 2466.93, 58.5, 6970.86, 1920, 4933.86, 117, '', 0, 0, 0, 1, 1, 1, 0, 0, 0, '', 4, 5, 0, 3, '');" +
                    "INSERT INTO Detail " + detail + " VALUES (1, 1, 2, '0001', '综合工日', '工日', 80, 80, '', 30, 1, 0, 0, 0, 80, 0, 0, '', '');" +
                    "INSERT INTO Detail " + detail + " VALUES (2, 2, 2, '0001', '综合工日', '工日', 80, 80, '', 12, 1, 0, 0, 0, 80, 0, 0, '', '');" +
                    "INSERT INTO Detail " + detail + " VALUES (3, 2, 2, '1003', '标准砖 240×115×53', '千块', 380, 400, '', 5.236, 3, 0, 0, 0, 0, 380, 0, '', '');" +
                    "INSERT INTO Cost (id, parentid, daid, gcid, sn, name, formula, rate, fee, feecode, notes, expd, print) VALUES " +
                    "(1, 0, 1, 2, 1, '直接费', 'A', 100, 14170.86, '', '', 1, 1), (2, 0, 1, 2, 2, '措施费', '', 0, 0, '', '', 1, 1), " +
                    "(3, 2, 1, 2, 1, '安全文明施工费', 'RGF+JXF', 12, 0, '', '', 1, 1), (4, 0, 1, 2, 3, '企业管理费', 'RGF+JXF', 15, 0, 'GLF', '', 1, 1), " +
                    "(5, 0, 1, 2, 4, '利润', 'RGF+JXF', 10, 0, 'LR', '', 1, 1), (6, 0, 1, 2, 5, '税金', 'A', 3.48, 0, 'SJ', '', 1, 1), " +
                    "(7, 0, 1, 2, 6, '增值税', 'A', 9, 0, '', '', 1, 1);" +
                    "INSERT INTO Other (gcid, xh, clbh, clmc, cldw, cljg, clyl, hjje, zmid, ylyz, bz) VALUES (2, 1, '', '铸铁井盖', '套', 0, 0, 0, 1, 1, '');");

                // The legacy file gives a project with its unit, priced on the 2008 list standard by the matching fee program.
                PickFile(gtb);
                // The legacy import maps the unit to LN2008 and carries the rates over: GLF as 15
                // into CostModule and SJ as 3.48 into Collect.
                Call(main, "Run_ImportBePro");
                LeDocForm doc = (LeDocForm)main.MdiChildren.Single();
                TreeView tree = Find<TreeView>(doc, "tvwManage");
                Assert.Equal("实验楼", tree.Nodes[0].Text);
                tree.SelectedNode = tree.Nodes[0].Nodes[0];
                Click(doc, "tlsManage", "tsbManageLoad");
                LeDoc ld = (LeDoc)Field(doc, "foLeDoc");
                Assert.Equal("土建", ld.Gcmc);
                Assert.Equal("LN2008", ld.Qdk);
                Assert.Equal("李四", ld.Zjs);
                Assert.Equal(new[] { "010101003001", "010301001001" }, ld.Ds.Tables["List"].Select("", "qdxh").Select(r => (string)r["bh"]));
                Assert.Equal(15m, ld.Ds.Tables["CostModule"].Select("code = 'GLF'")[0]["rate"]);
                Assert.Equal(3.48m, ld.Ds.Tables["Collect"].Select("code = 'SJ'")[0]["rate"]);
                Assert.Equal("安全文明施工费", ld.GetMeasureView()[0]["mc"]);
                // The brick's market price of 400 is kept rather than its book price of 380.
                Assert.Equal(400m, ld.Ds.Tables["Detail"].Select("clmc = '标准砖 240×115×53'")[0]["scjg"]);
                // The Other row tied to zmid 1 becomes one material row.
                Assert.Single(ld.Ds.Tables["Detail"].Select("clmc = '铸铁井盖'"));    // the other material linked to 1-1
                Assert.True(ld.Qdf > 0);
                doc.EngineeringManage.Engineering = Path.ChangeExtension(gtb, ".gtlx");
                OnModal(f => { if (f.Text == "保存") f.DialogResult = DialogResult.Yes; });
                doc.Close();
                File.Delete(Path.ChangeExtension(gtb, ".gtlx"));

                // A .gtb written by BePro's own Save As .gtb, which leaves out the compiler and reviewer, imports too.
                string gtbx = BeProProject("De24");
                // Opens the .gtb file from BeProProject as a Be project, so it can be written
                // again as a .gtb.
                EngineeringManage bePro = new EngineeringManage(gtbx, Path.Combine(Global.TempDirection, Guid.NewGuid().ToString()),
                    Global.SysDataDirection + "\\BeTemplate.dxgc", Global.SysDataDirection + "\\BeTemplate.dwgc", ApplicationType.Be);
                File.Copy(Path.Combine(Global.SysDataDirection, "Template.gtb"), gtb, true);
                // SaveAsGtb is private on BePro.MainForm and is picked by its exact parameter
                // types, then invoked on a throwaway instance.
                using (BePro.MainForm beProMain = new BePro.MainForm())
                    typeof(BePro.MainForm).GetMethod("SaveAsGtb", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(EngineeringManage), typeof(string) }, null)
                        .Invoke(beProMain, new object[] { bePro, gtb });
                bePro.CloseEngineering();
                PickFile(gtb);
                Call(main, "Run_ImportBePro");
                doc = (LeDocForm)main.MdiChildren.Single();
                tree = Find<TreeView>(doc, "tvwManage");
                Assert.Equal("综合楼", tree.Nodes[0].Text);
                tree.SelectedNode = tree.Nodes[0].Nodes[0];
                Click(doc, "tlsManage", "tsbManageLoad");
                ld = (LeDoc)Field(doc, "foLeDoc");
                Assert.Equal("土建", ld.Gcmc);
                Assert.Equal(new[] { "1-1", "4-1" }, ld.Ds.Tables["Quota"].Select("", "zmid").Select(r => (string)r["bh"]));
                Assert.True(ld.Qdf > 0);
                doc.EngineeringManage.Engineering = Path.ChangeExtension(gtb, ".gtlx");
                OnModal(f => { if (f.Text == "保存") f.DialogResult = DialogResult.Yes; });
                doc.Close();
                File.Delete(gtbx);
            }
            File.Delete(gtb);
            File.Delete(Path.ChangeExtension(gtb, ".gtlx"));
        }

        [Fact]
        public void Le2008ProjectTreeIsImported()
        {
            string mdb = Path.Combine(Path.GetTempPath(), "bv" + Guid.NewGuid().ToString("N") + ".mdb");
            // Info rows form the tree: gcid 1 with parn -1 is the project, 2 is a single item
            // under it, 3 is a unit under 2, and 4 is a unit directly under the project.
            Sql(mdb, "CREATE TABLE Info (gcid INT PRIMARY KEY, parn INT, dwgc BIT, gcmc TEXT, jsdw TEXT, sgqy TEXT, tbfr TEXT, bjy TEXT, bjzh TEXT, jzmj CURRENCY);" +
                "INSERT INTO Info VALUES (1, -1, 0, '', '市教育局', '建工集团', '赵六', '李四', 'A001', 2400), (2, 0, 0, '一号楼', '', '', '', '', '', 1200)," +
                " (3, 2, 1, '土建', '', '', '', '', '', 0), (4, 0, 1, '室外工程', '', '', '', '', '', 0);");
            using (MainForm main = Start())
            {
                // The file's project, single item and units become a new project's tree, shown in a window.
                PickFile(null);
                // Cancelling the file dialog must open no window.
                Call(main, "mnuTool_ImportLe2008_Click", null, EventArgs.Empty);
                Assert.Empty(main.MdiChildren);
                PickFile(mdb);
                Call(main, "mnuTool_ImportLe2008_Click", null, EventArgs.Empty);
                LeDocForm doc = (LeDocForm)main.MdiChildren.Single();
                TreeNode root = Find<TreeView>(doc, "tvwManage").Nodes[0];
                // The root takes its name from the file name, since the project row's gcmc is
                // empty.
                Assert.Equal(Path.GetFileNameWithoutExtension(mdb), root.Text);
                Assert.Equal(new[] { "一号楼", "室外工程" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal("土建", root.Nodes[0].Nodes.Cast<TreeNode>().Single().Text);
                // The project row's value 李四 ends up as Zjs on the document.
                Assert.Equal("李四", ((LeDoc)Field(doc, "foLeDoc")).Zjs);
                doc.EngineeringManage.Engineering = Path.ChangeExtension(mdb, ".gtlx");
                OnModal(f => { if (f.Text == "保存") f.DialogResult = DialogResult.Yes; });
                doc.Close();
            }
            File.Delete(mdb);
            File.Delete(Path.ChangeExtension(mdb, ".gtlx"));
        }
    }
}
