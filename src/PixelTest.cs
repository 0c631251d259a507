/*
 * Loads a texture from Resources, paints pixels whose blue channel is near a target value light
 * grey, and shows the result as a sprite; a pointer press samples the texture under the press into
 * the preview colour and logs how far its blue channel is from 0.1.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Newtonsoft.Json;
using System.IO;


public class PixelTest : MonoBehaviour, IPointerDownHandler {

    Texture2D texture;
    public Image image;
    public Image Preview;

    void Start() {
        texture = Resources.Load<Texture2D>("pavetemp");
        int i = 0;
        Color col = new Color(0.9f, 0.9f, 0.9f);
        for (int x = 0; x < texture.width; x++) {
            for (int y = 0; y < texture.height; y++) {
                // With i at 0 the target is 0, so any pixel with blue below 0.04 becomes 0.9 grey;
                // GetPixel and SetPixel need the texture to be readable.
                if (Mathf.Abs(texture.GetPixel(x, y).b - i * 0.1f) < 0.04f) {
                    texture.SetPixel(x, y, col);
                }
            }
        }
        texture.Apply();
        image.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    void Update() {

    }

    public void OnPointerDown(PointerEventData data) {
        var pos = data.pointerCurrentRaycast.screenPosition;
        // Screen pixel coordinates are used directly as texel coordinates, so the sample matches
        // the image only where they coincide.
        var col = texture.GetPixel((int)pos.x, (int)pos.y);
        Preview.color = col;

        int i = 1;
        Debug.Log(col.b + " " + (i * 0.1f));
        Debug.Log(Mathf.Abs(col.b - i * 0.1f));
    }

}
