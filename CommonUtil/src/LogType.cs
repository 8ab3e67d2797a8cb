/*
 * Explicit values run from Information 1 to Debug 4, independent of declaration order.
 */
namespace CommonUtil
{
    public enum LogType
    {
        Debug = 4,
        Error = 3,
        Information = 1,
        Warning = 2,
    }
}
