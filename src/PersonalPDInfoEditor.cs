/*
 * Form for editing a product's name, width, height and intro, with a thumbnail preview. OK
 * validates the fields and passes a new LocalPDData to confirmCallback; Cancel and the close
 * button both call Close. SetData fills the fields and starts an asynchronous thumbnail load from
 * persistent storage.
 */
using UnityEngine;
using PureMVC.Patterns;
using UnityEngine.UI;
using System;

public class PersonalPDInfoEditor : UIBase
{
    public Image Thumb;
    public Button BtnClose;
    public InputField NameField;
    public InputField WidthField;
    public InputField HeightField;
    public InputField IntroField;
    public Button BtnOK;
    public Button BtnCancel;

    public Action<LocalPDData> confirmCallback;

    void Start()
    {
        BtnOK.onClick.AddListener(()=>{
            // A fresh object: only name, width, height and intro are set; thumb and any other
            // fields keep their defaults.
            LocalPDData data = new LocalPDData();
            data.name = NameField.text.Trim();
            // Trimmed first, so a name of only spaces is rejected.
            if(data.name == string.Empty)
            {
                Alert.Create("必须填写产品名称");
                return;
            }
            // The width and height fields must hold whole numbers; anything else is refused with a
            // message.
            int width, height;
            if(!int.TryParse(WidthField.text, out width) || !int.TryParse(HeightField.text, out height))
            {
                Alert.Create("产品宽高必须填写整数");
                return;
            }
            data.width = width;
            data.height = height;
            data.intro = IntroField.text.Trim();
            // The form is not closed here; that is left to the callback's owner.
            if(confirmCallback != null)
            {
                confirmCallback(data);
            }
        });
        BtnCancel.onClick.AddListener(Close);
        BtnClose.onClick.AddListener(Close);
    }

    public void SetThumbImg(string fileURI)
    {
        // The file path comes from FileUtil.GetPersistantFilePath, and the loaded texture goes to
        // the Texture2D overload.
        Res.ReadTexture2DFromFileAsync(FileUtil.GetPersistantFilePath(fileURI), (tex)=>{
            SetThumbImg(tex);
        }, true);
    }

    public void SetThumbImg(Texture2D tex)
    {
        // The sprite spans the whole texture with a centred pivot, and preserveAspect avoids
        // stretching.
        Thumb.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        Thumb.preserveAspect = true;
    }

    public void SetData(LocalPDData data)
    {
        NameField.text = data.name;
        WidthField.text = data.width.ToString();
        HeightField.text = data.height.ToString();
        IntroField.text = data.intro;
        // A null thumb leaves the current image in place.
        if(data.thumb != null)
        {
            SetThumbImg(data.thumb);
        }
    }

}
