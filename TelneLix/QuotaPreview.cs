/*
 * Shows a read-only breakdown of one quota item given to the constructor: its code, name and unit
 * in header labels, a base-price line, and one list row per Hlx entry. The item is stored at
 * construction and read only in the Load handler, so the labels and rows are filled when the form
 * first loads, not when it is created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TelneLix
{
	/// <summary>
	/// Borderless, topmost popup that closes itself when the × label is clicked, when it loses
	/// focus, or when the pointer leaves its client area.
	/// </summary>
	public class QuotaPreview : Form
	{
		private IContainer components;
		internal ListView lvwDetail;
		internal ColumnHeader ColumnHeader1;
		internal ColumnHeader ColumnHeader2;
		internal ColumnHeader ColumnHeader3;
		internal ColumnHeader ColumnHeader4;
		internal ColumnHeader ColumnHeader5;
		internal ColumnHeader ColumnHeader6;
		internal Label lblDejj;
		internal Label lblDedw;
		internal Label lblXmmc;
		internal Label lblDebh;
		/// <summary>
		/// Read in Load and nowhere else; it and its Hlxs collection must be non-null by then, or
		/// Load throws.
		/// </summary>
		private TelneLix.QuotaItem quotaItem;
		private Label lblClose;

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
			ComponentResourceManager manager = new ComponentResourceManager(typeof(QuotaPreview));
			this.lvwDetail = new ListView();
			this.ColumnHeader1 = new ColumnHeader();
			this.ColumnHeader2 = new ColumnHeader();
			this.ColumnHeader3 = new ColumnHeader();
			this.ColumnHeader4 = new ColumnHeader();
			this.ColumnHeader5 = new ColumnHeader();
			this.ColumnHeader6 = new ColumnHeader();
			this.lblDejj = new Label();
			this.lblDedw = new Label();
			this.lblXmmc = new Label();
			this.lblDebh = new Label();
			this.lblClose = new Label();
			base.SuspendLayout();
			this.lvwDetail.BackColor = Color.SteelBlue;
			this.lvwDetail.Columns.AddRange(new ColumnHeader[] { this.ColumnHeader1, this.ColumnHeader2, this.ColumnHeader3, this.ColumnHeader4, this.ColumnHeader5, this.ColumnHeader6 });
			this.lvwDetail.ForeColor = SystemColors.Window;
			this.lvwDetail.FullRowSelect = true;
			this.lvwDetail.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.lvwDetail.LabelWrap = false;
			this.lvwDetail.Location = new Point(0x1b, 0x3e);
			this.lvwDetail.MultiSelect = false;
			this.lvwDetail.Name = "lvwDetail";
			this.lvwDetail.Size = new Size(0x1c9, 0xce);
			this.lvwDetail.TabIndex = 5;
			this.lvwDetail.UseCompatibleStateImageBehavior = false;
			this.lvwDetail.View = View.Details;
			this.ColumnHeader1.Text = "编号";
			this.ColumnHeader1.Width = 0x26;
			this.ColumnHeader2.Text = "名称";
			this.ColumnHeader2.Width = 0xc3;
			this.ColumnHeader3.Text = "单位";
			this.ColumnHeader3.Width = 40;
			this.ColumnHeader4.Text = "单价";
			this.ColumnHeader4.TextAlign = HorizontalAlignment.Right;
			this.ColumnHeader5.Text = "消耗量";
			this.ColumnHeader5.TextAlign = HorizontalAlignment.Right;
			this.ColumnHeader5.Width = 0x3e;
			this.ColumnHeader6.Text = "类别";
			this.ColumnHeader6.Width = 40;
			this.lblDejj.BackColor = Color.SteelBlue;
			this.lblDejj.ForeColor = SystemColors.Window;
			this.lblDejj.Location = new Point(0x25, 0x24);
			this.lblDejj.Name = "lblDejj";
			this.lblDejj.Size = new Size(0x1bf, 12);
			this.lblDejj.TabIndex = 9;
			this.lblDejj.Text = "基价：";
			this.lblDedw.BackColor = Color.SteelBlue;
			this.lblDedw.ForeColor = SystemColors.Window;
			this.lblDedw.Location = new Point(0x1b5, 12);
			this.lblDedw.Name = "lblDedw";
			this.lblDedw.Size = new Size(0x29, 12);
			this.lblDedw.TabIndex = 8;
			this.lblDedw.Text = "单位";
			this.lblXmmc.BackColor = Color.SteelBlue;
			this.lblXmmc.ForeColor = SystemColors.Window;
			this.lblXmmc.Location = new Point(0x66, 12);
			this.lblXmmc.Name = "lblXmmc";
			this.lblXmmc.Size = new Size(0x13e, 12);
			this.lblXmmc.TabIndex = 7;
			this.lblXmmc.Text = "项目名称";
			this.lblDebh.BackColor = Color.SteelBlue;
			this.lblDebh.ForeColor = SystemColors.Window;
			this.lblDebh.Location = new Point(0x25, 12);
			this.lblDebh.Name = "lblDebh";
			this.lblDebh.Size = new Size(0x35, 12);
			this.lblDebh.TabIndex = 6;
			this.lblDebh.Text = "12-123";
			this.lblClose.AutoSize = true;
			this.lblClose.BackColor = Color.SteelBlue;
			this.lblClose.Font = new Font("宋体", 9f, FontStyle.Bold, GraphicsUnit.Point, 0x86);
			this.lblClose.ForeColor = SystemColors.ButtonFace;
			this.lblClose.Location = new Point(0x1da, 5);
			this.lblClose.Name = "lblClose";
			this.lblClose.Size = new Size(0x12, 12);
			this.lblClose.TabIndex = 10;
			this.lblClose.Text = "×";
			this.lblClose.Click += new EventHandler(this.lblClose_Click);
			base.AutoScaleDimensions = new SizeF(6f, 12f);
			base.AutoScaleMode = AutoScaleMode.Font;
			this.BackgroundImage = (Image)manager.GetObject("$this.BackgroundImage");
			base.ClientSize = new Size(0x1f2, 0x11a);
			base.ControlBox = false;
			base.Controls.Add(this.lblClose);
			base.Controls.Add(this.lblDejj);
			base.Controls.Add(this.lblDedw);
			base.Controls.Add(this.lblXmmc);
			base.Controls.Add(this.lblDebh);
			base.Controls.Add(this.lvwDetail);
			base.FormBorderStyle = FormBorderStyle.None;
			base.Name = "QuotaPreview";
			base.Opacity = 0.98;
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.Manual;
			base.TopMost = true;
			base.TransparencyKey = Color.Fuchsia;
			base.Deactivate += new EventHandler(this.QuotaPreview_Deactivate);
			base.Load += new EventHandler(this.QuotaPreview_Load);
			base.MouseLeave += new EventHandler(this.QuotaPreview_MouseLeave);
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		public QuotaPreview(TelneLix.QuotaItem quotaItem)
		{
			this.InitializeComponent();
			this.quotaItem = quotaItem;
		}

		private void lblClose_Click(object sender, EventArgs e)
		{
			base.Close();
		}

		private void QuotaPreview_Deactivate(object sender, EventArgs e)
		{
			base.Close();
		}

		private void QuotaPreview_Load(object sender, EventArgs e)
		{
			string[] clbzNames = new string[] { "人工", "机械", "材料", "半成品", "未计价", "设备", "综合费用" };
			this.lblDebh.Text = this.quotaItem.Debh;
			this.lblXmmc.Text = this.quotaItem.Xmmc;
			this.lblDedw.Text = this.quotaItem.Dedw;
			// Base price is the sum of four parts. For example, 10 + 20 + 5 + 0 gives 35.00.
			decimal dejj = ((this.quotaItem.Derg + this.quotaItem.Decl) + this.quotaItem.Dejx) + this.quotaItem.Zhfy;
			// With no Zhfy part, the breakdown lists only the three remaining terms.
			if (this.quotaItem.Zhfy == 0M)
			{
				this.lblDejj.Text = string.Format("基价：{0:F2}元({1:F2} + {2:F2} + {3:F2})", new object[] { dejj, this.quotaItem.Derg, this.quotaItem.Decl, this.quotaItem.Dejx });
			}
			else
			{
				this.lblDejj.Text = string.Format("基价：{0:F2}元({1:F2} + {2:F2} + {3:F2} + {4:F2})", new object[] { dejj, this.quotaItem.Derg, this.quotaItem.Decl, this.quotaItem.Dejx, this.quotaItem.Zhfy });
			}
			foreach (TelneLix.Hlx hlx in this.quotaItem.Hlxs)
			{
				// Each row adds five subitems after the code, matching the six columns, in both
				// the Wjrx and the other branch below.
				ListViewItem item = this.lvwDetail.Items.Add(hlx.Clbh);
				item.SubItems.Add(hlx.Clmc);
				item.SubItems.Add(hlx.Cldw);
				// Iswz rows show "*****" when Clbz is 1 and "?  " otherwise, instead of a price; a
				// zero price shows "-  ", and any other price two decimals, so 12.5 shows 12.50.
				if (hlx.Iswz)
				{
					item.SubItems.Add((hlx.Clbz == 1) ? "*****" : "?  ");
				}
				else if (hlx.Cljg == 0M)
				{
					item.SubItems.Add("-  ");
				}
				else
				{
					item.SubItems.Add(string.Format("{0:F2}", hlx.Cljg));
				}
				// Wjrx rows show the quantity in parentheses at three decimals whatever Xjws is,
				// and a fixed category text, so their Clbz never indexes clbzNames.
				if (hlx.Wjrx)
				{
					item.SubItems.Add(string.Format("({0:F3})", hlx.Clyl));
					item.SubItems.Add("未计价");
				}
				else
				{
					// Xjws of 4 shows quantities to four decimals; any other value shows three.
					if (this.quotaItem.Xjws == 4)
					{
						item.SubItems.Add(string.Format("{0:F4}", hlx.Clyl));
					}
					else
					{
						item.SubItems.Add(string.Format("{0:F3}", hlx.Clyl));
					}
					// Clbz is a 1-based index into clbzNames, so values outside 1–7 throw.
					item.SubItems.Add(clbzNames[hlx.Clbz - 1]);
				}
			}
		}

		private void QuotaPreview_MouseLeave(object sender, EventArgs e)
		{
			// MouseLeave also fires when the pointer moves onto a child control, so the popup
			// closes only once the pointer is outside the whole form.
			Point pt = base.PointToClient(MousePosition);
			// ClientRectangle starts at (0,0), the same origin PointToClient uses, so a pointer at
			// client point (-1, 10) counts as outside and closes the form.
			if (!base.ClientRectangle.Contains(pt))
			{
				base.Close();
			}
		}
	}
}
