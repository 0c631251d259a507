/*
 * Startup and screen-switching hub, a Unity component that registers itself as a PureMVC mediator.
 * Awake wires prefabs and UI layers into static helpers, and Start loads the config. Once the
 * config arrives, the app starts at once from a stored login or shows the Entrance mediator until
 * that mediator reports completion. Starting registers all proxies and then shows the navigator.
 * After that, notifications open product or customer popups, or replace the navigator with the
 * scene editor or viewer, whose exit callbacks bring the navigator back.
 */
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MainMediator : MediatorBehaviour
{
    public GameObject InputFieldErrorTipPrefab;
    public GameObject SimpleLoadingPrefab;
    public GameObject ProgressPanelPrefab;
    public Transform ZeroLevelLayer;
    public Transform PopUpLayer;
    public Transform UpOverPopupLayer;
    public GameObject PopUpModeObj;
    public GameObject AlertPrefab;

    public const string NAME = "MainMediator";

    /// <summary>
    /// Views currently open. Null means not created or already destroyed, and the open methods test
    /// this to avoid duplicates.
    /// </summary>
    GameObject ObjMainNavigator;
    GameObject ObjProductInspector;
    GameObject ObjSceneEditor;
    GameObject ObjSceneViewer;
    GameObject ObjCustomerEditor;

    void Awake()
    {
        // Runs before Init and Start, because the loading, alert and popup helpers read these
        // static references.
        InitFrameWork();
        Init(NAME);
        Config.screenOrientation = Screen.orientation;
        // Frees unreferenced assets whenever the OS reports low memory.
        Application.lowMemory += () =>
        {
            Resources.UnloadUnusedAssets();
        };
    }

    void Start()
    {
        LoadingUtil.ShowSimpleLoading();
        Config.Init(OnConfigInit);
    }

    void OnConfigInit()
    {
        LoadingUtil.CloseSimpleLoading();
        // A stored login skips the Entrance flow.
        if (Authority.LocalAuth())
        {
            Authority.IsGuest = false;
            StartApp();
        }
        else
        {
            StartEntrance();
        }
    }

    void StartEntrance()
    {
        // Skips registration if an Entrance mediator is already present, so the completion handler
        // is attached only once.
        if (!Facade.Instance.HasMediator("Entrance"))
        {
            Entrance em = new Entrance();
            em.EnterComplete += onEnterComplete;
            Facade.Instance.RegisterMediator(em);
        }
    }

    void onEnterComplete()
    {
        // Removing Entrance first lets a later logout register a new one.
        Facade.Instance.RemoveMediator("Entrance");
        StartApp();
    }

    void StartApp()
    {
        PrepareModel();
        PrepareView();
        ShowMainNavigator();
    }

    void PrepareModel()
    {
        // These registrations run again each time StartApp follows a logout and re-entry.
        // CustomerProxy reads the database in its constructor here.
        facade.RegisterProxy(new SceneProxy());
        facade.RegisterProxy(new ProductProxy());
        facade.RegisterProxy(new CustomerProxy());
        facade.RegisterProxy(new MaskTextureProxy());
        facade.RegisterProxy(new MyPatternProxy());
        facade.RegisterProxy(new ShareProxy());
        facade.RegisterProxy(new PersonalPDProxy());
        facade.RegisterProxy(new CustomerRemoteProxy());
        facade.RegisterProxy(new ShareRemoteProxy());
        facade.RegisterProxy(new SignRemoteProxy());
        facade.RegisterProxy(new DeviceRemoteProxy());

        // Must come after registration. AddDeviceInfo sends a record only while the stored
        // isAddDevice flag is 0.
        DeviceRemoteProxy deviceRemoteProxy = (DeviceRemoteProxy)(Facade.Instance.RetrieveProxy(DeviceRemoteProxy.NAME));
        deviceRemoteProxy.AddDeviceInfo();

        ProductDownloadProxy downloadProxy = new ProductDownloadProxy();
        Facade.Instance.RegisterProxy(downloadProxy);
        downloadProxy.CheckToContinueDownloadProductPack();
    }

    void PrepareView()
    {

    }

    void InitFrameWork()
    {
        TextInputUtil.ErrorTipPrefab = InputFieldErrorTipPrefab;
        LoadingUtil.SimpleLoadingPrefab = SimpleLoadingPrefab;
        LoadingUtil.ProgressPanelPrefab = ProgressPanelPrefab;
        PopUpMgr.getInstance().PopUpLayer = PopUpLayer;
        PopUpMgr.getInstance().modeObj = PopUpModeObj;
        UILayers.ZeroLevelLayer = ZeroLevelLayer as RectTransform;
        UILayers.PopUpLayer = PopUpLayer as RectTransform;
        UILayers.UpOverPopupLayer = UpOverPopupLayer as RectTransform;
        List<GraphicRaycaster> gr = new List<GraphicRaycaster>();
        gr.Add(ZeroLevelLayer.GetComponent<GraphicRaycaster>());
        gr.Add(PopUpLayer.GetComponent<GraphicRaycaster>());
        gr.Add(UpOverPopupLayer.GetComponent<GraphicRaycaster>());
        InputUtil.GraphicRaycasterList = gr;
        Alert.AlertPrefab = AlertPrefab;
    }

    public override IList<string> ListNotificationInterests()
    {
        // Must list every name HandleNotification switches on, or that case never fires.
        return new string[] { "inspectProduct", "loadSceneTemplate", "editCustomer", "viewScene", "logout" };
    }

    public override void HandleNotification(INotification notification)
    {
        switch (notification.Name)
        {
            case "inspectProduct":
                // Bodies are cast with as, so a body of another type arrives as null.
                InspectProduct(notification.Body as LocalPDData);
                break;
            case "loadSceneTemplate":
                LoadSceneTemplate(notification.Body as LocalSceneTPData);
                break;
            case "editCustomer":
                EditCustomer(notification.Body as CustomerData);
                break;
            case "viewScene":
                ViewScene(notification.Body as MySceneData);
                break;
            case "logout":
                Logout();
                break;
        }
    }

    GameObject ShowMainNavigator(string tab = null)
    {
        if (ObjMainNavigator == null)
        {
            // Narrow devices get their own prefab. The navigator is created once and reused until
            // CloseAllView destroys it.
            string prefabPath = DeviceUtil.isLongNarrowDevice ? "Tabs/NavigatorNarrow" : "Tabs/Navigator";
            ObjMainNavigator = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>(prefabPath), ZeroLevelLayer, false);
        }

        Navigator nav = ObjMainNavigator.GetComponent<Navigator>();
        // Null shows the default tab. Otherwise the tab is a path such as Tabs/TabScenes. Either
        // way the tab's object is returned.
        if (tab == null)
        {
            return nav.ShowDefaultTab();
        }
        else
        {
            return nav.SwitchTab(tab);
        }
    }

    void InspectProduct(LocalPDData data)
    {
        // A request while an inspector is open is ignored, data included.
        if (ObjProductInspector == null)
        {
            ObjProductInspector = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("ProductInspector"));
            PopUpMgr.getInstance().PopUp(ObjProductInspector);
            ProductInspector inspector = ObjProductInspector.GetComponent<ProductInspector>();
            inspector.Data = data;
        }
    }

    void LoadSceneTemplate(LocalSceneTPData data)
    {
        // Destroys the navigator and inspector first, so the editor replaces them instead of
        // stacking.
        CloseAllView();
        if (ObjSceneEditor == null)
        {
            ObjSceneEditor = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("SceneEdit/SceneEditor"), this.transform.parent, false);
        }
        SceneEditorMediator mediator = ObjSceneEditor.GetComponent<SceneEditorMediator>();
        // OnExitEdit clears the editor reference and restores the navigator on the scenes tab.
        mediator.ExitCallback = OnExitEdit;
        mediator.LoadScene(data);
    }

    private void OnExitEdit()
    {
        ObjSceneEditor = null;
        ShowMainNavigator("Tabs/TabScenes");
    }

    void ViewScene(MySceneData data)
    {
        CloseAllView();
        if (ObjSceneViewer == null)
        {
            ObjSceneViewer = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("SceneView/SceneViewer"), this.transform.parent, false);
        }
        SceneViewer viewer = ObjSceneViewer.GetComponent<SceneViewer>();
        viewer.LoadScene(data);
				// OnExitView reopens the scenes tab and selects its MyScenes toggle.
				viewer.ExitCallback = OnExitView;
    }

    private void OnExitView()
    {
        ObjSceneViewer = null;
        GameObject tabObj = ShowMainNavigator("Tabs/TabScenes");
        TabScenes tabScenes = tabObj.GetComponent<TabScenes>();
        tabScenes.SelectToggle("Tabs/Scenes/MyScenes");
    }

    void EditCustomer(CustomerData data = null)
    {
        // As with the inspector, a second request while the editor is open is dropped.
        if (ObjCustomerEditor == null)
        {
            ObjCustomerEditor = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("Tabs/Customers/CustomerEditor"));
            PopUpMgr.getInstance().PopUp(ObjCustomerEditor);
            CustomerEditor editor = ObjCustomerEditor.GetComponent<CustomerEditor>();
            editor.Data = data;
        }
    }

				/// <summary>
				/// Clears the stored login before closing views, so the Entrance flow runs again.
				/// </summary>
				void Logout() {
						Authority.ClearAuthCookie();
						CloseAllView();
						StartEntrance();
				}

    /// <summary>
    /// Only the navigator and product inspector are destroyed here. The editor, viewer and customer
    /// editor references are left as they are.
    /// </summary>
    void CloseAllView()
    {
        if (ObjMainNavigator != null)
        {
            Destroy(ObjMainNavigator);
            ObjMainNavigator = null;
        }
        if (ObjProductInspector != null)
        {
            Destroy(ObjProductInspector);
            ObjProductInspector = null;
        }
        Resources.UnloadUnusedAssets();
    }
}
