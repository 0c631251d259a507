/*
 * Dialog prefilled with the template's name; Save passes the typed name to SaveCallback and closes
 * the dialog, and the close button closes it without saving.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SceneSaveDialog: UIBase
{
    public InputField NameField;
    public Button BtnSave;
    public Button BtnClose;

    public System.Action<string> SaveCallback;
    void Start()
    {
        BtnSave.onClick.AddListener(delegate(){
            Save();
        });
        
        BtnClose.onClick.AddListener(delegate(){
            Close();
        });

        NameField.text = SceneEditOptions.SceneTemplate.name;
    }

    private void Save()
    {
        // SaveCallback must be assigned; the text is passed as it is, even if empty.
        SaveCallback(NameField.text);
        Close();
    }
}
