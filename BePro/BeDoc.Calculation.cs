/*
 * Recalculates the cost figures of an estimate held in related tables: Detail, Resolve and Again
 * rows roll up into Quota rows, Quota rows into Separate rows, and Separate rows into the first
 * Info row. The recovery methods restore a row from its semicolon-separated "blog" field and then
 * call CalcPrice or CalcQuota. CalcQuota recomputes a quota and sets gather on its parent Separate
 * row, and Gather later re-sums only the flagged Separate rows and clears the flag. Quota rows
 * with tzxm set add totals taken from the other quota rows listed in their tzxx field, so a change
 * to an ordinary quota refreshes them through AdjustForQuotaChange.
 */
using System;
using System.Linq;
using System.Data;
using TelneLix;

namespace BePro {
	partial class BeDoc:IDisposable {

		/// <summary>
		/// Filters on clbz, cljg, clmc and cldw, doubling single quotes in the text values so they
		/// stay inside the filter's string literals; returns null when no table has a match.
		/// </summary>
		private DataRowView MatchingGlj(BasicGlj glj) {
			string filter = string.Format("clbz={0} and cljg={1} and clmc='{2}' and cldw='{3}'",
				glj.Clbz, glj.Cljg, (glj.Clmc ?? "").Replace("'", "''"), (glj.Cldw ?? "").Replace("'", "''"));
			DataTable[] dts = new DataTable[] { Ds.Tables["Detail"], Ds.Tables["Resolve"], Ds.Tables["Again"] };
			foreach (DataTable dt in dts) {
				using (DataView dv = new DataView(dt, filter, "", DataViewRowState.CurrentRows)) {
					// Returns the first matching row; the Resolve and Again tables are searched
					// only when every earlier table has no match.
					foreach (DataRowView drv in dv) {
						return drv;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Does nothing when the blog cannot be parsed. If clbh still equals the original code, the
		/// stored values are written back in place; otherwise the material is looked up again in
		/// the quota library by its original code.
		/// </summary>
		public void RecoveryDetail(DataRow detail) {
			DetailOriginalValue dov = GetDetailOriginalValue(detail);
			if (dov != null) {
				DataRow master = detail.GetParentRow("QuotaDetail");
				if ((string)detail["clbh"] == dov.Clbh) {//调整价格为原始
					detail["clmc"] = dov.Clmc;
					detail["cldw"] = dov.Cldw;
					detail["cljg"] = dov.Cljg;
					detail["jsjs"] = dov.Jsjs;
					detail["clyl"] = dov.Clyl;
					detail["clbz"] = dov.Clbz;
					detail["rgf"] = dov.Rgf;
					detail["clf"] = dov.Clf;
					detail["jxf"] = dov.Jxf;

					// Detail rows with clbz 4 or 2 also restore each resolve child, and each
					// child's RecoveryResolve call recalculates this detail's price through
					// CalcPrice.
					if ((byte)detail["clbz"] == 4 || (byte)detail["clbz"] == 2) {
						foreach (DataRow resolve in detail.GetChildRows("DetailResolve")) {
							RecoveryResolve(resolve);
						}
					}

					// Rows with clbz 5 are handed to SynchronizeRelatedOther_ClylChanged and skip
					// CalcQuota and Gather here.
					if ((byte)detail["clbz"] == 5) {
						SynchronizeRelatedOther_ClylChanged(master,detail);
						return;
					}
					// CalcQuota must run before Gather, because it sets the Separate row's gather
					// flag that Gather checks.
					CalcQuota(master);
					Gather();
									
				} else {
					// The master's dedh selects the quota, which is disposed once the material has
					// been applied.
					using (Quota quota = QuotaLib.CreateQuota((string)master["dedh"])) {
						Glj glj = quota.FindGlj(dov.Clbh);
						InputGljToDetail(detail, glj);
					}
				}
			}
		}

		/// <summary>
		/// Works like RecoveryDetail for a Resolve row, restoring five fields; for clbz 4 or 2,
		/// each ResolveAgain child's cljg is reset to its ysjg.
		/// </summary>
		public void RecoveryResolve(DataRow resolve) {
			DetailOriginalValue dov = GetDetailOriginalValue(resolve);
			if (dov != null) {
				DataRow detailresolve = resolve.GetParentRow("DetailResolve");
				// The quota row is reached through two parent steps: resolve, then detail, then
				// quota.
				DataRow master = detailresolve.GetParentRow("QuotaDetail");
				if ((string)resolve["clbh"] == dov.Clbh) {
					resolve["clmc"] = dov.Clmc;
					resolve["cldw"] = dov.Cldw;
					resolve["cljg"] = dov.Cljg;
					resolve["clyl"] = dov.Clyl;
					resolve["clbz"] = dov.Clbz;
					if ((byte)resolve["clbz"] == 4 || (byte)resolve["clbz"] == 2) {
						foreach (DataRow row in resolve.GetChildRows("ResolveAgain")) {
							row["cljg"] = row["ysjg"];
						}
					}
					CalcPrice(detailresolve);
					Gather();

				} else {
					using (Quota quota = QuotaLib.CreateQuota((string)master["dedh"])) {
						Glj glj = quota.FindGlj(dov.Clbh);
						InputGljToResolve(resolve, glj);
					}
				}
			}
		}

		/// <summary>
		/// Splits blog on ';'. Detail rows need exactly 10 fields and rows of any other table need
		/// 6, otherwise null is returned. In a Detail blog, price is at index 3 and jsjs at index
		/// 4, so "A;B;C;12.5;;3;1;0;0;0" gives Cljg 12.5, an empty Jsjs, Clyl 3 and Clbz 1.
		/// </summary>
		public DetailOriginalValue GetDetailOriginalValue(DataRow detailresolve) {
			DetailOriginalValue dov = null;
			if (detailresolve != null) {
				string[] blogs = ((string)detailresolve["blog"]).Split(";".ToCharArray());
				if (detailresolve.Table.Equals(Ds.Tables["Detail"])) {
					if (blogs.Length == 10) {
						dov = new DetailOriginalValue();
						dov.Clbh = Convert.ToString(blogs[0]);
						dov.Clmc = Convert.ToString(blogs[1]);
						dov.Cldw = Convert.ToString(blogs[2]);
						dov.Jsjs = Convert.ToString(blogs[4]);
						dov.Cljg = Convert.ToDecimal(blogs[3]);
						dov.Clyl = Convert.ToDecimal(blogs[5]);
						dov.Clbz = Convert.ToByte(blogs[6]);
						dov.Rgf = Convert.ToDecimal(blogs[7]);
						dov.Clf = Convert.ToDecimal(blogs[8]);
						dov.Jxf = Convert.ToDecimal(blogs[9]);
					}
				} else {
					if (blogs.Length == 6) {
						dov = new DetailOriginalValue();
						dov.Clbh = Convert.ToString(blogs[0]);
						dov.Clmc = Convert.ToString(blogs[1]);
						dov.Cldw = Convert.ToString(blogs[2]);
						dov.Cljg = Convert.ToDecimal(blogs[3]);
						dov.Clyl = Convert.ToDecimal(blogs[4]);
						dov.Clbz = Convert.ToByte(blogs[5]);
					}
				}
			}
			return dov;
		}

		/// <summary>
		/// band selects the table by index, with 0 for Separate and 1 for Quota, and id is looked
		/// up as the primary key; Find returns null if no row has it.
		/// </summary>
		public DataRow GetSeparateQuotaDataRow(DataRowView display) {
			byte band = (byte)display["band"];
			int ID = (int)display["id"];
			string[] strBand = new string[] { "Separate", "Quota" };
			return Ds.Tables[strBand[band]].Rows.Find(ID);
		}
		public DataRow GetSeparateRow(int fbid) {
			return Ds.Tables["Separate"].Rows.Find(fbid);
		}
		public DataRow GetQuotaRow(int zmid) {
			return Ds.Tables["Quota"].Rows.Find(zmid);
		}
		public DataRow GetDetailRow(int dtid) {
			return Ds.Tables["Detail"].Rows.Find(dtid);
		}
		public DataRow GetResolveRow(int rsid) {
			return Ds.Tables["Resolve"].Rows.Find(rsid);
		}

		/// <summary>
		/// Returns the current Collect rows with the given type, sorted by index; the caller should
		/// dispose the view.
		/// </summary>
		public DataView GetCollectView(string type) {
			return new DataView(Ds.Tables["Collect"], string.Format("type='{0}'", type), "index", DataViewRowState.CurrentRows);
		}

		/// <summary>
		/// Null is ignored. CalcGeneralQuota always runs first because CalcAdjustQuota adds onto
		/// the totals it writes; without that reset, the additions would pile up on each
		/// recalculation.
		/// </summary>
		public void CalcQuota(DataRow quota) {
			if (quota != null) {
				CalcGeneralQuota(quota);
				if (!(bool)quota["tzxm"]) {
					AdjustForQuotaChange((int)quota["zmid"]);
				} else {
					CalcAdjustQuota(quota);
				}
			}

		}

		/// <summary>
		/// Only detail rows with an empty jsjs count here. Their amounts are summed into labour,
		/// material and machine totals by clbz, scaled by the quota's coefficients and gcyl, and
		/// the bh and mc labels are rebuilt to show replacements and adjustments.
		/// </summary>
		private void CalcGeneralQuota(DataRow quota) {
			decimal rgf = 0, clf = 0, jxf = 0, jsf = 0;
			bool tzmx = false;
			bool tzrl = false;
			string days = "";
			DataRow hlojs = null;

			string filter = string.Format("zmid={0} And jsjs=''", quota["zmid"]);
			using (DataView dv = new DataView(Ds.Tables["Detail"], filter, "", DataViewRowState.CurrentRows)) {
				foreach (DataRowView drv in dv) {
					decimal cljg = (decimal)drv["cljg"], clyl = (decimal)drv["clyl"], amount = cljg * clyl;
					switch ((byte)drv["clbz"]) {
						case 1://人
							if ((bool)drv["iswz"]) {
								// With iswz set, the row's own rgf times clyl is used instead of
								// the price, rounded per row.
								rgf += decimal.Round((decimal)drv["rgf"] * clyl, 2, MidpointRounding.AwayFromZero);
							} else {
								rgf += amount;
							}
							break;
						case 2://仪
							jxf += amount;
							break;
						case 3://机
						case 6://混
							clf += amount;
							break;
						case 4://预
							// With isrs set, the row's rgf, clf and jxf are each multiplied by
							// clyl and spread over the three totals.
							if ((bool)drv["isrs"]) {
								rgf += (decimal)drv["rgf"] * clyl;
								clf += (decimal)drv["clf"] * clyl;
								jxf += (decimal)drv["jxf"] * clyl;
							} else {
								clf += amount;
							}
							break;
						case 7://主俺机
							// Only the last clbz 7 row is kept and used for jsf below.
							hlojs = drv.Row;
							break;
					}
					if ((byte)drv["clbz"] >= 7) {
						continue;
					}
					string blog = (string)drv["blog"];
					if (blog != "") {
						string[] blogFields = blog.Split(";".ToCharArray());
						// Index 5 holds the original clyl; a difference above 0.0001 marks the
						// quota as adjusted.
						if (Math.Abs((decimal)drv["clyl"] - Convert.ToDecimal(blogFields[5])) > 0.0001m) {
							tzmx = true;
						}
						// A changed clbh marks a replacement, and non-empty tpbh values are joined
						// with "/".
						if ((string)drv["clbh"] != Convert.ToString(blogFields[0])) {
							tzrl = true;
							if ((string)drv["tpbh"] != "") {
								days = days + (days == "" ? "" : "/") + (string)drv["tpbh"];
							}
						}
					}
				}
			}

			decimal rgxs = (decimal)quota["rgxs"];
			decimal clxs = (decimal)quota["clxs"];
			decimal jxxs = (decimal)quota["jxxs"];
			decimal ygsf = (decimal)quota["gcyl"];

			// Example: rgf 100, rgfc 5 and rgxs 1.1 give drgf 115.50; with gcyl 2, hrgf becomes
			// 231.00.
			quota["drgf"] = decimal.Round((rgf + (decimal)quota["rgfc"]) * rgxs, 2, MidpointRounding.AwayFromZero);
			quota["dclf"] = decimal.Round((clf + (decimal)quota["clfc"]) * clxs, 2, MidpointRounding.AwayFromZero);
			quota["djxf"] = decimal.Round((jxf + (decimal)quota["jxfc"]) * jxxs, 2, MidpointRounding.AwayFromZero);

			quota["hrgf"] = decimal.Round((decimal)quota["drgf"] * ygsf, 2, MidpointRounding.AwayFromZero);
			quota["hclf"] = decimal.Round((decimal)quota["dclf"] * ygsf, 2, MidpointRounding.AwayFromZero);
			quota["hjxf"] = decimal.Round((decimal)quota["djxf"] * ygsf, 2, MidpointRounding.AwayFromZero);

			if (hlojs != null) {
				string qfno = (string)quota["dedh"];
				if (qfno != "") {
					decimal jsxs = 0;
					// The text from index 2 of dedh picks the rate, so "XX17" gives "17". Any
					// other value leaves jsxs at 0.
					string dedhYear = qfno.Substring(2);
					if (dedhYear == "17") {
						jsxs = 0.16m;
						if ((byte)quota["zmlb"] == 5)
							jsxs = 0.056m;
						if ((byte)quota["zmlb"] == 6)
							jsxs = 0.240m;
					} else if (dedhYear == "24") {
						jsxs = 0.18m;
						if ((byte)quota["zmlb"] == 5)
							jsxs = 0.063m;
						if ((byte)quota["zmlb"] == 6)
							jsxs = 0.270m;
					}
					// Example: drgf 100 plus djxf 50 at jsxs 0.16 gives 24.00.
					decimal clyl = decimal.Round(((decimal)quota["drgf"] + (decimal)quota["djxf"]) * jsxs, 2, MidpointRounding.AwayFromZero);
					string[] originalVal = ((string)hlojs["blog"]).Split(";".ToCharArray());
					decimal originalCljg = Convert.ToDecimal(originalVal[5]);
					// A result within 0.02 of the blog's index-5 value is replaced by that value,
					// so small rounding differences leave the stored quantity unchanged.
					if (Math.Abs(clyl - originalCljg) < 0.02m) {
						clyl = originalCljg;
					}
					// The computed quantity is written back into the clbz 7 detail row itself.
					hlojs["clyl"] = clyl;
					jsf = clyl * (decimal)hlojs["cljg"];
				}
			}

			quota["dj"] = (decimal)quota["drgf"] + (decimal)quota["dclf"] + (decimal)quota["djxf"] + jsf;
			// dj adds jsf unrounded, while hj adds jsf times gcyl rounded to two places.
			quota["hj"] = (decimal)quota["hrgf"] + (decimal)quota["hclf"] + (decimal)quota["hjxf"] + decimal.Round(jsf * ygsf, 2, MidpointRounding.AwayFromZero);

			if (days != "") {
				days = "换" + days;
			}
			// Any coefficient other than 1 counts as an adjustment and is appended to the label;
			// rgxs 1.2 with days "换A" gives "换A/人工×1.2".
			if (rgxs != 1 || clxs != 1 || jxxs != 1) {
				tzmx = true;
				if (rgxs != 1) {
					days = days + (days == "" ? "" : "/") + string.Format("人工×{0}", rgxs);
				}
				if (clxs != 1) {
					days = days + (days == "" ? "" : "/") + string.Format("材料×{0}", clxs);
				}
				if (jxxs != 1) {
					days = days + (days == "" ? "" : "/") + string.Format("机械×{0}", jxxs);
				}
			}

			string bh = (string)quota["bh"];

			// One trailing marker is removed before a new one is added, so repeated recalculation
			// does not stack markers; 换 wins over 调.
			if (bh.EndsWith("换") || bh.EndsWith("调")) {
				bh = bh.Substring(0, bh.Length - 1);
				quota["bh"] = bh;
			}
			if (tzrl) {
				quota["bh"] = bh + "换";
			} else if (tzmx) {
				quota["bh"] = bh + "调";
			}

			string mc = (string)quota["mc"];
			// Everything from the first '[' is dropped, and the bracket is rebuilt from days.
			if (mc.Contains("[")) {
				int pos = mc.IndexOf("[");
				mc = mc.Substring(0, pos).Trim();
			}

			if (days != "") {
				quota["mc"] = mc + "[" + days + "]";
			} else {
				quota["mc"] = mc;
			}

			DataRow separate = quota.GetParentRow("SeparateQuota");
			separate["gather"] = true;
		}

		/// <summary>
		/// A one-row scratch table supplies named values (labour, material and machine totals, plus
		/// Zero), and each detail's jsjs text becomes the Formula column's expression, which is
		/// evaluated against that row.
		/// </summary>
		private void CalcAdjustQuota(DataRow adjust) {
			DataTable stabs = new DataTable();
			DataColumn dcFormula = stabs.Columns.Add("Formula", typeof(decimal));
			stabs.Columns.Add("人工费", typeof(decimal));
			stabs.Columns.Add("材料费", typeof(decimal));
			stabs.Columns.Add("机械费", typeof(decimal));
			stabs.Columns.Add("吊装机械费", typeof(decimal));
			stabs.Columns.Add("垂直机械费", typeof(decimal));
			stabs.Columns.Add("其它机械费", typeof(decimal));
			stabs.Columns.Add("Zero", typeof(decimal));
			DataRow dr = stabs.Rows.Add(0, 0, 0, 0, 0, 0, 0, 0);
			QuotaInfo bi = QuotaLib.QuotaInfoDictionary[(string)adjust["dedh"]];
			string strJxjx = bi.Jxjx;
			// A comma is added on both sides so each category code can be matched as ",n," and
			// does not match only part of a longer number.
			if (strJxjx.Length > 0) {
				// Example: Jxjx "3,5" becomes ",3,5,", so zmlb 3 matches ",3," but zmlb 13 does
				// not.
				strJxjx = "," + strJxjx + ",";
			}
			decimal rgf = 0, clf = 0, jxf = 0, djj = 0;
			string dedh = (string)adjust["dedh"];
			byte chao = (byte)adjust["chao"];
			string tzxx = adjust["tzxx"].ToString();
			string[] tzxxs = tzxx.Split(",".ToCharArray());
			// tzxx is a comma list of zmid values. A source counts only if it is present and not
			// deleted, is an ordinary quota, and has the same dedh and chao.
			foreach (string tzxm in tzxxs) {
				if (!string.IsNullOrEmpty(tzxm)) {
					DataRow drSource = Ds.Tables["Quota"].Rows.Find(Convert.ToInt32(tzxm));
					if (drSource != null && drSource.RowState != DataRowState.Deleted) {
						if (!(bool)drSource["tzxm"] && (string)drSource["dedh"] == dedh && (byte)drSource["chao"] == chao) {
							rgf += (decimal)drSource["hrgf"];
							clf += (decimal)drSource["hclf"];
							jxf += (decimal)drSource["hjxf"];
							// djj collects the machine cost of sources whose zmlb is listed in
							// Jxjx, and the same total fills both the lifting and the vertical
							// machine columns.
							if (strJxjx.Contains("," + drSource["zmlb"] + ",")) {
								djj += (decimal)drSource["hjxf"];
							}
						}
					}
				}
			}
			dr["人工费"] = rgf;
			dr["材料费"] = clf;
			dr["机械费"] = jxf;
			dr["吊装机械费"] = djj;
			dr["垂直机械费"] = djj;
			dr["其它机械费"] = jxf - djj;

			decimal hrgf = 0, hclf = 0, hjxf = 0;
			string filter = string.Format("zmid={0} And jsjs<>''", adjust["zmid"]);
			using (DataView dv = new DataView(Ds.Tables["Detail"], filter, "", DataViewRowState.CurrentRows)) {
				foreach (DataRowView drv in dv) {
					// An expression that cannot be set falls back to the Zero column, which
					// evaluates to 0.
					try {
						dcFormula.Expression = (string)drv["jsjs"];
					} catch {
						dcFormula.Expression = "Zero";
					}
					if (Convert.IsDBNull(dr["Formula"])) {
						continue;
					} else {
						// clyl is a percentage: a Formula of 1000 with clyl 5 gives 50.
						decimal amount = (decimal)dr["Formula"] * (decimal)drv["clyl"] / 100;
						// clbz 1 goes to labour and 2 to machine, 5 and 7 are ignored, and every
						// other value goes to material.
						switch ((byte)drv["clbz"]) {
							case 1:
								hrgf += amount;
								break;
							case 2:
								hjxf += amount;
								break;
							case 5:
							case 7:
								break;
							default:
								hclf += amount;
								break;
						}
					}
				}
				hrgf = decimal.Round(hrgf, 2, MidpointRounding.AwayFromZero);
				hclf = decimal.Round(hclf, 2, MidpointRounding.AwayFromZero);
				hjxf = decimal.Round(hjxf, 2, MidpointRounding.AwayFromZero);
				// These add onto the hrgf, hclf, hjxf and hj values just written by
				// CalcGeneralQuota.
				adjust["hrgf"] = (decimal)adjust["hrgf"] + hrgf;
				adjust["hclf"] = (decimal)adjust["hclf"] + hclf;
				adjust["hjxf"] = (decimal)adjust["hjxf"] + hjxf;
				adjust["hj"] = (decimal)adjust["hj"] + hrgf + hclf + hjxf;
				DataRow separate = adjust.GetParentRow("SeparateQuota");
				separate["gather"] = true;
			}

		}

		/// <summary>
		/// 用于在定额主材更换时上级定额进行刷新
		/// </summary>
		private void AdjustForQuotaChange(int changedZmid) {
			// Each adjusting quota whose tzxx contains changedZmid as a whole token is recomputed.
			// When changedZmid is zero or negative, pos stays 0, so every adjusting quota is
			// recomputed.
			using (DataView dv = new DataView(Ds.Tables["Quota"], "tzxm = true", "", DataViewRowState.CurrentRows)) {
				foreach (DataRowView drv in dv) {
					string[] quotaLogs = drv["tzxx"].ToString().Split(",".ToCharArray());
					int pos = 0;
					if (changedZmid > 0) {
						pos = Array.IndexOf(quotaLogs, changedZmid.ToString());
					}
					if (pos > -1) {
						CalcGeneralQuota(drv.Row);
						CalcAdjustQuota(drv.Row);
					}
				}
			}
		}

		/// <summary>
		/// For clbz 4, every resolve child counts by type; for clbz 2, only children with clbz 1 or
		/// 3 count and the existing jxf is kept. Rows with any other clbz skip straight to the
		/// quota recalculation.
		/// </summary>
		private void CalcPrice(DataRow detail) {
			if ((byte)detail["clbz"] == 4) {
				decimal rgf = 0, clf = 0, jxf = 0;
				foreach (DataRow resolve in detail.GetChildRows("DetailResolve")) {
					switch ((byte)resolve["clbz"]) {
						case 1:
							rgf += (decimal)resolve["cljg"] * (decimal)resolve["clyl"];
							break;
						case 2:
							jxf += (decimal)resolve["cljg"] * (decimal)resolve["clyl"];
							break;
						default:
							clf += (decimal)resolve["cljg"] * (decimal)resolve["clyl"];
							break;
					}
				}
				detail["rgf"] = decimal.Round(rgf, 2, MidpointRounding.AwayFromZero);
				detail["clf"] = decimal.Round(clf, 2, MidpointRounding.AwayFromZero);
				detail["jxf"] = decimal.Round(jxf, 2, MidpointRounding.AwayFromZero);
				// The price is the sum of the rounded parts, so a material total of 10.005 adds
				// 10.01.
				detail["cljg"] = (decimal)detail["rgf"] + (decimal)detail["clf"] + (decimal)detail["jxf"];
			} else if ((byte)detail["clbz"] == 2) {
				decimal rgf = 0, clf = 0;
				foreach (DataRow row in detail.GetChildRows("DetailResolve")) {
					if ((byte)row["clbz"] == 1) {//人
						rgf += (decimal)row["cljg"] * (decimal)row["clyl"];
					} else if ((byte)row["clbz"] == 3) {//机
						clf += (decimal)row["cljg"] * (decimal)row["clyl"];
					}
				}
				detail["rgf"] = decimal.Round(rgf, 2, MidpointRounding.AwayFromZero);
				detail["clf"] = decimal.Round(clf, 2, MidpointRounding.AwayFromZero);
				detail["cljg"] = (decimal)detail["rgf"] + (decimal)detail["clf"] + (decimal)detail["jxf"];
			}

			CalcQuota(detail.GetParentRow("QuotaDetail"));
		}

		/// <summary>
		/// For clbz 4 with isrs, the price is the sum of the children's price times quantity. For
		/// clbz 2, it is the blog's original price plus the children's price differences: original
		/// 50 and a child priced 12 against ysjg 10 with clyl 3 give 56.
		/// </summary>
		private void CalcAgain(DataRow resolve) {
			if ((byte)resolve["clbz"] == 4 && (bool)resolve["isrs"]) {
				decimal cljg = 0;
				foreach (DataRow row in resolve.GetChildRows("ResolveAgain")) {
					cljg += (decimal)row["cljg"] * (decimal)row["clyl"];
				}
				resolve["cljg"] = decimal.Round(cljg, 2, MidpointRounding.AwayFromZero);
			} else if ((byte)resolve["clbz"] == 2) {
				decimal dltV = 0;
				foreach (DataRow row in resolve.GetChildRows("ResolveAgain")) {
					dltV += ((decimal)row["cljg"] - (decimal)row["ysjg"]) * (decimal)row["clyl"];
				}
				DetailOriginalValue dov = GetDetailOriginalValue(resolve);
				resolve["cljg"] = dov.Cljg + decimal.Round(dltV, 2, MidpointRounding.AwayFromZero);
			}
			CalcPrice(resolve.GetParentRow("DetailResolve"));
		}

		/// <summary>
		/// Only Separate rows with gather set are re-summed from their quota children. Every row is
		/// then bucketed by dedh: "C" feeds c1–c3, "B" feeds b, and all others feed a1–a3.
		/// </summary>
		public void Gather() {
			decimal rgf = 0, clf = 0, jxf = 0, hj = 0, rgf3 = 0, clf3 = 0, jxf3 = 0;
			using (DataView dvSeparate = new DataView(Ds.Tables["Separate"], "", "", DataViewRowState.CurrentRows)) {
				foreach (DataRowView drv in dvSeparate) {
					if ((bool)drv["gather"]) {
						decimal hjv = 0;
						decimal rgfv = 0, clfv = 0, jxfv = 0;
						using (DataView dvQuota = drv.CreateChildView("SeparateQuota")) {
							foreach (DataRowView drvQuota in dvQuota) {
								hjv = hjv + (decimal)drvQuota["hj"];
								rgfv = rgfv + (decimal)drvQuota["hrgf"];
								clfv = clfv + (decimal)drvQuota["hclf"];
								jxfv = jxfv + (decimal)drvQuota["hjxf"];
							}
						}
						drv["hj"] = hjv;
						drv["hrgf"] = rgfv;
						drv["hclf"] = clfv;
						drv["hjxf"] = jxfv;
						drv["gather"] = false;
					}
					switch ((string)drv["dedh"]) {
						case "C":
							rgf3 += (decimal)drv["hrgf"];
							clf3 += (decimal)drv["hclf"];
							jxf3 += (decimal)drv["hjxf"];
							break;
						case "B":
							hj += (decimal)drv["hrgf"] + (decimal)drv["hclf"] + (decimal)drv["hjxf"];
							break;
						default:
							rgf += (decimal)drv["hrgf"];
							clf += (decimal)drv["hclf"];
							jxf += (decimal)drv["hjxf"];
							break;
					}
				}
			}

			Ds.Tables["Info"].Rows[0]["a1"] = rgf;
			Ds.Tables["Info"].Rows[0]["a2"] = clf;
			Ds.Tables["Info"].Rows[0]["a3"] = jxf;
			Ds.Tables["Info"].Rows[0]["a"] = rgf + clf + jxf;
			Ds.Tables["Info"].Rows[0]["b"] = hj;
			Ds.Tables["Info"].Rows[0]["c1"] = rgf3;
			Ds.Tables["Info"].Rows[0]["c2"] = clf3;
			Ds.Tables["Info"].Rows[0]["c3"] = jxf3;
			Ds.Tables["Info"].Rows[0]["c"] = rgf3 + clf3 + jxf3;
			// The a123 text is the three a totals with two decimals each, separated by " / ".
			Ds.Tables["Info"].Rows[0]["a123"] = string.Format("{0:N2}元 / {1:N2}元 / {2:N2}元", rgf, clf, jxf);
			NeedAnalyse = true;
		}

		public void ZhfyInside() {
			// When Zhfy is set, every clbz 7 detail row gets price 0, otherwise 1; the flag is
			// then flipped and WholeCalc is called.
			decimal cljg = Zhfy ? 0 : 1;
			string filter = "clbz=7";
			using (DataView dv = new DataView(Ds.Tables["Detail"], filter, "", DataViewRowState.CurrentRows)) {
				foreach (DataRowView drv in dv) {
					drv["cljg"] = cljg;
				}
			}

			Zhfy = !Zhfy;
			WholeCalc();
		}
	}
}
