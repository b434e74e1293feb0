using System.Configuration;

namespace LegalAIAssistant.My
{
    // The user's settings, kept between starts in the user's own config file.
    internal sealed class MySettings : ApplicationSettingsBase
    {
        // The folder that holds the law .txt files; empty until the user picks one.
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LawsFolder
        {
            get
            {
                return (string)this["LawsFolder"];
            }
            set
            {
                this["LawsFolder"] = value;
            }
        }
    }

    internal static class MySettingsProperty
    {
        private static readonly MySettings settings = (MySettings)SettingsBase.Synchronized(new MySettings());

        internal static MySettings Settings
        {
            get
            {
                return settings;
            }
        }
    }
}
