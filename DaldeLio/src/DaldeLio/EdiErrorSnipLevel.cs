namespace DaldeLio
{
    /// <summary>
    /// WEDI SNIP test type of an error; the value is the level number.
    /// </summary>
    public enum EdiErrorSnipLevel
    {
        SNIP1 = 1,
        SNIP2 = 2,
        SNIP3 = 3,
        SNIP4 = 4,
        SNIP5 = 5
    }
}
