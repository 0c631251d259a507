/*
 * Shows the personal products from PersonalPDProxy as tiles and adds a tile each time the proxy's
 * onAddCallback reports a new product. The Add button creates a PersonalPDUploadHelper on first
 * use and asks it to pick a picture. Each tile opens its product through an inspectProduct
 * notification, and one shared menu offers delete. OnDestroy frees the tiles' thumbnail textures
 * and unsubscribes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PersonalProduct : MonoBehaviour
{
    public Button BtnAdd;

    public Transform Container;

    public GameObject EmptyTip;

    public GameObject ItemPrefab;

    public GameObject MenuPrefab;

    private PersonalPDUploadHelper helper;

    private GameObject menu;

    private void Start()
    {
        BtnAdd.onClick.AddListener(delegate
        {
            if (helper == null)
            {
                helper = base.gameObject.AddComponent<PersonalPDUploadHelper>();
            }
            helper.SelectPicture();
        });
        PersonalPDProxy.instance.onAddCallback += AddItem;
        UpdateList();
    }

    public void UpdateList()
    {
        List<LocalPDData> list = PersonalPDProxy.instance.GetList();
        // The tip is never shown here; a non-empty list hides it.
        if (list.Count > 0)
        {
            EmptyTip.SetActive(false);
        }
        foreach (LocalPDData item in list)
        {
            AddItem(item);
        }
    }

    private void AddItem(LocalPDData dataItem)
    {
        GameObject go = UnityEngine.Object.Instantiate(ItemPrefab, Container);
        PersonalPDItem pdItem = go.GetComponent<PersonalPDItem>();
        pdItem.Label.text = dataItem.name;
        pdItem.LoadThumb(FileUtil.GetPersistantFileURL(dataItem.thumb));
        // Each handler captures its own dataItem, so a tap acts on that tile's product.
        pdItem.Btn.onClick.AddListener(delegate
        {
            PureMVC.Patterns.Facade.Instance.SendNotification("inspectProduct", dataItem);
        });
        pdItem.BtnMenu.onClick.AddListener(delegate
        {
            ShowMenu(pdItem.transform, dataItem);
        });
        EmptyTip.SetActive(false);
    }

    private void ShowMenu(Transform item, LocalPDData dataItem)
    {
        if (menu == null)
        {
            menu = UnityEngine.Object.Instantiate(MenuPrefab);
            menu.AddComponent<CloseWhenOutInteract>();
        }
        // The menu becomes a child of the tapped tile. Destroying that tile destroys the menu too,
        // and it is made again on the next call.
        menu.transform.SetParent(item.transform, false);
        Button btnDelete = menu.transform.Find("BtnDelete").GetComponent<Button>();
        btnDelete.onClick.RemoveAllListeners();
        btnDelete.onClick.AddListener(delegate
        {
            PersonalPDProxy.instance.DeleteItem(dataItem.id);
            // DestroyImmediate takes the tile out of Container at once, so childCount reflects the
            // removal and the tip shows after the last delete.
            UnityEngine.Object.DestroyImmediate(item.gameObject);
            if (Container.childCount == 0)
            {
                EmptyTip.SetActive(true);
            }
        });
    }

    private void OnDestroy()
    {
        for (int i = 0; i < Container.childCount; i++)
        {
            AllocUtil.DestroyTexture(Container.GetChild(i).gameObject.GetComponent<LocalPDItem>().Thumb.sprite, true);
        }
        PersonalPDProxy.instance.onAddCallback -= AddItem;
        Resources.UnloadUnusedAssets();
    }
}
