namespace CommonUtil
{
    /// <summary>
    /// Only strata 0 to 2 have their own meaning. Reserved is a single value 3 here, so a higher
    /// stratum number has no member.
    /// </summary>
    public enum _Stratum
    {
        //
        // 摘要:
        //     Unspecified or invalid
        Unspecified = 0,
        //
        // 摘要:
        //     Primary Reference (e.g. via GPS)
        PrimaryReference = 1,
        //
        // 摘要:
        //     Secondary Reference (via NTP or SNTP)
        SecondaryReference = 2,
        //
        // 摘要:
        //     Reserved
        Reserved = 3,
    }
}
