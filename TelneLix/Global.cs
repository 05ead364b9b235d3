using System;
using System.Windows.Forms;

namespace TelneLix
{
    public class Global
    {
        static string applicationStartupPath;

        /// <summary>
        /// ApplicationName is static, so each new instance replaces the name used by all path
        /// properties and both registry methods.
        /// </summary>
        public Global(String applicationName)
        {
            ApplicationName = applicationName;
            
            // ApplicationStartupPath and every folder property below depend on this static field,
            // which is set only when a Global instance is constructed; reading them before that
            // yields paths built on null.
            applicationStartupPath = Application.StartupPath;
            // Strips the "\<name>\bin\Release" tail so a build run from the project output
            // resolves data folders at the solution root; in an installed layout the text is
            // absent and the path is left unchanged.
            applicationStartupPath = applicationStartupPath.Replace(@"\" + ApplicationName + @"\bin\Release", "");
            // Set on every construction, so creating a second Global resets any value assigned
            // since.
            MyUnaddExecuteMethod = TelneLix.UnaddExecuteMethod.BySet;
        }


        public static String ApplicationName { get; set; }

        /// <summary>
        /// 软件启动路径
        /// </summary>
        public static String ApplicationStartupPath
        {
            get
            {
                return applicationStartupPath;
            }
        }

        /// <summary>
        /// 操作系统是否Win7
        /// </summary>
        public static Boolean Os_is_Win7 { get; set; }

        /// <summary>
        /// 非正常退出应设法追加的执行方法
        /// </summary>
        public static TelneLix.UnaddExecuteMethod MyUnaddExecuteMethod { get; set; }

        public static String ExportXlsDir { get; set; }

        /// <summary>
        /// 输入工程量时按项目单位自动折算
        /// </summary>
        public static Boolean AutoTurnDorletor { get; set; }

        /// <summary>
        /// 列表库目录
        /// </summary>
        public static String ListBaseDirection
        {
            get
            {
                return applicationStartupPath + @"\ListBase";
            }
        }

        /// <summary>
        /// 定额目录
        /// </summary>
        public static String QuotaDirection
        {
            get
            {
                return applicationStartupPath + @"\Quota";
            }
            
        }

        /// <summary>
        /// 取价目录
        /// </summary>
        public static String PriceDirection
        {
            get
            {
                return applicationStartupPath + @"\Price";
            }
        }

        /// <summary>
        /// 系统数据文件目录
        /// </summary>
        public static String SysDataDirection
        {
            get
            {
                return applicationStartupPath + @"\SysData";
            }
        }

        /// <summary>
        /// 临时文件存储目录
        /// </summary>
        public static String TempDirection
        {
            get
            {
                // Built with the platform's separator, so that it equals DirectoryInfo.Parent.FullName of a working folder.
                return System.IO.Path.Combine(applicationStartupPath, "Temp");
            }
        }

        /// <summary>
        /// 剪贴文件目录
        /// </summary>
        public static String PasteDirection
        {
            get
            {
                // Paste, report and report tree paths carry ApplicationName, so each product keeps
                // its own copies while the other folders are shared.
                return applicationStartupPath + @"\Paste\" + ApplicationName;
            }
        }

        /// <summary>
        /// 打印报表目录
        /// </summary>
        public static String ReportDirection
        {
            get
            {
                return applicationStartupPath + @"\Report\" + ApplicationName;
            }
        }

        /// <summary>
        /// 后台报表配置树文件
        /// </summary>
        public static String ReportTreeXml
        {
            get
            {
                // For ApplicationName "BelteVia" this gives "<startup>\SysData\ReportTree.BelteVia.xml".
                return applicationStartupPath + @"\SysData\ReportTree." + ApplicationName + ".xml";
            }
        }

        /// <summary>
        /// 回收站目录
        /// </summary>
        public static String RecycleDirection
        {
            get
            {
                return applicationStartupPath + @"\Recycle";
            }
        }

        /// <summary>
        /// 用户数据目录
        /// </summary>
        public static String UserDataDirection
        {
            get
            {
                return applicationStartupPath + @"\UserData";
            }
            
        }

        /// <summary>
        /// 取费模板目录
        /// </summary>
        public static String CostModuleDireection
        {
            get
            {
                return applicationStartupPath + @"\CostModule";
            }
        }

        /// <summary>
        /// 预算目录
        /// </summary>
        public static String MyBuget
        {
            get
            {
                return applicationStartupPath + @"\我的预算";
            }
        }

        /// <summary>
        /// 清单目录
        /// </summary>
        public static String MyBill
        {
            get
            {
                return applicationStartupPath + @"\我的清单";
            }
        }

        /// <summary>
        /// 获取用户定额文件
        /// </summary>
        public static String UserQuotaFile(String dedh)
        {
            // For dedh "A1" this gives "<startup>\UserData\A1.UserQuotas"; dedh is inserted
            // unescaped.
            return UserDataDirection + string.Format(@"\{0}.UserQuotas", dedh);
        }

        /// <summary>
        /// 新建列表库文件
        /// </summary>
        public static TelneLix.ListBase CreateListBase(String qdk)
        {
            // qdk is joined as a bare file name with the ".qdk" extension added here, so callers
            // pass the name without an extension.
            var listBaseFilePath = ListBaseDirection + @"\" + qdk + @".qdk";
            return new TelneLix.ListBase(listBaseFilePath);
        }

        /// <summary>
        /// 读取开放路径
        /// </summary>
        public static String ReadOpenPath()
        {
            // CreateSubKey opens the key or creates it if absent, so the first call on a new user
            // profile leaves an empty Run key behind instead of failing.
            var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\好帮手软件\" + ApplicationName + @"\Run");
            try
            {
                // When OpenPath has never been saved GetValue returns null and Convert.ToString
                // gives an empty string, so callers get "" rather than the fallback folder.
                return Convert.ToString(key.GetValue("OpenPath"));
            }
            catch
            {
                // The fallback is reached only if reading the value throws; "BePro" maps to the
                // budget folder and every other ApplicationName to the bill folder.
                return ApplicationStartupPath + (ApplicationName == "BePro" ? @"\我的预算" : @"\我的清单");
            }
        }

        /// <summary>
        /// 保存开放路径
        /// </summary>
        public static void SaveOpenPath(String directory)
        {
            // The same key path as ReadOpenPath must be used here, or a saved folder would never
            // be read back.
            var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\好帮手软件\" + ApplicationName + @"\Run");
            // Stored as a plain string value; the directory is written as given, without checking
            // that it exists.
            key.SetValue("OpenPath", directory, Microsoft.Win32.RegistryValueKind.String);
        }

        /// <summary>
        /// 建立.gtbx文件关联：双击文件时以本程序打开
        /// </summary>
        public static void CreateFileAssociation()
        {
            var ext = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Classes\.gtbx");
            ext.SetValue("", ApplicationName + ".gtbx");
            var command = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Classes\" + ApplicationName + @".gtbx\shell\open\command");
            command.SetValue("", "\"" + Application.ExecutablePath + "\" \"%1\"");
        }
    }
}
