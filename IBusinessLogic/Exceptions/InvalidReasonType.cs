namespace IBusinessLogic.Exceptions
{
    /// <summary>
    /// Why a source or destination was rejected.
    /// </summary>
    public enum InvalidReasonType
    {
        //no known reason
        UNKNOWN,

        //one of the sources is a file and the destination too
        FILE_AS_DESTINATION,

        //a path (dest/source) simply is not there anymore
        PATH_DOES_NOT_EXIST,

        //a path (source/dest) seems to be there but not on a known drive
        PATHS_ON_DIFFERENT_DRIVES,

        //a path that we store drive information on but we cannot find the matching drive (source/dest)
        DRIVE_DOES_NOT_EXIST,

        //a drive which is to be used is writeprotected
        DRIVE_IS_WRITE_PROTECTED
    }
}
