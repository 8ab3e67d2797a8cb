namespace CommonUtil
{
    /// <summary>
    /// 反射工具类
    /// </summary>
    public class ReflectionUtil
    {
    }
}
