/*
 * Swaps an Image's sprite by a Toggle's state: OnSprite when on and OffSprite when off. The sprite
 * is applied at Start and on every value change, and a missing image is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageSwitchToggle : MonoBehaviour {

    public Image image;
    public Toggle toggle;
    
    public Sprite OnSprite;
    public Sprite OffSprite;
    // Use this for initialization
    void Start () {
        UpdateState();
        toggle.onValueChanged.AddListener((bool isOn)=>{
            UpdateState();
        });
    }

    void UpdateState(){
        if (image != null){
            image.sprite = toggle.isOn ? OnSprite : OffSprite;
        }
    }
}
