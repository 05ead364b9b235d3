using System;
using System.Windows.Forms;
using TelneLix;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace BelteVia
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            new Global("BelteVia");
            Global.Os_is_Win7 = Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 1);
            new LayoutLib(Global.UserDataDirection, ApplicationType.Le);
            new HistoryPrice(Global.UserDataDirection);
            new PriceLib(Global.PriceDirection);
            new ReportTree(Global.ReportTreeXml);
            MainForm mainForm = new MainForm();
            new QuotaLib(Global.QuotaDirection, mainForm.LegalQuotas());
            Application.Run(mainForm);
        }
    }
}
