using UnityEngine.Networking;

/// <summary>
/// 下载任务. A task made from a request takes its progress from the request; otherwise Progress
/// is kept current by DownloadTaskMgr.UpdateProgress. Setting Progress drops the request handed on
/// before, so the task shows what it was told last.
/// </summary>
public class DownloadTask {
    public int cookie;
    public string label;
    public UnityWebRequest WebRequest;
    float progress;
    public float Progress { get { return progress; } set { progress = value; WebRequest = null; } }
}
