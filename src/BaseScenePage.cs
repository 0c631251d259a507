/*
 * Base for scrolling tile pages. It recycles tile GameObjects through a pool kept under
 * ItemContainer. It rebuilds its list when the sort bar helper reports init or a filter change.
 * Subclasses override UpdateDateList to fetch their data. To refill, they call FreeItemObjs to
 * return every child to the pool, then call GetItemObj once per tile. Pooled tiles are deactivated
 * but stay under ItemContainer, so child counts include them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BaseScenePage : MonoBehaviour
{
    public GameObject ItemPrefab;

    public Transform SortContainer;

    public Transform ItemContainer;

    public RectTransform Viewport;

    public ScrollRect scrollRect;

    /// <summary>
    /// Inactive tiles ready for reuse; each is also a child of ItemContainer.
    /// </summary>
    protected List<GameObject> ItemObjsPool = new List<GameObject>();

    protected List<BaseTileItem> Items;

    /// <summary>
    /// World rect of Viewport, taken once in Start and compared with tile rects.
    /// </summary>
    protected Rect viewportRect;

    protected SceneSortBarHelper sortBarHelper;

    private void Start()
    {
        this.scrollRect.onValueChanged.AddListener(this.onScroll);
        this.viewportRect = UIDisplayUtil.GetTransformWorldRect(this.Viewport);
        this.sortBarHelper = new SceneSortBarHelper();
        this.sortBarHelper.SortContainer = this.SortContainer;
        // Both callbacks rebuild the list; InitCallback is set before Init runs,
        // FilterChangeCallback only after it.
        this.sortBarHelper.InitCallback = delegate
        {
            this.UpdateDateList();
        };
        this.sortBarHelper.Init();
        this.sortBarHelper.FilterChangeCallback = delegate
        {
            this.UpdateDateList();
        };
    }

    protected virtual void UpdateDateList()
    {
    }

    /// <summary>
    /// Turns a tile's Thumb on only while its world rect overlaps viewportRect, so off-screen tiles
    /// draw no image.
    /// </summary>
    private void UpdateDisplay()
    {
        foreach (BaseTileItem item in this.Items)
        {
            if (this.viewportRect.Overlaps(UIDisplayUtil.GetTransformWorldRect(item.MyRectTransform)))
            {
                item.Thumb.enabled = true;
            }
            else
            {
                item.Thumb.enabled = false;
            }
        }
    }

    private void onScroll(Vector2 pos)
    {
    }

    protected void FreeItemObjs()
    {
        GameObject obj = null;
        // Walks backwards and only deactivates the children; pooled objects stay under
        // ItemContainer, so childCount still counts them and those already pooled are skipped.
        for (int i = this.ItemContainer.childCount - 1; i > -1; i--)
        {
            obj = this.ItemContainer.GetChild(i).gameObject;
            obj.SetActive(false);
            // The Contains check keeps a tile from entering the pool twice when FreeItemObjs runs
            // again before that tile was reused.
            if (!this.ItemObjsPool.Contains(obj))
            {
                this.ItemObjsPool.Add(obj);
            }
        }
    }

    /// <summary>
    /// Counts the tiles in use; pooled tiles stay under ItemContainer but inactive.
    /// </summary>
    protected int ActiveItemCount()
    {
        int count = 0;
        foreach (Transform child in this.ItemContainer)
        {
            if (child.gameObject.activeSelf)
            {
                count++;
            }
        }
        return count;
    }

    protected GameObject GetItemObj()
    {
        GameObject obj = null;
        // Reuse is last-in first-out. A new tile is made only when the pool is empty, parented
        // with worldPositionStays false so it takes the container's layout.
        if (this.ItemObjsPool.Count > 0)
        {
            obj = this.ItemObjsPool[this.ItemObjsPool.Count - 1];
            this.ItemObjsPool.RemoveAt(this.ItemObjsPool.Count - 1);
            obj.SetActive(true);
        }
        else
        {
            obj = Object.Instantiate(this.ItemPrefab, this.ItemContainer, false);
        }
        return obj;
    }
}
