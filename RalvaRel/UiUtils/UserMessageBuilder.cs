/*
 * Turns an InvalidNodeException into a localized user message chosen by its Reason, filling in the
 * disk label for the write-protected and not-available messages.
 */
namespace RalvaRel.UiUtils {
    using IBusinessLogic.Exceptions;
    using Localization;

    internal static class UserMessageBuilder {
        public static string HandleInvalidNodeException(this InvalidNodeException exception) {
            string message = "HandleInvalidNodeException";

            // Missing paths and missing drives share one message. UNKNOWN and any reason not
            // listed fall back to the exception's own Message, so the placeholder is overwritten
            // on every path.
            switch (exception.Reason) {
                case InvalidReasonType.DRIVE_IS_WRITE_PROTECTED:
                    message = string.Format(Hedge.InvalidDestinationWriteProtected, exception.DiskLabel);
                    break;
                case InvalidReasonType.FILE_AS_DESTINATION:
                    message = Hedge.InvalidDestinationIsFile;
                    break;
                case InvalidReasonType.PATH_DOES_NOT_EXIST:
                case InvalidReasonType.DRIVE_DOES_NOT_EXIST:
                    message = string.Format(Hedge.InvalidNodeNotAvailable, exception.DiskLabel);
                    break;
                case InvalidReasonType.PATHS_ON_DIFFERENT_DRIVES:
                    message = Hedge.InvalidSourceDifferentRootPaths;
                    break;
                case InvalidReasonType.UNKNOWN:
                default:
                    message = exception.Message;
                    break;
            }

            return message;
        }
    }
}
