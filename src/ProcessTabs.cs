using System;
using UnityEngine.UI;
using PureMVC.Patterns;

/// <summary>
/// Processing pages; ProductMirrorEdit is the only one. A page ends processing by sending
/// CloseWithNewTexture upward with the new my_pattern id (0: nothing new).
/// </summary>
public class ProcessTabs : UIBase
{
    public Button BtnClose;
    public Action<int> ProcessCompleteCallback;

    void Awake()
    {
        // Closing without a result still calls back, with 0, so the editor takes drags again.
        BtnClose.onClick.AddListener(delegate() {
            CloseWithNewTexture(0);
        });
        // 更新加工用的花片
        (Facade.Instance.RetrieveProxy(MaskTextureProxy.NAME) as MaskTextureProxy).DownloadAll();
    }

    void CloseWithNewTexture(int id)
    {
        ProcessCompleteCallback(id);
        Close();
    }
}
