/*
 * A tile in the texture list. Clicking it highlights it and unhighlights the tile selected before
 * it through the static lastSelectedItem. A mostly horizontal drag goes to the static
 * BeginDragCallback; any other drag is passed to the enclosing ScrollRect so the list still
 * scrolls.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TextureItem : BaseTileItem, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public ITextureData data;
    public Button BtnUse;
    public Image OnGraphic;

    public System.Action SelectCallback;
    public static TextureItem lastSelectedItem;

    public static Action<TextureItem> BeginDragCallback;


    private ScrollRect scrollRect;

    private bool dragItem;

    void Start () {
        this.Thumb.preserveAspect = true;
        BtnUse.onClick.AddListener(this.SelectThis);

        // Assumes the ScrollRect sits exactly three parents up.
        scrollRect = transform.parent.parent.parent.GetComponent<ScrollRect>();
        
    }

    public void SelectThis()
    {
        if(lastSelectedItem != null)
        {
            lastSelectedItem.UnselectThis();
        }

        this.OnGraphic.color = new Color32(107,198,236,255);
        if(SelectCallback != null)
        {
            SelectCallback();
        }
        
        lastSelectedItem = this;
    }

    public void UnselectThis()
    {
        this.OnGraphic.color = new Color32(255,255,255,255);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {   
        Vector2 delta = eventData.position - eventData.pressPosition;
        // Item drag when |dx| / |dy| > 0.5: a delta of (10, 15) gives 0.67 and drags the item,
        // while (5, 20) gives 0.25 and scrolls. A dy of 0 gives infinity, an item drag; (0, 0)
        // gives NaN, which scrolls.
        dragItem = Mathf.Abs(delta.x) / Mathf.Abs(delta.y) > 0.5f;
        
        if(dragItem){
            if(BeginDragCallback == null)
            {
                // With no callback the drag is dropped, and because dragItem stays true OnDrag and
                // OnEndDrag ignore it too.
                return;
            }
            BeginDragCallback(this);
        }
        else
        {
            scrollRect.OnBeginDrag(eventData);
        }

    }

    public void OnDrag(PointerEventData eventData)
    {
        if(dragItem){
            return;
        }

        scrollRect.OnDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if(dragItem){
            return;
        }
        scrollRect.OnEndDrag(eventData);
    }
}
