using UnityEngine;

public static class AllocUtil {
    /// <summary>
    /// Destroys the texture made at run time behind the sprite, and the sprite too when
    /// alsoSprite. Assets loaded from Resources carry their asset name and are left alone.
    /// </summary>
    public static void DestroyTexture(Sprite sprite, bool alsoSprite) {
        if (sprite == null) {
            return;
        }
        Texture2D texture = sprite.texture;
        if (texture != null && string.IsNullOrEmpty(texture.name)) {
            Object.Destroy(texture);
        }
        if (alsoSprite && string.IsNullOrEmpty(sprite.name)) {
            Object.Destroy(sprite);
        }
    }
}
