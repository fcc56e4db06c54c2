using System.Windows;

namespace RalvaRel.UiUtils
{
    /// <summary>
    /// A resource of the disk tile. The tile's drag follows the mouse through DropZone and
    /// Utilities.UserInterface.MousePosition, so this holds nothing the tile reads.
    /// </summary>
    public class MousePositionTracker : Freezable
    {
        protected override Freezable CreateInstanceCore()
        {
            return new MousePositionTracker();
        }
    }
}
