/*
 * Saves a scene as a folder named by the current time, holding a copy of the template thumbnail
 * and six cube-face JPEGs rendered from the model camera's position, then records the scene
 * through the scene proxy. Save opens a name dialog, and its confirm callback sets up the main
 * camera and starts a coroutine. The coroutine renders one face per run and starts itself again
 * for the next index until all six are written, then finishes the save. ProcessIdx and
 * SaveFolderName are shared across those runs and must stay unchanged until the chain ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using PureMVC.Patterns;

public class PanoramaSceneSave : MonoBehaviour
{

    string saveFlag;
    Camera panoCamera;

    /// <summary>
    /// Rotations for the six faces, filled in Start, where index i faces the direction named by
    /// Names[i].
    /// </summary>
    Vector3[] Eulers = new Vector3[6];

    string[] Names = new string[6] { "front", "right", "back", "left", "top", "bottom" };
    string SceneAlias;
    string SaveFolderName;

    void Start()
    {
        panoCamera = Camera.main;
        Eulers[0] = Vector3.zero;
        Eulers[1] = new Vector3(0f, 90f, 0f);
        Eulers[2] = new Vector3(0f, 180f, 0f);
        Eulers[3] = new Vector3(0f, 270f, 0f);
        // Pitch 270 equals -90 and looks up for "top", while pitch 90 looks down for "bottom".
        Eulers[4] = new Vector3(270f, 0f, 0f);
        Eulers[5] = new Vector3(90f, 0f, 0f);
    }

    void Save()
    {
        var d = PopUpMgr.getInstance().PopUp("Resources/SceneEdit/SceneSaveDialog", true);
        var dComp = d.GetComponent<SceneSaveDialog>();
        dComp.SaveCallback = OnSaveConfirm;
    }
    void OnSaveConfirm(string sceneName)
    {
        this.SceneAlias = sceneName;
        // A timestamp down to milliseconds serves both as the folder name and as the key passed to
        // SaveScene.
        saveFlag = string.Format("{0:yyyyMMddHHmmssfff}", DateTime.Now);
        var thumbFileInfo = new FileInfo(FileUtil.GetPersistantFilePath(SceneEditOptions.SceneTemplate.thumb));
        SaveFolderName = "MyScene/" + saveFlag;
        var savedThumbFileInfo = new FileInfo(FileUtil.GetPersistantFilePath(SaveFolderName + "/thumb.jpg"));
        // Creates the folder before the thumbnail copy and the face writes, which both go into it.
        FileUtil.CheckCreateDir(savedThumbFileInfo.FullName);
        if (thumbFileInfo.Exists)
        {
            File.Copy(thumbFileInfo.FullName, savedThumbFileInfo.FullName, true);
        }

        // Renders every layer while capturing, and OnPanoCaptured sets the mask back to 0 once the
        // faces are written.
        panoCamera.cullingMask = ~0;
        panoCamera.transform.position = SceneEditOptions.ModelCamera.transform.position;
        // A square aspect with a 90 degree field of view makes each render cover exactly one cube
        // face, so the six views meet edge to edge.
        panoCamera.aspect = 1;
        panoCamera.fieldOfView = 90;
        panoCamera.renderingPath = RenderingPath.DeferredLighting;

        ProcessIdx = 0;
        StartCoroutine(CapturePano());
    }

    void OnPanoCaptured()
    {
        var template = SceneEditOptions.SceneTemplate;
        var proxy = Facade.Instance.RetrieveProxy("SceneProxy") as SceneProxy;
        proxy.SaveScene(saveFlag, template.template_id, SceneAlias, template.type1, template.type2, template.type3);
        panoCamera.cullingMask = 0;
        Alert.Create(Languages.SCENE_SAVE_COMPLETE);
    }

    int ProcessIdx;


    IEnumerator CapturePano()
    {
        panoCamera.transform.rotation = Quaternion.Euler(Eulers[ProcessIdx]);

        yield return new WaitForEndOfFrame();
        var rect = new Rect(0, 0, 2048, 2048);
        RenderTexture render = new RenderTexture((int)rect.width, (int)rect.height, 0);
        render.depth = 16;
        panoCamera.targetTexture = render;
        panoCamera.Render();
        // ReadPixels copies from the active render texture, so it is set before reading and
        // cleared afterwards.
        RenderTexture.active = render;
        var texture = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
        texture.ReadPixels(rect, 0, 0);
        panoCamera.targetTexture = null;
        RenderTexture.active = null;
        render.Release();
        GameObject.Destroy(render);
        byte[] bytes = texture.EncodeToJPG(90);
        GameObject.Destroy(texture);

        var filePath = SaveFolderName + "/" + Names[ProcessIdx] + ".jpg";
        filePath = FileUtil.GetPersistantFilePath(filePath);
        File.WriteAllBytes(filePath, bytes);

        ProcessIdx++;
        // After index 5 is written, ProcessIdx becomes 6, which equals Eulers.Length and ends the
        // chain.
        if (ProcessIdx < Eulers.Length)
        {
            StartCoroutine(CapturePano());
        }
        else
        {
            OnPanoCaptured();
        }
    }




}
