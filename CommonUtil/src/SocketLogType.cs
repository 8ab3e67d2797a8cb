/*
 * Two explicit values: SocketErr 0, SocketInformation 1.
 */
namespace CommonUtil
{
    public  enum SocketLogType
    {
        SocketErr=0,
        SocketInformation=1
    }
}
