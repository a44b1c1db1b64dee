namespace Talnelio.Common.EcmConfluenceExporter.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8080/confluence/rpc/soap-axis/confluenceservice-v1")]
        public string Talnelio_Common_EcmConfluenceExporter_ConfluenceAPI_ConfluenceSoapServiceService {
            get {
                return ((string)(this["Talnelio_Common_EcmConfluenceExporter_ConfluenceAPI_ConfluenceSoapServiceService"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://wikiserver.example:8090/plugins/servlet/soap-axis1/confluenceservice-v2")]
        public string Talnelio_Common_EcmConfluenceExporter_ConfluenceAPIWebsServiceVersion2_ConfluenceSoapServiceService {
            get {
                return ((string)(this["Talnelio_Common_EcmConfluenceExporter_ConfluenceAPIWebsServiceVersion2_ConfluenceSoapServiceService"]));
            }
        }
    }
}
