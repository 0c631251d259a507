/*
 * Wires the personal center buttons. Seller signs and password reset open only for non-guests,
 * with an alert otherwise, and logout sends the logout notification. A completed password reset
 * also logs out.
 */
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 个人中心主界面
/// </summary>
public class TabSetting : MonoBehaviour
{
    public Button BtnDisplaySalerSigns;
    public Button BtnLogout;
    public Button BtnResetPWD;

    void Start()
    {
        BtnDisplaySalerSigns.onClick.AddListener(() =>
        {
            if (!Authority.IsGuest)
            {
                ModuleUtil.DisplaySalerSignsModule();
            }
            else
            {
                Alert.Create(Languages.GUEST_AUTH_FUNC_INVALID);
            }
        });

        BtnLogout.onClick.AddListener(() =>
        {
            Facade.Instance.SendNotification("logout");
        });

        BtnResetPWD.onClick.AddListener(() =>
        {
            if (!Authority.IsGuest)
            {
                // The reset panel's CellPhone field is prefilled with the logged-in username.
                var resetPanel = PopUpMgr.getInstance().PopUp("Resources/Entrance/ResetPWD", true) as ResetPWDPanel;
                resetPanel.CellPhone.text = Authority.GetAuthInfo().username;
                resetPanel.ResetedCallback = OnPWDReseted;
            }
            else
            {
                Alert.Create("注册用户才能重置密码");
            }
        });
    }

    void OnPWDReseted()
    {
        Facade.Instance.SendNotification("logout");
    }
}
