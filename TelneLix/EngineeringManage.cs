/*
 * Manages a project kept as a folder of XML files. The folder holds an index.xml tree of dxgc
 * elements, each identified by a gcid attribute, and dwgc elements, each identified by their text.
 * It also holds a 0.root file for the project itself and one <gcid>.dxgc or <gcid>.dwgc file per
 * index entry, each with an Info element of fields. A constructor either hands an archive path and
 * the working folder to GZipCompress.DeCompress, or builds a fresh hidden folder from the Dxgc
 * template; SaveEngineering and CloseEngineering compress the folder back when Engineering is set.
 * Edits keep index.xml, the item files and the EngineeringNode tree from CreateEngineeringTree in
 * step, totals are summed upward from dwgc leaves into their containers, deleted dwgc files go to
 * a recycle folder with an age limit, and copy and paste go through a folder of numbered files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Data;
using System.Reflection;
using System.Xml;
using System.Windows.Forms;

using GZipCompress;
using Microsoft.VisualBasic.FileIO;

namespace TelneLix
{
    /// <summary>
    /// Every path here is built by joining DeCompressDirection and a file name with a backslash, so
    /// the class works with Windows-style paths.
    /// </summary>
    public class EngineeringManage
    {
        /// <summary>
        /// Opens an existing project by passing the archive path and working folder to
        /// GZipCompress.DeCompress before anything else runs. Later methods read index.xml and
        /// 0.root from DeCompressDirection, so the unpacked contents must supply them.
        /// </summary>
        public EngineeringManage(string engineering, string direction,string dxgcTemplate,string dwgcTemplate, ApplicationType gtType)
        {
            Engineering = engineering;
            DeCompressDirection = direction;
            DxgcTemplate = dxgcTemplate;
            DwgcTemplate = dwgcTemplate;
            GtType = gtType;
            GZipCompress.GZipCompress.DeCompress(engineering, direction);
        }

        /// <summary>
        /// Starts a project without an archive. Engineering is left empty, so SaveEngineering and
        /// CloseEngineering skip compression until the caller assigns it. Setup runs only when the
        /// folder does not exist yet; an existing folder is reused as it is.
        /// </summary>
        public EngineeringManage(string direction, string dxgcTemplate, string dwgcTemplate, ApplicationType gtType)
        {
            DeCompressDirection = direction;
            DxgcTemplate = dxgcTemplate;
            DwgcTemplate = dwgcTemplate;
            GtType = gtType;

            Engineering = "";

            if (!Directory.Exists(DeCompressDirection))
            {
                Directory.CreateDirectory(DeCompressDirection);

                // The new folder keeps its current attributes and also gets Hidden, so it stays
                // out of normal folder views.
                FileAttributes attribute = File.GetAttributes(DeCompressDirection);
                File.SetAttributes(DeCompressDirection, attribute | FileAttributes.Hidden);

                // An empty root element is a valid index: CreateEngineeringTree then finds no
                // children, and the tree holds just the project node.
                XDocument index = XDocument.Parse("<root></root>");
                index.Save(DeCompressDirection + "\\index.xml");

                // 0.root is a copy of the Dxgc template, so the project file has the same Info
                // layout as a container; the Root and Index properties rebuild these same two
                // paths.
                string rootFile = DeCompressDirection + "\\0.root";
                File.Copy(DxgcTemplate, rootFile);
                XmlDocument root = new XmlDocument();
                root.Load(rootFile);
                // Le projects stamp bzrq and fhrq with the same moment in the sortable "s" format,
                // and Be projects stamp gxrq. The template must contain these elements, or
                // InnerText is set on a null node and throws.
                if (gtType == ApplicationType.Le)
                {
                    XmlNode bzrq = root.SelectSingleNode("//TelneLix/Info/bzrq");
                    XmlNode fhrq = root.SelectSingleNode("//TelneLix/Info/fhrq");
                    bzrq.InnerText = DateTime.Now.ToString("s");
                    fhrq.InnerText = bzrq.InnerText;
                }

                if (gtType == ApplicationType.Be)
                {
                    XmlNode gxrq = root.SelectSingleNode("//TelneLix/Info/gxrq");
                    gxrq.InnerText = DateTime.Now.ToString("s");
                }
                root.Save(rootFile);
            }
        }

        /// <summary>
        /// Compresses when Engineering is set, then sends the whole working folder to the system
        /// recycle bin through the Visual Basic FileSystem helper. A second call therefore finds no
        /// folder and shows the warning.
        /// </summary>
        public void CloseEngineering()
        {
            if (Directory.Exists(DeCompressDirection))
            {
                if (Engineering != "")
                {
                    GZipCompress.GZipCompress.Compress(DeCompressDirection, Engineering);
                }
                FileSystem.DeleteDirectory(DeCompressDirection, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            }
            else
            {
                // The warning says the unpacked folder is missing, for example after opening the
                // project twice or deleting the hidden folder.
                string error = "    解压文件夹不存在，可能是重复打开项目或删除隐藏文件夹所至。";
                MessageBox.Show(error, "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Works like CloseEngineering but keeps the working folder, so editing can go on after a
        /// save.
        /// </summary>
        public void SaveEngineering()
        {
            if (Directory.Exists(DeCompressDirection))
            {
                if (Engineering != "")
                {
                    GZipCompress.GZipCompress.Compress(DeCompressDirection, Engineering);
                }
            }
            else
            {
                string error = "    解压文件夹不存在，可能是重复打开项目或删除隐藏文件夹所至。";
                MessageBox.Show(error, "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// An empty string marks a project with no archive path yet; set it before saving to give a
        /// new project a target file.
        /// </summary>
        public string Engineering { get; set; }
        public string DeCompressDirection { get; private set; }
        public string DxgcTemplate { get; private set; }
        public string DwgcTemplate { get; private set; }
        /// <summary>
        /// The project's own file; CreateEngineeringTree and RecurseRemoveFile read its gcmc as the
        /// project name.
        /// </summary>
        public string Root { get { return DeCompressDirection + "\\0.root"; } }
        public string Index { get { return DeCompressDirection + "\\index.xml"; } }
        public ApplicationType GtType { get; set; }


        /// <summary>
        /// Builds the in-memory tree from index.xml. The root node gets gcid "0", which
        /// AddIndexNode treats as the index's document element, and its label is the gcmc of
        /// 0.root.
        /// </summary>
        public EngineeringNode CreateEngineeringTree()
        {
            string gcmc = ExtractGcmc(Root);
            EngineeringNode rootNode = new EngineeringNode(gcmc, "0", EngineeringType.Root);

            XmlDocument index = new XmlDocument();
            index.Load(Index);
            XmlElement xroot = index.DocumentElement;
            RecurseIndexXml(xroot.FirstChild, rootNode);

            return rootNode;
        }

        /// <summary>
        /// Walks one level by recursion: each dxgc adds a node and descends into its children, each
        /// dwgc adds a leaf, and both then continue to the next sibling. A node with any other
        /// name, such as a comment, ends the walk of its level, because siblings are followed only
        /// from these two branches. Each label is read from the item's own file, so every indexed
        /// gcid needs a matching file.
        /// </summary>
        private void RecurseIndexXml(XmlNode xn, EngineeringNode parent)
        {
            if (xn == null)
                return;
            if (xn.Name == "dxgc")
            {
                XmlNode gcidNode = xn.Attributes.GetNamedItem("gcid");
                string gcid = ((XmlAttribute)gcidNode).Value;
                string filename = DeCompressDirection + "\\" + gcid + ".dxgc";

                string gcmc = ExtractGcmc(filename);
                EngineeringNode en = new EngineeringNode(gcmc, gcid, EngineeringType.Dxgc);

                parent.Nodes.Add(en);

                if (xn.HasChildNodes)
                    RecurseIndexXml(xn.FirstChild, en);
                if (xn.NextSibling != null)
                    RecurseIndexXml(xn.NextSibling, parent);
            }
            else if (xn.Name == "dwgc")
            {
                string gcid = xn.InnerText;
                string filename = DeCompressDirection + "\\" + gcid + ".dwgc";

                string gcmc = ExtractGcmc(filename);
                EngineeringNode en = new EngineeringNode(gcmc, gcid, EngineeringType.Dwgc);

                parent.Nodes.Add(en);

                if (xn.NextSibling != null)
                    RecurseIndexXml(xn.NextSibling, parent);
            }
        }

        /// <summary>
        /// The two kinds store the new Guid differently: a dxgc keeps it as a gcid attribute, a
        /// dwgc as element text. GetGcid, RemoveIndexNode and the move methods depend on this
        /// split. Any other type returns null.
        /// </summary>
        private XmlNode NewIndexNode(XmlDocument index, EngineeringType type)
        {
            XmlNode newNode = null;
            string guid = System.Guid.NewGuid().ToString();

            if (type == EngineeringType.Dxgc)
            {
                newNode = index.CreateElement("dxgc");

                XmlAttribute att = index.CreateAttribute("gcid");
                att.Value = guid;

                newNode.Attributes.Append(att);
            }
            else if (type == EngineeringType.Dwgc)
            {
                newNode = index.CreateElement("dwgc");

                XmlText text = index.CreateTextNode(guid);
                newNode.AppendChild(text);
            }
            return newNode;
        }

        /// <summary>
        /// Loads, edits and saves index.xml in one call, so each successful add is on disk at once.
        /// With parentGcid "0", any type goes under the document element. Otherwise only a Dwgc is
        /// placed, and only under a dxgc with a matching gcid. A Dxgc under a non-root parent, or
        /// an unknown gcid, returns null and leaves the file untouched, so containers stay one
        /// level deep.
        /// </summary>
        private XmlNode AddIndexNode(string parentGcid, EngineeringType type)
        {
            XmlNode indexNode = null;
            string indexPath = DeCompressDirection + "\\index.xml";
            XmlDocument index = new XmlDocument();
            index.Load(indexPath);

            // 获取父节点。
            XmlNode parent = null;
            if (parentGcid == "0")
                parent = index.DocumentElement;
            else
            {
                // 父节点必须是DxgcNode。
                if (type == EngineeringType.Dwgc)
                {
                    string xpath = "//dxgc[@gcid='" + parentGcid + "']";
                    parent = index.SelectSingleNode(xpath);
                }
            }

            if (parent != null)
            {
                indexNode = NewIndexNode(index, type);
                parent.AppendChild(indexNode);
                index.Save(indexPath);
            }
            return indexNode;
        }

        /// <summary>
        /// Mirrors NewIndexNode: a dwgc keeps its id in text, and any other element is read from
        /// its gcid attribute, which throws if the attribute is absent.
        /// </summary>
        private string GetGcid(XmlNode xmlNode)
        {
            if (xmlNode.Name == "dwgc")
            {
                return xmlNode.InnerText;
            }
            else
            {
                return xmlNode.Attributes["gcid"].Value;
            }
        }

        /// <summary>
        /// Writes the new gcmc into the item's file only. The tree label keeps the old name until
        /// RenameNodeGcmc reads it back, so call the two methods in that order.
        /// </summary>
        public void RenameGcmc(EngineeringNode en, string newGcmc)
        {
            string file = String.Format("{0}\\{1}", DeCompressDirection, en.FileName);
            XElement xe = XElement.Load(file);
            XElement xinfo = xe.Element("Info");
            XElement gcmc = xinfo.Element("gcmc");
            gcmc.Value = newGcmc;
            xe.Save(file);
        }

        public void RenameNodeGcmc(EngineeringNode en)
        {
            string file = String.Format("{0}\\{1}", DeCompressDirection, en.FileName);
            en.Gcmc = ExtractGcmc(file);
        }

        /// <summary>
        /// Every item file and 0.root must have Info/gcmc; a missing element makes Element return
        /// null, and the Value access throws.
        /// </summary>
        public string ExtractGcmc(string xmlFile)
        {
            XElement xe = XElement.Load(xmlFile);
            XElement xinfo = xe.Element("Info");
            XElement gcmc = xinfo.Element("gcmc");
            return gcmc.Value;
        }

        /// <summary>
        /// Returns values in the order of fields, so ("bzje", "shje") gives { bzje, shje }. Each
        /// value goes through Convert.ToDecimal, so an empty or non-numeric field throws
        /// FormatException, and a missing element throws on null.
        /// </summary>
        public decimal[] GetDecimalInfos(EngineeringNode en, params string[] fields)
        {
            string file = String.Format("{0}\\{1}", DeCompressDirection , en.FileName);
            XElement xe = XElement.Load(file);
            XElement xinfo = xe.Element("Info");
            decimal[] ret = new decimal[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                XElement xget = xinfo.Element(fields[i]);
                ret[i] = Convert.ToDecimal(xget.Value);
            }
            return ret;
        }

        /// <summary>
        /// Builds one row per direct child of en, in tree order, with xhao counting from 1;
        /// grandchildren are not expanded.
        /// </summary>
        public DataTable GetGcmxTable(EngineeringNode en)
        {
            // 表头
            DataTable table = new DataTable();
            table.Columns.Add("xhao", typeof(int));
            table.Columns.Add("gcmc", typeof(string));
            table.Columns.Add("bzje", typeof(decimal));
            table.Columns.Add("shje", typeof(decimal));
            table.Columns.Add("hjje", typeof(decimal));

            int xhao = 0;
            foreach (EngineeringNode node in en.Nodes)
            {
                decimal[] amounts = GetDecimalInfos(node, new string[] { "bzje", "shje" });
                decimal bzje = amounts[0];
                decimal shje = amounts[1];
                // hjje is bzje minus shje only when shje is non-zero. For example, bzje 1000 and
                // shje 800 give 200, while bzje 1000 and shje 0 give 0, not 1000.
                decimal hjje = shje != 0 ? bzje - shje : 0;
                table.Rows.Add(++xhao, node.Gcmc, bzje, shje, hjje);
            }

            return table;
        }

        /// <summary>
        /// Returns the file path of every dwgc element in the index, at any depth, in document
        /// order.
        /// </summary>
        public List<string> DwgcFileList()
        {
            XmlDocument index = new XmlDocument();
            index.Load(Index);
            XmlElement root = index.DocumentElement;

            List<string> dwgclist = new List<string>();
            RecurseDwgcFileList(dwgclist, root.FirstChild);

            return dwgclist;
        }

        /// <summary>
        /// Unlike RecurseIndexXml, this walk descends into any element that has children, passes
        /// over other node names and continues along siblings from every node.
        /// </summary>
        private void RecurseDwgcFileList(List<string> dwgclist, XmlNode xn)
        {
            if (xn == null)
                return;

            if (xn.Name == "dwgc")
            {
                string dwgcFile = DeCompressDirection + "\\" + xn.InnerText + ".dwgc";
                dwgclist.Add(dwgcFile);
            }
            else if (xn.HasChildNodes)
            {
                RecurseDwgcFileList(dwgclist, xn.FirstChild);
            }

            if (xn.NextSibling != null)
            {
                RecurseDwgcFileList(dwgclist, xn.NextSibling);
            }
        }

        /// <summary>
        /// Maps characters that Windows forbids in file names to full-width look-alikes and drops
        /// double quotes. It also removes "#&amp;#", the separator RecurseRemoveFile places between
        /// the project name and the gcid.
        /// </summary>
        private string PretreatmentFileName(string name)
        {
            name = name.Replace("\\", "＼");
            name = name.Replace("/", "／");
            name = name.Replace(":", "：");
            name = name.Replace("*", "﹡");
            name = name.Replace("?", "？");
            name = name.Replace("<", "﹤");
            name = name.Replace(">", "﹥");
            name = name.Replace("|", "︱");
            name = name.Replace("\"", "");
            name = name.Replace("#&#", "");
            return name;
        }

        /// <summary>
        /// Recomputes totals for en and everything under it. For Be, RecurseBeGather first writes
        /// summed fields into each container file. Then en's own file gets display fields: a123
        /// joins a1, a2 and a3 with two decimals, bzje copies the zzj text, jjzb is zzj per jzmj
        /// with the zbdw unit, and zzjd spells zzj through Common.ConvertToCapitalRMB. For Le, only
        /// the recursive sums are written.
        /// </summary>
        public void GatherTree(EngineeringNode en, ApplicationType at)
        {
            if (at == ApplicationType.Be)
            {
                RecurseBeGather(en);
                string file = String.Format("{0}\\{1}", DeCompressDirection, en.FileName);
                XElement xe = XElement.Load(file);
                XElement xinfo = xe.Element("Info");
                XElement xget = xinfo.Element("a1");
                decimal a1 = Convert.ToDecimal(xget.Value);
                xget = xinfo.Element("a2");
                decimal a2 = Convert.ToDecimal(xget.Value);
                xget = xinfo.Element("a3");
                decimal a3 = Convert.ToDecimal(xget.Value);
                xget = xinfo.Element("a123");
                xget.Value = String.Format("{0:N2}元 / {1:N2}元 / {2:N2}元", a1, a2, a3);
                XElement xbzje = xinfo.Element("bzje");
                xget = xinfo.Element("zzj");
                xbzje.Value = xget.Value;
                decimal zzj = Convert.ToDecimal(xget.Value);
                xget = xinfo.Element("jzmj");
                decimal jzmj = Convert.ToDecimal(xget.Value);

                // jjzb is left unchanged when jzmj is zero, which avoids a division by zero. For
                // example, zzj 150000 and jzmj 100 give "1,500.00元/" followed by zbdw, under a
                // culture that groups with commas.
                if (jzmj != 0)
                {
                    xget = xinfo.Element("zbdw");
                    string zbdw = Convert.ToString(xget.Value);
                    xget = xinfo.Element("jjzb");
                    xget.Value = String.Format("{0:N2}元/{1}", zzj / jzmj, zbdw);
                }

                xget = xinfo.Element("zzjd");
                xget.Value = TelneLix.Common.ConvertToCapitalRMB(zzj);
                xe.Save(file);
            }
            else if (at == ApplicationType.Le)
            {
                RecurseLeGather(en);
            }
        }

        /// <summary>
        /// Holds one decimal per Le cost field, and the field names double as the Info element
        /// names that RecurseLeGather reads and writes. All members are handled by reflection, so a
        /// new public decimal field joins zeroing, copying, adding and file I/O with no other
        /// change. Every dwgc and container file then needs an element of that name.
        /// </summary>
        private class LeGatherInfo
        {
            public decimal zzj;     //[总造价]
            public decimal zgj;     //[直工费]
            public decimal aqwm;    //[安全文明费]
            public decimal gf;		//[规费]
            public LeGatherInfo()
            {
                foreach (FieldInfo field in typeof(LeGatherInfo).GetFields())
                {
                    field.SetValue(this, (decimal)0);
                }
            }

            /// <summary>
            /// Copies every public field of gi into the new instance.
            /// </summary>
            public LeGatherInfo(LeGatherInfo gi)
            {
                foreach (FieldInfo field in typeof(LeGatherInfo).GetFields())
                {
                    decimal value = Convert.ToDecimal(field.GetValue(gi));
                    field.SetValue(this, value);
                }
            }


            /// <summary>
            /// Adds field by field into a new instance and leaves both operands unchanged, which
            /// lets += in RecurseLeGather build a running total.
            /// </summary>
            public static LeGatherInfo operator +(LeGatherInfo lhs, LeGatherInfo rhs)
            {
                LeGatherInfo sum = new LeGatherInfo();
                foreach (FieldInfo field in typeof(LeGatherInfo).GetFields())
                {
                    decimal lhsValue = Convert.ToDecimal(field.GetValue(lhs));
                    decimal rhsValue = Convert.ToDecimal(field.GetValue(rhs));
                    field.SetValue(sum, lhsValue + rhsValue);
                }
                return sum;
            }
        }

        /// <summary>
        /// A dwgc leaf returns its own values from its file and writes nothing. Any other node sums
        /// what its children return, saves the sum into its own Info as F2 text and returns it, so
        /// one call on the root updates every container below it. A container with no children
        /// writes zeros.
        /// </summary>
        private LeGatherInfo RecurseLeGather(EngineeringNode en)
        {
            string file = String.Format("{0}\\{1}", DeCompressDirection, en.FileName);
            XElement xe = XElement.Load(file);
            XElement xinfo = xe.Element("Info");
            LeGatherInfo lgi = new LeGatherInfo();
            if (en.Type == EngineeringType.Dwgc)
            {
                foreach (FieldInfo field in typeof(LeGatherInfo).GetFields())
                {
                    XElement xget = xinfo.Element(field.Name);
                    decimal amount = Convert.ToDecimal(xget.Value);
                    field.SetValue(lgi, amount);
                }
            }
            else
            {
                foreach (EngineeringNode node in en.Nodes)
                {
                    lgi += RecurseLeGather(node);
                }
                foreach (FieldInfo field in typeof(LeGatherInfo).GetFields())
                {
                    decimal amount = Convert.ToDecimal(field.GetValue(lgi));
                    XElement xget = xinfo.Element(field.Name);
                    xget.Value = String.Format("{0:F2}", amount);
                }
                xe.Save(file);
            }
            return lgi;
        }

        /// <summary>
        /// Follows the same reflection scheme as LeGatherInfo for the Be fields, with a zeroing
        /// constructor and field-wise addition but no copy constructor.
        /// </summary>
        private class BeGatherInfo
        {
            public decimal zzj;	    //[总造价]
            public decimal a;	    //[安全文明费]
            public decimal a1;
            public decimal a2;
            public decimal a3;
            public decimal b;	    //[规费]
            public decimal c;	    //[企业管理费]
            public decimal cc;	    //[措施费]
            public decimal qtf;	    //[其它费]
            public decimal sbf;	    //[税	金]
            public BeGatherInfo()
            {
                foreach (FieldInfo field in typeof(BeGatherInfo).GetFields())
                {
                    field.SetValue(this, (decimal)0);
                }
            }
            public static BeGatherInfo operator +(BeGatherInfo lhs, BeGatherInfo rhs)
            {
                BeGatherInfo sum = new BeGatherInfo();
                foreach (FieldInfo field in typeof(BeGatherInfo).GetFields())
                {
                    decimal lhsValue = Convert.ToDecimal(field.GetValue(lhs));
                    decimal rhsValue = Convert.ToDecimal(field.GetValue(rhs));
                    field.SetValue(sum, lhsValue + rhsValue);
                }
                return sum;
            }
        }

        /// <summary>
        /// Works like RecurseLeGather over BeGatherInfo's fields: leaves are read, and containers
        /// get their children's sums as F2 text and are saved. GatherTree then reads a1, a2, a3 and
        /// zzj back from en's file, so for a container those values come from this pass.
        /// </summary>
        private BeGatherInfo RecurseBeGather(EngineeringNode en)
        {
            string file = String.Format("{0}\\{1}", DeCompressDirection, en.FileName);
            XElement xe = XElement.Load(file);
            XElement xinfo = xe.Element("Info");
            BeGatherInfo bgi = new BeGatherInfo();

            if (en.Type == EngineeringType.Dwgc)
            {
                foreach (FieldInfo field in typeof(BeGatherInfo).GetFields())
                {
                    XElement xget = xinfo.Element(field.Name);
                    decimal amount = Convert.ToDecimal(xget.Value);
                    field.SetValue(bgi, amount);
                }
            }
            else
            {
                foreach (EngineeringNode node in en.Nodes)
                {
                    bgi += RecurseBeGather(node);
                }

                foreach (FieldInfo field in typeof(BeGatherInfo).GetFields())
                {
                    decimal amount = Convert.ToDecimal(field.GetValue(bgi));
                    XElement xget = xinfo.Element(field.Name);
                    xget.Value = String.Format("{0:F2}", amount);
                }
                xe.Save(file);
            }
            return bgi;
        }


        /// <summary>
        /// Adds an index entry, then copies the matching template to &lt;gcid&gt;.dxgc or
        /// &lt;gcid&gt;.dwgc, taking the extension from the lower-cased enum name. When
        /// AddIndexNode refuses the placement, it returns "" and creates no file.
        /// </summary>
        public string NewEngineering(string parentGcid, EngineeringType type)
        {
            XmlNode newNode = AddIndexNode(parentGcid, type);
            string newFile = "";
            if (newNode != null)
            {
                newFile = String.Format("{0}\\{1}.{2}",
                    DeCompressDirection, GetGcid(newNode), type.ToString().ToLower());
                File.Copy(type == EngineeringType.Dwgc ? DwgcTemplate : DxgcTemplate, newFile);
            }
            return newFile;
        }

        ////
        //// 增加节点====
        public EngineeringNode AddEngineering(EngineeringNode parent, EngineeringType type,
            string[] fields, string[] dates)
        {
            // Adds a child of the given type and returns it, or returns null when the parent is a
            // Dwgc or the index refuses the placement.
            EngineeringNode newNode = null;

            if (parent.Type != EngineeringType.Dwgc)
            {
                string newFile = NewEngineering(parent.Gcid, type);
                if (newFile == "")
                    return newNode;
                FileInfo fi = new FileInfo(newFile);
                // The file name without its extension is the new gcid. The tree label starts as
                // the parent's Gcmc, and the file's own gcmc changes only if "gcmc" is among
                // fields.
                string fileName = fi.Name.Replace(fi.Extension, "");
                newNode = new EngineeringNode(parent.Gcmc, fileName, type);
                parent.Nodes.Add(newNode);

                //继承工程信息
                XmlDocument parentDoc = new XmlDocument();
                parentDoc.Load(DeCompressDirection + "\\" + parent.FileName);
                XmlDocument newDoc = new XmlDocument();
                newDoc.Load(newFile);
                // Copies each named Info field from the parent's file when both files have it; a
                // name missing from either file is skipped.
                foreach (string fieldName in fields)
                {
                    string xpath = "//TelneLix/Info/" + fieldName;
                    XmlNode newField = newDoc.SelectSingleNode(xpath);
                    if (newField != null)
                    {
                        XmlNode parentField = parentDoc.SelectSingleNode(xpath);
                        if (parentField != null)
                        {
                            newField.InnerText = parentField.InnerText;
                        }
                    }
                }

                //添加建立时间
                foreach (string fieldName in dates)
                {
                    // Unlike fields, each name in dates must exist in the template, or InnerText
                    // is set on a null node and throws.
                    string xpath = "//TelneLix/Info/" + fieldName;
                    XmlNode newField = newDoc.SelectSingleNode(xpath);
                    newField.InnerText = DateTime.Now.ToString("s");
                }
                newDoc.Save(newFile);
            }
            return newNode;
        }

        /// <summary>
        /// Files are moved or deleted while the tree still lists the children, the index entry is
        /// removed next, and the tree nodes go last. Old recycle files are purged first. For the
        /// root, the project node stays and only its children are removed.
        /// </summary>
        public void Remove(EngineeringNode en, string recycle)
        {
            DislodgeOverdueRecycling(recycle);

            RecurseRemoveFile(en, recycle);
            RemoveIndexNode(en);
            if (en.Type == EngineeringType.Root)
            {
                while (en.LastNode != null)
                    en.LastNode.Remove();
            }
            else
            {
                en.Remove();
            }
        }

        /// <summary>
        /// A dxgc entry is found by its gcid attribute and a dwgc entry by its text. Removing a
        /// dxgc also drops its dwgc children, and for the root, RemoveAll clears the document
        /// element. When nothing matches, the file is not saved.
        /// </summary>
        private void RemoveIndexNode(EngineeringNode en)
        {
            string indexPath = DeCompressDirection + "\\index.xml";
            XmlDocument index = new XmlDocument();
            index.Load(indexPath);

            // 获取父节点。
            string xpath = "root";
            if (en.Type != EngineeringType.Root)
            {
                xpath = (en.Type == EngineeringType.Dxgc ? "//dxgc[@gcid='" : "//dwgc[text()='")
                    + en.Gcid + "']";
            }
            XmlNode node = index.SelectSingleNode(xpath);

            if (node != null)
            {
                if (en.Type == EngineeringType.Root)
                {
                    // 删除所有节点
                    node.RemoveAll();
                }
                else
                {
                    node.ParentNode.RemoveChild(node);
                }
                index.Save(indexPath);
            }
        }

        /// <summary>
        /// Handles the children before the node itself. Dxgc files are deleted outright. Dwgc files
        /// move to the recycle folder as "&lt;project&gt;#&amp;#&lt;gcid&gt;" plus a suffix set by
        /// GtType, replacing any earlier file of that name. The root's 0.root file is kept.
        /// </summary>
        private void RecurseRemoveFile(EngineeringNode en, string recycle)
        {
            if (en.Nodes.Count > 0)
            {
                foreach (EngineeringNode child in en.Nodes)
                {
                    RecurseRemoveFile(child, recycle);
                }
            }

            if (en.Type != EngineeringType.Root)
            {
                string itemFile = DeCompressDirection + "\\" + en.FileName;
                if (en.Type == EngineeringType.Dxgc)
                {
                    File.Delete(itemFile);
                }
                else
                {
                    string recycleSuffix = (this.GtType == ApplicationType.Be) ? ".删除的预算" : ".删除的清单";
                    String projectName = PretreatmentFileName(ExtractGcmc(Root));
                    string recycleFile = string.Format("{0}\\{1}#&#{2}{3}", recycle, projectName, en.Gcid, recycleSuffix);
                    if (File.Exists(recycleFile))
                    {
                        File.Delete(recycleFile);
                    }
                    File.Move(itemFile, recycleFile);
                }
            }
        }

        /// <summary>
        /// Deletes the files in the paste folder (subfolders stay) or creates the folder. It then
        /// writes en and its subtree as numbered copies for RecursePaste to read back.
        /// </summary>
        public void Copy(EngineeringNode en, string pasteDirection)
        {
            DirectoryInfo dir = new DirectoryInfo(pasteDirection);

            if (dir.Exists)
            {
                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo fi in files)
                {
                    fi.Delete();
                }
            }
            else
            {
                dir.Create();
            }
            RecurseCopy(en, pasteDirection + "\\", 0);
        }

        // prefix 前缀，self 自身。
        private void RecurseCopy(EngineeringNode en, string prefix, int self)
        {
            // 工程所在文件的路径。
            string path = String.Format("{0}\\{1}.{2}", 
                this.DeCompressDirection, en.Gcid, en.Type);

            // File names encode position: each node's file is the prefix plus its index among its
            // siblings, and a dxgc's children extend that name with a dot. Copying a Dxgc with two
            // units gives 0.dxgc, 0.0.dwgc and 0.1.dwgc. Copying the root gives 0.dxgc, 1.dwgc and
            // so on, with no root file, since the root only passes its prefix on.
            if (en.Type == EngineeringType.Dwgc)
            {
                // 克隆后的文件名。
                string dest = String.Format("{0}{1}.dwgc", prefix, self);

                File.Copy(path, dest);
            }
            else
            {
                string childPrefix;

                if (en.Type == EngineeringType.Dxgc)
                {
                    // 第一个节点特殊处理。
                    string dest = String.Format("{0}{1}.dxgc", prefix, self);

                    File.Copy(path, dest);

                    childPrefix = String.Format("{0}{1}.", prefix, self);
                }
                else
                    childPrefix = prefix;

                int index = 0;
                foreach (EngineeringNode child in en.Nodes)
                {
                    RecurseCopy(child, childPrefix, index);
                    ++index;
                }
            }
        }

        // 由于粘贴一定是某一Dxgc节点，所以只需要处理Dxgc节点。
        // 即 文件名前缀的处理。
        public void Paste(EngineeringNode parent, string pasteDirectory)
        {
            // Only a non-Dwgc parent accepts a paste; for a Dwgc parent, nothing happens. The
            // empty prefix starts the search at 0.dxgc or 0.dwgc at the top of the folder.
            if (parent.Type != EngineeringType.Dwgc)
            {
                DirectoryInfo direction = new DirectoryInfo(pasteDirectory);

                    RecursePaste(parent, direction,"");
            }
        }

        /// <summary>
        /// Reads the numbered files 0, 1, 2 and so on for the prefix and stops at the first missing
        /// number, so the numbering must run without gaps, as RecurseCopy writes it. The pattern
        /// d?gc matches both .dxgc and .dwgc. Each copy gets a fresh gcid from AddIndexNode, and
        /// its label is read from the source file.
        /// </summary>
        private void RecursePaste(EngineeringNode parent, DirectoryInfo directory, string prefix)
        {
            int index = 0;
            FileInfo[] numberedFiles = directory.GetFiles(String.Format("{0}{1}.d?gc",prefix,index));

            while (numberedFiles.Length > 0)
            {

                EngineeringType type = numberedFiles[0].Extension == ".dwgc" ? EngineeringType.Dwgc : EngineeringType.Dxgc;
                // AddIndexNode refuses a container inside a container, so a dxgc pasted onto a
                // Dxgc parent is not added, and its numbered children go straight under that
                // parent. Pasting 0.dxgc, 0.0.dwgc and 0.1.dwgc onto a Dxgc gives two new units
                // there, while pasting onto the root recreates the container with both units
                // inside.
                if (parent.Type == EngineeringType.Dxgc && type == EngineeringType.Dxgc)
                {
                    string childPrefix = String.Format("{0}{1}.", prefix, index);
                    RecursePaste(parent, directory, childPrefix);
                }
                else
                {
                    // When AddIndexNode refuses, this file and its numbered children are skipped,
                    // and the loop goes on with the next number.
                    XmlNode newNode = AddIndexNode(parent.Gcid, type);
                    if (newNode != null)
                    {
                        string gcid = GetGcid(newNode);
                        string newFile = String.Format("{0}\\{1}.{2}",
                            this.DeCompressDirection, gcid, type.ToString().ToLower());

                        numberedFiles[0].CopyTo(newFile);

                        EngineeringNode node = new EngineeringNode(
                            ExtractGcmc(numberedFiles[0].FullName), gcid, type);

                        parent.Nodes.Add(node);

                        if (type == EngineeringType.Dxgc)
                        {
                            string childPrefix = String.Format("{0}{1}.", prefix, index);
                            RecursePaste(node, directory, childPrefix);
                        }
                    }
                }
                ++index;
                numberedFiles = directory.GetFiles(String.Format("{0}{1}.d?gc", prefix, index));
            }
        }

        /// <summary>
        /// Purges old entries, then lists the recycle files with this project type's suffix, newest
        /// creation time first. The part of each name before the first "#&amp;#", or before the
        /// first dot when there is none, is the stored project name, and the file's own gcmc is
        /// read as well.
        /// </summary>
        public List<RecyclingFileInfo> RecyclingFileInfos(string recycle)
        {
            List<RecyclingFileInfo> recyclingFiles = new List<RecyclingFileInfo>();

            DislodgeOverdueRecycling(recycle);

            //获取名称
            DataTable list = new DataTable();
            list.Columns.Add("file", typeof(string));
            list.Columns.Add("dwgc", typeof(string));
            list.Columns.Add("root", typeof(string));
            list.Columns.Add("date", typeof(DateTime));

            string recycleSuffix = (this.GtType == ApplicationType.Be) ? ".删除的预算" : ".删除的清单";

            string[] files = Directory.GetFiles(recycle + "\\", "*" + recycleSuffix);
            foreach (string recycledFile in files)
            {
                FileInfo fi = new FileInfo(recycledFile);
                int index = fi.Name.IndexOf("#&#");
                if (index < 0)
                {
                    index = fi.Name.IndexOf(".");
                }
                if (index >= 0)
                {
                    string dwgc = fi.Name.Substring(0, index);
                    string root = ExtractGcmc(recycledFile);
                    list.Rows.Add(recycledFile, root, dwgc, fi.CreationTime);
                }
            }
            // The DataView sorts by the date column in descending order, and that sort sets the
            // order of the returned list.
            DataView dv = new DataView(list, "", "date Desc", DataViewRowState.CurrentRows);
            foreach (DataRowView dr in dv)
            {
                recyclingFiles.Add(new RecyclingFileInfo { file = (string)dr["file"], dwgc = (string)dr["dwgc"], root = (string)dr["root"], date = (DateTime)dr["date"] });
            }
            return recyclingFiles;
        }

        public void Recovery(EngineeringNode parent, string recyclingFile)
        {
            // The restored item is always a Dwgc under the given parent and gets a new id; the
            // file is moved, so it leaves the recycle folder. A Dwgc parent takes no unit, and
            // the file then stays in the recycle folder.
            XmlNode newNode = AddIndexNode(parent.Gcid, EngineeringType.Dwgc);
            if (newNode == null)
                return;
            string gcid = GetGcid(newNode);
            string newFile = String.Format("{0}\\{1}.{2}",
                this.DeCompressDirection, gcid, EngineeringType.Dwgc.ToString().ToLower());

            // The moved file takes the name <new gcid>.dwgc in the working folder, so later
            // lookups by gcid find it.
            File.Move(recyclingFile,newFile);

            EngineeringNode node = new EngineeringNode(
                ExtractGcmc(newFile), gcid, EngineeringType.Dwgc);

            parent.Nodes.Add(node);
        }



        ////
        //// 排除旧的恢复文件
        private void DislodgeOverdueRecycling(string recycle)
        {
            // Sends recycle files of this project type that are older than the limit to the system
            // recycle bin; the recycle folder must exist, or GetFiles throws. TimeSpan.Days counts
            // whole days, so 30 days and 23 hours gives 30 and the file is kept. Files with the
            // other type's suffix are left alone.
            string recycleSuffix = (this.GtType == ApplicationType.Be) ? ".删除的预算" : ".删除的清单";
            string[] files = Directory.GetFiles(recycle + "\\", "*" + recycleSuffix);
            for (int i = 0; i < files.Length; ++i)
            {
                FileInfo fi = new FileInfo(files[i]);
                if ((DateTime.Now - fi.CreationTime).Days > 30)
                {
                    FileSystem.DeleteFile(files[i], UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                }
            }
        }

        ////
        //// 上移节点
        public EngineeringNode EngineeringUp(EngineeringNode en)
        {
            // Moves en one place up among its siblings, in both index.xml and the tree, and
            // returns the replacement node. It returns null for the root, an unknown id or a first
            // child. Since en is removed, the caller must continue with the returned node.
            EngineeringNode newEn = null;
            if (en.Type != EngineeringType.Root)
            {
                string indexPath = DeCompressDirection + "\\index.xml";
                XmlDocument index = new XmlDocument();
                index.Load(indexPath);

                string xpath = (en.Type == EngineeringType.Dxgc ? "//dxgc[@gcid='" : "//dwgc[text()='")
                    + en.Gcid + "']";

                XmlNode node = index.SelectSingleNode(xpath);
                if (node != null)
                {
                    if (node.PreviousSibling != null)
                    {
                        // A clone goes in before the previous sibling and the original is dropped:
                        // for A, B, C, moving C gives A, C', B, C and then A, C', B.
                        XmlNode clone = CloneXmlNode(index, node);
                        node.ParentNode.InsertBefore(clone, node.PreviousSibling);
                        node.ParentNode.RemoveChild(node);
                        index.Save(indexPath);

                        // The tree node is rebuilt with one level of copied children. That is
                        // enough because only dxgc entries have children, and those children are
                        // dwgc leaves. The expanded state is carried over.
                        newEn = new EngineeringNode(en.Gcmc, en.Gcid, en.Type);
                        if (en.Type == EngineeringType.Dxgc)
                        {
                            foreach (EngineeringNode child in en.Nodes)
                            {
                                EngineeringNode childCopy = new EngineeringNode(child.Gcmc, child.Gcid, child.Type);
                                newEn.Nodes.Add(childCopy);
                            }
                            if (en.IsExpanded)
                                newEn.Expand();
                            else
                                newEn.Collapse();
                        }
                        // Relies on the tree's previous node matching the index's previous
                        // sibling, since both follow the same order; inserting at its index places
                        // the new node just before it.
                        EngineeringNode pre = (EngineeringNode)en.PrevNode;
                        en.Parent.Nodes.Insert(pre.Index, newEn);
                        en.Remove();
                    }
                }
            }
            return newEn;
        }

        ////
        //// 下移节点
        public EngineeringNode EngineeringDn(EngineeringNode en)
        {
            // Mirrors EngineeringUp: the clone goes after the next sibling, so for A, B, C, moving
            // A gives A, B, A', C and then B, A', C. In the tree, the new node is inserted before
            // the node after next, or appended when the next node is last.
            EngineeringNode newEn = null;
            if (en.Type != EngineeringType.Root)
            {
                string indexPath = DeCompressDirection + "\\index.xml";
                XmlDocument index = new XmlDocument();
                index.Load(indexPath);

                string xpath = (en.Type == EngineeringType.Dxgc ? "//dxgc[@gcid='" : "//dwgc[text()='")
                    + en.Gcid + "']";

                XmlNode node = index.SelectSingleNode(xpath);
                if (node != null)
                {
                    if (node.NextSibling != null)
                    {
                        XmlNode clone = CloneXmlNode(index, node);
                        node.ParentNode.InsertAfter(clone, node.NextSibling);
                        node.ParentNode.RemoveChild(node);
                        index.Save(indexPath);

                        newEn = new EngineeringNode(en.Gcmc, en.Gcid, en.Type);
                        if (en.Type == EngineeringType.Dxgc)
                        {
                            foreach (EngineeringNode child in en.Nodes)
                            {
                                EngineeringNode childCopy = new EngineeringNode(child.Gcmc, child.Gcid, child.Type);
                                newEn.Nodes.Add(childCopy);
                            }
                            if (en.IsExpanded)
                                newEn.Expand();
                            else
                                newEn.Collapse();
                        }
                        EngineeringNode next = (EngineeringNode)en.NextNode;
                        if (next.NextNode != null)
                        {
                            en.Parent.Nodes.Insert(next.NextNode.Index, newEn);
                        }
                        else
                        {
                            en.Parent.Nodes.Add(newEn);
                        }
                        en.Remove();
                    }
                }
            }
            return newEn;
        }

        /// <summary>
        /// Builds a fresh copy inside the same document instead of moving the node. A dxgc keeps
        /// its gcid, and each child is re-created as a dwgc with the same text, matching an index
        /// where a dxgc holds only dwgc entries. Any other name returns null.
        /// </summary>
        private XmlNode CloneXmlNode(XmlDocument index, XmlNode xn)
        {
            XmlNode clone = null;
            if (xn.Name == "dxgc")
            {
                clone = index.CreateElement("dxgc");

                XmlAttribute att = index.CreateAttribute("gcid");
                att.Value = xn.Attributes["gcid"].Value;

                clone.Attributes.Append(att);

                foreach (XmlNode childXn in xn.ChildNodes)
                {
                    XmlNode dwgcNode = index.CreateElement("dwgc");
                    XmlText text = index.CreateTextNode(childXn.InnerText);
                    dwgcNode.AppendChild(text);
                    clone.AppendChild(dwgcNode);
                    
                }
                
            }
            else if (xn.Name == "dwgc")
            {
                clone = index.CreateElement("dwgc");
                XmlText text = index.CreateTextNode(xn.InnerText);
                clone.AppendChild(text);
            }

            return clone;
        }


    }
}
