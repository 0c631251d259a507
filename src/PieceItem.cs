/*
 * Makes an editable item tagged Piece that can be dragged across surfaces in UsePiece mode and
 * sized in millimetres. The drag start records both the object and pointer positions, and each
 * drag event places the object at its start plus the pointer's total movement, so errors do not
 * build up. Width and height set the x and z scale, since the piece lies in the x-z plane, then
 * meshBehaviour rebuilds its UVs for the new size.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PieceItem : EditItem ,IBeginDragHandler, IDragHandler
{
    private Vector3 ObjStartPos;
	private Vector3 PointerStartPos;

    /// <summary>
    /// Awake sets the tag before MeshBehaviour.Start reads it, so Start and calcScale treat the
    /// object as a piece.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
		this.type = ItemType.PIECE;
        this.tag = "Piece";
    }

    public void OnBeginDrag(PointerEventData data)
    {
        ObjStartPos = transform.position;
        PointerStartPos = data.pointerCurrentRaycast.worldPosition;
    }

    public void OnDrag(PointerEventData data)
    {
        if (SceneEditOptions.editMode == EditMode.UsePiece)
        {
            if (data.pointerCurrentRaycast.gameObject == gameObject)
            {
                transform.position = ObjStartPos + (data.pointerCurrentRaycast.worldPosition - PointerStartPos);
            }
            else
            {
                // When the pointer's raycast hit something else first, casts again through all
                // colliders within 50 units and uses the hit on this piece, if any.
                Ray ray = SceneEditOptions.ModelCamera.ScreenPointToRay(data.position);
                RaycastHit[] raycastHits = Physics.RaycastAll(ray, 50);
                foreach (RaycastHit raycastHit in raycastHits)
                {
                    if (raycastHit.collider.gameObject == gameObject)
                    {
                        transform.position = ObjStartPos + (raycastHit.point - PointerStartPos);
                        break;
                    }
                }
            }
        }
    }

    public void SetWidth(float mm)
    {
        // Sets the x scale so the mesh's local bounds width equals the target. Example: bounds 2
        // and a target of 1 unit give scale 0.5.
        float unitLength = UnitUtil.Milimeter2Unit(mm);
        Vector3 size = GetComponent<MeshFilter>().mesh.bounds.size;
        Vector3 localscale = transform.localScale;
        localscale.x = unitLength / size.x;

        transform.localScale = localscale;
        meshBehaviour.RefitScale();
    }
    public void SetHeight(float mm)
    {
        float unitLength = UnitUtil.Milimeter2Unit(mm);
        Vector3 size = GetComponent<MeshFilter>().mesh.bounds.size;
        Vector3 localscale = transform.localScale;
        localscale.z = unitLength / size.z;
        transform.localScale = localscale;
        meshBehaviour.RefitScale();
    }

    public Vector2 GetLengthSize()
    {
        Vector3 size = GetComponent<MeshFilter>().mesh.bounds.size;
        Debug.Log(size);
        // Returns the world size in whole millimetres as (width, height) taken from x and z; the
        // implicit conversion to Vector2 drops the leftover z.
        float mWidth = Mathf.Round(UnitUtil.Unit2Milimeter(size.x * transform.localScale.x));
        float mHeight = Mathf.Round(UnitUtil.Unit2Milimeter(size.z * transform.localScale.z));
        size.x = mWidth;
        size.y = mHeight;
        return size;
    }
}
