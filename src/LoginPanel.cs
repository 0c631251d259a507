/*
 * Login panel that validates a phone number and a non-empty password, then posts them to the auth
 * API. On success it stores the server's JSON reply as the auth cookie and marks the user as
 * non-guest. The guest button skips the server and marks the user as guest. Both paths end in
 * LoginedCallback, which Entrance uses to finish entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PureMVC.Patterns;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;

public class LoginPanel : UIBase {
    // ui
    public string NameToLogin;
	public InputField NameField;
	public InputField PwdField;
	public Button BtnLogin;
    public Button BtnFindPwd;
    public Button BtnToRegister;
    public Button BtnExpressTry;

    public System.Action LoginedCallback;
	
	void Start() {
        // Entrance sets NameToLogin right after PopUp and before Start runs, so it can prefill the
        // field.
        if (NameToLogin != null){
            NameField.text = NameToLogin;
        }

		BtnLogin.onClick.AddListener(() => {
			bool canLogin = TextInputUtil.CheckIsMobilePhoneNum(NameField, Languages.InputValidPhone);
			if (canLogin){
				canLogin = TextInputUtil.CheckNotEmpty(PwdField, Languages.PwdMustMoreThen);
			}

			if (canLogin){
                LoadingUtil.ShowSimpleLoading(this.transform as RectTransform, 1);
                string url = Config.AuthApi;
                var data = new Dictionary<string, string>(){
                    {"op", "login"},
                    {"username", NameField.text},
                    {"pwd", PwdField.text}
                    };
                HttpUtil.Send(url, data, OnLogin);
			}
		});

        BtnToRegister.onClick.AddListener(()=>{
            Facade.Instance.SendNotification(MainNotes.REGISTER);
            this.Close();
        });

        BtnFindPwd.onClick.AddListener(()=>{
            Facade.Instance.SendNotification(MainNotes.RESET_PWD);
            this.Close();
        });

        BtnExpressTry.onClick.AddListener(()=>{
            Authority.IsGuest = true;
            LoginedCallback?.Invoke();
        });
	}

    void OnLogin(int reqId, UnityWebRequest request){
        LoadingUtil.CloseSimleLoading(this.transform);
        var json = JObject.Parse(request.downloadHandler.text);
        // Success needs a code field equal to 0; anything else shows the server's message.
        bool succ = json["code"] != null && json.Value<int>("code") == 0;
        if (succ){
            Authority.IsGuest = false;
            // The whole reply is saved, so Authority.GetAuthInfo later reads uid, username, time
            // and token from its top-level fields.
            Authority.SaveAuthCookie(json.ToString());
            LoginedCallback?.Invoke();
        }else{
            Alert.Create(json.Value<string>("message"));
        }
    }
}
