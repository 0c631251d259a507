/*
 * Destroys its own object when the left mouse button is released outside its RectTransform, then
 * invokes the optional close callback.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;

public class CloseWhenOutInteract : MonoBehaviour
{
    public Action CloseCallback;
    
    void Update()
    {
        if(Input.GetMouseButtonUp(0) && !UIDisplayUtil.IsPointInTransform(transform as RectTransform, Input.mousePosition)) {
            Destroy(gameObject);
            if(CloseCallback != null){
                CloseCallback();
            }
        }
    }
}
