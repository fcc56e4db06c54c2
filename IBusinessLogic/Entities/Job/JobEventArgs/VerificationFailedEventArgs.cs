/*
 * Event data for a failed verification, carrying the process result of that verification, which is
 * set once in the constructor.
 */
using IBusinessLogic.Entities.Process;

namespace IBusinessLogic.Entities.Job.JobEventArgs
{
    public class VerificationFailedEventArgs:JobExecutionEventArgs
    {
        public IProcessResult VerificationResult { get; private set; }

        public VerificationFailedEventArgs(IProcessResult verificationResult)
        {
            this.VerificationResult = verificationResult;
        }
    }
}
