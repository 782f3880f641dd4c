public enum BOOL3
{
    /// <summary>
    /// NO is negative so that an unset key, which reads 0, is never taken as NO.
    /// </summary>
    NO = -1,
    DEFAULT = 0,
    __NOT_SET__ = 0, // an unset key reads 0
    /// <summary>
    /// YES follows a member valued 0, so it takes the value 1.
    /// </summary>
    YES
}
