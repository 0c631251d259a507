/*
 * Styles a Toggle and its child Text: the label is white when on and dark grey when off, and
 * OffMark shows only while the toggle is off.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliceToggle : MonoBehaviour {
    public Toggle toggle;
    Text label;

    public Image OffMark;
    
    Color onColor = new Color(1, 1, 1);
    Color offColor = new Color(.2f, .2f, .2f);
    
    /// <summary>
    /// Setup runs in Awake, so OffMark must already be assigned and Label is usable right after
    /// instantiation.
    /// </summary>
    void Awake(){
        toggle = GetComponent<Toggle>();
        label = GetComponentInChildren<Text>();
        
        updateState();

        toggle.onValueChanged.AddListener((bool selected) => {
            updateState();
        });
    }

    void updateState(){
        label.color = toggle.isOn ? onColor : offColor;
        OffMark.enabled = !toggle.isOn;
    }

    public string Label{
        set{
            label.text = value;
        }
        get{
            return label.text;
        }
    }
}
