/*
 * Panel with three tabs that passes its selection callback and ClickToLoadTexture to the showing
 * tab's ITextureSelector, both when set and whenever a tab is shown. The hide toggle slides the
 * panel 300 units right. SelectMyPattern stores an id and reloads the pattern tab, and OnTabShow
 * selects that pattern and then clears the id.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TextureSelector: UIBase
{
    public const string TabProductSelector = "ProductSelector";
    public const string TabMyPatternSelector = "MyPatternSelector";
    public const string TabPersonalPDSelector = "PersonalPDSelector";
    public Toggle BtnHide;

    private System.Action<ITextureData> _TextureSelectCallback;
    /// <summary>
    /// Also updates the tab currently shown; tabs shown later get it in OnTabShow.
    /// </summary>
    public System.Action<ITextureData> TextureSelectCallback {
        get {
            return _TextureSelectCallback;
        }
        set {
            _TextureSelectCallback = value;
            if(curTextureSelector != null)
            {
                curTextureSelector.TextureSelectCallback = value;
            }
        }
    }

    private bool _ClickToLoadTexture;
    public bool ClickToLoadTexture{
        get{
            return _ClickToLoadTexture;
        }

        set{
            _ClickToLoadTexture = value;
             if(curTextureSelector != null)
            {
                curTextureSelector.ClickToLoadTexture = value;
            }
        }
    }

    private ITextureSelector curTextureSelector;
    public TabToggle tabs;
    private Vector2 oriPos;

    /// <summary>
    /// Pattern id waiting for the pattern tab to show; 0 means none.
    /// </summary>
    private int myPatternToSelect;
    void Awake(){
        this.tabs = this.GetComponent<TabToggle>();
        this.tabs.TabShowCallback = OnTabShow;
    }
    void Start()
    {
        // Captured at Start; showing and hiding are both measured from this position.
        this.oriPos = (transform as RectTransform).anchoredPosition;
        BtnHide.onValueChanged.AddListener(delegate(bool isOn){
            this._switchDisplay(isOn);
        });
        BtnHide.isOn = true;

        this.tabs.AddTab("产品", "SceneEdit/ProductSelector", TabProductSelector, true);
        this.tabs.AddTab("自定义", "SceneEdit/MyPatternSelector", TabMyPatternSelector, false);
        this.tabs.AddTab("个人", "SceneEdit/PersonalPDSelector", TabPersonalPDSelector, false);
    }

    public void ShowTab(string flag, bool reload = false){
        this.tabs.SelectToggle(flag, reload);
    }

    public void SelectMyPattern(int patternId)
    {
        myPatternToSelect = patternId;

        ShowTab(TextureSelector.TabMyPatternSelector, true);
    }

    public bool Hideable{
        set{
            if(BtnHide.gameObject != null)
            {
                BtnHide.gameObject.SetActive(value);
            }
        }
    }
    //========================

    public void SwitchDisplay(bool display)
    {
        BtnHide.isOn = display;
    }

    /// <summary>
    /// With oriPos (0, 0), hiding moves the panel to (300, 0) and showing moves it back to (0, 0).
    /// </summary>
    private void _switchDisplay(bool display)
    {
        if(display)
        {
            (transform as RectTransform).anchoredPosition = this.oriPos;
        }
        else
        {
            (transform as RectTransform).anchoredPosition = this.oriPos + new Vector2(300, 0);
        }
    }

    private void OnTabShow(string flag, GameObject tabObj)
    {
        this.curTextureSelector = tabObj.GetComponent<ITextureSelector>();
        this.curTextureSelector.TextureSelectCallback = this.TextureSelectCallback;
        this.curTextureSelector.ClickToLoadTexture = this.ClickToLoadTexture;

        // The cast assumes the pattern tab's component is a MyPatternSelector.
        if(flag == TextureSelector.TabMyPatternSelector && this.myPatternToSelect != 0)
        {
            (this.curTextureSelector as MyPatternSelector).SelectPattern(this.myPatternToSelect);
            this.myPatternToSelect = 0;
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Clears the static selection so later selections don't try to unselect a destroyed tile.
        TextureItem.lastSelectedItem = null;
    }
}
