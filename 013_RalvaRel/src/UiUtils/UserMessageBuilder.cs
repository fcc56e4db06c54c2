namespace RalvaRel.UiUtils {
    using IBusinessLogic.Exceptions;
    using Localization;

    internal static class UserMessageBuilder {
        /// <summary>
        /// Each reason maps to a localized resource string. Default and any unlisted reason fall
        /// back to the exception's own Message, so the initial value is always overwritten.
        /// </summary>
        public static string HandleInvalidNodeException(this InvalidNodeException exception) {
            string message = "HandleInvalidNodeException";

            switch (exception.Reason) {
                case InvalidReasonType.WriteProtected:
                    message = string.Format(Hedge.InvalidDestinationWriteProtected, exception.DiskLabel);
                    break;
                case InvalidReasonType.IsFile:
                    message = Hedge.InvalidDestinationIsFile;
                    break;
                case InvalidReasonType.NotAvailableSource:
                // Source and destination share one message; only the disk label tells them apart.
                case InvalidReasonType.NotAvailableDestination: 
                    message = string.Format(Hedge.InvalidNodeNotAvailable, exception.DiskLabel);
                    break;
                case InvalidReasonType.RootPathDiffers:
                    message = Hedge.InvalidSourceDifferentRootPaths;
                    break;
                case InvalidReasonType.Default:
                default:
                    message = exception.Message;
                    break;
            }

            return message;
        }
    }
}
