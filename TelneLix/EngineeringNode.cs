/*
 * A tree-view node for one engineering item, whose shown text serves as Gcmc and whose id doubles
 * as the node key.
 */
using System;
using System.Windows.Forms;

namespace TelneLix
{
    public class EngineeringNode : TreeNode
    {
        public EngineeringNode(string gcmc, string gcid, EngineeringType type) : base(gcmc)
        {
            Gcid = gcid;
            Type = type;

            // Name is the TreeNode key, so the node can be found by id through its collection.
            Name = gcid;
        }

        public string Gcmc
        {
            get { return Text; }
            set { Text = value; }
        }

        public string Gcid { get; private set; }

        public EngineeringType Type { get; private set; }

        public string FileName
        {
            // For example, id "A1" with type Dxgc gives "A1.dxgc".
            get { return String.Format("{0}.{1}", Gcid, Type.ToString().ToLower()); }
        }
    }
}
