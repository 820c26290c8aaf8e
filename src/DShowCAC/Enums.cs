namespace DShowCAC
{
    /// <summary>
    /// FILTER_STATE
    /// </summary>
    public enum FilterState
    {
        Stopped = 0,
        Paused = 1,
        Running = 2
    }

    /// <summary>
    /// PIN_DIRECTION
    /// </summary>
    public enum PinDirection
    {
        Input = 0,
        Output = 1
    }

    /// <summary>
    /// AM_SEEKING_SEEKING_FLAGS
    /// </summary>
    public enum SeekingFlags
    {
        NoPositioning = 0,
        AbsolutePositioning = 1
    }

    /// <summary>
    /// Event codes (EC_*)
    /// </summary>
    public enum EvCode
    {
        Complete = 0x01,
        UserAbort = 0x02,
        ErrorAbort = 0x03
    }

    /// <summary>
    /// CDEF_* flags of ICreateDevEnum.CreateClassEnumerator
    /// </summary>
    public enum CdefDevMon
    {
        None = 0
    }
}
