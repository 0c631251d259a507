using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Asynchronous texture loads, each known by a cookie that is never 0. The callback runs on the
/// main thread with a new texture owned by the caller.
/// </summary>
public static class Res {
    private static int cookieIncress = 0;
    private static HashSet<int> runningTasks = new HashSet<int>();

    public static int LoadTexture2DAsync(string url, Action<Texture2D> callback) {
        return StartLoad(url, callback, true);
    }

    /// <summary>
    /// fullPath is a file system path, not a URL.
    /// </summary>
    public static int ReadTexture2DFromFileAsync(string fullPath, Action<Texture2D> callback, bool mipChain) {
        return StartLoad("file://" + fullPath, callback, mipChain);
    }

    /// <summary>
    /// The callback of a stopped task never runs; finished or unknown cookies are ignored.
    /// </summary>
    public static void StopAsyncTask(int cookie) {
        runningTasks.Remove(cookie);
    }

    private static int StartLoad(string url, Action<Texture2D> callback, bool mipChain) {
        int cookie = ++cookieIncress;
        runningTasks.Add(cookie);
        FrameWork.Instace.StartCoroutine(Load(cookie, url, callback, mipChain));
        return cookie;
    }

    private static IEnumerator Load(int cookie, string url, Action<Texture2D> callback, bool mipChain) {
        UnityWebRequest request = UnityWebRequest.Get(url);
        yield return request.SendWebRequest();
        if (!runningTasks.Remove(cookie)) {
            request.Dispose();
            yield break;
        }
        if (!HttpUtil.IsRequestSuccess(request)) {
            Debug.LogError("Texture load failed: " + url + " " + request.error);
            request.Dispose();
            yield break;
        }
        Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, mipChain);
        texture.LoadImage(request.downloadHandler.data);
        request.Dispose();
        callback(texture);
    }
}
