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

namespace Tests
{
    public class BelteViaIoTests
    {
        static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        static void Click(Form form, string strip, string button)
        {
            Find<ToolStrip>(form, strip).Items[button].PerformClick();
            Application.DoEvents();
        }

        /// <summary>Runs act on the next modal form (dialog or message box) once it is shown.</summary>
        static void OnModal(Action<Form> act)
        {
            EventHandler idle = null;
            idle = (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form != null)
                {
                    Application.Idle -= idle;
                    Console.WriteLine("MODAL " + form.GetType().Name + " " + form.Text + " " + string.Join("|", form.Controls.Cast<Control>().Select(c => c.Text)));
                    act(form);
                }
            };
            Application.Idle += idle;
        }

        static void Close(Form form)
        {
            form.DialogResult = DialogResult.OK;
        }

        static MainForm Start()
        {
            new Global("BelteVia");
            typeof(Global).GetField("applicationStartupPath", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            new LayoutLib(Global.UserDataDirection, ApplicationType.Le);
            new HistoryPrice(Global.UserDataDirection);
            new PriceLib(Global.PriceDirection);
            new ReportTree(Global.ReportTreeXml);
            // The books a key would allow.
            new QuotaLib(Global.QuotaDirection, new List<string> { "De16", "De24" });
            MainForm main = new MainForm();
            main.Shown -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), main, "MainForm_Shown");
            main.Show();
            return main;
        }

        /// <summary>A new project with one unit on LN2017 holding two priced lists.</summary>
        static LeDocForm NewUnit(MainForm main)
        {
            Call(main, "Run_New");
            LeDocForm doc = (LeDocForm)main.MdiChildren.Last();
            Find<TextBox>(doc, "txtGcmc").Text = "教学楼";
            Click(doc, "tlsManage", "tsbManageDwgc");
            Find<TextBox>(doc, "txtGcmc").Text = "土建";
            Find<ComboBox>(doc, "cmbQdgf").SelectedItem = "LN2017";
            Application.DoEvents();
            TabControl tab = Find<TabControl>(doc, "tabLeDoc");
            tab.SelectedTab = tab.TabPages["tbpProject"];
            Application.DoEvents();
            LeDoc ld = (LeDoc)Field(doc, "foLeDoc");
            DataRow list = ld.Ds.Tables["List"].Rows[0];
            using (ListBase lb = Global.CreateListBase("LN2017"))
            {
                ld.InputListItem(list, lb.ListItem(0, "010101002"), false);
                list["gcyl"] = 100m;
                DataRow list2 = ld.AddList((int)list["qdid"], 0);
                ld.InputListItem(list2, lb.ListItem(0, "010401001"), false);
                list2["gcyl"] = 20m;
                using (Quota quota = QuotaLib.CreateQuota("De24"))
                {
                    ld.InputQuotaItem(ld.AddQuota(0, (int)list["qdid"]), quota.FindQuotaItem("1-1", false, false), false, false);
                    ld.InputQuotaItem(ld.AddQuota(0, (int)list2["qdid"]), quota.FindQuotaItem("4-1", false, false), false, false);
                }
            }
            // The fee program for all quotas (dialog 选择取费程序: 建筑工程).
            OnModal(f =>
            {
                TreeView tree = (TreeView)f.Controls[0];
                tree.SelectedNode = tree.Nodes.Find("2", true)[0];
                ((Button)f.Controls.Cast<Control>().First(c => c.Text == "确定")).PerformClick();
            });
            Click(doc, "tlsProject", "tsbSelectCost");
            return doc;
        }

        static DataGridView Grid(Form form, string name)
        {
            return Find<DataGridView>(form, name);
        }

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
                // J48: the fee program brought two measure rates; a measure from the tree, then a rate for it.
                Page(doc, "tbpMeasure");
                DataGridView measures = Grid(doc, "dgvMeasure");
                TreeView tree = Find<TreeView>(doc, "tvwMeasure");
                tree.SelectedNode = tree.Nodes[1].Nodes[0];
                measures.CurrentCell = measures.Rows[1].Cells[1];
                Call(doc, "lklSelectMeasureNode_LinkClicked", null, EventArgs.Empty);
                Assert.Equal(new[] { "安全文明施工费", "夜间施工增加费", "综合脚手架" }, ld.GetMeasureView().Cast<DataRowView>().Select(r => (string)r["mc"]));
                measures.CurrentCell = measures.Rows[2].Cells[1];
                ListView rates = Find<ListView>(doc, "lvwMeasureRate");
                rates.Items[0].Selected = false;
                rates.Items[1].Selected = true;
                Call(doc, "lklSelectMeasureRate_LinkClicked", null, EventArgs.Empty);
                DataRow third = ld.GetMeasureView()[2].Row;
                Assert.Equal("RGF", third["gs"]);
                Assert.Equal(Math.Round(ld.Rgf * 1.5m / 100, 2), third["je"]);
                Click(doc, "tlsMeasure", "tsbMeasureRowMoveUp");
                Assert.Equal(2, third["csxh"]);
                // A formula naming nothing known is reported and counts 0.
                OnModal(f => f.Close());
                third["gs"] = "RGF+ABC";
                Assert.Equal(0m, third["je"]);
                measures.CurrentCell = measures.Rows[1].Cells[1];
                Click(doc, "tlsMeasure", "tlsDelMeasure");
                Assert.Equal(2, ld.GetMeasureView().Count);
                Assert.Equal(ld.Csf1, ld.GetMeasureView().Cast<DataRowView>().Sum(r => (decimal)r["je"]));

                // J49: the template's provisional sum, daywork and an added item.
                Page(doc, "tbpOther");
                DataGridView others = Grid(doc, "dgvOther");
                Assert.Equal(new[] { "1", "2", "2.1", "2.2", "3", "4" }, others.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));
                others.CurrentCell = others.Rows[0].Cells[1];
                Click(doc, "tlsOtherSub", "tsbAddOtsub");
                Click(doc, "tlsOtherSub", "tsbAddOtsub");
                DataGridView subs = Grid(doc, "dgvOtherSub");
                ((DataRowView)subs.Rows[0].DataBoundItem)["je"] = 1000m;
                ((DataRowView)subs.Rows[1].DataBoundItem)["je"] = 500m;
                others.CurrentCell = others.Rows[4].Cells[1];
                DataRowView labour = (DataRowView)subs.Rows[0].DataBoundItem;
                DataRow worker = ld.AddOtherSub(-5, (int)labour["osid"]);
                worker["sl"] = 10m;
                worker["dj"] = 150m;
                Click(doc, "tlsOther", "tsbAddOther");
                others.CurrentCell = others.Rows[6].Cells[1];
                ((DataRowView)others.Rows[6].DataBoundItem)["je"] = 300m;
                Assert.Equal(1500m + 1500m + 300m, ld.Qtf);
                Click(doc, "tlsOther", "tsbDelOther");
                Assert.Equal(3000m, ld.Qtf);
                others.CurrentCell = others.Rows[0].Cells[1];
                Click(doc, "tlsOther", "tsbDelOther");
                Assert.Equal(6, others.Rows.Count);
            }
        }

        [Fact]
        public void Explore()
        {
            using (MainForm main = Start())
            {
                LeDocForm doc = NewUnit(main);
                LeDoc ld = (LeDoc)Field(doc, "foLeDoc");
                foreach (DataRow r in ld.Ds.Tables["List"].Rows) Console.WriteLine("LIST " + r["bh"] + " " + r["mc"] + " " + r["gcyl"] + " " + r["dj"] + " " + r["hj"]);
                foreach (DataRow r in ld.Ds.Tables["Quota"].Rows) Console.WriteLine("QUOTA " + r["bh"] + " " + r["mc"] + " " + r["gcyl"] + " " + r["dj"]);
                Console.WriteLine("qdf=" + ld.Qdf + " zzj=" + ld.Zzj);
                TabControl tab = Find<TabControl>(doc, "tabLeDoc");
                foreach (TabPage p in tab.TabPages) Console.WriteLine("TAB " + p.Name);
                tab.SelectedTab = tab.TabPages["tbpCombine"];
                Application.DoEvents();
                foreach (DataRow r in ld.Ds.Tables["Combine"].Rows) Console.WriteLine("CB " + r["clbh"] + " " + r["clmc"] + " " + r["clyl"] + " " + r["scjg"]);
                foreach (DataRow r in ld.Ds.Tables["Measure"].Rows) Console.WriteLine("CS " + r["csxh"] + " " + r["bm"] + " " + r["mc"] + " " + r["gs"] + " " + r["bl"] + " " + r["js"] + " " + r["je"]);
                foreach (DataRow r in ld.Ds.Tables["Collect"].Rows) Console.WriteLine("FY " + r["xsxh"] + " " + r["fymc"] + " " + r["jsgs"] + " " + r["rate"] + " " + r["fees"] + " " + r["code"]);
                foreach (DataRow r in ld.Ds.Tables["Other"].Rows) Console.WriteLine("OT " + r["otid"] + " " + r["xh"] + " " + r["mc"] + " " + r["je"]);
                Console.WriteLine("qdf=" + ld.Qdf + " csf=" + ld.Csf + " qtf=" + ld.Qtf + " zzj=" + ld.Zzj);
                TreeView tm = Find<TreeView>(doc, "tvwMeasure");
                foreach (TreeNode n in tm.Nodes) { Console.WriteLine("TM " + n.Text + " " + n.GetType().Name); foreach (TreeNode c in n.Nodes) Console.WriteLine("  TM " + c.Text + " " + c.GetType().Name); }
                foreach (ListViewItem it in Find<ListView>(doc, "lvwMeasureRate").Items) Console.WriteLine("MR " + it.Text + " " + it.SubItems[1].Text);
            }
        }
    }
}
