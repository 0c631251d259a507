/*
 * Edits one customer in a pop-up: Start fills the fields from Data and wires the buttons, Save
 * builds a CustomerData from the fields and hands it to the proxy's Add or Edit, and OnSaved
 * closes the window only when the server accepts. On a refusal the window stays open, so the typed
 * text is kept for another try.
 */
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 客户编辑窗口：Data 为 null 时新建客户；保存和删除都经过 CustomerRemoteProxy，服务器拒绝时提示。
/// </summary>
public class CustomerEditor : UIBase
{
    public CustomerData Data;

    public InputField NameField;
    public InputField TelField;
    public InputField SalerField;
    public InputField CommunityField;
    public InputField CommentsField;
    public Button BtnSave;
    public Button BtnDelete;
    public Button BtnClose;

    private CustomerRemoteProxy proxy;

    // Data is set right after the pop-up, so the fields are filled here rather than in Awake.
    void Start()
    {
        proxy = Facade.Instance.RetrieveProxy(CustomerRemoteProxy.NAME) as CustomerRemoteProxy;
        if (Data != null)
        {
            NameField.text = Data.name;
            TelField.text = Data.telephone;
            SalerField.text = Data.saler;
            CommunityField.text = Data.community;
            CommentsField.text = Data.comments;
        }
        // Delete is offered only for an existing customer, because its handler reads Data.id.
        BtnDelete.gameObject.SetActive(Data != null);

        BtnClose.onClick.AddListener(Close);
        BtnSave.onClick.AddListener(Save);
        BtnDelete.onClick.AddListener(() =>
        {
            // The proxy drops the customer locally at once; a refusal is only reported.
            proxy.Delete(Data.id, (succ) =>
            {
                if (!succ)
                {
                    Alert.Create("删除客户失败");
                }
            });
            // Close runs right after the request is handed over, not in the callback, so the
            // window does not wait for the server's answer.
            Close();
        });
    }

    void Save()
    {
        if (!TextInputUtil.CheckNotEmpty(NameField, "请输入客户名称"))
        {
            return;
        }
        // A new object is sent rather than Data itself, so Data stays unchanged when the server
        // refuses; a new customer is sent with id 0.
        CustomerData data = new CustomerData()
        {
            id = Data != null ? Data.id : 0,
            name = NameField.text,
            telephone = TelField.text,
            saler = SalerField.text,
            community = CommunityField.text,
            comments = CommentsField.text
        };
        if (Data == null)
        {
            proxy.Add(data, (succ, res) => OnSaved(succ));
        }
        else
        {
            proxy.Edit(data, (succ, res) => OnSaved(succ));
        }
    }

    void OnSaved(bool succ)
    {
        if (succ)
        {
            Close();
        }
        else
        {
            Alert.Create("保存客户失败");
        }
    }
}
