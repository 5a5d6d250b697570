using System.Configuration;

namespace Application_Network_TestPatterns.Properties
{
    /// <summary>
    /// The program's user settings, read and written by name through Settings.Default.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastSelectedPattern
        {
            get { return (string)this["LastSelectedPattern"]; }
            set { this["LastSelectedPattern"] = value; }
        }

        /// <summary>
        /// Index into the window's level list; 0 is 0 dB.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Volume
        {
            get { return (int)this["Volume"]; }
            set { this["Volume"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastImportDir
        {
            get { return (string)this["LastImportDir"]; }
            set { this["LastImportDir"] = value; }
        }
    }
}
