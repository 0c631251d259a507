/*
 * Lists the saved signs from SignRemoteProxy.DataList and edits one in a form. Clicking a list
 * item loads that sign, and a null selection means the form holds a new one. Save builds a fresh
 * SalerSignData from the fields and calls the proxy's Add or Edit, depending on the selection.
 * OnSaved then rebuilds the list and selects what the proxy passed back. Delete asks the proxy to
 * remove the current sign, then rebuilds the list and resets the form without waiting for the
 * answer.
 */
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 签名管理：左侧列出签名，点击一项在表单中编辑；“新建”清空表单；保存、删除都经过 SignRemoteProxy。
/// </summary>
public class SalerSigns : UIBase
{
    public Transform Container;
    public GameObject ItemPrefab;
    public GameObject EmptyTip;
    public InputField NameField;
    public InputField ContactField;
    public InputField CommentField;
    public Button BtnNew;
    public Button BtnSave;
    public Button BtnDelete;
    public Button BtnClose;

    private SignRemoteProxy proxy;

    /// <summary>
    /// The sign being edited; null while the form holds a new one.
    /// </summary>
    private SalerSignData current;

    void Start()
    {
        proxy = Facade.Instance.RetrieveProxy(SignRemoteProxy.NAME) as SignRemoteProxy;
        BtnClose.onClick.AddListener(Close);
        BtnNew.onClick.AddListener(() => Select(null));
        BtnSave.onClick.AddListener(Save);
        // Delete is shown only while a saved sign is selected (see Select), so current is set
        // whenever this runs.
        BtnDelete.onClick.AddListener(() =>
        {
            // The proxy drops the sign locally at once; a refusal is only reported.
            proxy.Delete(current.id, (succ) =>
            {
                if (!succ)
                {
                    Alert.Create("删除签名失败");
                }
            });
            UpdateList();
            Select(null);
        });
        UpdateList();
        Select(null);
    }

    void UpdateList()
    {
        // Destroy takes effect at the end of the frame, so childCount stays fixed and GetChild(i)
        // stays valid through this loop; the new items are added after the old ones.
        for (int i = 0; i < Container.childCount; i++)
        {
            Destroy(Container.GetChild(i).gameObject);
        }
        foreach (SalerSignData data in proxy.DataList)
        {
            GameObject go = Instantiate(ItemPrefab, Container, false);
            go.name = data.name;
            go.transform.Find("Label").GetComponent<Text>().text = data.name + "  " + data.contact;
            // Each item's listener keeps its own data, because the foreach variable is fresh on
            // every iteration.
            go.GetComponent<Button>().onClick.AddListener(() => Select(data));
        }
        EmptyTip.SetActive(proxy.DataList.Count == 0);
    }

    void Select(SalerSignData data)
    {
        current = data;
        NameField.text = data != null ? data.name : string.Empty;
        ContactField.text = data != null ? data.contact : string.Empty;
        CommentField.text = data != null ? data.comment : string.Empty;
        // A null selection hides Delete, so the next Save adds a sign instead of editing one.
        BtnDelete.gameObject.SetActive(data != null);
    }

    void Save()
    {
        if (!TextInputUtil.CheckNotEmpty(NameField, "请输入公司名称"))
        {
            return;
        }
        // This is a new object rather than current, so a failed save leaves the listed sign
        // untouched; a new sign gets id 0, and an edit keeps current.id.
        SalerSignData data = new SalerSignData()
        {
            id = current != null ? current.id : 0,
            name = NameField.text,
            contact = ContactField.text,
            comment = CommentField.text
        };
        if (current == null)
        {
            proxy.Add(data, OnSaved);
        }
        else
        {
            // If the proxy's result is not a SalerSignData, the cast gives null, and a successful
            // OnSaved then resets the form to a new sign.
            proxy.Edit(data, (succ, res) => OnSaved(succ, res as SalerSignData));
        }
    }

    void OnSaved(bool succ, SalerSignData data)
    {
        if (succ)
        {
            UpdateList();
            // Selecting the data the proxy passed back lets a second Save edit it instead of
            // adding it again. On failure the form keeps what was typed.
            Select(data);
        }
        else
        {
            Alert.Create("保存签名失败");
        }
    }
}
