namespace Resources.Types
{
    /// <summary>
    /// The input type of a review element in a preset. Presets store it in JSON by name; an
    /// element without a type leaves it null.
    /// </summary>
    public enum ReviewElementType
    {
        AutoIncrement = 0,
        Boolean = 1,
        Date = 2,
        Multi = 3
    }
}
