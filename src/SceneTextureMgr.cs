/*
 * Static cache of loaded textures keyed by file URI, plus a count of which objects, keyed by full
 * hierarchy name, use each texture. When the last user of a texture is marked out of use, the
 * texture is destroyed and removed from the cache. Init must run before any other member; Destroy
 * frees all cached textures.
 */
using System.Collections.Generic;
using UnityEngine;

public static class SceneTextureMgr
{
    //textureID->texture2D
    private static Dictionary<string, Texture2D> textureCache;

    //textureID->MeshBehaviorNameID[] using
    private static Dictionary<string, List<string>> useMark;

    //MeshBehaviorNameID->textureID  whether a mesh is using a texture
    private static Dictionary<string, string> textureOfFlag;

    /// <summary>
    /// Replaces the dictionaries without destroying any textures held in the old ones.
    /// </summary>
    public static void Init(){
        textureCache = new Dictionary<string, Texture2D>();
        useMark = new Dictionary<string, List<string>>();
        textureOfFlag = new Dictionary<string, string>();
    }

    public static void Destroy(){
        foreach(Texture2D texture in textureCache.Values)
        {
            MonoBehaviour.Destroy(texture);
        }
        textureCache.Clear();
        useMark.Clear();
        textureOfFlag.Clear();
    }

    public static void  CacheTextre(string fileURI, Texture2D texture)
    {
        // Overwrites an existing entry without destroying the old texture.
        textureCache[fileURI] = texture;
    }

    public static Texture2D GetTexture(string fileURI)
    {
        if(textureCache.ContainsKey(fileURI))
            return textureCache[fileURI];
        else
            return null;
    }

    /// <summary>
    /// The key is the transform's full name, so objects with the same path share one entry.
    /// </summary>
    public static void MarkInUse(string textureFileURI, GameObject inUseObj)
    {
        MarkInUse(textureFileURI, TransformUtil.GetObjFullName(inUseObj.transform));
    }

    

    /// <summary>
    /// Re-marking with the same texture does nothing. Otherwise the old texture is released first:
    /// if "Root/Wall" moves from a.png to b.png it leaves a.png's list, and a.png is destroyed if
    /// that list becomes empty.
    /// </summary>
    public static void MarkInUse(string textureFileURI, string uniqueFlag)
    {
        //not need to statistics when use the same texture
        if(textureOfFlag.ContainsKey(uniqueFlag) && textureOfFlag[uniqueFlag] == textureFileURI)
        {
            return;
        }

        //remove old texture statistics
        MarkOutofUse(uniqueFlag);

        //MMaterialBehavior being used
        List<string> list = null;
        if(useMark.ContainsKey(textureFileURI))
        {
            list = useMark[textureFileURI];
        }

        if(list == null)
        {
            useMark[textureFileURI] = list = new List<string>();
        }

        list.Add(uniqueFlag);
        textureOfFlag[uniqueFlag] = textureFileURI;

        statistics();
    }

    private static void statistics()
    {
    }

    public static void MarkOutofUse(GameObject outofUseObj)
    {
        MarkOutofUse(TransformUtil.GetObjFullName(outofUseObj.transform));
    }

    /// <summary>
    /// An unknown flag changes nothing; an emptied list stays in useMark.
    /// </summary>
    public static void MarkOutofUse(string uniqueFlag)
    {
        string textureFileURI = null;
        if(textureOfFlag.ContainsKey(uniqueFlag))
        {
            textureFileURI = textureOfFlag[uniqueFlag];
            textureOfFlag.Remove(uniqueFlag);
        }
        
        if(textureFileURI != null && useMark.ContainsKey(textureFileURI))
        {
            List<string> list = useMark[textureFileURI];
            if(null != list)
            {
                list.Remove(uniqueFlag);

                if(list.Count == 0)
                {
                    if(textureCache.ContainsKey(textureFileURI))
                    {
                        GameObject.Destroy(textureCache[textureFileURI]);
                        textureCache.Remove(textureFileURI);
                        
                        // Runs once for each texture freed.
                        Resources.UnloadUnusedAssets();
                    }
                }
            }

            
        }

        statistics();
    }
}
