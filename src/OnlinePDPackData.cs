/// <summary>
/// Holds one product pack entry from the online pack list, deserialized from JSON and passed to
/// ProductDownloadProxy.DownloadPack.
/// </summary>
public class OnlinePDPackData {
    public OnlinePDPackData() {
    }

    public int pack_id { set; get; }
    public string name { set; get; }
    public string thumb { set; get; }
    public string pack { set; get; }
    public int type1 { set; get; }
    public int type2 { set; get; }

    public bool guest_useable { set; get; }
}
