using System.ComponentModel;

namespace Resources.Types
{
    /// <summary>
    /// Defines the different types of cascade. Stored as an int by the Cascading setting; the
    /// values follow the older BrateNix.Interfaces copy, and 0 (OFF) is the default.
    /// </summary>
    public enum CascadingType
    {
        [Description("Off")]
        OFF = 0,
        [Description("Top Down")]
        TOPDOWN = 1,
        [Description("Waterfall")]
        WATERFALL = 2
    }
}
