/// <summary>
/// Converts between scene units, metres and millimetres. Both factors are 1, so one unit equals one
/// metre, and Unit2Milimeter turns 2.5 units into 2500 millimetres.
/// </summary>
public static class UnitUtil
{
    // 让1单位长度对应一米长度
    const float metrePerUnit = 1;
    const float unitPerMetre = 1;

    public static float Unit2Metre(float unit)
    {
        return unit * metrePerUnit;
    }

    public static float Metre2Unit(float metre)
    {
        return metre * unitPerMetre;
    }

    /// <summary>
    /// 单位长度转毫米
    /// </summary>
    public static float Unit2Milimeter(float unit)
    {
        return Unit2Metre(unit) * 1000;
    }

    public static float Milimeter2Unit(float miliMeter)
    {
        return Metre2Unit(miliMeter / 1000);
    }

}
