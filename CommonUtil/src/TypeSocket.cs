/*
 * Two explicit values: MESSAGES 0 and FILE 1.
 */
namespace CommonUtil
{
    public enum TypeSocket
    {
        MESSAGES=0,
        FILE=1,
    }
}
