namespace Utilities.OperatingSystem
{
    /// <summary>
    /// The Windows versions the program tells apart, in release order.
    /// </summary>
    public enum OSVersion
    {
        UNKNOWN,
        Windows_7,
        Windows_8,
        Windows_8_1,
        Windows_10
    }
}
