/*
 * Runs a mirror-editing panel: it asks for a texture selector, lets the user rotate or flip the
 * chosen picture, and offers three mirror layouts, showing both the working image and the composed
 * preview. All image work goes through a ProductMirrorHelper made in Awake. Each button or toggle
 * handler changes the helper or the layout choice, then calls UpdateTexture to rebuild both
 * sprites. Controls stay disabled until the picked picture has loaded, and saving passes the
 * helper's result id to a parent via SendMessageUpwards.
 */
using PureMVC.Patterns;
using UnityEngine;
using UnityEngine.UI;

public class ProductMirrorEdit : MonoBehaviour {

    public Image ProductImg;
    public Image PreviewImg;
    public GameObject ProductSelectTip;

    public Button BtnRotateCW90;
    public Button BtnRotateCCW90;

    public Button BtnHoriOverturn;
    public Button BtnVertOverturn;

    public Toggle TogVertMirror;
    public Toggle TogHoriMirror;
    public Toggle TogCrossMirror;

    public Button BtnSave;

    ProductMirrorHelper helper;
    /// <summary>
    /// Passed along with the openTextureSelector notification; once given a selector, it wires that
    /// selector to this panel and keeps it for OnDestroy.
    /// </summary>
    System.Action<TextureSelector> textureSelectorOpenCallback;
    TextureSelector textureSelector;
    /// <summary>
    /// Starts as NONE, and UpdateTexture does nothing while it is NONE.
    /// </summary>
    ComposeType composeType;

    void Awake() {
        // Everything starts disabled because the helper's transforms and compose methods read
        // MixedTexture, which only exists once a picture has loaded.
        BtnRotateCW90.interactable = false;
        BtnRotateCCW90.interactable = false;

        BtnHoriOverturn.interactable = false;
        BtnVertOverturn.interactable = false;

        TogHoriMirror.interactable = false;
        TogVertMirror.interactable = false;
        TogCrossMirror.interactable = false;

        BtnSave.interactable = false;

        // Keeps the selector visible and has it hand picked textures to UseProductTexture instead
        // of loading them itself.
        textureSelectorOpenCallback = (TextureSelector selector) => {
            selector.Hideable = false;
            selector.TextureSelectCallback = UseProductTexture;
            selector.ClickToLoadTexture = false;
            textureSelector = selector;
        };

        BtnRotateCW90.onClick.AddListener(() => {
            helper.RotateCW();
            UpdateTexture();
        });
        BtnRotateCCW90.onClick.AddListener(() => {
            helper.RotateCCW();
            UpdateTexture();
        });
        BtnHoriOverturn.onClick.AddListener(() => {
            helper.HoriOverturn();
            UpdateTexture();
        });
        BtnVertOverturn.onClick.AddListener(() => {
            helper.VertOverturn();
            UpdateTexture();
        });

        // Only the event for a toggle turning on changes the layout; turning off is ignored.
        TogHoriMirror.onValueChanged.AddListener((bool isOn) => {
            if (isOn) {
                composeType = ComposeType.HORIZONTAL;
                UpdateTexture();
            }
        });
        TogVertMirror.onValueChanged.AddListener((bool isOn) => {
            if (isOn) {
                composeType = ComposeType.VERTICAL;
                UpdateTexture();
            }
        });
        TogCrossMirror.onValueChanged.AddListener((bool isOn) => {
            if (isOn) {
                composeType = ComposeType.CROSS;
                UpdateTexture();
            }
        });

        // If this changes the toggle, its handler runs before helper is created, so it only
        // records VERTICAL and UpdateTexture returns early on the null helper.
        TogVertMirror.isOn = true;
        
        BtnSave.onClick.AddListener(Save);

        helper = new ProductMirrorHelper();
    }

    void Start() {
        // Asks through the PureMVC facade for a texture selector, passing the callback that hooks
        // it to this panel.
        Facade.Instance.SendNotification("openTextureSelector", textureSelectorOpenCallback);
    }

    enum ComposeType {
        NONE,
        HORIZONTAL,
        VERTICAL,
        CROSS
    }

    void UseProductTexture(ITextureData data) {
        // Loading is asynchronous, so the preview is shown and the controls are enabled only in
        // the completion callback, when MixedTexture exists.
        helper.LoadTexture(data, () => {
            ProductImg.preserveAspect = true;
            PreviewImg.gameObject.SetActive(true);
            PreviewImg.preserveAspect = true;
            ProductSelectTip.SetActive(false);

            BtnRotateCW90.interactable = true;
            BtnRotateCCW90.interactable = true;

            BtnHoriOverturn.interactable = true;
            BtnVertOverturn.interactable = true;

            TogHoriMirror.interactable = true;
            TogVertMirror.interactable = true;
            TogCrossMirror.interactable = true;

            BtnSave.interactable = true;

            UpdateTexture();
        });
    }

    void UpdateTexture() {
        // The working image is turned into a sprite before composing and the preview after it,
        // because the compose methods build ComposedTexture from MixedTexture.
        if (helper != null && composeType != ComposeType.NONE) {
            // 产品图
            if (ProductImg.sprite != null) {
                // Only the old sprite is destroyed here; the helper destroys its own textures when
                // it replaces them.
                Destroy(ProductImg.sprite);
            }
            if (helper.MixedTexture != null) {
                ProductImg.sprite = Sprite.Create(helper.MixedTexture, new Rect(0f, 0f, helper.MixedTexture.width, helper.MixedTexture.height), new Vector2(0.5f, 0.5f));
            }

            switch (composeType) {
                case ComposeType.VERTICAL:
                    helper.ComposeVertical();
                    break;
                case ComposeType.HORIZONTAL:
                    helper.ComposeHorizontal();
                    break;
                case ComposeType.CROSS:
                    helper.ComposeCross();
                    break;
            }

            // 预览图
            if (PreviewImg.sprite != null) {
                Destroy(PreviewImg.sprite);
            }
            if (helper.ComposedTexture != null) {
                PreviewImg.sprite = Sprite.Create(helper.ComposedTexture, new Rect(0f, 0f, helper.ComposedTexture.width, helper.ComposedTexture.height), new Vector2(0.5f, 0.5f));
            }
        }
    }

    void Save() {
        // helper.Save gives 0 when nothing was composed or a file failed to save, and that value
        // is still sent upwards.
        var id = helper.Save();
        SendMessageUpwards("CloseWithNewTexture", id);
    }

    void OnDestroy() {
        helper.ResetHelper();
        // Delegates compare equal when they wrap the same method on the same instance, so the
        // callback is cleared only if the selector still points at this panel.
        if (textureSelector.TextureSelectCallback == new System.Action<ITextureData>(UseProductTexture)) {
            textureSelector.TextureSelectCallback = null;
        }
        // Frees assets that are no longer referenced, such as the textures the helper released
        // above.
        Resources.UnloadUnusedAssets();
    }
}
