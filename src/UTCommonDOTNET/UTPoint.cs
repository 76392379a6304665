namespace UTCommonDOTNET
{
    /// <summary>
    /// 浮点坐标点
    /// </summary>
    public class UTPoint
    {
        public float x;
        public float y;
    }
}
