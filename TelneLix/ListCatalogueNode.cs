using System;
using System.Windows.Forms;

namespace TelneLix
{
	/// <summary>
	/// 项目目录节点类
	/// </summary>
	public class ListCatalogueNode : TreeNode
	{
		/// <summary>
		/// 构造节点
		/// </summary>
		public ListCatalogueNode(string text, int ID, ListCatalogueNodeType type) : base(text)
		{
			// Type and ID can't change after construction, while Have and Qdbm can. Qdbm starts
			// empty, not null.
			this.Type = type;
			this.ID = ID;

			this.Qdbm = "";
		}

		/// <summary>
		/// 节点类型
		/// </summary>
		public ListCatalogueNodeType Type
		{
			get;
			private set;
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
		/// Qdbm参数
		/// </summary>
		public string Qdbm
		{
			get;
			set;
		}
	}

	/// <summary>
	/// 项目目录节点类型
	/// </summary>
	public enum ListCatalogueNodeType : byte
	{
		/// <summary> Xml文本 </summary>
		Text = 0,
		/// <summary> 标段 </summary>
		Volume = 1,
		/// <summary> 章 </summary>
		Chapter = 2,
		/// <summary> 节 </summary>
		Section = 3,
		/// <summary> 目 </summary>
		SubSection = 4,
		/// <summary> 清单 </summary>
		List = 5,
		/// <summary> 措施 </summary>
		Measure = 6,
	}
}
