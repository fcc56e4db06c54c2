/*
 * Defines an engine exception that records why a node was rejected and which disk label it
 * concerns.
 */
namespace IBusinessLogic.Exceptions
{
    public class InvalidNodeException : LANRINIAEngineException
    {
        public InvalidNodeException() : base()
        {
            // DiskLabel is left null when built this way.
            this.Reason = InvalidReasonType.UNKNOWN;
        }

        public InvalidNodeException(InvalidReasonType reason, string diskLabel)
        {
            this.Reason = reason;
            this.DiskLabel = diskLabel;
        }

        public string DiskLabel { get; private set; }

        public InvalidReasonType Reason { get; private set; }
    }
}
