/*
 * Popup showing the text of the agreement TextAsset from Resources, with a button that closes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class RegisterAgreement : UIBase {
    public Button BtnClose;
    public Text AgreementText;

    void Start(){
        AgreementText.text = Resources.Load<TextAsset>("agreement").text;

		BtnClose.onClick.AddListener(() => {
			Close();
		});
    }

}
