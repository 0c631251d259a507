/*
 * Lists the customers the proxy already holds, one button per customer built by
 * Customers.CreateItem, and shows EmptyTip when there are none.
 */
using System;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 客户选择窗口：点击一个客户后交给 SelectCallback 并关闭。
/// </summary>
public class CustomerSelector : UIBase
{
    public Transform Container;
    public GameObject ItemPrefab;
    public GameObject EmptyTip;
    public Button BtnClose;

    public Action<CustomerData> SelectCallback;

    void Start()
    {
        BtnClose.onClick.AddListener(Close);
        CustomerRemoteProxy proxy = Facade.Instance.RetrieveProxy(CustomerRemoteProxy.NAME) as CustomerRemoteProxy;
        foreach (CustomerData data in proxy.DataList)
        {
            // Each listener keeps its own data, because foreach gives a fresh variable on each
            // pass.
            Customers.CreateItem(ItemPrefab, Container, data).onClick.AddListener(() =>
            {
                if (SelectCallback != null)
                {
                    SelectCallback(data);
                }
                // The window closes after any pick, even when no SelectCallback is set.
                Close();
            });
        }
        EmptyTip.SetActive(proxy.DataList.Count == 0);
    }
}
