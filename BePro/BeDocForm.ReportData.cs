/*
 * Fills a LocalReport's parameters from the current document's fields and the form's checkboxes,
 * and passes report nodes on to table filling. SetReportParameters asks the report which
 * parameters it declares and sets only those whose names match a case, so names it does not know
 * are skipped. Money and area values are sent as fixed two-decimal strings, and three amounts are
 * sent as whole hundredths padded to 13 characters. Material totals are summed from the dataset's
 * Combine table, and the multi-value name parameters come from at most ten child nodes of the
 * loaded node.
 */
using System;
using System.Data;
using System.Windows.Forms;
using TelneLix;
using FlexCell;
using System.Data.Common;
using Microsoft.Reporting.WinForms;
using System.Data.SqlClient;

namespace BePro
{
	internal partial class BeDocForm : Form, IMessageFilter
	{
		public void SetReportParameters(LocalReport report)
		{
			ReportParameterInfoCollection reportParameterInfoCollection = report.GetParameters();

			// Each declared parameter gets its own SetParameters call, so a report that declares
			// none of these names receives no values.
			foreach (ReportParameterInfo reportParameterInfo in reportParameterInfoCollection)
			{
				switch (reportParameterInfo.Name)
				{
					case "gcmc":
						report.SetParameters(new ReportParameter("gcmc", foBeDoc.Gcmc));
						break;

					case "fmbt":
						string[] zym = { "土建", "装饰", "安装", "市政", "园林绿化", "矿山" };
						string fmbt = foBeDoc.Zdbt;

						// When the checkbox is unchecked, the stored Zdbt title is replaced by one
						// built from the document's flags.
						if (!chkNameTitle.Checked)
						{
							if (foBeDoc.Dwgc)
							{
								// Zybh is cast to int to index zym, so a value of 0 picks its
								// first entry, which is followed by 工程 and Wjlb.
								fmbt = $"{zym[(int)foBeDoc.Zybh]}工程{foBeDoc.Wjlb}";
							}
							else
							{
								fmbt = $"建筑工程{foBeDoc.Wjlb}";
							}
						}

						report.SetParameters(new ReportParameter("fmbt", fmbt));
						break;

					case "demc":
						string strDemc1 = "";
						// An unknown Dedh code yields an empty name instead of a dictionary lookup
						// failure.
						if (QuotaLib.QuotaInfoDictionary.ContainsKey(foBeDoc.Dedh))
						{
							strDemc1 = QuotaLib.QuotaInfoDictionary[foBeDoc.Dedh].Demc;
						}
						report.SetParameters(new ReportParameter("demc", strDemc1));
						break;

					case "jsdw":
						report.SetParameters(new ReportParameter("jsdw", foBeDoc.Jsdw));
						break;

					case "sgqy":
						report.SetParameters(new ReportParameter("sgqy", foBeDoc.Sgqy));
						break;

					case "zbmc":
						report.SetParameters(new ReportParameter("zbmc", foBeDoc.Zbmc));
						break;

					case "jzmj":
						// A zero area is sent as an empty string rather than 0.00.
						string strJzmj = foBeDoc.Jzmj == 0m ? "" : $"{foBeDoc.Jzmj:F2}";
						report.SetParameters(new ReportParameter("jzmj", strJzmj));
						break;

					case "zbdw":
						report.SetParameters(new ReportParameter("zbdw", foBeDoc.Zbdw));
						break;

					case "gczj":
                        report.SetParameters(new ReportParameter("gczj", $"{foBeDoc.Zzj:F2}"));
                        break;

					case "jjzb":
                        // The ratio is computed only when the area is positive, which avoids
                        // division by zero; e.g. Zzj 500000 and Jzmj 200 give "2500.00".
                        string strJjzb = foBeDoc.Jzmj <= 0m ? "" : $"{(foBeDoc.Zzj / foBeDoc.Jzmj):F2}";
						report.SetParameters(new ReportParameter("jjzb", strJjzb));
						break;

					case "bzdw":
						report.SetParameters(new ReportParameter("bzdw", foBeDoc.Bzdw));
						break;

					case "shdw":
						report.SetParameters(new ReportParameter("shdw", foBeDoc.Shdw));
						break;

					case "sddw":
						report.SetParameters(new ReportParameter("sddw", foBeDoc.Sddw));
						break;

					case "beiz":
						report.SetParameters(new ReportParameter("beiz", "备注：" + foBeDoc.Beiz));
						break;

					case "bdbh":
						report.SetParameters(new ReportParameter("bdbh", foBeDoc.Bdbh));
						break;

					case "bzje":
						// The amount goes out as whole hundredths right-aligned in 13 characters;
						// e.g. 1234.56 becomes "123456" with seven leading spaces, and zero
						// becomes 13 spaces.
						string strBzje = (foBeDoc.Bzje == 0m) ? "" : $"{foBeDoc.Bzje * 100:F0}";
						report.SetParameters(new ReportParameter("bzje", strBzje.PadLeft(13)));
						break;

					case "shje":
						string strShje = (foBeDoc.Shje == 0m) ? "" : $"{foBeDoc.Shje * 100:F0}";
						report.SetParameters(new ReportParameter("shje", strShje.PadLeft(13)));
						break;

					case "sdje":
						string strSdje = (foBeDoc.Sdje == 0m) ? "" : $"{foBeDoc.Sdje * 100:F0}";
						report.SetParameters(new ReportParameter("sdje", strSdje.PadLeft(13)));
						break;


					case "gcxz":
						report.SetParameters(new ReportParameter("gcxz", foBeDoc.Gcxz));
						break;

					case "glms":
						report.SetParameters(new ReportParameter("glms", foBeDoc.Glms));
						break;

					case "zjly":
						report.SetParameters(new ReportParameter("zjly", foBeDoc.Zjly));
						break;

					case "dyrq":
						string strDate = DateTime.Today.ToLongDateString();
						report.SetParameters(new ReportParameter("dyrq", strDate));
						break;

					case "today":
						//系统日期
						string strSysDate = chkPrintDate.Checked ? $"{DateTime.Today.ToLongDateString()}" : "";
						report.SetParameters(new ReportParameter("today", strSysDate));
						break;

					case "yshbs":
						string yshs = chkPrintSoft.Checked ? "〈预算好帮手制作〉" : "";
						report.SetParameters(new ReportParameter("yshbs", yshs));
						break;

					case "a":
						report.SetParameters(new ReportParameter("a", $"{foBeDoc.A:F2}"));
						break;

					case "a1":
						report.SetParameters(new ReportParameter("a1", $"{foBeDoc.A1:F2}"));
						break;

					case "a2":
						report.SetParameters(new ReportParameter("a2", $"{foBeDoc.A2:F2}"));
						break;

					case "a3":
						report.SetParameters(new ReportParameter("a3", $"{foBeDoc.A3:F2}"));
						break;

					case "cc":
						report.SetParameters(new ReportParameter("cc", $"{foBeDoc.Cc:F2}"));
						break;

					case "qtf":
						report.SetParameters(new ReportParameter("qtf", $"{foBeDoc.Qtf:F2}"));
						break;

					case "sbf":
						report.SetParameters(new ReportParameter("sbf", $"{foBeDoc.Sbf:F2}"));
						break;

					case "zcf":
						decimal zcf = 0m;

						// The filter keeps current rows flagged iszc with nonzero clyl, ordered by
						// xhao; rows deleted from the table are not counted.
						using (DataView dv = new DataView(foBeDoc.Ds.Tables["Combine"], "iszc=true And clyl<>0", "xhao", DataViewRowState.CurrentRows))
						{
							foreach (DataRowView row in dv)
							{
								// Each line amount is rounded to two places away from zero before
								// it is added, so the total is a sum of rounded amounts; e.g.
								// 0.125 counts as 0.13.
								zcf += Math.Round((decimal)row["clyl"] * (decimal)row["scjg"], 2, MidpointRounding.AwayFromZero);
							}
						}

						report.SetParameters(new ReportParameter("zcf", $"{zcf:F2}"));
						break;

					case "jgf":
						decimal jgf = 0m;

						// The same summation as the zcf case, but over rows flagged isjg.
						using (DataView dv = new DataView(foBeDoc.Ds.Tables["Combine"], "isjg=true And clyl<>0", "xhao", DataViewRowState.CurrentRows))
						{
							foreach (DataRowView row in dv)
							{
								jgf += Math.Round((decimal)row["clyl"] * (decimal)row["scjg"], 2, MidpointRounding.AwayFromZero);
							}
						}

						report.SetParameters(new ReportParameter("jgf", $"{jgf:F2}"));
						break;

					case "gcmcs":
						//单位工程返回最多10个工程名称和预算价
						string[] gcmc = { "", "", "", "", "", "", "", "", "", "" };
						// All four arrays keep ten slots, so slots for nodes that do not exist are
						// sent as empty strings.
						string[] bzjs = { "", "", "", "", "", "", "", "", "", "" };
						string[] shjs = { "", "", "", "", "", "", "", "", "", "" };
						string[] hjjs = { "", "", "", "", "", "", "", "", "", "" };

						// i is the next slot to fill; the check after i++ stops the loop once ten
						// nodes are stored.
						int i = 0;
						foreach (EngineeringNode node in foLoadingNode.Nodes)
						{
							gcmc[i] = node.Gcmc;
							decimal[] xmdm = foManager.GetDecimalInfos(node, "bzje", "shje");

							if (xmdm[0] != 0) bzjs[i] = $"{xmdm[0]:F2}";
							if (xmdm[1] != 0) shjs[i] = $"{xmdm[1]:F2}";

							// The difference is shown only when shje is nonzero and the result is
							// nonzero; e.g. 1000 and 950 give "50.00".
							if (xmdm[1] != 0)
							{
								decimal dmhj = xmdm[0] - xmdm[1];
								if (dmhj != 0) hjjs[i] = $"{dmhj:F2}";
							}

							i++;

							if (i > 9) break;
						}

						//单位工程名称
						report.SetParameters(new ReportParameter("gcmcs", gcmc));
						report.SetParameters(new ReportParameter("bzjes", bzjs));
						report.SetParameters(new ReportParameter("shjes", shjs));
						report.SetParameters(new ReportParameter("hjjes", hjjs));
						break;
				}
			}
		}

		//报表子表
		internal void FillReportTable(ReportNode reportNode)
		{
			// A null Tag is passed as an empty string to the two-argument overload.
			string tag = (reportNode.Tag == null) ? "" : reportNode.Tag.ToString();
			FillReportTable(reportNode.Table, tag);
		}
	}
}
