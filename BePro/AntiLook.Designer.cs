namespace BePro
{
    partial class AntiLook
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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.DataGridView = new System.Windows.Forms.DataGridView();
            this.xhao = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.debh = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.xmmc = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clyl = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lblName = new System.Windows.Forms.Label();
            this.lblValue = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnPositioning = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // DataGridView
            // 
            this.DataGridView.AllowUserToAddRows = false;
            this.DataGridView.AllowUserToDeleteRows = false;
            this.DataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.xhao,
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
            this.DataGridView.Size = new System.Drawing.Size(545, 249);
            this.DataGridView.TabIndex = 0;
            // 
            // xhao
            // 
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.xhao.DefaultCellStyle = dataGridViewCellStyle1;
            this.xhao.HeaderText = "序号";
            this.xhao.Name = "xhao";
            this.xhao.ReadOnly = true;
            this.xhao.Width = 50;
            // 
            // debh
            // 
            this.debh.HeaderText = "定额编号";
            this.debh.Name = "debh";
            this.debh.ReadOnly = true;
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
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle2.Format = "N3";
            dataGridViewCellStyle2.NullValue = null;
            this.clyl.DefaultCellStyle = dataGridViewCellStyle2;
            this.clyl.HeaderText = "用量";
            this.clyl.Name = "clyl";
            this.clyl.ReadOnly = true;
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
            this.label2.Location = new System.Drawing.Point(414, 9);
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
            this.lblValue.Location = new System.Drawing.Point(455, 9);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new System.Drawing.Size(101, 12);
            this.lblValue.TabIndex = 4;
            this.lblValue.Text = "1234m3";
            this.lblValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(490, 290);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(67, 29);
            this.btnClose.TabIndex = 5;
            this.btnClose.Text = "关闭";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnPositioning
            // 
            this.btnPositioning.Location = new System.Drawing.Point(362, 290);
            this.btnPositioning.Name = "btnPositioning";
            this.btnPositioning.Size = new System.Drawing.Size(122, 29);
            this.btnPositioning.TabIndex = 6;
            this.btnPositioning.Text = "至工程量表中定位";
            this.btnPositioning.UseVisualStyleBackColor = true;
            this.btnPositioning.Click += new System.EventHandler(this.btnPositioning_Click);
            // 
            // AntiLook
            // 
            this.AcceptButton = this.btnPositioning;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(569, 323);
            this.Controls.Add(this.btnPositioning);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.lblValue);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.DataGridView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AntiLook";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "工料机分析反查";
            this.Load += new System.EventHandler(this.AntiLook_Load);
            this.Shown += new System.EventHandler(this.AntiLook_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.DataGridView DataGridView;
        private System.Data.DataRow combine_other = null;
        private System.Data.DataTable tableSeparateQuota;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblValue;
        private System.Windows.Forms.Button btnClose;
        private System.Data.DataTable table;
        private System.Windows.Forms.DataGridViewTextBoxColumn xhao;
        private System.Windows.Forms.DataGridViewTextBoxColumn debh;
        private System.Windows.Forms.DataGridViewTextBoxColumn xmmc;
        private System.Windows.Forms.DataGridViewTextBoxColumn clyl;
        public int Positioning_zmxh = 0;
        public string Positioning_dtid = "";
        private System.Windows.Forms.Button btnPositioning;
    }
}
