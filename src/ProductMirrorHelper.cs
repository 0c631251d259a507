/*
 * Holds the picture being edited and builds mirrored composites from it. LoadTexture fetches the
 * picture asynchronously into MixedTexture. Rotate and flip calls turn it into a BlockInfo of
 * pixels, which replaces MixedTexture, while angle records the net rotation. The Compose methods
 * draw shrunken, flipped copies of MixedTexture into the blocks of a new ComposedTexture. Save
 * writes the composite and a thumbnail to persistent storage and registers them through
 * MyPatternProxy, with GetComposedTextureSize scaling the composite back to the picture's recorded
 * dimensions.
 */
using PureMVC.Patterns;
using UnityEngine;

public class ProductMirrorHelper {

    /// <summary>
    /// Working copy with every rotation and flip applied; each change replaces the texture rather
    /// than editing it.
    /// </summary>
    public Texture2D MixedTexture;
    /// <summary>
    /// Last composite built from MixedTexture; each Compose call destroys and rebuilds it.
    /// </summary>
    public Texture2D ComposedTexture;
    int angle; //顺时针旋转为负，逆时针为正
    /// <summary>
    /// Data of the loaded picture; its recorded width and height, not the texture's, size the saved
    /// pattern.
    /// </summary>
    ITextureData activedData;

    /// <summary>
    /// Scale the last Compose call shrank MixedTexture by; GetComposedTextureSize divides by it to
    /// undo the shrink.
    /// </summary>
    float composedScale = 1;

    /// <summary>
    /// Pixels in the bottom-row-first order that SetPixels takes, plus their width and height, so a
    /// result can become a whole texture or one block of a composite.
    /// </summary>
    public struct BlockInfo {
        public Color[] colors;
        public int w;
        public int h;
    }

    public void ResetHelper() {
        angle = 0;
        if (MixedTexture != null) {
            Object.Destroy(MixedTexture);
            MixedTexture = null;
        }
        if (ComposedTexture != null) {
            Object.Destroy(ComposedTexture);
            ComposedTexture = null;
        }
    }

    public void LoadTexture(ITextureData data, System.Action callback) {
        // Frees the textures of any previous picture before the new load replaces them; the new
        // picture starts unturned.
        ResetHelper();
        activedData = data;
        // The callback runs after MixedTexture is set, so the caller can use it at once.
        Res.LoadTexture2DAsync(FileUtil.GetPersistantFileURL(data.img), (Texture2D texture) => {
            MixedTexture = texture;
            callback();
        });
    }

    public void RotateCW() {
        // The net rotation feeds GetComposedTextureSize, which swaps the recorded width and height
        // after an odd number of quarter turns.
        angle -= 90;

        UpdateMixedTexture(RotateCW(MixedTexture));
    }

    public void RotateCCW() {
        angle += 90;

        UpdateMixedTexture(RotateCCW(MixedTexture));
    }

    public void HoriOverturn() {
        UpdateMixedTexture(HoriOverturn(MixedTexture));
    }

    public void VertOverturn() {
        UpdateMixedTexture(VertOverturn(MixedTexture));
    }

    public void CrossOverturn() {
        UpdateMixedTexture(CrossOverturn(MixedTexture));
    }

    void UpdateMixedTexture(ProductMirrorHelper.BlockInfo info) {
        var t = MixedTexture;

        // A new texture is made because a rotation can swap width and height; the old one is
        // destroyed only after the field points at its replacement.
        MixedTexture = new Texture2D(info.w, info.h, TextureFormat.ARGB32, true);
        MixedTexture.SetPixels(info.colors);
        MixedTexture.Apply();
        GameObject.Destroy(t);
    }

    /// <summary>
    /// Output pixel (x, y) takes source pixel (w-1-y, x), a quarter turn clockwise. For a 4x2
    /// source the result is 2x4, and output (0,0) comes from source (3,0), the bottom-right corner.
    /// </summary>
    public ProductMirrorHelper.BlockInfo RotateCW(Texture2D source) {
        int w = source.width;
        int h = source.height;

        int w1 = h;
        int h1 = w;

        Color[] colors = new Color[w1 * h1];

        int j1 = 0;
        for (int i = w - 1; i > -1; i--) {
            int j2 = 0;
            for (int j = 0; j < h; j++) {
                colors[j1 * w1 + j2] = source.GetPixel(i, j);
                j2++;
            }
            j1++;
        }

        return new ProductMirrorHelper.BlockInfo() { colors = colors, w = w1, h = h1 };
    }

