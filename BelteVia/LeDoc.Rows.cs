/*
 * Edits the rows of a document's DataSet tables (Separate, List, Quota, Detail, Resolve, Again,
 * Cost, Feature) and keeps their 1-based sequence columns (fbxh, qdxh, zmxh, dtxh, tzxh, fyxh)
 * gap-free within each parent. AddSeparate, AddList and AddQuota insert after an anchor row by
 * shifting later numbers up, the other Add methods append at count + 1, the Del methods renumber
 * to close the gap, and the Move methods swap numbers with the neighbour. Separate, list and quota
 * inserts and deletes are mirrored in SepLstQutTable under a type code (0, 1 or 2) plus the row
 * id, and detail rows in DetailResolveTable. Cost rows come from a cost template picked by formula
 * or from a CostRule table, and list rows from library items, optionally adding a quota from a
 * guide.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using TelneLix;
namespace BelteVia
{
	partial class LeDoc : IDisposable, INotifyPropertyChanged
	{
		#region Read and Save
			#region Calculate Cost
		/// <summary>
		/// Copies the quota's cost child rows into a new CostRule's table, giving them sn values 1,
		/// 2, 3 in the order GetChildRows returns them; CopyCostFromCostRule later reads that table
		/// back sorted by sn. A null quota yields an empty rule with no catalogue id or path set.
		/// </summary>
		public CostRule ExtractCostRuleFromQuota(DataRow quota)
		{
			CostRule costRule = new CostRule();
			if (quota != null)
			{
				costRule.CatalogueID = Qfid;
				costRule.CataloguePath = Qfms;
				int n = 0;
				foreach (DataRow cost in quota.GetChildRows("QuotaCost"))
				{
					n++;
					costRule.Table.Rows.Add(cost["fyxh"],cost["fymc"],cost["jsgs"],cost["rate"],cost["code"],"",n, 0);
				}
			}

			return costRule;
		}

		/// <summary>
		/// Picks the cost type for a quota, then rebuilds its cost rows from the CostModule rows of
		/// that type. Returns false without changes when not forced, the quota already has costs
		/// and its ctbm equals the chosen one; otherwise replaces the costs, stores the new ctbm on
		/// the quota and returns true.
		/// </summary>
		public bool CopyCostFromModule(DataRow quota, bool forced)
		{
			//根据定额号和综合类别,从费用模板得到计价规则号和模板规则编码
			string where = "";
			string ctbm = "";
            using (DataTable tmp = new DataTable())
            {
                DataTable ct = Ds.Tables["CostType"];
                string z = (string)quota["dedh"];
                string zmlb = quota["zmlb"].ToString(); ;
                // When the quota's library entry has Delb 9 and the same Year as the document's
                // own Dedh, the document's Dedh is used for matching instead of the quota's own.
                if (QuotaLib.QuotaInfoDictionary.ContainsKey(z))
                {
                    QuotaInfo info = QuotaLib.QuotaInfoDictionary[z];
                    if (info.Delb == 9 && info.Year == QuotaLib.QuotaInfoDictionary[Dedh].Year)
                    {
                        z = Dedh;
                    }
                }
                // Each CostType row holds a boolean expression over dedh and zmlb; the first one
                // that evaluates true wins, and an empty expression ends the scan. For example,
                // with z = "A1" the expression "dedh='A1'" becomes "'A1'='A1'", which
                // DataTable.Compute evaluates to true.
                foreach (DataRow row in ct.Rows)
                {
                    string expr = (string)row["expr"];
                    if (expr.Length <= 0)
                        break;
                    // dedh is substituted as a quoted string literal, while zmlb is inserted bare,
                    // so it must read as a number or valid expression term.
                    expr = expr.Replace("dedh", string.Format("'{0}'",z));
                    expr = expr.Replace("zmlb", zmlb);
                    object o = tmp.Compute(expr, "false");
                    if (Convert.ToBoolean(o))
                    {
                        where = string.Format("ctid={0}", row["ctid"]);
                        ctbm = row["ctbm"].ToString();
                        break;
                    }
                }
            }

            //根据得到的ctbm与quota的ctbm进行比较
            DataRow[] costs = quota.GetChildRows("QuotaCost");
            if (!forced && costs.Length > 0 && quota["ctbm"].ToString() == ctbm)
            {
				return false;
			}

			//删除原来的费用数据
			if (costs.Length > 0)
			{
				foreach (DataRow cost in costs)
				{
					cost.Delete();
				}
			}

			//从费用模板向费用表添加记录
			ds.Tables["Cost"].ColumnChanged -= CostColumn_Changed;
			// Template rows are read in fyxh order, and AddCost numbers the new cost rows 1, 2, 3
			// in that same order.
			using (DataView view = new DataView(ds.Tables["CostModule"], where, "fyxh", DataViewRowState.CurrentRows))
			{
				foreach (DataRowView rc in view)
				{
					DataRow nc = AddCost(quota);
					nc["fymc"] = rc["fymc"];
					nc["jsgs"] = rc["jsgs"];
					nc["rate"] = rc["rate"];
					nc["code"] = rc["code"];
				}
			}
			ds.Tables["Cost"].ColumnChanged += CostColumn_Changed;
			quota["ctbm"] = ctbm;
			return true;
		}

		/// <summary>
		/// Replaces all cost rows of the quota with the rows of the CostRule table in sn order,
		/// mapping name, formula, rate and feecode onto fymc, jsgs, rate and code. A null formula
		/// is stored as an empty string.
		/// </summary>
		public void CopyCostFromCostRule(DataRow quota, CostRule costrule)
		{
			//删除原来的费用数据
			DataRow[] costs = quota.GetChildRows("QuotaCost");
			if (costs.Length > 0)
			{
				foreach (DataRow cost in costs)
				{
					cost.Delete();
				}
			}
			//从费用计算向费用表添加记录
			using (DataView view = new DataView(costrule.Table, "", "sn", DataViewRowState.CurrentRows))
			{
				foreach (DataRowView rc in view)
				{
					DataRow nc = AddCost(quota);
					nc["fymc"] = rc["name"];
					nc["jsgs"] = Convert.IsDBNull(rc["formula"]) ? "" : rc["formula"];
					nc["rate"] = rc["rate"];
					nc["code"] = rc["feecode"];
				}
			}
		}
			#endregion

			#region Add
		/// <summary>
		/// Inserts a new Separate row after the one with id fbid, or at position 1 when fbid is not
		/// positive, and returns it; returns null if the anchor row is missing or deleted. Example:
		/// with fbxh 1, 2, 3 and an anchor at 2, the row at 3 becomes 4 and the new row takes 3.
		/// </summary>
		public DataRow AddSeparate(int fbid)
		{
			short t = 0;
			if (fbid > 0)
			{
				DataRow separate = ds.Tables["Separate"].Rows.Find(fbid);
				if (separate == null || separate.RowState == DataRowState.Deleted)
				{
					return null;
				}
				t = (short)separate["fbxh"];
			}
			string fil = String.Format("fbxh > {0}", t);
			using (DataView viewSep = new DataView(ds.Tables["Separate"], fil, "", DataViewRowState.CurrentRows))
			{
				foreach (DataRowView rowv in viewSep)
				{
					rowv["fbxh"] = (short)rowv["fbxh"] + 1;
				}
			}
			DataRow row = ds.Tables["Separate"].NewRow();
			row["fbxh"] = (short)(t + 1);
			ds.Tables["Separate"].Rows.Add(row);
			// Adds the matching tag row with type code 0; the id is read from the row after it has
			// been added to Separate.
			SepLstQutTable.Rows.Add(0, row["fbid"], row["fbxh"], 0, 0, "", "", "", 0, 0, 0, "", false, 0);

			return row;
		}

		/// <summary>
		/// Inserts a new List row after the list with id qdid, in that list's separate, or at
		/// position 1 of separate fbid when qdid is not positive. An anchor list overrides the fbid
		/// argument. Returns null if the anchor list or the separate is missing or deleted.
		/// </summary>
		public DataRow AddList(int qdid, int fbid)
		{
			short t = 0;
			if (qdid > 0)
			{
				DataRow list = ds.Tables["List"].Rows.Find(qdid);
				if (list == null || list.RowState == DataRowState.Deleted)
				{
					return null;
				}
				t = (short)list["qdxh"];
				fbid = (int)list["fbid"];
			}

			short sn = 0;
			if (fbid > 0)
			{
				DataRow separate = ds.Tables["Separate"].Rows.Find(fbid);
				if (separate == null || separate.RowState == DataRowState.Deleted)
				{
					return null;
				}
				sn = (short)separate["fbxh"];
			}

			// Only lists of the same separate are shifted, since qdxh counts within each separate.
			string fil = String.Format("fbid = {0} and qdxh > {1}", fbid, t);
			using (DataView view = new DataView(ds.Tables["List"], fil, "", DataViewRowState.CurrentRows))
			{
				foreach (DataRowView row in view)
				{
					row["qdxh"] = (short)row["qdxh"] + 1;
				}
			}
			DataRow newList = ds.Tables["List"].NewRow();
			newList["qdxh"] = (short)(t + 1);
			newList["fbid"] = fbid;
			ds.Tables["List"].Rows.Add(newList);
			// The tag row (type 1) carries the separate's fbxh, which DelSeparate and DelList
			// later use to find it.
			SepLstQutTable.Rows.Add(1, newList["qdid"], sn, newList["qdxh"], 0, "", "", "", 0, 0, 0, "", false, 0);
			return newList;
		}
		
		/// <summary>
		/// Inserts a new Quota row after the quota with id zmid, in that quota's list, or at
		/// position 1 of list qdid when zmid is not positive. Returns null when neither id is given
		/// or the row is not found. The new quota takes the document's Dedh and marks its list for
		/// regathering.
		/// </summary>
		public DataRow AddQuota(int zmid, int qdid)
		{
			short t = 0;
			if (zmid > 0)
			{
				DataRow quota = ds.Tables["Quota"].Rows.Find(zmid);
				if (quota == null)
				{
					return null;
				}
				t = (short)quota["zmxh"];
				qdid = (int)quota["qdid"];
			}
			else if (qdid < 1) return null;
			DataRow list = ds.Tables["List"].Rows.Find(qdid);
			if (list == null)
			{
				return null;
			}
			short ssn = (short)list["qdxh"];
			DataRow separate = list.GetParentRow("SeparateList");
			short fsn = (short)separate["fbxh"];
			string fil = String.Format("qdid = {0} and zmxh > {1}", qdid, t);
			using (DataView view = new DataView(ds.Tables["Quota"], fil, "", DataViewRowState.CurrentRows))
			{
				foreach (DataRowView row in view)
				{
					row["zmxh"] = (short)row["zmxh"] + 1;
				}
			}
			DataRow newQuota = ds.Tables["Quota"].NewRow();
			newQuota["zmxh"] = (short)(t + 1);
			newQuota["qdid"] = qdid;
			newQuota["dedh"] = Dedh;
			ds.Tables["Quota"].Rows.Add(newQuota);
			// The tag row (type 2) carries the separate's fbxh and the list's qdxh, so the tag
			// table can be filtered by either level.
			SepLstQutTable.Rows.Add(2, newQuota["zmid"], fsn, ssn, newQuota["zmxh"], "", "", "", 0, 0, 0, "", false, 0);
			list["gather"] = true;
			QdGather();
			return newQuota;
		}
		
		/// <summary>
		/// Appends a Detail row numbered one past the quota's current detail count. When addInDtRs
		/// is set, it also adds a type-0 row to DetailResolveTable carrying the quota's dedh.
		/// </summary>
		public DataRow AddDetail(DataRow quota, bool addInDtRs)
		{
			DataRow[] details = quota.GetChildRows("QuotaDetail");
			int n = details.Length;
			DataRow row = ds.Tables["Detail"].NewRow();
			row["dtxh"] = n + 1;
			row["zmid"] = (int)quota["zmid"];
			ds.Tables["Detail"].Rows.Add(row);
			if (addInDtRs)
			{
				DetailResolveTable.Rows.Add(0, row["dtid"], row["dtxh"], 0, "", "", "", 0, 0, "", 0, 3, false, false, false, false, (string)quota["dedh"], false, true);
			}
			return row;
		}

		/// <summary>
		/// Appends a Resolve row to the detail, numbered one past its current resolve count.
		/// </summary>
		public DataRow AddResolve(DataRow detail)
		{
			DataRow[] resolves = detail.GetChildRows("DetailResolve");
			int n = resolves.Length;
			DataRow row = ds.Tables["Resolve"].NewRow();
			row["rsxh"] = n + 1;
			row["dtid"] = (int)detail["dtid"];
			ds.Tables["Resolve"].Rows.Add(row);
			return row;
		}

		public DataRow AddAgain(DataRow resolve)
		{
			DataRow row = ds.Tables["Again"].NewRow();
			row["rsid"] = (int)resolve["rsid"];
			ds.Tables["Again"].Rows.Add(row);
			return row;
		}

		/// <summary>
		/// Appends a Cost row to the quota, numbered one past its current cost count; callers set
		/// the other fields afterwards.
		/// </summary>
		public DataRow AddCost(DataRow quota)
		{
			DataRow[] costs = quota.GetChildRows("QuotaCost");
			int n = costs.Length;
			DataRow row = ds.Tables["Cost"].NewRow();

			row["fyxh"] = n + 1;
			row["zmid"] = (int)quota["zmid"];
			ds.Tables["Cost"].Rows.Add(row);
			return row;
		}
		/// <summary>
		/// Appends a Feature row to the list, numbered one past its current feature count.
		/// </summary>
		public DataRow AddFeature(DataRow list)
		{
			DataRow[] features = list.GetChildRows("ListFeature");
			int n = features.Length;
			DataRow row = ds.Tables["Feature"].NewRow();

			row["tzxh"] = n + 1;
			row["qdid"] = (int)list["qdid"];
			ds.Tables["Feature"].Rows.Add(row);
			return row;
		}
		#endregion
			#region Del
		/// <summary>
		/// Deletes a Separate row, the tag rows carrying its fbxh, and then renumbers the later
		/// separates down by one. Example: with 1, 2, 3, 4 and 2 deleted, the view of rows at 2 or
		/// above, in fbxh order, holds 3 and 4, which become 2 and 3. A null or already deleted row
		/// is ignored.
		/// </summary>
		public void DelSeparate(DataRow deleted)
		{
			if (deleted != null && deleted.RowState != DataRowState.Deleted)
			{
				// The sequence number is read before Delete, because a deleted row's current
				// values can no longer be read.
				short fsn = (short)deleted["fbxh"];
				deleted.Delete();
				string fil = String.Format("fbxh = {0}", fsn);
				using (DataView viewtag = new DataView(SepLstQutTable, fil, "", DataViewRowState.CurrentRows))
				{
					foreach (DataRowView rowtag in viewtag)
					{
						rowtag.Delete();
					}
				}
				fil = String.Format("fbxh >= {0}", fsn);
				using (DataView view = new DataView(ds.Tables["Separate"], fil, "fbxh", DataViewRowState.CurrentRows))
				{
					foreach (DataRowView row in view)
					{
						row["fbxh"] = fsn;
						fsn++;
					}
				}
				NeedAnalyse = true;
				QdGather();
			}
		}

		/// <summary>
		/// Deletes a List row, its tag rows matched by the separate's fbxh and the list's qdxh, and
		/// closes the qdxh gap within the same separate. The parent separate is marked for
		/// regathering. A null or deleted row is ignored.
		/// </summary>
		public void DelList(DataRow deleted)
		{
			if (deleted != null && deleted.RowState != DataRowState.Deleted)
			{
				DataRow parent = deleted.GetParentRow("SeparateList");
				short fsn = (short)parent["fbxh"];
				short ssn = (short)deleted["qdxh"];
				int fbid = (int)deleted["fbid"];
				deleted.Delete();
				string fil = String.Format("fbxh = {0} and qdxh = {1}", fsn, ssn);
				using (DataView viewtag = new DataView(SepLstQutTable, fil, "", DataViewRowState.CurrentRows))
				{
					foreach (DataRowView rowtag in viewtag)
					{
						rowtag.Delete();
					}
				}

				fil = String.Format("fbid = {0} and qdxh >= {1}", fbid, ssn);
				using (DataView view = new DataView(ds.Tables["List"], fil, "qdxh", DataViewRowState.CurrentRows))
				{
					foreach (DataRowView row in view)
					{
						row["qdxh"] = ssn;
						ssn++;
					}
				}
				NeedAnalyse = true;
				parent["gather"] = true;
				QdGather();
			}
		}

		/// <summary>
		/// Deletes a Quota row and its type-2 tag, found by the key (2, zmid), then closes the zmxh
		/// gap within the list and marks the list for regathering. A null or deleted row is
		/// ignored.
		/// </summary>
		public void DelQuota(DataRow deleted)
		{
			if (deleted != null && deleted.RowState != DataRowState.Deleted)
			{
				short tsn = (short)deleted["zmxh"];
				int zmid = (int)deleted["zmid"];
				int qdid = (int)deleted["qdid"];
				// The parent list is taken before Delete, since the relation cannot be followed
				// from a deleted row.
				DataRow parent = deleted.GetParentRow("ListQuota");

				deleted.Delete();
				//find tag in SepLstQut and delete
				DataRow rowct = SepLstQutTable.Rows.Find(new object[] { 2, zmid });
				rowct.Delete();
				string fil = string.Format("qdid = {0} and zmxh >= {1}", qdid, tsn);
				using (DataView view = new DataView(ds.Tables["Quota"], fil, "zmxh", DataViewRowState.CurrentRows))
				{
					foreach (DataRowView row in view)
					{
						row["zmxh"] = tsn;
						tsn++;
					}
				}
				parent["gather"] = true;
				QdGather();
				NeedAnalyse = true;
			}
		}

		/// <summary>
		/// Removes the DetailResolveTable rows whose dtxh equals the deleted detail's number,
		/// deletes the detail, closes the dtxh gap within its quota, then recalculates that quota
		/// and regathers. A null or deleted row is ignored.
		/// </summary>
		public void DelDetail(DataRow deleted)
		{
			if (deleted != null && deleted.RowState != DataRowState.Deleted)
			{
				short tsn = (short)deleted["dtxh"];
				int zmid = (int)deleted["zmid"];
				DataRow parent = deleted.GetParentRow("QuotaDetail");
				
				string fil = String.Format("dtxh = {0}", tsn);
				using (DataView resolveView = new DataView(DetailResolveTable, fil, "", DataViewRowState.CurrentRows))
				{
					foreach (DataRowView resolveRow in resolveView)
					{
						resolveRow.Delete();
					}
				}
				deleted.Delete();
				fil = String.Format("zmid = {0} and dtxh >= {1}", zmid, tsn);
				using (DataView view = new DataView(ds.Tables["Detail"], fil, "dtxh", DataViewRowState.CurrentRows))
				{
					foreach (DataRowView row in view)
					{
						row["dtxh"] = tsn;
						tsn++;

					}
				}
				CalcQuota(parent);
				QdGather();

			}
		}

		/// <summary>
		/// Deletes a Cost row, closes the fyxh gap within its quota and recalculates the quota's
		/// costs, because the order of the cost rows feeds CalcCost. A null or deleted row is
		/// ignored.
		/// </summary>
		public void DelCost(DataRow deleted)
		{
			if (deleted != null && deleted.RowState != DataRowState.Deleted)
			{
				short tsn = (short)deleted["fyxh"];
				int zmid = (int)deleted["zmid"];
				DataRow parent = deleted.GetParentRow("QuotaCost");
				deleted.Delete();
				string fil = String.Format("zmid = {0} and fyxh >= {1}", zmid, tsn);
				using (DataView view = new DataView(ds.Tables["Cost"], fil, "fyxh", DataViewRowState.CurrentRows))
				{
					foreach (DataRowView row in view)
					{
						row["fyxh"] = tsn;
						tsn++;
					}
				}
				CalcCost(parent);
			}
		}
		/// <summary>
		/// Deletes a Feature row and closes the tzxh gap within its list; nothing is recalculated.
		/// </summary>
		public void DelFeature(DataRow deleted)
		{
			if (deleted != null && deleted.RowState != DataRowState.Deleted)
			{
				short tsn = (short)deleted["tzxh"];
				int qdid = (int)deleted["qdid"];
				deleted.Delete();
				string fil = String.Format("qdid = {0} and tzxh >= {1}", qdid, tsn);
				using (DataView view = new DataView(ds.Tables["Feature"], fil, "tzxh", DataViewRowState.CurrentRows))
				{
					foreach (DataRowView row in view)
					{
						row["tzxh"] = tsn;
						tsn++;
					}
				}
			}
		}
			#endregion
			#region Move
		/// <summary>
		/// Swaps zmxh with the quota just above it in the same list. DataView.Find searches on the
		/// sort column zmxh and returns -1 when there is no such row, so the first row or a gap
		/// leaves both rows unchanged.
		/// </summary>
		public void QuotaMoveUp(DataRow current)
		{
			short tsn = (short)current["zmxh"];
			if (tsn < 2)
			{
				return;
			}
			DataRow other = null;
			string fil = String.Format("qdid = {0}", (int)current["qdid"]);
			using (DataView view = new DataView(ds.Tables["Quota"], fil, "zmxh", DataViewRowState.CurrentRows))
			{
				int n = view.Find(tsn - 1);
				if (n > -1)
				{
					other = view[n].Row;
				}
			}
			if (other != null)
			{
				other["zmxh"] = tsn;
				current["zmxh"] = tsn - 1;
			}
		}
		public void QuotaMoveDn(DataRow current)
		{
			short tsn = (short)current["zmxh"];
			DataRow other = null;
			string fil = String.Format("qdid = {0}", (int)current["qdid"]);
			using (DataView view = new DataView(ds.Tables["Quota"], fil, "zmxh", DataViewRowState.CurrentRows))
			{
				int n = view.Find(tsn + 1);
				if (n > -1)
				{
					other = view[n].Row;
				}
			}
			if (other != null)
			{
				other["zmxh"] = tsn;
				current["zmxh"] = tsn + 1;
			}
		}
		/// <summary>
		/// Swaps qdxh with the list just above it in the same separate and returns true, or returns
		/// false when no list holds qdxh - 1.
		/// </summary>
		public bool ListMoveUp(DataRow current)
		{
			short tsn = (short)current["qdxh"];
			DataRow other = null;
			string fil = String.Format("fbid = {0}", (int)current["fbid"]);
			using (DataView view = new DataView(ds.Tables["List"], fil, "qdxh", DataViewRowState.CurrentRows))
			{
				int n = view.Find(tsn - 1);
				if (n > -1)
				{
					other = view[n].Row;
				}
			}
			if (other != null)
			{
				other["qdxh"] = tsn;
				current["qdxh"] = tsn - 1;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Swaps qdxh with the list just below it in the same separate; returns false when the
		/// current row is last.
		/// </summary>
		public bool ListMoveDn(DataRow current)
		{
			short tsn = (short)current["qdxh"];
			DataRow other = null;
			string fil = String.Format("fbid = {0}", (int)current["fbid"]);
			using (DataView view = new DataView(ds.Tables["List"], fil, "qdxh", DataViewRowState.CurrentRows))
			{
				int n = view.Find(tsn + 1);
				if (n > -1)
				{
					other = view[n].Row;
				}
			}
			if (other != null)
			{
				other["qdxh"] = tsn;
				current["qdxh"] = tsn + 1;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Swaps fbxh with the separate just above it; separates are numbered across the whole
		/// table, so no filter is used.
		/// </summary>
		public bool SeparateMoveUp(DataRow current)
		{
			short tsn = (short)current["fbxh"];
			DataRow other = null;
			using (DataView view = new DataView(ds.Tables["Separate"], "", "fbxh", DataViewRowState.CurrentRows))
			{
				int n = view.Find(tsn - 1);
				if (n > -1)
				{
					other = view[n].Row;
				}
			}
			if (other != null)
			{
				other["fbxh"] = tsn;
				current["fbxh"] = tsn - 1;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Swaps fbxh with the separate just below it; returns false when none holds fbxh + 1.
		/// </summary>
		public bool SeparateMoveDn(DataRow current)
		{
			short tsn = (short)current["fbxh"];
			DataRow other = null;
			using (DataView view = new DataView(ds.Tables["Separate"], "", "fbxh", DataViewRowState.CurrentRows))
			{
				int n = view.Find(tsn + 1);
				if (n > -1)
				{
					other = view[n].Row;
				}
			}
			if (other != null)
			{
				other["fbxh"] = tsn;
				current["fbxh"] = tsn + 1;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Swaps dtxh with the detail just above it in the same quota; position 1 returns at once.
		/// </summary>
		public void DetailMoveUp(DataRow current)
		{
			short tsn = (short)current["dtxh"];
			if (tsn < 2)
			{
				return;
			}
			DataRow other = null;
			string fil = String.Format("zmid = {0}", (int)current["zmid"]);
			using (DataView view = new DataView(ds.Tables["Detail"], fil, "dtxh", DataViewRowState.CurrentRows))
			{
				int n = view.Find(tsn - 1);
				if (n > -1)
				{
					other = view[n].Row;
				}
			}
			if (other != null)
			{
				other["dtxh"] = tsn;
				current["dtxh"] = tsn - 1;
			}
		}
		/// <summary>
		/// Swaps dtxh with the detail just below it in the same quota; a last row stays put.
		/// </summary>
		public void DetailMoveDn(DataRow current)
		{
			short tsn = (short)current["dtxh"];
			DataRow other = null;
			string fil = String.Format("zmid = {0}", (int)current["zmid"]);
			using (DataView view = new DataView(ds.Tables["Detail"], fil, "dtxh", DataViewRowState.CurrentRows))
			{
				int n = view.Find(tsn + 1);
				if (n > -1)
				{
					other = view[n].Row;
				}
			}
			if (other != null)
			{
				other["dtxh"] = tsn;
				current["dtxh"] = tsn + 1;
			}
		}
		/// <summary>
		/// Swaps tzxh with the feature just above it in the same list; position 1 returns at once.
		/// </summary>
		public void FeatureMoveUp(DataRow current)
		{
			short tsn = (short)current["tzxh"];
			if (tsn < 2)
			{
				return;
			}
			DataRow other = null;
			string fil = String.Format("qdid = {0}", (int)current["qdid"]);
			using (DataView view = new DataView(ds.Tables["Feature"], fil, "tzxh", DataViewRowState.CurrentRows))
			{
				int n = view.Find(tsn - 1);
				if (n > -1)
				{
					other = view[n].Row;
				}
			}
			if (other != null)
			{
				other["tzxh"] = tsn;
				current["tzxh"] = tsn - 1;
			}
		}
		/// <summary>
		/// Swaps tzxh with the feature just below it in the same list; a last row stays put.
		/// </summary>
		public void FeatureMoveDn(DataRow current)
		{
			short tsn = (short)current["tzxh"];
			DataRow other = null;
			string fil = String.Format("qdid = {0}", (int)current["qdid"]);
			using (DataView view = new DataView(ds.Tables["Feature"], fil, "tzxh", DataViewRowState.CurrentRows))
			{
				int n = view.Find(tsn + 1);
				if (n > -1)
				{
					other = view[n].Row;
				}
			}
			if (other != null)
			{
				other["tzxh"] = tsn;
				current["tzxh"] = tsn + 1;
			}
		}

		/// <summary>
		/// Swaps fyxh with the cost just above it and then recalculates the quota, since cost order
		/// affects the result. For rows past position 1, CalcCost runs even when no neighbour was
		/// found.
		/// </summary>
		public void CostMoveUp(DataRow current)
		{
			short tsn = (short)current["fyxh"];
			if (tsn < 2)
			{
				return;
			}
			DataRow other = null;
			string fil = String.Format("zmid = {0}", (int)current["zmid"]);
			using (DataView view = new DataView(ds.Tables["Cost"], fil, "fyxh", DataViewRowState.CurrentRows))
			{
				int n = view.Find(tsn - 1);
				if (n > -1)
				{
					other = view[n].Row;
				}
			}
			if (other != null)
			{
				other["fyxh"] = tsn;
				current["fyxh"] = tsn - 1;
			}
			DataRow quota = current.GetParentRow("QuotaCost");
			//do calculation
			CalcCost(quota);
		}
		/// <summary>
		/// Swaps fyxh with the cost just below it and always recalculates the quota afterwards.
		/// </summary>
		public void CostMoveDn(DataRow current)
		{
			short tsn = (short)current["fyxh"];
			DataRow other = null;
			string fil = String.Format("zmid = {0}", (int)current["zmid"]);
			using (DataView view = new DataView(ds.Tables["Cost"], fil, "fyxh", DataViewRowState.CurrentRows))
			{
				int n = view.Find(tsn + 1);
				if (n > -1)
				{
					other = view[n].Row;
				}
			}
			if (other != null)
			{
				other["fyxh"] = tsn;
				current["fyxh"] = tsn + 1;
			}
			DataRow quota = current.GetParentRow("QuotaCost");
			//do calculation
			CalcCost(quota);
		}
			#endregion
		#endregion
		
		#region Input
		/// <summary>
		/// Fills a list row from a library list item, replaces its features with the item's feature
		/// names in order and sets tzxm false. When quotation is set and the item's Qdbm has at
		/// least 12 characters, it looks up guide quotas, lets the user choose when there are
		/// several, and writes the chosen quota item into a quota of this list.
		/// </summary>
		public void InputListItem(DataRow list, ListItem item, bool quotation)
		{
			if (list != null && list.RowState != DataRowState.Deleted && item != null)
			{
				list["bh"] = WithLsh(item, list);
				list["mc"] = item.Qdmc;
				list["dw"] = item.Qddw;
				list["gcnr"] = item.Gcnr;
				list["tzxm"] = false;
				// A positive library id is stored as "ID" followed by the id, for example Qdid 57
				// gives "ID57"; otherwise the item's own Qdbm code is used.
				if (item.Qdid > 0)
				{
					list["qdbm"] = String.Format("ID{0}", item.Qdid);
				}
				else
				{
					list["qdbm"] = item.Qdbm;
				}

				string fil = String.Format("qdid = {0}", list["qdid"]);
				using (DataView view = new DataView(ds.Tables["Feature"], fil, "", DataViewRowState.CurrentRows))
				{
					foreach (DataRowView row in view)
					{
						row.Delete();
					}
				}
				
				foreach (string tzmc in item.XmtzArray)
				{
					DataRow row = AddFeature(list);
					row["tzmc"] = tzmc;
				}

				//related function
				//Add quota from guide table 1,2,3
				if (quotation && item.Qdbm.Length >= 12)
				{
					List<complexdebh> complex;
					using (ListBase lb = Global.CreateListBase(Qdk))
					{
						complex = lb.GuideForAutoSetQuotaItem(item.Qdid, Zydh);
					}
					if (complex.Count > 0)
					{
						complexdebh complexdebh = complex[0];
						if (complex.Count > 1)
						{
							using (AutoSetQuotaSelect ASSel = new AutoSetQuotaSelect(complex))
							{
								ASSel.ShowDialog();
								complexdebh = ASSel.selectedcomplex;
							}
						}
						using (Quota quo = QuotaLib.CreateQuota(complexdebh.dedh))
						{
							if (quo != null)
							{
								QuotaItem qi = quo.FindQuotaItem(complexdebh.debh, Isss, Istd);
								DataRow quot = null;
								//reuse quota if quota.bh==""
								foreach (DataRow q in list.GetChildRows("ListQuota"))
								{
									if (q.RowState != DataRowState.Deleted && (string)q["bh"] == "")
									{
										quot = q;
										break;
									}
								}
								if (quot == null)
								{
									quot = this.AddQuota(0, (int)list["qdid"]);
								}
								InputQuotaItem(quot, qi, true, true);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills a list row from a measure item: code and name from the item, quantity 1, empty
		/// content, tzxm true, and all features removed with none added back.
		/// </summary>
		public void InputListItem(DataRow list, MeasureItem item)
		{
			if (list != null && list.RowState != DataRowState.Deleted)
			{
				list["bh"] = item.Qdbm;
				list["mc"] = item.Qdmc;
				list["dw"] = item.Qddw;
				list["gcyl"] = 1;
				list["gcnr"] = "";
				list["qdbm"] = item.Qdbm;
				list["tzxm"] = true;
				string fil = String.Format("qdid = {0}", list["qdid"]);
				using (DataView view = new DataView(ds.Tables["Feature"], fil, "", DataViewRowState.CurrentRows))
				{
					foreach (DataRowView row in view)
					{
						row.Delete();
					}
				}
			}
		}

		/// <summary>
		/// Builds a list code from the item's Bill plus a three-digit serial that no other list row
		/// uses. The serial starts at Lsh0, then jumps to Lsh1, then counts up. Example: Bill "A",
		/// Lsh0 1, Lsh1 5 tries "A001", then "A005", "A006" and so on until Select finds no other
		/// row with that bh.
		/// </summary>
		public string WithLsh(ListItem item, DataRow list)
		{
			int lshn = item.Lsh0;
			while (true)
			{
				string lsh = string.Format("{0}{1:000}", item.Bill, lshn);
				string cond = String.Format("qdid <> {0} And bh = '{1}'", list["qdid"], lsh);
				DataRow[] others = ds.Tables["List"].Select(cond);
				if (others.Length == 0)
				{
					return lsh;
				}
				// The list itself is excluded by qdid, so re-entering an item into the same list
				// can keep its current code.
				lshn = lshn == item.Lsh0 ? item.Lsh1 : (lshn + 1);
			}
		}

		/// <summary>
		/// Blanks the list's code, name, unit, content and library code and deletes its features;
		/// tzxm, quantity and child quotas are left as they are.
		/// </summary>
		void ClearList(DataRow list)
		{
			if (list != null && list.RowState != DataRowState.Deleted)
			{
				list["bh"] = "";
				list["mc"] = "";
				list["dw"] = "";
				list["gcnr"] = "";
				list["qdbm"] = "";
				string fil = String.Format("qdid = {0}", list["qdid"]);
				using (DataView view = new DataView(ds.Tables["Feature"], fil, "", DataViewRowState.CurrentRows))
				{
					foreach (DataRowView row in view)
					{
						row.Delete();
					}
				}
			}
		}
		#endregion

	}
}
