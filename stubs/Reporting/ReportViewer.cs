// Plain stand-in for the report viewer control (Microsoft.Reporting.WinForms), which cannot be had here.
// It keeps the report path, parameters and data sources the program hands it and shows the first data
// source's rows in a grid; Print and Export raise their events and render nothing.
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    public enum DisplayMode { Normal, PrintLayout }
    public enum ZoomMode { FullPage, PageWidth, Percent }

    public class ReportPrintEventArgs : System.ComponentModel.CancelEventArgs { }
    public class ReportExportEventArgs : System.ComponentModel.CancelEventArgs { }
    public delegate void ReportPrintEventHandler(object sender, ReportPrintEventArgs e);
    public delegate void ExportEventHandler(object sender, ReportExportEventArgs e);
    public delegate Stream CreateStreamCallback(string name, string extension, System.Text.Encoding encoding, string mimeType, bool willSeek);

    public class Warning { }

    public class ReportParameter
    {
        public ReportParameter(string name, string value) : this(name, new[] { value }) { }
        public ReportParameter(string name, string[] values) { Name = name; Values = values; }
        public string Name { get; private set; }
        public string[] Values { get; private set; }
    }

    public class ReportParameterInfo
    {
        public string Name { get; internal set; }
    }

    public class ReportParameterInfoCollection : List<ReportParameterInfo> { }

    public class ReportDataSource
    {
        public ReportDataSource(string name, object value) { Name = name; Value = value; }
        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public class LocalReport
    {
        public string ReportEmbeddedResource { get; set; }
        public string ReportPath { get; set; }
        public List<ReportDataSource> DataSources { get; } = new List<ReportDataSource>();
        public Dictionary<string, string[]> Parameters { get; } = new Dictionary<string, string[]>();

        /// <summary>The parameters the report definition (.rdlc) declares.</summary>
        public ReportParameterInfoCollection GetParameters()
        {
            var list = new ReportParameterInfoCollection();
            // Only ReportPath is read, so a report given by ReportEmbeddedResource lists no
            // parameters here; the real LocalReport reads either definition.
            if (!string.IsNullOrEmpty(ReportPath) && File.Exists(ReportPath))
                list.AddRange(XElement.Load(ReportPath).Descendants().Where(e => e.Name.LocalName == "ReportParameter")
                    .Select(e => new ReportParameterInfo { Name = (string)e.Attribute("Name") }));
            return list;
        }

        public void SetParameters(ReportParameter parameter)
        {
            Parameters[parameter.Name] = parameter.Values;
        }

        /// <summary>Renders nothing: no page is written.</summary>
        public byte[] Render(string format, string deviceInfo, CreateStreamCallback createStream, out Warning[] warnings)
        {
            warnings = new Warning[0];
            return new byte[0];
        }
    }

    public class ReportViewer : UserControl
    {
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };

        public ReportViewer()
        {
            var tool = new ToolStrip();
            tool.Items.Add("打印", null, (s, e) => PrintDialog());
            tool.Items.Add("导出", null, (s, e) => ReportExport?.Invoke(this, new ReportExportEventArgs()));
            Controls.Add(grid);
            Controls.Add(tool);
        }

        public LocalReport LocalReport { get; } = new LocalReport();
        public ZoomMode ZoomMode { get; set; }
        public bool ShowFindControls { get; set; }
        public DisplayMode DisplayMode { get; private set; }
        public PageSettings PageSettings { get; private set; }

        public event ReportPrintEventHandler Print;
        public event ExportEventHandler ReportExport;

        /// <summary>
        /// No dialog is shown here: only the Print handlers decide the result, where the real
        /// viewer opens a print dialog.
        /// </summary>
        public DialogResult PrintDialog()
        {
            var e = new ReportPrintEventArgs();
            Print?.Invoke(this, e);
            return e.Cancel ? DialogResult.Cancel : DialogResult.OK;
        }

        public void RefreshReport()
        {
            grid.DataSource = LocalReport.DataSources.Select(d => d.Value).FirstOrDefault();
        }

        public void SetDisplayMode(DisplayMode mode) { DisplayMode = mode; }
        public void SetPageSettings(PageSettings pageSettings) { PageSettings = pageSettings; }
    }
}
