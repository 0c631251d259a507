using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One texture change on one surface, or, with sub-actions, the change of a whole group.
/// </summary>
public class TextureActionData
{
    public Texture textureBefore;
    public Texture textureAfter;
    public ITextureData textureDataBefore;
    public ITextureData textureDataAfter;
    public MeshBehaviour behaviour;
    private List<TextureActionData> subActions;

    public void AddSubAction(TextureActionData action)
    {
        if (subActions == null)
        {
            subActions = new List<TextureActionData>();
        }
        subActions.Add(action);
    }

    public void Undo()
    {
        if (subActions != null)
        {
            foreach (TextureActionData action in subActions)
            {
                action.Undo();
            }
            return;
        }
        // A deleted piece has nothing to undo.
        if (behaviour == null)
        {
            return;
        }
        // The cache destroys a texture once no surface uses it, so the old one may be gone.
        if (textureBefore != null)
        {
            behaviour.SetTexture(textureBefore, textureDataBefore, false, true);
            return;
        }
        Texture2D cached = SceneTextureMgr.GetTexture(textureDataBefore.img);
        if (cached != null)
        {
            behaviour.SetTexture(cached, textureDataBefore, false, true);
        }
        else
        {
            behaviour.StartCoroutine(LoadAndSet());
        }
    }

    private IEnumerator LoadAndSet()
    {
        WWW www = new WWW(FileUtil.GetPersistantFileURL(textureDataBefore.img));
        yield return www;

        // Another undo of the same image may have loaded it meanwhile.
        Texture2D texture = SceneTextureMgr.GetTexture(textureDataBefore.img);
        if (texture == null)
        {
            texture = www.texture;
            SceneTextureMgr.CacheTextre(textureDataBefore.img, texture);
        }
        if (behaviour != null)
        {
            behaviour.SetTexture(texture, textureDataBefore, false, true);
        }
    }
}
