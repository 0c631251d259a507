using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 场景浏览：把保存的六个面贴在相机四周，拖动旋转相机查看；返回按钮销毁自身后调用 ExitCallback。
/// </summary>
public class SceneViewer : MonoBehaviour
{
    public Camera ViewCamera;

    /// <summary>
    /// One renderer per face, in the order of MySceneData.surfaceNames (left, front, right, back,
    /// top, bottom), each placed and turned as the camera was when that face was captured.
    /// </summary>
    public Renderer[] Faces;

    /// <summary>
    /// The back button's bar; it is moved onto ZeroLevelLayer so that it sits under the canvas.
    /// </summary>
    public RectTransform UIRoot;
    public Button BtnBack;

    public Action ExitCallback;

    private Texture2D[] textures;

    void Awake()
    {
        UIRoot.SetParent(UILayers.ZeroLevelLayer, false);
        ViewCamera.gameObject.AddComponent<CameraCtrl>();
        CameraCtrl.Rotateable = true;
        BtnBack.onClick.AddListener(() =>
        {
            Destroy(UIRoot.gameObject);
            Destroy(gameObject);
            // Assigned after LoadScene, so it is read only when the user leaves.
            ExitCallback();
        });
    }

    public void LoadScene(MySceneData data)
    {
        textures = new Texture2D[Faces.Length];
        for (int i = 0; i < Faces.Length; i++)
        {
            textures[i] = new Texture2D(2, 2);
            textures[i].LoadImage(File.ReadAllBytes(FileUtil.GetPersistantFilePath(data.SurfaceURIs[i])));
            textures[i].wrapMode = TextureWrapMode.Clamp;
            Faces[i].material.mainTexture = textures[i];
        }
    }

    private void OnDestroy()
    {
        // The face textures were made here, so they go with the viewer.
        if (textures != null)
        {
            foreach (Texture2D texture in textures)
            {
                Destroy(texture);
            }
        }
    }
}
