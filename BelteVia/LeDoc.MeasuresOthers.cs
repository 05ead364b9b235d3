/*
 * Maintains three parts of a cost document held in the tables of Ds. Measure items get their
 * amounts by evaluating each row's formula against a one-row helper table whose columns hold
 * document totals and section sums. Other-fee rows form trees linked through otid, dady and osid;
 * they are renumbered depth-first and summed recursively into Qtf. Analyse walks every Quota row
 * and its detail and resolve rows through the DataSet relations, folding quantities into the
 * Combine table through CombineIn. Bulk edits detach the matching ColumnChanged handler and
 * reattach it afterwards, so that their own writes do not fire it again.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Windows.Forms;
using TelneLix;
using System.Runtime.InteropServices;
using FlexCell;

namespace BelteVia
{
  partial class LeDoc : IDisposable, INotifyPropertyChanged
  {
    #region 其它草图

    /// <summary>
    /// 删除一条措施项目
    /// </summary>
    /// <param name="deleted">需要删除的措施项目行</param>
    public void DelMeasure(DataRow deleted)
    {
      // Null rows and rows already marked Deleted are skipped, so a second call on the same row
      // does nothing.
      if (deleted != null && deleted.RowState != DataRowState.Deleted)
      {
        // After the delete, the remaining current rows are renumbered 1..n in csxh order; for
        // example, deleting row 2 of 1,2,3,4 leaves 1,2,3.
        int index = 1;
        // The row is only marked here, and the CurrentRows view below already excludes it from
        // renumbering.
        deleted.Delete();
        // Detached so that each csxh write during renumbering does not raise
        // MeasureColumn_Changed; it is reattached before the recalculation.
        Ds.Tables["Measure"].ColumnChanged -= MeasureColumn_Changed;
        using (DataView view = new DataView(ds.Tables["Measure"], "",
            "csxh", DataViewRowState.CurrentRows))
        {
          foreach (DataRowView rowView in view)
          {
            rowView["csxh"] = index++;
          }
        }
        Ds.Tables["Measure"].ColumnChanged += MeasureColumn_Changed;
        // Totals are recomputed because the set of rows that feed Csf1, Csf1_1 and Aqwm has
        // changed.
        CalcMeasure();
      }
    }

    /// <summary>
    /// 计算措施项目费用
    /// </summary>
    public void CalcMeasure()
    {
      string error = "";
      // The single row acts as a variable store. Every column is a name a formula may use, and
      // CalcMeasureRow sets the formula column's Expression so that the DataTable evaluator
      // computes it against this row.
      using (DataTable calculate = new DataTable())//临时构造一个帮助计算的超级行
      {
        //构造超级行的构成列
        calculate.Columns.Add("formula", typeof(decimal));
        // Collects the csxh values of rows whose formula failed, separated by "、".
        calculate.Columns.Add("error", typeof(string));
        calculate.Columns.Add("jzmj", typeof(decimal));
        calculate.Columns.Add("qdf", typeof(decimal));
        calculate.Columns.Add("rgf", typeof(decimal));
        calculate.Columns.Add("clf", typeof(decimal));
        calculate.Columns.Add("jxf", typeof(decimal));
        calculate.Columns.Add("zjf", typeof(decimal));
        calculate.Columns.Add("glf", typeof(decimal));
        calculate.Columns.Add("lr", typeof(decimal));
        calculate.Columns.Add("fx", typeof(decimal));
        calculate.Columns.Add("wcf", typeof(decimal));
        calculate.Columns.Add("sbf", typeof(decimal));
        calculate.Columns.Add("zcf", typeof(decimal));
        calculate.Columns.Add("zgj", typeof(decimal));
        calculate.Columns.Add("gr", typeof(decimal));
        calculate.Columns.Add("rgjc", typeof(decimal));
        calculate.Columns.Add("cljc", typeof(decimal));
        calculate.Columns.Add("jxjc", typeof(decimal));
        calculate.Columns.Add("rldljc", typeof(decimal));
        calculate.Columns.Add("jxrgjc", typeof(decimal));
        calculate.Columns.Add("jxrgf", typeof(decimal));
        //创建超级行
        DataRow row = calculate.NewRow();
        row["error"] = "";
        row["jzmj"] = this.Jzmj;
        row["qdf"] = this.Qdf;
        row["rgf"] = this.Rgf;
        row["clf"] = this.Clf;
        row["jxf"] = this.Jxf;
        // zjf is derived rather than read, for example 100 + 200 + 50 = 350 from Rgf, Clf and Jxf.
        row["zjf"] = this.Rgf + this.Clf + this.Jxf;
        row["glf"] = this.Glf;
        row["lr"] = this.Lr;
        row["fx"] = this.Fx;
        row["wcf"] = this.Wcf;
        row["sbf"] = this.Sbf;
        row["zcf"] = this.Zcf;
        row["zgj"] = this.Zgj;
        row["gr"] = this.Gr;
        row["rgjc"] = this.Rgjc;
        row["cljc"] = this.Cljc;
        row["jxjc"] = this.Jxjc;
        row["rldljc"] = this.Rldljc;
        row["jxrgjc"] = this.Jxrgjc;
        row["jxrgf"] = this.Jxrgf;
        // The row must belong to the table before anything is evaluated, because CalcMeasureRow
        // reads everything through calculate.Rows[0].
        calculate.Rows.Add(row);
        //扫描单项合计
        using (DataView view =new DataView(Ds.Tables["Separate"],"bh <> ''",
            "bh",DataViewRowState.CurrentRows))
        {
          // Each Separate row contributes these twenty columns. Each column must exist in Separate
          // and hold a decimal, because the cast at the accumulation step throws on DBNull.
          string[] names = new string[] { 
            "hj","rgf","clf","jxf","glf","lr",
            "gf","sj","fx","wcf","zcf","sbf",
            "zgj","gr","rgjc","cljc","jxjc","rldljc",
            "jxrgjc","jxrgf"
          };
          foreach (DataRowView rowView in view)//这是向超级行中添加几乎编不尽的合计列
          {
            // The first character of bh is replaced by "fb", so bh "S01" gives "fb01"; the "bh <>
            // ''" filter ensures at least one character exists.
            string fb = "fb" + ((string)rowView["bh"]).Substring(1);//定额分部
            foreach (string name in names)
            {
              // For example "fb01_hj", which a formula writes as "#01.hj" (see the "#" branch in
              // CalcMeasureRow).
              string col = string.Format("{0}_{1}", fb, name);//新增列的名称
              // Several Separate rows can map to the same section after truncation, so their
              // values are summed into one column.
              if (calculate.Columns.Contains(col))//若存在此分部的同类合计
              {
                row[col] = (decimal)row[col] + (decimal)rowView[name];//则在原基础上添加
              }
              else//若无此分部的合计，则增这个分部的合计（例如：新增一个fb01的hj（合计）列）
              {
                // A column added to a table that already holds the row starts as DBNull, so its
                // first value is assigned rather than added.
                calculate.Columns.Add(col, typeof(decimal));
                row[col] = (decimal)rowView[name];
              }
            }
          }
        }//至此，超级行的表结构构造完成（非常灵活）
        //扫描措施项目
        decimal Csf1 = 0, Csf1_1 = 0, aqwm = 0;
        using (DataView view = new DataView(Ds.Tables["Measure"], "",
            "csxh", DataViewRowState.CurrentRows))
        {
          foreach (DataRowView rowView in view)//向超级行中添加公式与变量
          {
            // Every row is evaluated against the same helper row, so columns added for earlier
            // rows (zmlb/ct sums) are reused by later ones.
            decimal je = CalcMeasureRow(rowView.Row, calculate);
            Csf1 += je;
            // bm "1.2" splits into "1" and "2" and counts toward Csf1_1, while "10.1" does not. bm
            // must be a non-null string for the cast.
            string[] xh = ((string)rowView["bm"]).Split('.');
            if (xh[0] == "1")
              Csf1_1 += je;
            if ((bool)rowView["aqwm"])
              aqwm += je;
          }
        }

        // Csf adds Csf2, which this method reads but does not compute.
        this.Csf1 = Csf1;
        this.Csf1_1 = Csf1_1;
        this.Csf = this.Csf1 + this.Csf2;
        this.Aqwm = aqwm;
        // Read before the using block disposes the helper table.
        error = calculate.Rows[0]["error"] as string;
      }
      // One message lists every failing row, for example "3、7".
      if (error != "")
        MessageBox.Show("在下列行中发现错误：" + error);
    }

    /// <summary>
    /// 计算一条措施项目清单价
    /// </summary>
    /// <param name="measure">措施项目行</param>
    /// <param name="calculate">措施项目计算辅助表</param>
    /// <returns>计算出来的结果</returns>
    private decimal CalcMeasureRow(DataRow measure, DataTable calculate)
    {
      // Stays 0 when the formula is empty, so both js and je become 0.
      decimal value = 0;
      // DBNull gs and bl are normalized in the Measure row itself, not only locally.
      if (Convert.IsDBNull(measure["gs"]))//处理空值
        measure["gs"] = "";
      if (Convert.IsDBNull(measure["bl"]))
        measure["bl"] = 0;
      string expression = ((string)measure["gs"]).Trim();
      if (expression != "")
      {
        // Wrapping each operator and parenthesis in ';' lets Split yield tokens. "a+b*(c)" becomes
        // "a;+;b;*;;(;c;);", then after collapsing ";;" it becomes "a;+;b;*;(;c;);".
        expression = expression.Replace("+", ";+;");//为便于使用string.split()，在运算符的前后及括号的前后添加分号
        expression = expression.Replace("-", ";-;");
        expression = expression.Replace("*", ";*;");
        expression = expression.Replace("/", ";/;");
        expression = expression.Replace("(", ";(;");
        expression = expression.Replace(")", ";);");
        while (expression.Contains(";;"))//去掉重复分号，优化之
          expression = expression.Replace(";;", ";");
        string formula = "";//构造表达式
        // Tokens are joined back without separators, so only the prefixed tokens are rewritten.
        // Numbers, operators and plain column names pass through unchanged, and a trailing empty
        // token adds nothing.
        foreach (string item in expression.Split(new char[] { ';' }))
        {
          string name = item;
          if (name.StartsWith("$"))
          {
            // "$rgf" becomes "rgf", a column already on the helper row.
            name = name.Substring(1);//自动忽略特殊记号"$"
          }
          else if (name.StartsWith("#"))//分部合计：#xxx.yyy
          {
            // "#01.hj" becomes "fb01_hj", matching the section columns built from Separate.
            name = "fb" + name.Substring(1).Replace('.', '_');
          }
          else if (name.StartsWith("@") && name.Contains("."))//指定类别工料机合计
          {
            // The Contains check guarantees items[1] exists; "@0.rgf" gives category "0" and item
            // "rgf". Any further dot segments are ignored.
            string[] items = name.Substring(1).Split('.');//类别、小项 //例如：@0.hj、@0.rgf
            string zmlb = items[0];//类别
            string xm = items[1];//小项，如人、材、机、合计等
            byte type = QuotaLib.TranslateZmlb(zmlb);//类别中、英文统一转换为数字
            name = string.Format("zmlb{0}_{1}", type, xm);//在超级行中添加列名
            // The sum is computed once per CalcMeasure call and cached as a helper column for
            // later tokens with the same name.
            if (!calculate.Columns.Contains(name))
            {
              calculate.Columns.Add(name, typeof(decimal));
              string exp = string.Format("zmlb = {0}", type);
              // The value from SummarySpecifiedQuota for this filter and item is stored on the
              // helper row under the new column.
              calculate.Rows[0][name] = SummarySpecifiedQuota(exp, xm);
            }
          }
          else if (name.StartsWith("!") && name.Contains("."))//指定特定章合计
          {
            string[] items = name.Substring(1).Split('.');//章、小项
            string zh = items[0];//章
            string xm = items[1];//小项
            // "!3.hj" becomes column "ct3_hj", filled from rows matching "ctbm = '3'".
            name = string.Format("ct{0}_{1}", zh, xm);
            if (!calculate.Columns.Contains(name))//需要增加列
            {
              calculate.Columns.Add(name, typeof(decimal));//列类型都是decimal
              string exp = string.Format("ctbm = '{0}'", zh);//构造出查询条件
              calculate.Rows[0][name] = SummarySpecifiedQuota(exp, xm);
            }
          }
          formula += name;
        }
        //用相应的中间数据构造公式表达式
        try//用构造出的变量统一构造calculate表达式，就可以进行运算了
        {
          // Setting Expression triggers evaluation on Rows[0]. An unknown column name or malformed
          // syntax throws, as does a DBNull result at the decimal cast, and the catch below
          // handles all of these.
          calculate.Columns["formula"].Expression = formula;
          value = (decimal)calculate.Rows[0]["formula"];
        }
        catch
        {
          // A failed row counts as 0, and its csxh is appended to the error list, with "、" only
          // after the first entry.
          value = 0;
          calculate.Rows[0]["error"] = calculate.Rows[0]["error"]
            + ((string)calculate.Rows[0]["error"] == "" ? "" : "、")
            + string.Format("{0}", measure["csxh"]);
        }
      }
      // js is the formula result rounded to 2 places away from zero, so 12.345 gives 12.35.
      measure["js"] = decimal.Round(value, 2, MidpointRounding.AwayFromZero);
      // je uses the unrounded value times bl percent; for example, value 1000 with bl 3.5 gives
      // 35.00.
      measure["je"] = decimal.Round(value * (decimal)measure["bl"] / 100, 2, MidpointRounding.AwayFromZero);
      return (decimal)measure["je"];
    }

    /// <summary>
    /// 措施项目行上移
    /// </summary>
    /// <param name="measure">上移的措施行</param>
    public void MeasureRowMoveUp(DataRow measure)
    {
      int csxh = (int)measure["csxh"];
      // Row 1 cannot move up.
      if (csxh > 1)//至少要是第二行
      {
        using (DataView view = new DataView(ds.Tables["Measure"], "",
            "csxh", DataViewRowState.CurrentRows))
        {
          // Find searches the csxh sort key. It returns -1 when no row holds csxh-1, for example
          // after a gap in numbering, and then nothing changes.
          int i = view.Find(csxh - 1);//上一行的序号
          if (i > -1)
          {
            // The two numbers are swapped; moving row 4 up makes it 3 and the old 3 becomes 4. The
            // handler stays attached for these writes.
            view[i]["csxh"] = csxh;
            measure["csxh"] = csxh - 1;
          }
        }
      }
    }

    /// <summary>
    /// 措施项目行下移
    /// </summary>
    /// <param name="measure">要下移的措施行</param>
    public void MeasureRowMoveDn(DataRow measure)
    {
      int csxh = (int)measure["csxh"];
      using (DataView view = new DataView(ds.Tables["Measure"], "",
          "csxh", DataViewRowState.CurrentRows))
      {
        // There is no upper bound check; for the last row Find returns -1 and the call does
        // nothing.
        int i = view.Find(csxh + 1);//下一行的序号
        if (i > -1)
        {
          view[i]["csxh"] = csxh;
          measure["csxh"] = csxh + 1;
        }
      }
    }

    /// <summary>
    /// 措施项目行加载新公式
    /// </summary>
    /// <param name="measure">需要输入新公式的措施行</param>
    /// <param name="fr">费率公式</param>
    public void InputFormulaRate(DataRow measure, FormulaRate fr)
    {
      // Detached before the guard and reattached after it, so attach and detach stay balanced even
      // for null or deleted rows. CalcMeasure then runs while the handler is detached.
      ds.Tables["Measure"].ColumnChanged -= MeasureColumn_Changed;
      if (measure != null && measure.RowState != DataRowState.Deleted)
      {
        measure["bm"] = fr.Csbm;
        measure["mc"] = fr.Name;
        measure["gs"] = fr.Formula;
        measure["bl"] = fr.Rate;
        measure["beiz"] = fr.Notes;
        CalcMeasure();
      }
      ds.Tables["Measure"].ColumnChanged += MeasureColumn_Changed;
    }



    #endregion

    #region 其它费用相关实现

    /// <summary>
    /// Depth-first numbering of Other rows. For example, top rows otxh 1 and 2, where row 2 has
    /// otid 5 with two children, get index 0,1,2,3 and xh "1","2","2.1","2.2". The return value is
    /// the next unused index, so callers continue numbering after a subtree.
    /// </summary>
    private short OrderOther(int dady, string prefix, short index)
    {
      string filter = string.Format("dady = {0}", dady);
      using (DataView view = new DataView(Ds.Tables["Other"], filter,
          "otxh", DataViewRowState.CurrentRows))
      {
        foreach (DataRowView rowView in view)
        {
          rowView["index"] = index;
          index++;
          rowView["xh"] = string.Format("{0}{1}", prefix, rowView["otxh"]);
          // otid 0 is skipped, because recursing with dady 0 would rescan the top level.
          if ((int)rowView["otid"] != 0)
            index = OrderOther((int)rowView["otid"], (string)rowView["xh"] + ".", index);
        }
      }
      return index;
    }
    /// <summary>
    /// The same depth-first numbering within one otid: children of dady, in osxh order, each
    /// followed by its own children keyed by osid.
    /// </summary>
    private short OrderOtherSub(int otid, int dady, string prefix, short index)
    {
      string filter = string.Format("otid = {0} And dady = {1}", otid, dady);
      using (DataView view = new DataView(Ds.Tables["OtherSub"], filter,
          "osxh", DataViewRowState.CurrentRows))
      {
        foreach (DataRowView rowView in view)
        {
          rowView["index"] = index;
          index++;
          rowView["xh"] = string.Format("{0}{1}", prefix, rowView["osxh"]);
          index = OrderOtherSub(otid, (int)rowView["osid"], (string)rowView["xh"] + ".", index);
        }
      }
      return index;
    }

    /// <summary>
    /// 其它费用新增一行
    /// </summary>
    /// <returns>新增的那行</returns>
    public DataRow AddOther()
    {
      // A new top-level row takes sibling count + 1; with 3 existing rows, otxh is 4.
      int otxh;
      using (DataView view = new DataView(Ds.Tables["Other"], "dady = 0", "",
          DataViewRowState.CurrentRows))
      {
        otxh = view.Count + 1;
      }
      DataRow row = Ds.Tables["Other"].NewRow();
      row["otxh"] = otxh;
      Ds.Tables["Other"].Rows.Add(row);
      // The whole tree is renumbered from index 0, then Qtf is recomputed.
      OrderOther(0, "", 0);
      CalcOther();
      return row;
    }

    /// <summary>
    /// 删除一行其它费用
    /// </summary>
    /// <param name="deleted"></param>
    public void DelOther(DataRow deleted)
    {
      // Only rows with positive otid are deleted, so rows with otid 0 or negative (such as -2)
      // remain.
      if (deleted != null && (int)deleted["otid"] > 0)
      {
        deleted.Delete();
        using (DataView view = new DataView(Ds.Tables["Other"], "dady = 0", "otxh",
            DataViewRowState.CurrentRows))
        {
          // Top-level otxh values are compacted to 1..n in their current order.
          int otxh = 1;
          foreach (DataRowView rowView in view)
          {
            rowView["otxh"] = otxh;
            otxh++;
          }
        }
        OrderOther(0, "", 0);
        CalcOther();
      }
    }

    public void OtherMoveUp(DataRow current)
    {
      // Only top-level rows (dady 0) can move; nested rows are ignored.
      if ((int)current["dady"] == 0)
      {
        short otxh = (short)current["otxh"];
        if (otxh < 2)
          return;
        DataRow up = null;
        using (DataView view = new DataView(Ds.Tables["Other"], "dady = 0", "otxh", DataViewRowState.CurrentRows))
        {
          // The neighbor is found by sort key otxh-1, then the two numbers are swapped. Totals are
          // not recomputed, because only order fields change.
          int i = view.Find(otxh - 1);
          if (i > -1)
          {
            up = view[i].Row;
          }
        }
        if (up != null)
        {
          up["otxh"] = otxh;
          current["otxh"] = otxh - 1;
        }
        // index and xh are rebuilt to reflect the swapped order.
        OrderOther(0, "", 0);
      }
    }

    public void OtherMoveDn(DataRow current)
    {
      if ((int)current["dady"] == 0)
      {
        short otxh = (short)current["otxh"];
        DataRow dn = null;
        using (DataView view = new DataView(Ds.Tables["Other"], "dady = 0", "otxh", DataViewRowState.CurrentRows))
        {
          // For the last row Find returns -1 and no swap occurs, but renumbering still runs.
          int i = view.Find(otxh + 1);
          if (i > -1)
          {
            dn = view[i].Row;
          }
        }
        if (dn != null)
        {
          dn["otxh"] = otxh;
          current["otxh"] = otxh + 1;
        }
        OrderOther(0, "", 0);
      }
    }

    /// <summary>
    /// Shared by the Other and OtherSub tables. It detaches itself from both so that its own writes
    /// (the DBNull fix and ScanOtherForCalc's je updates) do not re-enter it.
    /// </summary>
    private void OtherColumn_Changed(object sender, DataColumnChangeEventArgs e)
    {
      if (e.Row != null)
      {
        ds.Tables["Other"].ColumnChanged -= OtherColumn_Changed;
        ds.Tables["OtherSub"].ColumnChanged -= OtherColumn_Changed;
        // For decimal columns, a DBNull value is overwritten with 0 and the whole tree is
        // rescanned into Qtf.
        if (e.Column.DataType == typeof(decimal))//处理数字列
        {
          if (Convert.IsDBNull(e.ProposedValue))
            e.Row[e.Column] = 0;
          Qtf = ScanOtherForCalc(0);
        }
        else if (e.Column.DataType == typeof(string) && e.ProposedValue == null)//处理文本列，过滤空值
          e.Row[e.Column] = "";//有的服务器实例将ConstraintException："mc 不允许为 DBNull。"
        ds.Tables["Other"].ColumnChanged += OtherColumn_Changed;
        ds.Tables["OtherSub"].ColumnChanged += OtherColumn_Changed;
      }
    }

    /// <summary>
    /// 为一行其它费用新增一行下属行
    /// </summary>
    /// <param name="otid">其它费用ID</param>
    /// <param name="dady">其它费用下属行属主</param>
    /// <returns></returns>
    public DataRow AddOtherSub(int otid, int dady)
    {
      // A new sub row goes last among siblings sharing the same otid and dady; with 2 siblings,
      // osxh is 3.
      int osxh;
      string filter = string.Format("otid = {0} And dady = {1}", otid, dady);
      using (DataView view = new DataView(Ds.Tables["OtherSub"], filter, "",
          DataViewRowState.CurrentRows))
      {
        osxh = view.Count + 1;
      }
      DataRow row = Ds.Tables["OtherSub"].NewRow();
      row["otid"] = otid;
      row["dady"] = dady;
      row["osxh"] = osxh;
      Ds.Tables["OtherSub"].Rows.Add(row);
      // Renumbering starts at dady 0 of this otid, so the whole subtree under the Other row is
      // rebuilt.
      OrderOtherSub(otid, 0, "", 0);
      CalcOther();
      return row;
    }

    public void DelOtherSub(DataRow deleted)
    {
      if (deleted != null)
      {
        // Descendants are removed first, while the row's osid is still readable.
        RecurseDelOtherSub(deleted);
        // otid and dady are read before Delete, because a deleted row's current values can no
        // longer be read.
        int otid = (int)deleted["otid"];
        int dady = (int)deleted["dady"];
        deleted.GetParentRow("OtherPriSub");
        deleted.Delete();
        string filter = string.Format("otid = {0} And dady = {1}", otid, dady);
        using (DataView view = new DataView(Ds.Tables["OtherSub"], filter, "osxh",
            DataViewRowState.CurrentRows))
        {
          // Remaining siblings are compacted to osxh 1..n.
          int osxh = 1;
          foreach (DataRowView rowView in view)
          {
            rowView["osxh"] = osxh;
            osxh++;
          }
        }
        OrderOtherSub(otid, 0, "", 0);
        CalcOther();
      }
    }

    /// <summary>
    /// Post-order removal: children share the same otid and have dady equal to this row's osid, and
    /// each child's descendants are deleted before the child.
    /// </summary>
    private void RecurseDelOtherSub(DataRow deleted)
    {
      string filter = string.Format("otid = {0} And dady = {1}", deleted["otid"], deleted["osid"]);
      using (DataView view = new DataView(Ds.Tables["OtherSub"], filter, "", DataViewRowState.CurrentRows))
      {
        foreach (DataRowView rowView in view)
        {
          RecurseDelOtherSub(rowView.Row);
          rowView.Delete();
        }
      }
    }

    /// <summary>
    /// Swaps osxh with the previous sibling within the group defined by otid and dady; osxh 1
    /// cannot move up.
    /// </summary>
    public void OtherSubMoveUp(DataRow current)
    {
      short osxh = (short)current["osxh"];
      if (osxh < 2)
        return;
      DataRow up = null;
      string filter = string.Format("otid = {0} And dady = {1}", current["otid"], current["dady"]);
      using (DataView view = new DataView(Ds.Tables["OtherSub"], filter, "osxh", DataViewRowState.CurrentRows))
      {
        int i = view.Find(osxh - 1);
        if (i > -1)
        {
          up = view[i].Row;
        }
      }
      if (up != null)
      {
        up["osxh"] = osxh;
        current["osxh"] = osxh - 1;
      }
      // Renumbers the whole subtree of this otid from its root.
      OrderOtherSub((int)current["otid"], 0, "", 0);
    }

    /// <summary>
    /// Swaps osxh with the next sibling; for the last sibling Find fails and only renumbering
    /// happens.
    /// </summary>
    public void OtherSubMoveDn(DataRow current)
    {
      short osxh = (short)current["osxh"];
      DataRow dn = null;
      string filter = string.Format("otid = {0} And dady = {1}", current["otid"], current["dady"]);
      using (DataView view = new DataView(Ds.Tables["OtherSub"], filter, "osxh", DataViewRowState.CurrentRows))
      {
        int i = view.Find(osxh + 1);
        if (i > -1)
        {
          dn = view[i].Row;
        }
      }
      if (dn != null)
      {
        dn["osxh"] = osxh;
        current["osxh"] = osxh + 1;
      }
      OrderOtherSub((int)current["otid"], 0, "", 0);
    }

    /// <summary>
    /// 根据需要统计所有其它费用合计
    /// </summary>
    public void CalcOther()
    {
      // Detaching both tables keeps the je writes made by the scan from triggering
      // OtherColumn_Changed, which would rescan again.
      ds.Tables["Other"].ColumnChanged -= OtherColumn_Changed;
      ds.Tables["OtherSub"].ColumnChanged -= OtherColumn_Changed;
      Qtf = ScanOtherForCalc(0);
      ds.Tables["Other"].ColumnChanged += OtherColumn_Changed;
      ds.Tables["OtherSub"].ColumnChanged += OtherColumn_Changed;
    }
    /// <summary>
    /// 扫描一级“其它费用”
    /// </summary>
    /// <param name="dady">属主：总表为0，否则为-2（专业工程暂估价）</param>
    /// <returns>二级“其它费用”合计</returns>
    private decimal ScanOtherForCalc(int dady)//递归非线性数据结构
    {
      // Sums je over rows with the given dady whose gather flag is set. Rows with have take je
      // from their OtherSub tree, rows with otid -2 take it from Other rows whose dady is -2, and
      // other rows keep the je already stored.
      decimal result = 0;
      string filter = string.Format("dady = {0}", dady);
      using (DataView view = new DataView(ds.Tables["Other"], filter, "otxh", DataViewRowState.CurrentRows))
      {
        string name = string.Empty;
        foreach (DataRowView rowView in view)
        {
          if ((bool)rowView["have"])
          {
            rowView["je"] = ScanOtherSubForCalc(rowView.Row, 0);
            name = (rowView["mc"] as string ?? string.Empty).Trim();
            // The row whose trimmed mc equals this literal also publishes its je into Zygczgj.
            if (name == "专业工程暂估价")
              Zygczgj = (decimal)rowView["je"];
          }
          else if ((int)rowView["otid"] == -2)
          {
            rowView["je"] = ScanOtherForCalc((int)rowView["otid"]);
          }
          // Rows with gather false still get je updated but are left out of the returned sum.
          if ((bool)rowView["gather"])//是否参与合计
          {
            result += (decimal)rowView["je"];
          }
        }
      }
      return result;
    }
    /// <summary>
    /// 扫描二级“其它费用”
    /// </summary>
    /// <param name="other">一级“其它费用”行</param>
    /// <param name="dady">属主：一级下属为0，否则为二级下属相应OSID的值</param>
    /// <returns>二级下属计算结果</returns>
    private decimal ScanOtherSubForCalc(DataRow other, int dady)//递归非线性数据结构
    {
      // Post-order: each row's children are summed first into sub_der, then the row's own je is
      // set and added to the level total.
      decimal result = 0;
      decimal sub_der = 0;
      string filter = string.Format("otid = {0} And dady = {1}", (int)other["otid"], dady);
      using (DataView view = new DataView(Ds.Tables["OtherSub"], filter, "osxh", DataViewRowState.CurrentRows))
      {
        foreach (DataRowView rowView in view)
        {
          sub_der = ScanOtherSubForCalc(other, (int)rowView["osid"]);
          // hcalc and percent are read from the top-level Other row, so they apply at every depth
          // under it.
          if ((bool)other["hcalc"])//是否自动计算
          {
            // For example, dj 200 and sl 5 give 1000, or 10.00 when percent is set.
            decimal value = (decimal)rowView["dj"] * (decimal)rowView["sl"];
            if ((bool)other["percent"])//是否百分比
              value /= 100;//百分比则需要除以100
            rowView["je"] = decimal.Round(value, 2, MidpointRounding.AwayFromZero);
          }
          // With je 0 and children totalling 30 + 20, je becomes 50; a nonzero je keeps its value,
          // and the children's total is not used for it.
          if ((decimal)rowView["je"] == 0)//无论何种情况，如果手工输入了（总）金额，那么以此为准
            rowView["je"] = sub_der;
          result += (decimal)rowView["je"];
        }
      }
      return result;
    }



    #endregion

    #region 工料机分析



    /// <summary>
    /// 把总表格式文件已经编辑好的工料机数据集进行归纳分析
    /// 编辑之后，为了保证准确性，需要做此操作
    /// </summary>
    public void Analyse()
    {
      // The progress callback first gets a starting call with 100 and 0. It then gets the real
      // count after each quota row and a final call with false.
      if (ProgressBarEvent != null)
        ProgressBarEvent(true, 100, 0, "工料机分析：");
      Ds.Tables["Combine"].ColumnChanged -= CombineColumn_Changed;//需要中止更新工料机以至于总工程计算的事件
      // Quantities and logs are reset so the loop can rebuild them by accumulation. Rows with clbz
      // 1 and iswz also get cljg zeroed, and rows that nothing matches keep clyl 0.
      foreach (DataRow row in Ds.Tables["Combine"].Rows)//不能删除clbs、clbh、clrh
      {
        row["clyl"] = 0;
        row["blog"] = "";
        row["clbs"] = "";
        if ((byte)row["clbz"] == 1 && (bool)row["iswz"])
          row["cljg"] = 0;
      }
      // The sort columns are the Find key in CombineIn, so the order of values passed there must
      // match these nine columns exactly.
      DataView combine = new DataView(Ds.Tables["Combine"], "",
          "clmc,cldw,cljg,scjg,clbz,isjx,iszc,iszg,iswz",
          DataViewRowState.CurrentRows);
      // Labour rows are matched on clbs first, so labour with different codes stays in separate
      // rows.
      DataView labour = new DataView(Ds.Tables["Combine"], "",
          "clbs,clmc,cldw,cljg,scjg,iswz",
          DataViewRowState.CurrentRows);
      using (DataView quota = new DataView(Ds.Tables["Quota"], "", "zmid",//按照章目ID的升序扫描定额子目（非合计行）
          DataViewRowState.CurrentRows))
      {
        int index = 0;
        foreach (DataRowView rowView in quota)//循环扫描每一条定额子目
        {
          string dedh = (string)rowView["dedh"];//定额编号
          decimal gcy = (decimal)rowView["gcyl"];//工程量
          decimal rg = gcy * (decimal)rowView["rgxs"];//二般用不到随机修调人工乘算系数
          decimal cl = gcy * (decimal)rowView["clxs"];//但是必须体现利用率
          decimal jx = gcy * (decimal)rowView["jxxs"];//当然产量必然影响了人材机用量
          // Indexed by clbz-1: 1 uses labour, 2 machinery, 3 to 6 material and 7 zero. With gcyl
          // 10 and rgxs 1.1, labour lines get 11. clbz must lie in 1..7.
          decimal[] rate = { rg, jx, cl, cl, cl, cl, 0 };//根据类别传入相应的数量系数，便于后面的统一计算
          using (DataView view = rowView.CreateChildView(Ds.Relations["QuotaDetail"]))
          {
            // Detail rows with a non-empty jsjs are excluded from analysis.
            view.RowFilter = "jsjs=''";
            foreach (DataRowView childView in view)//构造函数已经按照clbz,dtxh升序确定顺序
            {
              byte type = (byte)childView["clbz"];
              decimal quantity = rate[type - 1];
              bool isResolve = false,//是否需要分解为下级子目消耗（需要分解的子目不形成工料机汇总）
                is_jx_zc = false;//主材中机械的高亮字体设置
              if (type == 2 || type == 4)//只有普通消耗量行和两量兼顾行可以进行分解
              {
                if ((bool)childView["isrs"])//若需要分解才进去
                {
                  // The quantity to expand. clyl 0.5 with multiplier 20 passes 10 as the rate to
                  // each resolve child.
                  decimal des = (decimal)childView["clyl"] * quantity;//分解的量
                  using (DataView detailView = childView.CreateChildView(Ds.Relations["DetailResolve"]))
                  {
                    foreach (DataRowView subView in detailView)
                    {
                      isResolve = true;
                      bool isAnyResolve = false;
                      if ((byte)subView["clbz"] == 2 || (byte)subView["clbz"] == 4)
                      {
                        if ((bool)subView["isrs"])
                        {
                          // Second level: each grandchild's rate is the child's clyl times des.
                          using (DataView subDetailView = subView.CreateChildView(Ds.Relations["ResolveAgain"]))
                          {
                            foreach (DataRowView viewRow in subDetailView)
                            {
                              isAnyResolve = true;
                              is_jx_zc = (byte)subView["clbz"] == 2 && (byte)viewRow["clbz"] == 3;//进入此函数的子目主材恒等于中级明细的机械
                              // The mark records the path; second-level entries use "-zmid:-agid",
                              // first-level "zmid:-rsid" and direct lines "zmid:dtid".
                              string mark = string.Format("-{0}:-{1}", rowView["zmid"], viewRow["agid"]);
                              CombineIn(combine, labour, viewRow.Row, (decimal)subView["clyl"] * des,
                                  mark, dedh, is_jx_zc);
                            }
                          }
                        }
                      }
                      //当最终消耗明细行不是两量兼顾行或是两量兼顾行不存在可分解的下级明细行时
                      //便可以执行下列代码
                      if ((byte)subView["clbz"] != 4 || !isAnyResolve)
                      {
                        // A clbz 4 child that was expanded further is not combined itself; any
                        // other child is.
                        is_jx_zc = type == 2 && (byte)subView["clbz"] == 3;//进入此函数的子目主材恒等于基价明细的机械
                        string mark = string.Format("{0}:-{1}", rowView["zmid"], subView["rsid"]);
                        CombineIn(combine, labour, subView.Row, des, mark, dedh, is_jx_zc);
                      }
                    }
                  }
                }
              }
              // A clbz 2 row is still combined itself after its expansion; only an expanded clbz 4
              // row is skipped.
              if (type != 4 || !isResolve)//当子目消耗明细行行不是两量兼顾行或是两量兼顾行不存在可分解的明细时
              {
                string mark = string.Format("{0}:{1}", rowView["zmid"], childView["dtid"]);
                CombineIn(combine, labour, childView.Row, quantity, mark, dedh, is_jx_zc);
              }
            }
          }
          index++;
          if (ProgressBarEvent != null)
            ProgressBarEvent(true, quota.Count, index, "工料机分析：");
        }
        if (ProgressBarEvent != null)
          ProgressBarEvent(false, quota.Count, index, "工料机分析：");
      }
      combine.Dispose();
      Ds.Tables["Combine"].ColumnChanged += CombineColumn_Changed;
      // Cleared only after the handler is reattached and every quota row has been folded in.
      NeedAnalyse = false;
    }

    /// <summary>
    /// 把一条工料机消耗明细归纳到工料机汇总表
    /// </summary>
    /// <param name="viewCombine">工料机汇总DataView对象</param>
    /// <param name="viewLabour">辅助工料机归纳的DataView对象</param>
    /// <param name="row">定额子目消耗明细行</param>
    /// <param name="rate">相应修正系数计算结果</param>
    /// <param name="mark">归纳标记</param>
    /// <param name="dedh">定额编号</param>
    /// <param name="isjx">是否机械中的主材</param>
    private void CombineIn(DataView viewCombine, DataView viewLabour, DataRow row, decimal rate, string mark, string dedh, bool isjx)
    {
      //本行计算量结果含主材
      decimal clyl = decimal.Round((decimal)row["clyl"] * rate, 3, MidpointRounding.AwayFromZero);
      // clyl is rounded to 3 places per contribution, before accumulation; 0.1234 × 3 gives 0.370.
      string clbh = (string)row["clbh"];
      if (clbh != "")
        clbh = string.Format("{0}.{1}", dedh, clbh);
      // clbz 4 is folded into 3, so matching and new rows never carry 4.
      byte clbz = (byte)row["clbz"] == 4 ? (byte)3 : (byte)row["clbz"];//证明为主材
      string clmc = (string)row["clmc"];
      // The suffix on clmc, together with isjx in the key, keeps such rows from merging with
      // ordinary rows of the same name.
      if (isjx && clbz == 3)
        clmc += "(机械中)";//高亮字体区分
      DataView searchView;
      int index;
      // Labour is matched on code, name, unit, prices and iswz; other kinds on the nine-column key
      // in the combine view's sort order.
      if (clbz == 1)//若是人工在辅助人工归纳表中进行查找
      {
        searchView = viewLabour;
        index = searchView.Find(new object[]{clbh, clmc, row["cldw"],
          row["cljg"], row["scjg"], row["iswz"]});
      }
      else//否则在总汇表中进行查找
      {
        searchView = viewCombine;
        index = searchView.Find(new object[]{clmc,row["cldw"],row["cljg"], 
          row["scjg"],clbz,isjx,row["iszc"],row["iszg"],row["iswz"]});
      }
      // With mark "12:34" and clyl 1.5 the entry is "12:34:1.500"; unassembled labour also appends
      // rgf to 4 places.
      string blog = string.Format("{0}:{1:F3}", mark, clyl);//这行明细消耗明细记录
      if ((bool)row["iswz"] && clbz == 1)//若是未组装人材机，则记录出未组装的人工费
        blog = string.Format("{0}:{1:F4}", blog, row["rgf"]);
      if (index > -1)//总汇表中已存在，则累加
      {
        // Quantities add up and log entries are joined with ';'.
        searchView[index]["clyl"] = (decimal)searchView[index]["clyl"] + clyl;
        searchView[index]["blog"] = (string)searchView[index]["blog"] + blog + ";";
        // An empty clbs means this is the row's first contribution since the reset, so the code is
        // recorded.
        if ((string)searchView[index]["clbs"] == "")
        {
          searchView[index]["clbs"] = clbh;
          searchView[index]["clbh"] = clbh;
        }
      }
      else//为新增一行
      {
        // A new row is added through the view. EndEdit commits it to Combine, whose handler is
        // detached during Analyse. ispb is copied but is not part of any key.
        DataRowView rowView = searchView.AddNew();
        rowView["clbs"] = clbh;
        rowView["clbh"] = clbh;
        rowView["clyl"] = clyl;
        rowView["clmc"] = clmc;
        rowView["cldw"] = row["cldw"];
        rowView["cljg"] = row["cljg"];
        rowView["scjg"] = row["scjg"];
        rowView["clbz"] = clbz;
        rowView["iswz"] = row["iswz"];
        rowView["isjx"] = isjx;
        rowView["iszc"] = row["iszc"];
        rowView["iszg"] = row["iszg"];
        rowView["ispb"] = row["ispb"];
        rowView["blog"] = blog + ";";
        rowView.EndEdit();
      }
    }
    #endregion



  }
}
