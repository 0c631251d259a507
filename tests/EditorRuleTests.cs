/*
 * Tests the scene editor inside the engine: texture coordinates scaled to a product's size in
 * millimetres, undo of texture changes on a group, the texture cache's tracking of users, the
 * mirror helper's turns and compositions, and saving and viewing a panorama. Images go to a folder
 * under the persistent data path that is unique to each test, and Dispose removes that folder
 * along with every root object made through Make. Undo history is cleared before and after each
 * test. Settle steps frames until no work is pending, for steps that load files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FenmeLix;
using PureMVC.Patterns;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class EditorRuleTests : IDisposable
{
    /// <summary>
    /// Relative to the persistent data path, and unique to each test instance.
    /// </summary>
    readonly string dir = "rule-c-" + Guid.NewGuid().ToString("N");
    /// <summary>
    /// Root objects only; children are destroyed with their parents.
    /// </summary>
    readonly List<GameObject> made = new List<GameObject>();
    /// <summary>
    /// The unit direction for each face name, compared with camera directions and face positions in
    /// the panorama test.
    /// </summary>
    static readonly Dictionary<string, Vector3> Faces = new Dictionary<string, Vector3> {
        ["front"] = new Vector3(0, 0, 1), ["right"] = new Vector3(1, 0, 0), ["back"] = new Vector3(0, 0, -1),
        ["left"] = new Vector3(-1, 0, 0), ["top"] = new Vector3(0, 1, 0), ["bottom"] = new Vector3(0, -1, 0) };

    /// <summary>
    /// The env var is set only when it is unset. History is cleared so that an Undo cannot reach a
    /// change left by another test.
    /// </summary>
    public EditorRuleTests()
    {
        if (Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") == null)
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "app-rule-tests"));
        if (FrameWork.Instace == null) new GameObject("FrameWork").AddComponent<FrameWork>();
        SceneTextureMgr.Init();
        HistoryMgr.Destroy();
    }

    public void Dispose()
    {
        // Unity's overloaded comparison treats a destroyed object as null, so objects a test
        // already destroyed are skipped.
        foreach (var go in made) if (go != null) UnityEngine.Object.DestroyImmediate(go);
        HistoryMgr.Destroy();
        string path = FileUtil.GetPersistantFilePath(dir);
        if (Directory.Exists(path)) Directory.Delete(path, true);
    }

    /// <summary>
    /// Steps at least once, repeats while Frame.Pending for up to 10 seconds, then steps once more.
    /// A timeout ends the loop without failing; the test's own assertions catch unfinished work.
    /// </summary>
    static void Settle()
    {
        var clock = Stopwatch.StartNew();
        do Frame.Step(); while (Frame.Pending && clock.Elapsed.TotalSeconds < 10);
        Frame.Step();
    }

    /// <summary>
    /// SetParent with false keeps the new object's local transform; only objects without a parent
    /// are recorded for cleanup.
    /// </summary>
    GameObject Make(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        if (parent == null) made.Add(go);
        return go;
    }

    /// <summary>
    /// Red rises with x and green with y, so a pixel's colour tells where it came from; for a width
    /// of 3, red is 0, 1/3 and 2/3.
    /// </summary>
    static Texture2D Grad(int w, int h)
    {
        var t = new Texture2D(w, h) { wrapMode = TextureWrapMode.Clamp };
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++) t.SetPixel(x, y, new Color((float)x / w, (float)y / h, 0, 1));
        t.Apply();
        return t;
    }

    /// <summary>
    /// Returns the path relative to the data folder, the form that product img fields use.
    /// </summary>
    string SaveImage(string name, Texture2D t)
    {
        Assert.True(FileUtil.SaveFile(FileUtil.GetPersistantFilePath(dir + "/" + name), t.EncodeToPNG()));
        return dir + "/" + name;
    }

    /// <summary>
    /// A quad 6 units wide and 3 high at z 5, facing -z with UVs from 0 to 1, tagged as a wall of
    /// 600 by 600. EditItem.Group ties it to its group for group texturing and undo.
    /// </summary>
    MeshBehaviour Wall(string name, Transform group = null)
    {
        var go = Make(name, group);
        go.AddComponent<MeshFilter>().mesh = new Mesh {
            vertices = new[] { new Vector3(-3, -1.2f, 5), new Vector3(3, -1.2f, 5), new Vector3(3, 1.8f, 5), new Vector3(-3, 1.8f, 5) },
            triangles = new[] { 0, 3, 2, 0, 2, 1 }, uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) },
            normals = Enumerable.Repeat(new Vector3(0, 0, -1), 4).ToArray() };
        go.AddComponent<MeshRenderer>();
        var mb = go.AddComponent<MeshBehaviour>();
        mb.width = mb.height = 600;
        mb.classify_model = Classify_Model.qiangmian;
        go.AddComponent<EditItem>().Group = group;
        return mb;
    }

    static Vector2[] UV(Component c) => c.GetComponent<MeshFilter>().mesh.uv;
    static Texture Tex(Component c) => c.GetComponent<Renderer>().material.mainTexture;

    static void Near(float x, float y, Vector2 uv)
    {
        Assert.InRange(uv.x, x - 0.01f, x + 0.01f);
        Assert.InRange(uv.y, y - 0.01f, y + 0.01f);
    }

    // Texturing: tiles take the product's size in mm on walls and pieces, follow resizing, moving and turning.
    [Fact]
    public void TilesFollowTheRealSize()
    {
        var wall = Wall("rule-wall");
        var piece = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("SceneEdit/Piecies/Piece1")).GetComponent<PieceItem>();
        made.Add(piece.gameObject);
        Frame.Step();
        var data = new LocalPDData { img = dir + "/101.jpg", width = 300, height = 600 };
        wall.SetTexture(new Texture2D(16, 8), data);
        Vector2[] uv = UV(wall);
        // A tile of 300 by 600 on a wall 6 by 3 gives 20 repeats across and 5 up, so one unit
        // counts as 1000 mm; u runs from 0 to -20 as x grows.
        Near(0, 0, uv[0]); Near(-20, 0, uv[1]); Near(-20, 5, uv[2]); Near(0, 5, uv[3]);
        // Moving 0.3 along x shifts u by 300/300 = 1 tile.
        wall.MoveUVFun(new Vector3(0.3f, 0, 0));
        Near(1, 0, UV(wall)[0]); Near(-19, 5, UV(wall)[2]);
        wall.NewUVRotate();
        // The 45-degree turn works in millimetres: the moved corner (1, 0) is 300 mm across, which
        // turns to about 212 mm each way, or c tiles across and c/2 up. The far corner (-19, 5) is
        // (-5700, 3000) mm and turns to c times (-8700, -2700), or c(-29) and c(-4.5) tiles.
        float c = Mathf.Cos(Mathf.PI / 4);
        Near(c, c / 2, UV(wall)[0]);
        Near(c * (-19 - 2 * 5), c * (-19 / 2f + 5), UV(wall)[2]);

        piece.meshBehaviour.SetTexture(new Texture2D(16, 8), data);
        // The piece's far corner is two tiles across and one up; after resizing to 300 by 1200 it
        // becomes 300/300 = 1 and 1200/600 = 2.
        Near(2, 1, UV(piece)[2]);
        piece.SetWidth(300);
        piece.SetHeight(1200);
        Near(1, 2, UV(piece)[2]);
        Assert.Equal(new Vector2(300, 1200), piece.GetLengthSize());

        // A tag-limited surface keeps its scale for a texture of its own size and widens with a wider one.
        var tag = Wall("rule-tag");
        tag.classify_model = Classify_Model.TagLimit;
        tag.transform.localScale = new Vector3(2, 2, 1);
        Frame.Step();
        // A texture of the surface's own 600 mm size leaves the scale at 2; a 1200 mm wide one
        // doubles the x scale to 4 and leaves y alone.
        tag.SetTexture(new Texture2D(16, 8), new LocalPDData { img = dir + "/102.jpg", width = 600, height = 600 });
        Assert.Equal(new Vector3(2, 2, 1), tag.transform.localScale);
        tag.SetTexture(new Texture2D(16, 8), new LocalPDData { img = dir + "/103.jpg", width = 1200, height = 600 });
        Assert.Equal(new Vector3(4, 2, 1), tag.transform.localScale);
    }

    // Undo: one step for a group, back to a texture the cache dropped (read again from its file).
    [Fact]
    public void UndoRestoresTheFormerTexture()
    {
        var group = Make("rule-group").transform;
        var a = Wall("a", group);
        var b = Wall("b", group);
        Frame.Step();
        var dataA = new LocalPDData { img = SaveImage("a.png", Grad(8, 8)), width = 600, height = 600 };
        var texA = new Texture2D(8, 8);
        // Caching texA under its image path hands it to the cache, which may drop it once no
        // surface uses it.
        SceneTextureMgr.CacheTextre(dataA.img, texA);
        a.SetTexture(texA, dataA);
        b.SetTexture(texA, dataA);
        HistoryMgr.Undo();
        Assert.Same(texA, Tex(b));

        var texB = new Texture2D(16, 8);
        // true applies the texture to the whole group, so b changes too, and its UVs use the new
        // 300 by 600 tile: 6000/300 gives -20 across.
        a.SetTexture(texB, new LocalPDData { img = dir + "/b.png", width = 300, height = 600 }, true);
        Assert.Same(texB, Tex(a));
        Assert.Same(texB, Tex(b));
        Near(-20, 5, UV(b)[2]);
        // After a frame no surface uses texA, so the cache destroys it, and Unity's comparison
        // then reports it equal to null.
        Frame.Step();
        Assert.Null(SceneTextureMgr.GetTexture(dataA.img));
        Assert.True(texA == null);

        // One Undo reverts both surfaces of the group. texA is gone, so the texture is read again
        // from the saved PNG across several frames, hence Settle; its UVs return to 600 mm tiles,
        // 6000/600 = 10.
        HistoryMgr.Undo();
        Settle();
        Texture again = SceneTextureMgr.GetTexture(dataA.img);
        Assert.Equal(8, again.width);
        Assert.Same(again, Tex(a));
        Assert.Same(again, Tex(b));
        Near(-10, 5, UV(b)[2]);
        HistoryMgr.Undo();
        Settle();
        Assert.Same(again, Tex(a));
    }

    // Texture cache: kept while any surface uses it (also when one marks it again), destroyed with its last user.
    [Fact]
    public void CacheDropsATextureWithItsLastUser()
    {
        var t = new Texture2D(2, 2);
        SceneTextureMgr.CacheTextre("x", t);
        // Marking twice with the same user counts once.
        SceneTextureMgr.MarkInUse("x", "m1");
        SceneTextureMgr.MarkInUse("x", "m1");
        Frame.Step();
        Assert.Same(t, SceneTextureMgr.GetTexture("x"));
        SceneTextureMgr.MarkInUse("x", "m2");
        // Marking y with m1 moves that user off x, so once m2 leaves on the next frame, x has no
        // user and is destroyed.
        SceneTextureMgr.MarkInUse("y", "m1");
        Frame.Step();
        Assert.Same(t, SceneTextureMgr.GetTexture("x"));
        SceneTextureMgr.MarkOutofUse("m2");
        Frame.Step();
        Assert.Null(SceneTextureMgr.GetTexture("x"));
        Assert.True(t == null);
    }

    // Mirrored patterns: quarter turns move every pixel; each layout mirrors with the original at the top left.
    [Fact]
    public void MirrorHelperTurnsAndMirrors()
    {
        // src is a separate copy to compare against, since the helper changes its own texture.
        var src = Grad(3, 2);
        var helper = new ProductMirrorHelper { MixedTexture = Grad(3, 2) };
        helper.RotateCW();
        var m = helper.MixedTexture;
        Assert.Equal((2, 3), (m.width, m.height));
        for (int y = 0; y < 3; y++)
            for (int x = 0; x < 2; x++) Assert.Equal(src.GetPixel(2 - y, x), m.GetPixel(x, y));
        // The counter-clockwise turn exactly undoes the clockwise one.
        helper.RotateCCW();
        for (int y = 0; y < 2; y++)
            for (int x = 0; x < 3; x++) Assert.Equal(src.GetPixel(x, y), helper.MixedTexture.GetPixel(x, y));

        helper.MixedTexture = Grad(10, 10);
        // Each case lists the composer, the expected size from a 10 by 10 source, and whether the
        // result mirrors across x and across y.
        foreach (var (compose, w, h, mx, my) in new (Action, int, int, bool, bool)[] {
            (helper.ComposeVertical, 5, 10, false, true), (helper.ComposeHorizontal, 10, 5, true, false), (helper.ComposeCross, 8, 8, true, true) })
        {
            compose();
            var c = helper.ComposedTexture;
            Assert.Equal((w, h), (c.width, c.height));
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Assert.Equal(c.GetPixel(x, y), c.GetPixel(mx ? w - 1 - x : x, my ? h - 1 - y : y));
                    // Red rises to the right only in the unmirrored left part, so the original
                    // sits on the left.
                    if (x > 0 && (!mx || x < w / 2)) Assert.True(c.GetPixel(x, y).r > c.GetPixel(x - 1, y).r);
                    // GetPixel counts y from the bottom, so green rising only in the upper half
                    // places the original at the top.
                    if (y > 0 && (!my || y > h / 2)) Assert.True(c.GetPixel(x, y).g > c.GetPixel(x, y - 1).g);
                }
        }
    }

    // The saved pattern's size in mm: the product's size, swapped after an odd number of quarter turns.
    [Fact]
    public void MirrorPatternSizeFollowsTurns()
    {
        var helper = new ProductMirrorHelper();
        bool loaded = false;
        // A 10 by 20 pixel image for a 300 by 600 mm product.
        helper.LoadTexture(new LocalPDData { img = SaveImage("p.png", Grad(10, 20)), width = 300, height = 600 }, () => loaded = true);
        Settle();
        Assert.True(loaded);
        helper.RotateCW();
        helper.ComposeCross();
        // One turn makes the tile 600 by 300, and the cross composition doubles both, giving 1200
        // by 600; two turns give 600 by 1200 again.
        Assert.Equal(new Vector2(1200, 600), helper.GetComposedTextureSize());
        helper.RotateCW();
        helper.ComposeCross();
        Assert.Equal(new Vector2(600, 1200), helper.GetComposedTextureSize());
        helper.RotateCW();
        helper.ComposeCross();
        Assert.Equal(new Vector2(1200, 600), helper.GetComposedTextureSize());
        // A new picture starts unturned.
        helper.LoadTexture(new LocalPDData { img = SaveImage("p.png", Grad(10, 20)), width = 300, height = 600 }, () => { });
        Settle();
        helper.ComposeCross();
        Assert.Equal(new Vector2(600, 1200), helper.GetComposedTextureSize());
        helper.ResetHelper();
    }

    // Panorama: each face saved under the name of the direction it looks, then shown in that direction.
    [Fact]
    public void PanoramaFacesKeepTheirDirections()
    {
        var main = Make("rule-main").AddComponent<Camera>();
        // The tag lets Camera.main find this camera.
        main.gameObject.tag = "MainCamera";
        SceneEditOptions.ModelCamera = Make("rule-model").AddComponent<Camera>();
        // The panorama is shot from the model camera's position, which the loop checks against the
        // main camera on every frame.
        SceneEditOptions.ModelCamera.transform.position = new Vector3(1, 0.5f, 2);
        SceneEditOptions.SceneTemplate = new LocalSceneTPData { template_id = 1, thumb = SaveImage("thumb.jpg", Grad(4, 3)), type1 = 101, type2 = 111, type3 = 121 };
        if (Alert.AlertPrefab == null) Alert.AlertPrefab = Resources.Load<GameObject>("Components/Alert");
        var proxy = Facade.Instance.RetrieveProxy(SceneProxy.NAME) as SceneProxy;
        if (proxy == null) Facade.Instance.RegisterProxy(proxy = new SceneProxy());
        var saver = Make("rule-saver").AddComponent<PanoramaSceneSave>();
        Frame.Step();
        Assert.Same(main, Camera.main);
        string saved = FileUtil.GetPersistantFilePath("MyScene");
        Directory.CreateDirectory(saved);
        // Folders that already exist are recorded so the folder this save creates can be picked
        // out.
        var before = Directory.GetDirectories(saved);
        // SendMessage calls OnSaveConfirm by name with the scene name.
        saver.SendMessage("OnSaveConfirm", "rule scene");
        string folder = Directory.GetDirectories(saved).Except(before).Single();
        MySceneData scene = null;
        try
        {
            var shot = new Dictionary<string, Vector3>();
            // One face is written per frame. The camera direction is read before each step, and
            // the single new file that appears afterwards is credited with that direction.
            for (int i = 0; i < 6; i++)
            {
                Vector3 look = main.transform.forward;
                Assert.Equal(SceneEditOptions.ModelCamera.transform.position, main.transform.position);
                Frame.Step();
                foreach (string face in Faces.Keys)
                    if (!shot.ContainsKey(face) && File.Exists(Path.Combine(folder, face + ".jpg"))) shot[face] = look;
                Assert.Equal(i + 1, shot.Count);
            }
            foreach (var kv in shot) Assert.True((kv.Value - Faces[kv.Key]).magnitude < 1e-4f, kv.Key + " looks " + kv.Value);
            // The saved record's flag equals the new folder's name.
            scene = proxy.GetMySceneList(null).Single(s => s.flag == Path.GetFileName(folder));
            Assert.Equal(("rule scene", 1, 101, 111, 121), (scene.name, scene.template_id, scene.type1, scene.type2, scene.type3));
            Assert.True(File.Exists(FileUtil.GetPersistantFilePath(scene.thumb)));
            // The newest alert anywhere in the scene is the save notice, and it is also added for
            // cleanup.
            var alert = Frame.Roots().SelectMany(r => r.GetComponentsInChildren<Alert>()).Last();
            made.Add(alert.gameObject);
            Assert.Equal("场景已经保存到“我的场景”", alert.Message.text);

            string[] names = MySceneData.surfaceNames;
            for (int i = 0; i < names.Length; i++)
            {
                var t = new Texture2D(4, 4);
                // Each surface gets a distinct grey of i times 0.15, so a face's texture tells
                // which name it was loaded from; rounding tolerates JPEG loss, so a grey of 0.45
                // reads back as 3.
                t.SetPixels(Enumerable.Repeat(new Color(i * 0.15f, i * 0.15f, i * 0.15f), 16).ToArray());
                File.WriteAllBytes(FileUtil.GetPersistantFilePath(scene.SurfaceURIs[i]), t.EncodeToJPG());
            }
            var viewer = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("SceneView/SceneViewer")).GetComponent<SceneViewer>();
            made.Add(viewer.gameObject);
            // UIRoot is added separately, so it is destroyed even if it is not under the viewer.
            made.Add(viewer.UIRoot.gameObject);
            viewer.LoadScene(scene);
            Vector3 eye = viewer.ViewCamera.transform.position;
            foreach (var face in viewer.Faces)
            {
                int i = Mathf.RoundToInt(((Texture2D)face.material.mainTexture).GetPixel(1, 1).r / 0.15f);
                // Seen from the camera, the face's centre must lie in the direction of the name
                // its texture was saved under.
                Assert.True(((face.bounds.center - eye).normalized - Faces[names[i]]).magnitude < 1e-4f, face.name + " shows " + names[i]);
            }
        }
        finally
        {
            // The editor options, the stored scene and its folder are removed even when an
            // assertion fails.
            SceneEditOptions.Reset();
            if (scene != null) proxy.DeleteScene(scene.id);
            Directory.Delete(folder, true);
        }
    }
}
