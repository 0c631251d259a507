/*
 * Edits the selected piece's width and height through paired input fields and sliders, toggles its
 * texture clamp mode, and relays up, down and delete clicks to callbacks along with the current
 * piece. Each size edit is applied to the piece first, and then UpdateTransform reads the piece's
 * size back into all four controls. While it writes them, a flag mutes their change handlers, so
 * the controls show the value the piece actually took and writing them does not start another
 * edit.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PieceInspector : UIBase
{
    public InputField FieldW;
    public InputField FieldH;
    public Slider SliderW;
    public Slider SliderH;
    public Button BtnUp;
    public Button BtnDown;
    public Button BtnDelete;
    public Toggle TogTextureClamp;
    public Action<PieceItem> PieceUpCallback;
    public Action<PieceItem> PieceDownCallback;
    public Action<PieceItem> DeleteCallback;
    void Awake()
    {
        // The sliders span 1 to 20000, and a typed value outside that range reaches the piece
        // while its slider shows the clamped value.
        this.SliderH.maxValue = this.SliderW.maxValue = 20000;
        this.SliderH.minValue = this.SliderW.minValue = 1;
        FieldW.onValueChanged.AddListener(OnFieldWChanged);
        SliderW.onValueChanged.AddListener(OnSliderWChanged);
        FieldH.onValueChanged.AddListener(OnFieldHChanged);
        SliderH.onValueChanged.AddListener(OnSliderHChanged);
        BtnUp.onClick.AddListener(delegate ()
        {
            PieceUpCallback(pieceItem);
        });
        BtnDown.onClick.AddListener(delegate ()
        {
            PieceDownCallback(pieceItem);
        });
        BtnDelete.onClick.AddListener(delegate ()
        {
            DeleteCallback(pieceItem);
        });
        TogTextureClamp.onValueChanged.AddListener(OnChangeWarpMode);
    }
    PieceItem pieceItem;
    /// <summary>
    /// A piece must be assigned before any control is used, because every handler reads it.
    /// </summary>
    public PieceItem PieceItem
    {
        get
        {
            return pieceItem;
        }
        set
        {
            pieceItem = value;
            // If this changes the toggle's state, its handler runs and writes the same clamp value
            // back to the piece, then refits it.
            TogTextureClamp.isOn = pieceItem.meshBehaviour.Clamp;
            UpdateTransform();
        }
    }
    bool changeValueSilence;
    public void UpdateTransform()
    {
        // The flag stays raised only while the controls are being written, so later edits by the
        // user still reach the piece.
        changeValueSilence = true;
        var size = pieceItem.GetLengthSize();
        FieldW.text = size.x.ToString();
        FieldH.text = size.y.ToString();
        SliderW.value = size.x;
        SliderH.value = size.y;
        changeValueSilence = false;
    }
    void OnFieldWChanged(string value)
    {
        if (!changeValueSilence)
        {
            float mm;
            // Text that does not parse as a float, such as an empty field while typing, is
            // ignored.
            if (float.TryParse(value, out mm))
                SetW(mm);
        }
    }
    void OnFieldHChanged(string value)
    {
        if (!changeValueSilence)
        {
            float mm;
            if (float.TryParse(value, out mm))
                SetH(mm);
        }
    }
    void OnSliderWChanged(float value)
    {
        if (!changeValueSilence)
        {
            SetW(value);
        }
    }
    void OnSliderHChanged(float value)
    {
        if (!changeValueSilence)
        {
            SetH(value);
        }
    }

    void SetW(float mm)
    {
        this.pieceItem.SetWidth(mm);
        UpdateTransform();
    }
    void SetH(float mm)
    {
        this.pieceItem.SetHeight(mm);
        UpdateTransform();
    }

    void OnChangeWarpMode(bool isOn)
    {
        pieceItem.meshBehaviour.Clamp = isOn;
        // Refits after the mode changes so the mesh scale follows the new clamp setting.
        pieceItem.meshBehaviour.RefitScale();
    }
}
