/*
 * The dialog exports the open document's estimate to an Excel file. The constructor builds a
 * default path from the saved export folder, or the general open path, plus the cleaned document
 * name and a suffix that depends on the engineering type. Browse and the format radio buttons can
 * then change that path. On Export, the handler checks the target for a lock and loads the
 * bookxname section of ExportExcel.xml. It hands that section to ExportExcel together with two
 * callbacks: TranSharpCode for "#" placeholders and FillReportTable for on-demand tables. Progress
 * reported by the document reaches ProgressBarEvent, which is subscribed on Load.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using TelneLix;

namespace BelteVia;

/// <summary>
/// Dialog that writes the current document's estimate to an Excel file; the same button exports
/// first and then closes the dialog.
/// </summary>
internal class ExportXls : Form
{
    private IContainer components = null;

    private Label label1;

    private TextBox txtXlsPath;

    private Button btnBrowse;

    private Button btnExport;

    private Label label2;

    private ProgressBar progressBar;

    private Button btnShowFile;

    private Button btnOpenFile;

    private Label lblCalcDwbj;

    private Label label3;

    private RadioButton rdb_Xls;

    private RadioButton rdbXlsx;

    /// <summary>
    /// The document that supplies placeholder values and progress events; it is set by the
    /// constructor and dereferenced in Load.
    /// </summary>
    private LeDoc foLeDoc;

    /// <summary>
    /// Supplies ReportDs, which goes to the exporter, and fills its report tables on request.
    /// </summary>
    private LeDocForm fmLeDoc;

    /// <summary>
    /// Set once in the constructor to one of four template names, according to the engineering type
    /// and the baojia flag.
    /// </summary>
    private System.Xml.Linq.XName bookxname;

    /// <summary>
    /// Passed unchanged to ExportExcel when the export runs.
    /// </summary>
    private List<string> list_checked;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager componentResourceManager =
            new System.ComponentModel.ComponentResourceManager(typeof(ExportXls));
        label1 = new Label();
        txtXlsPath = new TextBox();
        btnBrowse = new Button();
        btnExport = new Button();
        label2 = new Label();
        progressBar = new ProgressBar();
        btnOpenFile = new Button();
        btnShowFile = new Button();
        lblCalcDwbj = new Label();
        label3 = new Label();
        rdb_Xls = new RadioButton();
        rdbXlsx = new RadioButton();
        SuspendLayout();
        label1.AutoSize = true;
        label1.Location = new System.Drawing.Point(21, 62);
        label1.Name = "label1";
        label1.Size = new System.Drawing.Size(65, 12);
        label1.TabIndex = 0;
        label1.Text = "文件路径：";
        txtXlsPath.BackColor = System.Drawing.SystemColors.ButtonHighlight;
        txtXlsPath.Location = new System.Drawing.Point(92, 58);
        txtXlsPath.Name = "txtXlsPath";
        txtXlsPath.ReadOnly = true;
        txtXlsPath.Size = new System.Drawing.Size(386, 21);
        txtXlsPath.TabIndex = 4;
        btnBrowse.Location = new System.Drawing.Point(492, 53);
        btnBrowse.Name = "btnBrowse";
        btnBrowse.Size = new System.Drawing.Size(75, 30);
        btnBrowse.TabIndex = 2;
        btnBrowse.Text = "浏览 …";
        btnBrowse.UseVisualStyleBackColor = true;
        btnBrowse.Click += btnBrowse_Click;
        btnExport.Location = new System.Drawing.Point(476, 166);
        btnExport.Name = "btnExport";
        btnExport.Size = new System.Drawing.Size(90, 30);
        btnExport.TabIndex = 1;
        btnExport.Text = "导出";
        btnExport.UseVisualStyleBackColor = true;
        btnExport.Click += btnExport_Click;
        label2.AutoSize = true;
        label2.Location = new System.Drawing.Point(10, 20);
        label2.Name = "label2";
        label2.Size = new System.Drawing.Size(281, 12);
        label2.TabIndex = 5;
        label2.Text = "指定目标文件的路径和格式后，单击“导出”按钮。";
        progressBar.Location = new System.Drawing.Point(371, 129);
        progressBar.Name = "progressBar";
        progressBar.Size = new System.Drawing.Size(196, 19);
        progressBar.TabIndex = 6;
        progressBar.Visible = false;
        btnOpenFile.Image = (System.Drawing.Image)componentResourceManager.GetObject("btnOpenFile.Image");
        btnOpenFile.Location = new System.Drawing.Point(266, 166);
        btnOpenFile.Name = "btnOpenFile";
        btnOpenFile.Size = new System.Drawing.Size(90, 30);
        btnOpenFile.TabIndex = 8;
        btnOpenFile.Text = " 打开";
        btnOpenFile.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        btnOpenFile.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
        btnOpenFile.UseVisualStyleBackColor = true;
        btnOpenFile.Visible = false;
        btnOpenFile.Click += btnOpenFile_Click;
        btnShowFile.Image = (System.Drawing.Image)componentResourceManager.GetObject("btnShowFile.Image");
        btnShowFile.Location = new System.Drawing.Point(371, 166);
        btnShowFile.Name = "btnShowFile";
        btnShowFile.Size = new System.Drawing.Size(90, 30);
        btnShowFile.TabIndex = 7;
        btnShowFile.Text = "文件夹";
        btnShowFile.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        btnShowFile.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
        btnShowFile.UseVisualStyleBackColor = true;
        btnShowFile.Visible = false;
        btnShowFile.Click += btnShowFile_Click;
        lblCalcDwbj.AutoSize = true;
        lblCalcDwbj.Location = new System.Drawing.Point(252, 133);
        lblCalcDwbj.Name = "lblCalcDwbj";
        lblCalcDwbj.Size = new System.Drawing.Size(113, 12);
        lblCalcDwbj.TabIndex = 9;
        lblCalcDwbj.Text = "正在计算单位报价：";
        lblCalcDwbj.Visible = false;
        label3.AutoSize = true;
        label3.Location = new System.Drawing.Point(21, 93);
        label3.Name = "label3";
        label3.Size = new System.Drawing.Size(65, 12);
        label3.TabIndex = 14;
        label3.Text = "文件格式：";
        rdb_Xls.AutoSize = true;
        rdb_Xls.Location = new System.Drawing.Point(277, 91);
        rdb_Xls.Name = "rdb_Xls";
        rdb_Xls.Size = new System.Drawing.Size(179, 16);
        rdb_Xls.TabIndex = 13;
        rdb_Xls.Text = "Excel 97-2003文件（*.xls）";
        rdb_Xls.UseVisualStyleBackColor = true;
        rdbXlsx.AutoSize = true;
        rdbXlsx.Checked = true;
        rdbXlsx.Location = new System.Drawing.Point(92, 91);
        rdbXlsx.Name = "rdbXlsx";
        rdbXlsx.Size = new System.Drawing.Size(155, 16);
        rdbXlsx.TabIndex = 12;
        rdbXlsx.TabStop = true;
        rdbXlsx.Text = "Excel 工作簿（*.xlsx）";
        rdbXlsx.UseVisualStyleBackColor = true;
        AcceptButton = btnExport;
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
        ClientSize = new System.Drawing.Size(582, 211);
        Controls.Add(label3);
        Controls.Add(rdb_Xls);
        Controls.Add(rdbXlsx);
        Controls.Add(lblCalcDwbj);
        Controls.Add(btnOpenFile);
        Controls.Add(btnShowFile);
        Controls.Add(progressBar);
        Controls.Add(label2);
        Controls.Add(btnExport);
        Controls.Add(btnBrowse);
        Controls.Add(txtXlsPath);
        Controls.Add(label1);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "ExportXls";
        ShowInTaskbar = false;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        Text = "单位工程导出为Excel";
        Load += ExportXls_Load;
        ResumeLayout(false);
        PerformLayout();
    }

    /// <summary>
    /// baojia matters only when type is Dwgc; for other types the result depends only on whether
    /// type is Root.
    /// </summary>
    public ExportXls(LeDoc ledoc, LeDocForm fmdoc, List<string> list_checked, TelneLix.EngineeringType type,
        bool baojia)
    {
        InitializeComponent();
        foLeDoc = ledoc;
        fmLeDoc = fmdoc;
        this.list_checked = list_checked;
        string nameSuffix;
        if (type == TelneLix.EngineeringType.Dwgc)
        {
            // The string converts implicitly to an XName, which picks the matching template
            // element in ExportExcel.xml at export time.
            bookxname = baojia ? "qd_dwbj" : "qd_dwbz";
            nameSuffix = ((!baojia) ? "（清单编制）" : "（清单报价）");
            Text = ((!baojia) ? "导出（单位工程）清单编制" : "导出（单位工程）清单报价");
        }
        else
        {
            // Every type other than Dwgc and Root, not just single-item projects, gets the
            // "qd_dxgc" template and the single-item suffix.
            bookxname = (type == TelneLix.EngineeringType.Root) ? "qd_gcxm" : "qd_dxgc";
            nameSuffix = ((type != TelneLix.EngineeringType.Root) ? "（单项汇总）" : "（项目汇总）");
            Text = ((type == TelneLix.EngineeringType.Root) ? "导出（工程项目）报价汇总" : "导出（单项工程）报价汇总");
        }

        // A folder chosen earlier through Browse takes precedence over the general open path.
        string folder = (string.IsNullOrEmpty(Global.ExportXlsDir)
            ? Global.ReadOpenPath()
            : Global.ExportXlsDir);
        // Strips characters Windows forbids in file names: '*' becomes 'X', '"' becomes a space,
        // and the rest are dropped.
        string safeName = foLeDoc.Gcmc.Replace("*", "X");
        safeName = safeName.Replace("\\", "");
        safeName = safeName.Replace("/", "");
        safeName = safeName.Replace(":", "");
        safeName = safeName.Replace("?", "");
        safeName = safeName.Replace("<", "");
        safeName = safeName.Replace(">", "");
        safeName = safeName.Replace("|", "");
        safeName = safeName.Replace('"', ' ');
        // The default extension is .xlsx, which matches rdbXlsx being checked by the designer. For
        // example, a name "A*B" with the 清单编制 suffix becomes "AXB（清单编制）.xlsx" in the chosen
        // folder.
        txtXlsPath.Text = System.IO.Path.Combine(folder, safeName + nameSuffix + ".xlsx");
        // Attached after the designer has set Checked, so the initial state does not rewrite the
        // path. One handler covers both radio buttons, because toggling either one changes
        // rdbXlsx.Checked.
        rdbXlsx.CheckedChanged += ExcelTypeChanged;
    }

    private void ExportXls_Load(object sender, System.EventArgs e)
    {
        // Subscribing here means the progress reports raised while PerformExport runs update this
        // dialog's bar and label.
        foLeDoc.ProgressBarEvent += ProgressBarEvent;
    }

    private void btnExport_Click(object sender, System.EventArgs e)
    {
        // The button caption doubles as state: after a successful export it reads "完成" and the
        // next click only closes the dialog.
        if (btnExport.Text == "导出")
        {
            bool fileInUse = false;
            // Opening an existing file exclusively (FileShare.None) detects a lock held by another
            // program; any failure to open is treated as "in use" and blocks the export.
            if (System.IO.File.Exists(txtXlsPath.Text))
            {
                FileStream fileStream = null;
                try
                {
                    fileStream = System.IO.File.Open(txtXlsPath.Text, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                }
                catch
                {
                    fileInUse = true;
                }
                finally
                {
                    fileStream?.Close();
                }
            }

            if (!fileInUse)
            {
                string filename = Global.SysDataDirection + "\\ExportExcel.xml";
                System.Xml.Linq.XElement content = System.Xml.Linq.XElement.Load(filename);
                // XElement.Element returns null when the template file has no child with this
                // name, and that null is passed on to ExportExcel.
                System.Xml.Linq.XElement xml = content.Element(bookxname);
                // TranSharpCode and FillReportTable are passed as delegates; this dialog never
                // calls them directly.
                TelneLix.ExportExcel exportExcel = new TelneLix.ExportExcel(xml, list_checked, txtXlsPath.Text,
                    fmLeDoc.ReportDs, TranSharpCode, FillReportTable);
                exportExcel.PerformExport();
                // These buttons appear only when PerformExport returns without throwing; an
                // exception leaves the caption at "导出", so the export can be retried.
                btnOpenFile.Visible = true;
                btnShowFile.Visible = true;
                btnExport.Text = "完成";
            }
            else
            {
                MessageBox.Show("  导出文件已存在且被其他程序打开，请关闭它或修改文件名！", "异常",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
        else
        {
            Close();
        }
    }

    private void btnShowFile_Click(object sender, System.EventArgs e)
    {
        try
        {
            // "/select," opens the folder with the file highlighted. The dialog closes even if
            // launching fails.
            System.Diagnostics.Process.Start("Explorer", "/select," + txtXlsPath.Text);
        }
        catch
        {
        }
        finally
        {
            Close();
        }
    }

    private void btnOpenFile_Click(object sender, System.EventArgs e)
    {
        try
        {
            System.Diagnostics.Process.Start(txtXlsPath.Text);
        }
        catch
        {
        }
        finally
        {
            // The dialog closes whether or not the file could be opened.
            Close();
        }
    }

    private void btnBrowse_Click(object sender, System.EventArgs e)
    {
        string filter = "Excel 文件(*.xlsx)|*.xlsx";
        // The filter follows the selected format, so the dialog lists only files with the matching
        // extension.
        if (rdb_Xls.Checked)
        {
            filter = "Excel 97-2003文件(*.xls)|*.xls";
        }

        SaveFileDialog saveFileDialog = new SaveFileDialog();
        // The current path supplies both the starting folder and the proposed file name.
        System.IO.FileInfo fileInfo = new System.IO.FileInfo(txtXlsPath.Text);
        saveFileDialog.InitialDirectory = fileInfo.DirectoryName;
        saveFileDialog.Filter = filter;
        saveFileDialog.FilterIndex = 1;
        saveFileDialog.Title = "导出文件";
        // No overwrite prompt appears here; an existing file is checked only for a lock when the
        // export runs.
        saveFileDialog.OverwritePrompt = false;
        saveFileDialog.FileName = fileInfo.Name;
        if (saveFileDialog.ShowDialog() == DialogResult.OK)
        {
            txtXlsPath.Text = saveFileDialog.FileName;
            // The remembered folder becomes the default location the next time this dialog is
            // constructed.
            Global.ExportXlsDir = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
        }
    }

    private void ExcelTypeChanged(object sender, System.EventArgs e)
    {
        string extension = (rdbXlsx.Checked ? ".xlsx" : ".xls");
        System.IO.FileInfo fileInfo = new System.IO.FileInfo(txtXlsPath.Text);
        if (fileInfo.Extension != extension)
        {
            // String.Replace swaps every occurrence of the old extension text in the name, not
            // only the ending. For example, "A（清单报价）.xlsx" becomes "A（清单报价）.xls".
            string newName = fileInfo.Name.Replace(fileInfo.Extension, extension);
            // The path is rebuilt from the directory and the new name, joined with a backslash.
            txtXlsPath.Text = string.Format("{0}\\{1}", fileInfo.DirectoryName, newName);
        }
    }

    private void ProgressBarEvent(bool visible, int maximum, int value, string label)
    {
        // The bar is shown on every report, so a call that hides it still first passes through a
        // visible state.
        progressBar.Visible = true;
        // Maximum is set before Value so the value fits the new range. A value outside 0..maximum
        // makes ProgressBar throw.
        progressBar.Maximum = maximum;
        progressBar.Value = value;
        // A value of 0 marks the start of a calculation. Refresh repaints at once, so the label
        // shows while the export is still running inside the click handler.
        if (value == 0)
        {
            lblCalcDwbj.Visible = true;
            Refresh();
            base.Cursor = Cursors.WaitCursor;
        }

        // The closing report still sets Maximum and Value above, so its value must also lie within
        // the range it sends.
        if (!visible)
        {
            progressBar.Visible = false;
            lblCalcDwbj.Visible = false;
            base.Cursor = Cursors.Default;
        }
    }

    /// <summary>
    /// Resolves "#name" placeholders. Input is lowercased, so matching is case-insensitive.
    /// Unlisted codes map to a property with only the first letter capitalised, e.g. "#GCMC" →
    /// "Gcmc". A plain "#" or a non-# code yields null.
    /// </summary>
    private object TranSharpCode(string code)
    {
        // Stays null for any code that does not start with "#" or has nothing after it.
        object result = null;
        if (code.StartsWith("#") && code.Length > 1)
        {
            code = code.ToLower();
            switch (code)
            {
                case "#hlws":
                    result = foLeDoc.Hlws;
                    return result;
                case "#zzj_chinese":
                    // Converts the document total Zzj into its Chinese capital-amount form.
                    result = TelneLix.Common.ConvertToCapitalRMB(foLeDoc.Zzj);
                    return result;
                case "#jjzb_nounit":
                    // Guards against division by zero. For example, a total of 1,000,000 over an
                    // area of 500 gives 2000.
                    result = ((foLeDoc.Jzmj > 0m) ? (foLeDoc.Zzj / foLeDoc.Jzmj) : 0m);
                    return result;
                case "#bzyj":
                    // Looks up the library entry for the document's Dedh and returns that entry's
                    // Demc.
                    result = TelneLix.QuotaLib.QuotaInfoDictionary[foLeDoc.Dedh].Demc;
                    return result;
                case "#today":
                    result = System.DateTime.Today.ToLongDateString();
                    return result;
                case "#zjs_zjy":
                    {
                        // The separator is added only when both parts are non-empty.
                        string separator = ((foLeDoc.Zjs.Length > 0 && foLeDoc.Zjy.Length > 0) ? "、" : "");
                        result = foLeDoc.Zjs + separator + foLeDoc.Zjy;
                        return result;
                    }
                case "#zjs_zgzh":
                    {
                        string zjs = foLeDoc.Zjs;
                        // For example, Zjs "A" with Zgzh "123" gives "A[123]"; an empty Zgzh adds
                        // no brackets.
                        string zgzh = ((foLeDoc.Zgzh.Length > 0) ? ("[" + foLeDoc.Zgzh + "]") : "");
                        result = zjs + zgzh;
                        return result;
                    }
            }

            // The code was lowercased above, so a property name with capitals after its first
            // letter can never be matched here.
            string name = code.Substring(1, 1).ToUpper() + code.Substring(2);
            if (TelneLix.Common.ContainProperty(foLeDoc, name))
            {
                result = foLeDoc.GetType().GetProperty(name).GetValue(foLeDoc, null);
                // DateTime values are turned into long date text; values of any other type are
                // returned as they are.
                if (result != null && result.GetType() == typeof(System.DateTime))
                {
                    result = ((System.DateTime)result).ToLongDateString();
                }
            }
        }

        return result;
    }

    private void FillReportTable(string tablename)
    {
        // Fills only tables that exist and are still empty, so repeated requests do not refill
        // them.
        if (fmLeDoc.ReportDs.Tables.Contains(tablename) && fmLeDoc.ReportDs.Tables[tablename].Rows.Count == 0)
        {
            // The form does the actual filling; this wrapper only decides whether a fill is
            // needed.
            fmLeDoc.FillReportTable(tablename);
        }
    }
}
