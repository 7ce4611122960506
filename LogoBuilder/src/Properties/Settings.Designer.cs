#pragma warning disable 1591

namespace LogoBuilder.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0" +
        ".0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public Settings() {
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string LastProjectPath {
            get {
                return ((string)(this[global::Generated.StringResources.Get(1062)]));
            }
            set {
                this[global::Generated.StringResources.Get(1062)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int LastLogoIndex {
            get {
                return ((int)(this[global::Generated.StringResources.Get(1093)]));
            }
            set {
                this[global::Generated.StringResources.Get(1093)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("logo.bin")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string LastOpenedLogo {
            get {
                return ((string)(this[global::Generated.StringResources.Get(1120)]));
            }
            set {
                this[global::Generated.StringResources.Get(1120)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string LastSavedBootLogo {
            get {
                return ((string)(this[global::Generated.StringResources.Get(1149)]));
            }
            set {
                this[global::Generated.StringResources.Get(1149)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int LastColorDepthIndex {
            get {
                return ((int)(this[global::Generated.StringResources.Get(1184)]));
            }
            set {
                this[global::Generated.StringResources.Get(1184)] = value;
            }
        }
    }
}
#pragma warning restore 1591
