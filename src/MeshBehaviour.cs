/*
 * Maps a texture onto a surface mesh by computing UVs from vertex positions, texture pixel size
 * and a rotation angle, and lets the user drag the texture across the surface or highlight it.
 * Start must run before any texture call, because it caches the mesh, the material and the vertex
 * and UV arrays that every later step reads and writes. Static tables indexed by nowGroupNum are
 * shared by all instances. Each surface adds its position in Awake and removes it in OnDestroy, so
 * the strip models can push themselves away from their group centre. SetTexture records undo
 * history through HistoryMgr and can repeat itself over every member of an EditItem group. It then
 * chooses a path by mesh type and classify_model, and most paths run UVSmart for planar UVs and
 * UVRotate to turn them by degree before writing mesh.uv.
 */
using FenmeLix;
using System.Collections.Generic;
using System.Data.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using Newtonsoft.Json.Linq;
using System;

public class MeshBehaviour : MonoBehaviour, IBeginDragHandler, IDragHandler
{
    /// <summary>
    /// Group slot: the integer value, 0 for none up to 20, indexes the 21-slot static tables below.
    /// </summary>
    public enum intGroup
    {
        none,one,two,three,four,five,six,seven,eight,nine,ten,
        eleven,twelve,thirteen,fourteen,fifteen,sixteen,seventeen,eighteen,nineteen,twenty
    }
    public delegate void AllChangeRectY(float changeRectY);
    delegate void AllSetTexture();
    delegate void AllUVRotate();
    /// <summary>
    /// Static per-group tables of 21 slots, one for each intGroup value, shared by every instance
    /// in the scene.
    /// </summary>
    static AllSetTexture[] allSetTexture = new AllSetTexture[21];
    static AllUVRotate[] allUVRotate = new AllUVRotate[21];
    static AllChangeRectY[] allChangeRectY = new AllChangeRectY[21];
    /// <summary>
    /// Per-group sum of member world positions; divided by AllObjectNum it gives the group centre
    /// used by the bodaxian and jiaohua paths.
    /// </summary>
    static Vector3[] AllTransform = new Vector3[21];
    static int[] AllObjectNum = new int[21];

    /// <summary>
    /// Read in both Awake and OnDestroy, so changing it in between subtracts from a different slot
    /// than the one that was added to.
    /// </summary>
    public intGroup nowGroupNum;
    public AllChangeRectY nowChangeRectY;

    /// <summary>
    /// Local scale times 1000 per axis, set by calcScale; UVSmart multiplies vertex offsets by it
    /// and divides by the texture's pixel size.
    /// </summary>
    Vector2 vector2ScaleValue;
    //画片中，根据平铺方式的不同分别使用的变量
    private Vector2[] defaultUV;
    private Vector2[] oldUV;
    private Vector2[] newUV;
    private Vector2[] realUV;

    //腰线中故使用的变量
    private Vector2 centerUV;
    private Vector3[] oldMeshPos;
    private Vector3[] newMeshPos;
    private Vector3 centerPos;
    /// <summary>
    /// 1 when every normal equals the first (a flat surface), 2 otherwise; only type 1 gets
    /// computed UVs and responds to texture dragging.
    /// </summary>
    int intMeshType = 1;
    private Vector3 oldPos = Vector3.zero, localPos = Vector3.zero;

    private float widthScale = 1.0f, heightScale = 1.0f;
    /// <summary>
    /// Multiplier applied to pixel size before the division by 1000 in the huapian sizing formula.
    /// </summary>
    public float MeshScale = 1.0f;
    float degree;
    Mesh mesh;
    Material material;
    /// <summary>
    /// Texture size in pixels. UVSmart and UVRotate divide by these, so a zero value gives infinite
    /// or NaN UVs; GetDegree checks for zero before using them.
    /// </summary>
    public int width;
    public int height;
    public FenmeLix.Classify_Model classify_model;
    public bool boolScaleConstraint;

    /// <summary>
    /// Set while SetTexture repeats itself over a group, so group members skip recording their own
    /// history entry; cleared afterwards.
    /// </summary>
    private static Transform inEditingGroup = null;

    Color32 lightColor = new Color32(244, 202, 25, 255);

    /// <summary>
    /// Captured only on the first LightThis, so highlighting twice does not overwrite the real
    /// original with the highlight.
    /// </summary>
    private Shader oriShader;
    private Color oriColor;
    public bool Clamp;

