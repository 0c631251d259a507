// Stand-in for the NativeGallery plug-in (device gallery picker): a pick waits for the player's
// "pick PATH" command and calls back with that path, or null when the pick is cancelled.
using UnityEngine;

public static class NativeGallery
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }

    public delegate void MediaPickCallback(string path);

    public static Permission GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*", int maxSize = -1)
    {
        Player.PickHandler = path => callback(path);
        return Permission.Granted;
    }
}
