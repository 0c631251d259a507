/*
 * Lets the user pick a picture and turn it into a personal product. On Android the gallery picker
 * returns a path, the file is read asynchronously into mBuffer, and it is decoded into mTexture2D
 * through Loom's main-thread queue. displayTexture runs meanwhile, waiting for mTexture2D before
 * it opens the info editor. On iOS a base64 image arrives through IOSAlbumCamera's callback and
 * goes straight to the editor. Confirming writes a thumbnail and a size-capped image as JPGs and
 * adds the product to PersonalPDProxy.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PersonalPDUploadHelper : MonoBehaviour
{
    /// <summary>
    /// Tick count when a picture was picked, used by the timing logs. Ticks are 100 ns, so dividing
    /// a difference by 10000 gives milliseconds; 25,000,000 ticks give 2500.
    /// </summary>
    private long pickStartTicks;

    private byte[] mBuffer;

    private Texture2D mTexture2D;

    private void Awake()
    {
        IOSAlbumCamera.Instance.CallBack_PickImage_With_Base64 += OnPickImage;
    }

    public void SelectPicture()
    {
        AndroidPickImage();
    }

    private void Update()
    {
        // Puts the screen back to the configured orientation on any frame where it differs.
        if (Screen.orientation != Config.screenOrientation)
        {
            Screen.orientation = Config.screenOrientation;
        }
    }

    private void AndroidPickImage()
    {
        NativeGallery.Permission permission = NativeGallery.GetImageFromGallery(delegate (string path)
        {
            Debug.Log("Image path: " + path);
            // A null path means nothing was picked, and no loading indicator is shown.
            if (path != null)
            {
                pickStartTicks = DateTime.Now.Ticks;
                LoadingUtil.ShowSimpleLoading(base.transform as RectTransform, 1f);
                StartCoroutine(LoadTextureFromFile(path));
                // Runs at the same time as the file load; displayTexture waits until the decoded
                // picture is there.
                StartCoroutine(displayTexture());
            }
        }, string.Empty, "image/*", -1);
    }

    /// <summary>
    /// Loads the picture through a file URL with WWW and waits one more second. It opens the editor
    /// only when the load had no error.
    /// </summary>
    private IEnumerator LoadTexture(string path)
    {
        WWW imageLoader = new WWW("file://" + path);
        yield return imageLoader;
        yield return new WaitForSeconds(1f);
        if (imageLoader != null && string.IsNullOrEmpty(imageLoader.error))
        {
            Debug.Log("获取Texture：" + (DateTime.Now.Ticks - pickStartTicks) / 10000);
            ConfirmPDInfo(imageLoader.texture);
            Debug.Log("获取完Texture：" + (DateTime.Now.Ticks - pickStartTicks) / 10000);
            LoadingUtil.CloseSimleLoading(base.transform);
        }
    }

    private IEnumerator displayTexture()
    {
        yield return new WaitUntil(() => mTexture2D != null);
        Debug.Log("用时load：" + (DateTime.Now.Ticks - pickStartTicks) / 10000);
        ConfirmPDInfo(mTexture2D);
        // Cleared after use so the next pick waits for its own decoded picture.
        mTexture2D = null;
        LoadingUtil.CloseSimleLoading(base.transform);
    }

    private void DecodeBufferOnMainThread()
    {
        // Texture creation and LoadImage are Unity API calls, so they run in the main-thread
        // queue. LoadImage replaces the 2×2 placeholder size with the picture's size.
        Loom.QueueOnMainThread((Action<object>)delegate
        {
            Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, true);
            tex.LoadImage(mBuffer);
            mTexture2D = tex;
        }, null);
    }

    private IEnumerator LoadTextureFromFile(string path)
    {
        FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
        mBuffer = new byte[fs.Length];
        // The decode starts only when the read has filled the buffer.
        Task<int> read = fs.ReadAsync(mBuffer, 0, mBuffer.Length);
        yield return new WaitUntil(() => read.IsCompleted);
        fs.Close();
        Debug.Log("用时yield：" + (DateTime.Now.Ticks - pickStartTicks) / 10000);
        // The background work only starts a thread that queues the decode, so the decoding itself
        // happens on the main thread.
        Loom.RunAsync(delegate
        {
            Thread thread = new Thread(DecodeBufferOnMainThread);
            thread.Start();
        });
    }

    private void OnPickImage(string base64)
    {
        Texture2D tex = IOSAlbumCamera.Base64StringToTexture2D(base64);
        ConfirmPDInfo(tex);
    }

    private void ConfirmPDInfo(Texture2D tex)
    {
        PersonalPDInfoEditor editor = PopUpMgr.getInstance().PopUp("Resources/Tabs/products/personal/PersonalProductInfo", true) as PersonalPDInfoEditor;
        // The thumbnail is scaled to 172×150 with FIT_SHORT, while the width and height fields
        // show the full picture's pixel size.
        Texture2D thumbTex = TextureUtil.ScaleTexture(tex, 172, 150, TextureUtil.ScaleMode.FIT_SHORT);
        editor.SetThumbImg(thumbTex);
        editor.WidthField.text = tex.width.ToString();
        editor.HeightField.text = tex.height.ToString();
        editor.confirmCallback = delegate (LocalPDData data)
        {
            AddPersonalProduct(tex, thumbTex, data);
            editor.Close();
        };
    }

    private void AddPersonalProduct(Texture2D tex, Texture2D thumbTex, LocalPDData data)
    {
        string relaFolderPath = "personal_pd/";
        // Both files share a timestamp name under personal_pd/, with the thumbnail taking a _thumb
        // suffix. The paths stored in data are relative to the persistent folder.
        string fileName = TimeUtil.GetTimestamp() + string.Empty;
        string relaThumbPath = relaFolderPath + fileName + "_thumb.jpg";
        FileUtil.SaveFile(FileUtil.GetPersistantFilePath(relaThumbPath), thumbTex.EncodeToJPG(85));
        Texture2D originTex = tex;
        // Pictures over 2000 on either side are scaled with FIT_SHORT toward 2000×2000. For
        // example, 4000×3000 is scaled, while 1800×1200 is saved as it is.
        if (tex.width > 2000 || tex.height > 2000)
        {
            originTex = TextureUtil.ScaleTexture(tex, 2000, 2000, TextureUtil.ScaleMode.FIT_SHORT);
        }
        string relaImgPath = relaFolderPath + fileName + ".jpg";
        FileUtil.SaveFile(FileUtil.GetPersistantFilePath(relaImgPath), originTex.EncodeToJPG(85));
        data.thumb = relaThumbPath;
        data.img = relaImgPath;
        PersonalPDProxy.instance.AddItem(data);
        UnityEngine.Object.Destroy(thumbTex);
        UnityEngine.Object.Destroy(originTex);
        UnityEngine.Object.Destroy(tex);
    }

    private void OnDestroy()
    {
        IOSAlbumCamera.Instance.CallBack_PickImage_With_Base64 -= OnPickImage;
        Resources.UnloadUnusedAssets();
    }
}
