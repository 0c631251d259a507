/*
 * Turns left-button clicks and drags over the model view into edits. A press and release within
 * one pixel applies the active texture, rotates a mesh's UV or places and selects a piece,
 * depending on SceneEditOptions.editMode. The order of placed pieces in a list sets how far each
 * one floats off its surface, so reordering or deleting a piece first strips every offset, then
 * changes the list, then puts the offsets back. Dragging a texture tile moves a cursor that
 * highlights the mesh under it; releasing over a mesh loads that texture, from SceneTextureMgr's
 * cache or from disk, and applies it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PureMVC.Interfaces;

public class SceneEditor : MonoBehaviour
{
    /// <summary>
    /// An x of -30000 means no press has started over the scene; Update compares the int cast of x
    /// with it. A press that is not over the UI sets it, and every release resets it.
    /// </summary>
    private Vector2 PressedPos = new Vector2(-30000, 0);
    /// <summary>
    /// Scratch vector, only used to copy the mouse position in MoveTexture mode.
    /// </summary>
    private Vector2 tmpPos = new Vector2();
    private MeshBehaviour PressedEditItem;
    /// <summary>
    /// The list order is the stacking order: the piece at index p sits PieceOffset * (p + 1) off
    /// its surface, so index 0 is the lowest.
    /// </summary>
    private List<PieceItem> Piecies = new List<PieceItem>();
    /// <summary>
    /// The surface normal stored at placement, so a piece's order offset can later be removed and
    /// added back along the same direction.
    /// </summary>
    private Dictionary<PieceItem, Vector3> NormalOfPiece = new Dictionary<PieceItem, Vector3>();
    private PieceItem TargetPiece;
    private PieceInspector pieceInspector;
    /// <summary>
    /// One stacking step in world units; for example, the third piece placed sits 0.006 off its
    /// surface.
    /// </summary>
    private float PieceOffset = 0.002f;
    /// <summary>
    /// Non-null only while a texture tile is being dragged; Update calls MoveCursor each frame only
    /// in that case.
    /// </summary>
    private ITextureData textureDataInDraging;
    private TextureItemDragCursor dragCursor;
    private GameObject TextureDragCursorPrefab;
    /// <summary>
    /// Anchors taken when a drag begins; the cursor is placed at cursorMoveStartPos plus the
    /// pointer's movement since pointerMoveStartPos.
    /// </summary>
    private Vector3 cursorMoveStartPos;
    private Vector3 pointerMoveStartPos;

    /// <summary>
    /// The mediator clears this while the processing UI is open, so OnBeginDragTextureItem ignores
    /// new drags then.
    /// </summary>
    public bool AcceptTextureItemDrag = true;
    #region mono methods
    // Start is called before the first frame update
    void Start()
    {
        CameraCtrl.Rotateable = true;
        // Creates the texture cache dictionaries, which SelectTextureData and LoadTextureData
        // need; OnDestroy frees them.
        SceneTextureMgr.Init();
    }

    /// <summary>
    /// Leaving UsePiece deselects any piece, which closes the inspector; camera rotation is turned
    /// off only for MoveTexture.
    /// </summary>
    private void SwitchEditMode(EditMode mode){
        Debug.Log("SceneEditor:" + mode);
        if(mode != EditMode.UsePiece){
            SelectPiece(null);
        }
        if(mode == EditMode.MoveTexture)
        {
            CameraCtrl.Rotateable = false;
        }
        else
        {
            CameraCtrl.Rotateable = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // A press that starts over the UI leaves PressedPos at the sentinel, so its release
            // triggers no click action.
            if(!InputUtil.IsPointerOverUGUI())
            {
                this.PressedPos.Set(Input.mousePosition.x, Input.mousePosition.y);
                if(SceneEditOptions.editMode == EditMode.UsePiece)
                {
                    // In piece mode, a press on an object tagged "Piece" stops the camera from
                    // rotating while the button is held; the release turns rotation back on.
                    CameraCtrl.Rotateable = !IsPressOnPiece();
                }
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            // The release counts as a click only if it is less than one pixel from the press on
            // both axes: press (100, 200) and release (100.5, 200) is a click, but release (101,
            // 200) is not.
            if ((int)this.PressedPos.x != -30000)
            {
                if (Mathf.Abs(Input.mousePosition.x - this.PressedPos.x) < 1)
                {
                    if (Mathf.Abs(Input.mousePosition.y - this.PressedPos.y) < 1)
                    {
                        switch (SceneEditOptions.editMode)
                        {
                            case EditMode.UseTexture:
                                this.UseTexture();
                                break;
                            case EditMode.RotateTexture:
                                this.RotateTexture();
                                break;
                            case EditMode.UsePiece:
                                this.CheckToPlacePiece();
                                break;
                        }
                    }
                }
            }
            this.PressedPos.x = -30000;
            if (this.PressedEditItem != null)
            {
                this.PressedEditItem = null;
            }

            if(SceneEditOptions.editMode == EditMode.UsePiece)
            {
                CameraCtrl.Rotateable = true;
            }
            // Runs on every release, drag or not; it applies a texture only if a mesh was
            // highlighted during a drag.
            ReleaseTextureDrag();
        }

        if(Input.GetMouseButton(0) && textureDataInDraging != null)
        {
            MoveCursor();
        }

        // In MoveTexture mode PressedPos follows the pointer while the button is held; the click
        // switch has no MoveTexture case, so no click action follows.
        if (SceneEditOptions.editMode == EditMode.MoveTexture && Input.GetMouseButton(0) && (int)this.PressedPos.x != -30000)
        {
            this.tmpPos.Set(Input.mousePosition.x, Input.mousePosition.y);
            this.PressedPos.Set(tmpPos.x, tmpPos.y);
        }
    }
    #endregion

    #region texture tools

    /// <summary>
    /// Does nothing if the ray hits nothing, no texture is active or the hit object has no
    /// MeshBehaviour; the group flag comes from SceneEditOptions.
    /// </summary>
    private void UseTexture()
    {
        GameObject obj = GetHittedGameObj();
        if (obj != null && SceneEditOptions.texture != null)
        {
            MeshBehaviour meshBehavior = obj.GetComponent<MeshBehaviour>();
            if (meshBehavior != null)
            {
                meshBehavior.SetTexture(SceneEditOptions.texture, SceneEditOptions.TextureData, SceneEditOptions.UseTextureInGroup, false);
            }
        }
    }
    
    private void RotateTexture()
    {
       GameObject obj = GetHittedGameObj();
        if (obj != null && obj.GetComponent<MeshBehaviour>() != null)
        {
            obj.GetComponent<MeshBehaviour>().NewUVRotate();
        }
    }
    #endregion

    #region piece tools

    /// <summary>
    /// Clicking an existing piece selects it. Clicking a surface that allows pieces, or any object
    /// without a MeshBehaviour, while a PieceId is set creates and selects a new piece. Any other
    /// click, including one on empty space, selects null and closes the inspector.
    /// </summary>
    private void CheckToPlacePiece()
    {
        RaycastHit hit = GetRaycasy();
        PieceItem touchedPiece = null;
        if(hit.collider != null)
        {
            touchedPiece = hit.transform.GetComponent<PieceItem>();
            MeshBehaviour meshBehavior = hit.transform.GetComponent<MeshBehaviour>();
            if(touchedPiece == null && SceneEditOptions.PieceId != null
                && (meshBehavior == null || meshBehavior.PiecePlaceable))
            {
                GameObject go = MonoBehaviour.Instantiate(Resources.Load<GameObject>("SceneEdit/Piecies/Piece" + SceneEditOptions.PieceId), SceneEditOptions.PieceContainer);
                touchedPiece = go.GetComponent<PieceItem>();
                Piecies.Add(touchedPiece);
                // The piece is added first, so Count is its 1-based index and matches the p + 1
                // used by ReLevelPiecies; a fourth piece sits 0.008 along the normal.
                Vector3 pos = hit.point + hit.normal * (PieceOffset * Piecies.Count);
                go.transform.position = pos;
                // Rotates the prefab's current up direction onto the surface normal, so the piece
                // lies flat against the surface.
                go.transform.rotation = Quaternion.FromToRotation(go.transform.up, hit.normal);
                NormalOfPiece[touchedPiece] = hit.normal;
            }
        }
        SelectPiece(touchedPiece);
    }

    private bool IsPressOnPiece()
    {
        GameObject go = GetHittedGameObj();
        return go!=null && go.tag == "Piece";
    }

    /// <summary>
    /// A non-null piece opens the inspector for it, or points an open inspector at it; null closes
    /// the inspector.
    /// </summary>
    private void SelectPiece(PieceItem pieceItem)
    {
        TargetPiece = pieceItem;
        
        if(TargetPiece != null)
        {
            ShowPieceInspector(TargetPiece);
        }
        else
        {
            ClosePieceInspector();
        }
    }

    #region piece inspector

    /// <summary>
    /// The inspector is popped up and its callbacks are wired only once; later selections just
    /// change its PieceItem.
    /// </summary>
    private void ShowPieceInspector(PieceItem pieceItem)
    {
        if(pieceInspector == null)
        {
            UIBase ui = PopUpMgr.getInstance().PopUp("Resources/SceneEdit/PieceInspector");
            pieceInspector = ui.GetComponent<PieceInspector>();
            pieceInspector.PieceUpCallback = PieceUp;
            pieceInspector.PieceDownCallback = PieceDown;
            pieceInspector.DeleteCallback = DeletePiece;
        }
        pieceInspector.PieceItem = pieceItem;
    }

    private void ClosePieceInspector()
    {
        if(pieceInspector != null)
        {
            pieceInspector.Close();
            // Cleared so the next ShowPieceInspector pops up a fresh inspector.
            pieceInspector = null;
        }
    }
    #endregion
    #region change piece level
    /// <summary>
    /// Removes each piece's index-based offset. It must run before the list order changes, because
    /// the offset depends on the old index; ReLevelPiecies then adds offsets back using the new
    /// indices.
    /// </summary>
    private void ResetPieciesLevel()
    {
        for (int p = 0, l = Piecies.Count; p < l; p++)
        {
            PieceItem piece = Piecies[p];
            piece.transform.position = piece.transform.position - NormalOfPiece[piece] * (PieceOffset * (p + 1));
        }
    }

    private void ReLevelPiecies()
    {
        for (int p = 0, l = Piecies.Count; p < l; p++)
        {
            PieceItem piece = Piecies[p];
            piece.transform.position = piece.transform.position + NormalOfPiece[piece] * (PieceOffset * (p + 1));
        }
    }

    /// <summary>
    /// Moves a piece one step later in the list, which is one step farther from its surface. [A, B,
    /// C] with PieceUp(A) becomes [B, A, C]: A goes from 0.002 to 0.004 and B from 0.004 to 0.002.
    /// The last piece, or a piece not in the list, is left as it is.
    /// </summary>
    private void PieceUp(PieceItem piece)
    {
        if (this.Piecies.Count > 1)
        {
            int index = this.Piecies.IndexOf(piece);
            if (index > -1 && index < this.Piecies.Count - 1)
            {
                ResetPieciesLevel();
                this.Piecies.RemoveAt(index);
                this.Piecies.Insert(index + 1, piece);
                ReLevelPiecies();
            }
        }
    }

    /// <summary>
    /// Moves a piece one step earlier in the list, closer to its surface; the first piece, or a
    /// piece not in the list, is left as it is.
    /// </summary>
    private void PieceDown(PieceItem piece)
    {
        if (this.Piecies.Count > 1)
        {
            int index = this.Piecies.IndexOf(piece);
            if (index > 0)
            {
                ResetPieciesLevel();
                this.Piecies.RemoveAt(index);
                this.Piecies.Insert(index - 1, piece);
                ReLevelPiecies();
            }
        }
    }
    #endregion
    /// <summary>
    /// Deselects first so the inspector closes. Offsets are stripped before removal, so after
    /// relevelling every piece above the deleted one drops one step.
    /// </summary>
    private void DeletePiece(PieceItem piece)
    {
        if(TargetPiece == piece)
        {
            SelectPiece(null);
        }

        ResetPieciesLevel();
        this.Piecies.Remove(piece);
        NormalOfPiece.Remove(piece);
        GameObject.Destroy(piece.gameObject);
        ReLevelPiecies();
    }
    #endregion

    #region texture dragging tote
    /// <summary>
    /// Registered by the mediator as TextureItem.BeginDragCallback. The prefab is loaded once and
    /// kept; a cursor is created under UpOverPopupLayer if none exists, and ReleaseTextureDrag
    /// destroys it.
    /// </summary>
    public void OnBeginDragTextureItem(TextureItem textureItem)
    {
        if(AcceptTextureItemDrag)
        {
            CameraCtrl.Rotateable = false;
            this.textureDataInDraging = textureItem.data;
            if(this.dragCursor == null)
            {
                if(this.TextureDragCursorPrefab == null)
                {
                    this.TextureDragCursorPrefab = Resources.Load<GameObject>("SceneEdit/TextureDragCursor");
                }

                GameObject cursorObj = GameObject.Instantiate(
                    this.TextureDragCursorPrefab, 
                    UILayers.UpOverPopupLayer, false);
                dragCursor = cursorObj.GetComponent<TextureItemDragCursor>();
            }
            dragCursor.Img.sprite = textureItem.Thumb.sprite;
            dragCursor.Img.preserveAspect = true;

            this.cursorMoveStartPos = dragCursor.transform.position = textureItem.transform.position;
            this.pointerMoveStartPos = Input.mousePosition;
        }
    }

    /// <summary>
    /// Moves the cursor by the pointer's movement, then raycasts from the cursor's Cursor point.
    /// When the object under it changes, the old mesh is unhighlighted and the new one highlighted;
    /// an object without a MeshBehaviour leaves lastOverMeshBehavior null.
    /// </summary>
    private void MoveCursor()
    {
        Vector3 delta = Input.mousePosition - this.pointerMoveStartPos;

        dragCursor.transform.position = this.cursorMoveStartPos + delta;

        // A cursor over the UI counts as being over nothing, so no mesh is highlighted.
        if(InputUtil.IsPointerOverUGUI(this.dragCursor.transform.position))
        {
            this.cursorOverObj = null;
        }
        else
        {
            this.cursorOverObj = GetHittedGameObj(this.dragCursor.Cursor.position);
        }

        if(lastOverMeshBehavior != null)
        {
            if(cursorOverObj == null || lastOverMeshBehavior.gameObject != cursorOverObj)
            {
                lastOverMeshBehavior.UnlightThis();
            
            }
        }

        

        if(cursorOverObj == null)
        {
            lastOverMeshBehavior = null;
        }
        else if( (lastOverMeshBehavior == null || cursorOverObj != lastOverMeshBehavior.gameObject))
        {
            cursorOverMeshBehavior = cursorOverObj.GetComponent<MeshBehaviour>();
            if(cursorOverMeshBehavior != null)
            {
                cursorOverMeshBehavior.LightThis();
            }
            lastOverMeshBehavior = this.cursorOverMeshBehavior;
        }
    }

    private void ReleaseTextureDrag(){
        if(lastOverMeshBehavior != null)
        {
            lastOverMeshBehavior.UnlightThis();

            // lastOverMeshBehavior is set only by MoveCursor, which runs only while drag data is
            // set, so the dragged texture data is present here.
            SelectTextureData(textureDataInDraging, lastOverMeshBehavior);

            lastOverMeshBehavior = null;
        }
        cursorOverObj = null;
        cursorOverMeshBehavior = null;


        if(textureDataInDraging != null)
        {
            textureDataInDraging = null;
        }

        if(dragCursor != null)
        {
            GameObject.Destroy(dragCursor.gameObject);
            dragCursor = null;
        }

        // Camera rotation stays off after a drag in MoveTexture mode.
        if(SceneEditOptions.editMode != EditMode.MoveTexture)
        {
            CameraCtrl.Rotateable = true;
        }
    }


    private MeshBehaviour cursorOverMeshBehavior;
    private MeshBehaviour lastOverMeshBehavior;
    private GameObject cursorOverObj;
    #endregion

    #region ray api

    private GameObject GetHittedGameObj()
    {
        return GetHittedGameObj(Input.mousePosition);
    }

    /// <summary>
    /// Casts a ray from ModelCamera through the screen point with a range of 20 units; returns null
    /// on a miss.
    /// </summary>
    private GameObject GetHittedGameObj(Vector3 pos)
    {
        Ray ray = SceneEditOptions.ModelCamera.ScreenPointToRay(pos);
        // Debug模式下显示射线
        Debug.DrawRay(SceneEditOptions.ModelCamera.transform.position, ray.direction);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 20))
        {
            return hit.transform.gameObject;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the hit even on a miss; its collider is then null, which CheckToPlacePiece checks.
    /// </summary>
    private RaycastHit GetRaycasy(){
        RaycastHit hit;
        Ray ray = SceneEditOptions.ModelCamera.ScreenPointToRay(Input.mousePosition);
        Physics.Raycast(ray, out hit, 20);
        return hit;
    }
    #endregion

    /// <summary>
    /// Frees every cached texture and the history when the editor goes away.
    /// </summary>
    void OnDestroy()
    {
        SceneTextureMgr.Destroy();
        HistoryMgr.Destroy();
    }

    /// <summary>
    /// A cached texture becomes active and is applied at once; otherwise it is loaded first. With
    /// no mesh given, it only sets the active texture. Textures are always applied without the
    /// group flag.
    /// </summary>
    public void SelectTextureData(ITextureData textureData, MeshBehaviour meshBehaviour = null)
    {
        Texture2D texture = SceneTextureMgr.GetTexture(textureData.img);
        if(texture != null)
        {
            SceneEditOptions.SetActivedTexture(textureData, texture);
            if(meshBehaviour != null)
            {
                meshBehaviour.SetTexture(SceneEditOptions.texture, SceneEditOptions.TextureData, false, false);
            }
        }
        else
        {
            // If loading fails the callback is never called, so the active texture and the mesh
            // stay unchanged.
            StartCoroutine(LoadTextureData(textureData, delegate (Texture2D loadedTexture){
                SceneEditOptions.SetActivedTexture(textureData, loadedTexture);
                if(meshBehaviour != null)
                {
                    meshBehaviour.SetTexture(SceneEditOptions.texture, SceneEditOptions.TextureData, false, false);
                }
            }));            
        }
    }

    private IEnumerator LoadTextureData(ITextureData textureData, Action<Texture2D> callback){
        WWW www = new WWW(FileUtil.GetPersistantFileURL(textureData.img));
        yield return www;

        // After the yield the request is finished; only a load without error is cached and passed
        // on.
        if(www.isDone && string.IsNullOrEmpty(www.error))
        {   
            // Each read of www.texture makes a new texture, so it is read once.
            Texture2D texture = www.texture;
            SceneTextureMgr.CacheTextre(textureData.img, texture);
            callback(texture);
        }
        // Disposed whether or not the load succeeded.
        www.Dispose();
    }
}
