using System.Configuration;

namespace LogoBuilder.Properties {
    // The settings that Settings.Designer.cs reads under the names Generated.StringResources gives
    // them, with the type and default of the designer property that reads each.
    internal sealed partial class Settings {

        [UserScopedSetting, DefaultSettingValue("")]
        public string s1062 {
            get { return (string)this["s1062"]; }
            set { this["s1062"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("logo.bin")]
        public string s1120 {
            get { return (string)this["s1120"]; }
            set { this["s1120"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string s1149 {
            get { return (string)this["s1149"]; }
            set { this["s1149"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int s1184 {
            get { return (int)this["s1184"]; }
            set { this["s1184"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string OriginalFileName {
            get { return (string)this["OriginalFileName"]; }
            set { this["OriginalFileName"] = value; }
        }
    }
}
