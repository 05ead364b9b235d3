/*
 * Holds a fee template: string settings that the constructor sets to empty rather than null, a
 * catalogue identifier left at zero, and a DataTable of fee rows.
 */
using System;
using System.Data;

namespace TelneLix
{
	/// <summary>
	/// 收费模板类
	/// </summary>
	public class CostRule
	{
		public CostRule()
		{
			this.CostModuleFile = "";
			this.CataloguePath = "";
			this.TypeName = "";
			this.TypeAlias = "";
			this.TypeFilter = "";
			this.Notes = "";

			// 初始化Table
			this.Table = new DataTable("CostTable");
			// Sn is stored as Int16, Rate as Decimal and ID and ParentID as int, so a row value
			// that cannot be converted to these types is rejected when assigned.
			this.Table.Columns.Add("Sn", typeof(Int16));
			this.Table.Columns.Add("Name", typeof(string));
			this.Table.Columns.Add("Formula", typeof(string));
			this.Table.Columns.Add("Rate", typeof(Decimal));
			this.Table.Columns.Add("FeeCode", typeof(string));
			this.Table.Columns.Add("Notes", typeof(string));
			this.Table.Columns.Add("ID", typeof(int));
			this.Table.Columns.Add("ParentID", typeof(int));
		}

		/// <summary>
		/// 收费模块路径
		/// </summary>
		public string CostModuleFile
		{
			get;
			set;
		}

		/// <summary>
		/// 收费目录路径
		/// </summary>
		public string CataloguePath
		{
			get;
			set;
		}

		/// <summary>
		/// 收费目录套件(要引入的目录)
		/// </summary>
		public int CatalogueID
		{
			get;
			set;
		}

		/// <summary>
		/// 收费类别名称
		/// </summary>
		public string TypeName
		{
			get;
			set;
		}

		/// <summary>
		/// 清单类型别名
		/// </summary>
		public string TypeAlias
		{
			get;
			set;
		}

		/// <summary>
		/// 清单类型筛选器
		/// </summary>
		public string TypeFilter
		{
			get;
			set;
		}

		/// <summary>
		/// 备注
		/// </summary>
		public string Notes
		{
			get;
			set;
		}

		/// <summary>
		/// 收费模板数据集
		/// </summary>
		public DataTable Table
		{
			get;
			// Because Table has a public setter, a replacement table need not have the
			// constructor's eight columns.
			set;
		}
	}
}
