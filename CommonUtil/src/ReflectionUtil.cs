namespace CommonUtil
{
    /// <summary>
    /// 反射工具类（MenuFuncObj.RefUtil 的类型）
    /// </summary>
    public class ReflectionUtil
    {
    }
}
