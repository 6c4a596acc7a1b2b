namespace NorneRel.Properties
{
    using System.CodeDom.Compiler;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Diagnostics;

    /// <summary>
    /// Application settings for the updater.
    /// </summary>
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// The instance of the settings class.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(Synchronized(new Settings())));

        /// <summary>
        /// Gets the default instance of the Settings class.
        /// </summary>
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Gets the ApplicationPath setting.
        /// </summary>
        [ApplicationScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("TotalReminder")]
        public string ApplicationPath
        {
            get
            {
                return ((string)(this["ApplicationPath"]));
            }
        }

        /// <summary>
        /// Gets the DependentApps setting.
        /// </summary>
        [ApplicationScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://ww" +
            "w.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r" +
            "\n  <string>ContactImporter.exe</string>\r\n</ArrayOfString>")]
        public StringCollection DependentApps
        {
            get
            {
                return ((StringCollection)(this["DependentApps"]));
            }
        }
        
        /// <summary>
        /// Gets the CheckUrl setting.
        /// </summary>
        [ApplicationScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("http://downloads.example/downloads/index.cgi?name=")]
        public string CheckUrl
        {
            get
            {
                return ((string)(this["CheckUrl"]));
            }
        }

        /// <summary>
        /// Gets the DownloadUrl setting.
        /// </summary>
        [ApplicationScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("http://downloads.example/downloads/")]
        public string DownloadUrl
        {
            get
            {
                return ((string)(this["DownloadUrl"]));
            }
        }

        /// <summary>
        /// Gets the Response setting.
        /// </summary>
        [ApplicationScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("^\\s*([\\d\\.]+)\\s+([^\\s]+)\\s*$")]
        public string Response
        {
            get
            {
                return ((string)(this["Response"]));
            }
        }

        /// <summary>
        /// Gets the SetupName setting.
        /// </summary>
        [ApplicationScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("FullInstall")]
        public string SetupName
        {
            get
            {
                return ((string)(this["SetupName"]));
            }
        }
    }
}
