using System.ComponentModel;

namespace Resources.Types
{
    /// <summary>
    /// How a checkpoint is used during a transfer. Stored as an int by the Checkpoint setting
    /// (detail "Mode"), where an unset value reads as 0 (Write). The transfer log prints the
    /// Description.
    /// </summary>
    public enum CheckpointMode
    {
        [Description("Write")]
        Write = 0,
        [Description("Always recopy all files")]
        AlwaysRecopyAllFiles = 1
    }
}
