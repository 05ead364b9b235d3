/*
 * Imports a bill of quantities from an Excel wizard into the document's section and list tables,
 * and drives the detail grid that shows each quota's resource rows. The import runs only after the
 * main form reports a dongle, deletes the current Separate rows through foLeDoc, then rebuilds
 * sections, list items and one quota row per coded item from the wizard's table. The grid handlers
 * read the bound row's band, clbz, iswz, jsjs, isrs and have_tail fields to decide which cells may
 * be edited, how values, icons and colours are shown, and which child rows are collapsed. A
 * floating combo box, cmbBcphs, is laid over the current cell to pick a half-finished product or a
 * material type, and is moved on scroll and column resize. Toolbar button states follow the
 * selected tab and the row entered.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using TelneLix;

namespace BelteVia
{
    partial class LeDocForm : Form, IMessageFilter
    {
        ///<summary>加载工料机列表</summary>
        private void ImportExcel()
        {
            // The check result is kept in the field foDogLegal as well as tested here; without a
            // dongle a warning is shown and nothing in the document changes.
            foDogLegal = ((MainForm)MdiParent).DogLegal();
            if (!foDogLegal)
            {
                MessageBox.Show("     未发现明远软件加密狗，请正确插入！  ", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            ImportExcelList();
        }

        ///<summary>加密狗检查之后：由向导读入Excel清单，替换全部分部分项</summary>
        private void ImportExcelList()
        {
            // PP is the table the wizard fills. Each column gets a default of 0 or an empty
            // string, so columns the wizard leaves unset hold those values rather than DBNull,
            // which the casts in the import loop rely on.
            using (DataTable PP = new DataTable())
            {
                DataColumn func_dc;

                func_dc = PP.Columns.Add("xhao", typeof(int));
                func_dc.DefaultValue = 0;
                func_dc = PP.Columns.Add("qdbh", typeof(string));
                func_dc.DefaultValue = "";
                func_dc = PP.Columns.Add("debh", typeof(string));
                func_dc.DefaultValue = "";
                func_dc = PP.Columns.Add("xmmc", typeof(string));
                func_dc.DefaultValue = "";
                func_dc = PP.Columns.Add("tzms", typeof(string));
                func_dc.DefaultValue = "";
                func_dc = PP.Columns.Add("jldw", typeof(string));
                func_dc.DefaultValue = "";
                func_dc = PP.Columns.Add("gcyl", typeof(decimal));
                func_dc.DefaultValue = 0;

                using (ImportExcelWizard wss = new ImportExcelWizard(PP))
                {
                    // The document is only changed when the wizard returns OK; cancelling leaves
                    // the existing sections untouched.
                    if (wss.ShowDialog() == DialogResult.OK)
                    {
                        // Read while the wizard is still open, because it decides whether
                        // automatic quota assignment runs after every item has been added.
                        bool func_isAutoQuota = wss.chkUsingQuota.Checked;

                        // Every current Separate row is deleted first, so the import replaces the
                        // sections rather than appending to them.
                        using (DataView dv = new DataView(foLeDoc.Ds.Tables["Separate"], "", "", DataViewRowState.CurrentRows))
                        {
                            foreach (DataRowView row in dv)
                            {
                                foLeDoc.DelSeparate(row.Row);
                            }
                        }

                        // Zybh, cast to int, indexes this array to pick a two-letter prefix for
                        // generated item codes; for example a Zybh of 2 selects "CB". It must
                        // therefore map to 0 through 4.
                        string[] func_Zybh = { "AB", "BB", "CB", "DB", "EB" };
                        string func_szZybh = func_Zybh[(int)foLeDoc.Zybh];

                        // Shared by the whole import, so generated numbers keep increasing across
                        // sections instead of restarting in each one.
                        int func_AutoctNum = 0;

                        // func_Fbfx holds the fbid of the current section and func_Sort the qdid
                        // of the last list row added; both are passed back as anchors to the next
                        // Add call, and 0 means none yet.
                        int func_Fbfx = 0;
                        int func_Sort = 0;
                        foreach (DataRow row in PP.Rows)
                        {
                            DataRow func_rowFb, func_rowSe, func_rowLx;

                            // A row with an empty unit and a zero quantity is taken as a section
                            // heading. With qdbh "" and xmmc "Earthwork" the formatted name is "
                            // Earthwork", and Trim leaves "Earthwork".
                            if ((string)row["jldw"] == "" && (decimal)row["gcyl"] == 0)
                            {
                                func_rowFb = foLeDoc.AddSeparate(func_Fbfx);
                                func_Fbfx = (int)func_rowFb["fbid"];
                                func_rowFb["mc"] = string.Format("{0} {1}", (string)row["qdbh"], (string)row["xmmc"]).Trim();
                                // A new section starts its list rows from no anchor.
                                func_Sort = 0;
                            }
                            else
                            {
                                // An item that comes before any heading gets an unnamed section
                                // made for it, so every list row has a section id.
                                if (func_Fbfx == 0)
                                {
                                    func_rowSe = foLeDoc.AddSeparate(func_Fbfx);
                                    func_Fbfx = (int)func_rowSe["fbid"];
                                    func_Sort = 0;
                                }

                                // The returned qdid becomes both the anchor for the next item and
                                // the parent id passed to AddQuota below.
                                func_rowLx = foLeDoc.AddList(func_Sort, func_Fbfx);

                                func_Sort = (int)func_rowLx["qdid"];

                                string gljBh = (string)row["qdbh"];
                                // Codes shorter than two characters are replaced by prefix plus
                                // counter: with prefix "AB" and four codes already generated, the
                                // next is "AB005". The {1:000} format pads to three digits, so the
                                // thousandth code shows four digits.
                                if (gljBh.Length < 2) gljBh = string.Format("{0}{1:000}", func_szZybh, ++func_AutoctNum);
                                func_rowLx["bh"] = gljBh;

                                func_rowLx["mc"] = row["xmmc"];
                                func_rowLx["dw"] = row["jldw"];
                                // Quantity is rounded to Hlws decimal places with midpoints away
                                // from zero: with Hlws of 2, 12.345 becomes 12.35 and -12.345
                                // becomes -12.35.
                                func_rowLx["gcyl"] = decimal.Round((decimal)row["gcyl"], (int)foLeDoc.Hlws, MidpointRounding.AwayFromZero);
                                func_rowLx["beiz"] = row["tzms"];

                                string allDebh = row["debh"] as string;

                                // Only items with a quota code get a quota row. The row is added
                                // before the lookup, so it stays blank when the code is found in
                                // neither the standard nor the user library, and the import
                                // carries on.
                                if (allDebh != "")
                                {
                                    DataRow func_rowDetail = foLeDoc.AddQuota(0, func_Sort);

                                    // AnalyseDebh splits the raw code into a library code (dedh)
                                    // and an item code (debh), given the document's Dedh.
                                    complexdebh func_complexDebh = QuotaLib.AnalyseDebh(allDebh, foLeDoc.Dedh);

                                    QuotaItem func_objQuotaItem = null;

                                    // The standard library is searched first, filtered by the
                                    // document's Isss and Istd flags; CreateQuota can return null,
                                    // in which case the search falls through to the user library.
                                    using (Quota func_objQuota = QuotaLib.CreateQuota(func_complexDebh.dedh))
                                    {
                                        if (func_objQuota != null)
                                        {
                                            func_objQuotaItem = func_objQuota.FindQuotaItem(func_complexDebh.debh, foLeDoc.Isss, foLeDoc.Istd);
                                        }
                                    }

                                    ///查询自定义定额
                                    if (func_objQuotaItem == null)
                                    {
                                        // The user-defined quota file of the same library is read
                                        // only when the standard search found nothing.
                                        using (UserQuota useQuota = new UserQuota(Global.UserQuotaFile(func_complexDebh.dedh)))
                                        {
                                            func_objQuotaItem = useQuota.FindQuotaItem(func_complexDebh.debh);
                                        }
                                    }

                                    if (func_objQuotaItem != null) foLeDoc.InputQuotaItem(func_rowDetail, func_objQuotaItem, false, false);
                                }
                            }

                        }

                        // Automatic quota assignment runs once, after all items exist, and only
                        // when the wizard's checkbox was ticked.
                        if (func_isAutoQuota)
                            foLeDoc.AutoSetQuotaItem(false);
                    }
                }
            }
        }

        ///<summary>禁止模根据数量取定额编辑行的某些只读列的编辑</summary>
        private void dgvDetail_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            // Header cells report row index -1 and are left alone.
            if (e.RowIndex >= 0)
            {
                DataRowView row = (DataRowView)dgvDetail.Rows[e.RowIndex].DataBoundItem;

                // Rows flagged iswz allow only the name and unit columns, plus market price when
                // clbz is 1 (labour, as CellValueNeeded displays it); any other column is
                // cancelled.
                if ((bool)row["iswz"])
                {
                    if ((byte)row["clbz"] == 1)
                    {
                        if (e.ColumnIndex != dgvDetail.Columns["dr_clmc"].Index
                            && e.ColumnIndex != dgvDetail.Columns["dr_cldw"].Index
                            && e.ColumnIndex != dgvDetail.Columns["dr_scjg"].Index)
                        {
                            e.Cancel = true;
                            return;
                        }
                    }
                    else
                    {
                        if (e.ColumnIndex != dgvDetail.Columns["dr_clmc"].Index
                            && e.ColumnIndex != dgvDetail.Columns["dr_cldw"].Index)
                        {
                            e.Cancel = true;
                            return;
                        }
                    }
                }
                else if ((string)row["jsjs"] != "")
                {
                    // Rows with a non-empty jsjs allow only the jsjs and quantity columns.
                    if (e.ColumnIndex != dgvDetail.Columns["dr_jsjs"].Index
                        && e.ColumnIndex != dgvDetail.Columns["dr_clyl"].Index)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else if ((byte)row["clbz"] == 7)
                {
                    // clbz 7 rows, shown as a combined fee, cannot be edited in any column.
                    e.Cancel = true;
                }
                else
                {
                    // All other rows are free to edit except for the per-column rules below.
                    switch (dgvDetail.Columns[e.ColumnIndex].Name)
                    {
                        case "dr_scjg":
                            // Market price is locked for half-finished rows (clbz 4) that carry
                            // the isrs flag.
                            e.Cancel = (byte)row["clbz"] == 4 && (bool)row["isrs"] == true;
                            break;
                        case "dr_jsjs":
                            e.Cancel = (string)row["jsjs"] == "";
                            break;
                        case "dr_clbz":
                            e.Cancel = (string)row["clbh"] != ""; //材料编号非空，禁止进行材料性质的标识
                            break;
                        case "dr_isrs":
                            // The isrs flag can only be set on machinery (2) or half-finished (4)
                            // rows.
                            e.Cancel = (byte)row["clbz"] != 2 && ((byte)row["clbz"] != 4);
                            break;
                        case "dr_iszc":
                        case "dr_iszg":
                            e.Cancel = (byte)row["clbz"] < 3 || (bool)row["isrs"] == true; //如果是机械或材料方可进行暂估价标识，如果是人工则不可进行暂估
                            if (!e.Cancel && (byte)row["band"] == 1) //当子行的隶属行是 人工或机械行 时且是暂估，置单元格为可编辑状态
                            {
                                // For a child row, the parent detail row is reached through the
                                // DetailResolve relation. The flag stays editable only when the
                                // parent has isrs set and is not machinery; a parent with clbz 4
                                // and isrs true gives Cancel false.
                                DataRow rwResolve_x = foLeDoc.GetResolveRow((int)row["id"]);
                                DataRow rwDetail_x = rwResolve_x.GetParentRow("DetailResolve");
                                e.Cancel = !(bool)rwDetail_x["isrs"] || (byte)rwDetail_x["clbz"] == 2;
                            }
                            break;
                    }
                }
            }
        }

        private void dgvDetail_Leave(object sender, EventArgs e)
        {
            // Ends any pending edit when the grid loses focus, so the typed value is pushed to the
            // bound row before other controls use it.
            dgvDetail.EndEdit();
        }

        ///<summary>暂估价的消隐功能</summary>
        private void dgvDetail_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                DataRowView row = ((DataRowView)dgvDetail.Rows[e.RowIndex].DataBoundItem);

                // Only the displayed text changes; the bound values stay as stored. For iswz rows
                // cljg is always masked, and scjg only while it is zero.
                if ((bool)row["iswz"])
                {
                    if (dgvDetail.Columns[e.ColumnIndex].Name == "dr_cljg")
                    {
                        e.Value = "*****";
                    }
                    else if ((decimal)row["scjg"] == 0 && dgvDetail.Columns[e.ColumnIndex].Name == "dr_scjg")
                    {
                        e.Value = "*****";
                    }
                }
            }
        }

        ///<summary>在单元格值发生变化时，使其可按指定格式重绘</summary>
        private void dgvDetail_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex > -1)
            {
                // The whole row is repainted because its formatting and colours depend on several
                // of its columns, for example a changed clbz alters the shown type and the red
                // change markers.
                dgvDetail.InvalidateRow(e.RowIndex);
            }
        }

        ///<summary>绘行时对于某些自定义的处理</summary>
        private void dgvDetail_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            // band 0 marks a detail row with the window background; any other band is a child row
            // painted light grey. Each kind fetches its own table row by id and compares it with
            // the recorded original values, turning changed cells red.
            DataRowView view_x = (DataRowView)dgvDetail.Rows[e.RowIndex].DataBoundItem;

            if ((byte)view_x["band"] == 0)
            {
                dgvDetail.Rows[e.RowIndex].DefaultCellStyle.BackColor = SystemColors.Window;

                ///<summary>载入修改前的原始值，并将修改过的单元格内容显示为红色</summary>
                DataRow useRow = foLeDoc.GetDetailRow((int)view_x["id"]);
                // When no original values are recorded for a detail row, the whole row is drawn
                // brown instead; child rows without originals keep their current colours.
                DetailOriginalValue dov = foLeDoc.GetDetailOriginalValue(useRow);
                if (dov != null)
                {
                    dgvDetail["dr_clbh", e.RowIndex].Style.ForeColor = (string)useRow["clbh"] == dov.Clbh ? SystemColors.WindowText : Color.Red;
                    dgvDetail["dr_clmc", e.RowIndex].Style.ForeColor = (string)useRow["clmc"] == dov.Clmc ? SystemColors.WindowText : Color.Red;
                    dgvDetail["dr_cldw", e.RowIndex].Style.ForeColor = (string)useRow["cldw"] == dov.Cldw ? SystemColors.WindowText : Color.Red;
                    // jsjs is compared only on detail rows.
                    dgvDetail["dr_jsjs", e.RowIndex].Style.ForeColor = (string)useRow["jsjs"] == dov.Jsjs ? SystemColors.WindowText : Color.Red;
                    dgvDetail["dr_scjg", e.RowIndex].Style.ForeColor = (decimal)useRow["scjg"] == dov.Cljg ? SystemColors.WindowText : Color.Red;
                    dgvDetail["dr_clyl", e.RowIndex].Style.ForeColor = (decimal)useRow["clyl"] == dov.Clyl ? SystemColors.WindowText : Color.Red;
                    dgvDetail["dr_clbz", e.RowIndex].Style.ForeColor = (byte)useRow["clbz"] == dov.Clbz ? SystemColors.WindowText : Color.Red;
                }
                else
                {
                    dgvDetail.Rows[e.RowIndex].DefaultCellStyle.ForeColor = Color.Brown;
                }
            }
            else
            {
                dgvDetail.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.LightGray;

                ///<summary>载入修改前的原始值，并将修改过的单元格内容显示为红色</summary>
                DataRow useRow = foLeDoc.GetResolveRow((int)view_x["id"]);
                DetailOriginalValue dov = foLeDoc.GetDetailOriginalValue(useRow);
                if (dov != null)
                {
                    dgvDetail["dr_clbh", e.RowIndex].Style.ForeColor = (string)useRow["clbh"] == dov.Clbh ? SystemColors.WindowText : Color.Red;
                    dgvDetail["dr_clmc", e.RowIndex].Style.ForeColor = (string)useRow["clmc"] == dov.Clmc ? SystemColors.WindowText : Color.Red;
                    dgvDetail["dr_cldw", e.RowIndex].Style.ForeColor = (string)useRow["cldw"] == dov.Cldw ? SystemColors.WindowText : Color.Red;
                    dgvDetail["dr_scjg", e.RowIndex].Style.ForeColor = (decimal)useRow["scjg"] == dov.Cljg ? SystemColors.WindowText : Color.Red;
                    dgvDetail["dr_clyl", e.RowIndex].Style.ForeColor = (decimal)useRow["clyl"] == dov.Clyl ? SystemColors.WindowText : Color.Red;
                    dgvDetail["dr_clbz", e.RowIndex].Style.ForeColor = (byte)useRow["clbz"] == dov.Clbz ? SystemColors.WindowText : Color.Red;
                }
            }
        }

        ///<summary>载入单元格中的数据</summary>
        private void dgvDetail_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            // Supplies the values of the dr_imag and dr_clbz columns on demand.
            if (e.RowIndex >= 0)
            {
                DataRowView row = (DataRowView)dgvDetail.Rows[e.RowIndex].DataBoundItem;

                if (dgvDetail.Columns[e.ColumnIndex].Name == "dr_imag")
                {
                    // Rows with children show image 0 while collapsed (clps_hide true) and image 1
                    // while expanded; other rows get a 1x1 bitmap so the cell looks empty.
                    if ((bool)row["have_tail"] == true)
                    {
                        if ((bool)row["clps_hide"])
                        {
                            e.Value = imlCollapseExpand.Images[0];
                        }
                        else
                        {
                            e.Value = imlCollapseExpand.Images[1];
                        }
                    }
                    else
                    {
                        e.Value = new Bitmap(1, 1);
                    }
                }
                else if (dgvDetail.Columns[e.ColumnIndex].Name == "dr_clbz")
                {
                    // Maps clbz codes 1 to 7 to their type names, leaving Value unset for any
                    // other code. CurrentCellChanged tests this text ("半成品"), so the two must
                    // match.
                    switch ((byte)row["clbz"])
                    {
                        case 1:
                            e.Value = "人工";
                            break;
                        case 2:
                            e.Value = "机械";
                            break;
                        case 3:
                            e.Value = "材料";
                            break;
                        case 4:
                            e.Value = "半成品";
                            break;
                        case 5:
                            e.Value = "未计价";
                            break;
                        case 6:
                            e.Value = "设备";
                            break;
                        case 7:
                            e.Value = "综合费用";
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        ///<summary>人工与机械消耗量计算标识单击事件</summary>
        private void dgvDetail_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                switch (dgvDetail.Columns[e.ColumnIndex].Name)
                {
                    case "dr_isrs":
                        // The checkbox change is committed at once, not when the cell is left, and
                        // the row repainted, since the edit rules of the row's other cells depend
                        // on isrs.
                        dgvDetail.CommitEdit(DataGridViewDataErrorContexts.Commit);
                        dgvDetail.InvalidateRow(e.RowIndex);
                        break;
                    case "dr_iszc":
                    case "dr_iszg":
                        dgvDetail.CommitEdit(DataGridViewDataErrorContexts.Commit);
                        break;
                    case "dr_imag":
                        DataRowView row = (DataRowView)dgvDetail.Rows[e.RowIndex].DataBoundItem;

                        // Only detail rows that have children toggle; clicks on child rows or
                        // childless rows do nothing.
                        if ((byte)row["band"] == 0 && (bool)row["have_tail"])
                        {
                            bool func_flag = (bool)row["clps_hide"] ? false : true;
                            row["clps_hide"] = func_flag;

                            if (func_flag)//按了隐藏按钮
                            {
                                // Collapsing deletes the following grid rows whose dtxh matches
                                // the parent's, stopping at a different dtxh or the end. Each
                                // delete shifts the next row up, so index e.RowIndex + 1 is tested
                                // again: with a parent at row 5 of dtxh 3, rows 6 and 7 of dtxh 3
                                // and row 8 of dtxh 4, rows 6 and 7 are removed and the loop stops
                                // at the old row 8.
                                while (true)
                                {
                                    if (e.RowIndex + 1 >= dgvDetail.Rows.Count)
                                    {
                                        break;
                                    }

                                    if ((short)((DataRowView)dgvDetail.Rows[e.RowIndex + 1].DataBoundItem)["dtxh"] == (short)row["dtxh"])
                                    {
                                        DataRowView func_row = (DataRowView)dgvDetail.Rows[e.RowIndex + 1].DataBoundItem;
                                        func_row.Delete();
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                            else//按了显示按钮
                            {
                                // Expanding refills the child rows from the parent's resolve data.
                                foLeDoc.FillDtRsByResolve(row.Row);
                            }
                        }
                        break;
                }
            }
        }

        ///<summary>按新的要求重绘附加的展开/收缩标识列</summary>
        private void dgvDetail_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Only child rows (band 1) in the expand column are drawn by hand; parent rows paint
            // normally with the image from CellValueNeeded.
            if (dgvDetail.Columns["dr_imag"].Index == e.ColumnIndex && e.RowIndex >= 0)
            {
                DataRowView row = (DataRowView)dgvDetail.Rows[e.RowIndex].DataBoundItem;

                if ((byte)row["band"] == 1)
                {
                    using (SolidBrush func_sbrush = new SolidBrush(Color.White))
                    {
                        e.Graphics.FillRectangle(func_sbrush, e.CellBounds);
                    }

                    using (Pen func_pen2 = new Pen(dgvDetail.GridColor), func_pen = new Pen(dgvDetail.GridColor))
                    {
                        func_pen.DashStyle = DashStyle.Dot;

                        e.Graphics.DrawLine(func_pen2, e.CellBounds.Left, e.CellBounds.Top, e.CellBounds.Left, e.CellBounds.Bottom - 1);
                        e.Graphics.DrawLine(func_pen2, e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);

                        //虚线
                        e.Graphics.DrawLine(func_pen,
                            e.CellBounds.Right - 9,
                            e.CellBounds.Bottom - 11,
                            e.CellBounds.Right - 1,
                            e.CellBounds.Bottom - 11);

                        // Without have_tail the vertical line runs the full cell height; with it
                        // the line stops 10 pixels above the bottom and a solid bottom border is
                        // drawn.
                        if (!(bool)row["have_tail"])
                        {
                            e.Graphics.DrawLine(func_pen,
                                e.CellBounds.Right - 11,
                                e.CellBounds.Top,
                                e.CellBounds.Right - 11,
                                e.CellBounds.Bottom);
                        }
                        else
                        {
                            e.Graphics.DrawLine(func_pen,
                                e.CellBounds.Right - 11,
                                e.CellBounds.Top,
                                e.CellBounds.Right - 11,
                                e.CellBounds.Bottom - 10);
                            e.Graphics.DrawLine(func_pen2,
                                e.CellBounds.Left,
                                e.CellBounds.Bottom - 1,
                                e.CellBounds.Right - 1,
                                e.CellBounds.Bottom - 1);
                        }

                        // Marking the event handled stops the grid from painting over the
                        // connector.
                        e.Handled = true;
                    }
                }
            }
        }

        ///<summary>屏蔽定额表中的错误提示</summary>
        private void dgvDetail_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Leaving Cancel false keeps the grid from showing its default error dialog for
            // conversion errors; the edit is cancelled so the cell keeps its old value (Mono
            // ignores Cancel).
            e.Cancel = false;
            dgvDetail.CancelEdit();
        }

        private void tabProject_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Acts only while exactly two tab pages exist. It records the sub-tab last used in
            // foList_DefaultTabIndex or foQuotaDefaultTabIndex and resets the toolbar for the grid
            // on that page; the notes page has no grid, so every button is disabled.
            if (tabProject.SelectedTab != null && tabProject.TabPages.Count == 2)
            {
                switch (tabProject.SelectedTab.Name)
                {
                    case "tpgFeature":
                        foList_DefaultTabIndex = 0;
                        SetDetailTool(dgvFeature, dgvFeature.CurrentRow);
                        break;
                    case "tpgNotes":
                        foList_DefaultTabIndex = 1;
                        SetDetailTool(null, null);
                        break;
                    case "tpgDetail":
                        foQuotaDefaultTabIndex = 0;
                        SetDetailTool(dgvDetail, dgvDetail.CurrentRow);
                        break;
                    case "tpgCost":
                        foQuotaDefaultTabIndex = 1;
                        SetDetailTool(dgvCost, dgvCost.CurrentRow);
                        break;
                    default:
                        break;
                }
            }
        }

        ///<summary>设定详细页面的操作按钮</summary>
        private void SetDetailTool(DataGridView grid, DataGridViewRow dgvr)
        {
            // A null grid disables all five buttons.
            if (grid != null)
            {
                if (grid.Equals(dgvDetail))
                {
                    tsbDrAppend.Enabled = true;
                    // The detail grid always allows append and never row up or down.
                    tsbDrRowUp.Enabled = false;
                    tsbDrRowDn.Enabled = false;

                    if (dgvr != null)
                    {
                        DataRowView func_view = dgvr.DataBoundItem as DataRowView;
                        // A detail row with an empty blog can be deleted but not recovered, and
                        // the reverse once blog is set. When GetDetailRow returns null, delete and
                        // recovery keep their previous state.
                        if ((byte)func_view["band"] == 0)
                        {
                            DataRow func_drow = foLeDoc.GetDetailRow((int)func_view["id"]);
                            if (func_drow != null)
                            {
                                tsbDrDelete.Enabled = (string)func_drow["blog"] == "" ? true : false;
                                tsbRecovery.Enabled = (string)func_drow["blog"] == "" ? false : true;
                            }
                        }
                        else
                        {
                            // Child rows can never be deleted, only recovered.
                            tsbDrDelete.Enabled = false;
                            tsbRecovery.Enabled = true;
                        }
                    }
                    else
                    {
                        tsbDrDelete.Enabled = false;
                        tsbRecovery.Enabled = false;
                    }
                }
                else if (grid.Equals(dgvCost) || grid.Equals(dgvFeature))
                {
                    // In the cost and feature grids every button but recovery depends on a row
                    // being current.
                    tsbDrAppend.Enabled = true;
                    tsbDrDelete.Enabled = (dgvr != null);
                    tsbDrRowUp.Enabled = (dgvr != null);
                    tsbDrRowDn.Enabled = (dgvr != null);
                    tsbRecovery.Enabled = false;
                }
            }
            else
            {
                tsbDrAppend.Enabled = false;
                tsbDrDelete.Enabled = false;
                tsbDrRowUp.Enabled = false;
                tsbDrRowDn.Enabled = false;
                tsbRecovery.Enabled = false;
            }
        }

        private void dgvDetail_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            // Refreshes the toolbar each time a row of the detail grid is entered.
            SetDetailTool(dgvDetail, dgvDetail.Rows[e.RowIndex]);
        }

        private void dgvFeature_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            SetDetailTool(dgvFeature, dgvFeature.Rows[e.RowIndex]);
        }


       

        //选择半成品与设备型号
        private void dgvDetail_CurrentCellChanged(object sender, EventArgs e)
        {
            if (dgvDetail.CurrentCell != null)
            {
                // The overlay is cleared on every cell change, so it only reappears for the two
                // cases below.
                cmbBcphs.DataSource = null;
                cmbBcphs.Visible = false;

                DataRowView rowview = (DataRowView)dgvDetail.CurrentRow.DataBoundItem;

                // The name column of a half-finished product row, tested by the display text
                // CellValueNeeded supplies.
                if (dgvDetail.CurrentCell.ColumnIndex == dgvDetail.Columns["dr_clmc"].Index
                    && (string)dgvDetail["dr_clbz", dgvDetail.CurrentCell.RowIndex].Value == "半成品")
                {
                    Quota cur_quota = QuotaLib.CreateQuota((string)rowview["dedh"]);
                    ///<summary>刷新可选半成品，设备的型号</summary>
                    if (cur_quota != null)
                    {
                        // Lists the materials related to the row's code, showing names and holding
                        // codes.
                        DataTable func_dt = cur_quota.RelatedGljTable((string)rowview["clbh"]);

                        if (func_dt.Rows.Count > 0)
                        {
                            // The handler is detached while DataSource and Text are set, so
                            // loading the list does not write a value back to the row.
                            cmbBcphs.SelectedIndexChanged -= new EventHandler(cmbBcphs_SelectedIndexChanged);
                            cmbBcphs.DataSource = func_dt;
                            cmbBcphs.ValueMember = "clbh";
                            cmbBcphs.DisplayMember = "clmc";
                            cmbBcphs.Text = (string)dgvDetail.CurrentCell.Value;
                            cmbBcphs.SelectedIndexChanged += new EventHandler(cmbBcphs_SelectedIndexChanged);
                        }
                    }

                }
                else if (dgvDetail.CurrentCell.ColumnIndex == dgvDetail.Columns["dr_clbz"].Index && tsbDrDelete.Enabled && (string)rowview["clbh"]=="")
                {
                    cmbBcphs.SelectedIndexChanged -= new EventHandler(cmbBcphs_SelectedIndexChanged);
                    cmbBcphs.DataSource = new DataView(QuotaLib.ClbzEnumTable, "clbz<4", "", DataViewRowState.CurrentRows);
                    cmbBcphs.ValueMember = "clbz";
                    cmbBcphs.DisplayMember = "cllb";
                    cmbBcphs.Text = (string)dgvDetail.CurrentCell.Value;
                    cmbBcphs.SelectedIndexChanged += new EventHandler(cmbBcphs_SelectedIndexChanged);

                }

                // The overlay covers the cell's displayed rectangle, shifted one pixel up and
                // left.
                if (cmbBcphs.DataSource != null)
                {
                    Rectangle rtgl = dgvDetail.GetCellDisplayRectangle(dgvDetail.CurrentCell.ColumnIndex,
                        dgvDetail.CurrentCell.RowIndex,
                        false);
                    cmbBcphs.Left = rtgl.Left - 1;
                    cmbBcphs.Top = rtgl.Top - 1;
                    cmbBcphs.Width = rtgl.Width;
                    cmbBcphs.Height = rtgl.Height;
                    cmbBcphs.Visible = true;
                }
            }
        }

        private void cmbBcphs_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbBcphs.SelectedValue != null)
            {
                // Picking a product writes its code into the row's clbh cell.
                if (dgvDetail.CurrentCell.ColumnIndex == dgvDetail.Columns["dr_clmc"].Index)
                {
                    string func_clbh = cmbBcphs.SelectedValue.ToString();
                    dgvDetail["dr_clbh", dgvDetail.CurrentRow.Index].Value = func_clbh;
                }
                else if (dgvDetail.CurrentCell.ColumnIndex == dgvDetail.Columns["dr_clbz"].Index)
                {
                    DataRowView func_row_view = (DataRowView)dgvDetail.CurrentRow.DataBoundItem;
                    byte func_value = Convert.ToByte(cmbBcphs.SelectedValue);
                    // Changing to any type other than material (3) clears iszc on the detail row
                    // before the new type is stored.
                    if (func_value != 3 && (bool)func_row_view["iszc"])
                    {
                        DataRow func_drow = foLeDoc.GetDetailRow((int)func_row_view["id"]);
                        func_drow["iszc"] = false;
                    }


                    func_row_view["clbz"] = func_value;
                }
                // Repaints so the new type text and colours show.
                dgvDetail.InvalidateRow(dgvDetail.CurrentRow.Index);
            }
        }

        private void dgvDetail_Scroll(object sender, ScrollEventArgs e)
        {
            if (cmbBcphs != null)
            {
                if (cmbBcphs.Visible == true)
                {
                    // Keeps a visible overlay aligned with the current cell while scrolling.
                    Rectangle rtgl = dgvDetail.GetCellDisplayRectangle(dgvDetail.CurrentCell.ColumnIndex,
                        dgvDetail.CurrentCell.RowIndex,
                        false);
                    cmbBcphs.Left = rtgl.Left - 1;
                    cmbBcphs.Top = rtgl.Top - 1;
                    cmbBcphs.Width = rtgl.Width;
                    cmbBcphs.Height = rtgl.Height;
                }
            }
        }

        private void dgvDetail_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            //如果cmbBcphs已有可视的半成品型号列表，当列宽变动时，改变半成品型号列表的坐标大小值
            if (cmbBcphs != null)
            {
                if (cmbBcphs.Visible == true)
                {
                    Rectangle rtgl = dgvDetail.GetCellDisplayRectangle(dgvDetail.CurrentCell.ColumnIndex,
                        dgvDetail.CurrentCell.RowIndex,
                        false);
                    cmbBcphs.Left = rtgl.Left - 1;
                    cmbBcphs.Top = rtgl.Top - 1;
                    cmbBcphs.Width = rtgl.Width;
                    cmbBcphs.Height = rtgl.Height;
                }
            }
            // The new column width is saved through LayoutLib after every resize.
            LayoutLib.LayoutToXml(e.Column);
        }

        private void dgvDetail_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (e.Control is DataGridViewTextBoxEditingControl)
            {
                DataGridViewTextBoxEditingControl func_ttb = e.Control as DataGridViewTextBoxEditingControl;

                // The grid reuses its editing control across cells, so the handler is removed
                // before being added to avoid attaching it twice.
                func_ttb.TextChanged -= new EventHandler(DetailTextBox_TextChanged);
                func_ttb.TextChanged += new EventHandler(DetailTextBox_TextChanged);
                // On that system flag, input method is switched off for code, price and quantity
                // cells and set to half-width for name and unit cells.
                if (Global.Os_is_Win7)
                {
                    string func_columnName = dgvDetail.CurrentCell.OwningColumn.Name;

                    if (func_columnName == "dr_clbh" || func_columnName == "dr_scjg" || func_columnName == "dr_clyl")
                    {
                        func_ttb.ImeMode = ImeMode.Off;
                    }
                    else if (func_columnName == "dr_clmc" || func_columnName == "dr_cldw")
                    {
                        func_ttb.ImeMode = ImeMode.OnHalf;
                    }
                }
            }
            else if (e.Control is DataGridViewComboBoxEditingControl)
            {
                DataGridViewComboBoxEditingControl func_cbb = e.Control as DataGridViewComboBoxEditingControl;

                // Same remove-then-add pattern for the reused combo box control.
                func_cbb.SelectedIndexChanged -= new EventHandler(DetailComboBox_SelectedIndexChanged);
                func_cbb.SelectedIndexChanged += new EventHandler(DetailComboBox_SelectedIndexChanged);
            }
        }

        private void DetailTextBox_TextChanged(object sender, EventArgs e)
        {
            if (dgvDetail.CurrentRow != null)
            {
                //如果是材料名称单元格才触发查询
                if (dgvDetail.CurrentCell.OwningColumn.Name == "dr_clmc")
                {
                    ///查询所属定额库
                    DataRowView cur_row_view = (DataRowView)dgvDetail.CurrentRow.DataBoundItem;
                    // Each keystroke in the name cell searches the row's own library for basic
                    // resources matching the trimmed text and shows the list; empty text does
                    // nothing.
                    string cur_dedh = (string)cur_row_view["dedh"];
                    string func_clmc = ((DataGridViewTextBoxEditingControl)sender).Text.Trim();

                    if (func_clmc != "")
                    {
                        using (Quota cur_quota = QuotaLib.CreateQuota(cur_dedh))
                        {
                            if (cur_quota != null)
                            {
                                List<BasicGlj> func_list = cur_quota.BasicGljList(func_clmc);
                                ShowGljList(func_list, cur_dedh);

                                rdbQuota.Checked = true;
                            }
                        }
                        
                    }

                }
                else if (dgvDetail.CurrentCell.OwningColumn.Name == "dr_clbh")//如果是材料编号单元格才触发逻辑判断
                {
                    DataRowView row_view = (DataRowView)dgvDetail.CurrentRow.DataBoundItem;
                    string row_clbh = (string)row_view["clbh"];
                    string txt_clbh = ((DataGridViewTextBoxEditingControl)sender).Text.Trim();
                    // In the code cell, once the typed text differs from the stored code and
                    // reaches four characters, the current cell moves to quantity, which ends the
                    // code edit. With stored "0101", typing "0102" jumps at the fourth character.
                    if (txt_clbh!=row_clbh && txt_clbh.Length >= 4)
                    {
                        dgvDetail.CurrentCell = dgvDetail["dr_clyl", dgvDetail.CurrentRow.Index];
                    }
                }

            }
        }

        private void DetailComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(DataGridViewComboBoxEditingControl))
            {
                DataGridViewComboBoxEditingControl func_sender = (DataGridViewComboBoxEditingControl)sender;
                if (func_sender.SelectedValue != null)
                {
                    // The selected value is written back by its runtime type, byte or string;
                    // values of any other type are ignored.
                    if (func_sender.SelectedValue.GetType() == typeof(byte))
                    {
                        byte funcVal = Convert.ToByte(func_sender.SelectedValue);
                        dgvDetail.CurrentCell.Value = funcVal;
                    }
                    else if (func_sender.SelectedValue.GetType() == typeof(string))
                    {
                        string funcVal = Convert.ToString(func_sender.SelectedValue);
                        dgvDetail.CurrentCell.Value = funcVal;
                    }
                }
            }
        }
    }
}
