/*
 * Customer page that registers as the Customers mediator and builds one row per customer from the
 * proxy's DataList. It rebuilds every row whenever an add, change or delete notification arrives.
 * Rows and the add button send editCustomer rather than opening an editor themselves.
 */
using System.Collections.Generic;
using PureMVC.Interfaces;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 客户页：列出服务器上的客户，点击一行或新增时发送 editCustomer，客户增删改后重建列表。
/// </summary>
public class Customers : MediatorBehaviour
{
    public const string NAME = "Customers";

    public Button BtnAdd;
    public Transform Container;
    public GameObject ItemPrefab;
    public GameObject EmptyTip;

    private CustomerRemoteProxy proxy;

    void Start()
    {
        Init(NAME);
        proxy = facade.RetrieveProxy(CustomerRemoteProxy.NAME) as CustomerRemoteProxy;
        BtnAdd.onClick.AddListener(() =>
        {
            // A null body asks MainMediator for a new customer.
            if (!Authority.CheckToTipGuest())
            {
                facade.SendNotification("editCustomer", null);
            }
        });
        UpdateList();
    }

    public override IList<string> ListNotificationInterests()
    {
        return new string[] { "addCustomer", "changeCustomer", "deleteCustomer" };
    }

    public override void HandleNotification(INotification notification)
    {
        // All three notifications lead to the same full rebuild, so the notification itself is not
        // read.
        UpdateList();
    }

    void UpdateList()
    {
        // Destroy only takes effect at the end of the frame, so childCount and the indices stay
        // fixed while this loop runs, and every old row is removed.
        for (int i = 0; i < Container.childCount; i++)
        {
            Destroy(Container.GetChild(i).gameObject);
        }
        foreach (CustomerData data in proxy.DataList)
        {
            CreateItem(ItemPrefab, Container, data).onClick.AddListener(() =>
            {
                facade.SendNotification("editCustomer", data);
            });
        }
        EmptyTip.SetActive(proxy.DataList.Count == 0);
    }

    /// <summary>
    /// One customer row, also used by CustomerSelector. Rows are named after the customer so each
    /// one can be told apart.
    /// </summary>
    public static Button CreateItem(GameObject prefab, Transform container, CustomerData data)
    {
        GameObject go = Instantiate(prefab, container, false);
        go.name = data.name;
        go.transform.Find("Label").GetComponent<Text>().text = data.name + "  " + data.telephone;
        // The prefab needs a Button on its root and a child named Label that has a Text, or these
        // lookups fail.
        return go.GetComponent<Button>();
    }
}
