/*
 * Shows one page at a time inside Container. Pages are registered either as prefabs instantiated
 * on first display or as existing objects. Each registration gets an id from a counter. SwitchPage
 * hides or destroys the current page according to its cache flag, then parents and activates the
 * new one. PageInitCallback runs whenever a page object first becomes known, so uncached prefab
 * pages run it again each time they are re-created.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PageSwitchHelper{
    public Transform Container;
    public Action<int, GameObject> PageInitCallback;
    /// <summary>
    /// Pre-incremented, so ids start at 1, and 0 in CurPageIdx means no page is shown yet.
    /// </summary>
    private int IDIncrease = 0;
    private int CurPageIdx = 0;
    private Dictionary<int, GameObject> PrefabDic = new Dictionary<int, GameObject>();
    private Dictionary<int, PageData> PageDic = new Dictionary<int, PageData>();

    public int AddPagePrefab(GameObject pagePrefab, bool cache = false, bool display = false) {
        int id = ++IDIncrease;
        PrefabDic[id] = pagePrefab;
        PageDic[id] = new PageData(null, cache);
        if(display){
            SwitchPage(id);
        }
        return id;
    }
    /// <summary>
    /// The object is already built, so the init callback fires here rather than in SwitchPage.
    /// </summary>
    public int AddPage(GameObject page, bool cache = true, bool display = false) {
        int id = ++IDIncrease;
        PageDic[id] = new PageData(page, cache);
        if(PageInitCallback != null){
            PageInitCallback(id, page);
        }
        if(display){
            SwitchPage(id);
        }
        return id;
    }

    public GameObject GetPage(int idx) {
        if(PageDic.ContainsKey(idx)){
            return PageDic[idx].Page;
        }
        return null;
    }

    /// <summary>
    /// Unknown ids and pages that cannot be created leave the current page untouched. Example: page
    /// 1 is cached and page 2 is an uncached prefab. Switching 1→2→1→2 hides page 1, destroys page
    /// 2's first instance, then instantiates and initialises a new one.
    /// </summary>
    public void SwitchPage(int idx) {
        if(idx == CurPageIdx){
            return;
        }
        PageData pageData = null;
        if (PageDic.ContainsKey(idx)){
			pageData = PageDic[idx];
		}
        if (pageData != null){
            if(pageData.Page == null && PrefabDic.ContainsKey(idx) && PrefabDic[idx] != null){
                pageData.Page = GameObject.Instantiate(PrefabDic[idx], Container, false);
                if(PageInitCallback != null){
                    PageInitCallback(idx, pageData.Page);
                }
            }
            if(pageData.Page != null) {
                // 关闭主页
                PageData curPageData;
                PageDic.TryGetValue(CurPageIdx, out curPageData);
                if(curPageData != null && curPageData.Page != null){
                    if(curPageData.Cache){
                        curPageData.Page.SetActive(false);
                    }else{
                        GameObject.Destroy(curPageData.Page);
                        curPageData.Page = null;
                    }
                }

                // 添加新主页
                if(pageData.Page.transform.parent != Container){
                    pageData.Page.transform.SetParent(Container, false);
                }
                if(!pageData.Page.activeInHierarchy){
                    pageData.Page.SetActive(true);
                }
                CurPageIdx = idx;
            }
        }
    }

    private class PageData{
        public bool Cache = false;
        public GameObject Page = null;

        public PageData(GameObject page = null, bool cache = false){
            Page = page;
            Cache = cache;
        }
    }
}
