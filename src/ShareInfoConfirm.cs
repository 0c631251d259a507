/*
 * Builds a sign dropdown whose first option means manual entry, followed by each saved sign from
 * SignRemoteProxy in list order. Picking a saved sign copies its three fields into the form. The
 * customer button opens the customer selector and keeps the chosen customer in customerData.
 * Confirm requires a company name, hands ConfirmCallback a new SalerSignData made from the fields,
 * then closes.
 */
using System;
using System.Collections.Generic;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 分享信息确认：公司、联系方式和说明可从已存签名中选，也可直接输入；客户可选，未选为“未指定”。
/// </summary>
public class ShareInfoConfirm : UIBase
{
    public Dropdown SignDropdown;
    public InputField NameField;
    public InputField ContactField;
    public InputField CommentField;
    public Text CustomerLabel;
    public Button BtnCustomer;
    public Button BtnConfirm;
    public Button BtnClose;

    public Action<SalerSignData> ConfirmCallback;
    public CustomerData customerData;

    private List<SalerSignData> signs;

    void Start()
    {
        signs = (Facade.Instance.RetrieveProxy(SignRemoteProxy.NAME) as SignRemoteProxy).DataList;
        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
        options.Add(new Dropdown.OptionData("手动输入"));
        foreach (SalerSignData sign in signs)
        {
            options.Add(new Dropdown.OptionData(sign.name));
        }
        SignDropdown.AddOptions(options);
        // Option 0 keeps the typed text; option i fills the fields from saved sign i - 1.
        SignDropdown.onValueChanged.AddListener((int idx) =>
        {
            // Going back to option 0 leaves whatever the fields hold, including text copied
            // earlier from a sign.
            if (idx > 0)
            {
                NameField.text = signs[idx - 1].name;
                ContactField.text = signs[idx - 1].contact;
                CommentField.text = signs[idx - 1].comment;
            }
        });

        BtnCustomer.onClick.AddListener(() =>
        {
            // customerData keeps whatever was assigned from outside until a customer is picked
            // here.
            ModuleUtil.DisplayCustomerSelector().SelectCallback = (data) =>
            {
                customerData = data;
                CustomerLabel.text = data.name;
            };
        });

        // Closing without confirming ends the share, through the CloseCallback set by SceneShareHelper.
        BtnClose.onClick.AddListener(Close);
        // The sign passed on has id 0 even when it came from the dropdown, because it is built
        // from the fields, not taken from signs.
        BtnConfirm.onClick.AddListener(() =>
        {
            if (!TextInputUtil.CheckNotEmpty(NameField, "请输入公司名称"))
            {
                return;
            }
            // customerData is already set when the callback reads it.
            ConfirmCallback(new SalerSignData()
            {
                name = NameField.text,
                contact = ContactField.text,
                comment = CommentField.text
            });
            Close();
        });
    }
}
