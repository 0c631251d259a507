/*
 * Component with no behaviour: its only method, Start, is empty.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShapeCtrlHandler : MonoBehaviour
{
    void Start()
    {
        
    }

}
