/*
 * A dialog that lists several complexdebh entries with their names and records which one the user
 * picks in selectedcomplex. Loading fills the list and preselects the first entry, selection
 * changes update the choice, and the button only closes the form, so the caller reads
 * selectedcomplex afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using TelneLix;

namespace BelteVia
{
	class AutoSetQuotaSelect : Form
	{
		List<complexdebh> complexs;
		public complexdebh selectedcomplex;

		#region TypeFormDesigner

		private IContainer components;
		private Label label1;
		private Button btnSelect;
		private ListView lvwQuota;
		private ColumnHeader colDebh;
		private ColumnHeader colXmmc;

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
			this.label1 = new Label();
			this.btnSelect = new Button();
			this.lvwQuota = new ListView();
			this.colDebh = new ColumnHeader();
			this.colXmmc = new ColumnHeader();
			this.SuspendLayout();
			this.label1.AutoSize = true;
			this.label1.Location = new Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new Size(233, 12);
			this.label1.TabIndex = 1;
			this.label1.Text = "有多个定额项目可用于自动套项，请选择：";
			this.btnSelect.Location = new Point(384, 158);
			this.btnSelect.Name = "btnSelect";
			this.btnSelect.Size = new Size(84, 28);
			this.btnSelect.TabIndex = 2;
			this.btnSelect.Text = "确定";
			this.btnSelect.UseVisualStyleBackColor = true;
			this.btnSelect.Click += new EventHandler(this.btnSelect_Click);
			this.lvwQuota.Columns.AddRange(new ColumnHeader[] { this.colDebh, this.colXmmc });
			this.lvwQuota.FullRowSelect = true;
			this.lvwQuota.Location = new Point(11, 31);
			this.lvwQuota.Name = "lvwQuota";
			this.lvwQuota.Size = new Size(457, 121);
			this.lvwQuota.TabIndex = 3;
			this.lvwQuota.UseCompatibleStateImageBehavior = false;
			this.lvwQuota.View = View.Details;
			this.lvwQuota.SelectedIndexChanged += new EventHandler(this.lvwQuota_SelectedIndexChanged);
			this.colDebh.Text = "编号";
			this.colDebh.Width = 70;
			this.colXmmc.Text = "项目名称";
			this.colXmmc.Width = 360;
			this.AutoScaleDimensions = new SizeF(6f, 12f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(480, 194);
			this.Controls.Add(this.lvwQuota);
			this.Controls.Add(this.btnSelect);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AutoSetQuotaSelect";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "自动套项选择";
			this.Load += new EventHandler(this.LeDoc_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

#endregion

		public AutoSetQuotaSelect(List<complexdebh> complexs)
		{
			InitializeComponent();
			this.complexs = complexs;
		}

		private void LeDoc_Load(object sender, EventArgs e)
		{           
			// Needs at least one entry, since complexs[0] is read before the loop.
			Quota quota = QuotaLib.CreateQuota(complexs[0].dedh);

			foreach (complexdebh complex in complexs)
			{
				// A Quota is rebuilt only when dedh differs from the previous entry's, so
				// consecutive entries sharing a dedh reuse one lookup.
				if (quota.Dedh != complex.dedh)
					quota = QuotaLib.CreateQuota(complex.dedh);

				string xmmc = quota.GetXmmc(complex.debh);
				lvwQuota.Items.Add(new ListViewItem(new string[] { complex.debh, xmmc }));
			}
			quota.Dispose();


			selectedcomplex = complexs[0];
			lvwQuota.Items[0].Selected = true;
			lvwQuota.Select();
		}

		private void lvwQuota_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (lvwQuota.SelectedItems.Count > 0)
			{
				// Row indexes match complexs indexes because rows were added in list order.
				selectedcomplex = complexs[lvwQuota.SelectedItems[0].Index];
			}
		}

		private void btnSelect_Click(object sender, EventArgs e)
		{
			this.Close();
		}
	}
}