    /// <summary>
    /// Output pixel (x, y) takes source pixel (y, h-1-x), a quarter turn counterclockwise; for a
    /// 4x2 source, output (0,0) comes from source (0,1), the top-left corner.
    /// </summary>
    public ProductMirrorHelper.BlockInfo RotateCCW(Texture2D source) {
        int w = source.width;
        int h = source.height;

        int w1 = h;
        int h1 = w;

        Color[] colors = new Color[w1 * h1];

        int j1 = 0;
        for (int i = 0; i < w; i++) {
            int j2 = 0;
            for (int j = h - 1; j > -1; j--) {
                colors[j1 * w1 + j2] = source.GetPixel(i, j);
                j2++;
            }
            j1++;
        }

        return new ProductMirrorHelper.BlockInfo() { colors = colors, w = w1, h = h1 };
    }

    /// <summary>
    /// Samples bilinearly at normalized coordinates i/w1 and j/h1, and writes to index
    /// row*w1+column. Sizes truncate: a 101x61 source at 0.5 gives 50x30, and output pixel (10,5)
    /// samples at (0.2, 0.1667).
    /// </summary>
    public ProductMirrorHelper.BlockInfo ScaleTexture(Texture2D source, float scale) {
        int w = source.width;
        int h = source.height;

        int w1 = (int)(w * scale);
        int h1 = (int)(h * scale);

        Color[] colors = new Color[w1 * h1];

        int j1 = 0;
        for (int i = 0; i < w1; i++) {
            int j2 = 0;
            for (int j = 0; j < h1; j++) {
                colors[j2 * w1 + j1] = source.GetPixelBilinear(((float)i / w1), ((float)j / h1));
                j2++;
            }
            j1++;
        }

        return new ProductMirrorHelper.BlockInfo() { colors = colors, w = w1, h = h1 };
    }

    /// <summary>
    /// 垂直镜像（x轴不变）
    /// </summary>
    public ProductMirrorHelper.BlockInfo HoriOverturn(Texture2D source, float scale = 1) {
        // Samples like ScaleTexture but fills output columns from right to left, so output column
        // x comes from source column w1-1-x, a left-right flip. The scale lets the Compose methods
        // shrink and flip in one pass.
        int w = source.width;
        int h = source.height;

        int w1 = (int)(w * scale);
        int h1 = (int)(h * scale);

        Color[] colors = new Color[w1 * h1];

        int j1 = 0;
        for (int i = w1 - 1; i > -1; i--) {
            int j2 = 0;
            for (int j = 0; j < h1; j++) {
                colors[j2 * w1 + j1] = source.GetPixelBilinear((float)i / w1, (float)j / h1);
                j2++;
            }
            j1++;
        }

        return new ProductMirrorHelper.BlockInfo() { colors = colors, w = w1, h = h1 };
    }

    /// <summary>
    /// 水平镜像（y轴不变）
    /// </summary>
    public ProductMirrorHelper.BlockInfo VertOverturn(Texture2D source, float scale = 1) {
        // Output row y comes from source row h1-1-y, flipping the picture top to bottom at the
        // given scale.
        int w = source.width;
        int h = source.height;

        int w1 = (int)(w * scale);
        int h1 = (int)(h * scale);

        Color[] colors = new Color[w1 * h1];

        int j1 = 0;
        for (int i = 0; i < w1; i++) {
            int j2 = 0;
            for (int j = h1 - 1; j > -1; j--) {
                colors[j2 * w1 + j1] = source.GetPixelBilinear((float)i / w1, (float)j / h1);
                j2++;
            }
            j1++;
        }

        return new ProductMirrorHelper.BlockInfo() { colors = colors, w = w1, h = h1 };
    }

    /// <summary>
    /// Reverses both axes, which amounts to a half turn.
    /// </summary>
    public ProductMirrorHelper.BlockInfo CrossOverturn(Texture2D source, float scale = 1) {
        int w = source.width;
        int h = source.height;

        int w1 = (int)(w * scale);
        int h1 = (int)(h * scale);

        Color[] colors = new Color[w1 * h1];

        int j1 = 0;
        for (int i = w1 - 1; i > -1; i--) {
            int j2 = 0;
            for (int j = h1 - 1; j > -1; j--) {
                colors[j2 * w1 + j1] = source.GetPixelBilinear((float)i / w1, (float)j / h1);
                j2++;
            }
            j1++;
        }

        return new ProductMirrorHelper.BlockInfo() { colors = colors, w = w1, h = h1 };
    }

