/*
 * Holds the drag image and the Cursor point that SceneEditor raycasts from.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextureItemDragCursor : MonoBehaviour
{
    public Image Img;

    public RectTransform Cursor;
    void Start()
    {
        
    }
}
