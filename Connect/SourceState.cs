/*
 * Whether a source is active; the tracking constructor starts sources ACTIVE.
 */
namespace Connect
{
    public enum SourceState
    {
        INACTIVE,
        ACTIVE
    }
}
