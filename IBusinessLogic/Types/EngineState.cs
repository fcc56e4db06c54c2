/*
 * Four engine states; IDLE is 0, so default(EngineState) is IDLE.
 */
namespace IBusinessLogic.Types
{
    public enum EngineState
    {
        IDLE,
        TRANSFER,
        REPAIR,
        VERIFICATION
    }
}
