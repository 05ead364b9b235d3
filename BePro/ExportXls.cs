/*
 * Exports a document's report data to an Excel file through a modal dialog. The constructor picks
 * a section of ExportExcel.xml and a default target path built from the document name, and the
 * format radio buttons keep the path's extension in step. On export, an existing target that
 * cannot be opened exclusively stops the run. Otherwise the section, the checked list, the path
 * and the form's ReportDs go to ExportExcel with two callbacks: TranSharpCode turns "#" codes into
 * values, and FillReportTable fills report tables on demand. Progress arrives through the
 * document's ProgressBarEvent, which is subscribed on Load, and a finished export turns the Export
 * button into a close button.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TelneLix;

namespace BePro
{
	internal class ExportXls : Form
	{
		private IContainer components;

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
		/// Document that answers the "#" codes and raises the progress events shown by this dialog.
		/// </summary>
		private BeDoc foBeDoc;

		/// <summary>
		/// Owning form: supplies ReportDs, the option checkboxes read by TranSharpCode, and the
		/// fill and price routines.
		/// </summary>
		private BeDocForm fmBeDoc;

		/// <summary>
		/// Child element of the ExportExcel.xml root used for this export, fixed by the
		/// constructor.
		/// </summary>
		private XName bookxname;

		/// <summary>
		/// Passed unchanged to ExportExcel.
		/// </summary>
		private List<string> list_checked;

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ExportXls));
			this.label1 = new Label();
			this.txtXlsPath = new TextBox();
			this.btnBrowse = new Button();
			this.btnExport = new Button();
			this.label2 = new Label();
			this.progressBar = new ProgressBar();
			this.btnOpenFile = new Button();
			this.btnShowFile = new Button();
			this.lblCalcDwbj = new Label();
			this.label3 = new Label();
			this.rdb_Xls = new RadioButton();
			this.rdbXlsx = new RadioButton();
			base.SuspendLayout();
			this.label1.AutoSize = true;
			this.label1.Location = new Point(21, 62);
			this.label1.Name = "label1";
			this.label1.Size = new Size(65, 12);
			this.label1.TabIndex = 0;
			this.label1.Text = "文件路径：";
			this.txtXlsPath.BackColor = SystemColors.ButtonHighlight;
			this.txtXlsPath.Location = new Point(92, 58);
			this.txtXlsPath.Name = "txtXlsPath";
			this.txtXlsPath.ReadOnly = true;
			this.txtXlsPath.Size = new Size(386, 21);
			this.txtXlsPath.TabIndex = 4;
			this.btnBrowse.Location = new Point(492, 53);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new Size(75, 30);
			this.btnBrowse.TabIndex = 2;
			this.btnBrowse.Text = "浏览 …";
			this.btnBrowse.UseVisualStyleBackColor = true;
			this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
			this.btnExport.Location = new Point(476, 166);
			this.btnExport.Name = "btnExport";
			this.btnExport.Size = new Size(90, 30);
			this.btnExport.TabIndex = 1;
			this.btnExport.Text = "导出";
			this.btnExport.UseVisualStyleBackColor = true;
			this.btnExport.Click += new EventHandler(this.btnExport_Click);
			this.label2.AutoSize = true;
			this.label2.Location = new Point(10, 20);
			this.label2.Name = "label2";
			this.label2.Size = new Size(281, 12);
			this.label2.TabIndex = 5;
			this.label2.Text = "指定目标文件的路径和格式后，单击“导出”按钮。";
			this.progressBar.Location = new Point(371, 129);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new Size(196, 19);
			this.progressBar.TabIndex = 6;
			this.progressBar.Visible = false;
			this.btnOpenFile.Image = (Image)resources.GetObject("btnOpenFile.Image");
			this.btnOpenFile.Location = new Point(266, 166);
			this.btnOpenFile.Name = "btnOpenFile";
			this.btnOpenFile.Size = new Size(90, 30);
			this.btnOpenFile.TabIndex = 8;
			this.btnOpenFile.Text = " 打开";
			this.btnOpenFile.TextAlign = ContentAlignment.MiddleRight;
			this.btnOpenFile.TextImageRelation = TextImageRelation.ImageBeforeText;
			this.btnOpenFile.UseVisualStyleBackColor = true;
			this.btnOpenFile.Visible = false;
			this.btnOpenFile.Click += new EventHandler(this.btnOpenFile_Click);
			this.btnShowFile.Image = (Image)resources.GetObject("btnShowFile.Image");
			this.btnShowFile.Location = new Point(371, 166);
			this.btnShowFile.Name = "btnShowFile";
			this.btnShowFile.Size = new Size(90, 30);
			this.btnShowFile.TabIndex = 7;
			this.btnShowFile.Text = "文件夹";
			this.btnShowFile.TextAlign = ContentAlignment.MiddleRight;
			this.btnShowFile.TextImageRelation = TextImageRelation.ImageBeforeText;
			this.btnShowFile.UseVisualStyleBackColor = true;
			this.btnShowFile.Visible = false;
			this.btnShowFile.Click += new EventHandler(this.btnShowFile_Click);
			this.lblCalcDwbj.AutoSize = true;
			this.lblCalcDwbj.Location = new Point(252, 133);
			this.lblCalcDwbj.Name = "lblCalcDwbj";
			this.lblCalcDwbj.Size = new Size(113, 12);
			this.lblCalcDwbj.TabIndex = 9;
			this.lblCalcDwbj.Text = "正在计算单位报价：";
			this.lblCalcDwbj.Visible = false;
			this.label3.AutoSize = true;
			this.label3.Location = new Point(21, 93);
			this.label3.Name = "label3";
			this.label3.Size = new Size(65, 12);
			this.label3.TabIndex = 14;
			this.label3.Text = "文件格式：";
			this.rdb_Xls.AutoSize = true;
			this.rdb_Xls.Location = new Point(277, 91);
			this.rdb_Xls.Name = "rdb_Xls";
			this.rdb_Xls.Size = new Size(179, 16);
			this.rdb_Xls.TabIndex = 13;
			this.rdb_Xls.Text = "Excel 97-2003文件（*.xls）";
			this.rdb_Xls.UseVisualStyleBackColor = true;
			this.rdbXlsx.AutoSize = true;
			this.rdbXlsx.Checked = true;
			this.rdbXlsx.Location = new Point(92, 91);
			this.rdbXlsx.Name = "rdbXlsx";
			this.rdbXlsx.Size = new Size(155, 16);
			this.rdbXlsx.TabIndex = 12;
			this.rdbXlsx.TabStop = true;
			this.rdbXlsx.Text = "Excel 工作簿（*.xlsx）";
			this.rdbXlsx.UseVisualStyleBackColor = true;
			base.AcceptButton = this.btnExport;
			base.AutoScaleMode = AutoScaleMode.Inherit;
			base.ClientSize = new Size(582, 211);
			base.Controls.Add(this.label3);
			base.Controls.Add(this.rdb_Xls);
			base.Controls.Add(this.rdbXlsx);
			base.Controls.Add(this.lblCalcDwbj);
			base.Controls.Add(this.btnOpenFile);
			base.Controls.Add(this.btnShowFile);
			base.Controls.Add(this.progressBar);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.btnExport);
			base.Controls.Add(this.btnBrowse);
			base.Controls.Add(this.txtXlsPath);
			base.Controls.Add(this.label1);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "ExportXls";
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "单位工程导出为Excel";
			base.Load += new EventHandler(this.ExportXls_Load);
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		/// <summary>
		/// A document whose Dwgc is false is treated as a summary, and type then only chooses
		/// between the project and single-item wording of the title and file-name suffix.
		/// </summary>
		public ExportXls(BeDoc bedoc, BeDocForm fmdoc, List<string> list_checked, TelneLix.EngineeringType type)
		{
			this.InitializeComponent();
			this.foBeDoc = bedoc;
			this.fmBeDoc = fmdoc;
			this.list_checked = list_checked;
			// Selects the section of ExportExcel.xml. Unit work uses ys_dwgc and summaries use
			// ys_gchz.
			this.bookxname = "ys_dwgc";
			string summarySuffix = "";
			base.Text = "单位工程导出为Excel";
			if (!this.foBeDoc.Dwgc)
			{
				this.bookxname = "ys_gchz";
				summarySuffix = ((type == TelneLix.EngineeringType.Root) ? "（项目汇总）" : "（单项汇总）");
				base.Text = ((type == TelneLix.EngineeringType.Root) ? "工程项目汇总导出为Excel" : "单项工程汇总导出为Excel");
			}
			string folder;
			// An empty or null remembered export folder falls back to Global.ReadOpenPath.
			if (string.IsNullOrEmpty(Global.ExportXlsDir))
			{
				folder = Global.ReadOpenPath();
			}
			else
			{
				folder = Global.ExportXlsDir;
			}
			// Removes the characters Windows forbids in file names. '*' becomes 'X' and '"'
			// becomes a space, so "A*B" gives "A X B" only for quotes and "AXB" for the star.
			string safeName = this.foBeDoc.Gcmc.Replace("*", "X");
			safeName = safeName.Replace("\\", "");
			safeName = safeName.Replace("/", "");
			safeName = safeName.Replace(":", "");
			safeName = safeName.Replace("?", "");
			safeName = safeName.Replace("<", "");
			safeName = safeName.Replace(">", "");
			safeName = safeName.Replace("|", "");
			safeName = safeName.Replace('"', ' ');
			// For example, Gcmc "A:B" exported as a project summary gives "AB（项目汇总）.xlsx" in that
			// folder; the default is .xlsx because rdbXlsx starts checked.
			this.txtXlsPath.Text = Path.Combine(folder, safeName + summarySuffix + ".xlsx");
			// Attached after the path is built, so setting Checked in InitializeComponent does not
			// rewrite it. Toggling either radio button changes rdbXlsx, so one handler covers
			// both.
			this.rdbXlsx.CheckedChanged += new EventHandler(this.ExcelTypeChanged);
		}

		/// <summary>
		/// Offers a save dialog whose filter matches the selected format and whose initial folder
		/// and name come from the current path.
		/// </summary>
		private void btnBrowse_Click(object sender, EventArgs e)
		{
			string filter = "Excel 文件(*.xlsx)|*.xlsx";
			if (this.rdb_Xls.Checked)
			{
				filter = "Excel 97-2003文件(*.xls)|*.xls";
			}
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			FileInfo fileInfo = new FileInfo(this.txtXlsPath.Text);
			saveFileDialog.InitialDirectory = fileInfo.DirectoryName;
			saveFileDialog.Filter = filter;
			saveFileDialog.FilterIndex = 1;
			saveFileDialog.Title = "导出文件";
			// No overwrite question is asked here; an existing file is only tested for locks when
			// Export is pressed.
			saveFileDialog.OverwritePrompt = false;
			saveFileDialog.FileName = fileInfo.Name;
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				this.txtXlsPath.Text = saveFileDialog.FileName;
				// Remembered so the next export starts in this folder.
				Global.ExportXlsDir = Path.GetDirectoryName(saveFileDialog.FileName);
			}
		}

		private void btnExport_Click(object sender, EventArgs e)
		{
			// The same button closes the dialog once an export has finished and its text has
			// become "完成".
			if (this.btnExport.Text == "导出")
			{
				bool inUse = false;
				if (System.IO.File.Exists(this.txtXlsPath.Text))
				{
					FileStream fileStream = null;
					try
					{
						// Opening with FileShare.None fails while any other process holds the
						// file. Any failure here, access denial included, is reported as "open
						// elsewhere".
						fileStream = System.IO.File.Open(this.txtXlsPath.Text, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
					}
					catch (Exception)
					{
						inUse = true;
					}
					finally
					{
						if (fileStream != null)
						{
							fileStream.Close();
						}
					}
				}
				if (inUse)
				{
					MessageBox.Show("  导出文件已存在且被其他程序打开，请关闭它或修改文件名！", "异常", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				else
				{
					// The configuration is reread on every export, so edits to the file take
					// effect without restarting.
					string fileName = Global.SysDataDirection + "\\ExportExcel.xml";
					XElement exportConfig = XElement.Load(fileName);
					XElement uniSequence = exportConfig.Element(this.bookxname);
					// PerformExport runs synchronously and calls TranSharpCode and FillReportTable
					// while it works, so the dialog is blocked until it returns.
					ExportExcel exportExcel = new ExportExcel(uniSequence, this.list_checked, this.txtXlsPath.Text, this.fmBeDoc.ReportDs, new ExportExcel.TranSharpCodeHandle(this.TranSharpCode), new ExportExcel.FillReportTableHandle(this.FillReportTable));
					exportExcel.PerformExport();
					// Reached only when PerformExport returns normally; an exception leaves the
					// button on "导出" so the user can retry.
					this.btnOpenFile.Visible = true;
					this.btnShowFile.Visible = true;
					this.btnExport.Text = "完成";
				}
			}
			else
			{
				base.Close();
			}
		}

		private void btnShowFile_Click(object sender, EventArgs e)
		{
			// Failure to launch is ignored, and the dialog closes either way.
			try
			{
				Process.Start("Explorer", "/select," + this.txtXlsPath.Text);
			}
			catch
			{
			}
			finally
			{
				base.Close();
			}
		}

		/// <summary>
		/// Opens the exported file with the program the shell associates with its extension;
		/// failures are ignored and the dialog closes either way.
		/// </summary>
		private void btnOpenFile_Click(object sender, EventArgs e)
		{
			try
			{
				Process.Start(this.txtXlsPath.Text);
			}
			catch
			{
			}
			finally
			{
				base.Close();
			}
		}

		private void ExportXls_Load(object sender, EventArgs e)
		{
			this.foBeDoc.ProgressBarEvent += new BeDoc.ProgressBarEventHandler(this.ProgressBarEvent);
		}

		/// <summary>
		/// Keeps the path's extension matching the selected radio button without touching the
		/// folder or the rest of the name.
		/// </summary>
		private void ExcelTypeChanged(object sender, EventArgs e)
		{
			string extension = this.rdbXlsx.Checked ? ".xlsx" : ".xls";
			FileInfo fileInfo = new FileInfo(this.txtXlsPath.Text);
			if (fileInfo.Extension != extension)
			{
				// For example "报价.xlsx" becomes "报价.xls".
				string name = fileInfo.Name.Replace(fileInfo.Extension, extension);
				this.txtXlsPath.Text = string.Format("{0}\\{1}", fileInfo.DirectoryName, name);
			}
		}

		/// <summary>
		/// Every call shows the bar, whatever visible says; visible is only checked to hide it
		/// again.
		/// </summary>
		private void ProgressBarEvent(bool visible, int maximum, int value, string label)
		{
			this.progressBar.Visible = true;
			// Maximum is set before Value, so Value is checked against the new range; a value
			// outside 0 to maximum makes ProgressBar throw.
			this.progressBar.Maximum = maximum;
			this.progressBar.Value = value;
			// A value of 0 marks the start. Refresh paints the label before the work blocks the
			// form.
			if (value == 0)
			{
				this.lblCalcDwbj.Visible = true;
				this.Refresh();
				this.Cursor = Cursors.WaitCursor;
			}
			// A call with visible false ends the progress display.
			if (!visible)
			{
				this.progressBar.Visible = false;
				this.lblCalcDwbj.Visible = false;
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Returns null for any code that does not start with "#" or is just "#". Named codes are
		/// handled first, then the rest fall through to reflection.
		/// </summary>
		private object TranSharpCode(string code)
		{
			object result = null;
			if (code.StartsWith("#") && code.Length > 1)
			{
				// Lowered first, so codes match regardless of case.
				code = code.ToLower();
				string key = code;
				if (key == "#hlws")
				{
					result = this.foBeDoc.Hlws;
					return result;
				}
				else if (key == "#zzj_chinese")
				{
					result = Common.ConvertToCapitalRMB(this.foBeDoc.Zzj);
					return result;
				}
				else if (key == "#fmbt")
				{
					// When the form's name-title box is checked, the document's own title Zdbt
					// wins over the built name.
					if (this.fmBeDoc.chkNameTitle.Checked)
					{
						result = this.foBeDoc.Zdbt;
						return result;
					}
					if (this.foBeDoc.Dwgc)
					{
						string[] specialties = new string[]
						{
							"土建",
							"装饰",
							"安装",
							"市政",
							"园林绿化",
							"矿山"
						};
						// Zybh indexes the six specialties, so it must be 0 to 5.
						result = string.Format("{0}工程{1}", specialties[(int)this.foBeDoc.Zybh], this.foBeDoc.Wjlb);
					}
					else
					{
						result = string.Format("建筑工程{0}", this.foBeDoc.Wjlb);
					}
					return result;
				}
				else if (key == "#jjzb_nounit")
				{
					// Cost per unit area, e.g. 100000 / 250 = 400. A zero area gives 0 instead of
					// dividing by zero.
					result = ((this.foBeDoc.Jzmj > 0m) ? (this.foBeDoc.Zzj / this.foBeDoc.Jzmj) : 0m);
					return result;
				}
				else if (key == "#bzyj")
				{
					result = TelneLix.QuotaLib.QuotaInfoDictionary[this.foBeDoc.Dedh].Demc;
					return result;
				}
				else if (key == "#today")
				{
					result = DateTime.Today.ToLongDateString();
					return result;
				}
				else if (key == "#yshbs")
				{
					result = (this.fmBeDoc.chkPrintSoft.Checked ? "〈预算好帮手制作〉" : "");
					return result;
				}
				else if (key == "#dyrq")
				{
					result = (this.fmBeDoc.chkPrintDate.Checked ? DateTime.Today.ToLongDateString() : "");
					return result;
				}
				else if (key == "#zjf_a123")
				{
					// Each amount is formatted with its default ToString, so no rounding is
					// applied here.
					result = string.Format("直接费合计：{0}元    其中人工：{1}元    材料：{2}元    机械：{3}元", new object[]
					{
						this.foBeDoc.A,
						this.foBeDoc.A1,
						this.foBeDoc.A2,
						this.foBeDoc.A3
					});
					return result;
				}
				// Fallback: "#gcmc" reads the property "Gcmc" by reflection. DateTime values
				// become long date strings. An unknown name yields null.
				string propertyName = code.Substring(1, 1).ToUpper() + code.Substring(2);
				if (Common.ContainProperty(this.foBeDoc, propertyName))
				{
					result = this.foBeDoc.GetType().GetProperty(propertyName).GetValue(this.foBeDoc, null);
					if (result != null && result.GetType() == typeof(DateTime))
					{
						result = ((DateTime)result).ToLongDateString();
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Called by ExportExcel before it reads a table; names not present in ReportDs are
		/// ignored.
		/// </summary>
		private void FillReportTable(string tablename)
		{
			// Only tables that exist and are still empty get filled, so data already computed is
			// kept. Dwbj is produced by the price calculation.
			if (this.fmBeDoc.ReportDs.Tables.Contains(tablename) && this.fmBeDoc.ReportDs.Tables[tablename].Rows.Count == 0)
			{
				if (tablename == "Dwbj")
				{
					// Dwbj is filled by the quoted-price calculation rather than by the form's
					// generic table filler, which handles every other name with an empty second
					// argument.
					this.fmBeDoc.QuotaedPrice(false);
				}
				else
				{
					this.fmBeDoc.FillReportTable(tablename, "");
				}
			}
		}
	}
}
