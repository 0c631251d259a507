/*
 * One mask texture record: its kind as one of the TYPE_ constants, image paths, a version string
 * and a channel count. ChannelColors is a shared table of ten opaque colours, and nothing here
 * ties its length to channel_count.
 */
using UnityEngine;

public class MaskTextureData
{
    public MaskTextureData()
    {
    }

    public int id { get; set; }
    public int type { get; set; }
    /// <summary>
    /// Values that the type property can hold.
    /// </summary>
    public static int TYPE_SQUARE = 1;
    public static int TYPE_PATTERN = 2;
    public static int TYPE_WAVE = 3;
    public static int TYPE_PRODUCT_SLICE = 4;
    public static int TYPE_PRODUCT_MIRROR = 5;
    public string thumb { get; set; }
    public string mask { get; set; }
    public string crack { get; set; }
    public string version { get; set; }
    public static Color32[] ChannelColors = new Color32[] {
        new Color32(255, 66, 0, 255),
        new Color32(255, 255, 25, 255),
        new Color32(2, 212, 50, 255),
        new Color32(255, 150, 76, 255),
        new Color32(76, 0, 101, 255),
        new Color32(255, 87, 128, 255),
        new Color32(0, 100, 152, 255),
        new Color32(46, 230, 178, 255),
        new Color32(255, 2, 205, 255),
        new Color32(0, 0, 230, 255)
    };
    public int channel_count { get; set; }
}
