/// <summary>
/// 贴图类型
/// </summary>
public enum TextureType
{
    /// <summary>
    /// NONE is 0, the value of an unset texture_type.
    /// </summary>
    NONE,
    /// <summary>
    /// 产品贴图
    /// </summary>
    PRODUCT,
    /// <summary>
    /// 花样贴图
    /// </summary>
    MY_PATTERN,
    /// <summary>
    /// 原始贴图
    /// </summary>
    ORIGINAL
}
