/*
 * Static helpers that test strings for numeric forms, spell decimal amounts as capital Chinese
 * money text, map digits to Chinese numerals, merge arrays, rewrite a number format inside an RDLC
 * report file, check for a property by reflection, and handle a grid cell event.
 * ConvertToCapitalRMB walks the amount digit by digit and asks CapitalRMBUnit for each position's
 * unit. ResetRdlcFormat edits the report file in place. ComboColumn_CellValueChanged is shaped to
 * be attached to a DataGridView's CellValueChanged event.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;

namespace TelneLix
{
    /// <summary>
    /// Common 的摘要说明
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// 判断是否为数字
        /// </summary>
        public static bool IsNumber(string strNumber)
        {
	
		// Any character other than digits, dot or minus rejects the string.
		System.Text.RegularExpressions.Regex notNumberRegex = new System.Text.RegularExpressions.Regex(@"[^0-9.-]");//有不是数字的

		// All parts around the dots are optional, so any string with two dots is rejected, e.g.
		// "1.2.3" or "1..2".
		System.Text.RegularExpressions.Regex hasVersionRegex = new System.Text.RegularExpressions.Regex(@"[0-9]*[.][0-9]*[.][0-9]*"); //有版本号样式

		// Likewise any two minus signs reject the string, e.g. "2020-1-5".
		System.Text.RegularExpressions.Regex hasDashRegex = new System.Text.RegularExpressions.Regex(@"[0-9]*[-][0-9]*[-][0-9]*"); //有日期样式

		string minusDecimal = @"^([-]|[.]|[-.]|[0-9])[0-9]*[.]*[0-9]+$";//包括正负数,小数

		string minusInteger = @"^([-]|[0-9])[0-9]*$";//包括正负整数

		// A single digit such as "5" fails the decimal pattern, which needs at least two
		// characters, but passes the integer one.
		System.Text.RegularExpressions.Regex IsHasMinRegex = new System.Text.RegularExpressions.Regex("(" + minusDecimal + ")|(" + minusInteger + ")");//正负整数和小数

		// All four tests must hold, e.g. "-12.5" passes and "1.2.3" fails only on the version
		// test.
		return

				!notNumberRegex.IsMatch(strNumber) &&

				!hasVersionRegex.IsMatch(strNumber) &&

				!hasDashRegex.IsMatch(strNumber) &&

				IsHasMinRegex.IsMatch(strNumber);

   }
        #region 常用类型数据转化

        /// <summary>
        /// 检查是否是纯数字（浮点）
        /// </summary>
        /// <param name="value">需要验证的字符串</param>
        /// <returns>是true 否false</returns>
        public static bool IsNumeric(this string value)
        {
            // Optional sign, digits, at most one dot, digits; no exponent or group separators are
            // accepted.
            return Regex.IsMatch(value, @"^[+-]?\d*[.]?\d*$");
        }
        /// <summary>
        /// 检查是否是数字，值存入result
        /// </summary>
        public static bool IsNumeric(string value,out decimal result)
        {
            // result stays 0 whenever conversion fails.
            result = 0;
            try
            {
                // Any exception, such as bad format or overflow, falls into the catch and gives
                // false.
                result = Convert.ToDecimal(value);
              
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 检查是否是纯数字（整数）
        /// </summary>
        /// <param name="value">需要验证的字符串</param>
        /// <returns>是true 否false</returns>
        public static bool IsInt(string value)
        {
            return Regex.IsMatch(value, @"^[+-]?\d*$");
        }

        /// <summary>
        /// 检查无符号数字（浮点）
        /// </summary>
        /// <param name="value">需要验证的字符串</param>
        /// <returns>是true 否false</returns>
        public static bool IsUnsign(string value)
        {
            // Same shape as IsNumeric but with no sign allowed.
            return Regex.IsMatch(value, @"^\d*[.]?\d*$");
        }
        #endregion
        /// <summary>
        /// 将数字转换为大写金额
        /// </summary>
        /// <param name="currency">需要转化的金额字符串</param>
        public static string ConvertToCapitalRMB(decimal currency)
        {
            String result = "";
            String[] CapitalNumberStringArray = new String[] { "零", "壹", "贰", "叁", "肆", "伍", "陆", "柒", "捌", "玖" };
            // Two fixed decimals with the dot removed, so the remaining length gives each digit's
            // place; 1005.30 becomes "100530".
            String RMBCurrencyString = String.Format("{0:F2}", Math.Abs(currency)).Replace(".", "");
            // Tracing "100530": 壹仟, 零, 零, 伍元, 叁角, 零, giving "壹仟零零伍元叁角零".
            while (RMBCurrencyString.Length != 0)
            {
                int iNumberDigital = Convert.ToInt32(RMBCurrencyString.Substring(0, 1));
                String strNumberDigital = CapitalNumberStringArray[iNumberDigital];
                result = result + strNumberDigital + CapitalRMBUnit(RMBCurrencyString.Length, iNumberDigital == 0);
                RMBCurrencyString = RMBCurrencyString.Substring(1);
            }
            // The slash marks the end so a trailing zero can be removed by the "零/" replacement.
            result += "/";
            // Repeated until no pair remains, so a run of any length collapses to one 零.
            while (result.Contains("零零")) {
                result=result.Replace("零零", "零");
            }
            
            result = result.Replace("零亿", "亿");
            result = result.Replace("零万", "万");
            // For 100000000 the text reaches "壹亿万零元零/" here; this step and the next two leave
            // "壹亿元".
            result = result.Replace("亿万", "亿");
            result = result.Replace("零元", "元");
            result = result.Replace("零/", "");
            result = result.Replace("/", "");
            // The sign is added here because the digits came from Math.Abs.
            if (currency < 0)
            {
                result = "（负）" + result;
            }
            return result;
        }
        /// <summary>
        /// pos counts from the right of the two-decimal digit string; 元, 万 and 亿 are emitted even
        /// for a zero digit, and positions above 14 get no unit.
        /// </summary>
        private static string CapitalRMBUnit(int pos,bool zero)
        {
            string result = "";
            switch (pos)
            {
                case 1:
                    result = zero?"":"分";
                    break;
                case 2:
                    result = zero ? "" : "角";
                    break;
                case 3:
                    result = "元";
                    break;
                case 4:
                case 8:
                case 12:
                    result =zero ?"": "拾";
                    break;
                case 5:
                case 9:
                case 13:
                    result = zero ? "" : "佰";
                    break;
                case 6:
                case 10:
                case 14:
                    result = zero ? "" : "仟";
                    break;
                case 7:
                    result = "万";
                    break;
                case 11:
                    result = "亿";
                    break;
            }
            return result;
        }
        /// <summary>
        /// Only 0 to 9 are mapped; other values, such as 12 or -1, come back as ordinary digits.
        /// </summary>
        public static string ChineseNumber(short number)
        {
            string result = string.Format("{0}", number);
            string[] ChineseNumbers = new string[] { "〇", "一", "二", "三", "四", "五", "六", "七", "八", "九" };
            if (number >= 0 && number < 10)
            {
                result = ChineseNumbers[number];
            }
            return result;
        }
     
        public static T[] ArrayMerge<T>(T[] arr,T[]other)
        {
           
            // The result holds arr's elements first, then other's.
            T[] data = new T[arr.Length + other.Length];
            arr.CopyTo(data, 0);
            other.CopyTo(data, arr.Length);
            return data;
        }
        #region agp 向导 agp向导用到的rdlc修改
        /// <summary>
        /// 重新设置Rdlc的格式
        /// </summary>
        /// <param name="xsws">小数位数</param>
        public static void ResetRdlcFormat(string rdlc, string name, int xsws)
        {
            // Out-of-range digit counts leave the file untouched.
            if (xsws >= 0 && xsws <= 4)
            {
                XElement root = XElement.Load(rdlc);
                XNamespace ns = root.GetDefaultNamespace();
                XElement body = root.Element(ns + "Body");
                XElement reportitems = body.Element(ns + "ReportItems");
                // Only the first Tablix directly under Body/ReportItems is searched.
                XElement table = reportitems.Element(ns + "Tablix");
                var queryStor = from ele in table.Descendants(ns + "Textbox")
                                where ele.Attribute("Name").Value == name
                                select ele;
                XElement rdlc_textbox = queryStor.FirstOrDefault();
                if (rdlc_textbox != null)
                {
                    XElement paragraphs = rdlc_textbox.Element(ns + "Paragraphs");
                    XElement paragraph = paragraphs.Element(ns + "Paragraph");
                    XElement textruns = paragraph.Element(ns + "TextRuns");
                    XElement textrun = textruns.Element(ns + "TextRun");
                    XElement style = textrun.Element(ns + "Style");
                    XElement format = style.Element(ns + "Format");
                    if (format != null)
                    {
                        // For xsws 2, "0." is padded to length 4, giving "0.00" and the format
                        // "0.00;-0.00;\".
                        string qwdian = "0.".PadRight(xsws + 2, '0');
                        format.Value = string.Format("{0};-{1};\\", qwdian, qwdian);
                        // The file is overwritten only when the matching textbox already has a
                        // Format element.
                        root.Save(rdlc);
                    }
                }
            }
        }
        /// <summary>
        /// 返回指定对象中是否存在指定属性
        /// </summary>
        public static bool ContainProperty(object instance,string propertyName)
        {
            if (instance != null && !string.IsNullOrEmpty(propertyName))
            {
                // Only properties found by Type.GetProperty with its default public lookup count.
                var propertyInfo = instance.GetType().GetProperty(propertyName);
                return propertyInfo != null;
            }
            return false; 
        }

        /// <summary>
        /// Mono 的组合框单元格结束编辑时存入所选项的显示文本，此处换回该项的值
        /// </summary>
        public static void ComboColumn_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView grid = (DataGridView)sender;
            // Header-row events (RowIndex below 0) and non-combo columns are ignored.
            DataGridViewComboBoxColumn column = e.RowIndex < 0 ? null : grid.Columns[e.ColumnIndex] as DataGridViewComboBoxColumn;
            if (column != null)
            {
                DataGridViewCell cell = grid[e.ColumnIndex, e.RowIndex];
                // The column's DataSource must be a DataTable for this cast.
                foreach (DataRow choice in ((DataTable)column.DataSource).Rows)
                {
                    // Setting the value raises the event again; the second test keeps a row whose
                    // display and value are equal from being rewritten.
                    if (choice[column.DisplayMember].Equals(cell.Value) && !choice[column.ValueMember].Equals(cell.Value))
                    {
                        cell.Value = choice[column.ValueMember];
                        // Stops at the first row whose display text matches.
                        return;
                    }
                }
            }
        }
        #endregion
    }
}
