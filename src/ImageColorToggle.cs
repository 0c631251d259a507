/*
 * Colors an Image by a Toggle's state: OnColor when on and OffColor when off. The color is applied
 * once at Start and again on every value change, and a missing image is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageColorToggle : MonoBehaviour {

    public Image image;
    public Toggle toggle;
    
    public Color OnColor;
    public Color OffColor;
    // Use this for initialization
    void Start () {
        UpdateState();
        toggle.onValueChanged.AddListener((bool isOn)=>{
            UpdateState();
        });
    }

    void UpdateState(){
        if (image != null){
            image.color = toggle.isOn ? OnColor : OffColor;
        }
    }
}
