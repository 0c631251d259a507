/*
 * Tests saving, browsing and sharing of scenes. Save opens the editor, paints the floor, saves the
 * scene under a given name and returns the one folder under MyScene, so it expects no other saved
 * scene. The first test checks the saved files, the list filter, loading and deletes across a
 * restart. The second shares a saved scene, then reads the shared page through the test server
 * used as a proxy, and reads the share history on screen.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

public class SceneTests
{
    static string Save(AppRun run, string name)
    {
        EditorTests.OpenEditor(run);
        run.Do("click BtnUse", "tapobj Floor", "click BtnSaveScene");
        // The name field comes prefilled, and the typed name replaces that default.
        Assert.Contains("[Input] NameField: 现代客厅", run.Screen);
        run.Do("type NameField " + name, "click BtnSave");
        Assert.Contains("Text: 场景已经保存到“我的场景”", run.Screen);
        run.Do("click BtnClose", "click BtnExitEdit", "click SliceToggle(Clone)#2");
        Assert.Contains("Text: " + name, run.Screen);
        // Single() throws if more than one scene folder exists, so Save can only run once per
        // AppRun.
        return Directory.GetDirectories(Path.Combine(run.PersistentPath, "MyScene")).Single();
    }

    // Saving: six faces and the thumbnail in the scene's folder; My Scenes filtered, viewed, deleted through the menu
    // opened last, then the last one deleted.
    [Fact]
    public void SavesFiltersViewsAndDeletesAScene()
    {
        using (var run = new AppRun())
        {
            string dir = Save(run, "我的客厅");
            // Six face images and the thumbnail, compared after sorting by name.
            Assert.Equal(new[] { "back", "bottom", "front", "left", "right", "thumb", "top" },
                Directory.GetFiles(dir, "*.jpg").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n));
            run.Do("select MyDropdown(Clone)#1 2");
            Assert.Contains("Text: 还没有保存的场景", run.Screen);
            Assert.DoesNotContain("我的客厅", run.Screen);
            Assert.Contains("Text: 我的客厅", run.Do("select MyDropdown(Clone)#1 1"));
            run.Do("click BtnLoad");
            foreach (string face in new[] { "Left", "Front", "Right", "Back", "Top", "Bottom" })
                Assert.Contains(face + " texture 2048x2048", run.Screen);
            run.Do("click BtnBack");
            Assert.DoesNotContain("Front texture", run.Screen);
            Assert.Contains("Text: 我的客厅", run.Screen);
            // Saves a second scene, then opens the second menu and then the first, so the delete
            // removes the first scene together with its folder.
            run.Do("click SliceToggle(Clone)#1", "click BtnLoad", "click BtnSaveScene", "type NameField 第二间", "click BtnSave",
                "click BtnClose", "click BtnExitEdit", "click SliceToggle(Clone)#2", "click BtnMenu#2", "click BtnMenu#1", "click BtnDelete");
            Assert.DoesNotContain("我的客厅", run.Screen);
            Assert.Contains("Text: 第二间", run.Screen);
            Assert.False(Directory.Exists(dir));
            run.Do("click BtnMenu", "click BtnDelete");
            Assert.Contains("Text: 还没有保存的场景", run.Screen);
            run.Quit();
            run.Start();
            Assert.Contains("Text: 还没有保存的场景", run.Do("click SliceToggle(Clone)#2"));
        }
    }

    // Sharing: a saved scene shared with a saved sign and a customer; the link's page and the share history.
    [Fact]
    public async Task SharesASceneAndListsItsHistory()
    {
        using (var run = new AppRun())
        {
            Save(run, "我的客厅");
            run.Do("click BtnCustomers", "click BtnAdd", "type NameField 王先生", "type TelField 13900000000", "click BtnSave",
                "click BtnSetting", "click BtnDisplaySalerSigns", "type NameField 示例建材", "type ContactField 400-000",
                "type CommentField 欢迎光临", "click BtnSave", "click BtnClose",
                "click BtnScenes", "click SliceToggle(Clone)#2", "click BtnMenu", "click BtnShare", "click BtnWechatMoment");
            Assert.Contains("[Input] NameField: (公司名称)", run.Screen);
            // The sign fields stay at their placeholders until the saved sign is picked. The typed
            // comment then overrides the sign's saved one.
            run.Do("select SignDropdown 1");
            Assert.Contains("[Input] ContactField: 400-000", run.Screen);
            Assert.Contains("[Input] CommentField: 欢迎光临", run.Screen);
            run.Do("type CommentField 客厅方案", "click BtnCustomer", "click 王先生");
            Assert.Contains("Text: 王先生", run.Screen);
            run.Do("click BtnConfirm");
            Assert.Contains("WeChat share (moment): url=http://app.example/web/kr.php?id=1 title=我的客厅 ", run.Screen);
            // Waits for both the scene upload and the history post, so the page fetched below
            // already carries the shared data.
            run.WaitServer("POST app.example/web/upload_scene.php 200");
            run.WaitServer("POST api.example/server/api/share_his.php 200");
            // Routes the request through the test server as a proxy, so the share link is answered
            // from the test content.
            using (var http = new HttpClient(new HttpClientHandler { Proxy = new WebProxy("http://127.0.0.1:" + run.Port) }))
            {
                string page = await http.GetStringAsync("http://app.example/web/kr.php?id=1");
                // The page shows the comment typed in the dialog, not the one saved with the sign.
                Assert.Contains("<h1>我的客厅</h1>\n<p>示例建材</p>\n<p>400-000</p>\n<p>客厅方案</p>", page);
            }
            run.Do("click BtnMenu", "click BtnShareHistory");
            Assert.Matches(@"Text: 我的客厅  客户:王先生  签名:示例建材  朋友圈  \d{4}-\d\d-\d\d \d\d:\d\d", run.Screen);
        }
    }
}
