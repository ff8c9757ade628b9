using System.Configuration;

namespace JalleLor.Properties
{
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings) Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Не задано")]
        public string gameFolder
        {
            get { return (string) this["gameFolder"]; }
            set { this["gameFolder"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Не задано")]
        public string gameFolderWotlk
        {
            get { return (string) this["gameFolderWotlk"]; }
            set { this["gameFolderWotlk"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool isShadowlands
        {
            get { return (bool) this["isShadowlands"]; }
            set { this["isShadowlands"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DisableHashFilesVerification
        {
            get { return (bool) this["DisableHashFilesVerification"]; }
            set { this["DisableHashFilesVerification"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool isHD
        {
            get { return (bool) this["isHD"]; }
            set { this["isHD"] = value; }
        }

        //Байт в секунду, 0 - без ограничения
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public long downloadSpeedLimit
        {
            get { return (long) this["downloadSpeedLimit"]; }
            set { this["downloadSpeedLimit"] = value; }
        }
    }
}
