namespace Reliance.NET.UI.Properties {
    
    
    /// <summary>
    ///   The user settings of Properties/Settings.settings, kept in the user's user.config.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ENABLE_FW_UPDATE_CHECK {
            get {
                return ((bool)(this["ENABLE_FW_UPDATE_CHECK"]));
            }
            set {
                this["ENABLE_FW_UPDATE_CHECK"] = value;
            }
        }
        
        /// <summary>
        ///   No default: null until MainWindow creates it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection SeenSerialNumbers {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["SeenSerialNumbers"]));
            }
            set {
                this["SeenSerialNumbers"] = value;
            }
        }
        
        /// <summary>
        ///   Empty by default, so it is not null after Settings.Reset either: RecentFilesControl
        ///   clears and refills it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3." +
            "org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection RECENT_FW_FILES {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["RECENT_FW_FILES"]));
            }
            set {
                this["RECENT_FW_FILES"] = value;
            }
        }
        
        /// <summary>
        ///   Empty by default: LogoScreen enumerates it without a null check.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3." +
            "org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection LOGO_LIST {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["LOGO_LIST"]));
            }
            set {
                this["LOGO_LIST"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LOGO_ROOT {
            get {
                return ((string)(this["LOGO_ROOT"]));
            }
            set {
                this["LOGO_ROOT"] = value;
            }
        }
    }
}
