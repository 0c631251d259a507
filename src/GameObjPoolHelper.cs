using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools the item objects of a list: freeing deactivates every child of the container, and
/// getting reuses the last pooled object before it creates a new one.
/// </summary>
public class GameObjPoolHelper {
    private GameObject prefab;
    private Transform container;
    private List<GameObject> itemObjsPool = new List<GameObject>();

    public GameObjPoolHelper(GameObject prefab, Transform container) {
        this.prefab = prefab;
        this.container = container;
    }

    public void FreeItemObjs() {
        // Every child ends up pooled, so the pool is rebuilt from the children and none is pooled
        // twice.
        itemObjsPool.Clear();
        for (int i = container.childCount - 1; i > -1; i--) {
            GameObject obj = container.GetChild(i).gameObject;
            obj.SetActive(false);
            itemObjsPool.Add(obj);
        }
    }

    public GameObject GetItemObj() {
        GameObject obj = null;
        if (itemObjsPool.Count > 0) {
            obj = itemObjsPool[itemObjsPool.Count - 1];
            itemObjsPool.RemoveAt(itemObjsPool.Count - 1);
            obj.SetActive(true);
        } else {
            obj = Object.Instantiate(prefab, container, false);
        }
        return obj;
    }
}
