using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the Downloading tab: the task's label and its progress.
/// </summary>
public class DownloadingItem : MonoBehaviour {
    public Text Label;
    public Text ProgressLabel;

    public DownloadTask task;

    /// <summary>
    /// The request can be swapped by DownloadTaskMgr.UpdateRequest, so it is read anew each time.
    /// </summary>
    public void UpdateTask() {
        float progress = task.WebRequest != null ? task.WebRequest.downloadProgress : task.Progress;
        Label.text = task.label;
        ProgressLabel.text = MathUtil.GetPercentValue(Mathf.Clamp01(progress));
    }
}
