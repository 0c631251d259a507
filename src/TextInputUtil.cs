/*
 * Validates UI input fields and marks failures in place. A failed check with a tip hides the
 * field's text and placeholder and shows a copy of ErrorTipPrefab over the text area. The next
 * pointer press on the field undoes this. Toggles get a red label until clicked. ErrorTipPrefab
 * must be set before any error is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;

public class TextInputUtil
{
    public static GameObject ErrorTipPrefab;

    public static bool CheckNotEmpty(InputField field, string errorTip = null)
    {
        // Reads the displayed Text component, while the phone check reads field.text.
        bool res = CheckNotEmpty(field.textComponent);
        if (!res && errorTip != null)
        {
            ShowInputError(field, errorTip);
        }
        return res;
    }

    public static bool CheckIsMobilePhoneNum(InputField field, string errorTip = null)
    {
        bool res = IsMobilePhoneNum(field.text);
        if (!res && errorTip != null)
        {
            ShowInputError(field, errorTip);
        }
        return res;
    }

    public static bool CheckNotEmpty(Text field)
    {
        // Whitespace-only text counts as empty, so three spaces fail.
        return field.text != null && field.text.Trim() != string.Empty;
    }

    public static void ShowInputError(InputField field, string errorInfo)
    {
        Transform errorTipTrans = field.transform.Find("InputFieldErrorTip");
        // One tip per field: while a tip is shown, a new message is dropped.
        if (errorTipTrans == null)
        {
            RectTransform errorTrans = GameObject.Instantiate(ErrorTipPrefab, field.transform).GetComponent<RectTransform>();
            errorTrans.name = "InputFieldErrorTip";
            RectTransform textRect = field.textComponent.GetComponent<RectTransform>();
            UIDisplayUtil.CopyRectTransform(textRect, errorTrans);
            errorTrans.GetComponent<Text>().text = errorInfo;

            // The original visibility is captured so the press handler restores it exactly.
            bool oriTextDisplay = field.textComponent.enabled;
            bool oriPlaceholderDisplay = field.placeholder.enabled;
            field.textComponent.enabled = false;
            field.placeholder.enabled = false;

            UIPointerDelegater delegater = field.gameObject.AddComponent<UIPointerDelegater>();

            delegater.PointerDownAction += () =>
            {
                field.textComponent.enabled = oriTextDisplay;
                field.placeholder.enabled = oriPlaceholderDisplay;
                GameObject.Destroy(errorTrans.gameObject);
                GameObject.Destroy(delegater);
            };
        }
    }

    public static void ShowToggleError(Toggle toggle, Color oriColor)
    {
        Text label = toggle.GetComponentInChildren<Text>();
        label.color = new Color(0.82f, 0.2f, 0.2f);
        // The delegater removes itself after the first restore, so repeated calls leave none behind.
        UIPointerDelegater delegater = toggle.gameObject.AddComponent<UIPointerDelegater>();

        delegater.PointerClickAction += () =>
        {
            label.color = oriColor;
            GameObject.Destroy(delegater);
        };
    }

    public static Color GetToggleLabelColor(Toggle toggle)
    {
        // Black is returned when the toggle has no Text child.
        Color res = new Color(0, 0, 0);
        Text label = toggle.GetComponentInChildren<Text>();
        if (label != null)
        {
            res = label.color;
        }
        return res;
    }

    public static bool IsMobilePhoneNum(string phone)
    {
        bool res = phone != null && phone != string.Empty;
        if (res)
        {
            // Only length is checked: 12 letters pass, but a 10-digit number fails.
            res = phone.Length >= 11;
        }
        return res;
    }

}
