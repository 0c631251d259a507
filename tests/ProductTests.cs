/*
 * Tests product packs and personal products through the running app. Guest starts the app and
 * enters as a guest on a chosen tab, and DownloadPack builds on it to download the first pack and
 * open its local view. Tests that run their own server create AppRun with false, copy the served
 * content, change it, and only then start the server, so missing or blocking files can be served.
 * Assertions read the screen dump, the server log and the files under the app's persistent path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class ProductTests
{
    /// <summary>
    /// Untouched source content, kept apart from the served copy so a test can restore a file it
    /// replaced.
    /// </summary>
    static readonly string Content = Path.Combine(AppContext.BaseDirectory, "data", "content");

    internal static void Guest(AppRun run, string tab = "click BtnProducts")
    {
        run.Start();
        run.Do("click BtnExpressTry", tab);
    }

    static void DownloadPack(AppRun run)
    {
        Guest(run);
        run.Do("click SliceToggle(Clone)#2", "click BtnDownload#1", "wait 1");
        Assert.Contains("Text: 基础瓷砖(已下载)", run.Screen);
        run.Do("click SliceToggle(Clone)#1", "click BtnView");
    }

    // Online packs: guest rules, the download in the Downloading tab (the next product starts at 0%), cut by quitting
    // and resumed on the next start.
    [Fact]
    public void DownloadsAPackAndResumesItAfterAQuit()
    {
        using (var run = new AppRun(false))
        {
            string web = run.CopyContent();
            string thumb = Path.Combine(web, "res/product/1/t/101.jpg");
            File.Delete(thumb);
            // Needs the mkfifo command. The thumbnail becomes a named pipe, and reading a pipe
            // with no writer blocks, so the download stalls on the pack's second product at 0%
            // until the app quits.
            Process.Start("mkfifo", "\"" + thumb + "\"").WaitForExit();
            run.StartServer(web);
            Guest(run);
            run.Do("click SliceToggle(Clone)#2");
            Assert.Matches(@"Text: 基础瓷砖\n\s*\[Button\] BtnDownload", run.Screen);
            Assert.Matches(@"Text: 花片精选\\n\(正式用户可下载\)\n\s*\[Button-\] BtnDownload", run.Screen);
            run.Do("click BtnDownload#1");
            Assert.Contains("Text: 基础瓷砖(下载中)", run.Screen);
            run.Do("click BtnDownloading");
            Assert.Matches(@"Text: 下载产品库\(基础瓷砖 2/2\)\n\s*Text: 0%", run.Screen);
            Assert.DoesNotContain("没有下载任务", run.Screen);
            // After the quit the pipe is swapped for the real image, so the next start can finish
            // the cut download.
            run.Quit();
            File.Delete(thumb);
            File.Copy(Path.Combine(Content, "res/product/1/t/101.jpg"), thumb);
            Guest(run);
            // Each product image got one successful response across both runs, so resuming does
            // not fetch again what was already received.
            Assert.Single(Regex.Matches(run.ServerLog, "/i/100.jpg 200"));
            Assert.Single(Regex.Matches(run.ServerLog, "/i/101.jpg 200"));
            Assert.Equal(File.ReadAllBytes(thumb), File.ReadAllBytes(Path.Combine(run.PersistentPath, "res/product/1/t/101.jpg")));
            run.Do("click BtnView", "click SortToggle(Clone)#2");
            Assert.Contains("Text: 蓝色墙砖", run.Screen);
            run.Do("click SliceToggle(Clone)#2");
            Assert.Contains("Text: 基础瓷砖(已下载)", run.Screen);
        }
    }

    // A failed pack list is asked for again on the next visit; a failed product list ends the download, which can
    // then start again.
    [Fact]
    public void OffersAPackAgainAfterAFailedList()
    {
        using (var run = new AppRun(false))
        {
            string web = run.CopyContent();
            string packs = Path.Combine(web, "config/product_packs.json"), list = Path.Combine(web, "res/product/1/list.json");
            // Both lists are hidden before the server starts. The pack list comes back first, so
            // the download then runs while the product list is still missing.
            File.Move(packs, packs + ".bak");
            File.Move(list, list + ".bak");
            run.StartServer(web);
            Guest(run);
            run.Do("click SliceToggle(Clone)#2");
            // A failed pack list must not surface an exception, and the tab must ask for it again
            // when revisited.
            Assert.DoesNotContain("Exception", run.Screen);
            File.Move(packs + ".bak", packs);
            run.Do("click SliceToggle(Clone)#1", "click SliceToggle(Clone)#2", "click BtnDownload#1", "wait 1");
            Assert.DoesNotContain("Exception", run.Screen);
            // After the failed download the pack must again show an active download button, not a
            // downloading or downloaded label.
            run.Do("click SliceToggle(Clone)#1", "click SliceToggle(Clone)#2");
            Assert.Matches(@"Text: 基础瓷砖\n\s*\[Button\] BtnDownload", run.Screen);
            File.Move(list + ".bak", list);
            run.Do("click BtnDownload#1", "wait 1");
            Assert.Contains("Text: 基础瓷砖(已下载)", run.Screen);
        }
    }

    // Local packs: browsed by category (only that category's products), then deleted one by one through the menu
    // each opened last, and offered for download again.
    [Fact]
    public void BrowsesALocalPackByCategoryAndDeletesIt()
    {
        using (var run = new AppRun())
        {
            AccountTests.SignUpAndLogIn(run);
            run.Do("click BtnProducts", "click SliceToggle(Clone)#2", "click BtnDownload#1", "wait 1", "click BtnDownload#2", "wait 1",
                "click SliceToggle(Clone)#1", "click BtnView#1");
            Assert.Contains("[Toggle on] SortToggle(Clone)\n                      Text: 地砖", run.Screen);
            Assert.Contains("Text: 米色地砖", run.Screen);
            Assert.DoesNotContain("Text: 蓝色墙砖", run.Screen);
            run.Do("click SortToggle(Clone)#2");
            Assert.Contains("Text: 蓝色墙砖", run.Screen);
            Assert.DoesNotContain("Text: 米色地砖", run.Screen);
            // BtnMenu#1 is opened after BtnMenu#2, so the delete removes the first pack and the
            // second stays listed.
            run.Do("click BtnBack", "click BtnMenu#2", "click BtnMenu#1", "click BtnDelete");
            Assert.DoesNotContain("Text: 基础瓷砖", run.Screen);
            Assert.Contains("Text: 花片精选", run.Screen);
            run.Do("click BtnMenu", "click BtnDelete");
            Assert.Contains("Text: 还没有下载产品库", run.Screen);
            run.Do("click SliceToggle(Clone)#2");
            Assert.Matches(@"Text: 基础瓷砖\n\s*\[Button\] BtnDownload", run.Screen);
        }
    }

    // Product inspector: image, name with its category, brand, size and intro; closed and opened again for another product.
    [Fact]
    public void InspectsAProduct()
    {
        using (var run = new AppRun())
        {
            DownloadPack(run);
            run.Do("click SortToggle(Clone)#2", "click Btn");
            Assert.Contains("[Image] PDImage 16x8", run.Screen);
            Assert.Contains("Text: 蓝色墙砖（墙砖）\n      Text: 示例陶瓷\n      Text: 300×600(mm×mm)300x600 釉面墙砖", run.Screen);
            run.Do("click BtnBack");
            Assert.DoesNotContain("PDImage", run.Screen);
            run.Do("click SortToggle(Clone)#1", "click Btn");
            Assert.Contains("Text: 米色地砖（地砖）", run.Screen);
            Assert.Contains("Text: 600×600(mm×mm)600x600 哑光地砖", run.Screen);
        }
    }

    // Personal products: a gallery picture made a product, kept across a restart, inspected, then deleted for good.
    [Fact]
    public void AddsInspectsAndDeletesAPersonalProduct()
    {
        using (var run = new AppRun())
        {
            Guest(run);
            run.Do("click SliceToggle(Clone)#3");
            Assert.Contains("Text: 还没有个人产品", run.Screen);
            run.Do("click BtnAdd", "pick " + Path.Combine(Content, "res/product/1/i/101.jpg"), "wait 1");
            // Width and height are prefilled with the picked image's pixel size, 16 and 8.
            Assert.Contains("[Input] WidthField: 16\n      [Input] HeightField: 8", run.Screen);
            // The 30.5 width is refused because both sizes must be integers. BtnClose dismisses
            // the message and the form keeps its other fields, so only the width is typed again.
            run.Do("type NameField 我的砖", "type WidthField 30.5", "click BtnOK");
            Assert.Contains("Text: 产品宽高必须填写整数", run.Screen);
            run.Do("click BtnClose", "type WidthField 300", "type IntroField 仿古", "click BtnOK");
            Assert.Contains("Text: 我的砖", run.Screen);
            Assert.DoesNotContain("还没有个人产品", run.Screen);
            // The saved product leaves exactly two files in personal_pd.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(run.PersistentPath, "personal_pd")).Length);
            run.Quit();
            Guest(run);
            run.Do("click SliceToggle(Clone)#3", "click Btn");
            Assert.Contains("[Image] PDImage 16x8", run.Screen);
            // After the restart the height still holds the prefilled 8, and the intro text follows
            // the size.
            Assert.Contains("Text: 我的砖\n      Text: 300×8(mm×mm)仿古", run.Screen);
            run.Do("click BtnBack", "click BtnMenu", "click BtnDelete");
            Assert.Contains("Text: 还没有个人产品", run.Screen);
            run.Quit();
            // The restart after the delete shows that the removal reached storage and did not only
            // change the list on screen.
            Guest(run);
            run.Do("click SliceToggle(Clone)#3");
            Assert.Contains("Text: 还没有个人产品", run.Screen);
        }
    }
}