    void Start()
    {
        // These ratios are read later by OnlyChangeTex to turn a new texture size back into a
        // scale.
        widthScale = width / transform.localScale.x;
        heightScale = height / transform.localScale.y;

        // Must be known before SetTexture and OnDrag, which both branch on it.
        intMeshType = GetMeshType_int();
        if (transform.localRotation.x != 1) MeshScale = transform.localScale.x;
        calcScale();

        if (classify_model == FenmeLix.Classify_Model.huapian) gameObject.tag = "Piece";

        // Reading Renderer.material gives this renderer its own material instance, so colour and
        // texture changes stay on this object.
        material = GetComponent<Renderer>().material;
        material.color = Color.white;
        if (material.mainTexture != null)
        {
            width = material.mainTexture.width;
            height = material.mainTexture.height;

            // Seeds TextureData from the existing texture so a before state exists for the first
            // history entry.
            this.TextureData = new DefaultTextureData();
            TextureData.width = this.width;
            TextureData.height = this.height;
        }

        // Pointer drag events on a 3D object need a collider for the raycast to hit.
        if (GetComponent<MeshCollider>() == null)
        {
            gameObject.AddComponent<MeshCollider>();
        }

        mesh = gameObject.GetComponent<MeshFilter>().mesh;

        // Unity returns copies of these arrays. Later steps edit the copies and write them back,
        // and their lengths size newUV and realUV.
        oldMeshPos = mesh.vertices;
        newMeshPos = new Vector3[oldMeshPos.Length];
        oldUV = mesh.uv;
        defaultUV = mesh.uv;
        newUV = new Vector2[oldUV.Length];
        realUV = new Vector2[oldUV.Length];

        // GetDegree divides edge components, so a zero-length edge can give NaN, which is treated
        // as no rotation.
        degree = GetDegree();
        if (float.IsNaN(degree))
        {
            degree = 0;
        }
        AgainPave();
        ChangeUVSize();
    }

    void calcScale() {
        // Piece-tagged objects lie in the x-z plane (PieceItem.SetHeight scales z), so their
        // second UV axis comes from z. Example: localScale.x 0.6 gives 600.
        vector2ScaleValue.x = (1000 * transform.localScale.x);
        if (tag == "Piece") vector2ScaleValue.y = (1000 * transform.localScale.z);
        else vector2ScaleValue.y = (1000 * transform.localScale.y);
    }

    bool WhetherPaste()
    {
        return true;
    }

    // The position this surface added to its group's sum; OnDestroy takes it off again.
    private Vector3 collectedPos;
    void Awake()
    {
        CollectDelegate();
    }

