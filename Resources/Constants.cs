namespace Resources
{
    /// <summary>
    /// Keys, tokens and addresses of the services the program talks to. None is held here: each stays empty
    /// unless a setting points the service at this machine.
    /// </summary>
    public static class Constants
    {
        // The crash reports, unless the setting License/SentryDsn gives a DSN: with no DSN the
        // reporting SDK sends nothing.
        public const string SENTRY_URL = "";

        // The page the installer is downloaded from, opened when a part of the program is missing.
        public const string HEDGE_INSTALLER = "https://vendor.example/download";

        public const string MIXPANEL_TOKEN = "";
        public const string MIXPANEL_DEV_TOKEN = "";

        #region Media engine

        // The engine program the installer puts beside the application, and how it is started:
        // {0} debug flag, {1} port, {2} licence key, {3} data folder (with '/').
        public const string MEDIAENGINE_LOCATION = "MediaEngine.exe";
        public const string MEDIAENGINE_PROCESSNAME = "MediaEngine";
        public const string MEDIAENGINE_ARGUMENTS = "{0}--server.address=127.0.0.1 --server.port={1} --me.license-key=\"{2}\" --me.data-folder=\"{3}\"";
        public const string MEDIAENGINE_DEBUG = "--debug ";
        // {0} is the port the engine was started on.
        public const string MEDIAENGINE_URL_STATUS = "http://127.0.0.1:{0}/status";
        public const string MEDIAENGINE_URL_METADATA = "http://127.0.0.1:{0}/metadata";
        public const string MEDIAENGINE_URL_STILLS = "http://127.0.0.1:{0}/stills";
        // The folder under the application data folder that the stills are written to.
        public const string MEDIAENGINE_STILLS = "Stills";

        public const string AVI_EXT = ".avi";
        public const string MKV_EXT = ".mkv";
        public const string MOV_EXT = ".mov";
        public const string MPEG_EXT = ".mpeg";
        public const string MPG_EXT = ".mpg";
        public const string MP4_EXT = ".mp4";
        public const string MTS_EXT = ".mts";
        public const string MXF_EXT = ".mxf";
        public const string BRAW_EXT = ".braw";
        public const string R3D_EXT = ".r3d";
        public const string ARI_EXT = ".ari";
        public const string ARI_HDE_EXT = ".arx";
        // A RED clip is a folder "<clip>.RDC" holding the segments "<clip>_001.R3D", "<clip>_002.R3D",
        // ..., and may hold MXF or MOV files named "<clip>...". {0} is the clip name; the codec
        // matches R3D names without regard to case.
        public const string RDC_FOLDER = ".RDC";
        public const string R3D_REGEX = @"^{0}_\d{{3}}\.r3d$";
        public const string MXF_PROXY_REGEX = @"(?i)^{0}(_\w+)?\.mxf$";
        public const string MOV_REGEX = @"(?i)^{0}(_\w+)?\.mov$";
        // MXF recordings: video segments "<clip>_001.mxf", ..., the audio of a segment
        // "<clip>_001_A1.mxf" ({1} is the segment index).
        public const string MXF_VIDEO_REGEX = @"(?i)^{0}_\d{{3}}\.mxf$";
        public const string MXF_INDEX_REGEX = @"(?i)_(?<INDEX_PARAMETER>\d{3})\.mxf$";
        public const string MXF_AUDIO_REGEX = @"(?i)^{0}_{1}_A\d+\.mxf$";
        public const string INDEX_PARAMETER = "INDEX_PARAMETER";
        // ARRI frame sequences: "<clip>.0000001.ari" (or "<clip>_0000001.ari"), one frame a file.
        public const string ARI_REGEX = @"(?i)^(?<FILE_PARAMETER>.+)[._]\d+\.ari$";
        public const string ARI_HDE_REGEX = @"(?i)^(?<FILE_PARAMETER>.+)[._]\d+\.arx$";
        public const string FILE_PARAMETER = "FILE_PARAMETER";
        // The metadata key of a clip's start timecode.
        public const string META_fftTimeCodeStart = "timecode";

        #endregion

        // Update feeds and their DSA keys: the setting AlternativeUpdateLocation points the program's feed
        // at this machine.
        public const string SPARKLE_APPCAST = "";
        public const string SPARKLE_APPCAST_ALPHA = "";
        public const string SPARKLE_APPCAST_BETA = "";
        public const string SPARKLE_PUB_KEY = "";
        public const string SPARKLE_LPME_APPCAST = "";
        public const string MEDIAENGINE_SPARKLE_PUB_KEY = "";

        // Licensing: the product id at the licensing library and the ids of the older licence system.
        public const string LIMELM_GUID = "";
        public const string DEVMATE_COMPANY_NAME = "";
        public const string DEVMATE_BUNDLE_ID = "";
    }
}
