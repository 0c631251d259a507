using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

public static class HttpUtil {
    private static int reqIdIncress = 0;

    /// <summary>
    /// GET when data is null, otherwise a form POST of the data. The callback runs once the request
    /// is done, whether it succeeded or not.
    /// </summary>
    public static int Send(string url, Dictionary<string, string> data, Action<int, UnityWebRequest> callback) {
        int reqId = ++reqIdIncress;
        UnityWebRequest request = data == null ? UnityWebRequest.Get(url) : UnityWebRequest.Post(url, data);
        // Coroutines need a MonoBehaviour host, so the request runs on FrameWork.Instace.
        FrameWork.Instace.StartCoroutine(DoSend(reqId, request, callback));
        return reqId;
    }

    private static IEnumerator DoSend(int reqId, UnityWebRequest request, Action<int, UnityWebRequest> callback) {
        yield return request.SendWebRequest();
        if (callback != null) {
            callback(reqId, request);
        }
    }

    public static bool IsRequestSuccess(UnityWebRequest request) {
        return request.isDone && !request.isNetworkError && !request.isHttpError;
    }

    /// <summary>
    /// "a=1&amp;b=2" gives {a:1, b:2}; whitespace around the text and the parts is dropped.
    /// </summary>
    public static Dictionary<string, string> ParseURLParameters(string text) {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        foreach (string pair in text.Trim().Split('&')) {
            int index = pair.IndexOf('=');
            if (index > 0) {
                dic[Uri.UnescapeDataString(pair.Substring(0, index).Trim())] = Uri.UnescapeDataString(pair.Substring(index + 1).Trim());
            }
        }
        return dic;
    }
}
