/*
 * Drives the BePro main window and its document form as a user would, covering materials, prices,
 * fees, reports and .gtb files. The constructor builds the program's shared libraries on the build
 * output folder and opens a new project. That project has one unit, with quota 4-1 ×10 in bill row
 * 2 and 1-3 ×2 in row 3. Every test starts from that state and reaches the form's private handlers
 * and fields by name. A timer answers message boxes and keeps their text, so refusals can be
 * counted. Settle waits for the form's background price workers before a test ends, and Dispose
 * closes every document, saving into a per-test temporary folder before deleting it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BePro;
using TelneLix;
using Xunit;
using static Tests.Ui;

namespace Tests
{
    // BePro's materials, prices, fees, reports and .gtb files, worked through MainForm and BeDocForm as a user works them.
    public class BeProMaterialsReportsTests : IDisposable
    {
        /// <summary>
        /// Binding flags used to find a member by reflection whatever its access, here the
        /// parameterless SaveAsGtb of the main form.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        /// <summary>
        /// Text of every message box the timer has answered, in the order they appeared; tests
        /// count or search it to check refusals and errors.
        /// </summary>
        readonly List<string> messages = new List<string>();
        /// <summary>
        /// A WinForms timer ticks on the UI thread, so it also fires inside a message box's own
        /// modal loop and can close the box without blocking the test.
        /// </summary>
        readonly Timer answer = new Timer { Interval = 200, Enabled = true };
        /// <summary>
        /// A fresh folder per test instance, named with a GUID so runs never share files; Dispose
        /// deletes it with everything saved there.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "bp7" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The main window, created once per test; its MDI children are the open document forms.
        /// </summary>
        readonly MainForm main;
        /// <summary>
        /// Not readonly because the .gtb test closes the document and reopens the saved file, which
        /// gives a new form.
        /// </summary>
        BeDocForm doc;

        // The program's start on the test folder, with the book a 2024 key would allow; a new project with one unit
        // holding 4-1 ×10 (brick, water, mortar, mixer) and 1-3 ×2 (excavator).
        public BeProMaterialsReportsTests()
        {
            // The libraries below are constructed only for their effect on shared program state;
            // none of the results is kept. Global comes first because the others take their
            // folders from its properties.
            new Global("BePro");
            // Points the program's private start-up path at the build output folder, so the quota,
            // price and report paths resolve to the data copied beside the test assembly.
            typeof(Global).GetField("applicationStartupPath", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            // Loads both books, De24 and De16; the 2016 book is needed by the labour-price test,
            // which makes a unit on De16.
            new QuotaLib(Global.QuotaDirection, new List<string> { "De24", "De16" });
            new PriceLib(Global.PriceDirection);
            new CostModule(Global.CostModuleDireection);
            new HistoryPrice(Global.UserDataDirection);
            new LayoutLib(Global.UserDataDirection, ApplicationType.Be);
            new ReportTree(Global.ReportTreeXml);
            // The folder must exist before any test saves a project, report or spreadsheet into
            // it.
            Directory.CreateDirectory(dir);
            // Message boxes are answered with their first button (OK, Yes) and kept.
            answer.Tick += delegate
            {
                // The list is copied with ToList before any button is clicked, because a click
                // closes the box and changes Application.OpenForms during the loop.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
                {
                    // The box's text is read from a private field of the message box form, since
                    // the box exposes no public property for it.
                    messages.Add(Field<string>(box, "msgbox_text"));
                    // The first button is OK or Yes, so every confirmation the program asks for is
                    // accepted.
                    box.Controls.OfType<Button>().First().PerformClick();
                }
            };
            // The main window must be shown and its messages pumped before Run_New, so the new
            // document can be created as an MDI child.
            main = new MainForm();
            main.Show();
            Application.DoEvents();
            Call(main, "Run_New");
            // Single asserts that Run_New opened exactly one document.
            doc = (BeDocForm)main.MdiChildren.Single();
            Application.DoEvents();
            // The unit keeps the default book; adding row 3 through the tool button gives the bill
            // a second editable row.
            NewUnit(null);
            Quota(2, "4-1", "10");
            Click("tlsProject", "tsbAddQuota");
            Quota(3, "1-3", "2");
        }

        /// <summary>
        /// Every document gets a fresh .gtbx path inside the test folder before it closes, so any
        /// save made on closing lands in the folder deleted at the end.
        /// </summary>
        public void Dispose()
        {
            // The timer is disposed only after the forms, so message boxes raised while closing
            // are still answered.
            foreach (BeDocForm form in main.MdiChildren)
            {
                form.EngineeringManage.Engineering = Path.Combine(dir, Guid.NewGuid() + ".gtbx");
                form.Close();
            }
            main.Dispose();
            answer.Dispose();
            Directory.Delete(dir, true);
        }

        T Find<T>(string name) where T : Control
        {
            // Searches the whole control tree of the document form; Single throws if the name is
            // missing or used twice, which catches a renamed control at once.
            return (T)doc.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Read fresh on every use, since creating or loading a unit changes the form's active
        /// document.
        /// </summary>
        BeDoc Doc { get { return doc.ActiveBeDoc; } }

        /// <summary>
        /// DoEvents lets the click's follow-up work, such as tab changes and grid refreshes, run
        /// before the caller checks the result.
        /// </summary>
        void Click(string strip, string button)
        {
            Find<ToolStrip>(strip).Items[button].PerformClick();
            Application.DoEvents();
        }

        void Tab(string page)
        {
            // Setting SelectedTab raises the page's events, and some pages load or write data when
            // they are entered or left.
            TabControl tab = Find<TabControl>("tabBeDoc");
            tab.SelectedTab = tab.TabPages[page];
            Application.DoEvents();
        }

        // A unit below the project root (the loaded unit is saved first), on the given default book.
        void NewUnit(string dedh)
        {
            // Selecting the root first places the new unit directly below the project root.
            TreeView tree = Find<TreeView>("tvwManage");
            tree.SelectedNode = tree.Nodes[0];
            Click("tlsManage", "tsbManageDwgc");
            // The book is set after the unit is added, because the add resets the unit's form
            // fields.
            if (dedh != null) Find<ComboBox>("cmbDedh").SelectedValue = dedh;
            Tab("tbpProject");
        }

        // Typing a quota code and its quantity into a row of the bill of quantities.
        void Quota(int row, string code, string quantity)
        {
            // Column 2 takes the quota code and column 5 the quantity. The code is entered first,
            // so the row has its quota before a quantity is applied to it.
            FlexCell.Grid grid = Find<FlexCell.Grid>("grdSepQut");
            Call(doc, "SepQutGrid_SetCellText", grid, new FlexCell.Grid.SetCellTextEventArgs(row, 2, code));
            Call(doc, "SepQutGrid_SetCellText", grid, new FlexCell.Grid.SetCellTextEventArgs(row, 5, quantity));
        }

        // The analysis page on the given node of the material tree.
        FlexCell.Grid Materials(string node)
        {
            // The material tree is only filled on the analysis page, so the page is opened before
            // a node is looked up.
            Tab("tbpCombine");
            TreeView tree = Find<TreeView>("tvwCombine");
            // Nodes are found by key through every level, for example "cl" for materials, "rg" for
            // labour, "Other" and "Equip".
            tree.SelectedNode = tree.Nodes.Find(node, true).First();
            Application.DoEvents();
            return Find<FlexCell.Grid>("grdCmbOth");
        }

        // A user's edit of a cell of the analysis grid.
        void Edit(FlexCell.Grid grid, int row, int col, string text)
        {
            // Both handlers are called, SetCellText to store the text and CellChange to react to
            // it, because a real edit raises both and the price logic runs in the second.
            Call(doc, "CmbOthGrid_SetCellText", grid, new FlexCell.Grid.SetCellTextEventArgs(row, col, text));
            Call(doc, "CmbOthGrid_CellChange", grid, new FlexCell.Grid.CellChangeEventArgs(row, col));
        }

        DataRow[] Rows(string table, string sort)
        {
            // An empty filter keeps every row; the sort string orders them, for example by "xhao"
            // for list order.
            return Doc.Ds.Tables[table].Select("", sort);
        }

        // Lets the form's background price lookups finish and report back: the test ends only after they have.
        void Settle()
        {
            // Each worker is polled until it is idle. DoEvents lets its completion handler run on
            // the UI thread, which would otherwise never report back while the test sleeps.
            foreach (string worker in new[] { "AsyncPrice", "AsyncPriceTree", "AsyncCostModule" })
                while (Field<System.ComponentModel.BackgroundWorker>(doc, worker).IsBusy)
                {
                    System.Threading.Thread.Sleep(20);
                    Application.DoEvents();
                }
        }

        // Runs an action on the next dialog of type T once it shows.
        void OnDialog<T>(Action<T> act) where T : Form
        {
            // The dialog is usually modal, so this must be set up before the click that opens it.
            // The timer then fires inside the dialog's modal loop and polls every 300 ms until a
            // form of type T is open.
            Timer timer = new Timer { Interval = 300, Enabled = true };
            timer.Tick += delegate
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (form == null) return;
                // Disposed before the action runs, so the action runs only once even when it
                // closes the dialog and another tick is pending.
                timer.Dispose();
                act(form);
            };
        }

        // Fee template 建筑工程2024/一般计税法/<class> picked from the fee page.
        void ChooseFees(int cls)
        {
            // The fee-template tree is on the fee page, which must be open first.
            Tab("tbpCollect");
            TreeView tree = Find<TreeView>("tvwCostModule");
            // Root, then the first node at each of the next two levels, then the chosen class;
            // class 0 gives the template named 一类工程, as the fee-copy test asserts.
            tree.SelectedNode = tree.Nodes[0].Nodes[0].Nodes[0].Nodes[cls];
            Call(doc, "lblSelectCostRule_Click", tree, EventArgs.Empty);
        }

        /// <summary>
        /// The brick gets a market price of 400 against a book price of 380. Its difference 52.36 ×
        /// 20 = 1047.20 is shown and kept in the price history.
        /// </summary>
        [Fact]
        public void MarketPricesKeepTheirHistoryAndTheMenuResetsThem()
        {
            FlexCell.Grid grid = Materials("cl");
            Assert.Equal(new[] { "标准砖 240×115×53", "水", "水泥砂浆 M5" }, Enumerable.Range(1, 3).Select(r => grid.Cell(r, 2).Text));
            Edit(grid, 1, 6, "400");
            // The text is not a number, so the handler leaves the water price at 5.00.
            Edit(grid, 2, 6, "五元");           // not a number: the price stays
            Assert.Equal("400.00", grid.Cell(1, 6).Text);
            Assert.Equal("1047.20", grid.Cell(1, 7).Text);
            Assert.Equal("5.00", grid.Cell(2, 6).Text);
            // The edited price is stored under the material code, so a later lookup returns 400
            // rather than the default 0.
            Assert.Equal(400m, HistoryPrice.ReadPrice("De24.1003", 0m));

            ToolStripMenuItem price = (ToolStripMenuItem)Field<ContextMenuStrip>(doc, "cmsCombine").Items["cmiCombinePrice"];
            grid.Range(1, 6, 1, 6).SelectCells();
            // With the price cell selected, Remove goes back to the book price 380 and History
            // brings back the saved 400. After another Remove, All History restores 400 as well.
            Call(doc, "cmiCombinePrice_DropDownItemClicked", price, new ToolStripItemClickedEventArgs(price.DropDownItems["ddiPriceRemove"]));
            Assert.Equal("380.00", grid.Cell(1, 6).Text);
            Call(doc, "cmiCombinePrice_DropDownItemClicked", price, new ToolStripItemClickedEventArgs(price.DropDownItems["ddiPriceHistory"]));
            Assert.Equal("400.00", grid.Cell(1, 6).Text);
            Call(doc, "cmiCombinePrice_DropDownItemClicked", price, new ToolStripItemClickedEventArgs(price.DropDownItems["ddiPriceRemove"]));
            Call(doc, "cmiCombinePrice_DropDownItemClicked", price, new ToolStripItemClickedEventArgs(price.DropDownItems["ddiPriceAllHistory"]));
            Assert.Equal("400.00", grid.Cell(1, 6).Text);

            ContextMenuStrip menu = Field<ContextMenuStrip>(doc, "cmsCombine");
            // After ordering by cost the mortar moves above the water; the brick, the only row
            // with a price difference, stays first.
            Call(doc, "cmsCombine_ItemClicked", menu, new ToolStripItemClickedEventArgs(menu.Items["cmiCombineOrderByCost"]));
            Assert.Equal(new[] { "标准砖 240×115×53", "水泥砂浆 M5", "水" }, Enumerable.Range(1, 3).Select(r => grid.Cell(r, 2).Text));
            Tab("tbpCollect");
            // Only the brick has a difference from its book price, so the project's difference
            // total Cc equals its 1047.20.
            Assert.Equal(1047.20m, Doc.Cc);
            Settle();
        }

        /// <summary>
        /// Other materials are priced at quantity × price: the pipe is 2 × 5000 = 10000. The
        /// fastener's price "x" is not a number, so its total is 0.
        /// </summary>
        [Fact]
        public void OtherMaterialsAndEquipmentAreAddedMovedDeletedAndPasted()
        {
            FlexCell.Grid grid = Materials("Other");
            Click("tlsCombine", "tsbCombineRowAdd");
            Edit(grid, 1, 1, "钢管"); Edit(grid, 1, 2, "t"); Edit(grid, 1, 3, "2"); Edit(grid, 1, 4, "5000");
            Click("tlsCombine", "tsbCombineRowAdd");
            Edit(grid, 2, 1, "扣件"); Edit(grid, 2, 3, "100"); Edit(grid, 2, 4, "x");
            Assert.Equal(new[] { "钢管:10000", "扣件:0" }, Rows("Other", "xhao").Select(r => r["clmc"] + ":" + r["hjje"]));
            grid.Range(2, 1, 2, 1).SelectCells();
            // Moving row 2 up swaps the two rows' xhao order, which the sorted rows then show.
            Click("tlsCombine", "tsbCombineRowUp");
            Assert.Equal(new[] { "扣件", "钢管" }, Rows("Other", "xhao").Select(r => r["clmc"]));
            grid.Range(1, 1, 1, 1).SelectCells();
            Click("tlsCombine", "tsbCombineRowDel");
            Assert.Equal("钢管", Rows("Other", "xhao").Single()["clmc"]);

            grid = Materials("cl");
            // Column 0 selects whole rows 1 to 2, the brick and the water, for copying.
            grid.Range(1, 0, 2, 0).SelectCells();
            Click("tlsCombine", "tsbGljCopy");
            Materials("Equip");
            Click("tlsCombine", "tsbGljPaste");
            // Pasted at their book prices: brick 52.36 × 380 = 19896.80 and water 10.5 × 5 =
            // 52.50. Their sum 19949.30 becomes the equipment fee Sbf.
            Assert.Equal(new[] { "标准砖 240×115×53:19896.80", "水:52.50" }, Rows("Equip", "xhao").Select(r => r["clmc"] + ":" + r["hjje"]));
            Tab("tbpCollect");
            Assert.Equal(10000m, Doc.Qtf);
            Assert.Equal(19949.30m, Doc.Sbf);
            Settle();
        }

        [Fact]
        public void AMaterialIsTracedBackToItsQuotaRow()
        {
            FlexCell.Grid grid = Materials("cl");
            grid.Range(1, 2, 1, 2).SelectCells();
            // The dialog lists the quota rows that use the selected material; only 4-1 uses the
            // brick, so one row is listed.
            int listed = 0;
            OnDialog<AntiLook>(dialog =>
            {
                listed = ((DataGridView)dialog.Controls.Find("DataGridView", true).Single()).Rows.Count;
                ((Button)dialog.Controls.Find("btnPositioning", true).Single()).PerformClick();
            });
            // The dialog handler is armed first, then this click opens it. Positioning jumps back
            // to bill row 2 and to the brick in its detail grid.
            Click("tlsCombine", "tsbAntiLook");
            Assert.Equal(1, listed);
            Assert.Equal("tbpProject", Find<TabControl>("tabBeDoc").SelectedTab.Name);
            Assert.Equal(2, Find<FlexCell.Grid>("grdSepQut").ActiveCell.Row);
            Assert.Equal("标准砖 240×115×53", Find<DataGridView>("dgvDetail").CurrentCell.Value);
            Settle();
        }

        [Fact]
        public void LabourPriceOfA2016BookIsWrittenIntoTheQuotaContent()
        {
            // A second unit on the 2016 book with 4-1 ×5, so labour is priced from that book.
            NewUnit("De16");
            Quota(2, "4-1", "5");
            Assert.Equal(17427.15m, Doc.A);
            Materials("rg");
            decimal[] listed = null;
            OnDialog<LabourPrice>(dialog =>
            {
                DataGridView grid = dialog.Controls.OfType<DataGridView>().Single();
                listed = grid.Rows.Cast<DataGridViewRow>().Select(r => (decimal)r.Cells["clyl"].Value).ToArray();
                // The labour price is set to 100 in the dialog's scjg column before its first
                // button confirms it.
                grid.Rows[0].Cells["scjg"].Value = 100m;
                dialog.Controls.OfType<Button>().First().PerformClick();
            });
            Click("tlsCombine", "tsbLabourPrice");
            Assert.Equal(new[] { 60m }, listed);
            // The confirmed price is written into the quota content's detail row for code 0001.
            Assert.Equal(100m, (decimal)Doc.Ds.Tables["Detail"].Select("clbh='0001'").Single()["cljg"]);
            // A rises by the listed quantity 60 times the 20 that the new price adds.
            Assert.Equal(17427.15m + 60 * 20, Doc.A);
            Settle();
        }

        [Fact]
        public void UserMaterialsAndAnExcelTableJoinTheOtherAndEquipmentLists()
        {
            // Two user materials are written straight into the user-data file before the dialog
            // reads it.
            File.WriteAllText(Path.Combine(Global.UserDataDirection, "UserClb.xml"), "<DocumentElement>" +
                "<UserClb><clbh>U1</clbh><clmc>防水卷材</clmc><cldw>m2</cldw><cljg>35</cljg></UserClb>" +
                "<UserClb><clbh>U2</clbh><clmc>密封胶</clmc><cldw>支</cldw><cljg>12.5</cljg></UserClb></DocumentElement>");
            Materials("Other");
            OnDialog<UserClb>(dialog =>
            {
                DataGridView grid = (DataGridView)dialog.Controls.Find("dgvUserClb", true).Single();
                ToolStrip tools = dialog.Controls.OfType<ToolStrip>().Single(t => t.Items.ContainsKey("tsbToDoc"));
                // Row 1 (密封胶) is sent first and row 0 second, so the Other list shows them in that
                // order.
                grid.CurrentCell = grid.Rows[1].Cells[1];
                tools.Items["tsbToDoc"].PerformClick();
                grid.CurrentCell = grid.Rows[0].Cells[1];
                tools.Items["tsbToDoc"].PerformClick();
                grid.CurrentCell = grid.Rows[grid.NewRowIndex].Cells[1];    // the empty new row adds nothing
                tools.Items["tsbToDoc"].PerformClick();
                tools.Items.OfType<ToolStripComboBox>().Single().SelectedIndex = 1;    // a price typed without tax is kept with it
                // With the without-tax option picked, typing 100 here is stored with tax, so the
                // file then holds a price starting with 117 for 防水卷材.
                grid.CurrentCell = grid.Rows[0].Cells["cljg"];
                grid.BeginEdit(true);
                grid.EditingControl.Text = "100";
                grid.EndEdit();
                dialog.Close();
            });
            Click("tlsCombine", "tsbUserClb");
            // The Other list keeps the prices the items had when they were sent, 12.5 and 35; the
            // later edit changes only the user file.
            Assert.Equal(new[] { "密封胶:12.5", "防水卷材:35" }, Rows("Other", "xhao").Select(r => r["clmc"] + ":" + r["cljg"]));
            Assert.Contains("<cljg>117", File.ReadAllText(Path.Combine(Global.UserDataDirection, "UserClb.xml")));

            // An equipment table from Excel: the heading row and a row whose quantity is not a number stay out.
            string xls = Path.Combine(dir, "设备.xls");
            // Every cell is written as text, including the numbers, as a typed Excel table would
            // often hold them.
            var book = new NPOI.HSSF.UserModel.HSSFWorkbook();
            var sheet = book.CreateSheet("设备");
            string[][] cells = { new[] { "名称", "单位", "数量", "单价" }, new[] { "水泵", "台", "2", "3500" },
                new[] { "风机", "台", "二", "900" }, new[] { "闸阀 DN50", "个", "4", "260" } };
            for (int r = 0; r < cells.Length; r++)
                for (int c = 0; c < 4; c++)
                    (sheet.GetRow(r) ?? sheet.CreateRow(r)).CreateCell(c).SetCellValue(cells[r][c]);
            using (FileStream fs = File.Create(xls)) book.Write(fs);
            Materials("Equip");
            // OnFileDialog answers the open-file dialog with this path.
            OnFileDialog(xls);
            Click("tlsCombine", "tsbImportXls");
            // Pump 2 × 3500 = 7000 and valve 4 × 260 = 1040; the heading row and the fan, whose
            // quantity "二" is not a number, are left out.
            Assert.Equal(new[] { "水泵:7000", "闸阀 DN50:1040" }, Rows("Equip", "xhao").Select(r => r["clmc"] + ":" + (decimal)r["hjje"]));
            Settle();
        }

        [Fact]
        public void MarketPriceLookupFillsThePriceOfTheMaterial()
        {
            FlexCell.Grid grid = Materials("cl");
            ComboBox period = Find<ComboBox>("cmbPrice");
            // The price periods offered for the market-price lookup.
            Assert.Equal(new object[] { "2024-12", "2025-03" }, period.Items.Cast<object>());
            TreeView tree = Find<TreeView>("tvwPrice");
            // The price tree fills in the background, so this waits up to 50 × 50 ms for its first
            // node.
            for (int i = 0; i < 50 && tree.Nodes.Count == 0; i++) { System.Threading.Thread.Sleep(50); Application.DoEvents(); }
            tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "砖瓦");
            ListView list = Find<ListView>("lvwPrice");
            ListViewItem item = list.Items.Cast<ListViewItem>().Single();
            // The first four columns are name, unit, price without tax and price with tax.
            Assert.Equal(new[] { "标准砖 240×115×53", "千块", "380.00", "429.40" }, item.SubItems.Cast<ListViewItem.ListViewSubItem>().Take(4).Select(s => s.Text));
            grid.Range(1, 2, 1, 2).SelectCells();
            item.Selected = true;
            ContextMenuStrip menu = Field<ContextMenuStrip>(doc, "cmsPrice");
            // The with-tax menu item puts the fourth column, 429.40, into the selected material's
            // price.
            Call(doc, "cmsPrice_ItemClicked", menu, new ToolStripItemClickedEventArgs(menu.Items["cmiPriceUseHsjg"]));
            Assert.Equal("429.40", grid.Cell(1, 6).Text);

            // The search keeps only items whose name contains 水泥, two cement grades here.
            Find<TextBox>("txtSeekPrice").Text = "水泥";
            Find<Button>("btnSeekPrice").PerformClick();
            Assert.Equal(new[] { "水泥 32.5", "水泥 42.5" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
            Settle();
        }

        [Fact]
        public void WholeProjectPricesGoBackToTheUnitsAndAUnitCopiesAnotherUnitsFees()
        {
            // Row 4 is 税金 and the inserted row goes after it, before 工程造价, which moves to row 6
            // and gets the new code in its formula.
            ChooseFees(0);
            // The first unit's fees get a row inserted before 工程造价 and counted in it.
            DataGridView fees = Find<DataGridView>("dgvCollect");
            fees.CurrentCell = fees.Rows[4].Cells["fymc"];
            Click("tlsCost", "tsbCollectInsertRow");
            foreach (var cell in new Dictionary<string, object> { { "fymc", "安全文明施工费" }, { "jsgs", "A" }, { "rate", 2m }, { "code", "AQCS" } })
                fees.CurrentRow.Cells[cell.Key].Value = cell.Value;
            fees.Rows[6].Cells["jsgs"].Value = "A+GLF+LR+SJ+AQCS";
            NewUnit(null);
            Quota(2, "4-1", "5");
            Tab("tbpCollect");
            // The second root of the fee tree lists the other units whose fees can be copied.
            TreeNode copy = Find<TreeView>("tvwCostModule").Nodes[1];
            Assert.Equal(2, copy.Nodes.Count);    // the first unit and 其它项目...
            // A double-click on the first unit copies its template and fee rows, including the
            // inserted row, into the new unit.
            Call(doc, "tvwCostModule_NodeMouseDoubleClick", copy, new TreeNodeMouseClickEventArgs(copy.Nodes[0], MouseButtons.Left, 2, 0, 0));
            Assert.Equal("建筑工程2024/一般计税法/一类工程", Doc.Qfms);
            Assert.Equal(new[] { "直接费", "其中：人工费", "管理费", "利润", "税金", "安全文明施工费", "工程造价" }, fees.Rows.Cast<DataGridViewRow>().Select(r => ((string)r.Cells["fymc"].Value).Trim()));
            Assert.Equal(24939.13m, Doc.Zzj);    // A 19227.15, 28% and 22% of A1 6600, 9% tax and 2% of A

            Find<FlexCell.Grid>("grdSepQut").Range(2, 3, 2, 3).SelectCells();    // a bill row in use before the project loads
            Materials("cl");
            doc.EngineeringManage.Engineering = Path.Combine(dir, "项目.gtbx");
            // The project's analysis merges the brick of both units: 10 and 5 of quota 4-1 give
            // 52.36 and 26.18.
            Click("tlsCombine", "tsbWholeCombine");    // the unit is saved and the project's analysis opens
            Assert.Equal(EngineeringType.Root, ((EngineeringNode)Find<TreeView>("tvwManage").SelectedNode).Type);
            FlexCell.Grid grid = Materials("cl");
            // The brick row is found by its name, since the merged list's order is not fixed.
            int brick = Enumerable.Range(1, grid.Rows - 1).Single(r => grid.Cell(r, 2).Text.StartsWith("标准砖"));
            Assert.Equal("78.540", grid.Cell(brick, 4).Text);    // 52.36 + 26.18 from the two units
            Edit(grid, brick, 6, "410");
            Tab("tbpInfo");    // leaving the page writes the prices back to the units
            TreeView tree = Find<TreeView>("tvwManage");
            // Each unit is loaded in turn and must now carry the project price 410 for the brick.
            foreach (EngineeringNode unit in tree.Nodes[0].Nodes)
            {
                tree.SelectedNode = unit;
                Click("tlsManage", "tsbManageLoad");
                Assert.Equal(410m, (decimal)Doc.Ds.Tables["Combine"].Select("clbh='De24.1003'").Single()["scjg"]);
            }
            Settle();
        }

        [Fact]
        public void FeeTemplateIsChosenEditedAndTheTotalRounded()
        {
            // The total is worked out as in the nearby comment: 46754.30 + 4004 + 3146 = 53904.30,
            // taxed 9% gives 58755.69.
            ChooseFees(0);
            DataGridView fees = Find<DataGridView>("dgvCollect");
            Assert.Equal(new[] { "直接费", "其中：人工费", "管理费", "利润", "税金", "工程造价" }, fees.Rows.Cast<DataGridViewRow>().Select(r => ((string)r.Cells["fymc"].Value).Trim()));
            Assert.Equal(46754.30m, Doc.A);
            Assert.Equal(58755.69m, Doc.Zzj);    // A + 28% and 22% of A1 14300, taxed 9%

            fees.CurrentCell = fees.Rows[4].Cells["fymc"];
            Click("tlsCost", "tsbCollectInsertRow");
            DataGridViewRow added = fees.CurrentRow;
            added.Cells["fymc"].Value = "安全文明施工费";
            added.Cells["jsgs"].Value = "A";
            added.Cells["rate"].Value = 2m;
            Pick(fees, added, "code", "安全措施费");    // a picked code is stored as its code and its fee reaches its column
            // 2% of A 46754.30 is 935.086, rounded to 935.09 and stored in the Info column that
            // belongs to the picked code.
            Assert.Equal(935.09m, (decimal)Doc.Ds.Tables["Info"].Rows[0]["aqcs"]);
            // 工程造价 is found by name because the inserted row shifts its index.
            DataGridViewCell total = fees.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["fymc"].Value == "工程造价").Cells["jsgs"];
            total.Value = "A+GLF+LR+SJ+";    // a formula that does not parse: the fee is 0 and the row marked
            Assert.Equal(0m, Doc.Zzj);
            total.Value = "A+GLF+LR+SJ+AQCS";
            // The total rises by exactly 935.09 over 58755.69, since AQCS is added after 税金 and
            // not taxed.
            Assert.Equal(59690.78m, Doc.Zzj);
            Pick(fees, fees.Rows[1], "code", "措施项目费");
            Assert.Equal(fees.Rows[1].Cells["fees"].Value, Doc.Ds.Tables["Info"].Rows[0]["csf"]);

            Find<CheckBox>("chkNoChange").Checked = true;
            // With the no-change box ticked, the total is rounded to whole units: 59690.78 becomes
            // 59691.
            Assert.Equal(59691m, Doc.Zzj);

            // The sub-row 其中：人工费 is deleted and the grid repaints the rows that stay with no error.
            Exception thrown = null;
            // Exceptions thrown in event handlers during the click's DoEvents go to
            // ThreadException instead of failing the test. The handler captures them, and it is
            // removed again so no other code is affected.
            System.Threading.ThreadExceptionEventHandler keep = (sender, e) => thrown = e.Exception;
            Application.ThreadException += keep;
            fees.CurrentCell = fees.Rows[1].Cells["fymc"];
            Click("tlsCost", "tsbCollectDeleteRow");
            Application.ThreadException -= keep;
            Assert.Null(thrown);
        }

        [Fact]
        public void UnitQuoteTakesEachRowsOwnBookAndCategoryTotalsIntoItsFees()
        {
            // Both bill rows get category index 1, so the category base below counts both rows.
            foreach (int row in new[] { 2, 3 })
            {
                Find<FlexCell.Grid>("grdSepQut").Range(row, 3, row, 3).SelectCells();
                Application.DoEvents();
                Find<ComboBox>("cmbZmlb").SelectedIndex = 1;    // 脚手架（jsj）
            }
            ChooseFees(0);
            DataGridView fees = Find<DataGridView>("dgvCollect");
            // One base is by book code and one by category; each quoted row must take 28% and 22%
            // of its own hj.
            fees.Rows[2].Cells["jsgs"].Value = "De24.hj";    // 管理费 28%
            fees.Rows[3].Cells["jsgs"].Value = "@jsj.hj";    // 利润 22%
            using (DataSet quoted = Doc.QuotaedPrice())
            {
                Assert.Equal(2, quoted.Tables["Quota"].Rows.Count);
                foreach (DataRow row in quoted.Tables["Quota"].Rows)
                {
                    // Rounded to two places with midpoints away from zero, for example 0.125
                    // becomes 0.13.
                    Assert.Equal(decimal.Round((decimal)row["hj"] * 0.28m, 2, MidpointRounding.AwayFromZero), row["L2"]);
                    Assert.Equal(decimal.Round((decimal)row["hj"] * 0.22m, 2, MidpointRounding.AwayFromZero), row["L3"]);
                }
            }
            // A "$" base that is no number and a category without its item count 0, as on the fee page.
            fees.Rows[2].Cells["jsgs"].Value = "$x";
            fees.Rows[3].Cells["jsgs"].Value = "@jsj";
            // A "$" base that is not a number and a category base with no item both give 0 for
            // every row.
            using (DataSet quoted = Doc.QuotaedPrice())
                Assert.All(quoted.Tables["Quota"].Rows.Cast<DataRow>(), row => Assert.Equal(0m, (decimal)row["L2"] + (decimal)row["L3"]));
        }

        [Fact]
        public void ReportsArePreviewedAndTickedAndPrintingIsRefusedWithoutAKey()
        {
            Tab("tbpInfo");
            // Two decimal places for quantities, which the budget report's format then shows as
            // 0.00.
            Find<NumericUpDown>("nudHlws").Value = 2;
            ChooseFees(0);
            Tab("tbpReport");
            TreeView tree = Find<TreeView>("tvwReport");
            var viewer = Field<Microsoft.Reporting.WinForms.ReportViewer>(doc, "reportViewer");
            // The cover report opens first with the project total and title passed as parameters.
            Assert.EndsWith("dw0-0.rdlc", viewer.LocalReport.ReportPath);
            Assert.Equal("58755.69", viewer.LocalReport.Parameters["gczj"].Single());
            Assert.Equal("土建工程", viewer.LocalReport.Parameters["fmbt"].Single());
            Find<CheckBox>("chkPrintSoft").Checked = true;
            Assert.Equal("〈预算好帮手制作〉", viewer.LocalReport.Parameters["yshbs"].Single());

            // Selecting the budget node switches the report and binds its rows: the heading row
            // 分部, then 4-1 and 1-3.
            ReportNode budget = tree.Nodes.Cast<ReportNode>().Single(n => n.Table == "Fbfx");
            tree.SelectedNode = budget;
            Assert.EndsWith("dw3-0.rdlc", viewer.LocalReport.ReportPath);
            DataTable rows = (DataTable)viewer.LocalReport.DataSources.Single().Value;
            Assert.Equal(new[] { "分部", "4-1", "1-3" }, rows.Rows.Cast<DataRow>().Select(r => r["bh"]));
            Assert.Contains(@"<Format>0.00;-0.00;\</Format>", File.ReadAllText(viewer.LocalReport.ReportPath));    // quantities to Hlws places

            // 材料汇总表 ticks one of its two layouts: ticking the two-column one unticks the one-column one.
            ReportNode materials = tree.Nodes.Cast<ReportNode>().Single(n => n.Table == "Cl_1");
            // Of the material summary's two layouts only one can be ticked. Ticking the child
            // unticks the parent, and the tree is saved to its XML at once.
            materials.Checked = true;
            materials.Nodes[0].Checked = true;
            Assert.False(materials.Checked);
            string saved = File.ReadAllText(Global.ReportTreeXml);
            Assert.Contains("rdlc=\"dw5-0\" table=\"Cl_1\" infeed=\"false\" gcyl=\"false\" check=\"false\"", saved);
            Assert.Contains("rdlc=\"dw5-1\" table=\"Cl_2\" infeed=\"true\" gcyl=\"false\" check=\"true\"", saved);
            // The child is unticked again so the saved tree does not carry over into other tests.
            materials.Nodes[0].Checked = false;

            // Print, batch print, export and the print dialog each hit the key check: the first
            // three show the no-key message and cancel, and the dialog returns Cancel. That gives
            // four messages.
            Find<Button>("btnPrint").PerformClick();
            Find<Button>("btnPrints").PerformClick();
            var export = new Microsoft.Reporting.WinForms.ReportExportEventArgs();
            Call(doc, "reportViewer_ReportExport", viewer, export);
            Assert.Equal(DialogResult.Cancel, viewer.PrintDialog());
            Assert.True(export.Cancel);
            Application.DoEvents();
            Assert.Equal(4, messages.Count(m => m.Contains("未发现星桥加密狗")));
        }

        [Fact]
        public void TickedReportsAreExportedToAnExcelFile()
        {
            ChooseFees(0);
            // Brick price 400 and the client-supplied flag in column 11, so the export has a
            // price-difference row and a client-materials sheet.
            Edit(Materials("cl"), 1, 6, "400");
            Edit(Materials("cl"), 1, 11, "True");    // the brick is supplied by the client
            Tab("tbpReport");
            Find<Button>("btnExcel").PerformClick();
            Application.DoEvents();
            // The export button itself stops at the key check, so the test builds the export
            // dialog directly below.
            Assert.Contains(messages, m => m.Contains("未发现星桥加密狗"));

            // Behind the key check: the dialog btnExcel opens, with the reports ticked in the tree, here also the fee
            // program, the two-column material and machine summaries and the client-supplied materials (unticked again after).
            TreeView reports = Find<TreeView>("tvwReport");
            // Flattens the report tree to each top node and its children, then keeps the four
            // layouts to tick.
            List<ReportNode> more = reports.Nodes.Cast<ReportNode>().SelectMany(n => n.Nodes.Cast<ReportNode>().Prepend(n))
                .Where(n => new[] { "dw2-0", "dw5-1", "dw6-1", "dw9-1" }.Contains(n.Rdlc)).ToList();
            more.ForEach(n => n.Checked = true);
            List<string> ticked = new List<string>();
            // The form's own private walk collects the ticked reports into the list, as btnExcel
            // would.
            foreach (ReportNode node in reports.Nodes)
                Call(doc, "RecursiveReportTreeChecked", node, ticked);
            more.ForEach(n => n.Checked = false);
            string xls = Path.Combine(dir, "土建.xls");
            using (ExportXls export = new ExportXls(Doc, doc, ticked, EngineeringType.Dwgc))
            {
                export.Show();
                ((RadioButton)export.Controls.Find("rdb_Xls", true).Single()).Checked = true;
                ((TextBox)export.Controls.Find("txtXlsPath", true).Single()).Text = xls;
                Call(export, "btnExport_Click", export, EventArgs.Empty);
            }
            NPOI.SS.UserModel.IWorkbook book;
            using (FileStream fs = File.OpenRead(xls)) book = new NPOI.HSSF.UserModel.HSSFWorkbook(fs);
            // Joins the text of every cell in a sheet row with "|", so each row is checked with
            // one string.
            Func<string, int, string> line = (sheet, row) => string.Join("|", book.GetSheet(sheet).GetRow(row).Cells.Select(c => c.StringCellValue));
            Assert.Equal("工程造价：58755.69元||", line("封面", 3));
            Assert.Equal("1|直接费|A||46754.30", line("费用汇总表", 3));
            Assert.Equal("5|工程造价|A+GLF+LR+SJ||58755.69", line("费用汇总表", 8));
            // 10 × 3845.43 = 38454.30 for the 4-1 row, followed by its labour, material and
            // machine totals.
            Assert.Equal("2|4-1|砖基础 M5水泥砂浆|10m3|10.0000|3845.43|38454.30|13200.00|24669.30|585.00", line("分部分项工程预算表", 4));
            Assert.Equal("合    计||||||46754.30|14300.00|24669.30|7785.00", line("分部分项工程预算表", 6));
            // The difference row: 52.36 at 380 and 400 gives 20 each, 1047.20 in all.
            Assert.Equal("1|标准砖 240×115×53|千块|52.3600|380.00|400.00|20.00|1047.20", line("材料价差表", 3));
            Assert.Equal("合    计|||||||1047.20", line("材料价差表", 4));
            Assert.Equal("5|工程造价|A+GLF+LR+SJ||58755.69|ZZJ", line("取费程序表", 8));
            Assert.Equal("De24.1003|标准砖 240×115×53|千块|52.3600|400.00|De24.1004|水|m3|10.5000|5.00", line("材料汇总表（双栏）", 3));
            // The client supplies 52.36 bricks at 400 = 20944.00.
            Assert.Equal("De24.1003|标准砖 240×115×53|千块|52.3600|400.00|20944.00", line("甲供材料表", 3));
            Assert.Equal("De24.3001|履带式单斗挖掘机 1m3|台班|6.0000|1200.00|De24.3002|灰浆搅拌机 200L|台班|3.9000|150.00", line("机械台班汇总表（双栏）", 3));
            Settle();
        }

        [Fact]
        public void AProjectSavedAsGtbComesBackByImport()
        {
            ChooseFees(0);
            Find<TextBox>("txtGcmc").Text = "土建";
            FlexCell.Grid other = Materials("Other");    // an other material, which the .gtb keeps in its own table
            Click("tlsCombine", "tsbCombineRowAdd");
            Edit(other, 1, 1, "钢管");
            string gtb = Path.Combine(dir, "旧版.gtb");
            OnFileDialog(gtb);
            // GetMethod with no parameter types picks the parameterless SaveAsGtb; the file dialog
            // is answered with the .gtb path.
            main.GetType().GetMethod("SaveAsGtb", Any, null, Type.EmptyTypes, null).Invoke(main, null);
            // A fresh .gtbx path makes the save on close go into the test folder, apart from the
            // .gtb file.
            doc.EngineeringManage.Engineering = Path.Combine(dir, "新版.gtbx");
            doc.Close();

            // Opening the .gtb imports it as a new document with its unit, quotas, fees and the
            // other material.
            Call(main, "OpenBeDoc", gtb);
            doc = (BeDocForm)main.MdiChildren.Single();
            TreeView tree = Find<TreeView>("tvwManage");
            Assert.Equal("土建", tree.Nodes[0].Nodes[0].Text);
            tree.SelectedNode = tree.Nodes[0].Nodes[0];
            Click("tlsManage", "tsbManageLoad");
            Assert.Equal(new[] { "4-1:10", "1-3:2" }, Rows("Quota", "zmid").Select(r => r["bh"] + ":" + (decimal)r["gcyl"]));
            Assert.Equal("建筑工程2024/一般计税法/一类工程", Doc.Qfms);
            Assert.Equal(58755.69m, Doc.Zzj);
            Assert.Equal("钢管", Rows("Other", "xhao").Single()["clmc"]);

            // A file that is no .gtb database is refused.
            string bad = Path.Combine(dir, "坏.gtb");
            // Plain text is no database, so the import fails: no second document opens and the
            // error message is shown.
            File.WriteAllText(bad, "not a database");
            Call(main, "OpenBeDoc", bad);
            Application.DoEvents();
            Assert.Single(main.MdiChildren);
            Assert.Contains(messages, m => m.Contains("文件出现严重错误"));
        }

        [Fact]
        public void ProgramSettingsForUnpricedItemsQuantitiesSpecialCharactersAndTheFileAssociation()
        {
            ToolStripItem[] tools = main.Controls.OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).ToArray();
            ToolStripComboBox unadd = (ToolStripComboBox)tools.Single(t => t.Name == "tscUnaddMothed");
            // Index 1 sends unpriced materials, such as the manhole cover, to the Other list at
            // the quota quantity 3.
            unadd.SelectedIndex = 1;    // 计入其它: the unpriced manhole cover goes to the other-material list
            Click("tlsProject", "tsbAddQuota");
            Quota(4, "4-3", "3");
            Assert.Equal("铸铁井盖:3", Rows("Other", "xhao").Select(r => r["clmc"] + ":" + (decimal)r["clyl"]).Single());
            unadd.SelectedIndex = 2;    // 全部忽略: left out
            Click("tlsProject", "tsbAddQuota");
            Quota(5, "4-3", "1");
            // With everything ignored, the second cover adds nothing to the Other list.
            Assert.Single(Doc.Ds.Tables["Detail"].Select("clbh='5001'"));
            Assert.Single(Rows("Other", "xhao"));
            // Clearing the quota code removes its line from the Other list as well.
            Quota(4, "", "");    // the first cover's quota code cleared: its other-material line goes with it
            Assert.Empty(Rows("Other", "xhao"));

            ((ToolStripButton)tools.Single(t => t.Name == "tsbAutoTurnDorletor")).Checked = true;
            // With auto-conversion on, 250 m3 is divided by the quota's 10m3 unit, giving 25.
            Quota(2, "4-1", "250");    // 250 m3 in a 10m3 quota
            Assert.Equal(25m, (decimal)Doc.Ds.Tables["Quota"].Select("bh='4-1'").Single()["gcyl"]);
            ((ToolStripButton)tools.Single(t => t.Name == "tsbAutoTurnDorletor")).Checked = false;

            Tab("tbpInfo");
            TextBox remark = Find<TextBox>("txtBeiz");
            remark.Text = "钢筋";
            // The caret is at the end of the two characters, so the special character is appended
            // there.
            remark.SelectionStart = 2;
            doc.ActiveControl = remark;
            ToolStripDropDownItem special = (ToolStripDropDownItem)tools.Single(t => t.Name == "tsbSpecialChar");
            // The first special character is inserted into the focused text box.
            Call(main, "tsbSpecialChar_DropDownItemClicked", special, new ToolStripItemClickedEventArgs(special.DropDownItems[0]));
            Assert.Equal("钢筋Φ", Doc.Beiz);

            // The association is written under the current user's Classes key, so it needs no
            // administrator rights; the open command passes the file as "%1".
            Call(main, "mnuCreategtbxAssociation_Click", main, EventArgs.Empty);
            Assert.Equal("BePro.gtbx", Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\.gtbx").GetValue(""));
            Assert.EndsWith("\"%1\"", (string)Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\BePro.gtbx\shell\open\command").GetValue(""));
        }
    }
}
