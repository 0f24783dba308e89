/*
 * Checks the ConfigTweLite page in list and TWE_EDIT modes against the shared server config, and
 * calls ConfigTwe's TSV reading and row moves directly. Edits saved here stay on the server for
 * later tests.
 */
using Bunit;
using MiotoBlazorClient.Pages;
using MiotoBlazorCommon.Struct;

namespace MiotoBlazorClient.Tests
{
    public class ConfigTweLiteTests : ServerContext
    {
        IRenderedComponent<ConfigTweLite> RenderEdit(string id)
        {
            var cut = Render<ConfigTweLite>(p => p.Add(c => c.mode, "TWE_EDIT").Add(c => c.id, id));
            // #tsvLines only exists in the edit form, so waiting for it means the config has
            // loaded and the id was found.
            cut.WaitForElement("#tsvLines");
            return cut;
        }

        [Fact]
        public void ListShowsNewestSignalFirst()
        {
            var cut = Render<ConfigTweLite>();
            cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll("tbody tr").Count));
            var macs = cut.FindAll("tbody tr td:first-child").Select(td => td.TextContent.Trim());
            // Rows are ordered by Ticks, the time of the last signal, newest first.
            Assert.Equal(new[] { "81000002", "81000001", "81000003" }, macs);
        }

        [Fact]
        public async Task EditIsSavedToTheServer()
        {
            var cut = RenderEdit("2164260867");
            cut.Find("#name").Change("溶接機B");
            // #check is bound to isNegativeLogic, as the assertion below shows.
            cut.Find("#check").Change(true);
            await Press(cut, "保存");

            Assert.EndsWith("config/twe/", Nav.Uri);
            var twe = (await ServerConfig()).listTwe.Single(t => t.mac == 2164260867);
            Assert.Equal("溶接機B", twe.name);
            Assert.True(twe.isNegativeLogic);
        }

        [Fact]
        public void CancelLeavesTheConfig()
        {
            var cut = RenderEdit("2164260865");
            cut.Find("#name").Change("変更しない");
            // Clearing mode and id leaves the edit without saving; the list still shows the stored
            // name, so the typed one never reached the kept config.
            cut.Render(p => p.Add(c => c.mode, null).Add(c => c.id, null));

            Assert.Contains("プレス1号機", cut.Markup);
            Assert.DoesNotContain("変更しない", cut.Markup);
        }

        [Fact]
        public async Task PastedConditionsAreEditedAndSaved()
        {
            var cut = RenderEdit("2164260866");
            // P-2 has no 取数, so it becomes 1; after up on P-3 and deleting P-1 the order is P-3,
            // P-2.
            cut.Find("#tsvLines").Change("P-1\t1.5\t2\r\nP-2\t20\r\nP-3\t3\t1\r\n");
            await Press(cut, "テキストボックスの反映");
            Assert.Equal(3, cut.FindAll("h5 + table tbody tr").Count);
            await Press(cut, "up", "P-3");
            await Press(cut, "削除", "P-1");
            // The textarea is rebuilt from the list with LF line breaks and the filled-in 取数.
            Assert.Equal("P-3\t3\t1\nP-2\t20\t1", cut.Find("#tsvLines").GetAttribute("value"));
            await Press(cut, "保存");

            var list = (await ServerConfig()).listTwe.Single(t => t.mac == 2164260866).listConditions;
            Assert.Equal(new[] { "P-3", "P-2" }, list.Select(c => c.itemNumber));
            Assert.Equal(1, list[1].itemsPerOperation);
        }

        [Theory]
        [InlineData("999")]
        [InlineData("abc")]
        public void UnknownOrNonNumericIdShowsTheList(string id)
        {
            var cut = Render<ConfigTweLite>(p => p.Add(c => c.mode, "TWE_EDIT").Add(c => c.id, id));
            // No #tsvLines once the list rows are shown means the edit form never opened.
            cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll("tbody tr").Count));
            Assert.Empty(cut.FindAll("#tsvLines"));
        }

        [Fact]
        public void TsvReadingSkipsHeaderAndBlankLines()
        {
            var twe = new ConfigTwe();
            // The header row is skipped because 標準CT does not parse, the blank line splits into a
            // single column, and B gets 取数 1.
            twe.setConditionsTsv("品番\t標準CT\t取数\r\nA\t12.5\t3\r\n\r\nB\t7\r\n");
            Assert.Equal("A\t12.5\t3\nB\t7\t1", twe.getConditionsTsv());
        }

        [Fact]
        public void MovingStopsAtTopAndBottom()
        {
            var twe = new ConfigTwe();
            twe.setConditionsTsv("A\t1\nB\t2");
            twe.moveConditions(twe.listConditions[0], true);
            // Moving the first item up or the last one down does nothing; moving the first down
            // swaps the two.
            twe.moveConditions(twe.listConditions[1], false);
            Assert.Equal("A\t1\t1\nB\t2\t1", twe.getConditionsTsv());
            twe.moveConditions(twe.listConditions[0], false);
            Assert.Equal("B\t2\t1\nA\t1\t1", twe.getConditionsTsv());
        }
    }
}