    void CollectDelegate()
    {
        // Every surface adds its position and one to its group's slots before any Start runs, so
        // the strips find their group centre.
        collectedPos = transform.position;
        AllTransform[(int)nowGroupNum] += collectedPos;
        AllObjectNum[(int)nowGroupNum]++;
    }
    public void OnDisable()
    {
        Resources.UnloadUnusedAssets();
    }
    /// <summary>
    /// Reverses CollectDelegate with the stored position, so moving the object after Awake does not
    /// skew the group sum. Clearing mainTexture drops this material's reference before the unload
    /// call.
    /// </summary>
    void OnDestroy()
    {
        AllTransform[(int)nowGroupNum] -= collectedPos;
        AllObjectNum[(int)nowGroupNum]--;
        SceneTextureMgr.MarkOutofUse(this.gameObject);

        if (material != null)
        {
            material.mainTexture = null;
        }

        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Zeroes every group's position sum and count by allocating new arrays; the delegate tables
    /// are left as they are.
    /// </summary>
    public static void ReleaseDelegate()
    {
        AllTransform = new Vector3[21];
        AllObjectNum = new int[21];
    }

    void ChangeRectY(float _changeRectY)
    {
        Vector3 pos = transform.position;
        pos.y += (_changeRectY);
        transform.position = pos;
    }

    /// <summary>
    /// Switches to huapian mode and sizes the object so one pixel is MeshScale/1000 units. Example:
    /// width 500, MeshScale 1 and bounds width 1 give an x scale of 0.5.
    /// </summary>
    public void ResetHP()
    {
        classify_model = FenmeLix.Classify_Model.huapian;
        gameObject.transform.localScale = new Vector3((float)(width * (double)MeshScale / 1000) / mesh.bounds.size.x, (float)(height * (double)MeshScale / 1000) / mesh.bounds.size.y, 1.0f);
        // A MeshScale above 90 replaces the computed size and is used as the scale directly.
        if (MeshScale > 90) 
            gameObject.transform.localScale = new Vector3(MeshScale, MeshScale, 1.0f);
        // Scale values must be refreshed after the resize because UVSmart reads vector2ScaleValue.
        mesh = gameObject.GetComponent<MeshFilter>().mesh;

        calcScale();

        oldUV = mesh.uv;
        newUV = new Vector2[oldUV.Length];
        realUV = new Vector2[oldUV.Length];
        // Width is passed negated, so UVSmart's leading minus cancels and u grows with x. Example:
        // offset 0.5, scale 1000, width 500 gives u = 1. UVRotate still receives the positive
        // width.
        UVSmart(mesh.vertices, mesh.vertices, -width, height, ref newUV);
        for (int i = 0; i < newUV.Length; i++)
        {
            UVRotate(newUV[i], width, height, degree, ref realUV[i]);
        }
        mesh.uv = realUV;
    }

    /// <summary>
    /// Runs the same UV rebuild as ResetHP but keeps the current scale and switches to all mode.
    /// </summary>
    public void ResetNotHP() 
    {
        classify_model = FenmeLix.Classify_Model.all;
        mesh = gameObject.GetComponent<MeshFilter>().mesh;

        calcScale();

        oldUV = mesh.uv;
        newUV = new Vector2[oldUV.Length];
        realUV = new Vector2[oldUV.Length];
        UVSmart(mesh.vertices, mesh.vertices, -width, height, ref newUV);
        for (int i = 0; i < newUV.Length; i++)
        {
            UVRotate(newUV[i], width, height, degree, ref realUV[i]);
        }
        material.mainTexture = material.mainTexture;
        mesh.uv = realUV;
    }

    /// <summary>
    /// Only a texture where neither side is a power of two gets Repeat wrapping and a UV
    /// reassignment from oldUV.
    /// </summary>
    void AgainPave()
    {
        if (material.mainTexture == null) return;
        if (Mathf.IsPowerOfTwo(material.mainTexture.width) || Mathf.IsPowerOfTwo(material.mainTexture.height)) return;
        material.mainTexture.wrapMode = TextureWrapMode.Repeat;
        Vector2[] uvForChandiGe = new Vector2[oldUV.Length];
        for (int i = 0; i < uvForChandiGe.Length; i++)
        {
            uvForChandiGe[i] = new Vector2(oldUV[i].x * width / width, oldUV[i].y * height / height);
        }
        mesh.uv = uvForChandiGe;
        return;
    }

    int GetMeshType_int()
    {
        // A mesh with zero or one normal never enters the loop and counts as flat (type 1).
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        Mesh mesh = meshFilter.mesh;
        Vector3[] normals = mesh.normals;
        for (int i = 1; i < normals.Length; i++)
        {
            //如果不相等,则版面位置为倾斜
            if (normals[0] != normals[i])
            {
                return 2;//不需要缩放uv
            }
        }
        return 1;
    }

    // 计算网格旋转度数。注意：独立片不旋转
    float GetDegree()
    {
        if (gameObject.tag == "Piece" || width == 0 || height == 0) return 0.0f;//独立片不旋转
        Vector2 meshEdge = new Vector2(0, 0);

        // Angle in degrees between the first mesh edge (vertex 0 to 1, x negated) and the matching
        // UV edge scaled to pixels. Example: mesh edge (1,0) and a square texture's UV edge
        // (0.5,0.5) give 0 − 45 = −45. Atan, not Atan2, keeps each term in (−90, 90). Needs at
        // least two vertices.
        meshEdge.x = -(mesh.vertices[1].x - mesh.vertices[0].x);
        meshEdge.y = mesh.vertices[1].y - mesh.vertices[0].y;
        Vector2 uvEdge = (mesh.uv[1] - mesh.uv[0]);
        uvEdge.x *= width;
        uvEdge.y *= height;
        return (Mathf.Atan(meshEdge.y / meshEdge.x) - Mathf.Atan(uvEdge.y / uvEdge.x)) / Mathf.PI * 180.0f;
    }

    /// <summary>
    /// Path for non-flat meshes: width and height both become the texture's height, so u is scaled
    /// by height/width and v is unchanged. Example: a 1024×512 texture halves u.
    /// </summary>
    void ChangeTextures(Texture targetTexture)
    {
        if (targetTexture == null) return;
        this.width = this.height = targetTexture.height;
        int originW = targetTexture.width;
        int originH = targetTexture.height;

        Vector2[] uvForChandiGe = new Vector2[oldUV.Length];
        for (int i = 0; i < uvForChandiGe.Length; i++)
        {
            uvForChandiGe[i] = new Vector2(oldUV[i].x * width / originW, oldUV[i].y * height / originH);
        }

        material.mainTexture = targetTexture;
        mesh.uv = uvForChandiGe;
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Applies the texture to this object and to each direct child's renderer, then resizes with
    /// the ratios from Start. Example: width 1000 at scale 2 gives widthScale 500, so a new width
    /// of 1500 gives an x scale of 3.
    /// </summary>
    void OnlyChangeTex(Texture targetTexture)
    {
        material.mainTexture = targetTexture;
        List<Transform> allGroupMember = new List<Transform>();
        foreach (Transform singleTransform in transform)
        {
            allGroupMember.Add(singleTransform);
        }

        for (int i = 0; i < allGroupMember.Count; i++)
        {
            allGroupMember[i].GetComponent<Renderer>().material.mainTexture = targetTexture;
        }
        allGroupMember.Clear();
        transform.localScale = new Vector3( width / widthScale , height/heightScale, 1.0f);
    }

    /// <summary>
    /// Restores the UVs the mesh had in Start, so the texture is shown without computed tiling.
    /// </summary>
    void OnlyCangeTextures(Texture targetTexture)
    {
        if (targetTexture == null) return;
        if (WhetherPaste() == false)
        {
            return;
        }
        material.mainTexture = targetTexture;
        mesh.uv = defaultUV;
        Resources.UnloadUnusedAssets();
    }

    public void SetRawImage()
    {

    }

    public bool PiecePlaceable
	{
        get 
	    {
            return (true);
	    }
	}

    public void SetRawImageUVMove(Vector2 Value)
    {
        
    }

    public void SetRawImageUVRotation()
    {
        
    }

    /// <summary>
    /// Describes the texture currently applied; SetTexture replaces it and GetTextureActionData
    /// records it as the before state.
    /// </summary>
    protected ITextureData TextureData { get; set; }

    /// <summary>
    /// A null texture only triggers the asset unload. With useTextureInGroup and a group, the call
    /// is repeated on every group child that has a MeshBehaviour and one combined action is
    /// recorded. Otherwise the first matching path applies: non-flat mesh, TagLimit, huapian, Piece
    /// in all mode, strip models, then the default.
    /// </summary>
    public void SetTexture(Texture targetTexture, ITextureData textureData, bool useTextureInGroup = false, bool isHistoryAction = false)
    {
        if (targetTexture != null)
        {
            // Requires an EditItem component on the same object.
            Transform group = this.GetComponent<EditItem>().Group;
            //使用组设置贴图
            if (useTextureInGroup && group != null)
            {
                inEditingGroup = group;
                TextureActionData action = null;
                if (!isHistoryAction)
                {
                    action = new TextureActionData();
                }

                for (int childIndex = 0; childIndex < group.childCount; childIndex++)
                {
                    MeshBehaviour childMesh = group.GetChild(childIndex).GetComponent<MeshBehaviour>();
                    if (childMesh != null)
                    {
                        if (action != null)
                        {
                            // Each sub-action is taken before that child changes, so it captures
                            // the old texture; when isHistoryAction is set, no action is built at
                            // all.
                            TextureActionData singleAction = childMesh.GetTextureActionData(targetTexture, textureData);
                            if (singleAction != null)
                            {
                                action.AddSubAction(singleAction);
                            }
                        }

                        // Passing false for useTextureInGroup sends the child down the
                        // single-object path instead of recursing over the group again.
                        childMesh.SetTexture(targetTexture, textureData, false);
                    }
                }

                if (action != null)
                {
                    HistoryMgr.AddAction(action);
                }

                // Reset so later single-object calls on group members record history again.
                inEditingGroup = null;
                return;
            }
            else
            {
                // Records an entry only when this object's group is not the one currently being
                // processed.
                if (group == null || group != inEditingGroup)
                {
                    if (!isHistoryAction)
                    {
                        TextureActionData action = this.GetTextureActionData(targetTexture, textureData);
                        if (action != null)
                        {
                            HistoryMgr.AddAction(action);
                        }
                    }
                }

                TextureData = textureData;
                // MarkInUse pairs with MarkOutofUse in OnDestroy.
                if (textureData.img != null)
                {
                    SceneTextureMgr.MarkInUse(textureData.img, this.gameObject);
                }

                boolScaleConstraint = false;
                if ((boolScaleConstraint) && tag != "Piece")
                {
                    OnlyCangeTextures(targetTexture);
                    return;
                }
                if (intMeshType != 1)
                {
                    ChangeTextures(targetTexture);
                    return;
                }

                // From here on the pixel size comes from the texture data, not from the texture
                // asset.
                width = textureData.width;
                height = textureData.height;

                if (classify_model == FenmeLix.Classify_Model.TagLimit)
                {
                    OnlyChangeTex(targetTexture);
                    return;
                }
                material.mainTexture = targetTexture;
                Resources.UnloadUnusedAssets();
                // Resizes to physical size as ResetHP does but without the MeshScale > 90
                // override, then rebuilds the UVs with negated width.
                if (classify_model == FenmeLix.Classify_Model.huapian)
                {
                    transform.localScale = new Vector3((float)(width * (double)MeshScale / 1000) / mesh.bounds.size.x, (float)(height * (double)MeshScale / 1000) / mesh.bounds.size.y, 1.0f);
                    mesh = GetComponent<MeshFilter>().mesh;
                    calcScale();

                    UVSmart(mesh.vertices, mesh.vertices, -width, height, ref newUV);
                    for (int i = 0; i < newUV.Length; i++)
                    {
                        UVRotate(newUV[i], width, height, degree, ref realUV[i]);
                    }
                    material.mainTexture = material.mainTexture;
                    mesh.uv = realUV;
                    Resources.UnloadUnusedAssets();
                    return;
                }

                // Piece objects in all mode keep their size; only the UVs are rebuilt.
                if ((gameObject.tag == "Piece") && (classify_model == FenmeLix.Classify_Model.all))
                {
                    UVSmart(mesh.vertices, mesh.vertices, -width, height, ref newUV);
                    for (int i = 0; i < newUV.Length; i++)
                    {
                        UVRotate(newUV[i], width, height, degree, ref realUV[i]);
                    }
                    material.mainTexture = material.mainTexture;
                    mesh.uv = realUV;
                    Resources.UnloadUnusedAssets();
                    return;
                }

                // Strip models first reshape their vertices to the texture size. UVSmart then
                // writes only u for bodaxian and yaoxian and nothing for jiaohua, so the values
                // ChangeUVSize set survive into the rotation step.
                if (classify_model == FenmeLix.Classify_Model.yaoxian || classify_model == FenmeLix.Classify_Model.bodaxian || classify_model == FenmeLix.Classify_Model.jiaohua)
                {
                    ChangeUVSize();
                    UVSmart(mesh.vertices, mesh.vertices, width, height, ref newUV);
                }
                {
                    // yaoxian takes its group's shared delegate from allChangeRectY.
                    if (classify_model == FenmeLix.Classify_Model.yaoxian)
                        nowChangeRectY = allChangeRectY[(int)nowGroupNum];
                }
                // Width is positive here, so UVSmart's leading minus makes u fall as local x
                // grows, unlike the huapian and Piece paths.
                UVSmart(mesh.vertices, mesh.vertices, width, height, ref newUV);
                for (int i = 0; i < newUV.Length; i++)
                {
                    UVRotate(newUV[i], width, height, degree, ref realUV[i]);
                }
                material.mainTexture = material.mainTexture;
                mesh.uv = realUV;
            }
        }
        Resources.UnloadUnusedAssets();
    }
    private TextureActionData GetTextureActionData(Texture targetTexture, ITextureData textureData)
    {
        // Returns null, so nothing is recorded, when there is no current texture, no TextureData,
        // or the current data is of type ORIGINAL.
        if (this.material.mainTexture != null && this.TextureData != null && this.TextureData.texture_type != TextureType.ORIGINAL)
        {
            return new TextureActionData()
            {
                textureBefore = this.material.mainTexture,
                textureAfter = targetTexture,
                textureDataBefore = this.TextureData,
                textureDataAfter = textureData,
                behaviour = this
            };
        }
        else
        {
            return null;
        }
    }
    
    private void ChangeUVSize()
    {
        // Models other than these three are left unchanged.
        if (this.classify_model == FenmeLix.Classify_Model.yaoxian)
        {
            ChangeUVSizeForYaoXian();
        }
        else if (this.classify_model == FenmeLix.Classify_Model.bodaxian)
        {
            ChangeUVSizeForBoDaXian();
        }
        else if (this.classify_model == FenmeLix.Classify_Model.jiaohua)
        {
            ChangeUVSizeForJiaoHua();
        }
    }
    
    //默认解决问题从（0，0）点顺时针的，如果新uv点不是这样的就有问题
    private void ChangeUVSizeForYaoXian()
    {
        // The collider is removed before the vertex edit and a new one is added after it, so the
        // collider follows the new shape.
        DestroyImmediate(GetComponent<MeshCollider>());
        CalculateCenterForUVMesh();

        // A vertex above the UV centre gets v = 1 at centre y + height/2000; one at or below gets
        // v = 0 at centre y − height/2000. The strip becomes height/1000 units tall (200 gives
        // 0.2), whichever side of x it is on. oldMeshPos is edited in place, so later calls start
        // from the reshaped positions.
        for (int i = 0; i < newUV.Length; i++)
        {
            //计算当前uv点与中心点的距离X，然后与当前的newpoolXpos，来确定usvpos的值，从而放缩uv值与位置
            Vector2 temp = oldUV[i] - centerUV;

            if (temp.x > 0)
            {
                if (temp.y > 0)
                {
                    newUV[i].y = 1;
                    oldMeshPos[i].y = centerPos.y + (float)height / 2000;
                }
                else if (temp.y <= 0)
                {
                    newUV[i].y = 0;
                    oldMeshPos[i].y = centerPos.y - (float)height / 2000;
                }
            }
            else if (temp.x <= 0)
            {
                if (temp.y > 0)
                {
                    newUV[i].y = 1;
                    oldMeshPos[i].y = centerPos.y + (float)height / 2000;
                }
                else if (temp.y <= 0)
                {
                    newUV[i].y = 0;
                    oldMeshPos[i].y = centerPos.y - (float)height / 2000;
                }
            }
        }
        MeshFilter mf = GetComponent<MeshFilter>();
        // Vertices must be reassigned as a whole array to change the mesh; bounds are recomputed
        // so later bounds reads and the new collider match.
        mf.mesh.vertices = oldMeshPos;
        mf.mesh.RecalculateBounds();
        gameObject.AddComponent<MeshCollider>();

        return;
    }

    private void ChangeUVSizeForBoDaXian()
    {
        DestroyImmediate(GetComponent<MeshCollider>());
        CalculateCenterForUVMesh();

        for (int i = 0; i < newUV.Length; i++)
        {
            // u keeps its original value; only v and vertex y are reset, as in the yaoxian case.
            newUV[i].x = oldUV[i].x * 1.0f;
            //计算当前uv点与中心点的距离X，然后与当前的newpoolXpos，来确定usvpos的值，从而放缩uv值与位置
            Vector2 temp = oldUV[i] - centerUV;

            if (temp.x > 0)
            {
                if (temp.y > 0)
                {
                    newUV[i].y = 1;
                    oldMeshPos[i].y = centerPos.y + (float)height / 2000;
                }
                else if (temp.y <= 0)
                {
                    newUV[i].y = 0;
                    oldMeshPos[i].y = centerPos.y - (float)height / 2000;
                }
            }
            else if (temp.x <= 0)
            {
                if (temp.y > 0)
                {
                    newUV[i].y = 1;
                    oldMeshPos[i].y = centerPos.y + (float)height / 2000;
                }
                else if (temp.y <= 0)
                {
                    newUV[i].y = 0;
                    oldMeshPos[i].y = centerPos.y - (float)height / 2000;
                }
            }
        }
        // changeRectY is how far vertex 0 moved in local y. The group centre is stored as (z, x),
        // and a group count of zero makes it non-finite.
        float changeRectY = oldMeshPos[0].y - mesh.vertices[0].y;
        Vector2 groupCenterVec2 = new Vector2(AllTransform[(int)nowGroupNum].z / AllObjectNum[(int)nowGroupNum],
                                              AllTransform[(int)nowGroupNum].x / AllObjectNum[(int)nowGroupNum]);
        Vector3 nowPosition = transform.position;
        //分别对应4个方向上的拓展
        if (nowPosition.z > groupCenterVec2.x && Approximately(nowPosition.x, groupCenterVec2.y))
        {
            nowPosition.z += changeRectY;
        }
        else if (nowPosition.z < groupCenterVec2.x && Approximately(nowPosition.x, groupCenterVec2.y))
        {
            nowPosition.z -= changeRectY;
        }
        else if (nowPosition.x > groupCenterVec2.y && Approximately(nowPosition.z, groupCenterVec2.x))
        {
            nowPosition.x += changeRectY;
        }
        else
            nowPosition.x -= changeRectY;
        transform.position = nowPosition;

        MeshFilter mf = GetComponent<MeshFilter>();
        mf.mesh.vertices = oldMeshPos;
        mf.mesh.RecalculateBounds();
        gameObject.AddComponent<MeshCollider>();

        return;
    }

    private void ChangeUVSizeForJiaoHua()
    {
        DestroyImmediate(GetComponent<MeshCollider>());
        CalculateCenterForUVMesh();

        for (int i = 0; i < newUV.Length; i++)
        {
            //计算当前uv点与中心点的距离X，然后与当前的newpoolXpos，来确定usvpos的值，从而放缩uv值与位置
            Vector2 temp = oldUV[i] - centerUV;
            // Vertices right of the UV centre move to centre x − width/2000, so u rises toward
            // negative local x, matching UVSmart's leading minus.
            if (temp.x > 0)
            {
                if (temp.y > 0)
                {
                    newUV[i].x = 1;
                    newUV[i].y = 1;
                    oldMeshPos[i].x = centerPos.x - (float)width / 2000;
                    oldMeshPos[i].y = centerPos.y + (float)height / 2000;
                }
                else if (temp.y <= 0)
                {
                    newUV[i].x = 1;
                    newUV[i].y = 0;
                    oldMeshPos[i].x = centerPos.x - (float)width / 2000;
                    oldMeshPos[i].y = centerPos.y - (float)height / 2000;
                }
            }
            else if (temp.x <= 0)
            {
                if (temp.y > 0)
                {
                    newUV[i].x = 0;
                    newUV[i].y = 1;
                    oldMeshPos[i].x = centerPos.x + (float)width / 2000;
                    oldMeshPos[i].y = centerPos.y + (float)height / 2000;
                }
                else if (temp.y <= 0)
                {
                    newUV[i].x = 0;
                    newUV[i].y = 0;
                    oldMeshPos[i].x = centerPos.x + (float)width / 2000;
                    oldMeshPos[i].y = centerPos.y - (float)height / 2000;
                }
            }
        }

        float changeRectY = oldMeshPos[0].y - mesh.vertices[0].y;
        Vector2 groupCenterVec2 = new Vector2(AllTransform[(int)nowGroupNum].z / AllObjectNum[(int)nowGroupNum],
                                              AllTransform[(int)nowGroupNum].x / AllObjectNum[(int)nowGroupNum]);
        Vector3 nowPosition = transform.position;
        //分别对应4个方向上的拓展
        if (nowPosition.z > groupCenterVec2.x && nowPosition.x > groupCenterVec2.y)/*右上*/
        {
            nowPosition.z += changeRectY;
            nowPosition.x += changeRectY;
        }
        else if (nowPosition.z > groupCenterVec2.x && nowPosition.x < groupCenterVec2.y)/*左上*/
        {
            nowPosition.z += changeRectY;
            nowPosition.x -= changeRectY;
        }
        else if (nowPosition.z < groupCenterVec2.x && nowPosition.x > groupCenterVec2.y)/*右下*/
        {
            nowPosition.z -= changeRectY;
            nowPosition.x += changeRectY;
        }
        else if (nowPosition.z < groupCenterVec2.x && nowPosition.x < groupCenterVec2.y)/*左下*/
        {
            nowPosition.z -= changeRectY;
            nowPosition.x -= changeRectY;
        }
        transform.position = nowPosition;

        MeshFilter mf = GetComponent<MeshFilter>();
        mf.mesh.vertices = oldMeshPos;
        mf.mesh.RecalculateBounds();
        gameObject.AddComponent<MeshCollider>();

        return;
    }

    //计算uv的中心点
    private void CalculateCenterForUVMesh()
    {
        //计算centeruv
        centerUV = Vector2.zero;
        centerPos = Vector3.zero;
        for (int i = 0; i < 4; i++)
        {
            // Only the first four vertices count, so the mesh is taken to be a quad.
            centerUV += oldUV[i];
        }
        centerUV.x /= 4;
        centerUV.y /= 4;
        //计算From mesh的中心点
        mesh = GetComponent<MeshFilter>().mesh;
        // mesh and newMeshPos are refreshed from the current mesh, but centerPos is averaged from
        // the oldMeshPos snapshot. A mesh with fewer than four vertices or UVs throws an index
        // exception.
        newMeshPos = mesh.vertices;
        for (int i = 0; i < 4; i++)
        {
            centerPos += oldMeshPos[i];
        }
        centerPos.x /= 4;
        centerPos.y /= 4;
        return;
    }

    private bool Approximately(float _num1,float _num2)
    {
        // Example: 1.95 and 2.0 match; 1.8 and 2.0 do not.
        if (Mathf.Abs(_num1 - _num2) < 0.1)
        {
            return (true);
        }
        else
            return (false);
    }

    //v3_old越界的uv的默认坐标,v3_new 现在的mesh坐标;width,height现在的计算比例; uv_New是Uv的包装好数据,Clamp控制是否启用经典模式
    private void UVSmart(Vector3[] v3_old, Vector3[] v3_new, int width, int height, ref Vector2[] uv_New)
    {
        // Clamp copies oldUV unchanged and ignores the positions passed in.
        if (Clamp)
        {
            Debug.Log("uv_New:" + uv_New.Length);
            Debug.Log("oldUV:" + oldUV.Length);
            for (int i = 0; i < oldUV.Length; i++)
            {
                uv_New[i] = oldUV[i];
            }
            return; 
        }
       
        // v3_old only sets the loop count. u is the x offset of each v3_new vertex from the
        // current mesh's vertex 0, times vector2ScaleValue.x, divided by width. Example: offset
        // −0.25, scale 1000, width 500 gives u = 0.5.
        if (classify_model == FenmeLix.Classify_Model.bodaxian)
        {
            for (int i = 0; i < v3_old.Length; i++)
            {
                //计算出新的uv应摆放的位置UV左下角为原点
                uv_New[i].x = -((v3_new[i].x - mesh.vertices[0].x) * vector2ScaleValue.x / width);
            }
        }
        else if (classify_model == FenmeLix.Classify_Model.jiaohua)
        {
            // jiaohua UVs stay as ChangeUVSizeForJiaoHua set them.
            return;
        }
        else if (classify_model == FenmeLix.Classify_Model.yaoxian)
        {
            for (int i = 0; i < v3_old.Length; i++)
            {
                //计算出新的uv应摆放的位置以UV左下角为原点
                uv_New[i].x = -((v3_new[i].x - mesh.vertices[0].x) * vector2ScaleValue.x / width);
            }
        }
        else
        {
            for (int i = 0; i < v3_old.Length; i++)
            {
                //计算出新的uv应摆放的位置以UV左下角为原点

                uv_New[i].x = -((v3_new[i].x - mesh.vertices[0].x) * vector2ScaleValue.x / width);
                // Piece objects take v from the z offset, others from the y offset.
                if (base.tag == "Piece")
                {
                    uv_New[i].y = (v3_new[i].z - mesh.vertices[0].z) * vector2ScaleValue.y / height;
                    continue;
                }
                uv_New[i].y = (v3_new[i].y - mesh.vertices[0].y) * vector2ScaleValue.y / height;
            }
        }
    }

    private bool UVRotate(Vector2 src, int width, int height, float degree, ref Vector2 dst)
    {
        bool successful = false;

        float rad = degree * Mathf.PI / 180;
        // Rotates in pixel space: u is scaled by width and v by height, turned by degree, then
        // scaled back, so non-square textures rotate without skew. Example: 90° with width equal
        // to height maps (1,0) to (0,1).
        dst.x = ((Mathf.Cos(rad) * src.x * width) - (Mathf.Sin(rad) * src.y * height)) / width;
        dst.y = ((Mathf.Sin(rad) * src.x * width) + (Mathf.Cos(rad) * src.y * height)) / height;
  
        return successful;
    }

    //完整的带旋转图案重置uv
    public void NewUVRotate()
    {
        // Adds 45 to degree, wrapping at 360, and turns the UVs already on the mesh by a further
        // 45° instead of rebuilding them; later rebuilds use the accumulated degree.
        degree += 45;
        degree %= 360;

        Vector2[] currentUV = mesh.uv;
        for (int i = 0; i < currentUV.Length; i++)
        {
            float rad = (float)(45 * Math.PI / 180);
            realUV[i].x = ((Mathf.Cos(rad) * currentUV[i].x * width) - (Mathf.Sin(rad) * currentUV[i].y * height)) / width;
            realUV[i].y = ((Mathf.Sin(rad) * currentUV[i].x * width) + (Mathf.Cos(rad) * currentUV[i].y * height)) / height;
        }
        mesh.uv = realUV;
    }

    public void MoveUVFun(Vector3 Value)
    {
        // Value is the accumulated local drag offset. Each snapshot vertex is shifted by it while
        // UVSmart still measures from the current mesh's unshifted vertex 0, so the pattern slides
        // with the pointer.
        for (int i = 0; i < oldMeshPos.Length; i++)
        {
            newMeshPos[i] = oldMeshPos[i] - Value;
        }

        UVSmart(oldMeshPos, newMeshPos, width, height, ref newUV);
        for (int i = 0; i < newUV.Length; i++)
        {
            UVRotate(newUV[i], width, height, degree, ref realUV[i]);
        }
        mesh.uv = realUV;
    }

    public void MoveObj(Vector3 Value)
    {
        Transform parent = transform.parent;
        // Removes each component of Value weighted by the absolute parent forward axis. Example:
        // forward (0,0,1) and Value (1,2,3) move the parent by (1,2,0).
        parent.localPosition = parent.localPosition + (Value - new Vector3(Value.x * Mathf.Abs(parent.forward.x), Value.y * Mathf.Abs(parent.forward.y), Value.z * Mathf.Abs(parent.forward.z)));
    }

    public void OnBeginDrag(PointerEventData data)
    {
        // The world hit point from which OnDrag measures its first delta.
        this.oldPos = data.pointerCurrentRaycast.worldPosition;
    }

    public void OnDrag(PointerEventData data)
    {
        if (intMeshType != 1)
        {
            return;
        }
        if(classify_model == FenmeLix.Classify_Model.TagLimit)
        {
            return;
        }

        if (SceneEditOptions.editMode == EditMode.MoveTexture) {
            // localPos keeps growing between drags, so each drag continues from the previous
            // texture offset.
            localPos += transform.InverseTransformPoint(data.pointerCurrentRaycast.worldPosition) - transform.InverseTransformPoint(oldPos);
            MoveUVFun(localPos);
        }

        // Updated on every event, even outside MoveTexture mode, so each delta covers only the
        // latest movement.
        oldPos = data.pointerCurrentRaycast.worldPosition;
    }

    // at changeing painting size, the scale changed and then uv size . 
    public void RefitScale() {
        // calcScale must run first because UVSmart reads vector2ScaleValue; nothing is rebuilt
        // before Start has cached the mesh.
        calcScale();
        if(mesh != null) {
            UVSmart(mesh.vertices, mesh.vertices, -width, height, ref newUV);
            for (int i = 0; i < newUV.Length; i++)
            {
                UVRotate(newUV[i], width, height, degree, ref realUV[i]);
            }
            mesh.uv = realUV;
        }
    }

    public void LightThis()
    {
        if (oriShader == null)
        {
            oriShader = material.shader;
            oriColor = material.color;
        }
        material.shader = Shader.Find("Standard");
        material.color = lightColor;
    }

    public void UnlightThis()
    {
        // Restores the values captured by the first LightThis; before any LightThis call these
        // fields still hold their defaults.
        material.shader = oriShader;
        material.color = oriColor;
    }
}
