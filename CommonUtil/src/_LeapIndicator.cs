namespace CommonUtil
{
    /// <summary>
    /// Follows the NTP leap indicator field; the values 0 to 3 are the two-bit codes and must not
    /// be renumbered.
    /// </summary>
    public enum _LeapIndicator
    {
        //
        // 摘要:
        //     No Warning
        NoWarning = 0,
        //
        // 摘要:
        //     Last minute has 61 seconds
        LastMinute61 = 1,
        //
        // 摘要:
        //     Last minute has 59 seconds
        LastMinute59 = 2,
        //
        // 摘要:
        //     Alarm Condition
        Alarm = 3,
    }
}
