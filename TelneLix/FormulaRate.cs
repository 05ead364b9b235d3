/*
 * Holds one rate-table row; the parameterless constructor leaves every string empty and Rate at
 * zero.
 */
using System;

namespace TelneLix
{
	/// <summary>
	/// 费率表中的单条数据
	/// </summary>
	public class FormulaRate
	{
		public FormulaRate()
		{
			this.Csbm = "";
			this.Name = "";
			this.Formula = "";
			this.Notes = "";
		}

		/// <summary>
		/// Every argument but rate is converted with ToString, so a null one throws; a null rate
		/// becomes 0 through Convert.ToDecimal.
		/// </summary>
		public FormulaRate(object csbm, object name, object formula, object rate, object notes)
		{
			this.Csbm = csbm.ToString();
			this.Name = name.ToString();
			this.Formula = formula.ToString();
			this.Rate = Convert.ToDecimal(rate);
			this.Notes = notes.ToString();
		}

		public string Csbm
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}

		public string Formula
		{
			get;
			set;
		}

		public decimal Rate
		{
			get;
			set;
		}

		public string Notes
		{
			get;
			set;
		}
	}
}
