/*
 * Lists the user's personal textures as labeled thumbnails and adds newly uploaded ones when the
 * proxy reports them. The upload button adds an upload helper component on its first click and
 * reuses it on later clicks. Each new item is inserted as the first child, so the newest shows at
 * the top. The subscription to the proxy's add event is removed when the component is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using PureMVC.Patterns;

public class PersonalPDSelector : MonoBehaviour, ITextureSelector
{
    public Transform ListContainer;
    public GameObject ItemPrefab;
    public Button BtnUpload;
    private Dictionary<int, TextureItem> itemDic;

    PersonalPDUploadHelper helper;
    PersonalPDProxy proxy;
    public Action<ITextureData> TextureSelectCallback { get; set; }

    public bool ClickToLoadTexture { get; set; }

    void Start()
    {
        BtnUpload.onClick.AddListener(delegate ()
        {
            if (helper == null)
                helper = this.gameObject.AddComponent<PersonalPDUploadHelper>();
            helper.SelectPicture();

        }
        );

        proxy = Facade.Instance.RetrieveProxy("PersonalPDProxy") as PersonalPDProxy;
        // Subscribing here lets uploads that finish later appear through the same addItem path as
        // the initial list.
        proxy.onAddCallback += OnUploadPersonalPD;
        var list = proxy.GetList();
        // The list comes newest first and each item is moved to the top, so it is added oldest first.
        list.Reverse();
        itemDic = new Dictionary<int, TextureItem>();
        foreach (var data in list)
        {
            this.addItem(data);
        }
    }
    void addItem(LocalPDData data)
    {
        var go = GameObject.Instantiate(ItemPrefab, ListContainer, false);
        go.transform.SetAsFirstSibling();
        var item = go.GetComponent<LabeledTextureItem>();
        item.data = data;
        item.LabelField.text = data.name;
        item.LoadThumb(FileUtil.GetPersistantFileURL(data.thumb));
        // Each call's data parameter is captured, so every item reports its own texture when
        // clicked.
        item.SelectCallback = delegate ()
        {
            if (TextureSelectCallback != null)
                TextureSelectCallback(data);
            if (this.ClickToLoadTexture)
                Facade.Instance.SendNotification("selectTextureData", data);
        };

        itemDic[data.id] = item;
    }
    void OnUploadPersonalPD(LocalPDData data)
    {
        this.addItem(data);
    }
    void OnDestroy()
    {
        // Unsubscribing stops the proxy from calling back into a destroyed component.
        proxy.onAddCallback -= OnUploadPersonalPD;
    }
}
