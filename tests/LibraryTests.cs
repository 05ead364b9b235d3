using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TelneLix;
using Xunit;

namespace Tests
{
    public class LibraryTests
    {
        static string Dir(string name)
        {
            // The "N" format gives 32 hex digits without hyphens, so each call yields a fresh
            // folder and test runs never share files.
            return Path.Combine(Path.GetTempPath(), name + Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void ProjectWithNodesSavesIntoOneFileAndOpensAgain()
        {
            string sys = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SysData");
            string dxgc = Path.Combine(sys, "BeTemplate.dxgc"), dwgc = Path.Combine(sys, "BeTemplate.dwgc");
            var manager = new EngineeringManage(Dir("new"), dxgc, dwgc, ApplicationType.Be);
            EngineeringNode root = manager.CreateEngineeringTree();
            manager.RenameGcmc(root, "教学楼");
            // The root is read again after the rename. The single project added below is expected
            // to carry the new name too.
            root = manager.CreateEngineeringTree();
            EngineeringNode single = manager.AddEngineering(root, EngineeringType.Dxgc, new[] { "gcmc" }, new[] { "gxrq" });
            EngineeringNode unit = manager.AddEngineering(single, EngineeringType.Dwgc, new[] { "gcmc" }, new[] { "gxrq" });
            manager.RenameGcmc(unit, "土建");
            // Nesting stops at a Dwgc, and a Dxgc may not sit under another Dxgc. Both refusals
            // return null.
            Assert.Null(manager.AddEngineering(unit, EngineeringType.Dwgc, new string[0], new string[0]));
            Assert.Null(manager.AddEngineering(single, EngineeringType.Dxgc, new string[0], new string[0]));

            string file = Dir("project") + ".gtbx";
            manager.Engineering = file;
            manager.SaveEngineering();

            // A separate extraction folder means the final check reads only what opening the saved
            // file produced.
            var opened = new EngineeringManage(file, Dir("open"), dxgc, dwgc, ApplicationType.Be);
            EngineeringNode tree = opened.CreateEngineeringTree();
            Assert.Equal("教学楼", tree.Gcmc);
            var s = Assert.IsType<EngineeringNode>(Assert.Single(tree.Nodes.Cast<EngineeringNode>()));
            Assert.Equal(single.Gcid, s.Gcid);
            Assert.Equal(EngineeringType.Dxgc, s.Type);
            Assert.Equal("教学楼", s.Gcmc);
            var u = Assert.Single(s.Nodes.Cast<EngineeringNode>());
            Assert.Equal(EngineeringType.Dwgc, u.Type);
            Assert.Equal("土建", u.Gcmc);
            XElement info = XElement.Load(Path.Combine(opened.DeCompressDirection, u.FileName)).Element("Info");
            Assert.Equal("true", info.Element("dwgc").Value);
            Assert.NotEqual("2026-01-01T00:00:00", info.Element("gxrq").Value);
        }

        [Fact]
        public void ConvertToCapitalRMB()
        {
            Assert.Equal("壹仟贰佰叁拾肆元伍角陆分", Common.ConvertToCapitalRMB(1234.56m));
            // The skipped hundreds and tens become a single 零, and a zero fen is dropped.
            Assert.Equal("壹仟零伍元叁角", Common.ConvertToCapitalRMB(1005.30m));
            Assert.Equal("壹拾万元", Common.ConvertToCapitalRMB(100000m));
            Assert.Equal("壹亿元", Common.ConvertToCapitalRMB(100000000m));
        }
    }
}
