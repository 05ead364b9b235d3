/*
 * Shows a dialog that evaluates a quantity formula. The constructor fills the text box, and
 * Calculate strips spaces and braced notes, then evaluates the rest as a DataTable expression. On
 * success the decimal goes to Value and the dialog closes with OK; an invalid formula shows a
 * warning and keeps the dialog open.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace TelneLix
{
    public class DorletorFormula : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnCalculate;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Public, so the caller can read the raw formula text, notes included, after the dialog
        /// closes.
        /// </summary>
        public System.Windows.Forms.TextBox txtDorletorFomula;

        /// <summary>
        /// Set only after a successful evaluation; after Cancel or an empty formula it keeps its
        /// earlier value.
        /// </summary>
        public decimal Value { get; private set; }

        #region 窗口控件相关操作
        public DorletorFormula(String formula)
        {
            InitializeComponent();
            txtDorletorFomula.Text = formula;
        }

        private void btnCalculate_Click(object sender, EventArgs e)
        {
            // Spaces are removed everywhere, including inside notes.
            string formula = txtDorletorFomula.Text.Replace(" ", "");
            // Notes in braces are cut out, e.g. "2*3{wall}+1" becomes "2*3+1". An unmatched '{'
            // stops stripping, and the rest goes to the evaluator.
            while (formula.Contains("{"))
            {
                int leftBrace = formula.IndexOf("{");
                if (leftBrace > -1)
                {
                    int rightBrace = formula.IndexOf("}", leftBrace);
                    if (rightBrace > -1)
                    {
                        formula = formula.Substring(0, leftBrace) + formula.Substring(rightBrace + 1);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // If only notes or blanks were entered, the dialog closes without OK and Value is not
            // set.
            if (formula.Length == 0)
            {
                this.Close(); return;
            }

            // A one-row DataTable computed column evaluates the formula with DataColumn.Expression
            // syntax, converting the result to decimal.
            DataTable dTable = new DataTable();
            // The decimal column type converts the result, e.g. "2*3{wall}+1" evaluates to 7.
            dTable.Columns.Add("formula", typeof(decimal));
            dTable.Rows.Add(dTable.NewRow());
            try
            {
                dTable.Columns["formula"].Expression = formula;
                Value = (decimal)dTable.Rows[0]["formula"];
                DialogResult = DialogResult.OK;
                Close();
            }
            catch
            {
                MessageBox.Show("公式中存在错误，请检查！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The designer also gives this button DialogResult.Cancel and makes it the form's
        /// CancelButton, so Esc acts the same.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

        #region 代码
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCalculate = new System.Windows.Forms.Button();
            this.txtDorletorFomula = new System.Windows.Forms.TextBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnCalculate
            // 
            this.btnCalculate.Location = new System.Drawing.Point(355, 180);
            this.btnCalculate.Name = "btnCalculate";
            this.btnCalculate.Size = new System.Drawing.Size(70, 24);
            this.btnCalculate.TabIndex = 1;
            this.btnCalculate.Text = "计算";
            this.btnCalculate.UseVisualStyleBackColor = true;
            this.btnCalculate.Click += new System.EventHandler(this.btnCalculate_Click);
            // 
            // txtDorletorFomula
            // 
            this.txtDorletorFomula.ImeMode = System.Windows.Forms.ImeMode.Close;
            this.txtDorletorFomula.Location = new System.Drawing.Point(12, 29);
            this.txtDorletorFomula.Multiline = true;
            this.txtDorletorFomula.Name = "txtDorletorFomula";
            this.txtDorletorFomula.Size = new System.Drawing.Size(489, 143);
            this.txtDorletorFomula.TabIndex = 0;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(431, 180);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(70, 24);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(365, 12);
            this.label1.TabIndex = 3;
            this.label1.Text = "公式内容（可以通过花括符内包含文字的方式在公式中加入注解）：";
            // 
            // DorletorFormula
            // 
            this.AcceptButton = this.btnCalculate;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(513, 210);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.txtDorletorFomula);
            this.Controls.Add(this.btnCalculate);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DorletorFormula";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "工程量公式";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion
    }
}
