/// <summary>
/// Holds one scene entry from an online list, with model and model_android paths, three type
/// fields, a version string and a guest flag.
/// </summary>
public class OnlineSceneTPData {
    public OnlineSceneTPData() {
    }

    public int id { set; get; }

    public string name { set; get; }

    public string thumb { set; get; }

    public string model { set; get; }

    public string model_android { set; get; }

    public int type1 { set; get; }

    public int type2 { set; get; }

    public int type3 { set; get; }

    public string version { set; get; }

    public bool guest_useable { set; get; }
}
