/*
 * Side navigation where each button maps to a Resources prefab path. SwitchTab destroys the
 * current tab when another is chosen, loads and instantiates the new one named after its path, and
 * moves the TabBack highlight to the button's height. Two dictionaries map buttons and paths in
 * both directions. initTabBack hides the highlight for one frame and then places it on the current
 * tab.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class Navigator : MonoBehaviour {
    public class Tab
    {
        /// <summary>
        /// These paths are both Resources.Load paths and the names given to the instantiated tab
        /// objects.
        /// </summary>
        public const string SCENE = "Tabs/TabScenes";
        public const string PRODUCT =  "Tabs/TabProducts";
        public const string CUSTOMER =  "Tabs/Customers/Customers";
        public const string CULTURE =  "Tabs/Culture/Culture";
        public const string Downloading = "Tabs/Downloading/TabDownloading";
        public const string SETTING =  "Tabs/Setting/TabSetting";
    }
    public Button BtnScenes;
    public Button BtnProducts;
    public Button BtnCustomers;
    public Button BtnCulture;
    public Button BtnDownloading;
    public Button BtnSetting;
    public Transform TabBack;
    public Transform Container;

    Dictionary<string, Button> BtnOfTab = new Dictionary<string, Button>();
    Dictionary<Button, string> TabOfBtn = new Dictionary<Button, string>();

	void Awake () 
    {
        addTab(BtnScenes, Tab.SCENE);
        addTab(BtnProducts, Tab.PRODUCT);
        addTab(BtnCustomers, Tab.CUSTOMER);
        addTab(BtnCulture, Tab.CULTURE);
        addTab(BtnDownloading,Tab.Downloading);
        addTab(BtnSetting, Tab.SETTING);
    }

    void Start()
    {
        StartCoroutine(initTabBack());
    }

    GameObject curTabObj;

    public GameObject ShowDefaultTab()
    {
        return SwitchTab(Tab.SCENE);
    }

    IEnumerator initTabBack()
    {
        TabBack.gameObject.SetActive(false);
        //等待对象初始化后获取正确的宽度
        yield return new WaitForEndOfFrame();
        TabBack.gameObject.SetActive(true);
        // Uses the name assigned in SwitchTab, which equals the tab path and is the key into
        // BtnOfTab.
        UpdateTabBack(curTabObj.name);
    }

    void addTab(Button btn,string tabPath)
    {
        BtnOfTab[tabPath] = btn;
        TabOfBtn[btn] = tabPath;
        // Each listener captures its own tabPath argument.
        btn.onClick.AddListener(()=>{
            SwitchTab(tabPath);
        });
    }

    public GameObject SwitchTab(string tabPath)
    {
        //判断是否需要切换
        if(curTabObj != null && curTabObj.name != tabPath)
        {
            // The name comparison works because instantiated tabs are named by their path;
            // choosing the current tab keeps it without reloading.
            Destroy(curTabObj);
            curTabObj = null;
        }
        //释放资源
        Resources.UnloadUnusedAssets();
        //判断是否需要创建
        if(curTabObj == null)
        {
            GameObject prefab = Resources.Load<GameObject>(tabPath);
            curTabObj = Instantiate(prefab, Container, false);
            curTabObj.name = tabPath;
        }
        UpdateTabBack(tabPath);
        return curTabObj;
    }

    void UpdateTabBack(string tabPath)
    {
        Vector3 tabBackPos = TabBack.position;
        // Only y follows the button; the highlight keeps its own x and z.
        tabBackPos.y = BtnOfTab[tabPath].transform.position.y;
        TabBack.position = tabBackPos;
    }
}
