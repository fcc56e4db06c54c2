namespace Resources
{
    /// <summary>
    /// Keys, tokens and addresses of the services the program talks to. None is held here: each stays empty
    /// unless a setting points the service at this machine.
    /// </summary>
    public static class Constants
    {
        public const string MIXPANEL_TOKEN = "";
        public const string MIXPANEL_DEV_TOKEN = "";
    }
}
