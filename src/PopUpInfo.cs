using UnityEngine;

public class PopUpInfo
{
    public bool Mode;
    // prefab path, in project "Assets/Resources/xxx/xxx"
    public string Path;
    public GameObject UIObj;
    /// <summary>
    /// False by default, so a pop-up must opt in to closing on an outside click.
    /// </summary>
    public bool ClickAroundToClose = false;
}
