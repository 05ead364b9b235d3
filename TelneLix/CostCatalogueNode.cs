using System.Windows.Forms;

namespace TelneLix
{
	/// <summary>
	/// 收费目录节点类
	/// </summary>
	public class CostCatalogueNode : TreeNode
	{
		/// <summary>
		/// 构造节点
		/// </summary>
		public CostCatalogueNode(string text, int catalogueID) : base(text)
		{
			// Only ID is fixed after construction. The string members start empty and CostRule
			// starts null, so a node with no rule must be handled.
			this.ID = catalogueID;
			this.ListBasePath = "";
			this.Notes = "";
			this.TypeAlias = "";
			this.TypeFilter = "";
			this.CostRule = null;
		}

		/// <summary>
		/// 唯一识别号
		/// </summary>
		public int ID
		{
			get;
			private set;
		}

		/// <summary>
		/// 有成员
		/// </summary>
		public bool Have
		{
			get;
			set;
		}

		/// <summary>
		/// 清单库路径
		/// </summary>
		public string ListBasePath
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
		/// 类型别名
		/// </summary>
		public string TypeAlias
		{
			get;
			set;
		}

		/// <summary>
		/// 类型筛选器
		/// </summary>
		public string TypeFilter
		{
			get;
			set;
		}

		/// <summary>
		/// 收取方案
		/// </summary>
		public CostRule CostRule
		{
			get;
			set;
		}
	}
}
