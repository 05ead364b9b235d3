using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using BePro;
using TelneLix;

namespace BelteVia
{
    partial class MainForm
    {
        /// <summary>
        /// 清单、子目剪贴板，各工程窗口共用
        /// </summary>
        public ListQuotaClipBoard global_ListQuotaClipBoard = new ListQuotaClipBoard();

        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
            if (!DogLegal())
            {
                MessageBox.Show("      未发现合法的加密锁，软件进入试用版！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        #region 加密锁
        /// <summary>
        /// 判断加密锁是否合法
        /// </summary>
        public bool DogLegal()
        {
            // An ET99 token takes precedence: when one is found, the UMH dongle is never
            // consulted, even if reading the token then fails.
            if (ET99_Find("8E64D523") > 0)
            {
                return ET99_Read(20, 4) == "De08";
            }
            try
            {
                // A COM failure from the UMH control counts as no valid dongle here instead of
                // escaping from the Shown handler.
                return ReadDog(20, 8) == "20080610";
            }
            catch (InvalidComObjectException)
            {
                return false;
            }
        }

        /// <summary>
        /// 加密锁数据允许加载的定额库（无锁时为空）
        /// </summary>
        public List<string> LegalQuotas()
        {
            List<string> legal = new List<string>();
            Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
            if (ET99_Find("8E64D523") > 0)
            {
                // One 40-byte read covers every slot; each library flag is a 4-character field
                // starting at 20, 24, 28, 32 and 36.
                string temp = ET99_Read(0, 40);
                dictionary.Add("De08", temp.Substring(20, 4) == "De08");
                dictionary.Add("Xs10", temp.Substring(24, 4) == "Xs10");
                dictionary.Add("De16", temp.Substring(28, 4) == "De16");
                dictionary.Add("De17", temp.Substring(32, 4) == "De17");
                dictionary.Add("De24", temp.Substring(36, 4) == "De24");
            }
            else
            {
                // Both branches use the same keys, so callers see identical library names
                // whichever dongle is present.
                dictionary.Add("De08", ReadDog(20, 8) == "20080610");
                dictionary.Add("Xs10", ReadDog(28, 4) == "xs10");
                dictionary.Add("De16", ReadDog(44, 4) == "de16");
                dictionary.Add("De17", ReadDog(48, 4) == "de17");
                dictionary.Add("De24", ReadDog(52, 4) == "de24");
            }
            foreach (KeyValuePair<string, bool> kvp in dictionary)
            {
                // Only libraries whose slot matched are returned; with no dongle the list is
                // empty.
                if (kvp.Value) legal.Add(kvp.Key);
            }
            return legal;
        }

        private string ReadDog(short offset, short length)
        {
            UmhCtrl.addr = offset;
            UmhCtrl.bytes = length;
            UmhCtrl.password = 0x01010001;
            UmhCtrl.cas = 0;
            UmhCtrl.command = 2;
            // Any nonzero OperateDog result yields an empty string, which never equals an expected
            // slot value.
            return UmhCtrl.OperateDog() == 0 ? UmhCtrl.memdata : "";
        }

        private string ET99_Read(ushort offset, int length)
        {
            string retString = "";
            IntPtr hToken = new IntPtr(0);
            // The token is closed only if it was opened; an open, verify or read failure leaves
            // the result empty.
            if (ET99_API.et_OpenToken(ref hToken, Encoding.ASCII.GetBytes("8E64D523"), 1) == 0)
            {
                if (ET99_API.et_Verify(hToken, 0, Encoding.ASCII.GetBytes("<ET99-USER-PIN>")) == 0)
                {
                    byte[] databuf = new byte[length];
                    if (ET99_API.et_Read(hToken, offset, length, databuf) == 0)
                    {
                        retString = Encoding.ASCII.GetString(databuf);
                    }
                }
                ET99_API.et_CloseToken(hToken);
            }
            return retString;
        }

        private int ET99_Find(string strPID)
        {
            int nCount;
            // A nonzero status from et_FindToken is reported as zero tokens, so callers need only
            // test for a positive count.
            return ET99_API.et_FindToken(Encoding.ASCII.GetBytes(strPID), out nCount) == 0 ? nCount : 0;
        }
        #endregion

        #region 文件
        /// <summary>
        /// 新建文件
        /// </summary>
        private void Run_New()
        {
            // A fresh GUID folder under the temp directory keeps each new document's files apart
            // from every other open document.
            string direction = string.Format("{0}\\{1}", Global.TempDirection, Guid.NewGuid());
            EngineeringManage manager = new EngineeringManage(direction, Global.SysDataDirection + "\\LeTemplate.dxgc",
                Global.SysDataDirection + "\\LeTemplate.dwgc", ApplicationType.Le);
            LeDocForm leDoc = new LeDocForm(this, manager, manager.CreateEngineeringTree());
            leDoc.Show();
        }

        /// <summary>
        /// 打开文件
        /// </summary>
        private void Run_Open()
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.InitialDirectory = Global.ReadOpenPath();
                openFileDialog.Filter = "好帮手清单文档 (*.gtlx)|*.gtlx|All files (*.*)|*.*";
                openFileDialog.FilterIndex = 1;
                openFileDialog.Title = "打开清单工程项目";
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    OpenLeDoc(openFileDialog.FileName);
                }
            }
        }

