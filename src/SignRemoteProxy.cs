/*
 * Syncs seller sign entries through RemoteProxy, using a sign.json cache per user uid and its own
 * endpoint.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class SignRemoteProxy : RemoteProxy<SalerSignData> {
    
    public new const string NAME = "SignRemoteProxy";

    public SignRemoteProxy() : base(NAME) {
    }

    /// <summary>
    /// The cache path depends on the uid, so each signed-in user has a separate file.
    /// </summary>
    protected override string GetListJsonURI() {
        return "user/" + Authority.GetAuthInfo().uid + "/sign.json";
    }

    protected override string API {
        get {
            return "http://api.example/server/api/sign.php";
        }
    }

}
