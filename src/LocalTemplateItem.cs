/*
 * Tile for one local scene template, whose buttons and label are filled by the page.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalTemplateItem : BaseTileItem
{
    public LocalSceneTPData Data;

    public Text Label;

    public Button BtnMenu;

    public Button BtnLoad;

    private void Start()
    {
    }
}
