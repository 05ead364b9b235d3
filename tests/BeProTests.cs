using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BePro;
using TelneLix;
using Xunit;
using static Tests.Ui;

// The programs' classes keep their settings in static members (Global, QuotaLib, ...), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class BeProTests
    {
        [Fact]
        public void NewProjectWithSingleAndUnitSavesAndOpensWithSameTree()
        {
            // The program's start, on the test folder where the build put the shipped data. There is no key:
            // QuotaLib gets the book a 2024 key would allow.
            new Global("BePro");
            typeof(Global).GetField("applicationStartupPath", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            new QuotaLib(Global.QuotaDirection, new List<string> { "De24" });
            new PriceLib(Global.PriceDirection);
            new CostModule(Global.CostModuleDireection);
            new HistoryPrice(Global.UserDataDirection);
            new LayoutLib(Global.UserDataDirection, ApplicationType.Be);
            new ReportTree(Global.ReportTreeXml);
            string file = Path.Combine(Path.GetTempPath(), "bp" + Guid.NewGuid().ToString("N") + ".gtbx");
            // The trial notice (no key) is a modal message box; it is answered OK as a user would.
            var answer = new Timer { Interval = 200, Enabled = true };
            answer.Tick += delegate
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
                    box.Close();
            };
            using (answer)
            using (MainForm main = new MainForm())
            {
                main.Show();
                Application.DoEvents();
                Call(main, "Run_New");
                BeDocForm doc = (BeDocForm)main.MdiChildren.Single();
                Application.DoEvents();
                Find<TextBox>(doc, "txtGcmc").Text = "教学楼";
                Assert.Equal("未命名 ：教学楼", doc.Text);
                Click(doc, "tlsManage", "tsbManageDxgc");
                Find<TextBox>(doc, "txtGcmc").Text = "一号楼";
                Click(doc, "tlsManage", "tsbManageDwgc");
                Find<TextBox>(doc, "txtGcmc").Text = "土建";

                // The first save offers the project's name.
                string offered = null;
                OnFileDialog(file, name => offered = name);
                doc.Activate();
                Call(main, "Run_Save");
                Assert.Equal("教学楼.gtbx", offered);
                Assert.True(File.Exists(file));
                doc.Close();
                Assert.Empty(main.MdiChildren);

                // A second project's name typed as "x.txt" while "x.txt.gtbx" exists is refused; that file stays.
                string copy = Path.ChangeExtension(file, ".txt.gtbx"), other = Path.ChangeExtension(file, ".2.gtbx");
                File.Copy(file, copy);
                OnFileDialog(Path.ChangeExtension(file, ".txt"), name => OnFileDialog(other));
                Call(main, "Run_New");
                Call(main, "Run_Save");
                Assert.True(File.Exists(other));
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(copy));
                main.MdiChildren.Single().Close();
                File.Delete(other);
                File.Delete(copy);

                // Opened as a second start hands it to the running window: WM_COPYDATA with the path.
                IntPtr data = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Program.COPYDATASTRUCT)));
                Marshal.StructureToPtr(new Program.COPYDATASTRUCT { lpData = file, cbData = (file.Length + 1) * 2 }, data, false);
                Call(main, "WndProc", Message.Create(main.Handle, 0x4A, new IntPtr(0x01010001), data));
                Marshal.FreeHGlobal(data);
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
            File.Delete(file);
        }
    }
}
