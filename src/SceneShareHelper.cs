/*
 * Runs a share flow for one scene. A share bar picks WeChat friend or moment, and a confirm popup
 * collects company, contact, comment and customer. Each surface image is then loaded in turn and
 * packed side by side into one texture. That texture is uploaded as JPEG with the form fields,
 * followed by the scene thumbnail. The returned id builds the share link sent to the platform and
 * recorded through the proxies. ShareScene must supply the data before confirming, since composing
 * reads it, and Close ends the flow by destroying the component.
 */
using System.Collections;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// 场景分享辅助类（合成图片、上传服务器）
/// </summary>
public class SceneShareHelper : MonoBehaviour
{
    private MySceneData data;
    private Texture2D composedTex;
    /// <summary>
    /// Handle of the pending Res texture load; 0 means none, and it is stopped before another load
    /// starts or on close.
    /// </summary>
    private int taskCookie;
    private SharePlatform sharePlatform;
    /// <summary>
    /// Handle of the progress overlay; while it is non-zero, Update refreshes the overlay each
    /// frame, and Upload resets it to 0 when done.
    /// </summary>
    private int progressCookie;
    private UnityWebRequest uploadRequest;
    private UnityWebRequest thumbUploadRequest;
    private string companyName;
    private string contactNum;
    private string descContent;
    private CustomerData relateCustomer;

    // 当前分割的插满某图片索引
    int processIdx = -1;
    /// <summary>
    /// Each surface is scaled to a tileWidth square and placed at x = index * tileWidth in the
    /// composite.
    /// </summary>
    int tileWidth = 1024;

    /// <summary>
    /// Progress weights for composing, scene upload and thumbnail upload; they add up to 1.
    /// </summary>
    float composeProgressWeight = 0.6f;
    float sceneUploadProgressWeight = 0.3f;
    float thumbUploadProgressWeight = 0.1f;

    void Start()
    {
        DisplayShareBar();
    }

    void Update()
    {
        if (progressCookie != 0)
        {
            showProgess();
        }
    }

    void DisplayShareBar()
    {
        var shareBarPrefab = Resources.Load<GameObject>("Share/ShareBar");

        var shareBar = GameObject.Instantiate<GameObject>(shareBarPrefab, UILayers.UpOverPopupLayer,false);
        // CloseCallback is set to Close, so closing the bar this way ends the whole flow.
        var cwoi = shareBar.AddComponent<CloseWhenOutInteract>();
        cwoi.CloseCallback = Close;

        var weChatFriendBtn = shareBar.transform.Find("BtnWechatFriend").GetComponent<Button>();
        weChatFriendBtn.onClick.AddListener(() =>
        {
            // If CheckToTipGuest returns true, the flow ends instead of sharing.
            if (!Authority.CheckToTipGuest())
            {
                sharePlatform = SharePlatform.WECHAT;
                DisplayInfoConfirm();
                Destroy(shareBar);
            }
            else
            {
                Close();
            }
        });

        var weChatMomentBtn = shareBar.transform.Find("BtnWechatMoment").GetComponent<Button>();
        weChatMomentBtn.onClick.AddListener(() =>
        {

            if (!Authority.CheckToTipGuest())
            {
                sharePlatform = SharePlatform.WECHAT_MOMENT;
                DisplayInfoConfirm();
                Destroy(shareBar);
            }
            else
            {
                Close();
            }
        });

        var cancelBtn = shareBar.transform.Find("BtnCancel").GetComponent<Button>();
        cancelBtn.onClick.AddListener(() =>
        {
            Destroy(shareBar);
            Close();
        });
    }

    void DisplayInfoConfirm()
    {
        var confirm = PopUpMgr.getInstance().PopUp("Resources/Share/ShareInfoConfirm", true) as ShareInfoConfirm;
        // companyName is set only on confirm, so closing without confirming ends the flow, while
        // closing after confirming leaves composing running.
        confirm.CloseCallback = (win)=>
        {
            if (companyName == null)
            {
                Close();
            }
        };

        // Sign data and the chosen customer are kept for the upload form and the share record.
        confirm.ConfirmCallback = (signData)=>
        {
            companyName = signData.name;
            contactNum = signData.contact;
            descContent = signData.comment;
            relateCustomer = confirm.customerData;
            CheckToShare();
        };
    }

