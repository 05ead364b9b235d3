using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BelteVia
{
    /// <summary>
    /// 列表定额剪切板类
    /// </summary>
    class ListQuotaClipBoard
    {
        public String Qdk { get; set; }
        public List<ListEntry> ListEntryCollection { get; set; }
        public List<QuotaEntry> QuotaEntryCollection { get; set; }
        /// <summary>
        /// Strings start empty and lists start allocated so copy and paste code can append and
        /// compare without null checks.
        /// </summary>
        public ListQuotaClipBoard()
        {
            Qdk = "";
            ListEntryCollection = new List<ListEntry>();
            QuotaEntryCollection = new List<QuotaEntry>();
        }

        /// <summary>
        /// Clears the lists in place rather than replacing them, so any reference taken to
        /// ListEntryCollection or QuotaEntryCollection stays valid and sees the emptied list.
        /// </summary>
        public void Clear()
        {
            Qdk = "";
            ListEntryCollection.Clear();
            QuotaEntryCollection.Clear();
        }

    }

    /// <summary>
    /// 列表结构
    /// </summary>
    class ListEntry
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="qdbh">列表编号</param>
         public ListEntry(String qdbh)
        {
            // Qdbh has a private setter and is fixed at construction; every other string starts
            // empty and every decimal starts at zero.
            Qdbh = qdbh;
            Qdmc = "";
            Qddw = "";
            Ylgs = "";
            Beiz = "";
            Gcnr = "";
            Qdbm = "";
            Csxm = false;
            FeatureList = new List<FeatureEntry>();
            QuotaList = new List<QuotaEntry>();

        }
        public String Qdbh { get; private set; }
        public String Qdmc { get; set; }
        public String Qddw { get; set; }
        public String Ylgs { get; set; }
        public Decimal Gcyl { get; set; }
        public Decimal Dj { get; set; }
        public Decimal Hj { get; set; }
        public Decimal Rgf { get; set; }
        public Decimal Clf { get; set; }
        public Decimal Jxf { get; set; }
        public Decimal Glf { get; set; }
        public Decimal Lr { get; set; }
        public Decimal Gf { get; set; }
        public Decimal Sj { get; set; }
        public Decimal Fx { get; set; }
        public String Beiz { get; set; }
        public String Gcnr { get; set; }
        public String Qdbm { get; set; }
        public Boolean Csxm { get; set; }
        internal List<FeatureEntry> FeatureList { get; set; }
        internal List<QuotaEntry> QuotaList { get; set; }
    }


    /// <summary>
    /// 定额实体类
    /// </summary>
    class QuotaEntry
    {
        /// <summary>
        /// Unlike ListEntry.Qdbh, Dedh has a public setter and can be changed after construction.
        /// </summary>
        public QuotaEntry(String dedh)
        {
            Dedh = dedh;
            Debh = "";
            Xmmc = "";
            Dedw = "";
            Ylgs = "";
            Beiz = "";
            Tzxx = "";
            // Rgxs, Clxs and Jxxs start at 1, not 0, so an entry that never sets them keeps its
            // base cost values when multiplied.
            Rgxs = 1;
            Clxs = 1;
            Jxxs = 1;
            // Xjws starts at 3 for each new quota entry.
            Xjws = 3;
            Hlxs = new List<HlxEntry>();
        }
        public String Dedh { get; set; }
        public String Debh { get; set; }
        public String Xmmc { get; set; }
        public String Dedw { get; set; }
        public String Ylgs { get; set; }
        public Decimal Gcyl { get; set; }
        public String Beiz { get; set; }
        public Decimal Rgfc { get; set; }
        public Decimal Clfc { get; set; }
        public Decimal Jxfc { get; set; }
        public Decimal Rgxs { get; set; }
        public Decimal Clxs { get; set; }
        public Decimal Jxxs { get; set; }
        public Byte Zmlb { get; set; }
        public Boolean Csxm { get; set; }
        public Boolean Tzxm { get; set; }
        public String Tzxx { get; set; }
        public int Deid { get; set; }
        public int Mlid { get; set; }
        public Byte Chao { get; set; }
        public Byte Xjws { get; set; }
        public Boolean Sdqf { get; set; }
        internal List<HlxEntry> Hlxs { get; set; }
    }
  
    /// <summary>
    /// Each HlxEntry owns a list of FjxEntry, each of which owns a list of ErxEntry, giving three
    /// nested material levels under one quota entry.
    /// </summary>
    class HlxEntry
    {
        public HlxEntry(Int16 dtxh)
        {
            Dtxh = dtxh;
            Clbh = "";
            Clmc = "";
            Cldw = "";
            Jsjs = "";
            // Clbz starts at 1 here, in FjxEntry and in ErxEntry, but at 3 in DetailOriginalValue.
            Clbz = 1;
            Tpbh = "";
            Blog = "";
            Fjxs = new List<FjxEntry>();
        }
        /// <summary>
        /// Dtxh is fixed at construction, as Rsxh is in FjxEntry; ErxEntry has no such fixed
        /// number.
        /// </summary>
        public Int16 Dtxh { get; private set; }
        public String Clbh { get; set; }
        public String Clmc { get; set; }
        public String Cldw { get; set; }
        public Decimal Cljg { get; set; }
        public Decimal Scjg { get; set; }
        public String Jsjs { get; set; }
        public Decimal Clyl { get; set; }
        public Byte Clbz { get; set; }
        public Boolean Iswz { get; set; }
        public Boolean Isrs { get; set; }
        public Boolean Iszc { get; set; }
        public Boolean Iszg { get; set; }
        public Decimal Rgf { get; set; }
        public Decimal Clf { get; set; }
        public Decimal Jxf { get; set; }
        public String Tpbh { get; set; }
        public String Blog { get; set; }

        internal List<FjxEntry> Fjxs { get; set; }



    }


    class FjxEntry
    {
        public FjxEntry(Int16 rsxh)
        {
            Rsxh = rsxh;
            Clbh = "";
            Clmc = "";
            Cldw = "";
            Clbz = 1;
            Blog = "";
            Erxs = new List<ErxEntry>();
        }
        public Int16 Rsxh { get; private set; }
        public String Clbh { get; set; }
        public String Clmc { get; set; }
        public String Cldw { get; set; }
        public Decimal Cljg { get; set; }
        public Decimal Scjg { get; set; }
        public Decimal Clyl { get; set; }
        public Byte Clbz { get; set; }
        public Boolean Iswz { get; set; }
        public Boolean Isrs { get; set; }
        public Boolean Iszc { get; set; }
        public Boolean Iszg { get; set; }
        public String Blog { get; set; }
        internal List<ErxEntry> Erxs { get; set; }
    }
  
    class ErxEntry
    {
        public ErxEntry()
        {
            Clbh = "";
            Clmc = "";
            Cldw = "";
            Clbz = 1;
        }

        public String Clbh { get; set; }
        public String Clmc { get; set; }
        public String Cldw { get; set; }
        public Decimal Cljg { get; set; }
        public Decimal Scjg { get; set; }
        public Decimal Clyl { get; set; }
        public Byte Clbz { get; set; }
        public Boolean Iswz { get; set; }
        public Boolean Iszc { get; set; }
        public Boolean Iszg { get; set; }

    }

    class FeatureEntry
    {
        public FeatureEntry()
        {
            Tzmc = "";
            Tzms = "";
        }
        public string Tzmc { get; set; }
        public string Tzms { get; set; }
    }

    /// <summary>
    /// Holds the fields of a material row as a separate copy, with Clbz defaulting to 3 instead of
    /// 1.
    /// </summary>
    class DetailOriginalValue
    {
        public DetailOriginalValue()
        {
            Clbh = "";
            Clmc = "";
            Cldw = "";
            Jsjs = "";
            Clbz = 3;
        }

        public String Clbh { get; set; }
        public String Clmc { get; set; }
        public String Cldw { get; set; }
        public String Jsjs { get; set; }
        public Decimal Cljg { get; set; }
        public Decimal Clyl { get; set; }
        public Byte Clbz { get; set; }
        public Decimal Rgf { get; set; }
        public Decimal Clf { get; set; }
        public Decimal Jxf { get; set; }
    }

    class Global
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
            MyUnaddExecuteMethod = TelneLix.UnaddExecuteMethod.UnusualQuit;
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
                return applicationStartupPath + @"\Temp";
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
    }

    /// <summary>
    /// 可选菜单项带有分部分项数据
    /// </summary>
    class OptionalItem : ListViewItem
    {
        /// <summary>
        /// Band starts at 1 and Lnid at 0 for every new item until the caller sets them.
        /// </summary>
        public OptionalItem(String[] items, ListViewGroup group)
            : base(items, group)
        {
            Band = 1;
            Lnid = 0;
        }

        public Byte Band{ get; set; }
        public int Lnid { get; set; }
    }
}
