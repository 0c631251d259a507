/*
 * Declares a selector with a click-to-load flag and a callback receiving chosen texture data.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public interface ITextureSelector
{
    bool ClickToLoadTexture { get; set; }

    Action<ITextureData> TextureSelectCallback { get; set; }
}
