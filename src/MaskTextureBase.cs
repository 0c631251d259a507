/// <summary>
/// 裁剪方式
/// </summary>
public enum CrackType
{
    // 平口
    FLAT,
    // V型口
    VSTYLE,
    // U型口
    USTYLE,
}
/// <summary>
/// 分割方向类型
/// </summary>
public enum DirectionType
{
    // 水平
    HORIZONTAL,
    // 纵向
    VERTICAL,
    // 交叉
    CROSS,
}
/// <summary>
/// 物体类型
/// </summary>
public enum ItemType
{
    // 固装
    FIXED,
    // 散件
    PIECE
}

public enum EditMode
{
    /// <summary>
    /// None is 0, so an unset EditMode field is None.
    /// </summary>
    None,
    /// <summary>
    /// 移动纹理
    /// </summary>
    MoveTexture,
    /// <summary>
    /// 旋转纹理
    /// </summary>
    RotateTexture,
    /// <summary>
    /// 使用纹理
    /// </summary>
    UseTexture,
    /// <summary>
    /// 使用散件
    /// </summary>
    UsePiece
}

/// <summary>
/// 分享平台
/// </summary>
public enum SharePlatform
{
    /// <summary>
    /// NONE is the default. Share sends to no platform for it but still records the share.
    /// </summary>
    NONE,
    WECHAT,
    WECHAT_MOMENT,
}
