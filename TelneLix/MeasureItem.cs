namespace TelneLix
{
	/// <summary>
	/// 措施项目清单基本信息类
	/// </summary>
	public class MeasureItem : BasicListItem
	{
		/// <summary>
		/// 构造函数
		/// </summary>
		public MeasureItem(string qdbm) : base(qdbm)
		{ }

		/// <summary>
		/// 构造函数
		/// </summary>
		public MeasureItem(string qdbm, string qdmc, string qddw) : base(qdbm)
		{
			// Only this constructor sets Jscs explicitly; the single-argument one leaves Qdmc and
			// Qddw empty from the base.
			this.Qdmc = qdmc;
			this.Qddw = qddw;
			this.Jscs = false;
		}

		/// <summary>
		/// 是否计算措施
		/// </summary>
		public bool Jscs
		{
			get;
			set;
		}
	}
}
