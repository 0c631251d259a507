using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene editor's tools. Mode toggles set SceneEditOptions.editMode and send "SwitchEditMode"
/// to EditorMainObject, which carries SceneEditorMediator, SceneEditor and PanoramaSceneSave; the
/// other controls send "OpenProcesser", "Save" and "ExitEdit" to it the same way.
/// </summary>
public class Toolbar : UIBase
{
    public GameObject EditorMainObject;

    public Toggle BtnMoveTexture;
    public Toggle BtnRotateTexture;
    public Toggle BtnUseTexture;
    public Toggle BtnUsePiece;
    public Toggle TogUseInGroup;
    /// <summary>
    /// Each toggle picks the piece of the same index, loaded from "SceneEdit/Piecies/Piece" + id.
    /// </summary>
    public Toggle[] PieceToggles;
    public string[] PieceIds;
    public Button BtnUndo;
    public Button BtnProcess;
    public Button BtnSaveScene;
    public Button BtnExitEdit;

    void Start()
    {
        // The editor starts in texture mode; the mode listeners are added after, so this sends
        // the mode once.
        BtnUseTexture.isOn = true;
        SwitchEditMode(EditMode.UseTexture);
        AddModeToggle(BtnMoveTexture, EditMode.MoveTexture);
        AddModeToggle(BtnRotateTexture, EditMode.RotateTexture);
        AddModeToggle(BtnUseTexture, EditMode.UseTexture);
        AddModeToggle(BtnUsePiece, EditMode.UsePiece);

        SceneEditOptions.UseTextureInGroup = TogUseInGroup.isOn;
        TogUseInGroup.onValueChanged.AddListener(delegate(bool isOn) {
            SceneEditOptions.UseTextureInGroup = isOn;
        });

        for (int i = 0; i < PieceToggles.Length; i++)
        {
            string id = PieceIds[i];
            PieceToggles[i].onValueChanged.AddListener(delegate(bool isOn) {
                if (isOn)
                {
                    SceneEditOptions.PieceId = id;
                }
            });
        }
        PieceToggles[0].isOn = true;
        SceneEditOptions.PieceId = PieceIds[0];

        BtnUndo.onClick.AddListener(HistoryMgr.Undo);
        BtnProcess.onClick.AddListener(delegate() {
            if (Authority.processable)
            {
                EditorMainObject.SendMessage("OpenProcesser");
            }
            else
            {
                Alert.Create(Languages.GUEST_AUTH_UNPROCESSABLE);
            }
        });
        BtnSaveScene.onClick.AddListener(delegate() {
            EditorMainObject.SendMessage("Save");
        });
        BtnExitEdit.onClick.AddListener(delegate() {
            // Leaving every mode closes the texture selector and the piece inspector; the editor
            // then destroys this toolbar itself.
            SwitchEditMode(EditMode.None);
            this._removedByInternal = true;
            EditorMainObject.SendMessage("ExitEdit");
        });
    }

    private void AddModeToggle(Toggle toggle, EditMode mode)
    {
        toggle.onValueChanged.AddListener(delegate(bool isOn) {
            if (isOn)
            {
                SwitchEditMode(mode);
            }
        });
    }

    private void SwitchEditMode(EditMode mode)
    {
        SceneEditOptions.editMode = mode;
        EditorMainObject.SendMessage("SwitchEditMode", mode);
    }

    /// <summary>
    /// Selects the texture tool as a click on it would.
    /// </summary>
    public void SwitchToTextureUseMode()
    {
        BtnUseTexture.isOn = true;
    }
}
