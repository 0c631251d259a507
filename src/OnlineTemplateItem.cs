/*
 * Tile for one online scene template, with a download button and a label.
 */
using UnityEngine.UI;

public class OnlineTemplateItem : BaseTileItem
{
    public OnlineSceneTPData Data;

    public Button BtnDownload;

    public Text Label;
}
