using System.ComponentModel;

namespace Resources.Types
{
    /// <summary>
    /// The different types of queues. Stored as an int by the Queuing setting, where an unset
    /// value reads as 0 (ALLSOURCES, shown as "Off"). The upper-case members keep the values of
    /// the older BrateNix.Interfaces copy.
    /// </summary>
    public enum QueuingType
    {
        [Description("Off")]
        ALLSOURCES = 0,
        [Description("Single Source")]
        SINGLESOURCE = 1,
        [Description("Single Transfer")]
        SINGLETRANSFER = 2,
        AlwaysQueue = 3
    }
}
