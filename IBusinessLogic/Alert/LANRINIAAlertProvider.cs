/*
 * A lazily created shared alert provider that hands every ShowAlert and ShowAlertDialog call to
 * AlertEvent subscribers; the two calls differ only in the dialog flag they pass.
 */
using System;

namespace IBusinessLogic.Alert
{
    public class LANRINIAAlertProvider : ISFIAlert
    {
        private static ISFIAlert m_AlertProvider;

        public static ISFIAlert Instance
        {
            get
            {
                if (m_AlertProvider == null)
                {
                    m_AlertProvider = new LANRINIAAlertProvider();
                }
                return m_AlertProvider;
            }
        }

        public event AlertEventHandler AlertEvent;

        public void ShowAlert(object sender, string title, string description, params Tuple<string, bool, Action>[] buttons)
        {
            // With no subscribers the alert is dropped silently; params yields an empty array when
            // no buttons are passed.
            AlertEvent?.Invoke(sender, title, description, false, buttons);
        }

        public void ShowAlertDialog(object sender, string title, string description, Tuple<string, bool, Action>[] buttons = null)
        {
            AlertEvent?.Invoke(sender, title, description, true, buttons);
        }
    }
}
