/*
 * Drives the ConfigPanelList page through bUnit with mode and id route values, clicking buttons by
 * their text and checking both the markup and the config the server then holds. All tests share
 * one server and the kept config, so panels saved by one test stay for the others.
 */
using Bunit;
using MiotoBlazorClient.Pages;
using MiotoBlazorCommon.Struct;

namespace MiotoBlazorClient.Tests
{
    public class ConfigPanelListTests : ServerContext
    {
        const long Press1 = 2164260865, Press2 = 2164260866, Welder = 2164260867;

        IRenderedComponent<ConfigPanelList> RenderPage(string mode = null, string id = null)
        {
            var cut = Render<ConfigPanelList>(p => p.Add(c => c.mode, mode).Add(c => c.id, id));
            // The page loads its config asynchronously and shows this waiting text until then, so
            // looking for the form earlier would fail.
            cut.WaitForAssertion(() => Assert.DoesNotContain("設定情報を取得しています", cut.Markup));
            return cut;
        }

        static async Task<ConfigCtPanel> ServerPanel(string name)
        {
            // SingleOrDefault gives null when no panel has the name, which the delete test relies
            // on, and throws if two panels share it.
            return (await ServerConfig()).listCtPanel2Index.Select(p => p.panel).SingleOrDefault(p => p.name == name);
        }

        [Fact]
        public async Task NewPanelWithTwoDevicesIsSaved()
        {
            var cut = RenderPage();
            await Press(cut, "新規作成");
            cut.Find("#name").Change("新パネル");
            await Press(cut, "選択", "溶接機");
            await Press(cut, "選択", "プレス2号機");
            await Press(cut, "保存");

            Assert.Contains("新パネル", cut.Markup);
            // Devices are stored in the order they were selected: the welder first.
            Assert.Equal(new[] { Welder, Press2 }, (await ServerPanel("新パネル")).listMac2Index.Select(m => m.mac));
        }

        [Fact]
        public async Task ExistingPanelIsEdited()
        {
            var cut = RenderPage("PANEL_EDIT", "639291168000000000");
            cut.Find("#name").Change("第1工場B");
            await Press(cut, "保存");

            // The edited panel keeps its dtFirstTicks id instead of being saved as a new one.
            Assert.Equal(639291168000000000, (await ServerPanel("第1工場B")).dtFirstTicks);
        }

        [Fact]
        public async Task PanelIsDeletedAfterConfirmation()
        {
            (await KeptConfig()).listCtPanel2Index.Add(new CtPanel2Index() { index = 99, panel = new ConfigCtPanel() { name = "消すパネル", dtFirstTicks = 42 } });
            // The panel is added to the kept config in place and sent with update, so the page and
            // the server both know id 42 before the route names it.
            await ConfigSingleton.getInstance().update(Nav);
            var cut = RenderPage("PANEL_DELETE", "42");
            Assert.Contains("消すパネル を削除しますか", cut.Find("h3").TextContent);
            await Press(cut, "削除");

            Assert.Null(await ServerPanel("消すパネル"));
            Assert.EndsWith("config/panellist/", Nav.Uri);
        }

        [Fact]
        public async Task MovesAndReleaseRenumberTheDevices()
        {
            // With id 0 the edit form opens for a panel not yet saved.
            var cut = RenderPage("PANEL_EDIT", "0");
            cut.Find("#name").Change("並べ替え");
            await Press(cut, "選択", "プレス1号機");
            await Press(cut, "選択", "プレス2号機");
            await Press(cut, "選択", "溶接機");
            await Press(cut, "up", "溶接機");      // 1, W, 2
            await Press(cut, "up", "プレス1号機"); // already first
            await Press(cut, "down", "プレス2号機"); // already last
            await Press(cut, "down", "プレス1号機"); // W, 1, 2
            await Press(cut, "解除", "プレス2号機");
            await Press(cut, "保存");

            var list = (await ServerPanel("並べ替え")).listMac2Index;
            Assert.Equal(new[] { Welder, Press1 }, list.Select(m => m.mac));
            // Indices come from the final order in steps of 10, so the welder, selected last, gets
            // 0.
            Assert.Equal(new[] { 0, 10 }, list.Select(m => m.index));
        }

        [Fact]
        public async Task CancelAfterNewShowsTheList()
        {
            // Counting first shows that cancelling a new panel saves nothing.
            var before = (await ServerConfig()).listCtPanel2Index.Count;
            var cut = RenderPage();
            await Press(cut, "新規作成");
            await Press(cut, "キャンセル");

            Assert.Empty(cut.FindAll("#name"));
            Assert.Contains("新規作成", cut.Markup);
            Assert.Equal(before, (await ServerConfig()).listCtPanel2Index.Count);
        }

        /// <summary>
        /// A delete route with id 0, an unknown id and a non-numeric id all fall back to the list
        /// with no form or confirmation heading.
        /// </summary>
        [Theory]
        [InlineData("PANEL_DELETE", "0")]
        [InlineData("PANEL_EDIT", "123")]
        [InlineData("PANEL_EDIT", "abc")]
        public void BadRoutesShowTheList(string mode, string id)
        {
            var cut = RenderPage(mode, id);
            Assert.Contains("新規作成", cut.Markup);
            Assert.Empty(cut.FindAll("#name, h3"));
        }
    }
}
