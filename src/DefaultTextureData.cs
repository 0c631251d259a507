/// <summary>
/// The model's own texture; it has no image file, so img stays null.
/// </summary>
public class DefaultTextureData : ITextureData
{
    public DefaultTextureData()
    {
        texture_type = TextureType.ORIGINAL;
    }

    public int id { get; set; }
    public TextureType texture_type { get; set; }
    public string thumb { get; set; }
    public string img { get; set; }
    public int width { get; set; }
    public int height { get; set; }
}
