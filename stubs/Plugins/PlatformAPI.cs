// Stand-in for PlatformAPI, the bridge to the native WeChat SDK: it shares nothing and prints the
// platform, link, title, description and thumbnail file it was given.
using UnityEngine;

public static class PlatformAPI
{
    public static void ShareToWechat(string url, string tag, string title, string desc, string thumbPath)
    {
        Print("friend", url, title, desc, thumbPath);
    }

    public static void ShareToWechatMoment(string url, string tag, string title, string desc, string thumbPath)
    {
        Print("moment", url, title, desc, thumbPath);
    }

    static void Print(string platform, string url, string title, string desc, string thumbPath)
    {
        Debug.Log("WeChat share (" + platform + "): url=" + url + " title=" + title + " desc=" + desc + " thumb=" + thumbPath);
    }
}
