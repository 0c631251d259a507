/*
 * Product tile that adds a menu button to LocalPDItem.
 */
using UnityEngine;
using UnityEngine.UI;

public class PersonalPDItem :LocalPDItem
{
    public Button BtnMenu;
}
