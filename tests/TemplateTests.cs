/*
 * Tests scene templates. A guest sees the online list, filters it with its dropdowns and downloads
 * into the local list, and a failed update is tried. A signed-up user then uses the local list's
 * filters and deletes. For the update case the test raises the version in the served JSON and
 * removes the model file, so the app offers an update that cannot succeed.
 */
using System.IO;
using Xunit;

public class TemplateTests
{
    // Online templates: only Android ones, guest rule, filtered by class, then downloaded into the local list; a failed
    // update keeps the stored model.
    [Fact]
    public void FiltersAndDownloadsOnlineTemplates()
    {
        using (var run = new AppRun(false))
        {
            string web = run.CopyContent();
            run.StartServer(web);
            ProductTests.Guest(run, "click SliceToggle(Clone)#3");
            Assert.Matches(@"Text: 现代客厅\n\s*\[Button\] BtnDownload", run.Screen);
            Assert.Matches(@"Text: 古典卧室\\n\(正式用户可下载\)\n\s*\[Button-\] BtnDownload", run.Screen);
            Assert.DoesNotContain("Text: 仅限iOS", run.Screen);
            run.Do("select MyDropdown(Clone)#1 2");
            Assert.DoesNotContain("Text: 现代客厅", run.Screen);
            Assert.Contains("Text: 古典卧室", run.Screen);
            // With the first dropdown reset to 0 and option 1 picked in the second, only the first
            // template remains.
            run.Do("select MyDropdown(Clone)#1 0", "select MyDropdown(Clone)#2 1");
            Assert.Contains("[Dropdown] MyDropdown(Clone): 客厅", run.Screen);
            Assert.DoesNotContain("Text: 古典卧室", run.Screen);
            run.Do("click BtnDownload", "wait 1");
            Assert.Matches(@"Text: 现代客厅\(已下载\)\n\s*\[Button-\] BtnDownload", run.Screen);
            Assert.True(File.Exists(Path.Combine(run.PersistentPath, "res/scene/1/model.android")));
            run.Do("click SliceToggle(Clone)#1");
            Assert.Matches(@"\[Button\] BtnLoad\n\s*\[Image\] Thumb 8x6\n\s*Text: 现代客厅", run.Screen);
            run.Quit();
            string json = Path.Combine(web, "config/scene_templates.json"), model = Path.Combine(web, "res/scene/1/model.android");
            string[] lines = File.ReadAllLines(json);
            // Only the second line is edited, so this relies on the first template's version
            // sitting on that line of the JSON.
            lines[1] = lines[1].Replace("\"version\":\"1\"", "\"version\":\"2\"");
            File.WriteAllLines(json, lines);
            byte[] stored = File.ReadAllBytes(model);
            // With the model gone from the server the update download fails, and the stored model
            // must stay byte for byte as it was.
            File.Delete(model);
            ProductTests.Guest(run, "click SliceToggle(Clone)#3");
            Assert.Contains("Text: 现代客厅(可更新)", run.Screen);
            Assert.Contains("下载失败", run.Do("click BtnDownload#1", "wait 1"));
            Assert.Equal(stored, File.ReadAllBytes(Path.Combine(run.PersistentPath, "res/scene/1/model.android")));
        }
    }

    // Local templates: filtered by every class at once, deleted from a filtered list and from the menu opened last,
    // and offered for download again.
    [Fact]
    public void FiltersAndDeletesLocalTemplates()
    {
        using (var run = new AppRun())
        {
            AccountTests.SignUpAndLogIn(run);
            run.Do("click BtnScenes", "click SliceToggle(Clone)#3", "click BtnDownload#1", "wait 1", "click BtnDownload#2", "wait 1",
                "click SliceToggle(Clone)#1", "select MyDropdown(Clone)#1 2");
            Assert.DoesNotContain("Text: 现代客厅", run.Screen);
            run.Do("click BtnMenu", "click BtnDelete");
            Assert.DoesNotContain("Text: 古典卧室", run.Screen);
            // The empty text appears even though the first template is still stored, hidden only
            // by the filter.
            Assert.Contains("Text: 还没有下载模版", run.Screen);
            run.Do("select MyDropdown(Clone)#1 1");
            Assert.Contains("Text: 现代客厅", run.Screen);
            Assert.DoesNotContain("还没有下载模版", run.Screen);
            // The third dropdown filters together with the first, hiding the template that option
            // 1 showed.
            run.Do("select MyDropdown(Clone)#3 2");
            Assert.DoesNotContain("Text: 现代客厅", run.Screen);
            run.Do("click SliceToggle(Clone)#3");
            Assert.Matches(@"Text: 古典卧室\n\s*\[Button\] BtnDownload", run.Screen);
            // Downloads the second template again. The first entry's menu is opened last, so the
            // delete removes the first template.
            run.Do("click BtnDownload#2", "wait 1", "click SliceToggle(Clone)#1", "click BtnMenu#2", "click BtnMenu#1", "click BtnDelete");
            Assert.DoesNotContain("Text: 现代客厅", run.Screen);
            Assert.Contains("Text: 古典卧室", run.Screen);
        }
    }
}
