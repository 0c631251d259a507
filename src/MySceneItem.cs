/*
 * Tile for one saved scene, whose buttons and label are filled by the page.
 */
using UnityEngine;
using UnityEngine.UI;

public class MySceneItem : BaseTileItem
{
    public MySceneData Data;

    public Text Label;

    public Button BtnMenu;

    public Button BtnLoad;

    private void Start()
    {
    }
}
