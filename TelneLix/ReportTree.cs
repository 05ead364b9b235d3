/*
 * Builds a WinForms tree of report entries from an XML file, persists each entry's checked flag
 * back to that file, and prints a local report straight to the default printer. The XML path is
 * held in one static property that the ReportTree constructor sets, so a ReportTree must be
 * constructed before the static ReportNode or SaveCheck methods are called. ReportNoPreview
 * renders a report into one in-memory EMF stream per page and then feeds those streams to a
 * PrintDocument one page at a time.
 */
using System;
using System.Linq;
using Microsoft.Reporting.WinForms;
using System.Windows.Forms;
using System.Xml.Linq;
using System.IO;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing.Printing;

namespace TelneLix
{
    /// <summary>
    /// 报表树。
    /// </summary>
    public class ReportTree
    {
        public ReportTree(string reportsXml)
        {
            // The path is static, so constructing another ReportTree replaces the file that every
            // later load and save uses.
            ReportsXml = reportsXml;
        }

        public static string ReportsXml { get; private set; }

        /// <summary>
        /// 根节点。
        /// </summary>
        public static ReportNode ReportNode(ReportType reportType)
        {
            var node = new ReportNode("报表");
            var reportsEle = XElement.Load(ReportsXml);
            // The section is picked by the enum name in lower case, so ReportType.Zb reads the
            // child element named "zb"; the file must contain that element.
            var typeEle = reportsEle.Element(reportType.ToString().ToLower());
            RecurseReportNode(typeEle, node);
            return node;
        }

        /// <summary>
        /// 递归读取 xml 中的节点创建 TreeNode，添加。
        /// </summary>
        private static void RecurseReportNode(XElement xe, ReportNode node)
        {
            // Children of any element name are read, depth first, so nesting in the XML becomes
            // nesting in the tree.
            foreach (var ele in xe.Elements())
            {
                // The name, rdlc, table, infeed, gcyl and check attributes are required on every
                // child; a missing one throws when .Value is read.
                var name = ele.Attribute("name").Value;
                var rdlc = ele.Attribute("rdlc").Value;
                var table = ele.Attribute("table").Value;
                // Convert.ToBoolean accepts "true" or "false" in any letter case and throws
                // FormatException for other text.
                var infeed = Convert.ToBoolean(ele.Attribute("infeed").Value);
                var gcyl = Convert.ToBoolean(ele.Attribute("gcyl").Value);
                var newNode = new ReportNode(name, rdlc, table, infeed, gcyl);
                newNode.Checked = Convert.ToBoolean(ele.Attribute("check").Value);
                var checkMode = ele.Attribute("checkmode");
                // The checkmode attribute is optional; when it is absent or has an unlisted value,
                // the node keeps the None set by its constructor.
                if (checkMode != null) {
                    switch (checkMode.Value) {
                    case "none":
                        newNode.CheckMode = CheckMode.None;
                        break;
                    case "only":
                        newNode.CheckMode = CheckMode.Only;
                        break;
                    case "all":
                        newNode.CheckMode = CheckMode.All;
                        break;
                }
                }
                node.Nodes.Add(newNode);
                // The recursion runs after the node is attached, so grandchildren go under newNode
                // rather than under the root.
                RecurseReportNode(ele, newNode);
            }
        }

        public static void SaveCheck(ReportType rt, string rdlc, bool check)
        {
            var reportsEle = XElement.Load(ReportsXml);
            var typeEle = reportsEle.Element(rt.ToString().ToLower());
            // Only elements named "report", at any depth, are searched, and they are matched on
            // rdlc; the first match wins if rdlc values repeat.
            var eles = from ele in typeEle.Descendants("report")
                       where ele.Attribute("rdlc").Value == rdlc
                       select ele;
            var reportEle = eles.FirstOrDefault();
            if (reportEle != null)
            {
                reportEle.Attribute("check").Value = check ? "true" : "false";
            }
            // The file is saved even when no entry matched, so it is rewritten unchanged.
            reportsEle.Save(ReportsXml);
        }
    }

    /// <summary>
    /// 报表的节点。
    /// </summary>
    public class ReportNode : TreeNode
    {
        public ReportNode(string name, string rdlc, string table, bool infeed, bool gcyl)
            : base(name)
        {
            Rdlc = rdlc;
            Table = table;
            Infeed = infeed;
            Gcyl = gcyl;
            CheckMode = CheckMode.None;
        }

        public ReportNode(string name)
            : base(name)
        {
            // The root label node has empty strings and false flags, so code reading these
            // properties never sees null.
            Rdlc = "";
            Table = "";
            Infeed = false;
            Gcyl = false;
            CheckMode = CheckMode.None;
        }

        public string Rdlc { get; private set; }
        public string Table { get; private set; }
        public bool Infeed { get; private set; }
        public bool Gcyl { get; private set; }
        public CheckMode CheckMode { get; set; }
    }

