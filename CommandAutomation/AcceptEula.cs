/*
 * Declares a GeneralCommand subclass that adds only an empty parameterless constructor.
 */
using System.Windows;
using Utilities;
using IBusinessLogic;

namespace CommandAutomation
{
    public class AcceptEula : GeneralCommand
    {
        public AcceptEula() { }
    }

}
