/*
 * Declares texture records: id, texture type, thumb and img strings, and integer width and height.
 */
using UnityEngine;
using UnityEngine.Networking;

public interface ITextureData
{
    int id { get; set; }
    TextureType texture_type { get; set; }
    string thumb { get; set; }
    string img { get; set; }
    int width { get; set; }
    int height { get; set; }
}
