/*
 * Progress bar whose fill width is a fraction of its parent's width minus equal left and right
 * margins. It has a percentage label and a cancel button that is shown only while a cancel
 * callback is set.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ProgressPanel : MonoBehaviour {
    public Button BtnCancel;
    public RectTransform ProgressBar;
    public Text LabelField;
    private RectTransform progressBarContainer;
    private Action cancelCallback;
    private float marginLR;

    public string Label = string.Empty;

    public Action CancelCallback {
        get { return cancelCallback; }
        set {
            cancelCallback = value; 
            BtnCancel.gameObject.SetActive(cancelCallback != null);
        }
    }

    public float Progress {
        set {
            value = Mathf.Min(value, 1);
            // Example: a parent 300 wide with margin 10 and value 0.5 gives a bar of (300 - 20) *
            // 0.5 = 140; values above 1 are capped.
            ProgressBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (progressBarContainer.rect.width - marginLR * 2) * value);
            LabelField.text = Label + MathUtil.GetPercentValue(value);
        }
    }

    void Awake() {
        BtnCancel.gameObject.SetActive(false);
        progressBarContainer = ProgressBar.parent as RectTransform;
        marginLR = ProgressBar.anchoredPosition.x;
    }

    void Start() {
        BtnCancel.onClick.AddListener(delegate {
            if(cancelCallback != null) {
                cancelCallback();
            }
        });
    }
}
