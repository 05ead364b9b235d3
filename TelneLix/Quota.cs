/*
 * Reads a quota library stored in a Jet database file and turns its tables into catalogue trees,
 * quota item lists, material lists and fully assembled quota items. The constructor opens one
 * OleDbConnection, every query method reuses it, and Dispose closes it, so all calls must come
 * between construction and Dispose. FindQuotaItem is the main path: it splits a composite code
 * into parts, looks each part up in deb, sums the weighted costs, merges the parts' hlb material
 * rows, applies hsb replacements, renames the result from Xmmcb, and attaches sub-item lists
 * through Fjxs and Erxs. Catalogue methods load deml rows into a DataTable and build the node tree
 * by following parent ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.IO;
using System.Data;

namespace TelneLix
{
	public class Quota : IDisposable
	{
		/// <summary>
		/// Opened in the constructor and closed only by Dispose; every method below builds its
		/// commands on this one connection.
		/// </summary>
		private OleDbConnection connection;

		public Quota(QuotaInfo quotaInfo)
		{
			QuotaInfo = quotaInfo;
			// The path in QuotaInfo.File becomes the Jet 4.0 data source, and Open here makes
			// construction throw if the file cannot be opened.
			string connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + QuotaInfo.File + ";";
			connection = new OleDbConnection(connectionString);
			connection.Open();
		}

		public QuotaInfo QuotaInfo { get; private set; }

		public string Dedh
		{
			get { return QuotaInfo.Dedh; }
		}

		/// <summary>
		/// The root node has Mlid 0, so the recursion starts from rows whose parent is 0. Rows with
		/// mllx 4 are always dropped, mllx 3 is also dropped when Dedh contains "Az" or "Sz", and
		/// mllx 0 is dropped when ContainText is false; for example, an "Az" library with
		/// ContainText false gives "... mllx &lt;&gt; 4 AND mllx &lt;&gt; 3 AND mllx &lt;&gt; 0".
		/// </summary>
		public QuotaCatalogueNode QuotaCatalogue(bool ContainText)
		{
			QuotaCatalogueNode rootNode = new QuotaCatalogueNode("目录", Dedh, 0, QuotaCatalogueNodeType.Text);

			string commandText = "SELECT * FROM deml WHERE mllx <> 4";
			if (Dedh.Contains("Az") || Dedh.Contains("Sz"))
			{
				commandText = commandText + " AND mllx <> 3";
			}
			if (!ContainText)
			{
				commandText = commandText + " AND mllx <> 0";
			}

			DataTable catalogueTable = new DataTable("catalogue");
			using (OleDbCommand cmd = new OleDbCommand(commandText, connection))
			{
				using (OleDbDataReader rdr = cmd.ExecuteReader())
				{
					catalogueTable.Load(rdr, LoadOption.OverwriteChanges);
				}
			}
			// The filter in RecurseCatalogueNode uses ParentID, so each table passed to it gets
			// the same rename; AddCatalogueNode does this too.
			catalogueTable.Columns["Parent"].ColumnName = "ParentID";

			RecurseCatalogueNode(rootNode, catalogueTable);
			// Only first-level nodes are checked. One that got no children and has Have false is
			// given a second, unfiltered load of its direct children through AddCatalogueNode.
			foreach(QuotaCatalogueNode node in rootNode.Nodes)
			{
				if ((node.Nodes.Count == 0) && (node.Have == false))
				{
					AddCatalogueNode(node);
				}
			}
			
			return rootNode;
		}

		/// <summary>
		/// Depth-first: each row whose ParentID equals node.Mlid, in ID order, becomes a child and
		/// is then expanded itself. The parent links must form a tree, because a row that is its
		/// own ancestor would recurse without end.
		/// </summary>
		private void RecurseCatalogueNode(QuotaCatalogueNode node, DataTable catalogue)
		{
			string filter = string.Format("ParentID = {0}", node.Mlid);
			using (DataView view = new DataView(catalogue, filter, "ID", DataViewRowState.CurrentRows))
			{
				foreach (DataRowView dataRowView in view)
				{
					string nodeText = dataRowView["mlmc"].ToString().Trim();
					int mlid = Convert.ToInt32(dataRowView["ID"]);
					// This unboxing cast works only when the boxed mllx value has exactly the
					// enum's underlying type; any other stored type throws InvalidCastException.
					QuotaCatalogueNodeType type = (QuotaCatalogueNodeType) dataRowView["mllx"];
					QuotaCatalogueNode childNode = new QuotaCatalogueNode(nodeText, node.Dedh, mlid, type);
					childNode.Have = Convert.ToBoolean(dataRowView["have"]);
					// The chao value is kept in Volume, and BasicGljList later uses it as the clbz
					// filter.
					childNode.Volume = Convert.ToInt32(dataRowView["chao"]);
					childNode.Name = string.Format("{0}", mlid);
					node.Nodes.Add(childNode);
					RecurseCatalogueNode(childNode, catalogue);
				}
			}
		}

		/// <summary>
		/// The table holds only rows whose parent is node.Mlid, so the recursion below adds exactly
		/// one level of children: the recursion into each new child finds no rows. No mllx filter
		/// is applied here.
		/// </summary>
		public void AddCatalogueNode(QuotaCatalogueNode node)
		{
			DataTable catalogueTable = new DataTable("catalogue");
			using (OleDbCommand cmd = new OleDbCommand("SELECT * FROM deml WHERE parent = @mlid", connection))
			{
				cmd.Parameters.Add("@mlid", OleDbType.Integer).Value = node.Mlid;
				using (OleDbDataReader rdr = cmd.ExecuteReader())
				{
					catalogueTable.Load(rdr, LoadOption.OverwriteChanges);
				}
			}
			catalogueTable.Columns["Parent"].ColumnName = "ParentID";

			RecurseCatalogueNode(node, catalogueTable);
		}

		/// <summary>
		/// Joins dezy twice, once for deb.gznr and once for deb.xmzs, and returns the joined zynr
		/// text under the aliases gznr and xmzs that WriteBasicQuotaItem reads.
		/// </summary>
		public List<BasicQuotaItem> BasicQuotaItemList(QuotaCatalogueNode catalogueNode)
		{
			List<BasicQuotaItem> basicQuotaItemList = new List<BasicQuotaItem>();

			string commandText = "SELECT *,A.zynr AS gznr,B.zynr AS xmzs FROM (deb LEFT JOIN dezy AS A ON deb.gznr = A.zyid) LEFT JOIN dezy AS B ON deb.xmzs = B.zyid WHERE mlid = @mlid ORDER BY deb.id";
			using (OleDbCommand cmd = new OleDbCommand(commandText, connection))
			{
				cmd.Parameters.Add("@mlid", OleDbType.Integer).Value = catalogueNode.Mlid;
				using (OleDbDataReader rdr = cmd.ExecuteReader())
				{
					while (rdr.Read())
					{
						BasicQuotaItem basicQuotaItem = WriteBasicQuotaItem(rdr);
						basicQuotaItemList.Add(basicQuotaItem);
					}
				}
			}

			return basicQuotaItemList;
		}

		/// <summary>
		/// The trimmed word is wrapped in % so that LIKE matches it anywhere in xmmc. The results
		/// are not sorted, and a null word throws at Trim.
		/// </summary>
		public List<BasicQuotaItem> FindQuotaByWord(string word)
		{
			List<BasicQuotaItem> basicQuotaItemList = new List<BasicQuotaItem>();

			string commandText = "SELECT *,A.zynr AS gznr,B.zynr AS xmzs FROM (deb LEFT JOIN dezy AS A ON deb.gznr = A.zyid) LEFT JOIN dezy AS B ON deb.xmzs = B.zyid WHERE xmmc LIKE @word";
			using (OleDbCommand cmd = new OleDbCommand(commandText, connection))
			{
				cmd.Parameters.Add("@word", OleDbType.Char).Value = "%" + word.Trim() + "%";
				using (OleDbDataReader rdr = cmd.ExecuteReader())
				{
					while (rdr.Read())
					{
						BasicQuotaItem basicQuotaItem = WriteBasicQuotaItem(rdr);
						basicQuotaItemList.Add(basicQuotaItem);
					}
				}
			}

			return basicQuotaItemList;
		}

		/// <summary>
		/// Maps the row the reader is positioned on; callers must have called Read first.
		/// </summary>
		private BasicQuotaItem WriteBasicQuotaItem(OleDbDataReader reader)
		{
			BasicQuotaItem basicQuotaItem = new BasicQuotaItem(Dedh);
			basicQuotaItem.Debh = reader["debh"].ToString().Trim();
			basicQuotaItem.Xmmc = reader["xmmc"].ToString().Trim();
			basicQuotaItem.Dedw = reader["dedw"].ToString().Trim();
			basicQuotaItem.Derg = Convert.ToDecimal(reader["derg"]);
			basicQuotaItem.Decl = Convert.ToDecimal(reader["decl"]);
			basicQuotaItem.Dejx = Convert.ToDecimal(reader["dejx"]);
			// If the zhfy column is missing or its value does not convert, for example DBNull, the
			// exception is swallowed and Zhfy keeps its initial value.
			try 
			{
				basicQuotaItem.Zhfy = Convert.ToDecimal(reader["zhfy"]);
			}
			catch { }
			basicQuotaItem.Gznr = reader["gznr"].ToString().Trim();
			basicQuotaItem.Xmzs = reader["xmzs"].ToString().Trim();
			basicQuotaItem.Deid = Convert.ToInt32(reader["ID"]);
			basicQuotaItem.Isys = Convert.ToBoolean(reader["isys"]);

			return basicQuotaItem;
		}

		public List<BasicGlj> BasicGljList(QuotaCatalogueNode catalogueNode)
		{
			List<BasicGlj> basicGljList = new List<BasicGlj>();

			// Only Glj-type nodes return materials. Any other node type gets an empty list without
			// a query.
			if (catalogueNode.Type == QuotaCatalogueNodeType.Glj)
			{
				string commandText = "SELECT * FROM clb WHERE clbz = @clbz";
				using (OleDbCommand cmd = new OleDbCommand(commandText, connection))
				{
					cmd.Parameters.Add("@clbz", OleDbType.Integer).Value = catalogueNode.Volume;
					using (OleDbDataReader rdr = cmd.ExecuteReader())
					{
						while (rdr.Read())
						{
							BasicGlj basicGlj = new BasicGlj(rdr["clbh"].ToString());
							basicGlj.Clmc = rdr["clmc"].ToString().Trim();
							basicGlj.Cldw = rdr["cldw"].ToString().Trim();
							basicGlj.Cljg = Convert.ToDecimal(rdr["cljg"]);
							basicGlj.Clbz = Convert.ToByte(rdr["clbz"]);
							basicGlj.Iswz = Convert.ToBoolean(rdr["iswz"]);
							basicGljList.Add(basicGlj);
						}
					}
				}
			}

			return basicGljList;
		}

		/// <summary>
		/// Unlike FindQuotaByWord, the keyword is not trimmed before it is wrapped in %.
		/// </summary>
		public List<BasicGlj> BasicGljList(string keyword)
		{
			List<BasicGlj> basicGljList = new List<BasicGlj>();

			string commandText = "SELECT * FROM clb WHERE clmc Like @keyword";
			using (OleDbCommand cmd = new OleDbCommand(commandText, connection))
			{
				cmd.Parameters.Add("@keyword", OleDbType.LongVarChar).Value = "%" + keyword + "%";
				using (OleDbDataReader rdr = cmd.ExecuteReader())
				{
					while (rdr.Read())
					{
						BasicGlj basicGlj = new BasicGlj(rdr["clbh"].ToString());
						basicGlj.Clmc = rdr["clmc"].ToString().Trim();
						basicGlj.Cldw = rdr["cldw"].ToString().Trim();
						basicGlj.Cljg = Convert.ToDecimal(rdr["cljg"]);
						basicGlj.Clbz = Convert.ToByte(rdr["clbz"]);
						basicGlj.Iswz = Convert.ToBoolean(rdr["iswz"]);
						basicGljList.Add(basicGlj);
					}
				}
			}

			return basicGljList;
		}

		/// <summary>
		/// Walks up the parent links from mlid, pushing each id. The walk stops when a parent is 0
		/// or less, or when the id has no row, because a null scalar converts to 0. For example, 57
		/// → 12 → 3 → 0 pushes 57, 12 and 3, so popping gives 3, 12, 57 from the top down. An input
		/// of 0 or less gives an empty stack.
		/// </summary>
		public Stack<int> GetDemlPath(int mlid)
		{
			Stack<int> demlPath = new Stack<int>();

			string commandText = "SELECT parent FROM deml WHERE id = @mlid";
			using (OleDbCommand cmd = new OleDbCommand(commandText, connection))
			{
				// One parameter object is created and only its Value changes, so the same command
				// is re-run at each step.
				OleDbParameter mlidPara = cmd.Parameters.Add("@mlid", OleDbType.Integer);
				while (mlid > 0)
				{
					demlPath.Push(mlid);
					mlidPara.Value = mlid;
					mlid = Convert.ToInt32(cmd.ExecuteScalar());
				}
			}

			return demlPath;
		}

		/// <summary>
		/// Input codes are joined by "+" for addition and "--" for subtraction, with an optional
		/// "*rate". The "--" is first rewritten to "+-" so one split on '+' separates all parts.
		/// For example, "A1--B2*3" becomes parts "A1" and "-B2*3".
		/// </summary>
		public QuotaItem FindQuotaItem(string debh, bool isss, bool istd)
		{
			QuotaItem quotaItem = null;
            
            // This local shadows the QuotaInfo property. It is looked up in
            // QuotaLib.QuotaInfoDictionary by Dedh, which throws if the key is missing.
            QuotaInfo  	QuotaInfo;
            
			QuotaInfo = QuotaLib.QuotaInfoDictionary[Dedh];
			bool issame = false;
			bool tdsame = false;
			// issame is true only when Kzsl is set and the requested isss differs from the
			// library's Isss; tdsame works the same way with Kzcd and Istd. They switch on the hsb
			// replacements further down.
			if (QuotaInfo.Kzsl)
			{
				issame = !(QuotaInfo.Isss == isss);
			}
			if (QuotaInfo.Kzcd)
			{
				tdsame = !(QuotaInfo.Istd == istd);
			}
			
			debh = debh.Replace("--", "+-");
			int riseCount = 0;
			decimal resultRgf = 0;
			decimal resultClf = 0;
			decimal resultJxf = 0;
			decimal resultZhfy = 0;
			string mainDebh = string.Empty;
			string assiDebh = string.Empty;
			bool isSub = false;
			decimal rate = 1;
			string resultDebh = string.Empty;
			string[] itemProductArray = debh.Split('+');
			
			foreach (string itemProduct in itemProductArray)
			{
				// 处理增减状态与配置比率
				string itemDebh = itemProduct;
				// A leading '-' marks subtraction. Text after '*' is parsed as a decimal using the
				// current culture and throws on non-numeric text. "-B2*3" gives itemDebh "B2" and
				// itemRate -3.
				bool itemSub = itemProduct.StartsWith("-");
				if (itemSub)
				{
					itemDebh = itemProduct.Substring(1);
				}
				decimal itemRate = 1;
				int ratePos = itemDebh.IndexOf("*");
				
				if (ratePos > -1)
				{
					itemRate = Convert.ToDecimal(itemDebh.Substring(ratePos + 1));
					itemDebh = itemDebh.Substring(0, ratePos);
				}
				itemRate = itemRate * (itemSub ? -1 : 1);
				
				int deid = -1;
				using (OleDbCommand cmd = new OleDbCommand("SELECT *, A.zynr AS xmzs FROM (deb LEFT JOIN dezy AS A ON deb.xmzs = A.zyid) WHERE Debh = @Debh", connection))
				{
					cmd.Parameters.Add("@Debh", OleDbType.Char, 12).Value = itemDebh;
					using (OleDbDataReader rdr = cmd.ExecuteReader())
					{
						// A code with no deb row leaves deid at -1, so the part adds nothing and
						// does not count in riseCount.
						if (rdr.Read())
						{
							deid = Convert.ToInt32(rdr["ID"]);
							byte chao = AskChao(Convert.ToInt32(rdr["mlid"]));
							// The first part found creates the item and fixes the Dedw, Chao and
							// Tzxm values that every later part must match.
							if (riseCount == 0) 
							{
								quotaItem = new QuotaItem(Dedh);
								quotaItem.Xjws = QuotaInfo.Xjws;
								quotaItem.Deid = deid;
								quotaItem.Qdbh = rdr["bm"].ToString().Trim();
								quotaItem.Mlid = Convert.ToInt32(rdr["mlid"]);
								quotaItem.Xmmc = rdr["xmmc"].ToString().Trim();
								quotaItem.Dedw = rdr["dedw"].ToString().Trim();
								quotaItem.Zmlb = Convert.ToByte(rdr["zmlb"] is System.DBNull ? 0 : rdr["zmlb"]);
								quotaItem.Csxm = Convert.ToBoolean(rdr["csxm"]);
								quotaItem.Tzxm = Convert.ToBoolean(rdr["tzxm"]);
								quotaItem.Chao = chao;
								quotaItem.Rate = itemRate;
								quotaItem.Isys = Convert.ToBoolean(rdr["isys"]);
								quotaItem.Xmzs = rdr["xmzs"].ToString().Trim();
							}
							else
							{
								// A later part that does not match ends the whole parts loop, not
								// just this part. Totals and materials already gathered are kept.
								if ((rdr["dedw"].ToString().Trim() != quotaItem.Dedw) || (chao != quotaItem.Chao) || (Convert.ToBoolean(rdr["tzxm"]) != quotaItem.Tzxm))
								{
									break;
								}
								else
								{
									// Once a second part is merged, Rate no longer holds the first
									// part's factor and is reset to 1.
									quotaItem.Rate = 1;
								}
							}
							// Rebuilds the code from the database's debh values. The sign is
							// written as a leading '-', and "*rate" is added only when |rate| ≠ 1.
							// Parts A1 (1) and B2 (-3) give "A1+-B2*3".
							resultDebh = resultDebh + ((riseCount > 0) ? "+" : "") + ((itemRate < 0) ? "-" : "") + rdr["debh"].ToString().Trim() + (Math.Abs(itemRate) == 1 ? "" : "*" + Math.Abs(itemRate).ToString());
							// Each cost is added with its signed rate: derg 10 for A1 and 2 for B2
							// at rate -3 give 10 − 6 = 4.
							resultRgf = resultRgf + (Convert.ToDecimal(rdr["derg"]) * itemRate);
							resultClf = resultClf + (Convert.ToDecimal(rdr["decl"]) * itemRate);
							resultJxf = resultJxf + (Convert.ToDecimal(rdr["dejx"]) * itemRate);
							try 
							{
								resultZhfy = resultZhfy + (Convert.ToDecimal(rdr["zhfy"]) * itemRate);
							}
							catch { }
							riseCount++;
						}
					}
				}

				// Materials are read only after the deb reader is closed, and only for a part that
				// was found and accepted.
				if (deid > -1)
				{
					using (OleDbCommand cmd = new OleDbCommand())
					{
						cmd.Connection = connection;
						string hsbBha = "";
						string hsbBhb = "";
						string hsbClmc = "";
						decimal hsbCljg = 0;
						decimal hsbYlb = 0;
						// Only the first hsb row for this deid is used. It names the material bha
						// to replace, the replacement bhb with its clb name and price, and the
						// replacement quantity ylb.
						if (tdsame)
						{
							cmd.CommandText = "SELECT hsb.bha,hsb.bhb,clb.clmc,clb.cljg,hsb.ylb FROM hsb,clb WHERE hsb.bhb = clb.clbh AND hsb.deid = @deid";
							cmd.Parameters.Clear();
							cmd.Parameters.Add("@deid", OleDbType.Integer).Value = deid;
							using (OleDbDataReader rdr = cmd.ExecuteReader())
							{
								if (rdr.Read())
								{
									hsbBha = rdr["bha"].ToString().Trim();
									hsbBhb = rdr["bhb"].ToString().Trim();
									hsbClmc = rdr["clmc"].ToString().Trim();
									hsbCljg = Convert.ToDecimal(rdr["cljg"]);
									hsbYlb = Convert.ToDecimal(rdr["ylb"]);
								}
							}
						}
						cmd.CommandText = "SELECT hlb.clbh,clb.clmc,clb.cldw,clb.cljg,hlb.jsjs,hlb.clyl,clb.clbz,hlb.wjrx,clb.isrs,clb.iswz,clb.rgf,clb.clf,clb.jxf FROM hlb,clb WHERE hlb.clbh = clb.clbh AND hlb.deid = @deid ORDER BY hlb.xh";
						cmd.Parameters.Clear();
						cmd.Parameters.Add("@deid", OleDbType.Integer).Value = deid;
						using (OleDbDataReader rdr = cmd.ExecuteReader())
						{
							while (rdr.Read())
							{
								
								string hlbClbh = rdr["clbh"].ToString().Trim();
								string hlbClmc = rdr["clmc"].ToString().Trim();
								string hlbCldw = rdr["cldw"].ToString().Trim();
								string hlbJsjs = rdr["jsjs"].ToString().Trim();
								// The quantity is scaled by the signed rate and rounded to Xjws
								// decimals. quotaItem is set here because deid is only set after a
								// row was read.
								decimal hlbClyl = Decimal.Round(Convert.ToDecimal(rdr["clyl"]) * itemRate, quotaItem.Xjws);
								decimal hlbCljg = Convert.ToDecimal(rdr["cljg"]);
								byte hlbClbz = Convert.ToByte(rdr["clbz"]);
								bool hlbWjrx = Convert.ToBoolean(rdr["wjrx"]);
								bool hlbIsrs = Convert.ToBoolean(rdr["isrs"]);
								bool hlbIswz = Convert.ToBoolean(rdr["iswz"]);
								decimal hlbRgf = Convert.ToDecimal(rdr["rgf"]);
								decimal hlbClf = Convert.ToDecimal(rdr["clf"]);
								decimal hlbJxf = Convert.ToDecimal(rdr["jxf"]);
								string hlbTpbh = AskTpbh(hlbClbh);

								// The replacement applies only to a clbz 2 row whose code is bha.
								// Jxf moves by the cost difference, new ylb × price minus the old
								// rounded quantity × price, and the row takes the replacement's
								// code, name, price and quantity.
								if ((hsbBha.Length > 0) && (hlbClbz == 2) && (hlbClbh == hsbBha))
								{
									resultJxf = resultJxf + (hsbYlb * hsbCljg - hlbClyl * hlbCljg);
									hlbClbh = hsbBhb;
									hlbClmc = hsbClmc;
									hlbCljg = hsbCljg;
									hlbClyl = hsbYlb;
								}

								// Rows of the first part are always appended, including repeated
								// codes. For a later part, a row whose code already exists adds to
								// the first such entry: 2.5 of material M plus 0.5 at rate -3
								// leaves 1.0.
								bool appendHlx = (riseCount == 1);
								if (!appendHlx)
								{
									appendHlx = true;
									foreach (Hlx existingHlx in quotaItem.Hlxs)
									{
										if (existingHlx.Clbh == hlbClbh)
										{
											appendHlx = false;
											existingHlx.Clyl = existingHlx.Clyl + hlbClyl;
											break;
										}
									}
								}
								if (appendHlx)
								{
									Hlx hlx = new Hlx(hlbClbh, hlbClmc, hlbCldw, hlbCljg, hlbJsjs, hlbClyl, hlbClbz, hlbIswz, hlbIsrs, hlbWjrx, hlbRgf, hlbClf, hlbJxf, hlbTpbh, UnaddExecuteMethod.Add);
									quotaItem.Hlxs.Add(hlx);
								}
							}
						}
					}
				}

				// riseCount counts parts found so far. The first and second found codes, plus the
				// second part's sign and absolute rate, are kept for the Xmmcb name lookup.
				switch (riseCount)
				{
					case 1:
						mainDebh = itemDebh;
						break;
					case 2:  
						assiDebh = itemDebh;
						isSub = (itemRate < 0); 
						rate = Math.Abs(itemRate);
						break;
					default: break;
				}
			}

			if (quotaItem != null)
			{
				foreach (Hlx hlx in quotaItem.Hlxs)
				{
					// clbz 5 rows are turned into clbz 3 with Wjrx set. If Wjrx was already true,
					// the last space-led piece of Xmmc is appended to the name: for Xmmc "Lamp
					// 40W", " 40W" is added. A row whose name equals the fixed text compared here
					// takes the whole Xmmc as its name.
					if (hlx.Clbz == 5)
					{ 
						if (hlx.Wjrx)
						{
							int pos = quotaItem.Xmmc.LastIndexOf(" "); 
							string hasNamePart = (pos > -1) ? quotaItem.Xmmc.Substring(pos) : "";
							hlx.Clmc = hlx.Clmc.Trim() + hasNamePart;
						}
						hlx.Wjrx = true;
						hlx.Clbz = 3;
						
						if (hlx.Clmc == "成套灯具")
						{
							hlx.Clmc = quotaItem.Xmmc;
						}
					}
				}
				
				// For each clbz 4 row, the hsb row whose bha is its code supplies a replacement
				// material. When Wjrx is false, each cost total moves by (new − old unit cost) ×
				// quantity, and then every material field, including Clbz, is overwritten.
				if (issame)
				{
					using (OleDbCommand cmd = new OleDbCommand())
					{
						cmd.CommandText = "SELECT hsb.bhb,clb.clmc,clb.cldw,clb.cljg,clb.clbz,clb.isrs,clb.iswz,clb.rgf,clb.clf,clb.jxf FROM hsb,clb WHERE hsb.bhb = clb.clbh AND hsb.bha = @clbh";
						cmd.Connection = connection;
						OleDbParameter clbhPara = new OleDbParameter("@clbh", OleDbType.Char, 4);
						cmd.Parameters.Add(clbhPara);
						
						foreach (Hlx hlx in quotaItem.Hlxs)
						{
							if (hlx.Clbz == 4)
							{
								clbhPara.Value = hlx.Clbh;
								using (OleDbDataReader rdr = cmd.ExecuteReader())
								{
									if (rdr.Read())
									{
										if (!hlx.Wjrx)
										{
											resultRgf = resultRgf + ((Convert.ToDecimal(rdr["rgf"]) - hlx.Rgf) * hlx.Clyl);
											resultClf = resultClf + ((Convert.ToDecimal(rdr["clf"]) - hlx.Clf) * hlx.Clyl);
											resultJxf = resultJxf + ((Convert.ToDecimal(rdr["jxf"]) - hlx.Jxf) * hlx.Clyl);
										}
										hlx.Clbh = rdr["bhb"].ToString();
										hlx.Clmc = rdr["clmc"].ToString().Trim();
										hlx.Cldw = rdr["cldw"].ToString().Trim();
										hlx.Cljg = Convert.ToDecimal(rdr["cljg"]);
										hlx.Clbz = Convert.ToByte(rdr["clbz"]);
										hlx.Isrs = Convert.ToBoolean(rdr["isrs"]);
										hlx.Iswz = Convert.ToBoolean(rdr["iswz"]);
										hlx.Rgf = Convert.ToDecimal(rdr["rgf"]);
										hlx.Clf = Convert.ToDecimal(rdr["clf"]);
										hlx.Jxf = Convert.ToDecimal(rdr["jxf"]);
									}
								}
							}
						}
					}
				}
				
				// Turns "+-" back into "--", so the stored code uses the same subtraction form the
				// caller wrote.
				quotaItem.Debh = resultDebh.Replace("+-", "--");
				quotaItem.Derg = resultRgf;
				quotaItem.Decl = resultClf;
				quotaItem.Dejx = resultJxf;
				quotaItem.Zhfy = resultZhfy;
				
				// A name lookup happens only for exactly two found parts. The Xmmcb row is keyed
				// by both codes, with Ysf true for addition. The middle text is mc_m + rate ×
				// |second rate|, for example 0 + 10 × 3 = 30, and it is left out when ≤ 0. With no
				// matching row, a fixed suffix is appended to the name.
				if (riseCount == 2)
				{
					using (OleDbCommand xmmcCmd = new OleDbCommand())
					{
						xmmcCmd.CommandText = "SELECT mc_l, mc_m, mc_r, rate FROM Xmmcb WHERE debh1 = @debh1 AND debh2 = @debh2 AND Ysf = @Ysf";
						xmmcCmd.Connection = connection;
						xmmcCmd.Parameters.Add("@debh1", OleDbType.Char, 12).Value = mainDebh;
						xmmcCmd.Parameters.Add("@debh2", OleDbType.Char, 12).Value = assiDebh;
						xmmcCmd.Parameters.Add("@Ysf", OleDbType.Boolean).Value = !isSub;
						using (OleDbDataReader rdr = xmmcCmd.ExecuteReader())
						{
							if (rdr.Read())
							{
								decimal mid = Convert.ToDecimal(rdr["mc_m"]) + (Convert.ToDecimal(rdr["rate"]) * rate);
								string midText = (mid > 0) ? mid.ToString().Trim() : "";
								quotaItem.Xmmc = rdr["mc_l"].ToString().Trim() + midText + rdr["mc_r"].ToString().Trim();
							}
							else 
							{
								quotaItem.Xmmc += "（组合）";
							}
						}
					}
				}
				
				quotaItem.CalculateError();
				// This runs after all replacements, so the sub-items are fetched for the final
				// material codes.
				foreach (Hlx hlx in quotaItem.Hlxs)
				{
					if ((hlx.Clbz == 2) || (hlx.Clbz == 4))
					{
						hlx.Fjxs = Fjxs(hlx.Clbh);
					}
				}
				// For clbz 2 rows, Rgf is the sum of price × quantity over clbz 1 sub-items and
				// Clf the same over clbz 3 ones, each rounded to 2 places away from zero, and Jxf
				// is the rest of Cljg. For example, Cljg 100 with 20 and 37.035 gives 20.00, 37.04
				// and 42.96.
				foreach (Hlx hlx in quotaItem.Hlxs)
				{
					if (hlx.Clbz == 2)
					{
						decimal rgf = 0;
						decimal clf = 0;
						foreach (Fjx fjx in hlx.Fjxs)
						{
							switch (fjx.Clbz)
							{
								case 1:
									rgf = rgf + (fjx.Cljg * fjx.Clyl);
									break;
								case 3:
									clf = clf + (fjx.Cljg * fjx.Clyl);
									break;
                                default: 
									break;
							}
						}
						hlx.Rgf = Decimal.Round(rgf, 2, MidpointRounding.AwayFromZero);
						hlx.Clf = Decimal.Round(clf, 2, MidpointRounding.AwayFromZero);
						hlx.Jxf = hlx.Cljg - hlx.Rgf - hlx.Clf;
					}
				}
			}
			return quotaItem;
		}

		/// <summary>
		/// Lists the bcphl rows whose bcph is clbh, with their clb details. Sub-items with clbz 2
		/// or 4 get one further level through Erxs, so nesting stops at two levels. The (string)
		/// casts throw on DBNull.
		/// </summary>
		public List<Fjx> Fjxs(string clbh)
		{
			List<Fjx> fjxs = new List<Fjx>();
			
			using (OleDbCommand cmd = new OleDbCommand())
			{
				cmd.Connection = connection;
				cmd.CommandText = "SELECT bcphl.clbh,clb.clmc,clb.cldw,clb.cljg,clb.clbz,bcphl.clyl,clb.isrs,clb.iswz FROM bcphl,clb WHERE bcphl.clbh = clb.clbh And bcphl.bcph = @clbh";
				cmd.Parameters.Add("@clbh", OleDbType.Char, 4).Value = clbh;
				using (OleDbDataReader rdr = cmd.ExecuteReader())
				{
					while (rdr.Read())
					{
						byte fjxClbz = Convert.ToByte(rdr["clbz"]);
						Fjx fjx = new Fjx((string)rdr["clbh"], ((string)rdr["clmc"]).Trim(), ((string)rdr["cldw"]).Trim(), Convert.ToDecimal(rdr["cljg"]), Convert.ToDecimal(rdr["clyl"]), fjxClbz, Convert.ToBoolean(rdr["isrs"]), Convert.ToBoolean(rdr["iswz"]));
						if ((fjxClbz == 2) || (fjxClbz == 4))
						{
							fjx.Erxs = Erxs((string)rdr["clbh"]);
						}
						fjxs.Add(fjx);
					}
				}
			}
			
			return fjxs;
		}
		
		/// <summary>
		/// The same bcphl query one level down, without isrs, and it does not nest any further.
		/// </summary>
		public List<Erx> Erxs(string clbh)
		{
			List<Erx> erxs = new List<Erx>();
			
			using (OleDbCommand cmd = new OleDbCommand())
			{
				cmd.Connection = connection;
				cmd.CommandText = "SELECT bcphl.clbh,clb.clmc,clb.cldw,clb.cljg,clb.clbz,bcphl.clyl,clb.iswz FROM bcphl,clb WHERE bcphl.clbh = clb.clbh And bcphl.bcph = @clbh";
				cmd.Parameters.Add("@clbh", OleDbType.Char, 4).Value = clbh;
				using (OleDbDataReader rdr = cmd.ExecuteReader())
				{
					while (rdr.Read())
					{
						Erx erx = new Erx((string)rdr["clbh"], ((string)rdr["clmc"]).Trim(), ((string)rdr["cldw"]).Trim(), Convert.ToDecimal(rdr["cljg"]), Convert.ToDecimal(rdr["clyl"]), Convert.ToByte(rdr["clbz"]), Convert.ToBoolean(rdr["iswz"]));
						erxs.Add(erx);
					}
				}
			}
			
			return erxs;
		}

		/// <summary>
		/// Returns null when clbh has no clb row. The direct casts need the exact stored types, so
		/// a cljg stored as another numeric type throws. Sub-items and the clbz 2 cost split follow
		/// the same rules as in FindQuotaItem.
		/// </summary>
		public Glj FindGlj(string clbh)
		{
			Glj glj = null;
			using (OleDbCommand cmd = new OleDbCommand("SELECT * FROM clb WHERE clbh = @clbh", connection))
			{
				cmd.Parameters.Add("@clbh", OleDbType.Char, 4).Value = clbh;
				using (OleDbDataReader rdr = cmd.ExecuteReader())
				{
					if (rdr.Read())
					{
						glj = new Glj(clbh);
						glj.Clmc = (string)rdr["clmc"];
						glj.Cldw = (string)rdr["cldw"];
						glj.Cljg = (decimal)rdr["cljg"];
						glj.Clbz = (byte)rdr["clbz"];
						glj.Iswz = (bool)rdr["iswz"];
						glj.Isrs = (bool)rdr["isrs"];
						glj.Rgf = (decimal)rdr["rgf"];
						glj.Clf = (decimal)rdr["clf"];
						glj.Jxf = (decimal)rdr["jxf"];
						glj.Tpbh = AskTpbh(clbh);
					}
				}
			}
			
			if (glj != null)
			{
				if (glj.Clbz == 4 || glj.Clbz == 2)
				{
					glj.Fjxs = Fjxs(clbh);
					
					if (glj.Clbz == 2)
					{
						decimal rgf = 0;
						decimal clf = 0;
						foreach (Fjx fjx in glj.Fjxs)
						{
							switch (fjx.Clbz)
							{
								case 1:
									rgf = rgf + (fjx.Cljg * fjx.Clyl);
									break;
								case 3:
									clf = clf + (fjx.Cljg * fjx.Clyl);
									break;
                                default: 
									break;
							}
						}
						glj.Rgf = Decimal.Round(rgf, 2, MidpointRounding.AwayFromZero);
						glj.Clf = Decimal.Round(clf, 2, MidpointRounding.AwayFromZero);
						glj.Jxf = glj.Cljg - glj.Rgf - glj.Clf;
					}
				}
			}
			
			return glj;
		}

		/// <summary>
		/// A missing deml row gives a null scalar, which converts to 0. A value above 255 throws
		/// OverflowException.
		/// </summary>
		private byte AskChao(int mlid)
		{
			byte chao = 0;

			using (OleDbCommand cmd = new OleDbCommand("SELECT chao FROM deml WHERE ID = @mlid", connection))
			{
				cmd.Parameters.Add("@mlid", OleDbType.Integer).Value = mlid;
				chao = Convert.ToByte(cmd.ExecuteScalar());
			}

			return chao;
		}

		/// <summary>
		/// Gives "" when bcpb has no row or the value is DBNull, since Convert.ToString turns both
		/// into an empty string.
		/// </summary>
		private string AskTpbh(string clbh)
		{
			string tpbh = "";

			using (OleDbCommand cmd = new OleDbCommand("SELECT tpbh FROM bcpb WHERE clbh = @clbh", connection))
			{
				cmd.Parameters.Add("@clbh", OleDbType.Char, 4).Value = clbh;
				tpbh = Convert.ToString(cmd.ExecuteScalar());
			}

			return tpbh;
		}

		/// <summary>
		/// The name is returned untrimmed, and a missing code gives "".
		/// </summary>
		public string GetXmmc(string debh)
		{
			using (OleDbCommand cmd = new OleDbCommand("SELECT xmmc FROM Deb WHERE Debh = @Debh", connection))
			{
				cmd.Parameters.Add("@Debh", OleDbType.Char, 12).Value = debh;
				return Convert.ToString(cmd.ExecuteScalar());
			}
		}

		/// <summary>
		/// bcpb.xgbh holds a comma-separated list of related codes, and empty entries are dropped.
		/// A null or DBNull value leaves the table empty. Every listed code must exist in clb,
		/// because ToString is called on the name lookup's result.
		/// </summary>
		public DataTable RelatedGljTable(string clbh)
		{
			DataTable relatedGljTable = new DataTable();
			relatedGljTable.Columns.Add("clbh", typeof(string));
			relatedGljTable.Columns.Add("clmc", typeof(string));
			
			using (OleDbCommand cmd = new OleDbCommand("SELECT xgbh FROM bcpb WHERE clbh = @clbh", connection))
			{
				cmd.Parameters.Add("@clbh", OleDbType.Char, 4).Value = clbh;
				string xgbh = cmd.ExecuteScalar() as string;
				if (xgbh != null)
				{
					string[] xgbhs = (xgbh).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					cmd.CommandText = "SELECT clmc FROM clb WHERE clbh = @clbh";
					foreach (string relatedClbh in xgbhs)
					{
						// The command is reused for each code, so the old parameter is cleared
						// before the new one is added.
						cmd.Parameters.Clear();
						cmd.Parameters.Add("@clbh", OleDbType.Char).Value = relatedClbh;
						string relatedClmc = cmd.ExecuteScalar().ToString();
						DataRow relatedGljRow = relatedGljTable.NewRow();
						relatedGljRow["clbh"] = relatedClbh;
						relatedGljRow["clmc"] = relatedClmc;
						relatedGljTable.Rows.Add(relatedGljRow);
					}
				}
			}
			return relatedGljTable;
		}

		/// <summary>
		/// The text read back is compared with == , so case and any padding must match the input
		/// exactly.
		/// </summary>
		public bool Exists(string debh)
		{
			using (OleDbCommand cmd = new OleDbCommand("SELECT debh FROM Deb WHERE Debh = @Debh", connection))
			{
				cmd.Parameters.Add("@Debh", OleDbType.Char, 12).Value = debh;
				string readDebh = Convert.ToString(cmd.ExecuteScalar());
				return (readDebh == debh);
			}
		}

		/// <summary>
		/// mlsm may hold binary or text. Binary content is written to a new GUID-named .mht file in
		/// tempDirection and that path is returned, text is returned as it is, and anything else,
		/// such as DBNull, gives "". A missing row gives null, and GetType then throws.
		/// </summary>
		public string ExtractExplain(int mlid, string tempDirection)
		{
			object explainObject = null;
			using (OleDbCommand cmd = new OleDbCommand("SELECT mlsm FROM Deml WHERE ID = @mlid", connection))
			{
				cmd.Parameters.Add("@mlid", OleDbType.Integer).Value = mlid;
				explainObject = cmd.ExecuteScalar();
			}
			if (explainObject.GetType() == typeof(System.Byte[]))
			{
				string fileName = string.Format(@"{0}\{1}.mht", tempDirection, Guid.NewGuid());
				Stream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write);

				byte[] rawData = explainObject as byte[];
				stream.Write(rawData, 0, rawData.Length);

				stream.Close();
				return fileName;
			}
			if (explainObject.GetType() == typeof(string))
			{
				return (string)explainObject;
			}
			return "";
		}
		
		#region IDisposable 成员

		/// <summary>
		/// After this, every method fails, because all commands use the closed connection.
		/// </summary>
		public void Dispose()
		{
			connection.Close();
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
