/*
 * Password reset form built like the registration panel. It requests an SMS code with its own
 * countdown, validates the phone, code and both passwords, and posts a resetPWD request to
 * Config.AuthApi. On a reply with code 0 it runs ResetedCallback, shows a success alert and
 * closes; otherwise it alerts the server message. The login button runs ReturnCallback before
 * closing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using System;

public class ResetPWDPanel : UIBase
{

    public Button BtnToLogin;
    public InputField CellPhone;
    public InputField SMSCode;
    public Button BtnSMSCode;
    private Text SMSCodeBtnLabel;
    public InputField Pwd;
    public InputField PwdConfirm;
    public Button BtnConfirm;
    public Action ReturnCallback;
    public Action ResetedCallback;

    void Start()
    {
        BtnToLogin.onClick.AddListener(delegate {
            if(ReturnCallback != null){
                ReturnCallback();
            }
            Close();
        });
        SMSCodeBtnLabel = BtnSMSCode.transform.Find("Text").GetComponent<Text>();
        SMSCodeBtnLabel.text = Languages.SMSCodeBtnLabel;
        BtnSMSCode.onClick.AddListener(delegate {
            bool check = TextInputUtil.CheckIsMobilePhoneNum(CellPhone, Languages.CellPhoneIncorrect);
            if(check){
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("op", "sendSMSCode");
                param.Add("phone", CellPhone.text);
                // tmp is 2 here, where the registration panel sends 1; otherwise the SMS request
                // is identical.
                param.Add("tmp", "2");
                HttpUtil.Send(Config.AuthApi, param, OnGetSMSCode);
                // The button stays disabled until the countdown coroutine re-enables it, even if
                // the request fails.
                BtnSMSCode.interactable = false;
                this.StartCoroutine(SMSCodeBtnCountDown());
            }
        });
        BtnConfirm.onClick.AddListener(delegate {
            // Same order as registration but without the agreement check: the first failing field
            // shows its error and the rest are skipped.
            bool success = TextInputUtil.CheckIsMobilePhoneNum(CellPhone, Languages.CellPhoneIncorrect);
            if(success){
                success = TextInputUtil.CheckNotEmpty(SMSCode, Languages.SMSCodeEmpty);
            }
            if(success){
                success = isPwdOk();
            }
            if(success){
                success = confirmPwd();
            }
            if(success){
                // The loading indicator is removed in OnResetPWD before the reply is parsed.
                LoadingUtil.ShowSimpleLoading(transform as RectTransform);
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("op", "resetPWD");
                // The phone number is sent as the username.
                param.Add("username", CellPhone.text);
                param.Add("pwd", Pwd.text);
                param.Add("sms_code", SMSCode.text);
                HttpUtil.Send(Config.AuthApi, param, OnResetPWD);
            }
        });
    }

    void OnGetSMSCode(int reqId, UnityWebRequest request){
        Debug.Log(request.downloadHandler.text);
        var resp = JObject.Parse(request.downloadHandler.text);
        // Reads capitalised Code and Message keys, while OnResetPWD reads lowercase code and
        // message.
        if(resp.Value<string>("Code") != "OK"){
            Alert.Create(resp.Value<string>("Message"));
        }else{
            Alert.Create(Languages.SMSCodeWillSendToPhone.Replace("{phone}", CellPhone.text));
        }
    }

    void OnResetPWD(int reqId, UnityWebRequest request){
        Debug.Log(request.downloadHandler.text);
        LoadingUtil.CloseSimleLoading(transform);
        var resp = JObject.Parse(request.downloadHandler.text);
        // Success requires the code key to be present and equal to 0.
        bool success = resp["code"] != null && resp.Value<int>("code") == 0;
        if(success){
            if(ResetedCallback != null){
                ResetedCallback();
            }
            // Created after the callback, which may open the login panel, so the alert shows
            // over it; as its own pop-up it stays visible after this panel closes.
            Alert.Create(Languages.PWD_RESET_SUCC);
            Close();
        }else{
            Alert.Create(resp.Value<string>("message"));
        }
    }

    /// <summary>
    /// The label shows the start value at once, then one less each second. At 0 the button is
    /// re-enabled and the plain label restored, so the default lasts 60 seconds.
    /// </summary>
    IEnumerator SMSCodeBtnCountDown(int secounds = 60){
        SMSCodeBtnLabel.text = Languages.SMSCodeBtnLabel + "(" + secounds + ")";
        while(true){
            yield return new WaitForSeconds(1);
            secounds--;
            SMSCodeBtnLabel.text = Languages.SMSCodeBtnLabel + "(" + secounds + ")";
            if(secounds <= 0){
                BtnSMSCode.interactable = true;
                SMSCodeBtnLabel.text = Languages.SMSCodeBtnLabel;
                this.StopCoroutine("SMSCodeBtnCountDown");
                break;
            }
        }
    }

    private bool isPwdOk(){
        // Passwords need at least five characters; an empty field fails and shows PwdMustMoreThen.
        bool ok = Pwd.text != null && Pwd.text.Length > 4;
        if(!ok){
            TextInputUtil.ShowInputError(Pwd, Languages.PwdMustMoreThen);
        }
        return ok;
    }

    private bool confirmPwd(){
        // Exact comparison; on a mismatch the error is shown on the confirmation field, not the
        // first password.
        bool ok = PwdConfirm.text == Pwd.text;
        if(!ok){
            TextInputUtil.ShowInputError(PwdConfirm, Languages.PwdNotTheSame);
        }
        return ok;
    }
}
