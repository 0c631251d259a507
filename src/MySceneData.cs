/*
 * Describes a user scene whose images sit under MyScene/ followed by its flag. thumb gives the
 * thumbnail path, and SurfaceURIs gives the six face images in surfaceNames order.
 */
using UnityEngine;
using PureMVC.Patterns;

public class MySceneData : LocalSceneTPData {
    public MySceneData() {
        
    }

    public string flag { set; get; }
    public string thumb { get {
            return "MyScene/" + flag + "/thumb.jpg";
        } }

    public string share_id { set; get; }

    private string[] _surfaceURIs;
    public static readonly string[] surfaceNames = new string[] {"left", "front", "right", "back", "top", "bottom"};

    public string[] SurfaceURIs {
        get {
            // Built once, on the first read with a non-null flag, then cached; it is null while
            // flag is null. Example: flag s1 gives MyScene/s1/left.jpg first.
            if(_surfaceURIs == null && flag != null) {
                _surfaceURIs = new string[surfaceNames.Length];
                for (int i=0;i< surfaceNames.Length; i++) {
                    _surfaceURIs[i] = "MyScene/" + flag + "/" + surfaceNames[i] + ".jpg";
                }
            }
            return _surfaceURIs;
        }
    }
}
