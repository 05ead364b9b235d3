/*
 * Edits a user material list stored as XML in the user data directory, and copies a chosen
 * material into the document through two delegates passed to the constructor. Load reads the XML
 * into tableUserCl and binds the grid, but the price column stays unbound. CellValueNeeded shows
 * each stored price divided by rate, and CellValueChanged stores a typed price multiplied by rate.
 * The price-type combo sets rate and refreshes the grid, so stored prices keep one basis while the
 * display switches. Closing the form writes the whole table back to the same file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using static BePro.BeDoc;
using static BePro.BeDocForm;
using System.Data;
using TelneLix;

namespace BePro
{
	internal partial class UserClb : Form
	{
		private AddOtherEquipHandler AddOtherEquip = null;
		private DrawOtherEquipGridHandler DrawOtherEquipGrid = null;
        /// <summary>
        /// Ratio of stored price to displayed price. It is 1 or 1.17 and is set only by the
        /// price-type combo.
        /// </summary>
        private decimal rate = 1;

		/// <summary>
		/// AddOtherEquip must return a row with clmc, cldw and cljg columns for tsbToDoc_Click to
		/// fill; DrawOtherEquipGrid is called after that row is filled.
		/// </summary>
		public UserClb(AddOtherEquipHandler AddOtherEquip, DrawOtherEquipGridHandler DrawOtherEquipGrid)
		{
			InitializeComponent();
			this.AddOtherEquip = AddOtherEquip;
			this.DrawOtherEquipGrid = DrawOtherEquipGrid;
		}

		private void UserClb_Load(object sender, EventArgs e)
		{
			tableUserCl = new DataTable("UserClb");
			tableUserCl.Columns.Add("clbh", typeof(string));
			tableUserCl.Columns.Add("clmc", typeof(string));
			tableUserCl.Columns.Add("cldw", typeof(string));
			tableUserCl.Columns.Add("cljg", typeof(decimal));

			// A missing file leaves the table empty; the file is then created when the form
			// closes.
			string xmlName = Global.UserDataDirection + "\\UserClb.xml";
			if (File.Exists(xmlName))
			{
				tableUserCl.ReadXml(xmlName);
			}


			dgvUserClb.AutoGenerateColumns = false;
			// Virtual mode makes the grid ask CellValueNeeded for the price column, which has no
			// DataPropertyName, while the other three columns are bound by name.
			dgvUserClb.VirtualMode = true;

			dgvUserClb.Columns["clbh"].DataPropertyName = "clbh";
			dgvUserClb.Columns["clmc"].DataPropertyName = "clmc";
            dgvUserClb.Columns["cldw"].DataPropertyName = "cldw";
			dgvUserClb.DataSource = tableUserCl;

            // Moving from no selection to index 0 raises SelectedIndexChanged, which sets rate to
            // 1 and the price header before the grid is first drawn.
            tsbPriceType.SelectedIndex = 0;
		}

		private void UserClb_FormClosed(object sender, FormClosedEventArgs e)
		{
			string xmlName = Global.UserDataDirection + "\\UserClb.xml";
			// The whole table overwrites the XML file on every close, so edits are kept without a
			// separate save step.
			tableUserCl.WriteXml(xmlName);
		}

		private void tsbAppend_Click(object sender, EventArgs e)
		{
			// Moves to the new-row placeholder and opens its first cell for editing, so typing
			// starts a new material.
			dgvUserClb.Rows[dgvUserClb.NewRowIndex].Selected = true;
			dgvUserClb.CurrentCell = dgvUserClb.Rows[dgvUserClb.NewRowIndex].Cells[0];
			dgvUserClb.FirstDisplayedScrollingRowIndex = dgvUserClb.NewRowIndex;
			dgvUserClb.BeginEdit(false);
		}

		private void tsbDelete_Click(object sender, EventArgs e)
		{
			// The new-row placeholder has no data row behind it, so it is never removed.
			if (dgvUserClb.CurrentRow != null && dgvUserClb.CurrentRow.IsNewRow == false)
			{
				dgvUserClb.Rows.Remove(dgvUserClb.CurrentRow);
			}
		}

		private void tsbToDoc_Click(object sender, EventArgs e)
		{
			if (dgvUserClb.CurrentRow != null && dgvUserClb.CurrentRow.IsNewRow == false)
			{
				DataRowView dr = dgvUserClb.CurrentRow.DataBoundItem as DataRowView;
				if (dr != null)
				{
					// The copied price is the stored value, not divided by rate, so the current
					// price type does not affect what goes into the document.
					DataRow dr1 = AddOtherEquip(null);
					dr1["clmc"] = dr["clmc"];
					dr1["cldw"] = dr["cldw"];
					dr1["cljg"] = dr["cljg"];
					DrawOtherEquipGrid();
				}
			}
		}

		private void OK_Button_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void tsbFindNext_Click(object sender, EventArgs e)
		{
			string find = tsbFindString.Text.Trim();
			if (find != "" && dgvUserClb.CurrentRow != null)
			{
				// Searches forward from the row after the current one for a material name
				// containing the text, case-sensitive. The RowCount - 1 bound leaves out the last
				// grid row. The search does not wrap around, so nothing changes when no later row
				// matches.
				for (int i = dgvUserClb.CurrentRow.Index + 1; i < dgvUserClb.RowCount - 1; i++)
				{
					if (i != dgvUserClb.NewRowIndex)
					{
						DataGridViewRow dgvr1 = dgvUserClb.Rows[i];
						string strFind = dgvr1.Cells["clmc"].Value.ToString();
						if (strFind.Contains(find) == true)
						{
							dgvr1.Selected = true;
							dgvUserClb.CurrentCell = dgvr1.Cells["clmc"];
							dgvUserClb.FirstDisplayedScrollingRowIndex = i;
							break;
						}
					}
				}
			}
		}

		private void tsbFindLast_Click(object sender, EventArgs e)
		{
			string find = tsbFindString.Text.Trim();
			if (find != "" && dgvUserClb.CurrentRow != null)
			{
				// The same search, run backward toward row 0, also without wrap-around.
				for (int i = dgvUserClb.CurrentRow.Index - 1; i > -1; i--)
				{
					if (i != dgvUserClb.NewRowIndex)
					{
						DataGridViewRow dgvr1 = dgvUserClb.Rows[i];
						string strFind = dgvr1.Cells["clmc"].Value.ToString();
						if (strFind.Contains(find) == true)
						{
							dgvr1.Selected = true;
							dgvUserClb.CurrentCell = dgvr1.Cells["clmc"];
							dgvUserClb.FirstDisplayedScrollingRowIndex = i;
							break;
						}
					}
				}
			}
		}

		private void dgvUserClb_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
		{
			// Copying and deleting are blocked while a cell is being edited, and are enabled again
			// in CellEndEdit.
			tsbToDoc.Enabled = false;
			tsbDelete.Enabled = false;
		}

		private void dgvUserClb_CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			tsbToDoc.Enabled = true;
			tsbDelete.Enabled = true;
		}

		private void dgvUserClb_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
		{
			// The IME is switched off for code and price cells, so keystrokes go in as plain
			// characters; the other columns keep their default IME mode.
			if (e.Control.GetType().Name == "DataGridViewTextBoxEditingControl")
			{
				string columnsName = dgvUserClb.CurrentCell.OwningColumn.Name;
				if (columnsName == "clbh" || columnsName == "cljg")
				{
					(e.Control as DataGridViewTextBoxEditingControl).ImeMode = ImeMode.Off;
				}
			}
		}

		private void dgvUserClb_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			// The price column has no binding, so the typed value is written into the data row
			// here, multiplied by the rate. Text that does not convert to a decimal is ignored and leaves the
			// stored price unchanged.
			if (e.RowIndex > -1 && e.ColumnIndex == dgvUserClb.Columns["cljg"].Index)
			{
				DataRowView dr = (DataRowView)dgvUserClb.Rows[e.RowIndex].DataBoundItem;
				// Example: with rate 1.17, typing 100 stores 117.
				object cljg = dgvUserClb[e.ColumnIndex, e.RowIndex].EditedFormattedValue;
				try
				{
					dr["cljg"] = Convert.ToDecimal(cljg) * rate;
				}
				catch
				{ }
			}
		}

        private void dgvUserClb_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.ColumnIndex == dgvUserClb.Columns["cljg"].Index && e.RowIndex >= 0)
            {
                DataRowView dr = (DataRowView)dgvUserClb.Rows[e.RowIndex].DataBoundItem;
                if (dr != null && Convert.IsDBNull(dr["cljg"]) == false)
                {
                    // The shown value is the stored price divided by rate, rounded to two places
                    // with halves away from zero. A stored 10 at rate 1.17 gives 8.547… and shows
                    // 8.55. A DBNull price leaves the cell empty.
                    e.Value = decimal.Round(Convert.ToDecimal(dr["cljg"]) / rate, 2, MidpointRounding.AwayFromZero);
                }
            }
        }

        private void tsbPriceType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 1 is the second combo item; any other index, including the 0 set in Load, uses
            // rate 1.
            if (tsbPriceType.SelectedIndex == 1)
            {
                rate = 1.17M;
                this.dgvUserClb.Columns["cljg"].HeaderText = "不含税价";
            }
            else
            {
                rate = 1.00M;
                this.dgvUserClb.Columns["cljg"].HeaderText = "含税价";
            }
            // Redrawing fetches every price again through CellValueNeeded with the new rate; the
            // stored values are not changed.
            dgvUserClb.Refresh();
        }
	}
}
