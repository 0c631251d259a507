/*
 * Text-input popup. DisplayCapture opens the prefab, shows tip as the placeholder and prefills
 * defaultContent. OK passes the field text to callback and Cancel runs cancelCallback, and each
 * then closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextCapturer : UIBase {
    public InputField Field;
    public Button BtnOk;
    public Button BtnCancel;
    
    public static TextCapturer DisplayCapture(string tip, System.Action<string> callback, 
    string defaultContent = null, System.Action cancelCallback = null){
        TextCapturer capturer = PopUpMgr.getInstance().PopUp("Resources/Components/TextCapturer", true) as TextCapturer;
        (capturer.Field.placeholder as Text).text = tip;
        if (defaultContent != null){
            capturer.Field.text = defaultContent;
        }
        
        capturer.BtnOk.onClick.AddListener(()=>{
            // callback is called without a null check, so it is required.
            callback(capturer.Field.text);
            capturer.Close();
        });
        capturer.BtnCancel.onClick.AddListener(()=>{
            cancelCallback?.Invoke();
            capturer.Close();
        });

        return capturer;
    }
}
