/*
 * Exercises the data layer inside a running engine: mapping SQLite rows to objects, the download
 * queue, pack and template downloads that must stay inside the persistent data folder, local and
 * online listing of packs and templates, and the tile pool of scene pages. Each test gets a fresh
 * temporary folder that is served as the web host through file URLs, so Web can place the files a
 * download will fetch. Popups go to a private layer so that alerts can be counted. Until steps
 * engine frames until a condition holds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

/// <summary>
/// xUnit runs the tests of one collection one at a time, which these tests need because they change
/// shared state such as Config.WebHost, the facade and the popup manager.
/// </summary>
[Collection("engine")]
public class DataRuleTests : IDisposable
{
    /// <summary>
    /// Runs once before the first instance is made and sets the variable only when the environment
    /// leaves it unset. The process id keeps separate test processes in separate folders.
    /// </summary>
    static DataRuleTests()
    {
        if (Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") == null)
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "app-rules-" + Environment.ProcessId));
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "rules-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Holds the host that was in use before the constructor replaces it, so Dispose can put it
    /// back.
    /// </summary>
    readonly string webHost = Config.WebHost;
    readonly Transform layer = new GameObject("PopUpLayer", typeof(RectTransform)).transform;
    string Persistent => Application.persistentDataPath;

    /// <summary>
    /// Makes FrameWork only when none exists yet. WebHost is redirected to the web subfolder of
    /// this test's folder, which is where Web writes.
    /// </summary>
    public DataRuleTests()
    {
        Directory.CreateDirectory(dir);
        if (FrameWork.Instace == null) new GameObject("FrameWork").AddComponent<FrameWork>();
        Alert.AlertPrefab = Resources.Load<GameObject>("Components/Alert");
        PopUpMgr.getInstance().PopUpLayer = layer;
        Config.WebHost = "file://" + dir + "/web/";
    }

    /// <summary>
    /// Puts the host back, destroys the popup layer along with any alerts on it, and deletes the
    /// whole temporary folder.
    /// </summary>
    public void Dispose()
    {
        Config.WebHost = webHost;
        UnityEngine.Object.DestroyImmediate(layer.gameObject);
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Checks the condition before each frame, so a condition that already holds returns without
    /// stepping. A wait longer than 20 seconds fails the test instead of hanging it.
    /// </summary>
    static void Until(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < 20, "timed out");
            Frame.Step();
            Thread.Sleep(1);
        }
    }

    void Web(string path, string text)
    {
        string full = Path.Combine(dir, "web", path);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        File.WriteAllText(full, text);
    }

    /// <summary>
    /// Runs each statement in turn on the app's own database and then closes that connection.
    /// </summary>
    static void Sql(params string[] statements)
    {
        SQLiteHelper db = DB.GetDBHelper();
        foreach (string s in statements) db.ExecuteQuery(s);
        db.CloseConnection();
    }

    /// <summary>
    /// GetComponentsInChildren counts only active Alert components by default, so this is the
    /// number of visible alerts raised under the layer.
    /// </summary>
    int Alerts => layer.GetComponentsInChildren<Alert>().Length;

    // Rows come back into properties by column name: integer, text, DATETIME, NULL, unknown and hidden columns.
    [Fact]
    public void ReadsRowsBackByColumnName()
    {
        var db = new SQLiteHelper("URI=file:" + Path.Combine(dir, "t.db"));
        db.ExecuteQuery("CREATE TABLE h (id INTEGER, scene_name TEXT, cus_id INTEGER, date_time DATETIME, extra TEXT)");
        // ToFieldValues rewrites the array in place for insertion; the apostrophe and the null
        // must both survive the round trip.
        string[] values = { "7", "it's", null, "2021-03-04 05:06:07", "x" };
        SQLiteUtil.ToFieldValues(ref values);
        db.InsertIntoSpecific("h", new[] { "id", "scene_name", "cus_id", "date_time", "extra" }, values);
        // The second row sets only id, so every other column is NULL.
        db.ExecuteQuery("INSERT INTO h (id) VALUES (8)");
        // The extra column has no matching property and must not stop the read.
        var rows = SQLiteUtil.Read<ShareHistoryData>(typeof(ShareHistoryData), db.ExecuteQuery("select * from h order by id"));
        Assert.Equal(new[] { 7, 8 }, rows.Select(r => r.id));
        Assert.Equal("it's", rows[0].scene_name);
        // A NULL integer reads back as 0, and for row 8 a NULL text reads as null and a NULL
        // DATETIME as default(DateTime).
        Assert.Equal(0, rows[0].cus_id);
        Assert.Equal(new DateTime(2021, 3, 4, 5, 6, 7), rows[0].date_time);
        Assert.Null(rows[1].scene_name);
        Assert.Equal(default(DateTime), rows[1].date_time);

        // The stored thumb is not used as given: MySceneData builds its thumb from flag, so flag
        // f1 gives MyScene/f1/thumb.jpg.
        db.ExecuteQuery("CREATE TABLE s (id INTEGER, flag TEXT, thumb TEXT, template_id INTEGER, width REAL)");
        db.ExecuteQuery("INSERT INTO s VALUES (3, 'f1', 'other.jpg', 5, 600.0)");
        var scene = SQLiteUtil.ReadOne<MySceneData>(typeof(MySceneData), db.ExecuteQuery("select * from s"));
        Assert.Equal("MyScene/f1/thumb.jpg", scene.thumb);
        Assert.Equal(5, scene.template_id);
        // A REAL 600.0 reads into LocalPDData.width as 600.
        Assert.Equal(600, SQLiteUtil.ReadOne<LocalPDData>(typeof(LocalPDData), db.ExecuteQuery("select * from s")).width);
        // ReadOne returns null when the query has no rows.
        Assert.Null(SQLiteUtil.ReadOne<MySceneData>(typeof(MySceneData), db.ExecuteQuery("select * from s where id=0")));
        db.CloseConnection();
    }

    // The download queue sends one request at a time, in order; a failure still answers and the queue goes on.
    [Fact]
    public void DownloadQueueRunsOneRequestAtATime()
    {
        Web("a.txt", "a");
        Web("b.txt", "b");
        // All four requests are built up front; the fourth fetches the same file as the first.
        var reqs = new[] { "a.txt", "missing.txt", "b.txt", "a.txt" }.Select(f => UnityWebRequest.Get(Config.WebHost + f)).ToArray();
        var log = new List<string>();
        for (int i = 0; i < 3; i++)
        {
            // The copy gives each callback its own index instead of the loop variable.
            int n = i;
            DownloadTaskMgr.AddToQueue(reqs[n], (r, ok) =>
            {
                // The last field counts how many of the four requests are finished. A count of
                // exactly index plus one shows that no later request had finished yet, for example
                // 1 when request 0 answers.
                log.Add(n + ":" + ok + ":" + r.downloadHandler.text + ":" + reqs.Count(x => x.isDone));
                // Queueing from inside a callback shows that the queue accepts new work while it
                // answers; request 3 runs after request 2.
                if (n == 2) DownloadTaskMgr.AddToQueue(reqs[3], (r3, ok3) => log.Add("3:" + ok3 + ":" + r3.downloadHandler.text + ":" + reqs.Count(x => x.isDone)));
            });
        }
        Until(() => log.Count == 4);
        // missing.txt answers with false and empty text, and the queue still goes on to b.txt and
        // the late a.txt.
        Assert.Equal(new[] { "0:True:a:1", "1:False::2", "2:True:b:3", "3:True:a:4" }, log);
    }

    // A pack's files are kept only at relative paths inside the data folder; the rest are refused, the download goes on.
    [Fact]
    public void ProductDownloadKeepsOnlyPathsInsideTheDataFolder()
    {
        // The file sits next to the web folder, where the pack thumb "../" plus this name points,
        // so the download could reach it if the path were not refused.
        string escape = Guid.NewGuid().ToString("N") + ".jpg";
        File.WriteAllText(Path.Combine(dir, escape), "e");
        Web("res/product/900/classes.json", "[{\"class_id\":90,\"pack_id\":900,\"name\":\"c\"}]");
        // Doubled braces are string.Format escapes for literal JSON braces.
        string item = "{{\"id\":{0},\"pack_id\":900,\"name\":\"p\",\"type\":90,\"thumb\":\"{1}\",\"img\":\"{2}\",\"brand\":\"b\",\"intro\":\"i\",\"width\":1,\"height\":2}}";
        // Product 901 uses a folder named a..b, which is allowed because .. is only part of a
        // name. Product 902 uses a rooted path and a drive path, and 903 uses a spaced .. segment
        // and a backslash parent path; after C# and JSON unescaping, the last one is ..\i.jpg.
        Web("res/product/900/list.json", "[" + string.Format(item, 901, "res/product/900/a..b/t.jpg", "res/product/900/i.jpg") + ","
            + string.Format(item, 902, "/abs.jpg", "c:/i.jpg") + "," + string.Format(item, 903, "x/ .. /t.jpg", "..\\\\i.jpg") + "]");
        Web("res/product/900/a..b/t.jpg", "t");
        Web("res/product/900/i.jpg", "i");
        // Results of an earlier run are removed so that the file checks below see only this run.
        if (Directory.Exists(Path.Combine(Persistent, "res/product/900"))) Directory.Delete(Path.Combine(Persistent, "res/product/900"), true);
        new ProductProxy();
        var proxy = new ProductDownloadProxy();
        int done = 0;
        // The callback receives the pack id once the whole pack has finished.
        proxy.ComplateCallback += id => done = id;
        proxy.DownloadPack(new OnlinePDPackData { pack_id = 900, name = "p", thumb = "../" + escape, pack = "res/product/900" });
        Until(() => done == 900);

        Assert.Equal("t", File.ReadAllText(Path.Combine(Persistent, "res/product/900/a..b/t.jpg")));
        Assert.Equal("i", File.ReadAllText(Path.Combine(Persistent, "res/product/900/i.jpg")));
        Assert.False(File.Exists(Path.Combine(Persistent, "..", escape)));
        Assert.False(File.Exists(Path.Combine(Persistent, "abs.jpg")));
        Assert.False(Directory.Exists(Path.Combine(Persistent, "c:")));
        Assert.False(Directory.Exists(Path.Combine(Persistent, "x")));
        Assert.False(File.Exists(Path.Combine(Persistent, "..\\i.jpg")));
        // The refused paths show alerts, four in all, and the download still completes.
        Assert.Equal(4, Alerts);
        // The pack's categories from classes.json were stored even though some files were refused.
        Assert.Equal(new[] { 90 }, new ProductProxy().GetSortOfPack(900).Select(s => s.id));
        Assert.False(proxy.IsCurrentlyDownloading(900));
    }

    // A template is fetched only when both paths resolve inside the data folder.
    [Fact]
    public void TemplateDownloadRefusesPathsOutsideTheDataFolder()
    {
        new SceneProxy();
        var proxy = new SceneTemplateDownloadProxy();
        var data = new OnlineSceneTPData { id = 950, name = "t", thumb = "res/scene/950/t.jpg", version = "1" };
        // Each model path must be refused: empty, a parent path, a parent path reached after res,
        // and a sibling folder whose name begins with the data folder's name, which a plain
        // string-prefix comparison would accept.
        foreach (string model in new[] { "", "../m", "res/../../m", "../" + Path.GetFileName(Persistent) + "x/m" })
        {
            data.model = model;
            proxy.Download(data);
            // The model string is the assertion message, so a failure names the case.
            Assert.False(proxy.IsCurrentlyDownloading(950), model);
        }
        data.model = "res/scene/950/m";
        // A valid model with a thumb that leaves the folder is still refused, so both paths are
        // checked.
        data.thumb = "../t.jpg";
        proxy.Download(data);
        Assert.False(proxy.IsCurrentlyDownloading(950));
        // Five refused calls so far and five alerts.
        Assert.Equal(5, Alerts);

        Web("res/scene/950/m", "m");
        Web("res/scene/950/t.jpg", "t");
        // This resolves to res/scene/950/m, inside the folder, so it is accepted.
        data.model = "res/x/../scene/950/m";
        data.thumb = "res/scene/950/t.jpg";
        proxy.Download(data);
        // The pack is marked as downloading as soon as Download returns, before any frame runs.
        Assert.True(proxy.IsCurrentlyDownloading(950));
        Until(() => !proxy.IsCurrentlyDownloading(950));
        Assert.Equal("m", File.ReadAllText(Path.Combine(Persistent, "res/scene/950/m")));
        // The stored record keeps the model path as it was given, while the file lands at the
        // resolved location.
        Assert.Equal("res/x/../scene/950/m", new SceneProxy().GetLocalTemplate(950).model);
        Assert.Equal(5, Alerts);
    }

    // Local packs by class filter, categories of a pack, products listed by category once downloaded; delete keeps the rest.
    [Fact]
    public void ListsLocalPacksAndProducts()
    {
        // The product table starts without a state column. The later inserts into product_pack,
        // product_class and product.state can only succeed if constructing ProductProxy creates
        // the missing tables and adds the column.
        Sql("DROP TABLE IF EXISTS product_pack", "DROP TABLE IF EXISTS product_class", "DROP TABLE IF EXISTS product",
            "CREATE TABLE product (id INTEGER NOT NULL, pack_id INTEGER, name TEXT, type INTEGER, thumb TEXT, img TEXT, brand TEXT, intro TEXT, width INTEGER, height INTEGER)",
            "INSERT INTO product (id, pack_id, name, type) VALUES (9, 1, 'old', 5)");
        var proxy = new ProductProxy();
        Facade.Instance.RegisterProxy(new ProductDownloadProxy());
        // The old row is not listed.
        Assert.Empty(proxy.GetProductList(5));
        Sql("INSERT INTO product_pack (pack_id, name, thumb, type1, type2, pack) VALUES (1, 'a', 't', 1, 2, 'p'), (2, 'b', 't', 1, 3, 'p'), (3, 'c', 't', 4, 2, 'p')",
            "INSERT INTO product_class VALUES (5, 1, '地砖'), (6, 1, '墙砖'), (7, 2, '花片')",
            "INSERT INTO product (id, pack_id, name, type, state) VALUES (10, 1, 'p10', 5, 1), (11, 1, 'p11', 5, 0), (12, 1, 'p12', 6, 1)");
        Assert.Equal(new[] { 1, 2, 3 }, proxy.GetLocalPDPacks(null).Select(p => p.pack_id));
        // A zero in a filter places no condition on that class, so type1 of 1 alone matches packs
        // 1 and 2.
        Assert.Equal(new[] { 1, 2 }, proxy.GetLocalPDPacks(new Dictionary<string, int> { ["type1"] = 1, ["type2"] = 0 }).Select(p => p.pack_id));
        Assert.Equal(new[] { 2 }, proxy.GetLocalPDPacks(new Dictionary<string, int> { ["type1"] = 1, ["type2"] = 3 }).Select(p => p.pack_id));
        Assert.Equal(new[] { "地砖", "墙砖" }, proxy.GetSortOfPack(1).Select(s => s.name));
        Assert.Equal("墙砖", proxy.GetSort(6).name);
        Assert.Null(proxy.GetSort(99));
        // Only rows with state 1 are listed: p10 but not p11, which has state 0, or the old row.
        Assert.Equal(new[] { "p10" }, proxy.GetProductList(5).Select(p => p.name));
        // Deleting pack 1 removes it from the pack list but leaves its two categories in place.
        proxy.DeleteLocalPDPack(proxy.GetLocalPDPacks(null)[0]);
        Assert.Equal(new[] { 2, 3 }, proxy.GetLocalPackIdList());
        Assert.Equal(2, proxy.GetSortOfPack(1).Count);
    }

    // Local templates by non-zero class filters (all must match); the online list filtered the same way, Android models only, loaded once.
    [Fact]
    public void FiltersLocalAndOnlineTemplates()
    {
        var proxy = new SceneProxy();
        Facade.Instance.RegisterProxy(new SceneTemplateDownloadProxy());
        Sql("DELETE FROM scene_template", "INSERT INTO scene_template (template_id, name, thumb, type1, type2, type3, model, version) VALUES (1, 'a', 't', 101, 111, 121, 'm', '1'), (2, 'b', 't', 101, 112, 122, 'm', '1'), (3, 'c', 't', 102, 111, 121, 'm', '1')");
        // Builds a class filter for the three classes; 0 means any value.
        Func<int, int, int, Dictionary<string, int>> f = (a, b, c) => new Dictionary<string, int> { ["type1"] = a, ["type2"] = b, ["type3"] = c };
        Assert.Equal(new[] { 1, 2, 3 }, proxy.GetLocalTemplates(null).Select(t => t.template_id));
        Assert.Equal(new[] { 1, 2 }, proxy.GetLocalTemplates(f(101, 0, 0)).Select(t => t.template_id));
        Assert.Equal(new[] { 2 }, proxy.GetLocalTemplates(f(101, 112, 0)).Select(t => t.template_id));
        // Templates 1 and 3 both have type2 111 and type3 121; template 2 has type2 112.
        Assert.Equal(new[] { 1, 3 }, proxy.GetLocalTemplates(f(0, 111, 121)).Select(t => t.template_id));
        Assert.Equal("b", proxy.GetLocalTemplate(2).name);
        Assert.Null(proxy.GetLocalTemplate(9));
        proxy.DeleteLocalTP(proxy.GetLocalTemplate(1));
        Assert.Equal(new[] { 2, 3 }, proxy.GetLocalTemplateIdList());

        using (var run = new AppRun())
        {
            // The online list is fetched over HTTP from the web server of the running app.
            Config.WebHost = "http://127.0.0.1:" + run.Port + "/web/";
            List<OnlineSceneTPData> got = null;
            // The first call answers asynchronously, so the test waits for the callback.
            proxy.GetOnlineTemplates(f(101, 0, 0), l => got = l);
            Until(() => got != null);
            Assert.Equal(new[] { 1 }, got.Select(t => t.id));
            Assert.Equal("res/scene/1/model.android", got[0].model);
            // No wait is needed here: later calls answer from the list already loaded, and the
            // server log shows only one fetch.
            proxy.GetOnlineTemplates(f(0, 112, 0), l => got = l);
            Assert.Equal(new[] { 2 }, got.Select(t => t.id));
            proxy.GetOnlineTemplates(f(0, 0, 0), l => got = l);
            Assert.Equal(new[] { 1, 2 }, got.Select(t => t.id));
            Assert.Single(Regex.Matches(run.ServerLog, "scene_templates.json"));
        }
    }

    // The tile pool: freeing while tiles are still pooled pools each tile once, so a longer list gets a tile per entry.
    [Fact]
    public void PoolsEachTileOnce()
    {
        // The fields are set before any tile is taken, because the pool makes tiles from
        // ItemPrefab under ItemContainer.
        var page = new GameObject("rule-page").AddComponent<PoolPage>();
        page.ItemPrefab = new GameObject("rule-tile");
        page.ItemContainer = page.transform;
        page.Take(2);
        page.Free();
        // The second Free runs while one unused tile is still pooled. If that tile were pooled a
        // second time, Take(3) would hand out the same object twice and the distinct count would
        // drop below 3.
        page.Take(1);
        page.Free();
        Assert.Equal(3, page.Take(3).Distinct().Count());
        // The prefab and page are not under any fixture cleanup, so they are destroyed here.
        UnityEngine.Object.DestroyImmediate(page.ItemPrefab);
        UnityEngine.Object.DestroyImmediate(page.gameObject);
    }

    /// <summary>
    /// Exposes the base page's item pool to the test.
    /// </summary>
    class PoolPage : BaseScenePage
    {
        public List<GameObject> Take(int n) => Enumerable.Range(0, n).Select(i => GetItemObj()).ToList();
        public void Free() => FreeItemObjs();
    }
}
