using UnityEngine;

/// <summary>
/// Base of every editable object in the scene; each object with a MeshBehaviour carries one.
/// Group is the transform whose children form the surface's group (null: not grouped).
/// </summary>
public class EditItem : MonoBehaviour
{
    public ItemType type;
    public MeshBehaviour meshBehaviour;
    public Transform Group;

    public virtual void Awake()
    {
        this.meshBehaviour = GetComponent<MeshBehaviour>();
    }
}
