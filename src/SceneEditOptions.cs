/*
 * Holds the scene editor's shared state in static fields: the edit mode, the camera and container
 * used while editing, the chosen scene template, and the active texture with its data. Setting the
 * active texture marks its image as in use and calls the change callback if one is set. Reset
 * clears this state and destroys the held texture.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using System;
using PureMVC.Patterns;
using Newtonsoft.Json;

public static class SceneEditOptions
{
    public static EditMode editMode;
    public static Action<Texture> TextureChangeCallback;
    public static Camera ModelCamera;
    public static Transform PieceContainer;
    static Texture _texture = null;
    static ITextureData _textureData = null;
    public static void SetActivedTexture(ITextureData data, Texture2D texture)
    {
        _textureData = data;
        _texture = texture;
        // The data must not be null, since its img is read here.
        SceneTextureMgr.MarkInUse(_textureData.img, "SceneEditOptions._textureData");
        if (TextureChangeCallback == null)
            return;
        TextureChangeCallback(_texture);
    }
    public static Texture texture { get { return _texture; } }
    public static ITextureData TextureData { get { return _textureData; } }
    public static bool UseTextureInGroup;
    public static string PieceId;
    public static LocalSceneTPData SceneTemplate = null;

    public static void Reset()
    {
        SceneTemplate = null;
        editMode = EditMode.None;
        TextureChangeCallback = null;
        if (_texture != null)
        {
            // Reset destroys the texture it holds, so a texture given to SetActivedTexture should
            // not be used elsewhere after Reset.
            UnityEngine.Object.Destroy(_texture);
            _texture = null;
        }
        _textureData = null;
        ModelCamera = null;
        PieceContainer = null;
    }
}
