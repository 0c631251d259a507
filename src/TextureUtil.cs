using UnityEngine;

public static class TextureUtil {
    public enum ScaleMode {
        // fit inside w x h, keeping the aspect (the smaller of the two ratios)
        FIT_SHORT
    }

    /// <summary>
    /// A new texture that fits inside w x h with the aspect of src kept. The caller owns it.
    /// </summary>
    public static Texture2D ScaleTexture(Texture2D src, int w, int h, ScaleMode mode) {
        float ratio = Mathf.Min((float)w / src.width, (float)h / src.height);
        int dstW = Mathf.Max(1, Mathf.RoundToInt(src.width * ratio));
        int dstH = Mathf.Max(1, Mathf.RoundToInt(src.height * ratio));
        Texture2D dst = new Texture2D(dstW, dstH, TextureFormat.RGBA32, false);
        dst.SetPixels(Resample(src, dstW, dstH));
        dst.Apply();
        return dst;
    }

    /// <summary>
    /// Resamples src to w x h and writes it into dst at (offsetX, 0). The caller calls Apply.
    /// </summary>
    public static void ScaleTexture(Texture2D src, ref Texture2D dst, int w, int h, int offsetX) {
        dst.SetPixels(offsetX, 0, w, h, Resample(src, w, h));
    }

    private static Color[] Resample(Texture2D src, int w, int h) {
        Color[] colors = new Color[w * h];
        for (int y = 0; y < h; y++) {
            for (int x = 0; x < w; x++) {
                colors[y * w + x] = src.GetPixelBilinear((x + 0.5f) / w, (y + 0.5f) / h);
            }
        }
        return colors;
    }
}
