using System;
using System.Collections.Generic;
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
    public class BelteViaTests
    {
        [Fact]
        public void NewProjectWithSingleAndUnitSavesAndOpensWithSameTree()
        {
            // The program's start, on the test folder, where the build put the shipped data; no key.
            new Global("BelteVia");
            // Points the program's start folder at the test output folder, with no trailing
            // separator, so the shipped data built there is what gets read.
            typeof(Global).GetField("applicationStartupPath", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            // The libraries are set up before the form is created; only QuotaLib waits, since its
            // legal books come from the form.
            new LayoutLib(Global.UserDataDirection, ApplicationType.Le);
            new HistoryPrice(Global.UserDataDirection);
            new PriceLib(Global.PriceDirection);
            new ReportTree(Global.ReportTreeXml);
            // A fresh name per run, so earlier runs and other tests cannot collide with this file.
            string file = Path.Combine(Path.GetTempPath(), "bv" + Guid.NewGuid().ToString("N") + ".gtlx");
            using (MainForm main = new MainForm())
            {
                new QuotaLib(Global.QuotaDirection, main.LegalQuotas());
                // The trial notice (no key) is modal; the test runs behind it.
                main.Shown -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), main, "MainForm_Shown");
                main.Show();
                Call(main, "Run_New");
                LeDocForm doc = (LeDocForm)main.MdiChildren.Single();
                Find<TextBox>(doc, "txtGcmc").Text = "教学楼";
                // An unsaved project's title is "未命名 ：" followed by the name typed into txtGcmc.
                Assert.Equal("未命名 ：教学楼", doc.Text);
                Click(doc, "tlsManage", "tsbManageDxgc");
                Find<TextBox>(doc, "txtGcmc").Text = "一号楼";
                Click(doc, "tlsManage", "tsbManageDwgc");
                Find<TextBox>(doc, "txtGcmc").Text = "土建";
                Assert.Equal(2, Find<DataGridView>(doc, "dgvSepLstQut").Rows.Count);

                // The first save offers the project's name.
                string offered = null;
                // Answers the next file dialog with file; the callback receives the name the
                // dialog offered.
                OnFileDialog(file, name => offered = name);
                // The project is activated before saving so the save applies to it and not to
                // another child.
                doc.Activate();
                Call(main, "Run_Save");
                Assert.Equal("教学楼.gtlx", offered);
                Assert.True(File.Exists(file));
                doc.Close();
                Assert.Empty(main.MdiChildren);

                // A second project's name typed as "x.txt" while "x.txt.gtlx" exists is refused; that file stays.
                string copy = Path.ChangeExtension(file, ".txt.gtlx"), other = Path.ChangeExtension(file, ".2.gtlx");
                File.Copy(file, copy);
                // The first dialog gets "x.txt". Its callback queues "other" for the dialog that
                // follows the refusal.
                OnFileDialog(Path.ChangeExtension(file, ".txt"), name => OnFileDialog(other));
                // Polls every 200 ms and is disposed right after the save, so it cannot close a
                // later message box.
                Timer ok = new Timer { Interval = 200, Enabled = true };    // the refusal's message box is answered
                ok.Tick += delegate { Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")?.Close(); };
                Call(main, "Run_New");
                Call(main, "Run_Save");
                ok.Dispose();
                Assert.True(File.Exists(other));
                // Identical bytes prove the refused save never wrote to the existing ".txt.gtlx"
                // file.
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(copy));
                main.MdiChildren.Single().Close();
                File.Delete(other);
                File.Delete(copy);

                Call(main, "OpenLeDoc", file);
                EngineeringNode root = (EngineeringNode)Find<TreeView>(main.MdiChildren.Single(), "tvwManage").Nodes[0];
                Assert.Equal("教学楼", root.Gcmc);
                EngineeringNode single = (EngineeringNode)root.Nodes.Cast<TreeNode>().Single();
                Assert.Equal(EngineeringType.Dxgc, single.Type);
                Assert.Equal("一号楼", single.Gcmc);
                EngineeringNode unit = (EngineeringNode)single.Nodes.Cast<TreeNode>().Single();
                Assert.Equal(EngineeringType.Dwgc, unit.Type);
                Assert.Equal("土建", unit.Gcmc);
                main.MdiChildren.Single().Close();
            }
            // Runs after the form is disposed, outside the using block.
            File.Delete(file);
        }
    }
}
