/*
 * Mediator that listens for "openTextureSelector" and hands the texture selector popup to the
 * callback carried in the notification body.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestBehaviour : MediatorBehaviour
{
    public const string NAME = "TestBehaviour";

    private TextureSelector textureSelector;

    void Start()
    {
        Init(NAME);
    }

    public override IList<string> ListNotificationInterests()
    {
        var data = new List<string>();
        data.Add("openTextureSelector");
        return data;
    }

    public override void HandleNotification(PureMVC.Interfaces.INotification notification)
    {
        switch (notification.Name)
        {
            case "openTextureSelector":
                // A body that is not Action<TextureSelector> becomes null, so the popup opens with
                // no callback.
                OpenTextureSelector(notification.Body as System.Action<TextureSelector>);
                break;
        }
    }
    
    private void OpenTextureSelector(System.Action<TextureSelector> callback = null)
    {
        // The popup is created once and reused; a destroyed popup compares equal to null in Unity,
        // so it is created again.
        if (textureSelector == null)
        {
            textureSelector = PopUpMgr.getInstance().PopUp("Resources/SceneEdit/TextureSelector") as TextureSelector;
        }

        if (callback == null)
            return;

        callback(textureSelector);
    }

    /// <summary>
    /// Logs each channel color as a hex RGB string, separated by full-width commas.
    /// </summary>
    void ListMaskTextureColors()
    {
        string log = string.Empty;
        foreach (var color in MaskTextureData.ChannelColors)
        {
            log += (MathUtil.ToHex(color.r) + MathUtil.ToHex(color.g) + MathUtil.ToHex(color.b) +"，");
        }
        Debug.Log(log);
    }
}
