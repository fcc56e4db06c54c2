using System;

namespace Utilities.UserInterface.ViewElements
{
    /// <summary>
    /// One of the panes a window switches between; it asks for the switch itself.
    /// </summary>
    public interface IViewPanel
    {
        event EventHandler SwitchPaneClicked;
    }
}