    /// <summary>
    /// Builds a w by 2h texture at half size, with the top-to-bottom flip in rows 0 to h-1 and the
    /// plain copy above, so the halves mirror about the middle. Every block uses the same truncated
    /// w and h, so each array has exactly the w*h pixels SetPixels expects; a 501x301 picture gives
    /// 250x300.
    /// </summary>
    public void ComposeVertical() {
        if (ComposedTexture != null) {
            GameObject.Destroy(ComposedTexture);
        }

        composedScale = 0.5f; //缩小尺寸

        int w = (int)(MixedTexture.width * composedScale);
        int h = (int)(MixedTexture.height * composedScale);

        ComposedTexture = new Texture2D(w, h * 2, TextureFormat.ARGB32, true);
        ComposedTexture.SetPixels(0, 0, w, h, VertOverturn(MixedTexture, composedScale).colors);
        ComposedTexture.SetPixels(0, h, w, h, ScaleTexture(MixedTexture, composedScale).colors);
        ComposedTexture.Apply();
    }

    /// <summary>
    /// Plain copy on the left and left-right flip on the right, giving a 2w by h texture at half
    /// size.
    /// </summary>
    public void ComposeHorizontal() {
        if (ComposedTexture != null) {
            GameObject.Destroy(ComposedTexture);
        }

        composedScale = 0.5f; //缩小尺寸

        int w = (int)(MixedTexture.width * composedScale);
        int h = (int)(MixedTexture.height * composedScale);

        ComposedTexture = new Texture2D(w * 2, h, TextureFormat.ARGB32, true);
        ComposedTexture.SetPixels(0, 0, w, h, ScaleTexture(MixedTexture, composedScale).colors);
        ComposedTexture.SetPixels(w, 0, w, h, HoriOverturn(MixedTexture, composedScale).colors);
        ComposedTexture.Apply();
    }

    public void ComposeCross() {
        if (ComposedTexture != null) {
            GameObject.Destroy(ComposedTexture);
        }

        // The smaller scale keeps the 2x2 grid close to the picture's size: each axis ends up 0.8
        // times the working image.
        composedScale = 0.4f; //缩小尺寸

        int w = (int)(MixedTexture.width * composedScale);
        int h = (int)(MixedTexture.height * composedScale);

        // Bottom-left holds the top-to-bottom flip, bottom-right the half turn, top-left the plain
        // copy and top-right the left-right flip, so each block mirrors its neighbours.
        ComposedTexture = new Texture2D(w * 2, h * 2, TextureFormat.ARGB32, true);
        ComposedTexture.SetPixels(0, 0, w, h, VertOverturn(MixedTexture, composedScale).colors);
        ComposedTexture.SetPixels(w, 0, w, h, CrossOverturn(MixedTexture, composedScale).colors);
        ComposedTexture.SetPixels(0, h, w, h, ScaleTexture(MixedTexture, composedScale).colors);
        ComposedTexture.SetPixels(w, h, w, h, HoriOverturn(MixedTexture, composedScale).colors);
        ComposedTexture.Apply();
    }

    public Vector2 GetComposedTextureSize() {
        int w = activedData.width;
        int h = activedData.height;
        // C# % keeps the sign, so -90 % 180 is -90; Abs covers both turning directions, and 270 %
        // 180 gives 90.
        if (Mathf.Abs(angle % 180) == 90) {
            w = activedData.height;
            h = activedData.width;
        }

        // Recorded size times the composite-to-working ratio, divided by the scale. Recorded
        // 1000x600, working 500x300, vertical composite 250x300 at 0.5: x = 1000*250/500/0.5 =
        // 1000, y = 600*300/300/0.5 = 1200. The first multiply and divide are integer math and
        // truncate.
        return new Vector2 {
            x = (int)(w * ComposedTexture.width / MixedTexture.width / composedScale),
            y = (int)(h * ComposedTexture.height / MixedTexture.height / composedScale)
        };
    }

    public int Save() {
        if (ComposedTexture == null || MixedTexture == null) {
            return 0;
        }

        // One timestamp names both the thumbnail and the full image.
        var name = TimeUtil.GetTimestamp().ToString();
        var thumb = TextureUtil.ScaleTexture(ComposedTexture, 150, 150, TextureUtil.ScaleMode.FIT_SHORT);

        var thumbImg = "product_mirror/" + name + "_thumb.jpg";
        var img = "product_mirror/" + name + ".png";

        // The PNG is written only if the JPG thumbnail saved; the thumbnail texture is destroyed
        // either way.
        var result = FileUtil.SaveFile(FileUtil.GetPersistantFilePath(thumbImg), thumb.EncodeToJPG());
        Object.Destroy(thumb);
        if (result) {
            result = FileUtil.SaveFile(FileUtil.GetPersistantFilePath(img), ComposedTexture.EncodeToPNG());
        }

        if (result) {
            var size = GetComposedTextureSize();
            // Returns whatever id the proxy gives for the new pattern, sized in the picture's
            // recorded units.
            return (Facade.Instance.RetrieveProxy("MyPatternProxy") as MyPatternProxy).SavePattern(MaskTextureData.TYPE_PRODUCT_MIRROR, thumbImg, img, (int)size.x, (int)size.y);
        }

        return 0;
    }
}
