/*
 * Registration form that validates input, requests an SMS code and submits the account to
 * Config.AuthApi through HttpUtil. Requesting a code disables its button for a 60-second
 * countdown. Submitting shows a loading indicator that OnRegister removes before parsing the JSON
 * reply. A reply with code 0 passes the phone number to RegisteredCallback; any other reply shows
 * its message in an Alert.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Newtonsoft.Json.Linq;
using PureMVC.Patterns;
using System.Collections;
using System.Collections.Generic;
using System;

public class RegisterPanel : UIBase
{

    public Button BtnToLogin;
    public InputField ActiveCode;
    public Button BtnActiveCodeHelp;
    public InputField CellPhone;
    public InputField SMSCode;
    public Button BtnSMSCode;
    private Text SMSCodeBtnLabel;
    public InputField Pwd;
    public InputField PwdConfirm;
    public Toggle TogAgreement;
    private Color togLabelOriColor;
    public Button BtnAgreement;
    public Button BtnReg;
    public Action<string> RegisteredCallback;

    public void Awake()
    {
        // Stored once, before any error styling, so ShowToggleError can be given the label's
        // original colour.
        togLabelOriColor = TextInputUtil.GetToggleLabelColor(TogAgreement);
    }

    void Start()
    {
        // Asks the login view to open through a PureMVC notification, then closes this panel.
        BtnToLogin.onClick.AddListener(delegate {
            Facade.Instance.SendNotification("login");
            Close();
        });
        // The label is the button's child named Text, which the countdown rewrites every second.
        SMSCodeBtnLabel = BtnSMSCode.transform.Find("Text").GetComponent<Text>();
        SMSCodeBtnLabel.text = Languages.SMSCodeBtnLabel;
        BtnSMSCode.onClick.AddListener(delegate {
            bool check = TextInputUtil.CheckIsMobilePhoneNum(CellPhone, Languages.CellPhoneIncorrect);
            if(check){
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("op", "sendSMSCode");
                param.Add("phone", CellPhone.text);
                // The SMS request differs from ResetPWDPanel's only in tmp, which is 1 here and 2
                // there.
                param.Add("tmp", "1");
                HttpUtil.Send(Config.AuthApi, param, OnGetSMSCode);
                BtnSMSCode.interactable = false;
                this.StartCoroutine(SMSCodeBtnCountDown());
            }
        });
        BtnAgreement.onClick.AddListener(delegate {
            PopUpMgr.getInstance().PopUp("Resources/Entrance/RegisterAgreement", true);
        });
        BtnReg.onClick.AddListener(delegate {
            // Checks run in the order phone, SMS code, password length, confirmation, agreement,
            // and stop at the first failure so only one field shows an error.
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
                success = TogAgreement.isOn;
                if(!success){
                    TextInputUtil.ShowToggleError(TogAgreement, togLabelOriColor);
                }
            }
            if(success){
                LoadingUtil.ShowSimpleLoading(transform as RectTransform);
                Dictionary<string, string> param = new Dictionary<string, string>();
                // The phone number doubles as the username.
                param.Add("op", "register_nocode");
                param.Add("username", CellPhone.text);
                param.Add("pwd", Pwd.text);
                param.Add("sms_code", SMSCode.text);
                HttpUtil.Send(Config.AuthApi, param, OnRegister);
            }
        });
    }

    void OnGetSMSCode(int reqId, UnityWebRequest request){
        var resp = JObject.Parse(request.downloadHandler.text);
        // The SMS reply is read with capitalised Code and Message keys, unlike the registration
        // reply's lowercase code and message.
        if(resp.Value<string>("Code") != "OK"){
            Alert.Create(resp.Value<string>("Message"));
        }else{
            Alert.Create(Languages.SMSCodeWillSendToPhone.Replace("{phone}", CellPhone.text));
        }
    }

    void OnRegister(int reqId, UnityWebRequest request){
        LoadingUtil.CloseSimleLoading(transform);
        var resp = JObject.Parse(request.downloadHandler.text);
        // Success needs the code key to be present and equal to 0.
        bool success = resp["code"] != null && resp.Value<int>("code") == 0;
        if(success){
            if(RegisteredCallback != null){
                RegisteredCallback(CellPhone.text);
            }
        }else{
            Alert.Create(resp.Value<string>("message"));
        }
    }

    /// <summary>
    /// Shows 60 immediately, then counts down after each one-second wait. After 60 waits it reaches
    /// 0, re-enables the button and restores the plain label.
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
        // Requires at least five characters.
        bool ok = Pwd.text != null && Pwd.text.Length > 4;
        if(!ok){
            TextInputUtil.ShowInputError(Pwd, Languages.PwdMustMoreThen);
        }
        return ok;
    }

    private bool confirmPwd(){
        // Compared exactly, so any whitespace difference counts as a mismatch.
        bool ok = PwdConfirm.text == Pwd.text;
        if(!ok){
            TextInputUtil.ShowInputError(PwdConfirm, Languages.PwdNotTheSame);
        }
        return ok;
    }
}
