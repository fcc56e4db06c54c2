/*
 * Persistence types: PERSISTENT 0, SESSION 1, NONE 2; the default is PERSISTENT.
 */
namespace IBusinessLogic.Types
{
    public enum PersistenceType
    {
        PERSISTENT, SESSION, NONE
    }
}
