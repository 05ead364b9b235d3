/*
 * Keeps a user's library of quota items, keyed by their Debh number, and persists it as a
 * BinaryFormatter file. The constructor loads the file if it exists, or starts with an empty
 * dictionary. Save writes the whole dictionary back to the same path. The lookup, add and remove
 * methods all work directly on that one dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace TelneLix
{
    /// <summary>
    /// 用户工料机库类
    /// </summary>
    public class UserQuota : IDisposable
    {
        #region  构造器和析构器
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="userQuotaFile">用户工料机库的二进制文件名</param>
        public UserQuota(string userQuotaFile)
        {
            this.UserQuotaFile = userQuotaFile;
            // A missing file is not an error: the library simply starts empty, and the file is
            // first created by Save.
            if (File.Exists(userQuotaFile))
            {
                using (FileStream fs = new FileStream(userQuotaFile, FileMode.Open))
                {
                    // The binder checks each type named in the stream before it is created, so a
                    // file holding outside types fails with a SerializationException.
                    IFormatter formatter = new BinaryFormatter { Binder = new UserQuotaBinder() };
                    this.UserQuotaDictionary = formatter.Deserialize(fs) as Dictionary<string, QuotaItem>;
                }
            }
            else
            {
                this.UserQuotaDictionary = new Dictionary<string, QuotaItem>();
            }
        }

        /// <summary>
        /// 读取用户工料机库文件时只认可库自身的类型：本程序集的类和存放它们的字典、列表，其余类型一律拒绝
        /// </summary>
        private class UserQuotaBinder : SerializationBinder
        {
            /// <summary>
            /// The dictionary stores its comparer and entries as these framework types, so they
            /// must be allowed even though they come from outside this assembly.
            /// </summary>
            private static readonly Type[] LibraryTypes = { typeof(Dictionary<string, QuotaItem>), typeof(KeyValuePair<string, QuotaItem>),
                typeof(KeyValuePair<string, QuotaItem>[]), typeof(List<Hlx>), typeof(List<Fjx>), typeof(List<Erx>), EqualityComparer<string>.Default.GetType() };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // If the name cannot be resolved here, GetType returns null and the check below
                // rejects it.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                // Any type from QuotaItem's own assembly passes, and so do the listed framework
                // types.
                if (type == null || (type.Assembly != typeof(QuotaItem).Assembly && Array.IndexOf(LibraryTypes, type) < 0))
                    throw new SerializationException("用户工料机库文件中含有不属于库的类型：" + typeName);
                return type;
            }
        }

        /// <summary>
        /// 析构器
        /// </summary>
        public void Dispose()
        {
            // No stream stays open between calls, because each one is closed by its using block,
            // so disposing only suppresses finalization.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region  属性
        /// <summary>
        /// 用户工料机库的二进制文件名
        /// </summary>
        public string UserQuotaFile { get; private set; }

        /// <summary>
        /// 用户工料机库字典
        /// </summary>
        public Dictionary<string, QuotaItem> UserQuotaDictionary { get; set; }
        #endregion

        #region  成员方法
        /// <summary>
        /// 保存
        /// </summary>
        public void Save()
        {
            // FileMode.Create overwrites an existing file, so each save replaces the whole library
            // rather than appending to it.
            using (FileStream fs = new FileStream(this.UserQuotaFile, FileMode.Create))
            {
                IFormatter formatter = new BinaryFormatter();
                formatter.Serialize(fs, this.UserQuotaDictionary);
            }
        }

        /// <summary>
        /// 基本工料机项目表
        /// [注：此表为提供给外界查看使用的表。外界不能修改此表的数据，修改表数据应当直接修改用户工料机库类]
        /// </summary>
        /// <returns>基本工料机项目表</returns>
        public List<BasicQuotaItem> BasicQuotaItemList()
        {
            List<BasicQuotaItem> items = new List<BasicQuotaItem>();
            BasicQuotaItem item;
            // Items come out in the dictionary's enumeration order. Each one is a new
            // BasicQuotaItem, so setting its fields leaves the stored QuotaItem untouched.
            foreach (QuotaItem qi in this.UserQuotaDictionary.Values)
            {
                item = new BasicQuotaItem(qi.Dedh);
                item.Debh = qi.Debh;
                item.Xmmc = qi.Xmmc;
                item.Dedw = qi.Dedw;
                item.Derg = qi.Derg;
                item.Decl = qi.Decl;
                item.Dejx = qi.Dejx;
                item.Zhfy = qi.Zhfy;
                item.Gznr = qi.Gznr;
                item.Xmzs = qi.Xmzs;
                items.Add(item);
            }
            return items;
        }
        #endregion

        #region  操作工料机项目项的接口方法
        /// <summary>
        /// 查找工料机项目项
        /// </summary>
        /// <param name="debh">用户定额编号</param>
        /// <returns>查找到的工料机项目，没查询到则返回 null</returns>
        public QuotaItem FindQuotaItem(string debh)
        {
            // A null debh makes ContainsKey throw an ArgumentNullException instead of returning
            // null.
            if (this.UserQuotaDictionary.ContainsKey(debh))
            {
                return this.UserQuotaDictionary[debh];
            }
            return null;
        }

        /// <summary>
        /// 向用户库中添加项目项，如果用户库中已有此项目项，则用参数 item 的内容完全代替原先用户库中的内容
        /// </summary>
        /// <param name="item">工料机项目项</param>
        public void Add(QuotaItem item)
        {
            // The key is taken from item.Debh when the item is added. If two items share a Debh,
            // the later one replaces the earlier.
            if (this.UserQuotaDictionary.ContainsKey(item.Debh))
            {
                this.UserQuotaDictionary[item.Debh] = item;
            }
            else
            {
                this.UserQuotaDictionary.Add(item.Debh, item);
            }
        }

        /// <summary>
        /// 从用户库中移走项目项，如果找不到则不做任何处理
        /// </summary>
        /// <param name="debh">用户定额编号</param>
        public void Remove(string debh)
        {
            // A missing key falls through and does nothing.
            if (this.UserQuotaDictionary.ContainsKey(debh))
            {
                this.UserQuotaDictionary.Remove(debh);
            }
        }

        /// <summary>
        /// 项目项是否存在
        /// </summary>
        /// <param name="debh">用户定额编号</param>
        /// <returns>存在则返回真，反之则为假</returns>
        public bool Exists(string debh)
        {
            return this.UserQuotaDictionary.ContainsKey(debh);
        }
        #endregion
    }
}
