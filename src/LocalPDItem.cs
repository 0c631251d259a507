/*
 * Product tile that holds a label and a button on top of BaseTileItem.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalPDItem : BaseTileItem 
{
    public Text Label;
    public Button Btn;
}
