/*
 * Switches between the pack page and the product list page through PageSwitchHelper and connects
 * the two pages' callbacks as each page is initialized. Browsing a pack opens the list page on
 * that pack, and going back returns to the pack page.
 */
using UnityEngine;

public class LocalProduct : MonoBehaviour {

    public GameObject PackPagePrefab;
    public GameObject ProductListPagePrefab;

    PageSwitchHelper switchHelper;
    int PackPageIdx;
    int PDListPageIdx;

	void Start () 
    {
        switchHelper = new PageSwitchHelper();
        switchHelper.Container = this.transform;
        switchHelper.PageInitCallback = PageInitCallback;
        PackPageIdx = switchHelper.AddPagePrefab(PackPagePrefab, false, false);
        PDListPageIdx = switchHelper.AddPagePrefab(ProductListPagePrefab, false, false);

        switchHelper.SwitchPage(PackPageIdx);
	}

    void PageInitCallback(int idx,GameObject page)
    {
        if(idx == PackPageIdx)
        {
            var packPage = page.GetComponent<LocalPDPacks>();
            packPage.BrowsePackCallback = (localId)=>{
                // Switches first, then fetches the list page and opens the chosen pack by its
                // local id.
                switchHelper.SwitchPage(PDListPageIdx);
                switchHelper.GetPage(PDListPageIdx).GetComponent<LocalProductList>().BrowsePack(localId);
            };
        }
        else if(idx == PDListPageIdx)
        {
            var listPage = page.GetComponent<LocalProductList>();
            listPage.NavBackCallback = ()=>{
                switchHelper.SwitchPage(PackPageIdx);
            };
        }
    }
}
