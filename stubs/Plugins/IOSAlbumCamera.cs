// Stand-in for IOSAlbumCamera, the iOS photo-library bridge: no native picker; Instance exists
// without a scene object, and the base64 decode into a Texture2D is real.
using System;
using UnityEngine;

public class IOSAlbumCamera
{
    public static readonly IOSAlbumCamera Instance = new IOSAlbumCamera();

    public Action<string> CallBack_PickImage_With_Base64;

    public static Texture2D Base64StringToTexture2D(string base64)
    {
        Texture2D tex = new Texture2D(4, 4);
        tex.LoadImage(Convert.FromBase64String(base64));
        return tex;
    }
}
