/*
 * Keeps two flat editing tables in step with the dataset's nested tables: SepLstQutTable mirrors
 * Separate, List and Quota rows, and DetailResolveTable mirrors the Detail and Resolve rows of one
 * quota, each keyed by band plus id. An edit in a flat table is written to its source row while
 * that source table's ColumnChanged handler is detached. A Do…Changed method then looks up library
 * items, rescales quantities and prices, and calls CalcQuota and QdGather. Edits to source rows
 * are copied back into the flat rows with the flat table's handler detached, so no edit bounces
 * between the two. The flat tables must be filled first, or Find returns no mirror row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.ComponentModel;
using TelneLix;

namespace BelteVia
{
	partial class LeDoc : IDisposable, INotifyPropertyChanged
	{
		#region 基本信息及栏目

		/// <summary>
		/// Flattens the three-level tree into depth-first order: each Separate row is followed by
		/// its List rows, and each List row by its Quota rows. Band 0, 1 and 2 mark the level, and
		/// fbxh, qdxh and zmxh carry the ancestors' sequence numbers, which are 0 below a row's own
		/// level.
		/// </summary>
		private void FillSepLstQutTable()
		{
			SepLstQutTable.Clear();
			using (DataView vSeparate = new DataView(ds.Tables["Separate"]))
			{
				foreach (DataRowView drvSeparate in vSeparate)
				{
					short xhSep = Convert.ToInt16(drvSeparate["fbxh"]);
					// Separate rows have no unit, quantity or unit price, so those slots get "", 0
					// and 0 to fit the flat table's column order.
					SepLstQutTable.Rows.Add(0, drvSeparate["fbid"], xhSep, 0, 0, drvSeparate["bh"],
						drvSeparate["mc"], "", 0, 0, drvSeparate["hj"], drvSeparate["beiz"],
						drvSeparate["tzxm"], drvSeparate["fclr"]);

					// CreateChildView follows the SeparateList relation, so only this section's
					// List rows are visited.
					DataView vList = drvSeparate.CreateChildView(ds.Relations["SeparateList"]);
					foreach (DataRowView drvList in vList)
					{
						short xhQd = Convert.ToInt16(drvList["qdxh"]);
						SepLstQutTable.Rows.Add(1, drvList["qdid"], xhSep, xhQd, 0, drvList["bh"],
							drvList["mc"], drvList["dw"], drvList["gcyl"], drvList["dj"], drvList["hj"],
								drvList["beiz"], drvList["tzxm"], drvList["fclr"]);

						DataView vQuota = drvList.CreateChildView(ds.Relations["ListQuota"]);
						foreach (DataRowView drvQuota in vQuota)
						{
							short xhZm = Convert.ToInt16(drvQuota["zmxh"]);
							SepLstQutTable.Rows.Add(2, drvQuota["zmid"], xhSep, xhQd, xhZm, drvQuota["bh"],
								drvQuota["mc"], drvQuota["dw"], drvQuota["gcyl"], drvQuota["dj"], drvQuota["hj"],
									drvQuota["beiz"], drvQuota["tzxm"], drvQuota["fclr"]);
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs when a flat row is edited and routes the value to the Separate, List or Quota row
		/// with the same id, chosen by band. The source table's handler is removed around the write
		/// so the value is not copied straight back into the flat table. It is re-attached before
		/// Do…Changed runs, so any further writes to the source row do reach the flat row. A band
		/// other than 0, 1 or 2 is ignored.
		/// </summary>
		private void SepLstQutColumn_Changed(object sender, DataColumnChangeEventArgs e)
		{
			int band = Convert.ToByte(e.Row["band"]);
			int id = Convert.ToInt32(e.Row["id"]);
			
			DataRow original;
			object originalValue;
			
			switch (band)
			{
				case 0:
					original = ds.Tables["Separate"].Rows.Find(id);
					ds.Tables["Separate"].ColumnChanged -= SeparateColumn_Changed;
					original[e.Column.ColumnName] = HandleNullValue(e.ProposedValue);
					ds.Tables["Separate"].ColumnChanged += SeparateColumn_Changed;
					DoSeparateChanged(original, e.Column.ColumnName);
					break;
				case 1:
					original = ds.Tables["List"].Rows.Find(id);
					ds.Tables["List"].ColumnChanged -= ListColumn_Changed;
					// The List value before the write is kept because DoListChanged scales child
					// quota quantities by new/old quantity.
					originalValue = original[e.Column.ColumnName];
					original[e.Column.ColumnName] = HandleNullValue(e.ProposedValue);
					ds.Tables["List"].ColumnChanged += ListColumn_Changed;
					DoListChanged(original, e.Column.ColumnName, originalValue);
					break;
				case 2:
					original = ds.Tables["Quota"].Rows.Find(id);
					ds.Tables["Quota"].ColumnChanged -= QuotaColumn_Changed;
					original[e.Column.ColumnName] = HandleNullValue(e.ProposedValue);
					ds.Tables["Quota"].ColumnChanged += QuotaColumn_Changed;
					DoQuotaChanged(original, e.Column.ColumnName);
					break;
			}
		}
		
		/// <summary>
		/// Maps a cleared cell to a storable value: null becomes an empty string and DBNull becomes
		/// 0, whatever the column's type.
		/// </summary>
		private object HandleNullValue(object value)
		{
			if (value == null) {
				value = "";
			} else if (value.GetType() == typeof(DBNull)) {
				value = 0;
			}
			return value;
		}
		
		/// <summary>
		/// A non-empty section code is rewritten with one leading "#" and all other "#" removed.
		/// For example, "12#3" becomes "#123". This write goes through SeparateColumn_Changed back
		/// to the flat row. Totals are then re-gathered whatever column changed.
		/// </summary>
		private void DoSeparateChanged(DataRow changedRow, string changedColumnName)
		{
			if (changedColumnName == "bh") {
				string zybh = changedRow["bh"] as string;
				if (zybh != "") {
					changedRow["bh"] = "#" + zybh.Replace("#", "");
				}
			}
			QdGather();
		}
		
		private void DoListChanged(DataRow changedRow, string changedColumnName, object original)
		{
			switch (changedColumnName) {
				// A code with no match in the list library leaves the row as typed, while an empty
				// code clears the list item.
				case "bh": //清单编码
					string lstBh = (string)changedRow["bh"];
					if (!string.IsNullOrEmpty(lstBh)) {
						using (ListBase listBase = Global.CreateListBase(this.Qdk)) {
							ListItem itemList = listBase.ListItem(-1, lstBh);
							if (itemList != null) {
								InputListItem(changedRow, itemList, true);
							}
						}
					} else {
						ClearList(changedRow);
					}
					break;
				case "gcyl": //工程数量
					// The quantity is rounded to Hlws places, half away from zero, before anything
					// else uses it.
					decimal lstGcyl = decimal.Round((decimal)changedRow["gcyl"], Hlws, MidpointRounding.AwayFromZero);
					changedRow["gcyl"] = lstGcyl;
					
					if (lstGcyl != 0) {
						// Without child quotas, the price components are rescaled to the new
						// quantity.
						DataRow[] quotas = changedRow.GetChildRows("ListQuota");
						if (quotas.Length == 0) {
							// 单价
							decimal ratio = 0;
							if ((decimal)changedRow["hj"] != 0) {
								// ratio is dj/hj, so each component times ratio is its per-unit
								// share. For example, hj 200, dj 20 and rgf 50 give ratio 0.1 and
								// a per-unit rgf of 5. A new quantity of 12 then gives rgf 60 and
								// hj 240. If hj was 0, every component becomes 0 here.
								ratio = (decimal)changedRow["dj"] / (decimal)changedRow["hj"];
							}
							decimal lstRgf = (decimal)changedRow["rgf"] * ratio;
							decimal lstClf = (decimal)changedRow["clf"] * ratio;
							decimal lstJxf = (decimal)changedRow["jxf"] * ratio;
							decimal lstGlf = (decimal)changedRow["glf"] * ratio;
							decimal lstLr = (decimal)changedRow["lr"] * ratio;
							decimal lstGf = (decimal)changedRow["gf"] * ratio;
							decimal lstSj = (decimal)changedRow["sj"] * ratio;
							decimal lstFx = (decimal)changedRow["fx"] * ratio;
							changedRow["rgf"] = decimal.Round(lstRgf * lstGcyl, 2, MidpointRounding.AwayFromZero);
							changedRow["clf"] = decimal.Round(lstClf * lstGcyl, 2, MidpointRounding.AwayFromZero);
							changedRow["jxf"] = decimal.Round(lstJxf * lstGcyl, 2, MidpointRounding.AwayFromZero);
							changedRow["glf"] = decimal.Round(lstGlf * lstGcyl, 2, MidpointRounding.AwayFromZero);
							changedRow["lr"] = decimal.Round(lstLr * lstGcyl, 2, MidpointRounding.AwayFromZero);
							changedRow["gf"] = decimal.Round(lstGf * lstGcyl, 2, MidpointRounding.AwayFromZero);
							changedRow["sj"] = decimal.Round(lstSj * lstGcyl, 2, MidpointRounding.AwayFromZero);
							changedRow["fx"] = decimal.Round(lstFx * lstGcyl, 2, MidpointRounding.AwayFromZero);
							changedRow["hj"] = decimal.Round((decimal)changedRow["dj"] * lstGcyl, 2, MidpointRounding.AwayFromZero);
							// 处理尾差
							decimal sum = (decimal)changedRow["rgf"] + (decimal)changedRow["clf"] + (decimal)changedRow["jxf"]
								+ (decimal)changedRow["glf"] + (decimal)changedRow["lr"] + (decimal)changedRow["gf"]
									+ (decimal)changedRow["sj"] + (decimal)changedRow["fx"];
							// Each component was rounded to 2 places on its own, so their sum can
							// miss hj by a few cents. The difference is put into clf so the
							// components add up to hj exactly. When hj was 0 beforehand, clf ends
							// up holding the whole new total.
							changedRow["clf"] = (decimal)changedRow["clf"] + (decimal)changedRow["hj"] - sum;

							// Setting gather on the parent section before QdGather marks that
							// section's totals for recomputation.
							DataRow parent = changedRow.GetParentRow("SeparateList");
							parent["gather"] = true;
							QdGather();
						} else {
							// 定额子目
							foreach (DataRow quota in changedRow.GetChildRows("ListQuota")) {
								decimal quoRatio = (decimal)quota["gcyl"];
								// A quota quantity of 0 means only a unit conversion is wanted, so
								// the list quantity times the list-to-quota unit ratio is used.
								if (quoRatio == 0) {
									// 为0，输入了单位，仅做比例转换
									decimal debRatio = CalculateQdDeDwRatio((string)changedRow["dw"], (string)quota["dw"]);
									quota["gcyl"] = decimal.Round(lstGcyl * debRatio, Hlws, MidpointRounding.AwayFromZero);
									CalcQuota(quota);
								} else if ((decimal)original != 0) {
									// 不为0，用途为表示含量
									decimal lstRatio = lstGcyl / (decimal)original;
									// A non-zero quota quantity is a content per list unit and
									// keeps its proportion. For example, old list 10, new 15 and
									// quota 4 give 4 × 1.5 = 6. If the old list quantity was 0,
									// such quotas are left unchanged.
									quota["gcyl"] = decimal.Round(quoRatio * lstRatio, Hlws, MidpointRounding.AwayFromZero);
									CalcQuota(quota);
								}
							}
							QdGather();
							// 单价
							decimal lstHj = (decimal)changedRow["hj"];
							// dj is read from hj only after QdGather has run over the recalculated
							// quotas.
							changedRow["dj"] = decimal.Round(lstHj / lstGcyl, 2, MidpointRounding.AwayFromZero);
						}
					} else {
						// 工程量不能为0
						changedRow["dj"] = 0;
					}
					break;
				case "dj": //单价
					// The typed unit price is already in the source row when the dialog opens, and
					// Cancel leaves it there.
					using (DataView view = CostModuleViewForDirectDj(changedRow)) {
						using (DirectDj dlg = new DirectDj(changedRow, view, false)) {
							DialogResult result = dlg.ShowDialog();
							if (result == DialogResult.OK) {
								DataRow[] quotas = changedRow.GetChildRows("ListQuota");
								foreach (DataRow quota in quotas) {
									// On OK the list becomes a direct-price item: each child quota
									// and its band-2 flat row are deleted. GetChildRows returns an
									// array, so deleting inside the loop is allowed.
									DataRow row = this.SepLstQutTable.Rows.Find(new object[2] {2, (int)quota["zmid"]});
									row.Delete();
									quota.Delete();
								}
								DataRow parent = changedRow.GetParentRow("SeparateList");
								parent["gather"] = true;
								QdGather();
								NeedAnalyse = true;
							}
						}
					}
					break;
			}
		}
		
		/// <summary>
		/// Handles a new quota code or quantity on a Quota row that came from the flat table.
		/// </summary>
		private void DoQuotaChanged(DataRow changedRow, string changedColumnName)
		{
			switch (changedColumnName) {
				case "bh": //定额编号
					string zmBh = (string)changedRow["bh"];
					if (!string.IsNullOrEmpty(zmBh)) {
						// 查找本地库，根据规范得出最佳的搜索顺序
						string defaultDedh = this.Dedh;
						DataRow parentRow = changedRow.GetParentRow("ListQuota");
						string qdBh = (string)parentRow["bh"];
						if (qdBh.Length > 1) {
							string key = qdBh.Substring(0, 2);
							using (ListBase listBase = Global.CreateListBase(this.Qdk)) {
								Dictionary<string, byte> dic = listBase.ZybhKeyDictionary();
								if (dic.ContainsKey(key)) {
									byte batchType = dic[key];
									defaultDedh = listBase.DefaultQuota(batchType, this.Zydh);
								}
							}
						}
						
						// AnalyseDebh splits the entry into a library code and a quota number,
						// using defaultDedh when no library code is typed.
						complexdebh analyseBh = QuotaLib.AnalyseDebh(zmBh, defaultDedh);
						QuotaItem iq = null;
						// An unknown library code leaves iq null. For a known library, the
						// built-in items are searched first and the user's own quota file second.
						if (QuotaLib.QuotaInfoDictionary.ContainsKey(analyseBh.dedh)) {
							using (Quota zmAccess = QuotaLib.CreateQuota(analyseBh.dedh)) {
								iq = zmAccess.FindQuotaItem(analyseBh.debh, this.Isss, this.Istd);
							}
							if (iq == null) {
								using (UserQuota userQuota = new UserQuota(Global.UserQuotaFile(analyseBh.dedh))) {
									iq = userQuota.FindQuotaItem(analyseBh.debh);
								}
							}
						}
						
						if (iq != null) {
							InputQuotaItem(changedRow, iq, true, true);
							// AcceptChanges makes this input the row's original version, so a
							// later failed lookup can roll back to it.
							changedRow.AcceptChanges(); // 接受修改
						} else {
							string strTip = string.Format(
								"    此定额编号不存在，请查证后重新输入，如需自补定额\r\n"
									+ "请在编码列输入\"B\"。本清单项默认定额为\"{0}\"。", defaultDedh);
							// Only a Modified row has an earlier accepted version. RejectChanges
							// restores the previous code but raises no ColumnChanged.
							if (changedRow.RowState == DataRowState.Modified) {
								changedRow.RejectChanges(); // 撤消错误输入
								zmBh = (string)changedRow["bh"];
								// Writing the restored code back to itself raises ColumnChanged,
								// so QuotaColumn_Changed shows the old code in the flat row.
								changedRow["bh"] = zmBh;
								strTip = string.Format("    输入的定额编号不存在，请查证后重新输入。本清单项的默认定额\r\n"
									+ "为\"{0}\"，如与期望的不一致，可在编号前明确输入想要定额的代号。", defaultDedh);
							}
							MessageBox.Show(strTip, "编号错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
					} else {
						ClearQuota(changedRow);
					}
					break;
				case "gcyl": //数量
					decimal zmGcyl = (decimal)changedRow["gcyl"];
					changedRow["gcyl"] = decimal.Round(zmGcyl, Hlws, MidpointRounding.AwayFromZero);
					// A quota with no QuotaCost rows first gets its costs copied from the cost
					// module, so CalcQuota has rates to use.
					if (changedRow.GetChildRows("QuotaCost").Length == 0) {
						CopyCostFromModule(changedRow, true);
					}
					CalcQuota(changedRow);
					QdGather();
					break;
			}
		}

		/// <summary>
		/// Copies a Separate change into its band-0 flat row, but only for columns the flat table
		/// has. SepLstQutColumn_Changed is detached during the copy so it does not echo back.
		/// </summary>
		private void SeparateColumn_Changed(object sender, DataColumnChangeEventArgs e)
		{
			if (SepLstQutTable.Columns.Contains(e.Column.ColumnName)) {
				SepLstQutTable.ColumnChanged -= SepLstQutColumn_Changed;
				DataRow rowInView = SepLstQutTable.Rows.Find(new object[2] { 0, e.Row["fbid"] });
				if (rowInView != null) {
					rowInView[e.Column.ColumnName] = e.ProposedValue;
					// Flat rows store their ancestors' sequence numbers, so a new fbxh is pushed
					// to every List and Quota row of the section.
					if (e.Column.ColumnName.ToLower() == "fbxh") {
						DataRow[] rows = e.Row.GetChildRows(ds.Relations["SeparateList"]);
						foreach (DataRow row in rows) {
							rowInView = SepLstQutTable.Rows.Find(new object[2] { 1, row["qdid"] });
							rowInView["fbxh"] = e.ProposedValue;
							DataRow[] quotas = row.GetChildRows(ds.Relations["ListQuota"]);
							foreach (DataRow quota in quotas) {
								rowInView = SepLstQutTable.Rows.Find(new object[2] { 2, quota["zmid"] });
								rowInView["fbxh"] = e.ProposedValue;
							}
						}
					}
				}
				SepLstQutTable.ColumnChanged += SepLstQutColumn_Changed;
			}
		}

		/// <summary>
		/// This is the List-level counterpart of SeparateColumn_Changed. A changed qdxh is copied
		/// to the band-2 rows of the list's quotas.
		/// </summary>
		private void ListColumn_Changed(object sender, DataColumnChangeEventArgs e)
		{
			if (SepLstQutTable.Columns.Contains(e.Column.ColumnName)) {
				SepLstQutTable.ColumnChanged -= SepLstQutColumn_Changed;
				DataRow rowInView = SepLstQutTable.Rows.Find(new object[2] { 1, e.Row["qdid"] });
				if (rowInView != null) {
					rowInView[e.Column.ColumnName] = e.ProposedValue;
					if (e.Column.ColumnName.ToLower() == "qdxh") {
						DataRow[] rows = e.Row.GetChildRows(ds.Relations["ListQuota"]);
						foreach (DataRow row in rows) {
							rowInView = SepLstQutTable.Rows.Find(new object[2] { 2, row["zmid"] });
							rowInView["qdxh"] = e.ProposedValue;
						}
					}
				}
				SepLstQutTable.ColumnChanged += SepLstQutColumn_Changed;
			}
		}

		/// <summary>
		/// Mirrors a Quota change into its band-2 flat row, with the flat table's handler detached.
		/// </summary>
		private void QuotaColumn_Changed(object sender, DataColumnChangeEventArgs e)
		{
			if (SepLstQutTable.Columns.Contains(e.Column.ColumnName))
			{
				SepLstQutTable.ColumnChanged -= SepLstQutColumn_Changed;
				DataRow rowInView = SepLstQutTable.Rows.Find(new object[2] { 2, e.Row["zmid"] });
				if (rowInView != null) {
					rowInView[e.Column.ColumnName] = e.ProposedValue;
				}
				SepLstQutTable.ColumnChanged += SepLstQutColumn_Changed;
			}
		}

		/// <summary>
		/// Returns a CostModule view filtered to one cost type, and the caller must dispose it. The
		/// type comes from the list code's alias when there is one. Otherwise it comes from the
		/// first CostType whose expr evaluates true. When nothing matches, the filter stays empty
		/// and every module row is shown.
		/// </summary>
		private DataView CostModuleViewForDirectDj(DataRow list)
		{
			string ctbm = "";
			using (ListBase listBase = Global.CreateListBase(Qdk)) {
				ctbm = listBase.QdbmToTypeAlias((string)list["bh"]); // 使用规则表达式得出费用类型
			}
			string expr = "";
			if (ctbm != "") {
				// A type alias the chosen fee program does not have leaves the view unfiltered.
				using (DataView viewType = new DataView(ds.Tables["CostType"], string.Format("ctbm='{0}'", (ctbm ?? "").Replace("'", "''")), "", DataViewRowState.CurrentRows)) {
					expr = viewType.Count > 0 ? string.Format("ctid={0}", viewType[0]["ctid"]) : "";
				}
			} else {
				// 按照表达式判断得知
				using (DataTable tableJust = new DataTable()) {
					foreach (DataRow row in ds.Tables["CostType"].Rows) {
						string just = (string)row["expr"];
						if (just.Length > 0) {
							// Each expr is made evaluable by putting the document's Dedh in as a
							// quoted literal, with single quotes doubled, and zmlb in as 0.
							// DataTable.Compute then evaluates it on an empty table.
							just = just.Replace("dedh", string.Format("'{0}'", (this.Dedh ?? "").Replace("'", "''")));
							just = just.Replace("zmlb", "0");
							object obj = tableJust.Compute(just, "false");
							if (Convert.ToBoolean(obj)) {
								expr = string.Format("ctid={0}", row["ctid"]);
								break;
							}
						}
					}
				}
			}

			return new DataView(ds.Tables["CostModule"], expr, "", DataViewRowState.CurrentRows);
		}
		
		/// <summary>
		/// Opens the same dialog in its other mode from outside this class. Unlike the dj edit
		/// path, it keeps the list's quotas and only re-gathers the section on OK.
		/// </summary>
		public void AdjustDirectDj(DataRow list)
		{
			using (DataView view = CostModuleViewForDirectDj(list)) {
				using (DirectDj dlg = new DirectDj(list, view, true)) {
					DialogResult result = dlg.ShowDialog();
					if (result == DialogResult.OK) {
						DataRow parent = list.GetParentRow("SeparateList");
						parent["gather"] = true;
						QdGather();
					}
				}
			}
		}
		#endregion
		
		#region 工料机、人材机系列方法
		
		/// <summary>
		/// Builds the schema of the flat Detail/Resolve table. Band 0 is a Detail row and band 1 is
		/// a Resolve row, and band plus id is the key.
		/// </summary>
		private void ConstructionDetailResolve()
		{
			using (tableDetailResolve = new DataTable("DetailResolve"))
			{
				DataColumn colBand = tableDetailResolve.Columns.Add("band", typeof(byte));
				DataColumn colID = tableDetailResolve.Columns.Add("id", typeof(int));
				tableDetailResolve.Columns.Add("dtxh", typeof(short));
				tableDetailResolve.Columns.Add("rsxh", typeof(short));
				tableDetailResolve.Columns.Add("clbh", typeof(string));
				tableDetailResolve.Columns.Add("clmc", typeof(string));
				tableDetailResolve.Columns.Add("cldw", typeof(string));
				tableDetailResolve.Columns.Add("cljg", typeof(decimal));
				tableDetailResolve.Columns.Add("scjg", typeof(decimal));
				tableDetailResolve.Columns.Add("jsjs", typeof(string));
				tableDetailResolve.Columns.Add("clyl", typeof(decimal));
				tableDetailResolve.Columns.Add("clbz", typeof(byte));
				tableDetailResolve.Columns.Add("isrs", typeof(bool));
				tableDetailResolve.Columns.Add("iszc", typeof(bool));
				tableDetailResolve.Columns.Add("iszg", typeof(bool));
				tableDetailResolve.Columns.Add("iswz", typeof(bool));
				tableDetailResolve.Columns.Add("dedh", typeof(string));
				tableDetailResolve.Columns.Add("have_tail", typeof(bool)); //专给转换人材机用的
				tableDetailResolve.Columns.Add("clps_hide", typeof(bool)); //专给转换人材机用的
				tableDetailResolve.PrimaryKey = new DataColumn[] { colBand, colID };
				// Sorting by dtxh and then rsxh puts each detail's resolve rows, with rsxh from 1,
				// straight after the detail, whose rsxh is 0.
				tableDetailResolve.DefaultView.Sort = "dtxh, rsxh";
			}
		}

		/// <summary>
		/// 根据子目信息，填充材料列表
		/// </summary>
		/// <param name="quota">定额子目行</param>
		public void FillDtRsByDetail(DataRow quota)
		{
			// Clearing first means the table holds only this quota's details. Resolve rows are
			// added later per detail through FillDtRsByResolve.
			this.DetailResolveTable.Clear();
			DataRow[] details = quota.GetChildRows("QuotaDetail");
			foreach (DataRow row in details) {
				short detailXh = (short)row["dtxh"];
				DataRow[] resolves = row.GetChildRows("DetailResolve");
				// have_tail on a detail row records whether it has any resolve rows. clps_hide
				// starts as true.
				bool haveTail = resolves.Length > 0;
				DetailResolveTable.Rows.Add(0, row["dtid"], detailXh, 0, row["clbh"],
					row["clmc"], row["cldw"], row["cljg"], row["scjg"], row["jsjs"],
				    row["clyl"], row["clbz"], row["isrs"], row["iszc"], row["iszg"],
				    row["iswz"], (string)quota["dedh"], haveTail, true);
			}
		}

		/// <summary>
		/// 根据细目信息，填充材料列表
		/// </summary>
		/// <param name="dtrs">材料列表中的细目行</param>
		public void FillDtRsByResolve(DataRow dtrs)
		{
			// Only a band-0 row is expanded, and a band-1 row is ignored. Resolve rows take the
			// detail's dtxh, dedh and clps_hide, and an empty jsjs.
			if ((byte)dtrs["band"] == 0) {
				short detailXh = (short)dtrs["dtxh"];
				string dedh = (string)dtrs["dedh"];
				bool clps_hide = (bool)dtrs["clps_hide"];
				string filter = string.Format("dtid = {0}", dtrs["id"]);
				using (DataView viewTwo = new DataView(this.ds.Tables["Resolve"], filter, "rsxh", DataViewRowState.CurrentRows)) {
					foreach (DataRowView resolve in viewTwo) {
						short resolveXh = (short)resolve["rsxh"];
						// This flags the row whose rsxh equals the count of resolves. With rsxh 1,
						// 2 and 3 among three rows, only row 3 gets have_tail.
						bool resolveTail = resolveXh == viewTwo.Count;
						DetailResolveTable.Rows.Add(1, resolve["rsid"], detailXh, resolveXh, resolve["clbh"],
							resolve["clmc"], resolve["cldw"], resolve["cljg"], resolve["scjg"], "",
							resolve["clyl"], resolve["clbz"], resolve["isrs"], resolve["iszc"], resolve["iszg"],
							resolve["iswz"], dedh, resolveTail, clps_hide);
					}
				}
			}
		}

		/// <summary>
		/// Removes the band-1 flat rows under a detail, matched on its dtxh. Called with a band-1
		/// row, it does nothing.
		/// </summary>
		private void ClearResolveRows(DataRow detail)
		{
			if ((byte)detail["band"] == 0) {
				string filter = string.Format("band = 1 and dtxh = {0}", (short)detail["dtxh"]);
				using (DataView viewRs = new DataView(DetailResolveTable, filter, "", DataViewRowState.CurrentRows)) {
					foreach (DataRowView drRs in viewRs) {
						drRs.Delete();
					}
				}
			}
		}
		
		/// <summary>
		/// Maps clbz codes 1 to 7 to category labels, and any other code to "".
		/// </summary>
		private string ToCllb(byte clbz)
		{
			string cllb = "";
			switch (clbz) {
				case 1:
					cllb = "人工";
					break;
				case 2:
					cllb = "机械";
					break;
				case 3:
					cllb = "材料";
					break;
				case 4:
					cllb = "半成品";
					break;
				case 5:
					cllb = "未计价";
					break;
				case 6:
					cllb = "设备";
					break;
				case 7:
					cllb = "综合费用";
					break;				
			}
			return cllb;
		}
		
		/// <summary>
		/// Runs after a Detail row was changed through the flat table, with the value it held
		/// before.
		/// </summary>
		private void DoDetailChanged(DataRow changedRow, string changedColumnName, object original)
		{
			DataRow parentRow = changedRow.GetParentRow("QuotaDetail");
			switch (changedColumnName) {
				case "clbh":
					using (Quota zmAccess = QuotaLib.CreateQuota((string)parentRow["dedh"])) {
						Glj gljInfo = zmAccess.FindGlj((string)changedRow["clbh"]);
						// A code is kept only if the library has it, its iswz is false and its
						// clbz is below 6. Anything else puts the previous code back.
						if (gljInfo != null && ((BasicGlj)gljInfo).Iswz == false && ((BasicGlj)gljInfo).Clbz < 6) {
							InputGljToDetail(changedRow, gljInfo);
						} else {
							changedRow["clbh"] = original;
						}
					}
					break;
				case "scjg":
					// For clbz 2, jxf is whatever price is left after labour and material. For
					// example, scjg 100, rgf 30 and clf 20 give jxf 50.
					if ((byte)changedRow["clbz"] == 2) {
						changedRow["jxf"] = (decimal)changedRow["scjg"] - (decimal)changedRow["rgf"] - (decimal)changedRow["clf"];
					}
					CalcQuota(parentRow);
					QdGather();
					break;
				case "jsjs":
				case "clyl":
				case "clbz":
				case "iszc":
				case "iszg":
					CalcQuota(parentRow);
					QdGather();
					break;
				case "isrs":
					// Marking a clbz 4 detail as isrs clears iszc and iszg and resets scjg to rgf
					// + clf + jxf.
					if ((bool)changedRow["isrs"] && (byte)changedRow["clbz"] == 4) {
						// 更改后为人生类，下列项目可选必为否
						changedRow["iszc"] = false;
						changedRow["iszg"] = false;
						changedRow["scjg"] = (decimal)changedRow["rgf"] + (decimal)changedRow["clf"] + (decimal)changedRow["jxf"];
					}
					CalcQuota(parentRow);
					QdGather();
					break;
				case "clmc":
				case "cldw":
					NeedAnalyse = true;
					break;
			}
		}
		
		/// <summary>
		/// This is the Resolve-level counterpart of DoDetailChanged. Price, quantity and category
		/// changes recompute the parent detail through CalcPrice rather than the whole quota.
		/// </summary>
		private void DoResolveChanged(DataRow changedRow, string changedColumnName, object original)
		{
			DataRow detail = changedRow.GetParentRow("DetailResolve");
			DataRow parentRow = detail.GetParentRow("QuotaDetail");
			
			switch (changedColumnName) {
				case "clbh":
					using (Quota zmAccess = QuotaLib.CreateQuota((string)parentRow["dedh"])) {
						Glj gljInfo = zmAccess.FindGlj((string)changedRow["clbh"]);
						// InputGljToResolve reports success, and on failure the previous code is
						// written back.
						bool inputOk = InputGljToResolve(changedRow, gljInfo);
						if (!inputOk) {
							// 如果不成功则撤消输入
							changedRow["clbh"] = original;
						}
					}
					break;
				case "scjg":
				case "clyl":
				case "clbz":
					CalcPrice(detail);
					QdGather();
					break;
				case "iszc":
				case "iszg":
					CalcQuota(parentRow);
					QdGather();
					break;
				case "isrs":
					if ((bool)changedRow["isrs"] && (byte)changedRow["clbz"] == 4) {
						// 更改后为人生类，下列项目可选必为否
						changedRow["iszc"] = false;
						changedRow["iszg"] = false;
						// Here the recalculation starts from the resolve row through CalcAgain,
						// rather than from the parent quota.
						CalcAgain(changedRow);
					} else {
						CalcQuota(parentRow);
					}
					QdGather();
					break;
				case "clmc":
				case "cldw":
					NeedAnalyse = true;
					break;
			}
		}

		/// <summary>
		/// Routes a DetailResolveTable edit to the Detail or Resolve row by band. Columns that
		/// exist only in the flat table, such as have_tail, are not passed on.
		/// </summary>
		private void DetailResolveColumn_Changed(object sender, DataColumnChangeEventArgs e)
		{
			int band = (byte)e.Row["band"];
			int id = (int)e.Row["id"];
			
			DataRow original;
			object originalValue;
			switch (band) {
				case 0:
					if (ds.Tables["Detail"].Columns.Contains(e.Column.ColumnName)) {
						original = ds.Tables["Detail"].Rows.Find(id);
						ds.Tables["Detail"].ColumnChanged -= DetailColumn_Changed;
						originalValue = original[e.Column.ColumnName];
						original[e.Column.ColumnName] = HandleNullValue(e.ProposedValue);
						ds.Tables["Detail"].ColumnChanged += DetailColumn_Changed;
						// The old value is read before the write so the handler can restore it.
						// The follow-up is skipped when the value read back is the same object as
						// the one read before.
						if (originalValue != original[e.Column.ColumnName]) {
							DoDetailChanged(original, e.Column.ColumnName, originalValue);
						}
					}
					break;
				case 1:
					if (ds.Tables["Resolve"].Columns.Contains(e.Column.ColumnName)) {
						original = ds.Tables["Resolve"].Rows.Find(id);
						ds.Tables["Resolve"].ColumnChanged -= ResolveColumn_Changed;
						originalValue = original[e.Column.ColumnName];
						original[e.Column.ColumnName] = HandleNullValue(e.ProposedValue);
						ds.Tables["Resolve"].ColumnChanged += ResolveColumn_Changed;
						if (originalValue != original[e.Column.ColumnName]) {
							DoResolveChanged(original, e.Column.ColumnName, originalValue);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Mirrors a Detail change into its band-0 flat row. A new dtxh is pushed to the resolve
		/// rows.
		/// </summary>
		private void DetailColumn_Changed(object sender, DataColumnChangeEventArgs e)
		{
			if (DetailResolveTable.Columns.Contains(e.Column.ColumnName))
			{
				DetailResolveTable.ColumnChanged -= DetailResolveColumn_Changed;
				DataRow rowInView = DetailResolveTable.Rows.Find(new object[2] { 0, e.Row["dtid"] });
				if (rowInView != null) {
					rowInView[e.Column.ColumnName] = e.ProposedValue;
					if (e.Column.ColumnName.ToLower() == "dtxh") {
						DataRow[] rows = e.Row.GetChildRows(ds.Relations["DetailResolve"]);
						foreach (DataRow row in rows) {
							rowInView = DetailResolveTable.Rows.Find(new object[2] { 1, row["rsid"] });
							// Resolve rows appear in the flat table only after FillDtRsByResolve,
							// so a missing row is skipped.
							if (rowInView != null)
								rowInView["dtxh"] = e.ProposedValue;
						}
					}
				}
				DetailResolveTable.ColumnChanged += DetailResolveColumn_Changed;
			}
		}
		
		/// <summary>
		/// Mirrors a Resolve change into its band-1 flat row, with the flat table's handler
		/// detached.
		/// </summary>
		private void ResolveColumn_Changed(object sender, DataColumnChangeEventArgs e)
		{
			if (DetailResolveTable.Columns.Contains(e.Column.ColumnName))
			{
				DetailResolveTable.ColumnChanged -= DetailResolveColumn_Changed;
				DataRow rowInView = DetailResolveTable.Rows.Find(new object[2] { 1, e.Row["rsid"] });
				if (rowInView != null) {
					rowInView[e.Column.ColumnName] = e.ProposedValue;
				}
				DetailResolveTable.ColumnChanged += DetailResolveColumn_Changed;
			}
		}
		
		/// <summary>
		/// 撤消人材机的某一修改
		/// </summary>
		public void RecoveryDetail(DataRow detail)
		{
			// Does nothing when GetDetailOriginalValue has nothing stored for this detail.
			DetailOriginalValue originalDetail = GetDetailOriginalValue(detail);
			if (originalDetail != null)
			{
				DataRow parentRow = detail.GetParentRow("QuotaDetail");
				// With the same code, each stored field is written back individually. Each write
				// goes through the Detail table's ColumnChanged handlers.
				if ((string)detail["clbh"] == originalDetail.Clbh)
				{
					detail["clmc"] = originalDetail.Clmc;
					detail["cldw"] = originalDetail.Cldw;
					// The stored original price goes into scjg.
					detail["scjg"] = originalDetail.Cljg;
					detail["jsjs"] = originalDetail.Jsjs;
					detail["clyl"] = originalDetail.Clyl;
					detail["clbz"] = originalDetail.Clbz;
					detail["rgf"] = originalDetail.Rgf;
					detail["clf"] = originalDetail.Clf;
					detail["jxf"] = originalDetail.Jxf;
					// Details of clbz 4 or 2 also have their resolve rows restored, and the quota
					// is recalculated once afterwards.
					if ((byte)detail["clbz"] == 4 || (byte)detail["clbz"] == 2)
					{
						foreach (DataRow resolve in detail.GetChildRows("DetailResolve"))
						{
							this.RecoveryResolve(resolve);
						}
					}
					CalcQuota(parentRow);
					QdGather();
				}
				else
				{
					// With a different code, the original material is fetched from the quota's
					// library and input again in place of the current one.
					using (Quota zmAccess = QuotaLib.CreateQuota((string)parentRow["dedh"]))
					{
						Glj gljInfo = zmAccess.FindGlj(originalDetail.Clbh);
						InputGljToDetail(detail, gljInfo);
					}
				}
			}
		}
		#endregion
	}
}
