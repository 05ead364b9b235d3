/*
 * Builds and shows a grid that traces where one material row (combine) is used. Its "blog" string
 * is split into entries, and each entry is resolved through the Quota, ListQuota and SeparateList
 * rows into the result table, keyed by gcid, fbid, qdid and zmid. Load fills result, from each
 * listed file through LeDoc or else from the project's own DataSet; Shown binds result to the
 * grid. CellPainting draws header rows as merged bands, and RowEnter enables locating only on item
 * rows. Locating returns the row's zmid in positioningZmid with DialogResult.OK, and the close
 * button returns Cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace BelteVia
{
    public class AntiLook : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DataGridView DataGridView;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblValue;
        private System.Windows.Forms.Button OK_Button;
        /// <summary>
        /// The Name values of these designer columns are also the result field names bound in
        /// AntiLook_Shown, and qdxh is removed when a file list is given.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn qdxh;
        private System.Windows.Forms.DataGridViewTextBoxColumn qdbm;
        private System.Windows.Forms.DataGridViewTextBoxColumn debh;
        private System.Windows.Forms.DataGridViewTextBoxColumn xmmc;
        private System.Windows.Forms.DataGridViewTextBoxColumn clyl;
        private System.Windows.Forms.Button btnPositioning;
        /// <summary>
        /// Filled in AntiLook_Load, bound in AntiLook_Shown, and read back row by row through
        /// DataBoundItem by the painting and row-entry handlers.
        /// </summary>
        private DataTable result;
        /// <summary>
        /// The material row being traced: blog drives the expansion, and clmc, clyl and cldw fill
        /// the labels.
        /// </summary>
        private DataRow combine;
        /// <summary>
        /// File paths indexed by the file number in each blog entry. Null selects single-project
        /// mode, which changes the column layout, the kind of header row, the sorting and whether
        /// locating is possible.
        /// </summary>
        private List<string> dwgclist;
        /// <summary>
        /// Set only by btnPositioning_Click, just before the OK result.
        /// </summary>
        public int positioningZmid;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            this.DataGridView = new System.Windows.Forms.DataGridView();
            this.qdxh = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.qdbm = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.debh = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.xmmc = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clyl = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lblName = new System.Windows.Forms.Label();
            this.lblValue = new System.Windows.Forms.Label();
            this.OK_Button = new System.Windows.Forms.Button();
            this.btnPositioning = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // DataGridView
            // 
            this.DataGridView.AllowUserToAddRows = false;
            this.DataGridView.AllowUserToDeleteRows = false;
            this.DataGridView.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.DataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.DataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.qdxh,
            this.qdbm,
            this.debh,
            this.xmmc,
            this.clyl});
            this.DataGridView.Location = new System.Drawing.Point(12, 35);
            this.DataGridView.MultiSelect = false;
            this.DataGridView.Name = "DataGridView";
            this.DataGridView.ReadOnly = true;
            this.DataGridView.RowHeadersVisible = false;
            this.DataGridView.RowTemplate.Height = 19;
            this.DataGridView.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.DataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.DataGridView.ShowCellToolTips = false;
            this.DataGridView.Size = new System.Drawing.Size(575, 253);
            this.DataGridView.TabIndex = 0;
            this.DataGridView.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.DataGridView_CellPainting);
            this.DataGridView.RowEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridView_RowEnter);
            // 
            // qdxh
            // 
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.qdxh.DefaultCellStyle = dataGridViewCellStyle2;
            this.qdxh.HeaderText = "序号";
            this.qdxh.Name = "qdxh";
            this.qdxh.ReadOnly = true;
            this.qdxh.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.qdxh.Width = 40;
            // 
            // qdbm
            // 
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.qdbm.DefaultCellStyle = dataGridViewCellStyle3;
            this.qdbm.HeaderText = "清单编码";
            this.qdbm.Name = "qdbm";
            this.qdbm.ReadOnly = true;
            this.qdbm.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.qdbm.Width = 80;
            // 
            // debh
            // 
            this.debh.HeaderText = "定额编号";
            this.debh.Name = "debh";
            this.debh.ReadOnly = true;
            this.debh.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.debh.Width = 80;
            // 
            // xmmc
            // 
            this.xmmc.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.xmmc.HeaderText = "项目名称";
            this.xmmc.Name = "xmmc";
            this.xmmc.ReadOnly = true;
            this.xmmc.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // clyl
            // 
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle4.Format = "N3";
            dataGridViewCellStyle4.NullValue = null;
            this.clyl.DefaultCellStyle = dataGridViewCellStyle4;
            this.clyl.HeaderText = "用量";
            this.clyl.Name = "clyl";
            this.clyl.ReadOnly = true;
            this.clyl.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.clyl.Width = 90;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 12);
            this.label1.TabIndex = 1;
            this.label1.Text = "名称：";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(432, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "用量：";
            // 
            // lblName
            // 
            this.lblName.Location = new System.Drawing.Point(59, 9);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(356, 12);
            this.lblName.TabIndex = 3;
            this.lblName.Text = "XXXXX";
            // 
            // lblValue
            // 
            this.lblValue.Location = new System.Drawing.Point(469, 9);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new System.Drawing.Size(90, 12);
            this.lblValue.TabIndex = 4;
            this.lblValue.Text = "1234m3";
            this.lblValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // OK_Button
            // 
            this.OK_Button.Location = new System.Drawing.Point(510, 294);
            this.OK_Button.Name = "OK_Button";
            this.OK_Button.Size = new System.Drawing.Size(67, 26);
            this.OK_Button.TabIndex = 5;
            this.OK_Button.Text = "关闭";
            this.OK_Button.UseVisualStyleBackColor = true;
            this.OK_Button.Click += new System.EventHandler(this.OK_Button_Click);
            // 
            // btnPositioning
            // 
            this.btnPositioning.Location = new System.Drawing.Point(341, 294);
            this.btnPositioning.Name = "btnPositioning";
            this.btnPositioning.Size = new System.Drawing.Size(140, 26);
            this.btnPositioning.TabIndex = 6;
            this.btnPositioning.Text = "在分部分项表中定位";
            this.btnPositioning.UseVisualStyleBackColor = true;
            this.btnPositioning.Click += new System.EventHandler(this.btnPositioning_Click);
            // 
            // AntiLook
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(599, 326);
            this.Controls.Add(this.btnPositioning);
            this.Controls.Add(this.OK_Button);
            this.Controls.Add(this.lblValue);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.DataGridView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AntiLook";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "工料机分析反查";
            this.Load += new System.EventHandler(this.AntiLook_Load);
            this.Shown += new System.EventHandler(this.AntiLook_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region 构造及属性… 
        /// <summary>
        /// combine is kept for Load and Shown; in single-project mode its Table.DataSet is where
        /// the quota lookups happen.
        /// </summary>
        public AntiLook(DataRow combine, List<string> dwgclist)
        {
            InitializeComponent();
            this.combine = combine;
            this.dwgclist = dwgclist;
            // With a file list the first column is dropped, so grid indices shift to 0 qdbm, 1
            // debh, 2 xmmc, 3 clyl; the painting code depends on both layouts.
            if (dwgclist != null) { DataGridView.Columns.Remove("qdxh"); }
        }
        #endregion

        #region 窗口控件相关操作

        /// <summary>
        /// Runs before Shown, so result is complete by the time it is bound to the grid.
        /// </summary>
        private void AntiLook_Load(object sender, EventArgs e)
        {
            result = new DataTable("AntiLook");
            result.Columns.Add("gcid", typeof(int));
            result.Columns.Add("fbid", typeof(int));
            result.Columns.Add("qdid", typeof(int));
            result.Columns.Add("zmid", typeof(int));
            result.Columns.Add("fbxh", typeof(Int16));
            result.Columns.Add("qdxh", typeof(Int16));
            result.Columns.Add("qdbm", typeof(String));
            result.Columns.Add("debh", typeof(String));
            result.Columns.Add("xmmc", typeof(String));
            result.Columns.Add("clyl", typeof(decimal));
            result.Columns["qdbm"].DefaultValue = "";
            result.Columns["debh"].DefaultValue = "";
            result.Columns["xmmc"].DefaultValue = "";
            result.Columns["clyl"].DefaultValue = 0;
            // Header rows use -1 keys: a file header has fbid, qdid and zmid -1, and a section
            // header has qdid and zmid -1. zmid == -1 is what painting and row entry treat as a
            // header.
            result.PrimaryKey = new DataColumn[] { result.Columns["gcid"], result.Columns["fbid"], result.Columns["qdid"], result.Columns["zmid"] };

            // Stays disabled until RowEnter sees an item row.
            btnPositioning.Enabled = false;

            // With a file list, each blog entry is "file:combine:ratio" and the matching combine
            // in that file is expanded; without one, entries are "quota:…:amount" in this
            // project's own DataSet.
            if (dwgclist != null)
            { AntiLook_Root((String)combine["blog"]); }
            else
            { AntiLook_Dwgc((String)combine["blog"], combine.Table.DataSet, 0); }
        }

        /// <summary>
        /// For example, "0:5:1.2;0:7:0.8;1:5:2" loads file 0, adds its header with ratio 1.2 and
        /// expands combines 5 and 7, then loads file 1, adds its header with ratio 2 and expands
        /// combine 5 under gcid 1.
        /// </summary>
        private void AntiLook_Root(string blogsequence)
        {
            // Math.Abs makes every file number zero or more, so the first entry always loads a
            // file.
            int fileno = -1;
            LeDoc ledoc = new LeDoc();
            String[] eachpath = blogsequence.Split(';');
            foreach (String path in eachpath)
            {
                if (path.Length > 0)
                {
                    string[] pdc = path.Split(':');
                    // Math.Abs drops any sign on the file number and the combine id.
                    int newfileno = Math.Abs(Convert.ToInt32(pdc[0]));
                    int combineid = Math.Abs(Convert.ToInt32(pdc[1]));
                    decimal bl = Convert.ToDecimal(pdc[2]);

                    // A file is loaded and its header added only when the file number changes.
                    // Entries for one file must be adjacent, because a later repeat would add a
                    // duplicate key and throw.
                    if (newfileno != fileno)
                    {
                        fileno = newfileno;
                        ledoc.Load(dwgclist[newfileno], false);
                        // The header shows the ratio of the file's first entry only.
                        result.Rows.Add(new object[] { newfileno, -1, -1, -1, 0, 0, "", "", ledoc.Gcmc, bl });
                    }

                    // A combine id missing from the loaded file is skipped without a row.
                    DataRow combine = ledoc.Ds.Tables["Combine"].Rows.Find(combineid);
                    if (combine != null)
                    {
                        // Reusing the parameter is harmless, because eachpath was split before the
                        // loop began.
                        blogsequence = (String)combine["blog"];
                        // The file number becomes gcid, so identical ids from different files stay
                        // separate rows.
                        AntiLook_Dwgc(blogsequence, ledoc.Ds, fileno);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one row per distinct (gcid, fbid, qdid, quota id) and sums repeated amounts, adding
        /// section headers as they are first met when there is no file list.
        /// </summary>
        private void AntiLook_Dwgc(String blogsequence, DataSet thisDs, int gcid)
        {
            String[] eachchild = blogsequence.Split(';');
            foreach (String child in eachchild)
            {
                if (child.Length > 0)
                {
                    string[] cdc = child.Split(':');
                    int quotaid = Math.Abs(Convert.ToInt32(cdc[0]));
                    // Only the first and third fields of an entry are read; the middle one is
                    // ignored.
                    decimal rcl = Convert.ToDecimal(cdc[2]);
                    // Every quota id must exist and have parents through the ListQuota and
                    // SeparateList relations, or the chained lookups throw.
                    DataRow quota = thisDs.Tables["Quota"].Rows.Find(quotaid);
                    DataRow quotalist = quota.GetParentRow("ListQuota");
                    DataRow separatelist = quotalist.GetParentRow("SeparateList");

                    // Both casts need non-null int values in the parent rows.
                    int fbid = (int)separatelist["fbid"];
                    int qdid = (int)quotalist["qdid"];
                    // Section headers are added only for a single project; with several files the
                    // file header groups the rows.
                    if (dwgclist == null)
                    {
                        DataRow fbrecord = result.Rows.Find(new object[] { gcid, fbid, -1, -1 });
                        if (fbrecord == null)
                        {
                            // The header takes its section's fbxh and a qdxh of 0, shows the
                            // section name mc, and has an amount of 0.
                            result.Rows.Add(new object[] { gcid, fbid, -1, -1, separatelist["fbxh"], 0, "", "", separatelist["mc"], 0 });
                        }
                    }

                    // A repeated norm item is merged by summing. For example, "12:0:1.5;12:0:2"
                    // gives one row with 3.5.
                    DataRow dr = result.Rows.Find(new object[] { gcid, fbid, qdid, quotaid });
                    if (dr != null)
                    {
                        dr["clyl"] = (decimal)dr["clyl"] + rcl;
                    }
                    else
                    {
                        result.Rows.Add(new object[] { gcid, fbid, qdid, quotaid, separatelist["fbxh"], quotalist["qdxh"], quotalist["bh"], quota["bh"], quota["mc"], rcl });
                    }
                }
            }
        }

        /// <summary>
        /// For example, clyl 12.5 with cldw "m3" shows "12.500m3", using the current culture's N3
        /// format.
        /// </summary>
        private void AntiLook_Shown(object sender, EventArgs e)
        {
            lblName.Text = combine["clmc"] as String;
            lblValue.Text = String.Format("{0:N3}{1}", combine["clyl"], combine["cldw"]);

            // Only the designer columns are shown; the key columns stay hidden but remain readable
            // through DataBoundItem.
            DataGridView.AutoGenerateColumns = false;
            DataGridView.VirtualMode = false;

            DataGridView.Columns["qdbm"].DataPropertyName = "qdbm";
            DataGridView.Columns["debh"].DataPropertyName = "debh";
            DataGridView.Columns["xmmc"].DataPropertyName = "xmmc";
            DataGridView.Columns["clyl"].DataPropertyName = "clyl";
            if (dwgclist == null)
            {
                // A section header has qdxh 0, so it sorts ahead of its items within the same
                // fbxh. With several files there is no sort, and rows keep insertion order.
                result.DefaultView.Sort = "fbxh,qdxh";
                DataGridView.Columns["qdxh"].DataPropertyName = "qdxh";
            }
            // Bound after the columns are named, so every column takes its field when the rows are made.
            DataGridView.DataSource = result;
        }

        /// <summary>
        /// The button is enabled only after RowEnter lands on an item row, so CurrentRow is then an
        /// item whose zmid is its quota id.
        /// </summary>
        private void btnPositioning_Click(object sender, EventArgs e)
        {
            DataRowView record = DataGridView.CurrentRow.DataBoundItem as DataRowView;
            // The caller reads positioningZmid only after DialogResult.OK.
            positioningZmid = (int)record["zmid"];
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// positioningZmid is left unchanged on Cancel.
        /// </summary>
        private void OK_Button_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Header rows are drawn as one merged band. Handled is set for every cell of such a row,
        /// so the uncovered cells are left to the band's rectangle.
        /// </summary>
        private void DataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Column header cells (row -1) are painted by the grid as usual.
            if (e.RowIndex == -1) { }
            else
            {
                DataRowView drv = (DataRowView)DataGridView.Rows[e.RowIndex].DataBoundItem;
                if ((int)drv["zmid"] == -1)
                {
                    if (dwgclist == null)
                    {
                        // In single-project mode the whole band is drawn from the xmmc cell. The
                        // header row's other cells get Handled without drawing, so the band covers
                        // them.
                        if (e.ColumnIndex == 3)
                        {
                            Rectangle r = e.CellBounds;
                            r.X = 1;
                            // Column 3 is xmmc here; the band spans from x = 1 across all five
                            // column widths, and the name is centred.
                            r.Width += DataGridView.Columns[0].Width + DataGridView.Columns[1].Width + DataGridView.Columns[2].Width + DataGridView.Columns[4].Width;

                            // Section headers use this orange; the current row uses the selection
                            // colours instead.
                            Color rowBackColor = Color.FromArgb(244, 155, 24);
                            Color rowFontColor = e.CellStyle.ForeColor;

                            if (e.RowIndex == DataGridView.CurrentRow.Index)
                            {
                                rowBackColor = e.CellStyle.SelectionBackColor;
                                rowFontColor = e.CellStyle.SelectionForeColor;
                            }

                            using (Brush gridBrush = new SolidBrush(DataGridView.GridColor), backColorBrush = new SolidBrush(rowBackColor), fontBrush = new SolidBrush(rowFontColor))
                            {
                                e.Graphics.FillRectangle(backColorBrush, r);

                                using (Pen p = new Pen(gridBrush))
                                {
                                    e.Graphics.DrawLine(p, r.Left, r.Top, r.Left, r.Bottom);
                                    e.Graphics.DrawLine(p, r.Right, r.Top, r.Right, r.Bottom);
                                    e.Graphics.DrawLine(p, r.Left, r.Bottom - 1, r.Right, r.Bottom - 1);
                                }

                                // e.Value is the section name here; a string ignores the N3 format
                                // and prints unchanged.
                                string sText = string.Format("{0:N3}", e.Value);
                                Font f = new Font(e.CellStyle.Font, FontStyle.Bold);
                                SizeF sizef = e.Graphics.MeasureString(sText, f);
                                // ColumnIndex is always 3 in this branch, so the text is centred.
                                float x = e.ColumnIndex == 3 ? r.X + (r.Width - sizef.Width) / 2 : r.X + (r.Width - sizef.Width) - 4;
                                float y = r.Y + (r.Height - sizef.Height) / 2;
                                e.Graphics.DrawString(sText, f, fontBrush, x, y, StringFormat.GenericDefault);
                            }
                        }
                    }
                    else
                    {
                        // After qdxh is removed, column 2 is xmmc (the file name) and column 3 is
                        // clyl (the ratio).
                        if (e.ColumnIndex == 2 || e.ColumnIndex == 3)
                        {
                            Rectangle r = e.CellBounds;
                            // Column 2 (the file name) reaches left over columns 0 and 1 and is
                            // centred. Column 3 (the ratio) reaches 1 px left and is right-aligned
                            // 4 px in, formatted N3.
                            int space = e.ColumnIndex == 2 ? DataGridView.Columns[0].Width + DataGridView.Columns[1].Width + 1 : 1;
                            r.X -= space;
                            r.Width += space;

                            // File headers use gold, which sets them apart from the orange section
                            // headers.
                            Color rowBackColor = Color.Gold;
                            Color rowFontColor = e.CellStyle.ForeColor;

                            if (e.RowIndex == DataGridView.CurrentRow.Index)
                            {
                                rowBackColor = e.CellStyle.SelectionBackColor;
                                rowFontColor = e.CellStyle.SelectionForeColor;
                            }

                            using (Brush gridBrush = new SolidBrush(DataGridView.GridColor), backColorBrush = new SolidBrush(rowBackColor), fontBrush = new SolidBrush(rowFontColor))
                            {
                                e.Graphics.FillRectangle(backColorBrush, r);

                                using (Pen p = new Pen(gridBrush))
                                {
                                    e.Graphics.DrawLine(p, r.Left, r.Top, r.Left, r.Bottom - 1);
                                    e.Graphics.DrawLine(p, r.Right - 1, r.Top, r.Right - 1, r.Bottom);
                                    e.Graphics.DrawLine(p, r.Left, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
                                }

                                // For column 3 the decimal ratio is formatted, e.g. 1.2 becomes
                                // "1.200"; the file name in column 2 passes through unchanged.
                                string sText = string.Format("{0:N3}", e.Value);
                                Font f = new Font(e.CellStyle.Font, FontStyle.Bold);
                                SizeF sizef = e.Graphics.MeasureString(sText, f);
                                float x = e.ColumnIndex == 2 ? r.X + (r.Width - sizef.Width) / 2 : r.X + (r.Width - sizef.Width) - 4;
                                float y = r.Y + (r.Height - sizef.Height) / 2;
                                e.Graphics.DrawString(sText, f, fontBrush, x, y, StringFormat.GenericDefault);
                            }
                        }
                    }
                    e.Handled = true;
                }
            }
        }

        private void DataGridView_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (dwgclist == null)
            {
                // RowEnter fires before CurrentRow moves, so the entered row is read through
                // e.RowIndex rather than CurrentRow.
                DataRowView drv = DataGridView.Rows[e.RowIndex].DataBoundItem as DataRowView;
                // Only item rows (zmid > -1) can be located. With several files this never runs,
                // so the button stays disabled.
                btnPositioning.Enabled = ((int)drv["zmid"]) > -1;
            }
        }
        #endregion
    }
}
