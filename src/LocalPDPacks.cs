/*
 * Lists local packs as tiles from ProductProxy and appends a downloading suffix to packs that
 * ProductDownloadProxy reports as still downloading. The view button passes the pack's local_id to
 * BrowsePackCallback. The menu button moves one shared menu instance onto the tapped tile, and its
 * delete button removes the pack through the proxy and destroys the tile. EmptyTip is shown
 * whenever no tiles remain.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalPDPacks : MonoBehaviour 
{
    public GameObject ItemPrefab;
    public Transform ItemContainer;
    public GameObject ItemMenuPrefab;
    public GameObject EmptyTip;
    public System.Action<int> BrowsePackCallback;

    ProductProxy productProxy;
    ProductDownloadProxy downloadProxy;
    GameObject ItemMenu;

    void Awake()
    {
        // Proxies are looked up in Awake so that Start can use them.
        productProxy = PureMVC.Patterns.Facade.Instance.RetrieveProxy(ProductProxy.NAME) as ProductProxy;
        downloadProxy = PureMVC.Patterns.Facade.Instance.RetrieveProxy("ProductDownloadProxy") as ProductDownloadProxy;
    }

	void Start () {
        var list = productProxy.GetLocalPDPacks(null);
        for (int i = 0; i < list.Count; i++)
        {
            var data = list[i];
            var obj = Instantiate(ItemPrefab, ItemContainer, false);
            var item = obj.GetComponent<LocalPDPackItem>();

            item.Data = data;
            // The suffix is decided once at Start and is not refreshed when the download ends.
            if(downloadProxy.IsCurrentlyDownloading(data.pack_id))
            {
                item.Label.text = data.name + Languages.ONLINE_TP_LABEL_DOWNLOADING;
            }
            else
            {
                item.Label.text = data.name;
            }

            // Thumbnails come from persistent storage, resolved through
            // FileUtil.GetPersistantFileURL.
            item.LoadThumb(FileUtil.GetPersistantFileURL(data.thumb));

            item.BtnMenu.onClick.AddListener(()=>{
                ShowMenu(item);
            });
            item.BtnView.onClick.AddListener(() => {
                if (BrowsePackCallback != null)
                {
                    BrowsePackCallback(data.local_id);
                }
            });
        }
        EmptyTip.SetActive(list.Count == 0);
	}

    void ShowMenu(LocalPDPackItem item)
    {
        // One menu is created lazily and reused for every tile; CloseWhenOutInteract is attached
        // once.
        if(ItemMenu == null)
        {
            ItemMenu = Instantiate(ItemMenuPrefab);
            ItemMenu.AddComponent<CloseWhenOutInteract>();
        }

        // Reparented under the tapped tile and placed at its origin, so the menu appears on that
        // tile.
        ItemMenu.transform.SetParent(item.transform,true);
        ItemMenu.transform.localPosition =  Vector2.zero;

        Button btnDelete = ItemMenu.transform.Find("BtnDelete").gameObject.GetComponent<Button>();
        // Clears the previous tile's delete handler so one tap deletes only this pack.
        btnDelete.onClick.RemoveAllListeners();
        btnDelete.onClick.AddListener(()=>{
            productProxy.DeleteLocalPDPack(item.Data);
            // DestroyImmediate, so childCount already excludes the deleted tile here.
            DestroyImmediate(item.gameObject);
            EmptyTip.SetActive(ItemContainer.childCount == 0);
        });
    }
}
