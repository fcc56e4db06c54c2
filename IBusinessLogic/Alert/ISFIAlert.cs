/*
 * Contract for raising user alerts: callers ask for either a plain alert or a dialog, and
 * subscribers to AlertEvent receive the text, a dialog flag and any buttons.
 */
using System;

namespace IBusinessLogic.Alert
{
    public delegate void AlertEventHandler(object sender, string title, string description, bool showAsDialog, Tuple<string, bool, Action>[] buttons = null);

    public interface ISFIAlert
    {
        event AlertEventHandler AlertEvent;

        void ShowAlert(object sender, string title, string description, params Tuple<string, bool, Action>[] buttons);

        void ShowAlertDialog(object sender, string title, string description, Tuple<string, bool, Action>[] buttons = null);
    }
}