        private void OpenLeDoc(string path)
        {
            // The folder is remembered before the load, so it is kept even if opening fails.
            Global.SaveOpenPath(Path.GetDirectoryName(path));
            foreach (Form form in MdiChildren)
            {
                LeDocForm leDocForm = form as LeDocForm;
                // Paths are compared as exact strings; a document already open is activated rather
                // than loaded twice.
                if (leDocForm != null && leDocForm.EngineeringManage.Engineering == path)
                {
                    leDocForm.Activate();
                    return;
                }
            }

            FileInfo fileInfo = new FileInfo(path);
            EngineeringManage manager;
            EngineeringNode root;
            try
            {
                // The second path sits beside the file with a "$" prefix, e.g. C:\a\x.gtlx gives
                // C:\a\$x.gtlx.
                manager = new EngineeringManage(path, fileInfo.DirectoryName + "\\$" + fileInfo.Name,
                    Global.SysDataDirection + "\\LeTemplate.dxgc", Global.SysDataDirection + "\\LeTemplate.dwgc", ApplicationType.Le);
                root = manager.CreateEngineeringTree();
            }
            catch
            {
                MessageBox.Show("   文件无法正常打开，可能已经损坏或不是指定的格式。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            LeDocForm leDoc = new LeDocForm(this, manager, root);
            leDoc.Show();
        }

        /// <summary>
        /// 保存文件
        /// </summary>
        private void Run_Save()
        {
            LeDocForm leDoc = ActiveMdiChild as LeDocForm;
            if (leDoc != null && leDoc.EngineeringManage != null)
            {
                leDoc.Save();
            }
        }
        #endregion

        #region 工具
        private void Run_EpImport()
        {
            EpImport();
        }

        private void Run_ExportLnzb()
        {
            ExportLnzb();
        }

        private void Run_ExportLntb()
        {
            MessageBox.Show("    尚无导出临定价表格的内容。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// 导入套价工程：.gtbx 为2020版文档，.gtb 为2017版数据库
        /// </summary>
        private void Run_ImportBePro()
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.InitialDirectory = Global.ReadOpenPath();
                openFileDialog.Filter = "BePro文档（*.gtbx;*.gtb）|*.gtbx;*.gtb|All files (*.*)|*.*";
                openFileDialog.FilterIndex = 1;
                openFileDialog.Title = "导入套价工程项目";
                if (openFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                // Only a .gtb extension, in any case, takes the database route; every other file
                // goes to the .gtbx importer.
                if (Path.GetExtension(openFileDialog.FileName).ToLower() == ".gtb")
                {
                    ImportBePro(openFileDialog.FileName);
                }
                else
                {
                    new ImportBeProGtbx(openFileDialog.FileName, this).Start();
                }
            }
        }

        /// <summary>菜单【工具】/【导入Le2008清单文件】</summary>
        private void mnuTool_ImportLe2008_Click(object sender, EventArgs e)
        {
            ImportLe2008();
        }
        #endregion
    }
}
