/*
 * Shows a message with OK and Cancel buttons through PopUpMgr. Create fills in the text and
 * callbacks, and Start wires up the buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class Dialog : UIBase {
    public Button BtnOK;
    public Button BtnCancel;
    public Text Message;

    public System.Action OKCallback;
    public System.Action CancelCallback;

    public static Dialog Create(string message, System.Action OKCallback = null, System.Action CancelCallback = null){
        Dialog dialog = PopUpMgr.getInstance().PopUp("Resources/Dialog") as Dialog;
        dialog.Message.text = message;
        dialog.OKCallback = OKCallback;
        dialog.CancelCallback = CancelCallback;
        return dialog;
    }

    private void Start(){
        // Listeners read the callback fields at click time, so values set after Create still
        // apply. The callback runs before the dialog closes.
        BtnOK.onClick.AddListener(()=>
        {
            if (OKCallback != null){
                OKCallback();
            }
            Close();
        });

        BtnCancel.onClick.AddListener(()=>
        {
            if (CancelCallback != null){
                CancelCallback();
            }
            Close();
        });
    }
}
