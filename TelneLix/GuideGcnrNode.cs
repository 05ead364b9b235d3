using System.Windows.Forms;

namespace TelneLix
{
	/// <summary>
	/// 定额工作内容目录节点类
	/// </summary>
	public class GuideGcnrNode : TreeNode
	{
		/// <summary>
		/// 构造节点
		/// </summary>
		public GuideGcnrNode(string text, int gkey, string defaultDedh) : base(text)
		{
			// Gkey is fixed once the node is built; DefaultDedh can be replaced later.
			this.Gkey = gkey;
			this.DefaultDedh = defaultDedh;
		}

		/// <summary>
		/// Gkey
		/// </summary>
		public int Gkey
		{
			get;
			private set;
		}

		/// <summary>
		/// 缺省定额编号
		/// </summary>
		public string DefaultDedh
		{
			get;
			set;
		}
	}
}
