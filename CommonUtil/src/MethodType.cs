/*
 * Four explicitly numbered values, 0 through 3.
 */
namespace CommonUtil
{
    public enum MethodType
    {
        InstanceNull=0,
        InstanceParams=1,
        StaticNull=2,
    StaticParams=3,
    }
}
