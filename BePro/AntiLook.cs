/*
 * Builds a read-only breakdown of which quota rows make up one summary row, and lets the user pick
 * one to locate. The constructor keeps the summary row and the quota table. Load parses the row's
 * "blog" text into a private table keyed by zmid, merging repeated zmid entries. Shown binds the
 * grid to that table's view, sorted by xhao. The positioning button copies the chosen row's xhao
 * and joined dtid list into the public Positioning fields and closes with DialogResult OK, so
 * callers should read those fields only after that result.
 */
using System;
using System.Windows.Forms;
using System.Data;

namespace BePro
{
    public partial class AntiLook : Form
    {
        public AntiLook(DataRow combine_other, DataTable tableSeparateQuota)
        {
            InitializeComponent();

            this.combine_other = combine_other;
            this.tableSeparateQuota = tableSeparateQuota;
        }

        private void AntiLook_Load(object sender, EventArgs e)
        {
            table = new DataTable("AntiLook");
            table.Columns.Add("zmid", typeof(int));
            table.Columns.Add("xhao", typeof(int));
            table.Columns.Add("debh", typeof(string));
            table.Columns.Add("xmmc", typeof(string));
            table.Columns.Add("clyl", typeof(decimal));
            table.Columns.Add("dtid", typeof(string));

            table.Columns["zmid"].Unique = true;
            table.Columns["xhao"].DefaultValue = 0;
            table.Columns["debh"].DefaultValue = "";
            table.Columns["xmmc"].DefaultValue = "";
            table.Columns["clyl"].DefaultValue = 0;
            table.Columns["dtid"].DefaultValue = "";
            table.PrimaryKey = new DataColumn[] { table.Columns["zmid"] };
            // The grid lists rows by xhao, whatever order the blog entries were parsed in.
            table.DefaultView.Sort = "xhao";

            string blog = (string)combine_other["blog"];
            // blog is a ';'-separated list of ':'-separated fields. Empty pieces, such as the one
            // after a trailing ';', are skipped by the length check.
            foreach (string str in blog.Split(new char[] { ';' }))
            {
                if (str.Length > 0)
                {
                    string[] items = str.Split(new char[] { ':' });
                    int zmid = 0;
                    int dtid = 0;
                    decimal clyl = 0;
                    // For rows from the "Combine" table the fields are zmid:dtid:clyl. A negative
                    // zmid marks an entry whose dtid is looked up in the "Again" table and
                    // replaced by that row's rsid, negated. If no row is found, dtid stays as
                    // parsed.
                    if (combine_other.Table.TableName == "Combine")
                    {
                        zmid = Convert.ToInt32(items[0]);
                        dtid = Convert.ToInt32(items[1]);
                        if (zmid < 0)
                        {
                            zmid = Math.Abs(zmid);
                            DataSet ds = combine_other.Table.DataSet;
                            DataRow zmrow = ds.Tables["Again"].Rows.Find(Math.Abs(dtid));
                            if (zmrow != null)
                            {
                                dtid = (int)zmrow["rsid"] * -1;
                            }
                        }
                        clyl = Convert.ToDecimal(items[2]);
                    }
                    else
                    {
                        // Rows from any other table put clyl in field 1, dtid in field 2 and zmid
                        // in field 3; field 0 is not read.
                        zmid = Convert.ToInt32(items[3]);
                        dtid = Convert.ToInt32(items[2]);
                        clyl = Convert.ToDecimal(items[1]);
                    }

                    // Only entries whose zmid exists in tableSeparateQuota under the key (1, zmid)
                    // are listed; the rest are dropped without notice.
                    DataRow masterRow = tableSeparateQuota.Rows.Find(new object[] { 1, zmid });
                    if (masterRow != null)
                    {
                        // Entries with the same zmid merge into one row. For example,
                        // "5:10:1.5;5:11:2" from Combine gives zmid 5 with clyl 3.5 and dtid
                        // "10,11".
                        DataRow row = table.Rows.Find(zmid);
                        if (row != null)
                        {
                            row["clyl"] = (decimal)row["clyl"] + clyl;
                            row["dtid"] = string.Format("{0},{1}", row["dtid"], dtid);
                        }
                        else
                        {
                            table.Rows.Add(new object[] { zmid, masterRow["xh"], masterRow["bh"], masterRow["mc"], clyl, dtid });
                        }
                    }
                }
            }
        }

        private void AntiLook_Shown(object sender, EventArgs e)
        {
            lblName.Text = combine_other["clmc"] as string;
            lblValue.Text = string.Format("{0:N3}({1})", combine_other["clyl"], combine_other["cldw"]);

            // The columns come from the designer, so automatic generation is off and each column
            // is tied to a table column by name below.
            DataGridView.AutoGenerateColumns = false;
            DataGridView.VirtualMode = false;
            DataGridView.DataSource = table.DefaultView;

            DataGridView.Columns["xhao"].DataPropertyName = "xhao";
            DataGridView.Columns["debh"].DataPropertyName = "debh";
            DataGridView.Columns["xmmc"].DataPropertyName = "xmmc";
            DataGridView.Columns["clyl"].DataPropertyName = "clyl";
        }

        private void btnPositioning_Click(object sender, EventArgs e)
        {
            // With no current row, the form closes without setting DialogResult OK. With one,
            // Positioning_zmxh gets the row's xhao and Positioning_dtid gets the comma-joined dtid
            // text built in Load.
            if (DataGridView.CurrentRow != null)
            {
                DataRowView drv = DataGridView.CurrentRow.DataBoundItem as DataRowView;
                Positioning_zmxh = (int)drv["xhao"];
                Positioning_dtid = (string)drv["dtid"];
                this.DialogResult = DialogResult.OK;
            }

            Close();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
