/*
 * Callback signature for alerts that carry buttons plus an optional opt-out flag and action.
 */
using System;

namespace IBusinessLogic.Engine
{
    public delegate void UserAlertEventHandler(object sender, String alertTitle, String alertDescription, Tuple<String, bool, Action>[] buttons, Tuple<bool, Action> alertOptOut);
}
