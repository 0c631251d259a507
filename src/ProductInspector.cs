/*
 * Popup that shows one product. Setting Data fills the name, brand and size texts and starts
 * loading the product image from the persistent folder into PDImage. The sprite's texture is
 * released when it is replaced and when the popup is destroyed.
 */
using PureMVC.Patterns;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ProductInspector : UIBase
{
    public Image PDImage;

    public Button BtnBack;

    public Text NameField;

    public Text BrandField;

    public Text IntroField;

    private LocalPDData data;

    public LocalPDData Data
    {
        get
        {
            return this.data;
        }
        set
        {
            this.data = value;
            // A non-zero type adds the name of the product's sort from ProductProxy, in full-width
            // parentheses, after the name.
            this.NameField.text = this.data.name + ((this.data.type != 0) ? ("（" + (Facade.Instance.RetrieveProxy(ProductProxy.NAME) as ProductProxy).GetSort(this.data.type).name + "）") : string.Empty);
            this.BrandField.text = this.data.brand;
            // Width 600 and height 300 give 600×300(mm×mm), followed directly by the intro.
            this.IntroField.text = this.data.width + "×" + this.data.height + "(mm×mm)" + this.data.intro;
            base.StartCoroutine(this.LoadImg(FileUtil.GetPersistantFileURL(this.data.img)));
        }
    }

    private void Awake()
    {
        this.BtnBack.onClick.AddListener(delegate
        {
            this.Close();
        });
        this.PDImage.preserveAspect = true;
    }

    private IEnumerator LoadImg(string URL)
    {
        WWW loader = new WWW(URL);
        yield return loader;
        if (loader.isDone)
        {
            AllocUtil.DestroyTexture(this.PDImage.sprite, true);
            // Each read of loader.texture makes a new texture, so it is read once.
            Texture2D texture = loader.texture;
            this.PDImage.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
        loader.Dispose();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        AllocUtil.DestroyTexture(this.PDImage.sprite, true);
    }
}
