namespace CommonUtil
{
    /// <summary>
    /// Follows the NTP mode codes, which is why Client is 2 and Server is 3 rather than declaration
    /// order alone.
    /// </summary>
    public enum _Mode
    {
        //
        // 摘要:
        //     Symmetric active
        SymmetricActive = 0,
        //
        // 摘要:
        //     Symmetric pasive
        SymmetricPassive = 1,
        //
        // 摘要:
        //     Client
        Client = 2,
        //
        // 摘要:
        //     Server
        Server = 3,
        //
        // 摘要:
        //     Broadcast
        Broadcast = 4,
        //
        // 摘要:
        //     Unknown
        Unknown = 5,
    }
}
