namespace RaltaNor.Properties {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RaltaNor.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string str_Browser {
            get {
                return ResourceManager.GetString("str_Browser", resourceCulture);
            }
        }
        
        public static string str_Client_ID {
            get {
                return ResourceManager.GetString("str_Client_ID", resourceCulture);
            }
        }
        
        public static string str_Could_not_start_local_server {
            get {
                return ResourceManager.GetString("str_Could_not_start_local_server", resourceCulture);
            }
        }
        
        public static string str_Could_not_start_system_tray {
            get {
                return ResourceManager.GetString("str_Could_not_start_system_tray", resourceCulture);
            }
        }
        
        public static string str_Error_technical_details {
            get {
                return ResourceManager.GetString("str_Error_technical_details", resourceCulture);
            }
        }
        
        public static string str_https_portal_magicad_com_authserver {
            get {
                return ResourceManager.GetString("str_https_portal_magicad_com_authserver", resourceCulture);
            }
        }
                
        public static string str_Installed_with_browser {
            get {
                return ResourceManager.GetString("str_Installed_with_browser", resourceCulture);
            }
        }
        
        public static string str_Local_server_application_not_found_in {
            get {
                return ResourceManager.GetString("str_Local_server_application_not_found_in", resourceCulture);
            }
        }
        
        public static string str_DalneNex {
            get {
                return ResourceManager.GetString("str_DalneNex", resourceCulture);
            }
        }
        
        public static string str_DalneNex_for_Windows_version {
            get {
                return ResourceManager.GetString("str_DalneNex_for_Windows_version", resourceCulture);
            }
        }
        
        public static string str_System_tray_application_not_found_in {
            get {
                return ResourceManager.GetString("str_System_tray_application_not_found_in", resourceCulture);
            }
        }
        
        public static string str_Windows_version {
            get {
                return ResourceManager.GetString("str_Windows_version", resourceCulture);
            }
        }
        
        public static string str_www_magicad_com {
            get {
                return ResourceManager.GetString("str_www_magicad_com", resourceCulture);
            }
        }
        
        public static string str_www_dalnenex_com {
            get {
                return ResourceManager.GetString("str_www_dalnenex_com", resourceCulture);
            }
        }
        
        public static string str_An_error_occurred_Do_you_want_to_send_an_error_report {
            get {
                return ResourceManager.GetString("str_An_error_occurred_Do_you_want_to_send_an_error_report", resourceCulture);
            }
        }
        
        public static string str_Cancel {
            get {
                return ResourceManager.GetString("str_Cancel", resourceCulture);
            }
        }
        
        public static string str_Close {
            get {
                return ResourceManager.GetString("str_Close", resourceCulture);
            }
        }
        
        public static string str_Send_report {
            get {
                return ResourceManager.GetString("str_Send_report", resourceCulture);
            }
        }
        
        public static string str_Show_details {
            get {
                return ResourceManager.GetString("str_Show_details", resourceCulture);
            }
        }
    }
}
