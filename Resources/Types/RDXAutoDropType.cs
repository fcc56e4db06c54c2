using System.ComponentModel;

namespace Resources.Types
{
    /// <summary>
    /// Where an RDX disk is dropped automatically. Stored as an int by the RDX setting (detail
    /// "AutoDropType"), where an unset value reads as 0 (Source); the values follow the older
    /// BrateNix.Interfaces copy.
    /// </summary>
    public enum RDXAutoDropType
    {
        [Description("Source")]
        Source = 0,
        [Description("Source")]
        SOURCE = Source,
        [Description("Destination")]
        Destination = 1
    }
}
