/*
 * Tile for one local pack, holding its label, view and menu buttons, and pack data.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalPDPackItem : BaseTileItem 
{
    public Text Label;
    public Button BtnView;
    public Button BtnMenu;
    public LocalPDPackData Data;
}
