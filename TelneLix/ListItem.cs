using System;

namespace TelneLix
{
	/// <summary>
	/// 清单信息类
	/// </summary>
	public class ListItem : BasicListItem
	{
		/// <summary>
		/// 构造函数
		/// </summary>
		public ListItem(string qdbm) : base(qdbm)
		{
			this.Gcnr = "";
			// Bill starts as a copy of qdbm, and Lsh0 and Lsh1 start at 1 and 2.
			this.Bill = qdbm;

			this.Lsh0 = 1;
			this.Lsh1 = 2;
		}

		/// <summary>
		/// Qdid
		/// </summary>
		public int Qdid
		{
			get;
			set;
		}

		/// <summary>
		/// Gcnr
		/// </summary>
		public string Gcnr
		{
			get;
			set;
		}

		/// <summary>
		/// Bill
		/// </summary>
		public string Bill
		{
			get;
			set;
		}

		/// <summary>
		/// Lsh0
		/// </summary>
		public int Lsh0
		{
			get;
			set;
		}

		/// <summary>
		/// Lsh1
		/// </summary>
		public int Lsh1
		{
			get;
			set;
		}

		/// <summary>
		/// Xmtz参数
		/// </summary>
		public string[] XmtzArray
		{
			get;
			private set;
		}

		/// <summary>
		/// 引入Xmtz参数
		/// </summary>
		public void ImportXmtz(string xmtz)
		{
			// Each part between semicolons becomes one entry, so "a;;b" gives three entries with
			// an empty middle one. XmtzArray stays null until this is called.
			this.XmtzArray = xmtz.Split(';');
		}
	}
}
