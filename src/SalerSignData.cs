using UnityEngine;

/// <summary>
/// 分享签名：name 是公司名称，contact 是联系方式，comment 是说明；属性名与服务器 JSON 一致。
/// </summary>
public class SalerSignData : IRemoteData
{
    public int id { get; set; }
    public string name { get; set; }
    public string contact { get; set; }
    public string comment { get; set; }
}
