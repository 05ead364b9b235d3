/*
 * Maintains the equipment list, whose rows are ordered by a 1-based sequence number xhao.
 * Inserting, deleting and moving a row rewrite xhao on neighbouring rows. Insert and delete detach
 * EquipColumn_Changed while they renumber, and delete also stores the new equipment total in the
 * Info row's sbf.
 */
using System;
using System.Data;
using static TelneLix.CostModule;

namespace BePro
{
    /// <summary>
    /// 文档设备清单处理类
    /// </summary>
    partial class BeDoc
    {
        /// <summary>
        /// 向Equip表添加行(DataRow equip为null时放在末尾)
        /// </summary>
        public DataRow AddEquip(DataRow equip)
        {
            Ds.Tables["Equip"].ColumnChanged -= new DataColumnChangeEventHandler(EquipColumn_Changed);
            int index;
            if (equip != null)
            {
                // The rows after the given one shift down by one so the new row can take the next
                // number; inserting after row 3 of 5 turns 4 and 5 into 5 and 6 and gives the new
                // row 4.
                index = (int)equip["xhao"];
                using (DataView dv = new DataView(Ds.Tables["Equip"], "xhao > " + index, "xhao", DataViewRowState.CurrentRows))
                    foreach (DataRowView drv in dv)
                        drv["xhao"] = (int)drv["xhao"] + 1;
            }
            else
                using (DataView dv = new DataView(Ds.Tables["Equip"], "", "", DataViewRowState.CurrentRows))
                    index = dv.Count;
            {
                DataRow newRow = Ds.Tables["Equip"].NewRow();
                newRow["xhao"] = ++index;
                Ds.Tables["Equip"].Rows.Add(newRow);
                // The handler is reattached only after the new row is in the table.
                Ds.Tables["Equip"].ColumnChanged += new DataColumnChangeEventHandler(EquipColumn_Changed);
                return newRow;
            }
        }

        /// <summary>
        /// 删除Equip表记录
        /// </summary>
        public void DelEquip(DataRow deleted)
        {
            // A null or already deleted row is ignored. Otherwise the remaining rows are
            // renumbered 1 to n in their old order and their hjje is summed.
            if (deleted != null && deleted.RowState != DataRowState.Deleted)
            {
                deleted.Delete();
                int i = 1;
                Decimal amount = 0;
                Ds.Tables["Equip"].ColumnChanged -= new DataColumnChangeEventHandler(EquipColumn_Changed);
                using (DataView dv = new DataView(Ds.Tables["Equip"], "", "xhao", DataViewRowState.CurrentRows))
                    foreach (DataRowView drv in dv)
                    {
                        drv["xhao"] = i;
                        i++;
                        amount += (decimal)drv["hjje"];
                    }
                Ds.Tables["Equip"].ColumnChanged += new DataColumnChangeEventHandler(EquipColumn_Changed);
                Ds.Tables["Info"].Rows[0]["sbf"] = amount;
            }
        }

        /// <summary>
        /// 移动当前设备清单项到一行上面
        /// </summary>
        public bool EquipRowMoveUp(DataRow equip)
        {
            int xh = (int)equip["xhao"];
            // The top row cannot move up. Any other row swaps xhao with the row numbered one less,
            // found through the view sorted on xhao; false is returned when no such row exists.
            if (xh > 1)
            {
                using (DataView dv = new DataView(Ds.Tables["Equip"], "", "xhao", DataViewRowState.CurrentRows))
                {
                    int index = dv.Find(xh - 1);
                    if (index > -1)
                    {
                        dv[index]["xhao"] = xh;
                        equip["xhao"] = xh - 1;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 移动当前设备清单项到一行下面
        /// </summary>
        public bool EquipRowMoveDn(DataRow equip)
        {
            int xh = (int)equip["xhao"];
            using (DataView dv = new DataView(Ds.Tables["Equip"], "", "xhao", DataViewRowState.CurrentRows))
            {
                // There is no bottom check: the last row finds no row numbered xhao + 1, and false
                // is returned.
                int index = dv.Find(xh + 1);
                if (index > -1)
                {
                    dv[index]["xhao"] = xh;
                    equip["xhao"] = xh + 1;
                    return true;
                }
            }
            return false;
        }
    }
}
