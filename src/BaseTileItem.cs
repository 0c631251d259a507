/*
 * Tile base that loads a thumbnail from a URL into Thumb and owns the texture behind it. A texture
 * larger than maxTexWidth by maxTexHeight is dropped and a bundled warning sprite is shown
 * instead. isEmbedTexture records that case, so the bundled sprite is never destroyed, either when
 * it is replaced or in OnDestroy.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BaseTileItem : MonoBehaviour
{
    public Image Thumb;

    public RectTransform MyRectTransform;

    private bool isEmbedTexture;

    public int maxTexWidth = 400;

    public int maxTexHeight = 300;

    public void LoadThumb(string URL)
    {
        this.Thumb.preserveAspect = true;
        this.StartCoroutine(this._LoadThumb(URL));
    }

    protected IEnumerator _LoadThumb(string URL)
    {
        WWW loader = new WWW(URL);
        yield return loader;
        if (loader.isDone)
        {
            if (!this.isEmbedTexture)
            {
                // Frees the previous downloaded thumbnail before replacing it.
                AllocUtil.DestroyTexture(this.Thumb.sprite, true);
            }
            // Each read of loader.texture makes a new texture, so it is read once.
            Texture2D texture = loader.texture;
            // With the defaults, 800×300 fails the width test and gets the warning sprite, while
            // 400×300 is kept.
            if (texture.width > this.maxTexWidth || texture.height > this.maxTexHeight)
            {
                this.isEmbedTexture = true;
                this.Thumb.sprite = Resources.Load<Sprite>("ImgSizeAlarm");
                Object.DestroyImmediate(texture);
            }
            else
            {
                this.isEmbedTexture = false;
                this.Thumb.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            loader.Dispose();
        }
    }

    private void OnDestroy()
    {
        if (!this.isEmbedTexture)
        {
            AllocUtil.DestroyTexture(this.Thumb.sprite, true);
        }
    }
}
