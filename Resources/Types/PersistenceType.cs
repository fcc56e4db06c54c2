namespace Resources.Types
{
    /// <summary>
    /// How long a review value is kept. Review fields store it in JSON as a number, so the
    /// upper-case members keep the values of the older IBusinessLogic.Types copy; PERSISTENT is
    /// zero. Current (kept for the current clip only) is added at the end.
    /// </summary>
    public enum PersistenceType
    {
        PERSISTENT = 0,
        SESSION = 1,
        Session = SESSION,
        NONE = 2,
        None = NONE,
        Current = 3
    }
}
