using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using TelneLix;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace BePro
{
    internal static class Program
    {
        /// <summary>
        /// WM_COPYDATA 数据结构：lpData 为要打开的文件路径（MainForm.WndProc 读取）
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpData;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        /// <summary>
        /// 工料机剪贴板，各文档共用
        /// </summary>
        public static List<Erx> ErxClipboard = new List<Erx>();

        [STAThread]
        private static void Main(string[] args)
        {
            //已在运行时，把要打开的文件交给正在运行的主窗体（MainForm.WndProc），本次启动结束
            bool firstStart;
            // The mutex is held for the whole run, and GC.KeepAlive(running) after Application.Run
            // keeps it from being released early.
            Mutex running = new Mutex(true, "BePro", out firstStart);
            // A second start without a file argument still runs a full instance of its own.
            if (!firstStart && args.Length > 0)
            {
                Process current = Process.GetCurrentProcess();
                foreach (Process other in Process.GetProcessesByName(current.ProcessName))
                {
                    // This skips its own process and any process with no main window. If none is
                    // left, startup continues as a full instance.
                    if (other.Id == current.Id || other.MainWindowHandle == IntPtr.Zero)
                        continue;
                    // cbData counts UTF-16 bytes including the terminating null, so a 5-character
                    // path gives (5 + 1) * 2 = 12.
                    COPYDATASTRUCT cd = new COPYDATASTRUCT { lpData = args[0], cbData = (args[0].Length + 1) * 2 };
                    // 0x4A is WM_COPYDATA. SendMessage waits until the running window has handled
                    // it, so cd stays valid meanwhile.
                    SendMessage(other.MainWindowHandle, 0x4A, new IntPtr(0x01010001), ref cd);
                    return;
                }
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            new Global("BePro");
            Global.Os_is_Win7 = Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 1);
            MainForm mainForm = new MainForm();

            //加密锁允许的定额库：定额号末两位为年份，对应锁数据 De08/De16/De17/De24
            List<string> legalQuotas = new List<string>();
            if (mainForm.DogLegal())
            {
                Dictionary<string, bool> dog = mainForm.DogDataDictionary();
                foreach (string file in Directory.GetFiles(Global.QuotaDirection, "*.mdb"))
                {
                    string dedh = Path.GetFileNameWithoutExtension(file);
                    bool legal;
                    // Only four-character names count. For example, "xx16" looks up De16 and is
                    // allowed only when the lock marks it true.
                    if (dedh.Length == 4 && dog.TryGetValue("De" + dedh.Substring(2), out legal) && legal)
                        legalQuotas.Add(dedh);
                }
            }
            // QuotaLib is built after the lock check, so it only gets the allowed books.
            new QuotaLib(Global.QuotaDirection, legalQuotas);
            new PriceLib(Global.PriceDirection);
            new CostModule(Global.CostModuleDireection);
            new HistoryPrice(Global.UserDataDirection);
            new LayoutLib(Global.UserDataDirection, ApplicationType.Be);
            new ReportTree(Global.ReportTreeXml);

            if (args.Length > 0)
                mainForm.GtbxInStartArgs = args[0];
            Application.Run(mainForm);
            GC.KeepAlive(running);
        }
    }
}
