using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace TelneLix
{
    /// <summary>
    /// Writes report data into an NPOI workbook following an XML layout of sheet elements, each
    /// with an optional head, one or more detail elements and an optional foot. Only sheets whose
    /// rdlc attribute appears in list_rdlc are exported.
    /// </summary>
    public class ExportExcel
    {
        public delegate object TranSharpCodeHandle(string code);
        public delegate void FillReportTableHandle(string tablename);

        private XElement excel;
        private List<string> list_rdlc;
        private string excel_file;
        private DataSet report_ds;

        private TranSharpCodeHandle TranSharpCode;
        private FillReportTableHandle FillReportTable;

        // #hlws
        private int hlws;

        /// <summary>
        /// TranSharpCode resolves "#" codes into values, and FillReportTable is called to load a
        /// detail table before it is read. The constructor already calls TranSharpCode for "#hlws",
        /// so that delegate must be ready to answer when the object is built.
        /// </summary>
        public ExportExcel(XElement excel, List<string> list_rdlc, string excel_file, DataSet report_ds, TranSharpCodeHandle TranSharpCode, FillReportTableHandle FillReportTable)
        {
            this.excel = excel;
            this.list_rdlc = list_rdlc;
            this.excel_file = excel_file;
            this.report_ds = report_ds;

            this.TranSharpCode = TranSharpCode;
            this.FillReportTable = FillReportTable;

            // 为 #hlws 赋初值
            hlws = Convert.ToInt32(TranSharpCode("#hlws"));
        }

        public void PerformExport()
        {
            string ext = Path.GetExtension(excel_file);

            IWorkbook workbook;
            if (ext == ".xls")
                workbook = new HSSFWorkbook();
            else
                workbook = new XSSFWorkbook();

            List<string> list_style = new List<string>();
            TraverseXmlStyle(list_style, excel);
            Dictionary<string, ICellStyle> dict_style = BuildStyle(list_style, workbook);
            
            List<Point> colsequence;
            foreach (XElement page in excel.Elements("sheet"))
            {
                string rdlc_filename = page.Attribute("rdlc").Value;
                if (list_rdlc.Contains(rdlc_filename))
                {
                    //--------------------------------
                    // 使用分级填充报表
                    //--------------------------------
                    byte group = 0;

                    bool continuous;
                    ISheet sheet = CreateSheet(workbook, page, out continuous);
                    if (sheet == null) continue;

                    // A sheet name seen for the first time gives one pass with group 0. A repeated
                    // name turns on continuous mode, which appends one head/detail/foot block per
                    // group value 1, 2, 3… until DetailContainsData finds no rows for the next
                    // group.
                    do{
                        //------------------------------
                        // 检查是否有当前分级数据
                        //------------------------------
                        if (continuous)
                        {
                            // The pre-increment matters here, because group 0 is never tested in
                            // continuous mode and the first block filled is group 1.
                            if (!DetailContainsData(page, ++group)) break;
                        }

                        // Every pass rebuilds colsequence from the head, so the detail and foot of
                        // that block are padded against the column layout of their own head.
                        int rownum = FillHead(page, sheet, dict_style, out colsequence);
                        decimal sumval = new decimal(0);
                        foreach (XElement detail in page.Elements("detail"))
                        {
                            decimal detailSum;
                            rownum = FillDetail(detail, sheet, rownum, group, colsequence, dict_style, out detailSum);
                            sumval += detailSum;
                        }
                        FillFoot(page, sheet, rownum, colsequence, dict_style, sumval);

                    } while (continuous);
                }
            }

            WriteToExcel(workbook, excel_file);
        }

        /// <summary>
        /// Gathers every distinct style name used by the exported sheets, so that styles are
        /// created only for names that are actually referenced. Sheets filtered out by list_rdlc
        /// and all their descendants are skipped.
        /// </summary>
        private void TraverseXmlStyle(List<String> list_style, XElement parent)
        {
            foreach (XElement child in parent.Elements())
            {
                bool handle_child = true;
                if (child.Name == "sheet")
                {
                    string rdlc_filename = child.Attribute("rdlc").Value;
                    if (!list_rdlc.Contains(rdlc_filename))
                    {
                        handle_child = false;
                    }
                }

                if (handle_child)
                {
                    XAttribute style = child.Attribute("style");
                    if (style != null && !list_style.Contains(style.Value))
                    {
                        list_style.Add(style.Value);
                    }

                    TraverseXmlStyle(list_style, child);
                }
            }
        }

        /// <summary>
        /// Style names are positional codes. Characters 3 and 4 give vertical and horizontal
        /// alignment, 5–7 the font (two-digit point size plus "B" for bold), 8 the border set, and
        /// the optional 9 wrapping. For example, "CS_CC12RA" gives centre/centre alignment, a
        /// 12-point non-bold font and thin borders on all sides. Any name shorter than 9 characters
        /// throws here.
        /// </summary>
        private Dictionary<string, ICellStyle> BuildStyle(List<string> list_style, IWorkbook workbook)
        {
            Dictionary<string, ICellStyle> dict_style = new Dictionary<string, ICellStyle>();

            string AS = "AS";
            // "AS" only marks the digit-per-cell amount layout and has no style of its own. It is
            // replaced by the two styles that FillHead uses to draw the digits.
            if (list_style.Contains(AS))
            {
                list_style.Remove(AS);

                // 添加所需样式
                if (!list_style.Contains("CS_CC12RA")) list_style.Add("CS_CC12RA");
                if (!list_style.Contains("CS_CC12RH")) list_style.Add("CS_CC12RH");
            }

            Dictionary<string, IFont> dict_font = new Dictionary<string, IFont>();
            foreach (string style in list_style)
            {
                // Fonts are shared between styles that have the same three-character font code,
                // which keeps the workbook from getting one font per style.
                string font = style.Substring(5, 3);
                if (!dict_font.ContainsKey(font))
                {
                    IFont ifont = workbook.CreateFont();
                    ifont.FontName = "宋体";
                    ifont.FontHeightInPoints = Int16.Parse(font.Substring(0, 2));
                    if (font.Substring(2) == "B")
                    {
                        ifont.Boldweight = (short)FontBoldWeight.Bold;
                    }
                    dict_font.Add(font, ifont);
                }
            }

            ICellStyle current;
            foreach (string style in list_style)
            {
                current = workbook.CreateCellStyle();

                switch (style.Substring(3, 1))
                {
                    case "C":
                        current.VerticalAlignment = VerticalAlignment.Center;
                        break;
                    case "B":
                        current.VerticalAlignment = VerticalAlignment.Bottom;
                        break;
                    default:
                        current.VerticalAlignment = VerticalAlignment.Top;
                        break;
                }

                switch (style.Substring(4, 1))
                {
                    case "C":
                        current.Alignment = HorizontalAlignment.Center;
                        break;
                    case "R":
                        current.Alignment = HorizontalAlignment.Right;
                        break;
                    case "D":
                        current.Alignment = HorizontalAlignment.Distributed;
                        break;
                    case "F":
                        current.Alignment = HorizontalAlignment.Fill;
                        break;
                    default:
                        current.Alignment = HorizontalAlignment.Left;
                        break;
                }

                current.SetFont(dict_font[style.Substring(5, 3)]);

                switch (style.Substring(8, 1))
                {
                    case "B":
                        current.BorderBottom = BorderStyle.Thin;
                        current.BorderLeft = BorderStyle.None;
                        current.BorderRight = BorderStyle.None;
                        current.BorderTop = BorderStyle.None;
                        break;
                    case "L":
                        current.BorderBottom = BorderStyle.None;
                        current.BorderLeft = BorderStyle.Thin;
                        current.BorderRight = BorderStyle.None;
                        current.BorderTop = BorderStyle.None;
                        break;
                    case "R":
                        current.BorderBottom = BorderStyle.None;
                        current.BorderLeft = BorderStyle.None;
                        current.BorderRight = BorderStyle.Thin;
                        current.BorderTop = BorderStyle.None;
                        break;
                    case "A":
                        current.BorderBottom = BorderStyle.Thin;
                        current.BorderLeft = BorderStyle.Thin;
                        current.BorderRight = BorderStyle.Thin;
                        current.BorderTop = BorderStyle.Thin;
                        break;
                    case "S":
                        current.BorderBottom = BorderStyle.None;
                        current.BorderLeft = BorderStyle.Thin;
                        current.BorderRight = BorderStyle.Thin;
                        current.BorderTop = BorderStyle.None;
                        break;
                    case "M":
                        current.BorderBottom = BorderStyle.None;
                        current.BorderLeft = BorderStyle.Thin;
                        current.BorderRight = BorderStyle.Thin;
                        current.BorderTop = BorderStyle.Thin;
                        break;
                    case "W":
                        current.BorderBottom = BorderStyle.Thin;
                        current.BorderLeft = BorderStyle.Thin;
                        current.BorderRight = BorderStyle.Thin;
                        current.BorderTop = BorderStyle.None;
                        break;
                    case "H":
                        current.BorderBottom = BorderStyle.Thin;
                        current.BorderLeft = BorderStyle.Thin;
                        current.BorderRight = BorderStyle.Medium;
                        current.BorderTop = BorderStyle.Thin;
                        break;
                    default:
                        break;
                }

                // A 9-character name wraps by default, while a 10th character wraps only when it
                // is "W".
                current.WrapText = style.Length >= 10 ? style.Substring(9, 1) == "W" : true;
                
                dict_style.Add(style, current);
            }

            return dict_style;
        }

        /// <summary>
        /// Returns the existing sheet when the name is already present and sets continuous, leaving
        /// its print setup and column widths untouched. A new sheet requires the scale, landscape
        /// and colwidth attributes.
        /// </summary>
        private ISheet CreateSheet(IWorkbook workbook, XElement page, out bool continuous)
        {
            ISheet sheet = null;

            continuous = false;

            string name = page.Attribute("name").Value;
            sheet = workbook.GetSheet(name);

            if (sheet == null)
            {
                sheet = workbook.CreateSheet(name);

                string scale = page.Attribute("scale").Value;
                string landscape = page.Attribute("landscape").Value;
                string colwidth = page.Attribute("colwidth").Value;

                sheet.HorizontallyCenter = true;
                sheet.PrintSetup.PaperSize = (short)PaperSize.A4;
                sheet.PrintSetup.Landscape = landscape == "true" ? true : false;
                double margin = sheet.PrintSetup.Landscape ? 0.60 : 0.80;
                sheet.SetMargin(MarginType.TopMargin, margin);
                sheet.SetMargin(MarginType.BottomMargin, margin);
                sheet.SetMargin(MarginType.LeftMargin, 0.32);
                sheet.SetMargin(MarginType.RightMargin, 0.32);
                sheet.FitToPage = false;

                // 打印缩放比例
                short powerscale;
                if (Int16.TryParse(scale, out powerscale))
                {
                    sheet.PrintSetup.Scale = powerscale;
                    if (powerscale != 100)
                    {
                        // Any print scale other than 100 also sets the on-screen zoom to 3/4.
                        sheet.SetZoom(3, 4);
                    }
                }

                int actualIndex = 0;
                // Widths are in characters. Entries that don't parse are skipped without using up
                // a column index. For example, 10 becomes 10*256+160 = 2720 units.
                foreach (string widthstr in colwidth.Split('|'))
                {
                    double width;
                    if (Double.TryParse(widthstr, out width))
                    {
                        int widthUnits = (int)(width * 256) + 160;
                        sheet.SetColumnWidth(actualIndex++, widthUnits);
                    }
                }
            }
            else
            {
                continuous = true;
            }

            return sheet;
        }

        private bool DetailContainsData(XElement page, int group)
        {
            bool result = false;
            XElement detail = page.Element("detail");
            if (detail != null)
            {
                XAttribute att_tablename = detail.Attribute("tablename");
                if (att_tablename != null && report_ds.Tables.Contains(att_tablename.Value))
                {
                    // The table must have a "group" column for this filter to be valid.
                    DataView dv = new DataView(report_ds.Tables[att_tablename.Value], String.Format("group={0}", group), "", DataViewRowState.CurrentRows);
                    result = dv.Count > 0;
                }
            }
            
            return result;
        }

        /// <summary>
        /// Returns the first free row after the head. Head cell regions are
        /// "firstRow,lastRow,firstCol,lastCol", with the rows relative to the first row of this
        /// block.
        /// </summary>
        private int FillHead(XElement page, ISheet sheet, Dictionary<string, ICellStyle> dict_style, out List<Point> colsequence)
        {
            XAttribute att;

            // 添加分页符
            int startrow = sheet.PhysicalNumberOfRows;
            if (startrow > 0)
            {
                sheet.SetRowBreak(startrow - 1);
            }

            int rowindex = startrow;
            colsequence = new List<Point>();

            XElement head = page.Element("head");
            if (head != null)
            {
                // 先处理 head.rowheight (行高)
                att = head.Attribute("rowheight");
                if (att != null)
                {
                    float height;
                    foreach (string heightstr in att.Value.Split('|'))
                    {
                        if (float.TryParse(heightstr, out height))
                        {
                            // Head rows exist only as far as the rowheight list reaches. Cells
                            // whose rows fall outside it are not drawn by the default branch.
                            sheet.CreateRow(rowindex++).HeightInPoints = height;
                        }
                    }
                }

                foreach (XElement cell in head.Elements("cell"))
                {
                    string region = cell.Attribute("region").Value;
                    string style = cell.Attribute("style").Value;
                    string content = cell.Attribute("content").Value;
                    string[] region_coor = region.Split(',');
                    int startCol = Int32.Parse(region_coor[0]) + startrow;
                    int endCol = Int32.Parse(region_coor[1]) + startrow;
                    int startCell = Int32.Parse(region_coor[2]);
                    int endCell = Int32.Parse(region_coor[3]);

                    // 获取文本内容
                    string _content = HandleContent(content, 0);
                    // Cells that end on the last head row set the column spans that empty detail
                    // and foot cells are padded to.
                    if (endCol == rowindex - 1) // 记录序列
                    {
                        // 将部分列填充一致
                        // 如凭证号最后一行为空值，则应使此空白单元格格式与其它列一致
                        colsequence.Add(new Point(startCell, endCell));
                    }

                    //--------------------------------------
                    // 特殊字符处理
                    //--------------------------------------
                    if (style.StartsWith("AS")) // 数值类型特殊字符处理
                    {
                        // The amount is spread one character per cell, right-aligned with its
                        // decimal point removed. For example, "123.45" across 7 cells gives "
                        // 12345". Every third cell counted from the right gets the medium right
                        // border, which marks digit groups. Amounts longer than the span are not
                        // written at all.
                        int cols = endCell - startCell + 1;
                        string amount = _content.Replace(".", "");
                        if (cols >= amount.Length)
                        {
                            string paddedAmount = amount.PadLeft(cols);
                            for (int j = 0; j < cols; j++)
                            {
                                ICell newcell = sheet.GetRow(startCol).CreateCell(j + startCell);
                                if ((cols - j) % 3 == 0)
                                {
                                    newcell.CellStyle = dict_style["CS_CC12RH"];
                                }
                                else
                                {
                                    newcell.CellStyle = dict_style["CS_CC12RA"];
                                }
                                newcell.SetCellValue(paddedAmount.Substring(j, 1));
                            }
                        }
                    }
                    //--------------------------------------
                    // 默认情况: 处理样式
                    //--------------------------------------
                    else if (startCol <= endCol && endCol < rowindex)
                    {
                        for (int j = startCol; j <= endCol; j++)
                        {
                            for (int k = startCell; k <= endCell; k++)
                            {
                                sheet.GetRow(j).CreateCell(k).CellStyle = dict_style[style];
                            }
                        }
                        sheet.GetRow(startCol).GetCell(startCell).SetCellValue(_content);

                        if (endCol > startCol || endCell > startCell)
                        {
                            // A single cell is never merged, and merging happens only for real
                            // ranges.
                            sheet.AddMergedRegion(new CellRangeAddress(startCol, endCol, startCell, endCell));
                        }
                    }
                }

                // 打印范围有内容才生效？
                {
                    bool repeating = false;
                    att = head.Attribute("repeating");
                    if (att != null)
                    {
                        repeating = att.Value == "true";
                    }

                    if (repeating)
                    {
                        // This assumes the last recorded span is the rightmost one and that at
                        // least one span exists. The repeat range starts at row 0, not at this
                        // block's first row.
                        int maxCell = colsequence[colsequence.Count - 1].Y;
                        sheet.RepeatingRows = new CellRangeAddress(0, rowindex - 1, 0, maxCell);
                    }
                }
            }

            return rowindex;
        }

        /// <summary>
        /// Writes the rows of one detail table starting at startrow and returns the next free row.
        /// Through sumval it returns the total of the sumby column over the rows that were written.
        /// </summary>
        private int FillDetail(XElement detail, ISheet sheet, int startrow, int group, List<Point> colsequence, Dictionary<string, ICellStyle> dict_style, out decimal sumval)
        {
            int rownum = startrow;
            sumval = new decimal(0);

            XAttribute att;
            string tablename = detail.Attribute("tablename").Value;
            string rowfilter = detail.Attribute("rowfilter").Value;
            string rowheight = detail.Attribute("rowheight").Value;
            string byband = detail.Attribute("byband").Value;
            string style = detail.Attribute("style").Value;

            List<float> rowheights = new List<float>();
            foreach (string heightstr in rowheight.Split('|'))
            {
                float height;
                if (Single.TryParse(heightstr, out height))
                {
                    rowheights.Add(height);
                }
            }

            FillReportTable(tablename);
            
            string sumby = "";
            att = detail.Attribute("sumby");
            // An unknown sumby column turns summing off instead of failing.
            if (att != null && report_ds.Tables[tablename].Columns.Contains(att.Value))
            {
                sumby = att.Value;
            }

            int fitedrows = 0;
            att = detail.Attribute("fitedrows");
            if (att != null)
            {
                Int32.TryParse(att.Value, out fitedrows);
            }

            // In continuous mode the configured rowfilter is ignored and rows are selected by
            // group alone. With group 0, "≠" in the filter is turned into the DataView "<>"
            // operator.
            if (group == 0)
            {
                rowfilter = rowfilter.Replace("≠", "<>");
            }
            else
            {
                rowfilter = string.Format("group={0}", group);
            }
            using (DataView dv = new DataView(report_ds.Tables[tablename], rowfilter, "", DataViewRowState.CurrentRows))
            {
                foreach (DataRowView rowview in dv)
                {
                    #region
                    XElement apply = detail;
                    // In banded mode each row takes its layout from a "band_N" child picked by the
                    // row's band column. A missing band element leaves the row with no cells, and
                    // endrow stays one before rownum.
                    if (byband == "true")
                    {
                        string bandname = string.Format("band_{0}", rowview["band"]);
                        apply = detail.Element(bandname);
                    }

                    int endrow = rownum - 1;
                    int sub_padding = 0;
                    if (apply != null)
                        foreach (XElement child in apply.Elements())
                        {
                            if (child.Name == "sub-detail")
                            {
                                att = child.Attribute("relation");
                                if (att != null)
                                {
                                    string relational_field = att.Value;
                                    DataColumnCollection columns = report_ds.Tables[tablename].Columns;
                                    if (columns.Contains(relational_field) && columns[relational_field].DataType == typeof(int))
                                    {
                                        int param = (int)rowview[relational_field];
                                        // Sub-detail rows start below what the band has written so
                                        // far, and any later cells in the same band start below
                                        // them. The relation column must be an int.
                                        endrow += FillSubDetail(child, param, endrow + 1, sheet, dict_style);
                                        sub_padding = endrow + 1 - rownum;
                                    }
                                }
                            }
                            else
                            {
                                int max = FillCellOfDetail(child, rowview, rownum + sub_padding, rowheights, sheet, dict_style);
                                if (max > endrow) endrow = max;
                            }
                        }
                    // Padding is applied only when the record took exactly one sheet row.
                    if (rownum == endrow)
                    {
                        IRow currentRow = sheet.GetRow(rownum);
                        SupplementCell(currentRow, colsequence, dict_style[style]);
                    }

                    // 处理下一行
                    rownum = endrow + 1;

                    // 求和
                    if (sumby != "")
                    {
                        // The sumby column must hold a non-null decimal, or the cast throws.
                        sumval += (decimal)rowview[sumby];
                    }

                    // 补齐
                    if (fitedrows > 0 && rownum - startrow >= fitedrows)
                    {
                        break;
                    }
                    #endregion
                }
            }

            // 最后应在有效行末尾补齐剩余行
            if (fitedrows > 0)
            {
                while (rownum < startrow + fitedrows)
                {
                    IRow currentRow = sheet.CreateRow(rownum);
                    // Filler rows parse the whole rowheight attribute, so with fitedrows it must
                    // be a single number and not a "|" list.
                    currentRow.HeightInPoints = float.Parse(rowheight);
                    
                    SupplementCell(currentRow, colsequence, dict_style[style]);

                    rownum++;
                }
            }

            return rownum;
        }

        /// <summary>
        /// Writes one row per record whose relation column equals param and returns that row count.
        /// Only the first rowheight value is used, so every sub cell must stay on one row.
        /// </summary>
        private int FillSubDetail(XElement subdetail, int param, int rownum, ISheet sheet, Dictionary<string, ICellStyle> dict_style)
        {
            int padding = 0;

            string tablename = subdetail.Attribute("tablename").Value;
            string relation = subdetail.Attribute("relation").Value;
            string rowheight = subdetail.Attribute("rowheight").Value;

            List<float> rowheights = new List<float>();
            float height;
            if (Single.TryParse(rowheight, out height))
            {
                rowheights.Add(height);
            }

            string rowfilter = String.Format("{0}={1}", relation, param);
            using (DataView dv = new DataView(report_ds.Tables[tablename], rowfilter, "", DataViewRowState.CurrentRows))
            {
                padding = dv.Count;

                foreach (DataRowView rowview in dv)
                {
                    foreach (XElement cell in subdetail.Elements("cell"))
                    {
                        FillCellOfDetail(cell, rowview, rownum, rowheights, sheet, dict_style);
                    }
                    rownum++;
                }
            }

            return padding;
        }

        /// <summary>
        /// The region is either "firstCol,lastCol" on rownum or
        /// "rowOffset,lastRowOffset,firstCol,lastCol". Returns the last row that was used. Rows
        /// created here take their heights from rowheights by offset, so the list needs an entry
        /// for every offset the region touches.
        /// </summary>
        private int FillCellOfDetail(XElement cell, DataRowView dataRow, int rownum, List<float> rowheights, ISheet sheet, Dictionary<string, ICellStyle> dict_style)
        {
            XAttribute att;
            string region = cell.Attribute("region").Value;
            string style = cell.Attribute("style").Value;
            string field = cell.Attribute("field").Value;

            // 处理小数点位数
            int decimals = 2;
            att = cell.Attribute("decimals");
            if (att != null)
            {
                if (att.Value == "hlws")
                {
                    // The "hlws" value is the number read from TranSharpCode when the object was
                    // constructed.
                    decimals = hlws;
                }
                else
                {
                    Int32.TryParse(att.Value, out decimals);
                }
            }

            string content = HandleField(dataRow, field, decimals);

            string[] region_coor = region.Split(',');
            int startrow = rownum;
            int endrow = rownum;
            int startcell = Int32.Parse(region_coor[0]);
            int endcell = Int32.Parse(region_coor[1]);
            if (region_coor.Length == 4)
            {
                startrow = Int32.Parse(region_coor[0]) + rownum;
                endrow = Int32.Parse(region_coor[1]) + rownum;
                startcell = Int32.Parse(region_coor[2]);
                endcell = Int32.Parse(region_coor[3]);
            }

            // 由于先设置行高，此时行可真正被创建
            for (int i = startrow; i <= endrow; i++)
            {
                var row = sheet.GetRow(i);
                if (row == null)
                {
                    row = sheet.CreateRow(i);
                    row.HeightInPoints = rowheights[i - rownum];
                }
            }

            //--------------------------------------
            // 设置最佳行高
            //--------------------------------------
            att = cell.Attribute("bestrowheight");
            float emSize;
            // Best-fit height applies only to single-row regions. The point size is read from
            // characters 5–6 of the style name.
            if (att != null && startrow == endrow && float.TryParse(style.Substring(5, 2), out emSize))
            {
                SetBestRowHeight(sheet, startrow, startcell, endcell, content, emSize);
            }

            for (int i = startrow; i <= endrow; i++)
            {
                for (int j = startcell; j <= endcell; j++)
                {
                    sheet.GetRow(i).CreateCell(j).CellStyle = dict_style[style];
                }
            }
            // The value goes in the top-left cell and the rest of the range only carries the
            // style, so borders still draw across the merge.
            sheet.GetRow(startrow).GetCell(startcell).SetCellValue(content);

            if (endrow > startrow || endcell > startcell)
            {
                sheet.AddMergedRegion(new CellRangeAddress(startrow, endrow, startcell, endcell));
            }

            return endrow;
        }

        /// <summary>
        /// Writes foot rows straight after the detail. Cell regions here are only
        /// "firstCol,lastCol", and rowheight must be an integer.
        /// </summary>
        private void FillFoot(XElement page, ISheet sheet, int rownum, List<Point> colsequence, Dictionary<string, ICellStyle> dict_style, decimal sumval)
        {
            XElement foot = page.Element("foot");
            if (foot != null)
            {
                foreach (XElement footrow in foot.Elements("footrow"))
                {
                    IRow currentRow = sheet.CreateRow(rownum);
                    string rowheight = footrow.Attribute("rowheight").Value;
                    currentRow.HeightInPoints = int.Parse(rowheight);
                    foreach (XElement cell in footrow.Elements("cell"))
                    {
                        string region = cell.Attribute("region").Value;
                        string style = cell.Attribute("style").Value;
                        string content = cell.Attribute("content").Value;

                        string[] region_coor = region.Split(',');
                        int startcell = Int32.Parse(region_coor[0]);
                        int endcell = Int32.Parse(region_coor[1]);
                        string _content = HandleContent(content, sumval);

                        for (int i = startcell; i <= endcell; i++)
                        {
                            currentRow.CreateCell(i).CellStyle = dict_style[style];
                        }
                        currentRow.GetCell(startcell).SetCellValue(_content);

                        if (endcell > startcell)
                        {
                            sheet.AddMergedRegion(new CellRangeAddress(rownum, rownum, startcell, endcell));
                        }
                    }

                    // 一致化处理
                    XAttribute att = footrow.Attribute("style");
                    if (att != null)
                    {
                        ICellStyle newStyle = dict_style[att.Value];
                        foreach (Point point in colsequence)
                        {
                            if (currentRow.GetCell(point.X) == null)
                            {
                                for (int i = point.X; i <= point.Y; i++)
                                {
                                    currentRow.CreateCell(i).CellStyle = newStyle;
                                }
                                if (point.Y > point.X)
                                {
                                    sheet.AddMergedRegion(new CellRangeAddress(rownum, rownum, point.X, point.Y));
                                }
                            }
                        }
                    }

                    rownum++;
                }
            }
        }

        /// <summary>
        /// Parses a "+"/"-"/"*" expression from left to right without precedence. "#code" terms are
        /// resolved through TranSharpCode, and "$" stands for sumval. Plain text is copied as-is
        /// and flushes the running amount with 2 decimals before it. For example, "Total:+$" with
        /// sumval 150 gives "Total:150.00". Any "-" or "*" in literal text is also read as an
        /// operator. A trailing amount of exactly zero is dropped.
        /// </summary>
        private string HandleContent(string content, decimal sumval)
        {
            string retult = "";
            decimal amout = new decimal(0);
            bool lastIsGross = false;

            content = content.Replace("-", "+-");
            content = content.Replace("*", "+*");
            foreach (string part in content.Split('+'))
            {
                string term = part;
                string op = "";
                if (term.StartsWith("-"))
                {
                    term = part.Substring(1);
                    op = "-";
                }
                else if (term.StartsWith("*"))
                {
                    term = part.Substring(1);
                    op = "*";
                }

                if (term.StartsWith("#")) // 调用代码（特殊字符）
                {
                    // 委托
                    object result = TranSharpCode(term);

                    if (result != null)
                    {
                        if (result.GetType() == typeof(decimal))
                        {
                            switch (op)
                            {
                                case "-": amout -= (decimal)result; break;
                                case "*": amout *= (decimal)result; break;
                                default: amout += (decimal)result; break;
                            }
                            lastIsGross = true;
                        }
                        else
                        {
                            if (lastIsGross)
                            {
                                retult += string.Format("{0:F2}", amout);
                                lastIsGross = false;
                            }
                            // A non-decimal result is cast to string, so TranSharpCode must return
                            // either a decimal or a string.
                            retult += (string)result;
                        }
                    }
                }
                else if (term.StartsWith("$")) // 求和值（内部特殊字符）
                {
                    switch (op)
                    {
                        case "-": amout -= sumval; break;
                        case "*": amout *= sumval; break;
                        default: amout += sumval; break;
                    }
                    lastIsGross = true;
                }
                else
                {
                    if (lastIsGross)
                    {
                        retult += string.Format("{0:F2}", amout);
                        lastIsGross = false;
                    }
                    retult += term;
                }
            }

            if (lastIsGross && amout != new decimal(0))
            {
                retult += string.Format("{0:F2}", amout);
            }

            // 处理换行
            retult = retult.Replace("\\n", "\n");

            return retult;
        }

        /// <summary>
        /// Works like HandleContent, but the terms are column names. Decimal columns are added up
        /// with null read as 0, while other columns and unknown names are written as text. The
        /// amount is printed with the given number of decimals only when it is non-zero, so a zero
        /// total leaves no text, and a plain "0" result becomes an empty cell.
        /// </summary>
        private string HandleField(DataRowView drv, string field, int decimals)
        {
            string retult = "";
            DataColumnCollection columns = drv.Row.Table.Columns;
            string format = "{0:F" + decimals + "}";
            decimal amout = new decimal(0);

            field = field.Replace("-", "+-");
            field = field.Replace("*", "+*");
            foreach (string part in field.Split('+'))
            {
                string fieldname = part;
                string op = "";
                if (part.StartsWith("-"))
                {
                    fieldname = part.Substring(1);
                    op = "-";
                }
                else if (part.StartsWith("*"))
                {
                    fieldname = part.Substring(1);
                    op = "*";
                }

                if (columns.Contains(fieldname)) // 常规字段
                {
                    if (columns[fieldname].DataType == System.Type.GetType("System.Decimal"))
                    {
                        decimal tmpval = drv[fieldname] is System.DBNull ? new decimal(0) : (decimal)drv[fieldname];
                        switch (op)
                        {
                            case "-": amout -= tmpval; break;
                            case "*": amout *= tmpval; break;
                            default: amout += tmpval; break;
                        }
                    }
                    else
                    {
                        if (amout != new decimal(0))
                        {
                            retult += string.Format(format, amout);
                            amout = new decimal(0);
                        }
                        retult += drv[fieldname].ToString();
                    }
                }
                else
                {
                    if (amout != new decimal(0))
                    {
                        retult += string.Format(format, amout);
                        amout = new decimal(0);
                    }
                    retult += fieldname;
                }
            }

            if (amout != new decimal(0))
            {
                retult += string.Format(format, amout);
            }

            if (retult == "0")
            {
                retult = "";
            }
            else
            {
                retult = retult.Replace("\\n", "\n");
            }

            return retult;
        }

        /// <summary>
        /// Fills every head span whose first cell is still empty in this row with the given style
        /// and merges it, so blank columns keep their borders.
        /// </summary>
        private void SupplementCell(IRow current, List<Point> colsequence, ICellStyle style)
        {
            int rownum = current.RowNum;
            foreach (Point point in colsequence)
            {
                // 实际已存在含数据的单元格
                if (current.GetCell(point.X) == null)
                {
                    for (int i = point.X; i <= point.Y; i++)
                    {
                        current.CreateCell(i).CellStyle = style;
                    }

                    if (point.Y > point.X)
                    {
                        current.Sheet.AddMergedRegion(new CellRangeAddress(rownum, rownum, point.X, point.Y));
                    }
                }
            }
        }

        /// <summary>
        /// Grows a row so wrapped text fits. The byte count in the system code page stands in for
        /// display width, which counts wide characters twice. For example, 20 bytes at 12 pt gives
        /// exWidth = 20*12/12*1.1 = 22. Across a 10-point width the height becomes 2*12 + 2*12 =
        /// 48. Text that fits leaves the height unchanged.
        /// </summary>
        private void SetBestRowHeight(ISheet sheet, int rownum, int startCol, int endCol, string text, float emSize)
        {
            // 目标区域宽度（单位：磅）
            float totalWidth = 0;
            for (int i = startCol; i <= endCol; i++)
            {
                totalWidth += sheet.GetColumnWidthInPixels(i) / 7.1115f;
            }
            
            IRow row = sheet.GetRow(rownum);
            if (row != null)
            {
                // 这里无法精确计算假定中文为两倍宽度
                int byteCount = Encoding.Default.GetByteCount(text);
                // 预设边距（每个字右侧留下10%）
                float exWidth = byteCount * emSize / 12 * 1.1f;
                if (exWidth > totalWidth)
                {
                    // 预设边距为 1
                    row.HeightInPoints = 2 * emSize + (int)(exWidth / totalWidth) * emSize;
                }
            }
        }

        private void WriteToExcel(IWorkbook workbook, string filename)
        {
            // FileMode.Create overwrites any existing file at this path.
            using (FileStream file = new FileStream(filename, FileMode.Create))
            {
                workbook.Write(file);
                file.Close();
            }
        }
    }
}