    /// <summary>
    /// Stores the scene to share and stops any pending load; composing starts only after the user
    /// confirms.
    /// </summary>
    public void ShareScene(MySceneData data)
    {
        this.data = data;

        if (taskCookie != 0)
        {
            Res.StopAsyncTask(taskCookie);
        }

    }

    private void CheckToShare()
    {
        if (progressCookie != 0)
        {
            LoadingUtil.CloseLoading(progressCookie);
        }

        // Any earlier overlay is closed first, so only one progress handle is tracked.
        progressCookie = LoadingUtil.ShowProgressLoading("正在合成分享数据", true);

        // A load still pending from an earlier confirm is stopped, so only one chain composes.
        if (taskCookie != 0)
        {
            Res.StopAsyncTask(taskCookie);
        }

        // Reset to -1 so the pre-increment in ComposeSurface starts at surface 0.
        processIdx = -1;

        // The texture is wide enough for six tiles. A texture destroyed by an earlier Upload
        // compares equal to null in Unity, so a fresh one is made.
        if (composedTex == null)
            composedTex = new Texture2D(tileWidth * 6, tileWidth) { wrapMode = TextureWrapMode.Clamp };

        ComposeSurface();
    }

    void ComposeSurface()
    {
        // Loads surfaces one at a time. Each load callback writes its tile, then either starts the
        // next load or, after index surfaceNames.Length - 1, applies the texture and starts the
        // upload. With tileWidth 1024, surface 2 lands at x = 2048.
        processIdx++;
        Debug.Log("Composing share Surface,Process: " + processIdx);
        
        taskCookie = Res.LoadTexture2DAsync(FileUtil.GetPersistantFileURL(data.SurfaceURIs[processIdx]), (texture) =>
        {
            // 压缩、合成
            TextureUtil.ScaleTexture(texture, ref composedTex, tileWidth, tileWidth, processIdx * tileWidth);

            // 执行下一个合成步骤
            if (processIdx >= MySceneData.surfaceNames.Length - 1)
            {
                composedTex.Apply();

                StartCoroutine(Upload());
            }
            else
            {
                ComposeSurface();
            }
        });
    }