    /// <summary>
    /// 打印报表（不预览）。
    /// </summary>
    public class ReportNoPreview : IDisposable
    {
        private LocalReport report;
        private bool landscape;
        private int m_currentPageIndex;
        /// <summary>
        /// Holds one rendered page per stream in page order; it is filled by Export and closed by
        /// Dispose.
        /// </summary>
        private IList<Stream> m_streams;

        public ReportNoPreview(LocalReport report, bool landscape)
        {
            this.report = report;
            this.landscape = landscape;
        }

        /// <summary>
        /// IDisposable。
        /// </summary>
        public void Dispose()
        {
            if (m_streams != null)
            {
                foreach (var stream in m_streams)
                {
                    stream.Close();
                }
                m_streams = null;
            }
        }

        /// <summary>
        /// 打印。
        /// </summary>
        public void Run()
        {
            Export(report);
            // Resets the page cursor so that PrintPage starts from the first rendered page.
            m_currentPageIndex = 0;
            Print();
        }

        /// <summary>
        /// 导出。
        /// </summary>
        private void Export(LocalReport report)
        {
            string deviceInfo;
            if (!landscape)
            {
                // Portrait uses an A4 page of 8.27 by 11.69 inches; the landscape branch swaps
                // width and height and uses different margins.
                deviceInfo =
                "<DeviceInfo>" +
                "  <OutputFormat>EMF</OutputFormat>" +
                "  <PageWidth>8.27in</PageWidth>" +
                "  <PageHeight>11.69in</PageHeight>" +
                "  <MarginTop>0.58in</MarginTop>" +
                "  <MarginLeft>0.19in</MarginLeft>" +
                "  <MarginRight>0.59in</MarginRight>" +
                "  <MarginBottom>0.59in</MarginBottom>" +
                "</DeviceInfo>";
            }
            else
            {
                deviceInfo =
                "<DeviceInfo>" +
                "  <OutputFormat>EMF</OutputFormat>" +
                "  <PageWidth>11.69in</PageWidth>" +
                "  <PageHeight>8.27in</PageHeight>" +
                "  <MarginTop>0.59in</MarginTop>" +
                "  <MarginLeft>0.59in</MarginLeft>" +
                "  <MarginRight>0.39in</MarginRight>" +
                "  <MarginBottom>0.39in</MarginBottom>" +
                "</DeviceInfo>";
            }
            m_streams = new List<Stream>();
            Warning[] warnings;
            // The renderer calls CreateStream once for each page it emits, which fills m_streams
            // in order.
            report.Render("Image", deviceInfo, CreateStream, out warnings);
            foreach (var stream in m_streams)
            {
                // Rewinds each stream after rendering has written it, so Metafile reads each page
                // from its start.
                stream.Position = 0;
            }
        }

        /// <summary>
        /// 构建文件流的回调函数。
        /// </summary>
        private Stream CreateStream(string name, string fileNameExtension, System.Text.Encoding encoding, string mimeType, bool willSeek)
        {
            // The name, extension, encoding and MIME type arguments are ignored because every page
            // is kept in memory.
            Stream stream = new MemoryStream();
            m_streams.Add(stream);
            return stream;
        }

        /// <summary>
        /// 打印。
        /// </summary>
        private void Print()
        {
            if (m_streams == null || m_streams.Count == 0)
                return;
            PrintDocument printDoc = new PrintDocument();
            printDoc.DefaultPageSettings.Landscape = landscape;
            // With no valid printer it shows a message and returns without printing; the streams
            // stay open until Dispose.
            if (!printDoc.PrinterSettings.IsValid)
            {
                MessageBox.Show("  未找到打印机！  ", "打印错误");
                return;
            }
            else
            {
                printDoc.PrintPage += new PrintPageEventHandler(PrintPage);
                printDoc.Print();
            }
        }

        private void PrintPage(object sender, PrintPageEventArgs scope)
        {
            Metafile pageImage = new Metafile(m_streams[m_currentPageIndex]);
            // Each page is scaled to the full physical page bounds, because the margins are
            // already part of the rendered EMF.
            scope.Graphics.DrawImage(pageImage, scope.PageBounds);
            //推进一页，不然会无限次打印
            m_currentPageIndex += 1;
            // For example, with 3 streams, printing stops after the third call, when the index
            // reaches 3.
            scope.HasMorePages = (m_currentPageIndex < m_streams.Count);
        }
    }

    /// <summary>
    /// 勾选模式。
    /// </summary>
    public enum CheckMode : byte
    {
        /// <summary>
        /// Default value assigned by both ReportNode constructors and mapped from checkmode="none".
        /// </summary>
        None,
        Only,
        All
    }

    public enum ReportType : byte
    {
        /// <summary>
        /// Each member's lower-case name must match a child element of the reports XML root.
        /// </summary>
        Zb,
        Tb,
        Xm,
        Dx,
        Dw
    }
}
