/*
 * Mediator that drives the login, register and password-reset panels before entry. Each panel is
 * opened by a notification and kept in a field, so a repeated notification does not open a second
 * copy. The panels report back through callbacks that send further notifications, and a successful
 * login ends in EnterComplete. A background Image is added to ZeroLevelLayer on register and
 * destroyed on removal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PureMVC.Interfaces;
using PureMVC.Patterns;

// 进入游戏
public class Entrance : Mediator {
	public const string NAME = "Entrance";

	public Action EnterComplete;

    LoginPanel login;
    RegisterPanel register;
    ResetPWDPanel resetPWD;

	public Entrance() : base(NAME) {}
	
	override public void OnRegister() {
        // 首先是发送login通知
        SendNotification(MainNotes.LOGIN);
        // OnRemove destroys this same Image component, so the add and the destroy must stay
        // paired.
        Image bg = GameObject.Find("ZeroLevelLayer").AddComponent<Image>();
        bg.sprite = Resources.Load<Sprite>("back");
	}
	
	override public void OnRemove() {
        login = null;
        register = null;
        resetPWD = null;
        UnityEngine.Object.Destroy(GameObject.Find("ZeroLevelLayer").GetComponent<Image>());
	}
	
	override public IList<string> ListNotificationInterests() {
		IList<string> lst = new List<string>();
		lst.Add(MainNotes.LOGIN);
		lst.Add(MainNotes.REGISTER);
		lst.Add(MainNotes.RESET_PWD);
		return lst;
	}
	
	override public void HandleNotification(INotification notification) {
		switch(notification.Name) {
        case MainNotes.LOGIN:
            if (login == null) {
                login = PopUpMgr.getInstance().PopUp(PathDefine.LOGIN) as LoginPanel;
                // The body is a user name to prefill; OnRegistered passes the registered phone
                // number here.
                login.NameToLogin = notification.Body as string;
                login.LoginedCallback = OnLogined;
            }
		    break;
        case MainNotes.REGISTER:
            if (register == null){
                register = PopUpMgr.getInstance().PopUp(PathDefine.REGISTER) as RegisterPanel;
                register.RegisteredCallback = OnRegistered;
            }
            break;
        case MainNotes.RESET_PWD:
            if (resetPWD == null){
                resetPWD = PopUpMgr.getInstance().PopUp(PathDefine.RESET_PWD) as ResetPWDPanel;
                resetPWD.ReturnCallback = OnReturnFromPWDReset;
                resetPWD.ResetedCallback = OnPWDReseted;
            }
            break;
		}
	}

    void OnRegistered(string cellPhone){
        PopUpMgr.getInstance().Close(register);
        register = null;
        // Reopens login with the new number already filled in, then shows the success alert.
        SendNotification(MainNotes.LOGIN, cellPhone);
        Alert.Create(Languages.REGISTER_SUCC_TO_LOGIN);
    }

    void OnLogined(){
        PopUpMgr.getInstance().Close(login);
        if (register != null){
            PopUpMgr.getInstance().Close(register);
        }
        if (EnterComplete != null){
            EnterComplete();
        }
    }
    
    void OnReturnFromPWDReset(){
        // Both reset outcomes, returning or finishing, lead back to the login panel.
        Facade.SendNotification(MainNotes.LOGIN);
    }

    void OnPWDReseted(){
        Facade.SendNotification(MainNotes.LOGIN);
    }
}
