/*
 * Empty base type for job event data, from which the deletion and verification-failed event data
 * derive.
 */
namespace IBusinessLogic.Entities.Job
{
    public class JobExecutionEventArgs
    {
    }
}
