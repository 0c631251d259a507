/*
 * Activation code help popup: one button closes it, and the other opens a tel link for the
 * platform dialer.
 */
using UnityEngine;
using UnityEngine.UI;

public class RegisterActiveCodeHelp : UIBase{
	public Button BtnClose;
	public Button BtnConnectCusService;
	
	void Start(){
		BtnClose.onClick.AddListener(() => {
			Close();
		});

		BtnConnectCusService.onClick.AddListener(() => {
			Application.OpenURL("tel://4000000000");
		});
	}
}
