namespace ElveTro
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings1 : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings1 defaultInstance = ((Settings1)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings1())));

        public Settings1()
        {
            // Mono saves a setting still at its default as an empty value, so each is set once.
            foreach (global::System.Configuration.SettingsProperty property in this.Properties)
            {
                this[property.Name] = this[property.Name];
            }
        }

        public static Settings1 Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("tr")]
        public string lang
        {
            get { return ((string)(this["lang"])); }
            set { this["lang"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.0")]
        public string version
        {
            get { return ((string)(this["version"])); }
            set { this["version"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Ralrovan Internet")]
        public string activeProfileName
        {
            get { return ((string)(this["activeProfileName"])); }
            set { this["activeProfileName"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool simStore
        {
            get { return ((bool)(this["simStore"])); }
            set { this["simStore"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("905329000000")]
        public string smsC
        {
            get { return ((string)(this["smsC"])); }
            set { this["smsC"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool smsReport
        {
            get { return ((bool)(this["smsReport"])); }
            set { this["smsReport"] = value; }
        }
    }
}
