/*
 * Two transfer types: SINGLELANE is 0 and FASTLANE is 1.
 */
namespace IBusinessLogic.Entities.Job
{
    public enum TransferType
    {
        SINGLELANE,
        FASTLANE
    }
}
