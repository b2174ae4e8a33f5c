namespace Win7LogonBackgroundChanger.Properties
{
    /// <summary>
    /// The user's settings: the last folder shown and the time of the last update check.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string lastFolder
        {
            get
            {
                return ((string)(this["lastFolder"]));
            }
            set
            {
                this["lastFolder"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2000-01-01")]
        public global::System.DateTime lastCheck
        {
            get
            {
                return ((global::System.DateTime)(this["lastCheck"]));
            }
            set
            {
                this["lastCheck"] = value;
            }
        }
    }
}
