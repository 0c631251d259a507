/*
 * Tile for one online pack, holding its download button, label and pack data.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnlinePDPackItem : BaseTileItem 
{
    public Button BtnDownload;
    public Text Label;
    public OnlinePDPackData Data;
}
