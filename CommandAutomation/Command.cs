/*
 * Defines a hierarchy of data-only command classes. Every command inherits the two settable flags
 * of the base class. Most derive through one of two intermediate classes, and each subclass adds
 * at most a few public properties for its arguments, with no logic of its own.
 */
namespace CommandAutomation
{
    /// <summary>
    /// Both flags start as false when a command is constructed, since nothing here sets them.
    /// </summary>
    public class Command {
        public bool Processed { get; set; }
        public bool token { get; set; }
    }

    public class GeneralCommand : Command { }
    public class UICommand : Command { }

    public class Mainview : GeneralCommand { }
    public class Restart : GeneralCommand { }
    public class Quit : GeneralCommand { }
    public class Update : GeneralCommand { }
    /// <summary>
    /// These three derive straight from the base class, so a type check for either intermediate
    /// class does not match them.
    /// </summary>
    public class SentryCrash : Command { }
    public class SentryException : Command { }
    public class EnableDebugLogging : Command { }

    public class ProcessHedgePreset : GeneralCommand {
        public string fileName { get; set; }
    }

    public class RequestTrial : UICommand { public string email { get; set; } }

    public class Activate : UICommand {
        public string key { get; set; }
        public string name { get; set; }
        public string email { get; set; }
    }
    public class Deactivate : UICommand { }

    public class SetSource : UICommand {
        /// <summary>
        /// Unlike the other path-carrying commands, this holds several paths, and it is null unless
        /// set.
        /// </summary>
        public string[] paths { get; set; }
        public string label { get; set; }
    }
    public class SetContextSource : UICommand {
        public string path { get; set; }
    }
    public class SetDestination : UICommand { public string path { get; set; } }

    public class CopyToClipboard : UICommand { public string path { get; set; } }
    public class PasteFromClipboard : UICommand { public string path { get; set; } }

    public class Addtransfers : UICommand { }
    /// <summary>
    /// Being an array, it can carry several values in one command; it is null until assigned.
    /// </summary>
    public class Reset : UICommand { public string[] type { get; set; } }
    public class Setfolderformat : UICommand { public string format { get; set; } }
    /// <summary>
    /// Defaults to zero when not set.
    /// </summary>
    public class Setincrementer : UICommand { public int incrementer { get; set; } }
}
