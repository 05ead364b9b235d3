/*
 * Keeps the open estimate document (foBeDoc) in step with this form's controls, and lets the user
 * browse a quota library and put its entries into the quota grid. Header fields write straight
 * into matching foBeDoc fields as they change. The quota catalogue tree fills lvwQuotaItem, and a
 * double-click there writes a quota or material into the row under grdSepQut's active cell. Grid
 * row N maps to SeparateQuotaTable.DefaultView row N-1, and row 0 has no data row. The toolbar
 * shows the selected quota row's coefficients and detaches its own change handlers while loading,
 * so loading does not write back.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Data;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using FlexCell;
using TelneLix;
using Microsoft.Win32;
										 

namespace BePro {
	/// <summary>
	/// 工程当头信息、工料机合并、人材机汇总等结果数据录入界面
	/// </summary>
	internal partial class BeDocForm : Form, IMessageFilter {

		#region 工程目录
		//新建目录（工程）
		private void Manager_NodeUp() {
			// EngineeringUp moves the selected project node, and nothing else happens here when it
			// returns null.
			EngineeringNode node = (EngineeringNode)tvwManage.SelectedNode;
			EngineeringNode up = foManager.EngineeringUp(node);

			if (up != null) {
				// foLoadingNode is re-pointed to the tree node carrying the same Gcid. The search
				// covers top-level nodes and the children of Dxgc nodes, so later renames act on a
				// node found in the current tree.
				foreach (EngineeringNode n in foEngineeringRoot.Nodes) {
					if (n.Gcid == foLoadingNode.Gcid) {
						foLoadingNode = n;
						break;
					}

					if (n.Type == EngineeringType.Dxgc) {
						foreach (EngineeringNode engineeringNode in n.Nodes) {
							if (engineeringNode.Gcid == foLoadingNode.Gcid) {
								foLoadingNode = engineeringNode;
								break;
							}
						}
					}
				}

				// The moved node becomes the selection and its image is refreshed.
				tvwManage.SelectedNode = up;
				SetEngineeringImag(up);
			}
		}

		//新建工程
		private void Manager_NodeDn() {
			// Mirrors Manager_NodeUp with EngineeringDn, including the same re-pointing of
			// foLoadingNode by Gcid.
			EngineeringNode node = (EngineeringNode)tvwManage.SelectedNode;
			EngineeringNode dn = foManager.EngineeringDn(node);

			if (dn != null) {
				foreach (EngineeringNode n in foEngineeringRoot.Nodes) {
					if (n.Gcid == foLoadingNode.Gcid) {
						foLoadingNode = n;
						break;
					}

					if (n.Type == EngineeringType.Dxgc) {
						foreach (EngineeringNode engineeringNode in n.Nodes) {
							if (engineeringNode.Gcid == foLoadingNode.Gcid) {
								foLoadingNode = engineeringNode;
								break;
							}
						}
					}
				}

				tvwManage.SelectedNode = dn;
				SetEngineeringImag(dn);
			}
		}

		//清空TAG内容
		private void ClearTreeNodeTag(TreeNode node) {
			// Works depth-first, so the node and every descendant end with a null Tag.
			node.Tag = null;

			foreach (TreeNode n in node.Nodes) {
				ClearTreeNodeTag(n);
			}
		}
        #endregion

        #region 业务逻辑
        //工程名称
        private void txtGcmc_TextChanged(object sender, EventArgs e) {
			// Besides storing the name, a loaded project node is renamed through the manager and
			// in the tree, and the form caption is rebuilt.
			foBeDoc.Gcmc = txtGcmc.Text;

			if (foLoadingNode != null) {
				foManager.RenameGcmc(foLoadingNode, txtGcmc.Text);
				foLoadingNode.Text = txtGcmc.Text;
				SetThisFormText();
			}
		}

		//标段编号
		private void txtGcbh_TextChanged(object sender, EventArgs e) {
			foBeDoc.Bdbh = txtBdbh.Text;
		}

		//定额标准
		private void cmbDedh_SelectedIndexChanged(object sender, EventArgs e) {
			// The selected standard code is the key into QuotaInfoDictionary.
			foBeDoc.Dedh = (string)cmbDedh.SelectedValue;

			QuotaInfo quotaInfo = QuotaLib.QuotaInfoDictionary[foBeDoc.Dedh];
			// Delb values 1 to 5 map to profession index 0 to 4. For example, Delb 3 selects index
			// 2, which fires cmbZybh_SelectedIndexChanged and stores Zybh 2. Any other Delb leaves
			// the profession unchanged.
			if (quotaInfo.Delb > 0 && quotaInfo.Delb < 6) {
				cmbZybh.SelectedIndex = Convert.ToByte(quotaInfo.Delb - 1);
			}

			// For unit-project documents the quota browser follows the standard, which rebuilds
			// the catalogue through cmbQuota_SelectedIndexChanged.
			if (foBeDoc.Dwgc) {
				cmbQuota.SelectedValue = foBeDoc.Dedh;
			}

			// The combined-fee option can only be ticked for 2017 and 2024 standards.
			chkZhfy.Enabled = quotaInfo.Year == 2017 || quotaInfo.Year == 2024;

            //切换成本模块
            if (foBeDoc.Dwgc) {
                // A year of 2011 is matched against "2012" and every other year against itself.
                // Each cost-module branch whose text contains that year is expanded, and the rest
                // are collapsed.
                string yearString = quotaInfo.Year == 2011 ? "2012" : quotaInfo.Year.ToString();
                TreeNode costModuleRoot = tvwCostModule.Nodes[0];
                foreach (TreeNode node in costModuleRoot.Nodes) {
                    if (node.Text.Contains(yearString)) {
                        node.ExpandAll();
                    }
                    else {
                        node.Collapse();
                    }
                }
            }
        }

		//施工取费
		private void cmbWjlb_SelectedIndexChanged(object sender, EventArgs e) {
			foBeDoc.Wjlb = (string)cmbWjlb.SelectedItem;
		}

		//专业编号
		private void cmbZybh_SelectedIndexChanged(object sender, EventArgs e) {
			foBeDoc.Zybh = (byte)cmbZybh.SelectedIndex;
		}

		//责任单位
		private void chkZrdw_CheckedChanged(object sender, EventArgs e) {
			foBeDoc.Zrdw = chkZrdw.Checked;
		}

		//综合费用
		private void chkZhfy_CheckedChanged(object sender, EventArgs e) {
			// The checked state is not passed on; ZhfyInside runs on every toggle.
			foBeDoc.ZhfyInside();
		}

		//工程性质
		private void rdbIsss_CheckedChanged(object sender, EventArgs e) {
			foBeDoc.Isss = rdbIsss.Checked;
		}

		//工程性质
		private void rdbIstd_CheckedChanged(object sender, EventArgs e) {
			foBeDoc.Istd = rdbIstd.Checked;
		}

        private void cmbZbmc_TextChanged(object sender, EventArgs e) {
			foBeDoc.Zbmc = cmbZbmc.Text;
		}

		//建筑面积
		private void txtJzmj_TextChanged(object sender, EventArgs e) {
			try {
				// Text that does not convert, including an empty box, is replaced by the stored
				// value with two decimals. For example, clearing the box with Jzmj 0 shows "0.00".
				// That assignment refires this handler, which then converts. The two amount boxes
				// below follow the same pattern.
				foBeDoc.Jzmj = Convert.ToDecimal(txtJzmj.Text);
			}
			catch (Exception) {
				txtJzmj.Text = string.Format("{0:F2}", foBeDoc.Jzmj);
			}
		}

		//面积单位
		private void cmbZbdw_TextChanged(object sender, EventArgs e) {
			foBeDoc.Zbdw = cmbZbdw.Text;
		}

        //金额精度
        private void nudHlws_ValueChanged(object sender, EventArgs e) {
			// The amount precision also sets the decimal length of grid column 5, and the refresh
			// redraws values at the new precision.
			foBeDoc.Hlws = (byte)nudHlws.Value;
			grdSepQut.Column(5).DecimalLength = foBeDoc.Hlws;
			grdSepQut.Refresh();
		}

		//建设单位
		private void txtJsdw_TextChanged(object sender, EventArgs e) {
			foBeDoc.Jsdw = txtJsdw.Text;
		}

		//施工企业
		private void txtSgqy_TextChanged(object sender, EventArgs e) {
			foBeDoc.Sgqy = txtSgqy.Text;
		}

		//编制单位
		private void txtBzdw_TextChanged(object sender, EventArgs e) {
			foBeDoc.Bzdw = txtBzdw.Text;
		}

		//审核单位 
		private void txtShdw_TextChanged(object sender, EventArgs e) {
			foBeDoc.Shdw = txtShdw.Text;
		}

		//审核金额
		private void txtShje_TextChanged(object sender, EventArgs e) {
			try {
				foBeDoc.Shje = Convert.ToDecimal(txtShje.Text);
			}
			catch (Exception) {
				txtShje.Text = string.Format("{0:F2}", foBeDoc.Shje);
			}
		}

		//审定单位
		private void txtSddw_TextChanged(object sender, EventArgs e) {
			foBeDoc.Sddw = txtSddw.Text;
		}

		//审定金额
		private void txtSdje_TextChanged(object sender, EventArgs e) {
			try {
				foBeDoc.Sdje = Convert.ToDecimal(txtSdje.Text);
			}
			catch (Exception) {
				txtSdje.Text = string.Format("{0:F2}", foBeDoc.Sdje);
			}
		}

		//工程性质
		private void txtGcxz_TextChanged(object sender, EventArgs e) {
			foBeDoc.Gcxz = txtGcxz.Text;
		}

		//资金来源
		private void txtZjly_TextChanged(object sender, EventArgs e) {
			foBeDoc.Zjly = txtZjly.Text;
		}

		//工料取费
		private void txtGlms_TextChanged(object sender, EventArgs e) {
			foBeDoc.Glms = txtGlms.Text;
		}

		//备注
		private void txtBeiz_TextChanged(object sender, EventArgs e) {
			foBeDoc.Beiz = txtBeiz.Text;
		}

		//备注编辑
		private void btnEditBeiz_Click(object sender, EventArgs e) {
			// The dialog receives the remarks box itself and is disposed when it closes.
			using (var editBeiz = new EditBeiz(txtBeiz)) {
				editBeiz.ShowDialog();
			}
		}

		//基价
		private void infA_TextChanged(object sender, EventArgs e) {
			((MainForm)MdiParent).slbDecimalValue.Text = infA.Text.Replace("元", string.Empty);
		}
        #endregion

        #region 报价书
        private void lblBiddingExFd_Click(object sender, EventArgs e) {
            // The label text flips between the hide and expand prompts to match the panel's new
            // visibility.
            tlpBiddingInfo.Visible = !tlpBiddingInfo.Visible;;
            lblBiddingExFd.Text = tlpBiddingInfo.Visible ? "点击隐藏" : "点击展开";
        }

        private void txtOtherTitle_TextChanged(object sender, EventArgs e) {
			foBeDoc.Qtbt = txtOtherTitle.Text;
		}

		private void chkNameTitle_CheckedChanged(object sender, EventArgs e) {
			// This handler and the two print flags below redraw the selected report with its
			// parameters set again, so the change shows at once. The title text and the B5 flag
			// are only stored.
			foBeDoc.Iszd = chkNameTitle.Checked;
            ShowReport(tvwReport.SelectedNode as ReportNode, setParameter: true);
        }

		private void txtNameTitle_TextChanged(object sender, EventArgs e) {
			foBeDoc.Zdbt = txtNameTitle.Text;
		}

		private void chkPrintDate_CheckedChanged(object sender, EventArgs e) {
			foBeDoc.Dyrq = chkPrintDate.Checked;
            ShowReport(tvwReport.SelectedNode as ReportNode, setParameter: true);
        }

		private void chkPrintSoft_CheckedChanged(object sender, EventArgs e) {
			foBeDoc.Dyrj = chkPrintSoft.Checked;
            ShowReport(tvwReport.SelectedNode as ReportNode, setParameter: true);
        }

		private void chkPrintByB5_CheckedChanged(object sender, EventArgs e) {
			foBeDoc.Dyb5 = chkPrintByB5.Checked;
		}
        #endregion

        #region 单位工程-选定取费、标准定额
		private void EnterSendTab(object sender, KeyPressEventArgs e) {
			// Enter is turned into Tab so focus advances. Marking it handled stops the Enter
			// character from being processed further.
			if (e.KeyChar == '\r') {
				SendKeys.Send("{Tab}");
				e.Handled = true;
			}
		}
		
		//在选定取费录入界面改成此定额表
		private void cmbQuota_SelectedIndexChanged(object sender, EventArgs e) {
			// The "as" cast yields null for a non-string value, and then the catalogue is left as
			// it is.
			string dedh = cmbQuota.SelectedValue as string;
			if (dedh != null) {
				ShowQuotaCatalogue(dedh);
			}
		}

		private void ShowQuotaCatalogue(string dedh) {
			// The library's catalogue children are moved into the tree. The list is emptied so no
			// items from the previous standard remain.
			using (Quota quota = QuotaLib.CreateQuota(dedh)) {
				if (quota != null) {
					QuotaCatalogueNode quotaCatalogueNode = quota.QuotaCatalogue(false);

					tvwQuotaCatalogue.Nodes.Clear();
					foreach (TreeNode node in quotaCatalogueNode.Nodes) {
						tvwQuotaCatalogue.Nodes.Add(node);
					}

					lvwQuotaItem.Groups.Clear();
					lvwQuotaItem.Items.Clear();
				}
			}
		}

        //扩展tvwQuotaCatalogue节点
        private void tvwQuotaCatalogue_AfterExpand(object sender, TreeViewEventArgs e) {
			// Children of the expanded node that have no nodes and are not marked Have go through
			// AddCatalogueNode, so the catalogue is filled in as the user expands it.
			QuotaCatalogueNode currentNode = (QuotaCatalogueNode)e.Node;

            using (Quota quota = QuotaLib.CreateQuota(currentNode.Dedh)) {
                foreach (QuotaCatalogueNode node in currentNode.Nodes) {
                    if (node.Nodes.Count == 0 && !node.Have) {
                        quota.AddCatalogueNode(node);
                    }
                }
            }
        }

		private void tvwQuotaCatalogue_AfterSelect(object sender, TreeViewEventArgs e) {
			QuotaCatalogueNode quotaCatalogueNode = (QuotaCatalogueNode)e.Node;
			// Glj nodes list material prices and every other node type lists quotas. Selecting the
			// first item triggers ItemSelectionChanged, which shows its note.
			if (quotaCatalogueNode.Type == QuotaCatalogueNodeType.Glj) {
				ShowGljList(quotaCatalogueNode);
			}
			else {
				ShowQuotaList(quotaCatalogueNode);
			}

			if (lvwQuotaItem.Items.Count > 0) {
				lvwQuotaItem.Items[0].Selected = true;
			}
		}

		private void tvwQuotaCatalogue_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e) {
			// A right-click first selects the node and then extracts its explanation to the temp
			// folder. An empty file name means there is nothing to show. The file is deleted once
			// the preview closes.
			if (e.Button == MouseButtons.Right) {
				tvwQuotaCatalogue.SelectedNode = e.Node;
				QuotaCatalogueNode quotaCatalogueNode = e.Node as QuotaCatalogueNode;
				using (Quota quota = QuotaLib.CreateQuota(quotaCatalogueNode.Dedh)) {
					var fileName = quota.ExtractExplain(quotaCatalogueNode.Mlid, Global.TempDirection);
					if (!fileName.Equals(string.Empty)) {
						using (var preview = new ExplainPreview(fileName)) {
							preview.Left = Control.MousePosition.X;
							preview.Top = Control.MousePosition.Y - 40;
							preview.ShowDialog();
						}
						if (File.Exists(fileName)) {
							File.Delete(fileName);
						}
					}
				}
			}
		}

		//定额列表
		private void ShowQuotaList(QuotaCatalogueNode catalogueNode) {
			// Columns 0, 2 and 3 get fixed widths, and column 3's header is set because
			// ShowGljList reuses it as "单价".
			lvwQuotaItem.Groups.Clear();
			lvwQuotaItem.Items.Clear();

			lvwQuotaItem.Columns[0].Width = 45;
			lvwQuotaItem.Columns[2].Width = 43;
			lvwQuotaItem.Columns[3].Width = 60;
			lvwQuotaItem.Columns[3].Text = "基价";

			List<BasicQuotaItem> basicQuotaItemList;
			QuotaViewItemType type;
			// User-quota nodes read every item from the user quota file for the code. Other nodes
			// read the library items under this catalogue node.
			if (catalogueNode.Type == QuotaCatalogueNodeType.UserQuota) {
				type = QuotaViewItemType.UserQuota;
				using (var userQuota = new UserQuota(Global.UserQuotaFile(catalogueNode.Dedh))) {
					basicQuotaItemList = userQuota.BasicQuotaItemList();
				}
			} else {
				type = QuotaViewItemType.Quota;
				using (Quota quota = QuotaLib.CreateQuota(catalogueNode.Dedh)) {
					basicQuotaItemList = quota.BasicQuotaItemList(catalogueNode);
				}
			}

			foreach (BasicQuotaItem basicQuotaItem in basicQuotaItemList) {
				var quotaViewItem = new QuotaViewItem(basicQuotaItem.Debh, catalogueNode.Dedh, type);
				quotaViewItem.SubItems.Add(basicQuotaItem.Xmmc);
				quotaViewItem.SubItems.Add(basicQuotaItem.Dedw);
				quotaViewItem.SubItems.Add(basicQuotaItem.Dedj.ToString("f2"));
				// The tooltip is the work content, with the note on a new line only when the note
				// is non-empty.
				quotaViewItem.ToolTipText = basicQuotaItem.Gznr + (basicQuotaItem.Xmzs.Length > 0 ? Environment.NewLine: string.Empty) + basicQuotaItem.Xmzs;
				if (basicQuotaItem.Isys) {
					quotaViewItem.Font = new Font("宋体", 9, FontStyle.Strikeout);
				}
				// Name holds Deid, and Text holds the quota number that the preview and
				// double-click lookups use.
				quotaViewItem.Name = basicQuotaItem.Deid.ToString();
				quotaViewItem.Xmzs = basicQuotaItem.Xmzs;
				lvwQuotaItem.Items.Add(quotaViewItem);
			}
		}

		private void ShowGljList(QuotaCatalogueNode catalogueNode) {
			using (Quota quota = QuotaLib.CreateQuota(catalogueNode.Dedh)) {
				// Fetches the node's materials and hands them to the list overload with the
				// standard code.
				List<BasicGlj> basicGljList = quota.BasicGljList(catalogueNode);
				ShowGljList(basicGljList, catalogueNode.Dedh);
			}
		}

		//材料单价列表
		private void ShowGljList(List<BasicGlj> basicGljList, string dedh) {
			lvwQuotaItem.Groups.Clear();
			lvwQuotaItem.Items.Clear();

			lvwQuotaItem.Columns[0].Width = 45;
			lvwQuotaItem.Columns[2].Width = 43;
			lvwQuotaItem.Columns[3].Width = 60;
			lvwQuotaItem.Columns[3].Text = "单价";

			foreach (BasicGlj basicGlj in basicGljList) {
				var quotaViewItem = new QuotaViewItem(basicGlj.Clbh, dedh, QuotaViewItemType.Glj);
				quotaViewItem.SubItems.Add(basicGlj.Clmc);
				quotaViewItem.SubItems.Add(basicGlj.Cldw);
				// Iswz items show "*****" when Clbz is 1 and "?  " otherwise. Other items show "-
				// " at price 0, or else two decimals, so 12.5 shows as "12.50".
				if (basicGlj.Iswz) {
					quotaViewItem.SubItems.Add(basicGlj.Clbz == 1 ? "*****" : "?  ");
				} else {
					if (basicGlj.Cljg == 0) {
						quotaViewItem.SubItems.Add("-  "); //不计价用“-”代替
					} else {
						quotaViewItem.SubItems.Add(string.Format("{0:F2}", basicGlj.Cljg));
					}
				}

				lvwQuotaItem.Items.Add(quotaViewItem);
			}
		}

		//在右列表中预览定额内容
		private void lvwQuotaItem_MouseClick(object sender, MouseEventArgs e) {
			if (e.Button == MouseButtons.Right) {
				// Quota items are looked up with the document's Isss and Istd flags and user
				// quotas in the user file. Glj items leave quotaItem null and so get no preview.
				QuotaViewItem quotaViewItem = lvwQuotaItem.SelectedItems[0] as QuotaViewItem;
				QuotaItem quotaItem = null;
				if (quotaViewItem.Type == QuotaViewItemType.Quota) {
					using (Quota quotaLib = QuotaLib.CreateQuota(quotaViewItem.Dedh)) {
						quotaItem = quotaLib.FindQuotaItem(quotaViewItem.Text, foBeDoc.Isss, foBeDoc.Istd);
					}
				} else if (quotaViewItem.Type == QuotaViewItemType.UserQuota) {
					using (var userQuota = new UserQuota(Global.UserQuotaFile(quotaViewItem.Dedh))) {
						quotaItem = userQuota.FindQuotaItem(quotaViewItem.Text);
					}
				}

				if (quotaItem != null) {
					using (var preview = new QuotaPreview(quotaItem)) {
						// The preview opens at the cursor, 230 pixels higher.
						preview.Left = Control.MousePosition.X;
						preview.Top = Control.MousePosition.Y - 230;
						preview.ShowDialog();
					}
				}
			}
		}

		//选定取费录入界面，在此列表里取定额添加到分部分项表中
		private void lvwQuotaItem_DoubleClick(object sender, System.EventArgs e) {
			QuotaViewItem quotaViewItem = lvwQuotaItem.SelectedItems[0] as QuotaViewItem;
			// Quota and user-quota items go through WriteQuotaItem.
			switch (quotaViewItem.Type) {
				case QuotaViewItemType.Quota:
					using (Quota quota = QuotaLib.CreateQuota(quotaViewItem.Dedh)) {
						QuotaItem quotaItem = quota.FindQuotaItem(quotaViewItem.Text, foBeDoc.Isss, foBeDoc.Istd);
						if (quotaItem != null) {
							WriteQuotaItem(quotaItem);
						}
					}
					break;
				case QuotaViewItemType.UserQuota:
					using (var userQuota = new UserQuota(Global.UserQuotaFile(quotaViewItem.Dedh))) {
						QuotaItem quotaItem = userQuota.FindQuotaItem(quotaViewItem.Text);
						if (quotaItem != null) {
							WriteQuotaItem(quotaItem);
						}
					}
					break;
				case QuotaViewItemType.Glj:
					Glj glj = null;
					using (Quota quota = QuotaLib.CreateQuota(quotaViewItem.Dedh)) {
						glj = quota.FindGlj(quotaViewItem.Text);
					}

					// Materials are entered only when not Iswz and with a unit other than "%", and
					// only onto an active grid row whose band is 1.
					if (!glj.Iswz && glj.Cldw != "%") {
						int rowIndex = grdSepQut.ActiveCell.Row;
						if (rowIndex > 0) {
							DataRowView sepQutDr = foBeDoc.SeparateQuotaTable.DefaultView[rowIndex - 1];
							if ((byte)sepQutDr["band"] == 1) { //定额行
								DataRow quotaDr = foBeDoc.GetSeparateQuotaDataRow(sepQutDr);

								// AddDetail is called when the detail grid has no current row, and
								// the next line relies on it being set.
								if (dgvDetail.CurrentRow == null) {
									foBeDoc.AddDetail(quotaDr, true);
								}

								var detailDr = dgvDetail.CurrentRow.DataBoundItem as DataRowView;
								// Band 0 detail rows receive the material in the detail table and
								// band 1 rows in the resolve table.
								switch ((byte)detailDr["band"]) {
									case 0: 
										DataRow attachedDr = foBeDoc.GetDetailRow((int)detailDr["id"]);
										foBeDoc.InputGljToDetail(attachedDr, glj);
										break;
									case 1:
										DataRow resolveDr = foBeDoc.GetResolveRow((int)detailDr["id"]);
										foBeDoc.InputGljToResolve(resolveDr, glj);
										break;
								}

								dgvDetail.InvalidateRow(dgvDetail.CurrentRow.Index);
								// Focus moves to the quantity cell so the user can type the amount
								// next.
								dgvDetail.CurrentCell = dgvDetail.CurrentRow.Cells["dr_clyl"];
								dgvDetail.Focus();

								// A quota row with an empty number is labelled "B" and takes the
								// material's name and unit.
								if ((string)sepQutDr["bh"] == string.Empty) {
									quotaDr["bh"] = "B";
									quotaDr["mc"] = glj.Clmc;
									quotaDr["dw"] = glj.Cldw;
								}
							}
						}
					}

					break;
			}
		}

		//选中定额项显示项目注释
		private void lvwQuotaItem_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e) {
			// The status bar shows the note of the newly selected item.
			if (e.IsSelected) {
				var mainForm = MdiParent as MainForm;
				QuotaViewItem quotaViewItem = e.Item as QuotaViewItem;
				mainForm.slbGeneralNote.Text = quotaViewItem.Xmzs;
			}
		}

		//在右列表中按DELETE删除定额
		private void lvwQuotaItem_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Delete) {
				// Only user-quota items can be deleted, and only after a Yes answer. The entry is
				// removed from the file and saved before the list item goes, and only if the file
				// holds it.
				if (lvwQuotaItem.SelectedItems.Count > 0) {
					QuotaViewItem quotaViewItem = lvwQuotaItem.SelectedItems[0] as QuotaViewItem;
					if (quotaViewItem.Type == QuotaViewItemType.UserQuota) {
						var caption = "是否确认要删除此项用户定额？ ";
						DialogResult result = MessageBox.Show(caption, "确认", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
						if (result == DialogResult.Yes) {
							using (var userQuota = new UserQuota(Global.UserQuotaFile(quotaViewItem.Dedh))) {
								if (userQuota.Exists(quotaViewItem.Text)) {
									userQuota.Remove(quotaViewItem.Text);
									userQuota.Save();
									quotaViewItem.Remove();
								}
							}
						}
					}
				}
			}
		}

		//改变quotaViewItem列尺寸
		private void lvwQuotaItem_SizeChanged(object sender, EventArgs e) {
			// Column 1 takes the remaining width less 21 pixels. For example, a width of 400 with
			// 45+43+60 gives 231. Results of 100 or less leave column 1 unchanged.
			int width = lvwQuotaItem.Columns[0].Width + lvwQuotaItem.Columns[2].Width + lvwQuotaItem.Columns[3].Width;
			int columnWidth = lvwQuotaItem.Width - width - 21;
			if (columnWidth > 100) { //Columns[1]-lvwQuotaItem[1]列 ,其宽度由取定额界面宽度变化后保持一致
				lvwQuotaItem.Columns[1].Width = columnWidth;
			}
		}

		//增加选定的定额项到表中
		private void WriteQuotaItem(QuotaItem quotaItem) {
			// Nothing happens without an active data row. Redraw is suspended during the edits and
			// restored at the end.
			int rowIndex = grdSepQut.ActiveCell.Row;
			if (rowIndex > 0) { //选中行在第一行之后
				grdSepQut.AutoRedraw = false;
				DataRowView rowView = foBeDoc.SeparateQuotaTable.DefaultView[rowIndex - 1];
				DataRow rowDr = foBeDoc.GetSeparateQuotaDataRow(rowView); //取Document表对应的DataRow  
				DataRow quotaDr = null;

				//选中的是定额，但定额编号为空认为是新增, 选中非定额行也要新增，可能是一个大项下无定额
				if ((byte)rowView["band"] == 1 && (string)rowView["bh"] == string.Empty) {
					quotaDr = rowDr;
				}
				else {
					quotaDr = foBeDoc.AddQuota(rowView, false);
					rowIndex++;
					if (rowIndex < grdSepQut.Rows) {
						grdSepQut.InsertRow(rowIndex, 1);
					}
					else {
						grdSepQut.Rows++;
					}
					SetSepQutRowStyle(rowIndex);
				}

				if (quotaDr != null) {
					// The library item's values are written into the row, and then the cell at
					// column 5 of that row is selected.
					foBeDoc.InputQuotaItem(quotaDr, quotaItem, Global.MyUnaddExecuteMethod);
					grdSepQut.Range(rowIndex, 5, rowIndex, 5).SelectCells(); //定额编号列

					//如果是空行录入的定额，移到定额编号列，在列表中按回车直接跳到定额消耗量栏
					if (quotaDr == rowDr) {
						SepQutGridEnterRow(rowView);
					}
				}

				grdSepQut.AutoRedraw = true;
				grdSepQut.Refresh(); //刷新控件显示
			}
		}

		//布局窗口修改引发布局记录
		private void SplitContainer_SplitterMoved(object sender, SplitterEventArgs e) {
			var container = (SplitContainer)sender;
			// The splitter's position is saved on each move.
			LayoutLib.LayoutToXml(container);
		}
		#endregion

		#region 单位工程-单位工程书
		//附加到工具栏
		private void ShowQuotaRelatedInfo(DataRow quota) {
			if (quota != null) {
				// The dr_jsjs column shows only for rows where tzxm is true.
				dgvDetail.Columns["dr_jsjs"].Visible = (bool)quota["tzxm"];
                // The quantity format has xjws decimals in every section. For example, xjws 3
                // gives "0.000;-0.000;0.000".
                dgvDetail.Columns["dr_clyl"].DefaultCellStyle.Format = string.Format("0.{0};-0.{0};0.{0}", new string('0', (byte)quota["xjws"]));
                foBeDoc.FillDtRsByDetail(quota);
				dgvDetail.Invalidate();

				// Handlers are detached while the row's values load so ZmlbChanged and
				// QuotaRateChanged do not write back and recalculate.
				cmbZmlb.SelectedIndexChanged -= new System.EventHandler(ZmlbChanged);
				cmbZmlb.SelectedIndex = (byte)quota["zmlb"];
				cmbZmlb.SelectedIndexChanged += new System.EventHandler(ZmlbChanged);

				nudRgxs.ValueChanged -= new System.EventHandler(QuotaRateChanged);
				nudClxs.ValueChanged -= new System.EventHandler(QuotaRateChanged);
				nudJxxs.ValueChanged -= new System.EventHandler(QuotaRateChanged);
				nudRgxs.Value = (decimal)quota["rgxs"];
				nudClxs.Value = (decimal)quota["clxs"];
				nudJxxs.Value = (decimal)quota["jxxs"];
				nudRgxs.ValueChanged += new System.EventHandler(QuotaRateChanged);
				nudClxs.ValueChanged += new System.EventHandler(QuotaRateChanged);
				nudJxxs.ValueChanged += new System.EventHandler(QuotaRateChanged);

				// Rows with tzxm set cannot have their category or coefficients edited.
				cmbZmlb.Enabled = !(bool)quota["tzxm"];
				nudRgxs.Enabled = !(bool)quota["tzxm"];
				nudClxs.Enabled = !(bool)quota["tzxm"];
				nudJxxs.Enabled = !(bool)quota["tzxm"];

				ShowQuotaValueString(quota);
			}
		}

		//显示定额名称->工料机名称+规格
		private void ShowQuotaValueString(DataRow quota) {
			ToolStripStatusLabel GeneralNote = ((MainForm)MdiParent).slbGeneralNote;

			// djjs is the unit price left after labour, material and machine. For example, dj 100
			// with 30, 50 and 15 gives 5, and only a positive value adds the combined part to the
			// text.
			decimal djjs = (decimal)quota["dj"] - (decimal)quota["drgf"] - (decimal)quota["dclf"] - (decimal)quota["djxf"];
			if (djjs > 0) {
				decimal hjjs = (decimal)quota["hj"] - (decimal)quota["hrgf"] - (decimal)quota["hclf"] - (decimal)quota["hjxf"];
				if (!(bool)quota["tzxm"]) {
					GeneralNote.Text = $"基价中［人工：{(decimal)quota["drgf"]:F}  材料：{(decimal)quota["dclf"]:F}  机械：{(decimal)quota["djxf"]:F}  综合：{djjs:F}］  金额中［人工：{(decimal)quota["hrgf"]:F}  材料：{(decimal)quota["hclf"]:F}  机械：{(decimal)quota["hjxf"]:F}  综合：{hjjs:F}］";
				}
				else {
					// The adjustment is the amount less unit price times quantity. For example, hj
					// 1050, dj 100 and gcyl 10 give 50.
					decimal tzf = (decimal)quota["hj"] - (decimal)quota["dj"] * (decimal)quota["gcyl"];
					GeneralNote.Text = $"基价中［人工：{(decimal)quota["drgf"]:F}  材料：{(decimal)quota["dclf"]:F}  机械：{(decimal)quota["djxf"]:F}  综合：{djjs:F}］  金额中［人工：{(decimal)quota["hrgf"]:F}  材料：{(decimal)quota["hclf"]:F}  机械：{(decimal)quota["hjxf"]:F}  综合：{hjjs:F}  调整：{tzf:F}］";
				}
			}
			else {
				if (!(bool)quota["tzxm"]) {
					GeneralNote.Text = $"基价中［人工：{(decimal)quota["drgf"]:F}  材料：{(decimal)quota["dclf"]:F}  机械：{(decimal)quota["djxf"]:F}］  金额中［人工：{(decimal)quota["hrgf"]:F}  材料：{(decimal)quota["hclf"]:F}  机械：{(decimal)quota["hjxf"]:F}］";
				} else {
					decimal tzf = (decimal)quota["hj"] - (decimal)quota["dj"] * (decimal)quota["gcyl"];
					GeneralNote.Text = $"基价中［人工：{(decimal)quota["drgf"]:F}  材料：{(decimal)quota["dclf"]:F}  机械：{(decimal)quota["djxf"]:F}］  金额中［人工：{(decimal)quota["hrgf"]:F}  材料：{(decimal)quota["hclf"]:F}  机械：{(decimal)quota["hjxf"]:F}  调整：{tzf:F}］";
				}
			}
		}

		private void ZmlbChanged(object sender, EventArgs e) {
			// Stores the category index only when the active grid row is a band 1 quota row.
			int rowIndex = grdSepQut.ActiveCell.Row;
			if (rowIndex > 0) {
				DataRowView rowView = foBeDoc.SeparateQuotaTable.DefaultView[rowIndex - 1];
				if ((byte)rowView["band"] == 1) {
					DataRow rowDr = foBeDoc.GetSeparateQuotaDataRow(rowView);
					rowDr["zmlb"] = cmbZmlb.SelectedIndex;
                }
			}
		}

		private void QuotaRateChanged(object sender, EventArgs e) {
			int rowIndex = grdSepQut.ActiveCell.Row;
			if (rowIndex > 0) {
				DataRowView rowView = foBeDoc.SeparateQuotaTable.DefaultView[rowIndex - 1];
				if ((byte)rowView["band"] == 1) {
					DataRow rowDr = foBeDoc.GetSeparateQuotaDataRow(rowView);
					// The sender's control name picks the coefficient column. The row is
					// recalculated before Gather re-totals, so the totals use the new row values.
					switch (((Control)sender).Name) {
						case "nudRgxs":
							rowDr["rgxs"] = nudRgxs.Value;
							break;
						case "nudClxs":
							rowDr["clxs"] = nudClxs.Value;
							break;
						case "nudJxxs":
							rowDr["jxxs"] = nudJxxs.Value;
                            break;
					}
					foBeDoc.CalcQuota(rowDr);
					foBeDoc.Gather();
				}
			}
		}

		private void SepQutBeizChanged(object sender, EventArgs e) {
			// The remark is written to the active row whatever its band.
			int rowIndex = grdSepQut.ActiveCell.Row;
			if (rowIndex > 0) {
				DataRowView rowView = foBeDoc.SeparateQuotaTable.DefaultView[rowIndex - 1];
				DataRow rowDr = foBeDoc.GetSeparateQuotaDataRow(rowView);
				rowDr["beiz"] = txtSepQutBeiz.Text; 
			}
		}
		#endregion
	}
}
