/*
 * Holds global client settings and fetches a remote config at startup. Init requests the config
 * and records the server timestamp together with the local clock reading at that moment; when the
 * request fails it switches to offline mode. GetServerTime then extrapolates server time from
 * those two values.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class Config {
    public static string ver = "0.5.3";
    public static string WebHost = "http://app.example/web/";
    public const string ServerHost = "http://app.example/server/";
    public static string Api = "http://app.example/server/api/";
    public static string AuthApi {
        get{
            return Api + "auth.php";
        }
    }

    public static bool offLineMode = false;

    public static string MaskTextureJson = WebHost + "config/mask_texture.json";

    public static ScreenOrientation screenOrientation;

    public static void Init(Action callback){
        
        // The current timestamp in the query makes each request URL distinct. The callback runs on
        // both success and failure.
        HttpUtil.Send(WebHost + "config/config.php?v=" + TimeUtil.GetTimestamp(), null, (int reqId, UnityWebRequest request) => {
            if (HttpUtil.IsRequestSuccess(request)){
                var json = JObject.Parse(request.downloadHandler.text);
                MaskTextureJson += "?v=" + json["MaskTextureJsonVer"];
                JToken timestampToken;
                json.TryGetValue("serverTimestamp", out timestampToken);
                if (timestampToken != null){
                    serverTimestamp = (long)timestampToken;
                }
                playerTime = (long)Time.realtimeSinceStartup;
            }else {
                offLineMode = true;
            }
            callback();
        });
    }

    public static long serverTimestamp = 0;
    public static long playerTime = 0;

    public static DateTime GetServerTime(){
        if (offLineMode || serverTimestamp == 0){
            return DateTime.Now;
        }
        
        DateTime start = new DateTime(1970, 1, 1);
        DateTime nowTime = start.AddHours(8);
        // Elapsed local seconds are added to the server timestamp. With serverTimestamp 1000,
        // playerTime 50 and 80 seconds since startup, the result is 1030 seconds after the epoch
        // that was shifted by eight hours.
        nowTime = nowTime.AddSeconds(serverTimestamp + ((long)Time.realtimeSinceStartup - playerTime));

        return nowTime;
    }
}
