namespace TelneLix
{
	/// <summary>
	/// 清单基本信息类
	/// </summary>
	public class BasicListItem
	{
		/// <summary>
		/// Qdbm is fixed once built, while Qdmc and Qddw start empty rather than null and can be
		/// set later.
		/// </summary>
		public BasicListItem(string qdbm)
		{
			this.Qdbm = qdbm;
			this.Qdmc = "";
			this.Qddw = "";
		}

		/// <summary>
		/// Qdbm
		/// </summary>
		public string Qdbm
		{
			get;
			private set;
		}

		/// <summary>
		/// Qdmc
		/// </summary>
		public string Qdmc
		{
			get;
			set;
		}

		/// <summary>
		/// Qddw
		/// </summary>
		public string Qddw
		{
			get;
			set;
		}
	}
}
