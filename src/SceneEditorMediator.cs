/*
 * PureMVC mediator that sets up and tears down the scene editor. On Start it adds SceneEditor and
 * PanoramaSceneSave to its own object and pops up the toolbar. LoadScene loads the model from an
 * asset bundle in persistent storage and publishes its camera and transform through
 * SceneEditOptions, which SceneEditor uses for raycasts and as the parent for pieces. The texture
 * selector is opened or closed by edit mode and by notifications; while it is open, tile drags go
 * to SceneEditor through the static TextureItem.BeginDragCallback. ExitEdit destroys everything
 * and calls ExitCallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using PureMVC.Interfaces;

public class SceneEditorMediator: MediatorBehaviour {
    public const string NAME = "SceneEditorMediator";
    
    public System.Action ExitCallback;
    private TextureSelector textureSelector;
    private Toolbar toolbar;
    private GameObject ToolBarlObj;
    private SceneEditor Editor;
    private Camera ModelCamera;
    private GameObject Model;
    private ProcessTabs ProcesserUI;
    
    //########API####################################
    #region mono methods
    void Start()
    {   
        Init(NAME);
        this.Editor = this.gameObject.AddComponent<SceneEditor>();
        this.gameObject.AddComponent<PanoramaSceneSave>();

        toolbar = PopUpMgr.getInstance().PopUp("Resources/SceneEdit/Toolbar") as Toolbar;
        ToolBarlObj = toolbar.gameObject;
        toolbar.EditorMainObject = this.gameObject;
    }

    //#####Notificatiojn
    public override IList<string> ListNotificationInterests ()
    {
        // These names must match the cases in HandleNotification.
        return new string[]{"openTextureSelector","selectTextureData"};
    }

    public override void HandleNotification (INotification notification)
    {
        switch(notification.Name){
            case "openTextureSelector":
                // The body should be an Action<TextureSelector>; with any other body the cast
                // gives null and the selector opens without a callback.
                this.OpenTextureSelector(notification.Body as Action<TextureSelector>);
                break;
            case "selectTextureData":
                // No mesh is passed, so this only makes the texture active, loading it first if
                // needed.
                this.Editor.SelectTextureData(notification.Body as ITextureData);
                break;
        }
    }
    #endregion

    //#####################################
    public void LoadScene(LocalSceneTPData data)
    {
        Debug.Log("Start edit scene:" + data.name);
        Debug.Log(FileUtil.GetPersistantFilePath(data.model));
        SceneEditOptions.SceneTemplate = data;
        StartCoroutine(doLoad());
    }

    //======================private methods====================
    private IEnumerator doLoad()
    {
        LoadingUtil.ShowSimpleLoading();
        AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(FileUtil.GetPersistantFilePath(SceneEditOptions.SceneTemplate.model));
        yield return request;
        // The bundle must contain a prefab at this fixed path.
        AssetBundleRequest bundleRequest = request.assetBundle.LoadAssetAsync<GameObject>("assets/model.prefab");
        yield return bundleRequest;

        this.Model = GameObject.Instantiate(bundleRequest.asset as GameObject);
        this.ModelCamera = this.Model.GetComponentInChildren<Camera>();
        this.ModelCamera.gameObject.AddComponent<CameraCtrl>();
        PhysicsRaycaster raycaster = this.ModelCamera.gameObject.AddComponent<PhysicsRaycaster>();
        // The mask value is 1 + 2 + 4 + 16 = 23.
        raycaster.eventMask = 1 << 0 | 1 << 1 | 1 << 2 | 1 << 4;   // layer0、layer1、layer2和layer4

        SceneEditOptions.ModelCamera = this.ModelCamera;
        // Pieces are placed under the model, so they go with it when the editor exits.
        SceneEditOptions.PieceContainer = this.Model.transform;
        
        // Unload(false) releases the bundle but keeps the model instantiated from it.
        request.assetBundle.Unload(false);
        
        LoadingUtil.CloseSimpleLoading();
    }

    /// <summary>
    /// The texture selector exists only in UseTexture mode; any other mode closes it.
    /// </summary>
    private void SwitchEditMode(EditMode mode){
        Debug.Log("SceneEditorMediator:" + mode);
        if(mode == EditMode.UseTexture)
        {
            OpenTextureSelector();
            SetTextureSelectToEditMode();
        }
        else
        {
            CloseTextureSelector();
        }
    }

    private void OpenTextureSelector(Action<TextureSelector> callback = null){
        if(textureSelector == null){
            textureSelector = PopUpMgr.getInstance().PopUp("Resources/SceneEdit/TextureSelector") as TextureSelector;
        }
        textureSelector.SwitchDisplay(true);
        
        // Tile drags reach the editor only while the selector is open; CloseTextureSelector clears
        // this.
        TextureItem.BeginDragCallback = Editor.OnBeginDragTextureItem;

        if(callback != null)
        {
            callback(textureSelector);
        }
    }
    /// <summary>
    /// In edit mode a tile click loads the texture rather than calling a selection callback.
    /// </summary>
    private void SetTextureSelectToEditMode(){
        if(textureSelector != null)
        {
            textureSelector.Hideable = true;
            textureSelector.TextureSelectCallback = null;
            textureSelector.ClickToLoadTexture = true;
        }
    }
    private void CloseTextureSelector(){
        if(null != textureSelector){
            textureSelector.Close();
            textureSelector = null;
        }

        TextureItem.BeginDragCallback = null;
    }

    /// <summary>
    /// Refuses tile drags until ProcessCompleteCallback runs. A non-zero id is a new texture: the
    /// toolbar switches to texture mode and the selector opens on that pattern. Afterwards the
    /// selector is set up for editing in UseTexture mode and closed otherwise.
    /// </summary>
    private void OpenProcesser()
    {
        this.Editor.AcceptTextureItemDrag = false;
        if(null == ProcesserUI)
        {
            ProcesserUI = PopUpMgr.getInstance().PopUp("Resources/Process/ProcessTabs") as ProcessTabs;
            ProcesserUI.ProcessCompleteCallback = delegate(int newTextureId){
                if(newTextureId != 0)
                {
                    if(SceneEditOptions.editMode != EditMode.UseTexture)
                    {
                        toolbar.SwitchToTextureUseMode();
                    }
                    
                    this.OpenTextureSelector();
                    this.textureSelector.SelectMyPattern(newTextureId);
                }

                if(SceneEditOptions.editMode == EditMode.UseTexture)
                {
                    this.SetTextureSelectToEditMode();
                }
                else{
                    this.CloseTextureSelector();
                }

                this.Editor.AcceptTextureItemDrag = true;
            };
        }
    }

    /// <summary>
    /// Resets the options, then destroys the model together with the pieces under it, the selector,
    /// the toolbar and this object, which also destroys SceneEditor and so frees its textures.
    /// </summary>
    private void ExitEdit()
    {
        SceneEditOptions.Reset();
        TextureItem.BeginDragCallback = null;
        if(Model != null)
        {
            GameObject.Destroy(Model);
            this.Model = null;
        }

        if(textureSelector != null)
        {
            Destroy(textureSelector.gameObject);
            this.textureSelector = null;
        }
        
        this.ModelCamera = null;

        GameObject.Destroy(ToolBarlObj);
        GameObject.Destroy(this.gameObject);

        Resources.UnloadUnusedAssets();
        // Called without a null check, so the owner must assign ExitCallback before exit.
        ExitCallback();
    }
}
