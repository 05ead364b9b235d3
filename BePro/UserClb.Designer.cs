namespace BePro
{
	partial class UserClb
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserClb));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbToDoc = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbAppend = new System.Windows.Forms.ToolStripButton();
            this.tsbDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.tsbFindString = new System.Windows.Forms.ToolStripTextBox();
            this.tsbFindNext = new System.Windows.Forms.ToolStripButton();
            this.tsbFindLast = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.tsbPriceType = new System.Windows.Forms.ToolStripComboBox();
            this.dgvUserClb = new System.Windows.Forms.DataGridView();
            this.clbh = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmc = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cldw = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cljg = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.OK_Button = new System.Windows.Forms.Button();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvUserClb)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbToDoc,
            this.toolStripSeparator1,
            this.tsbAppend,
            this.tsbDelete,
            this.toolStripSeparator2,
            this.toolStripLabel1,
            this.tsbFindString,
            this.tsbFindNext,
            this.tsbFindLast,
            this.toolStripSeparator3,
            this.toolStripLabel2,
            this.tsbPriceType});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new System.Windows.Forms.Padding(10, 5, 1, 0);
            this.toolStrip1.Size = new System.Drawing.Size(690, 30);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbToDoc
            // 
            this.tsbToDoc.Image = ((System.Drawing.Image)(resources.GetObject("tsbToDoc.Image")));
            this.tsbToDoc.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbToDoc.Name = "tsbToDoc";
            this.tsbToDoc.Size = new System.Drawing.Size(88, 22);
            this.tsbToDoc.Text = "加入至文档";
            this.tsbToDoc.Click += new System.EventHandler(this.tsbToDoc_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbAppend
            // 
            this.tsbAppend.BackColor = System.Drawing.SystemColors.Control;
            this.tsbAppend.Image = ((System.Drawing.Image)(resources.GetObject("tsbAppend.Image")));
            this.tsbAppend.ImageTransparentColor = System.Drawing.Color.White;
            this.tsbAppend.Name = "tsbAppend";
            this.tsbAppend.Size = new System.Drawing.Size(64, 22);
            this.tsbAppend.Text = "添加行";
            this.tsbAppend.Click += new System.EventHandler(this.tsbAppend_Click);
            // 
            // tsbDelete
            // 
            this.tsbDelete.Image = ((System.Drawing.Image)(resources.GetObject("tsbDelete.Image")));
            this.tsbDelete.ImageTransparentColor = System.Drawing.Color.White;
            this.tsbDelete.Name = "tsbDelete";
            this.tsbDelete.Size = new System.Drawing.Size(64, 22);
            this.tsbDelete.Text = "删除行";
            this.tsbDelete.Click += new System.EventHandler(this.tsbDelete_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(44, 22);
            this.toolStripLabel1.Text = "查找：";
            // 
            // tsbFindString
            // 
            this.tsbFindString.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tsbFindString.Name = "tsbFindString";
            this.tsbFindString.Size = new System.Drawing.Size(100, 25);
            // 
            // tsbFindNext
            // 
            this.tsbFindNext.Image = ((System.Drawing.Image)(resources.GetObject("tsbFindNext.Image")));
            this.tsbFindNext.ImageTransparentColor = System.Drawing.Color.White;
            this.tsbFindNext.Name = "tsbFindNext";
            this.tsbFindNext.Size = new System.Drawing.Size(64, 22);
            this.tsbFindNext.Text = "下一个";
            this.tsbFindNext.Click += new System.EventHandler(this.tsbFindNext_Click);
            // 
            // tsbFindLast
            // 
            this.tsbFindLast.Image = ((System.Drawing.Image)(resources.GetObject("tsbFindLast.Image")));
            this.tsbFindLast.ImageTransparentColor = System.Drawing.Color.White;
            this.tsbFindLast.Name = "tsbFindLast";
            this.tsbFindLast.Size = new System.Drawing.Size(64, 22);
            this.tsbFindLast.Text = "上一个";
            this.tsbFindLast.Click += new System.EventHandler(this.tsbFindLast_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(68, 22);
            this.toolStripLabel2.Text = "价格类型：";
            // 
            // tsbPriceType
            // 
            this.tsbPriceType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tsbPriceType.Items.AddRange(new object[] {
            "含   税",
            "不含税"});
            this.tsbPriceType.Name = "tsbPriceType";
            this.tsbPriceType.Size = new System.Drawing.Size(75, 25);
            this.tsbPriceType.SelectedIndexChanged += new System.EventHandler(this.tsbPriceType_SelectedIndexChanged);
            // 
            // dgvUserClb
            // 
            this.dgvUserClb.AllowUserToOrderColumns = true;
            this.dgvUserClb.AllowUserToResizeColumns = false;
            this.dgvUserClb.AllowUserToResizeRows = false;
            this.dgvUserClb.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Sunken;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            this.dgvUserClb.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvUserClb.ColumnHeadersHeight = 24;
            this.dgvUserClb.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.clbh,
            this.clmc,
            this.cldw,
            this.cljg});
            this.dgvUserClb.Location = new System.Drawing.Point(8, 37);
            this.dgvUserClb.MultiSelect = false;
            this.dgvUserClb.Name = "dgvUserClb";
            this.dgvUserClb.RowHeadersWidth = 25;
            this.dgvUserClb.RowTemplate.Height = 19;
            this.dgvUserClb.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dgvUserClb.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvUserClb.ShowCellToolTips = false;
            this.dgvUserClb.Size = new System.Drawing.Size(674, 311);
            this.dgvUserClb.TabIndex = 1;
            this.dgvUserClb.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.dgvUserClb_CellBeginEdit);
            this.dgvUserClb.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvUserClb_CellEndEdit);
            this.dgvUserClb.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dgvUserClb_EditingControlShowing);
            this.dgvUserClb.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvUserClb_CellValueChanged);
            this.dgvUserClb.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.dgvUserClb_CellValueNeeded);
            // 
            // clbh
            // 
            this.clbh.HeaderText = "编号";
            this.clbh.Name = "clbh";
            this.clbh.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.clbh.Width = 65;
            // 
            // clmc
            // 
            this.clmc.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.clmc.HeaderText = "材料名称";
            this.clmc.Name = "clmc";
            this.clmc.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // cldw
            // 
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.cldw.DefaultCellStyle = dataGridViewCellStyle2;
            this.cldw.HeaderText = "单位";
            this.cldw.Name = "cldw";
            this.cldw.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.cldw.Width = 60;
            // 
            // cljg
            // 
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle3.Format = "N2";
            this.cljg.DefaultCellStyle = dataGridViewCellStyle3;
            this.cljg.HeaderText = "单价";
            this.cljg.Name = "cljg";
            this.cljg.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.cljg.Width = 80;
            // 
            // OK_Button
            // 
            this.OK_Button.Location = new System.Drawing.Point(579, 361);
            this.OK_Button.Name = "OK_Button";
            this.OK_Button.Size = new System.Drawing.Size(78, 26);
            this.OK_Button.TabIndex = 2;
            this.OK_Button.Text = "关闭";
            this.OK_Button.UseVisualStyleBackColor = true;
            this.OK_Button.Click += new System.EventHandler(this.OK_Button_Click);
            // 
            // UserClb
            // 
            this.AcceptButton = this.OK_Button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(690, 396);
            this.Controls.Add(this.OK_Button);
            this.Controls.Add(this.dgvUserClb);
            this.Controls.Add(this.toolStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserClb";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "用户材料";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.UserClb_FormClosed);
            this.Load += new System.EventHandler(this.UserClb_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvUserClb)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton tsbAppend;
		private System.Windows.Forms.ToolStripButton tsbDelete;
		private System.Data.DataTable tableUserCl;
		private System.Windows.Forms.ToolStripButton tsbToDoc;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripLabel toolStripLabel1;
		private System.Windows.Forms.ToolStripTextBox tsbFindString;
		private System.Windows.Forms.ToolStripButton tsbFindNext;
		private System.Windows.Forms.ToolStripButton tsbFindLast;
		private System.Windows.Forms.DataGridView dgvUserClb;
        private System.Windows.Forms.Button OK_Button;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripComboBox tsbPriceType;
        private System.Windows.Forms.DataGridViewTextBoxColumn clbh;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmc;
        private System.Windows.Forms.DataGridViewTextBoxColumn cldw;
        private System.Windows.Forms.DataGridViewTextBoxColumn cljg;

	}
}