    IEnumerator Upload()
    {
        // Encodes the whole composite as JPEG at quality 90.
        var bytes = composedTex.EncodeToJPG(90);

        WWWForm formDatas = new WWWForm();
        formDatas.AddField("template_id", data.template_id.ToString());
        formDatas.AddField("name", data.name);
        formDatas.AddField("desc", descContent);
        formDatas.AddField("tel", contactNum);
        formDatas.AddField("company_name", companyName);
        formDatas.AddBinaryData("texture", bytes, "texture.jpg", "image/jpg");

        uploadRequest = UnityWebRequest.Post(Config.WebHost + "upload_scene.php", formDatas);
        yield return uploadRequest.SendWebRequest();

        // The thumbnail goes up only after the scene upload finishes, whether or not that upload
        // succeeded; File.ReadAllBytes throws if the file is missing.
        var thumbBytes = System.IO.File.ReadAllBytes(FileUtil.GetPersistantFilePath(data.thumb));
        formDatas = new WWWForm();
        formDatas.AddField("owner_id", Authority.GetAuthInfo().uid);
        formDatas.AddField("type", "1");
        formDatas.AddBinaryData("texture", thumbBytes, "texture.jpg", "image/jpg");

        thumbUploadRequest = UnityWebRequest.Post(Config.Api + "upload_myimg.php", formDatas);
        yield return thumbUploadRequest.SendWebRequest();

        // Stays empty when the thumbnail upload fails or its reply has no readable img field, and
        // is passed on as is.
        string thumbFileURI = string.Empty;

        if (HttpUtil.IsRequestSuccess(thumbUploadRequest))
        {
            Debug.Log("SceneShareHelper/Upload() " + thumbUploadRequest.downloadHandler.text);

            // 成功
            try
            {
                var json = Newtonsoft.Json.Linq.JObject.Parse(thumbUploadRequest.downloadHandler.text);
                thumbFileURI = json["img"].ToString();
            }
            catch (System.Exception)
            {
            }
        }

        LoadingUtil.CloseLoading(progressCookie);
        // Setting this to zero stops Update from refreshing the overlay.
        progressCookie = 0;

        bytes = null;

        // The composite is no longer needed once it has been encoded.
        Destroy(composedTex);

        Debug.Log(uploadRequest.downloadHandler.text);

        if (uploadRequest.isHttpError || uploadRequest.isNetworkError)
        {
            Alert.Create("分享资源创建失败:" + uploadRequest.error + "\n" + "response:" +
                         uploadRequest.downloadHandler.text);
            Close();
        }
        else
        {
            // The scene reply is read as URL parameters and must carry an id, which becomes the
            // share id.
            var paramDic = HttpUtil.ParseURLParameters(uploadRequest.downloadHandler.text);

            if (!paramDic.ContainsKey("id"))
            {
                Alert.Create("分享资源创建失败:" + "返回参数错误" + uploadRequest.downloadHandler.text);
                Close();
            }
            else
            {
                data.share_id = paramDic["id"];

                var pScene = Facade.Instance.RetrieveProxy("SceneProxy") as SceneProxy;
                // Links the local scene to its share id before sharing.
                pScene.RelateShareId(data.id, data.share_id);

                Share(data.share_id, thumbFileURI);
            }
        }

        // Close only marks the component for destruction at the end of the frame, so these
        // disposals still run in this step.
        uploadRequest.Dispose();
        uploadRequest = null;
        thumbUploadRequest.Dispose();
        thumbUploadRequest = null;
    }

    void showProgess()
    {
        // Composing counts processIdx over the last index. With six surface names and processIdx
        // 3, this gives 3 / 5 * 0.6 = 0.36, plus upload progress weighted 0.3 and 0.1.
        var progress = ((float)processIdx / (MySceneData.surfaceNames.Length - 1)) * composeProgressWeight;

        if (uploadRequest != null)
        {
            progress += uploadRequest.uploadProgress * sceneUploadProgressWeight;
        }

        if (thumbUploadRequest != null)
        {
            progress += thumbUploadRequest.uploadProgress * thumbUploadProgressWeight;
        }

        LoadingUtil.UpdateProgress(progressCookie, progress);
    }

    // 平台处理分享
    void Share(string shareId, string thumbFileURI)
    {
        // The share link is the web host page kr.php with the share id as a query parameter.
        var shareLink = Config.WebHost + "kr.php?id=" + shareId;

        // Both WeChat targets send the link, scene name and local thumbnail path; NONE sends
        // nothing, but the share is still recorded.
        switch (sharePlatform)
        {
            case SharePlatform.WECHAT:
                Debug.Log(FileUtil.GetPersistantFilePath(data.thumb),this);
                PlatformAPI.ShareToWechat(shareLink, "share_scene", data.name, "效果图", FileUtil.GetPersistantFilePath(data.thumb));

                break;
            case SharePlatform.WECHAT_MOMENT:
                PlatformAPI.ShareToWechatMoment(shareLink, "share_scene", data.name, "效果图", FileUtil.GetPersistantFilePath(data.thumb));
                break;
        }

        // Records the share with customer, company, platform and uploaded thumbnail URI, then ends
        // the flow.
        var pShareRemote = Facade.Instance.RetrieveProxy("ShareRemoteProxy") as ShareRemoteProxy;
        pShareRemote.AddShare(data, relateCustomer, companyName,sharePlatform, thumbFileURI);
        Close();
    }

    void Close()
    {
        // Stops any pending load, then removes this component.
        if (taskCookie != 0)
        {
            Res.StopAsyncTask(taskCookie);
        }

        Destroy(this);
    }

    private void OnDestroy()
    {
        // Frees assets no longer referenced once the helper is gone.
        Resources.UnloadUnusedAssets();
    }
}
