/*
 * Event data for a job deletion, carrying nothing beyond the base job event data.
 */
namespace IBusinessLogic.Entities.Job
{
    public class JobDeletionEventArgs : JobExecutionEventArgs
    {
    }
}
