using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TelneLix;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The shipped quota, bill, price and cost databases (built from data/*.sql into the output
    /// folder) read through the library's own classes on the Jet replacement.
    /// </summary>
    public class DatabaseTests
    {
        static string Data(params string[] names)
        {
            // The output folder joined with the names, e.g. Data("ListBase", "LN2017.qdk") gives
            // <output>/ListBase/LN2017.qdk.
            return Path.Combine(new[] { AppDomain.CurrentDomain.BaseDirectory }.Concat(names).ToArray());
        }

        static Quota OpenDe24()
        {
            // QuotaLib is static; each construction replaces the legal list, so every test sets
            // its own.
            new QuotaLib(Data("Quota"), new List<string> { "De16", "De24" });
            return QuotaLib.CreateQuota("De24");
        }

        [Fact]
        public void QuotaLibKeepsOnlyTheLegalBooks()
        {
            // "Xs10" is legal but has no book and is dropped. "De24" is shipped but not legal, so
            // CreateQuota gives null.
            new QuotaLib(Data("Quota"), new List<string> { "De16", "Xs10" });
            Assert.Equal(new[] { "De16" }, QuotaLib.DedhArray());
            QuotaInfo info = QuotaLib.QuotaInfoDictionary["De16"];
            Assert.Equal(2016, info.Year);
            Assert.Equal("2016建筑工程消耗量定额", info.Demc);
            Assert.Null(QuotaLib.CreateQuota("De24"));
        }

        [Fact]
        public void QuotaReadsAChaptersItems()
        {
            using (Quota quota = OpenDe24())
            {
                QuotaCatalogueNode root = quota.QuotaCatalogue(false);
                // Chapters sit two levels below the catalogue root.
                QuotaCatalogueNode chapter = (QuotaCatalogueNode)root.Nodes[0].Nodes[0];
                Assert.Equal("一、人工土方", chapter.Text);
                List<BasicQuotaItem> items = quota.BasicQuotaItemList(chapter);
                Assert.Equal(new[] { "1-1", "1-2" }, items.Select(i => i.Debh));
                Assert.Equal(3300m, items[0].Derg);
                // gznr is both a column of deb (an id) and the alias of the joined text.
                Assert.Equal("挖土、装土、修整底边", items[0].Gznr);
                Assert.StartsWith("本章包括", quota.ExtractExplain(1, Data("Temp")));
            }
        }

        [Fact]
        public void QuotaItemHasItsLabourMaterialAndMachineRows()
        {
            using (Quota quota = OpenDe24())
            {
                QuotaItem item = quota.FindQuotaItem("4-1", false, true);
                Assert.Equal("砖基础 M5水泥砂浆", item.Xmmc);
                // Rows keep their stored order, and the same kind can repeat (3 appears twice).
                Assert.Equal(new byte[] { 1, 3, 4, 3, 2 }, item.Hlxs.Select(h => h.Clbz));
                Hlx mortar = item.Hlxs.Single(h => h.Clbh == "4001");
                Assert.Equal(2.36m, mortar.Clyl);
                Assert.Equal(new[] { "1001", "1002", "1004" }, mortar.Fjxs.Select(f => f.Clbh));
                // An unknown number gives null, not an exception.
                Assert.Null(quota.FindQuotaItem("9-9", false, true));
            }
        }

        [Fact]
        public void QuotaFindsItemsByANameFragment()
        {
            using (Quota quota = OpenDe24())
            {
                // Spaces around the word are ignored. The search spans past one chapter: 1-3
                // matches too.
                Assert.Equal(new[] { "1-1", "1-2", "1-3" }, quota.FindQuotaByWord(" 挖土 ").Select(i => i.Debh));
                // No match gives an empty list, not null.
                Assert.Empty(quota.FindQuotaByWord("混凝土"));
            }
        }

        [Fact]
        public void ListBaseReadsTheCatalogueAndAListItemWithItsFeatures()
        {
            using (ListBase listBase = new ListBase(Data("ListBase", "LN2017.qdk")))
            {
                ListCatalogueNode root = listBase.ListCatalogue(0);
                Assert.Equal(new[] { "A.1 土石方工程", "A.4 砌筑工程", "A.17 措施项目" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
                TreeNode section = root.Nodes[0].Nodes[0];
                // Item nodes read "［code］name".
                Assert.Equal(new[] { "［010101001］平整场地", "［010101002］挖一般土方" }, section.Nodes.Cast<TreeNode>().Select(n => n.Text));

                ListItem item = listBase.ListItem(0, "010101002");
                Assert.Equal(2, item.Qdid);
                Assert.Equal("挖一般土方", item.Qdmc);
                Assert.Equal("m3", item.Qddw);
                Assert.Equal(new[] { "土壤类别", "挖土深度", "弃土运距" }, item.XmtzArray);
            }
        }

        [Fact]
        public void PriceLibFindsTheQuartersAndAShippedPrice()
        {
            new PriceLib(Data("Price"));
            // Quarters come back in ascending order.
            Assert.Equal(new[] { "2024-12", "2025-03" }, PriceLib.QuarterArray());
            System.Data.DataTable table = PriceLib.SeekPrice(new PriceLib.QueryArgs("2025-03", "", "水泥 32.5"));
            Assert.Equal(420m, (decimal)Assert.Single(table.Rows.Cast<System.Data.DataRow>())["scjg"]);
            Assert.True(PriceLib.IsNoTax("2025-03"));
            Assert.False(PriceLib.IsNoTax("2024-12"));
        }

        [Fact]
        public void HistoryPriceKeepsAPrice()
        {
            // A new folder, so no earlier history can affect the reads.
            string dir = Path.Combine(Path.GetTempPath(), "history" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            new HistoryPrice(dir);
            HistoryPrice.SavePrice("1001", 0.4m);
            HistoryPrice.SavePrice("1001", 0.455m);
            // A later save replaces the earlier one, rounded to two places: 0.455 reads back as
            // 0.46.
            Assert.Equal(0.46m, HistoryPrice.ReadPrice("1001", 0m));
            // An unknown code gives back the default passed in.
            Assert.Equal(7m, HistoryPrice.ReadPrice("1002", 7m));
        }

        [Fact]
        public void CostModuleListsTheTemplatesAndARulesItems()
        {
            new CostModule(Data("CostModule"));
            CostModule.CatalogueNode root = CostModule.CatalogueTree();
            new TreeView().Nodes.Add(root);
            // Templates keep the shipped order, 2024 before 2016, not sorted.
            Assert.Equal(new[] { "建筑工程2024", "建筑工程2016" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));

            CostModule.CatalogueNode first = (CostModule.CatalogueNode)root.Nodes[0].Nodes[0].Nodes[0];
            CostModule.CostRule rule = Assert.Single(CostModule.GetCostRuleList(first));
            Assert.Equal("建筑工程2024", rule.CostModuleFile);
            // The path joins the catalogue levels with '/'.
            Assert.Equal("建筑工程2024/一般计税法/一类工程", rule.CataloguePath);
            Assert.Equal(new[] { "直接费", "管理费", "利润", "税金", "工程造价" }, rule.CostItems.Select(i => i.Name));
            Assert.Equal(28m, rule.CostItems[1].Rate);
            Assert.Equal("其中：人工费", Assert.Single(rule.CostItems[0].Children).Name);
        }
    }
}
