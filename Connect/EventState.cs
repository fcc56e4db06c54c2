/*
 * States of a ConnectEvent; ConnectSource treats COMPLETED, WARNINGS, FAILED and CANCELED as
 * final.
 */
namespace Connect
{
    public enum EventState
    {
        NEW,
        QUEUED,
        PREPARING,
        COPYING,
        COPYING_COMPLETED,
        COPYING_WARNINGS,
        COPYING_FAILED,
        COPYING_CANCELED,
        COMPLETED,
        WARNINGS,
        FAILED,
        CANCELED
    }
}
