using UnityEngine.Networking;

/// <summary>
/// 下载任务. A task made from a request takes its progress from the request; otherwise Progress
/// is kept current by DownloadTaskMgr.UpdateProgress.
/// </summary>
public class DownloadTask {
    public int cookie;
    public string label;
    public UnityWebRequest WebRequest;
    public float Progress;
}
