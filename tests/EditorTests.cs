/*
 * Drives the running app through AppRun text commands to test the scene editor. OpenEditor signs
 * up, downloads a product pack and a scene template, and loads the template; every test here and
 * SceneTests.Save start from it. Each step is checked against run.Screen, the text dump of the UI
 * that run.Do also returns. The pattern test also rebuilds the saved image with
 * ProductMirrorHelper and compares its bytes with the app's file.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class EditorTests
{
    internal static void OpenEditor(AppRun run)
    {
        AccountTests.SignUpAndLogIn(run);
        run.Do("click BtnProducts", "click SliceToggle(Clone)#2", "click BtnDownload#1", "wait 1",
            "click BtnScenes", "click SliceToggle(Clone)#3", "click BtnDownload#1", "wait 1", "click SliceToggle(Clone)#1", "click BtnLoad");
        // The editor must open with the texture tool on and the wall unpainted, because the size
        // checks below start from that state.
        Assert.Contains("[Toggle on] BtnUseTexture", run.Screen);
        Assert.Contains("Wall texture none", run.Screen);
    }

    /// <summary>
    /// Also fails if any exception text reached the screen dump, so every size check is a crash
    /// check too.
    /// </summary>
    static void Has(AppRun run, string wall, string floor)
    {
        Assert.Contains("Wall texture " + wall, run.Screen);
        Assert.Contains("Floor texture " + floor, run.Screen);
        Assert.DoesNotContain("Exception", run.Screen);
    }

    // Textures: by tap (a painted waist-line strip keeps its centre, so a tap just below it lands on it again), to the
    // whole group, by dragging the thumbnail, undone, then turned and moved.
    [Fact]
    public void PaintsSurfacesAndUndoes()
    {
        using (var run = new AppRun())
        {
            OpenEditor(run);
            run.Do("click BtnUse", "tapobj Floor");
            Has(run, "none", "8x8");
            run.Do("tapobj Strip", "click SortToggle(Clone)#2", "click BtnUse", "tap 960 690");
            Assert.Contains("Strip texture 16x8", run.Screen);
            Has(run, "none", "8x8");
            // With the group toggle on, painting the floor also gives the wall the 16x8 texture.
            // One undo then puts back only the floor's 8x8.
            run.Do("click TogUseInGroup", "click BtnUse", "tapobj Floor");
            Has(run, "16x8", "16x8");
            run.Do("click BtnUndo");
            Has(run, "16x8", "8x8");
            // Group painting is off before the drag, so dropping the 8x8 thumbnail changes the
            // wall alone, and undo returns it to 16x8.
            run.Do("click TogUseInGroup", "click SortToggle(Clone)#1", "drag BtnUse -600 -250");
            Has(run, "8x8", "8x8");
            run.Do("click BtnUndo");
            Has(run, "16x8", "8x8");
            run.Do("click BtnRotateTexture", "tapobj Wall");
            Has(run, "16x8", "8x8");
            run.Do("click BtnMoveTexture", "drag Wall 80 40");
            Has(run, "16x8", "8x8");
        }
    }

    // Pieces: placed on the wall, resized, stacked over another, raised, deleted; a tap picks the top one; gone with
    // the editor.
    [Fact]
    public void PlacesResizesRestacksAndDeletesPieces()
    {
        using (var run = new AppRun())
        {
            OpenEditor(run);
            run.Do("click BtnUsePiece", "tapobj Wall");
            Assert.Contains("[Input] FieldW: 600", run.Screen);
            Assert.Contains("[Input] FieldH: 600", run.Screen);
            run.Do("type FieldW 300");
            Assert.Contains("[Slider] SliderW: 300", run.Screen);
            // The second tap places another piece at the default 600 width. The taps below expect
            // this newer piece to cover the resized one where both lie.
            run.Do("tap 1010 596");
            Assert.Equal(2, Regex.Matches(run.Screen, "Piece1\\(Clone\\) texture").Count);
            Assert.Contains("[Input] FieldW: 600", run.Do("tap 970 596"));
            Assert.Contains("[Input] FieldW: 300", run.Do("tap 940 596"));
            // BtnUp raises the selected 300-wide piece, so the same tap now picks it over the
            // 600-wide one.
            run.Do("click BtnUp");
            Assert.Contains("[Input] FieldW: 300", run.Do("tap 970 596"));
            run.Do("click BtnDelete");
            Assert.Single(Regex.Matches(run.Screen, "Piece1\\(Clone\\) texture"));
            Assert.Contains("[Input] FieldW: 600", run.Do("tap 970 596"));
            Assert.DoesNotContain("Piece1(Clone)", run.Do("click BtnExitEdit"));
        }
    }

    // Processing: the patterns updated (a file the server lacks is not saved), a product flipped upside down, turned
    // and laid out as a mirrored pattern, saved and selected for painting.
    [Fact]
    public void ProcessesAMirroredPattern()
    {
        using (var run = new AppRun(false))
        {
            // One mask file is removed from the served copy, so its request gets a 404 and the
            // update must keep the served files and skip that one.
            string web = run.CopyContent();
            File.Delete(Path.Combine(web, "res/mask/2/crack.png"));
            run.StartServer(web);
            OpenEditor(run);
            run.Do("click BtnProcess");
            Assert.Contains("[Button-] BtnSave", run.Screen);
            run.WaitServer("GET app.example/web/res/mask/2/crack.png 404");
            Assert.Contains("Text: 花片更新完成", run.Do("show"));
            Assert.True(File.Exists(Path.Combine(run.PersistentPath, "res/mask/2/mask.png")));
            Assert.False(File.Exists(Path.Combine(run.PersistentPath, "res/mask/2/crack.png")));
            run.Do("click BtnClose", "click SortToggle(Clone)#2", "click BtnUse");
            Assert.Contains("[Image] ProductImg 16x8", run.Screen);
            Assert.Contains("[Image] PreviewImg 8x8", run.Screen);
            // The assertions expect the vertical flip to keep 16x8 and the clockwise quarter turn
            // to swap it to 8x16.
            run.Do("click BtnVertOverturn", "click BtnRotateCW90");
            Assert.Contains("[Image] ProductImg 8x16", run.Screen);
            Assert.Contains("[Image] PreviewImg 4x16", run.Screen);
            // Each mirror toggle resizes the preview. The cross toggle, clicked last, decides the
            // saved pattern, which is why the helper below composes only the cross.
            Assert.Contains("[Image] PreviewImg 8x8", run.Do("click TogHoriMirror"));
            Assert.Contains("[Image] PreviewImg 6x12", run.Do("click TogCrossMirror"));
            run.Do("click BtnSave");
            Assert.DoesNotContain("ProductImg", run.Screen);
            Assert.Contains("[Image] Thumb 75x150", run.Screen);
            Assert.Equal(2, Directory.GetFiles(Path.Combine(run.PersistentPath, "product_mirror")).Length);
            // Replays the flip, the turn and the cross composition on the pack's original image in
            // the same order. Equal PNG bytes show that the saved pattern was built this way.
            var helper = new ProductMirrorHelper { MixedTexture = new Texture2D(2, 2) };
            helper.MixedTexture.LoadImage(File.ReadAllBytes(Path.Combine(run.PersistentPath, "res/product/1/i/101.jpg")));
            helper.VertOverturn();
            helper.RotateCW();
            helper.ComposeCross();
            Assert.Equal(helper.ComposedTexture.EncodeToPNG(), File.ReadAllBytes(Directory.GetFiles(Path.Combine(run.PersistentPath, "product_mirror"), "*.png").Single()));
            run.Do("tapobj Wall");
            // The wall takes the saved 6x12 pattern, the size the preview showed. The floor was
            // never painted in this run, so it stays without a texture.
            Has(run, "6x12", "none");
        }
    }
}
