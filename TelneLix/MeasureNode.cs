using System.Windows.Forms;

namespace TelneLix
{
	/// <summary>
	/// 措施项目节点类
	/// </summary>
	public class MeasureNode : TreeNode
	{
		/// <summary>
		/// 构造节点
		/// </summary>
		public MeasureNode(string text) : base(text)
		{
			// A node built from text alone has no measure item, so code that reads Csxm must allow
			// for null.
			this.Csxm = null;
			this.Ismr = false;
		}
		
		/// <summary>
		/// 构造节点
		/// </summary>
		public MeasureNode(MeasureItem csxm) : base(csxm.Qdmc)
		{
			// The node's text is copied from csxm.Qdmc once, so later changes to Qdmc don't change
			// the text. A null csxm throws here.
			this.Csxm = csxm;
			this.Ismr = false;
		}

		/// <summary>
		/// 措施项目
		/// </summary>
		public MeasureItem Csxm
		{
			get;
			set;
		}

		/// <summary>
		/// 子模板编号(无子模板为0)
		/// </summary>
		public int Zybh
		{
			get;
			set;
		}

		/// <summary>
		/// 是否模板标题
		/// </summary>
		public bool Ismr
		{
			get;
			set;
		}
	}
}
