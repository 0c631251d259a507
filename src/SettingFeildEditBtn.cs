/*
 * Shows a stored setting in a text field and lets the user edit it. The button opens a text
 * capture prompt with the current value, or null when it is blank, and the captured text is
 * displayed and saved under FieldName.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 附加到编辑按钮，点击编辑设置项的值
/// </summary>
public class SettingFeildEditBtn : MonoBehaviour
{
    public Text DisplayField;
    public string FieldName;
    public string FieldInputTip;

    public Button EditBtn;

    private void Start()
    {
        DisplayField.text = Setting.GetField(FieldName, string.Empty);

        if (EditBtn == null)
        {
            EditBtn = GetComponent<Button>();
        }
        EditBtn.onClick.AddListener(() =>
        {
            TextCapturer.DisplayCapture(
                FieldInputTip,
                (content) =>
                {
                    DisplayField.text = content;
                    Setting.SetField(FieldName, content);
                },
                DisplayField.text.Trim() != string.Empty ? DisplayField.text : null
                );

        });
    }

}
