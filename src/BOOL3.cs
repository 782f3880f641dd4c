public enum BOOL3
{
    NO = -1,
    DEFAULT = 0,
    YES
}
