using System.Runtime.InteropServices;
using System.Windows;

namespace Utilities.UserInterface
{
    /// <summary>
    /// Where the mouse is on the screen, also while a drag holds the mouse events.
    /// </summary>
    public static class MousePosition
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetCursorPos(out POINT point);

        /// <summary>
        /// The cursor position in screen pixels; (0, 0) when it cannot be read.
        /// </summary>
        public static Point GetMousePosition()
        {
            return GetCursorPos(out POINT point) ? new Point(point.X, point.Y) : new Point();
        }
    }
}
