namespace PhotoSelector.Properties
{
    using System.CodeDom.Compiler;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Diagnostics;

    /// <summary>
    /// Application settings for the photo selector. The settings the program writes and saves are
    /// user scoped; the others are read from PhotoSelector.exe.config.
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
        /// Gets or sets the SelectedExtensions setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http:/" +
            "/www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSche" +
            "ma\">\r\n  <string>.JPG</string>\r\n</ArrayOfString>")]
        public StringCollection SelectedExtensions
        {
            get
            {
                return ((StringCollection)(this["SelectedExtensions"]));
            }
            set
            {
                this["SelectedExtensions"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the ThumbnailWidth setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("160")]
        public int ThumbnailWidth
        {
            get
            {
                return ((int)(this["ThumbnailWidth"]));
            }
            set
            {
                this["ThumbnailWidth"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the SmtpAddress setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("")]
        public string SmtpAddress
        {
            get
            {
                return ((string)(this["SmtpAddress"]));
            }
            set
            {
                this["SmtpAddress"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the SmtpPort setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("25")]
        public int SmtpPort
        {
            get
            {
                return ((int)(this["SmtpPort"]));
            }
            set
            {
                this["SmtpPort"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the SmtpSsl setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("False")]
        public bool SmtpSsl
        {
            get
            {
                return ((bool)(this["SmtpSsl"]));
            }
            set
            {
                this["SmtpSsl"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the SmtpUser setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("")]
        public string SmtpUser
        {
            get
            {
                return ((string)(this["SmtpUser"]));
            }
            set
            {
                this["SmtpUser"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the SmtpPassword setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("")]
        public string SmtpPassword
        {
            get
            {
                return ((string)(this["SmtpPassword"]));
            }
            set
            {
                this["SmtpPassword"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the SmtpRememberPassword setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("False")]
        public bool SmtpRememberPassword
        {
            get
            {
                return ((bool)(this["SmtpRememberPassword"]));
            }
            set
            {
                this["SmtpRememberPassword"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the TargetDirectory setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("")]
        public string TargetDirectory
        {
            get
            {
                return ((string)(this["TargetDirectory"]));
            }
            set
            {
                this["TargetDirectory"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the TargetDirectoryList setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http:/" +
            "/www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSche" +
            "ma\">\r\n</ArrayOfString>")]
        public StringCollection TargetDirectoryList
        {
            get
            {
                return ((StringCollection)(this["TargetDirectoryList"]));
            }
            set
            {
                this["TargetDirectoryList"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the LearnWndPos setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("True")]
        public bool LearnWndPos
        {
            get
            {
                return ((bool)(this["LearnWndPos"]));
            }
            set
            {
                this["LearnWndPos"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the Maximize setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("False")]
        public bool Maximize
        {
            get
            {
                return ((bool)(this["Maximize"]));
            }
            set
            {
                this["Maximize"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the WndX setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("100")]
        public double WndX
        {
            get
            {
                return ((double)(this["WndX"]));
            }
            set
            {
                this["WndX"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the WndY setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("100")]
        public double WndY
        {
            get
            {
                return ((double)(this["WndY"]));
            }
            set
            {
                this["WndY"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the WndDX setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("1024")]
        public double WndDX
        {
            get
            {
                return ((double)(this["WndDX"]));
            }
            set
            {
                this["WndDX"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the WndDY setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("768")]
        public double WndDY
        {
            get
            {
                return ((double)(this["WndDY"]));
            }
            set
            {
                this["WndDY"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the StartReadonly setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("False")]
        public bool StartReadonly
        {
            get
            {
                return ((bool)(this["StartReadonly"]));
            }
            set
            {
                this["StartReadonly"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the ExifSelection setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("2")]
        public int ExifSelection
        {
            get
            {
                return ((int)(this["ExifSelection"]));
            }
            set
            {
                this["ExifSelection"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the InitialDirectoryType setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("Last")]
        public InitialDirectoryEnum InitialDirectoryType
        {
            get
            {
                return ((InitialDirectoryEnum)(this["InitialDirectoryType"]));
            }
            set
            {
                this["InitialDirectoryType"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the LastUsedDirectory setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("")]
        public string LastUsedDirectory
        {
            get
            {
                return ((string)(this["LastUsedDirectory"]));
            }
            set
            {
                this["LastUsedDirectory"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the CustomDirectory setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("")]
        public string CustomDirectory
        {
            get
            {
                return ((string)(this["CustomDirectory"]));
            }
            set
            {
                this["CustomDirectory"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the RememberLastImage setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("True")]
        public bool RememberLastImage
        {
            get
            {
                return ((bool)(this["RememberLastImage"]));
            }
            set
            {
                this["RememberLastImage"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the LastUsedFile setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("")]
        public string LastUsedFile
        {
            get
            {
                return ((string)(this["LastUsedFile"]));
            }
            set
            {
                this["LastUsedFile"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the MaxHistorySize setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("10")]
        public int MaxHistorySize
        {
            get
            {
                return ((int)(this["MaxHistorySize"]));
            }
            set
            {
                this["MaxHistorySize"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the ShowHistogram setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("True")]
        public bool ShowHistogram
        {
            get
            {
                return ((bool)(this["ShowHistogram"]));
            }
            set
            {
                this["ShowHistogram"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the ShowHistogramJpgOnly setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("False")]
        public bool ShowHistogramJpgOnly
        {
            get
            {
                return ((bool)(this["ShowHistogramJpgOnly"]));
            }
            set
            {
                this["ShowHistogramJpgOnly"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the UseDecodePixelWidth setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("True")]
        public bool UseDecodePixelWidth
        {
            get
            {
                return ((bool)(this["UseDecodePixelWidth"]));
            }
            set
            {
                this["UseDecodePixelWidth"] = value;
            }
        }

        /// <summary>
        /// Gets the ExifOrientation setting.
        /// </summary>
        [ApplicationScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("Orientation")]
        public string ExifOrientation
        {
            get
            {
                return ((string)(this["ExifOrientation"]));
            }
        }

        /// <summary>
        /// Gets the ExifImageWidth setting.
        /// </summary>
        [ApplicationScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("Image Width")]
        public string ExifImageWidth
        {
            get
            {
                return ((string)(this["ExifImageWidth"]));
            }
        }

        /// <summary>
        /// Gets the ExifImageHeight setting.
        /// </summary>
        [ApplicationScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("Image Height")]
        public string ExifImageHeight
        {
            get
            {
                return ((string)(this["ExifImageHeight"]));
            }
        }

        /// <summary>
        /// Gets the BasicExifTags setting.
        /// </summary>
        [ApplicationScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http:/" +
            "/www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSche" +
            "ma\">\r\n  <string>Date/Time Original</string>\r\n  <string>Camera Model Name</s" +
            "tring>\r\n  <string>Exposure Time</string>\r\n  <string>F Number</string>\r\n  <" +
            "string>ISO</string>\r\n  <string>Focal Length</string>\r\n  <string>Rating</stri" +
            "ng>\r\n</ArrayOfString>")]
        public StringCollection BasicExifTags
        {
            get
            {
                return ((StringCollection)(this["BasicExifTags"]));
            }
        }

        /// <summary>
        /// Gets or sets the SelectedExifTags setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http:/" +
            "/www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSche" +
            "ma\">\r\n  <string>Date/Time Original</string>\r\n  <string>Make</string>\r\n  <" +
            "string>Camera Model Name</string>\r\n  <string>Lens ID</string>\r\n  <string>Exp" +
            "osure Time</string>\r\n  <string>F Number</string>\r\n  <string>ISO</string>\r\n" +
            "  <string>Exposure Program</string>\r\n  <string>Exposure Compensation</string>" +
            "\r\n  <string>Metering Mode</string>\r\n  <string>Flash</string>\r\n  <string>Foc" +
            "al Length</string>\r\n  <string>White Balance</string>\r\n  <string>Orientation<" +
            "/string>\r\n  <string>Rating</string>\r\n  <string>Image Description</string>\r\n" +
            "  <string>Copyright</string>\r\n  <string>Artist</string>\r\n  <string>GPS Lati" +
            "tude</string>\r\n  <string>GPS Longitude</string>\r\n  <string>GPS Altitude</str" +
            "ing>\r\n</ArrayOfString>")]
        public StringCollection SelectedExifTags
        {
            get
            {
                return ((StringCollection)(this["SelectedExifTags"]));
            }
            set
            {
                this["SelectedExifTags"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the ShowUnknownMakernoteTags setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("False")]
        public bool ShowUnknownMakernoteTags
        {
            get
            {
                return ((bool)(this["ShowUnknownMakernoteTags"]));
            }
            set
            {
                this["ShowUnknownMakernoteTags"] = value;
            }
        }

        /// <summary>
        /// Gets the OrientationId setting.
        /// </summary>
        [ApplicationScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("274")]
        public int OrientationId
        {
            get
            {
                return ((int)(this["OrientationId"]));
            }
        }

        /// <summary>
        /// Gets or sets the MaxNrOfThreads setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("4")]
        public int MaxNrOfThreads
        {
            get
            {
                return ((int)(this["MaxNrOfThreads"]));
            }
            set
            {
                this["MaxNrOfThreads"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the UseParallelFileOperations setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("True")]
        public bool UseParallelFileOperations
        {
            get
            {
                return ((bool)(this["UseParallelFileOperations"]));
            }
            set
            {
                this["UseParallelFileOperations"] = value;
            }
        }

        /// <summary>
        /// Gets the MailLogFilename setting.
        /// </summary>
        [ApplicationScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("PhotoSelectorMail.log")]
        public string MailLogFilename
        {
            get
            {
                return ((string)(this["MailLogFilename"]));
            }
        }

        /// <summary>
        /// Gets or sets the MapUrl setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("https://www.openstreetmap.org/search?query=")]
        public string MapUrl
        {
            get
            {
                return ((string)(this["MapUrl"]));
            }
            set
            {
                this["MapUrl"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the LastSlideshowFile setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("")]
        public string LastSlideshowFile
        {
            get
            {
                return ((string)(this["LastSlideshowFile"]));
            }
            set
            {
                this["LastSlideshowFile"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the LastSlideshowDirectory setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("")]
        public string LastSlideshowDirectory
        {
            get
            {
                return ((string)(this["LastSlideshowDirectory"]));
            }
            set
            {
                this["LastSlideshowDirectory"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the UseDefaultJpgEditor setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("True")]
        public bool UseDefaultJpgEditor
        {
            get
            {
                return ((bool)(this["UseDefaultJpgEditor"]));
            }
            set
            {
                this["UseDefaultJpgEditor"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the JpgEditorPath setting.
        /// </summary>
        [UserScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("")]
        public string JpgEditorPath
        {
            get
            {
                return ((string)(this["JpgEditorPath"]));
            }
            set
            {
                this["JpgEditorPath"] = value;
            }
        }

        /// <summary>
        /// Gets the DbConnectionString setting.
        /// </summary>
        [ApplicationScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("")]
        public string DbConnectionString
        {
            get
            {
                return ((string)(this["DbConnectionString"]));
            }
        }

        /// <summary>
        /// Gets the NotificationPort setting.
        /// </summary>
        [ApplicationScopedSettingAttribute]
        [DebuggerNonUserCode]
        [DefaultSettingValueAttribute("47011")]
        public int NotificationPort
        {
            get
            {
                return ((int)(this["NotificationPort"]));
            }
        }
    }
}
