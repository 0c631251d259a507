/*
 * Creates an alert pop-up from the static prefab, hands it to PopUpMgr, then sets its message
 * text; the close button closes it through UIBase.
 */
using UnityEngine;
using UnityEngine.UI;

public class Alert : UIBase
{
    public static GameObject AlertPrefab;
    public Button BtnClose;
    public Text Message;

    void Start()
    {
        BtnClose.onClick.AddListener(delegate {
            Close();
        });
    }

    public static Alert Create(string message) {
        var alert = GameObject.Instantiate(AlertPrefab).GetComponent<Alert>();
        PopUpMgr.getInstance().PopUp(alert.gameObject, true);
        alert.Message.text = message;

        return alert;
    }
}
