/*
 * Product record with image paths, size and brand text. The constructor sets texture_type to
 * PRODUCT, so each instance carries that kind.
 */
using UnityEngine;

public class LocalPDData : ITextureData
{
    public LocalPDData()
    {
        texture_type = TextureType.PRODUCT;
    }

    public int id { get; set; }
    public int pack_id { get; set; }
    public string name { get; set; }
    public int type { get; set; }
    public string thumb { get; set; }
    public string img { get; set; }
    public string brand { get; set; }
    public string intro { get; set; }
    public int width { get; set; }
    public int height { get; set; }
    public TextureType texture_type { get; set; }
}
