using System.Windows.Forms;

namespace TelneLix
{
	/// <summary>
	/// 查看定额章目信息节点类
	/// </summary>
	public class GuideCkzmNode : TreeNode
	{
		/// <summary>
		/// 构造节点
		/// </summary>
		public GuideCkzmNode(string text, string dedh, string debh) : base(text)
		{
			// Both values are stored as given, with no check for null or empty.
			this.Dedh = dedh;
			this.Debh = debh;
		}

		/// <summary>
		/// Dedh参数
		/// </summary>
		public string Dedh
		{
			get;
			set;
		}

		/// <summary>
		/// Debh参数
		/// </summary>
		public string Debh
		{
			get;
			set;
		}
	}
}
