namespace CyvaRia;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;

/// <summary>
/// Abstraction to several framework utilities set.
/// </summary>
public static class Misc
{
    // Specific .NET Framework runtime objects
    private static readonly Assembly asm = Assembly.GetEntryAssembly();

    // Number representation constants
    public static readonly string DecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
    public static readonly string GroupSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;

    // Culture info
    public static readonly string InstalledLanguage = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
    /// <summary>
    /// Captured once at type initialization; setting CurrentCultureName later updates neither this
    /// nor CurrentCulture.
    /// </summary>
    public static readonly string CurrentLanguage = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
    public static readonly CultureInfo CurrentCulture = Thread.CurrentThread.CurrentUICulture;

    /// <summary>
    /// Field initializers run before this body, so asm is already set here; every member below
    /// reads it.
    /// </summary>
    static Misc()
    {
        if (asm == null)
        {
            throw new NullReferenceException("Can not load the entry assembly");
        }

        // Only a default; callers may overwrite it, and every directory and path helper below
        // reads it.
        ProjectName = ExeName;
    }

    /// <summary>
    /// Gets the path of the entry assembly.
    /// </summary>
    /// <value>The path of the entry assembly.</value>
    public static string ExePath => asm.Location;

    /// <summary>
    /// Gets the name of the entry assembly.
    /// </summary>
    /// <value>The name of the entry assembly.</value>
    public static string ExeName => Path.GetFileNameWithoutExtension(asm.Location);

    /// <summary>
    /// Gets the directory path of the entry assembly.
    /// </summary>
    /// <value>The entry assembly's directory path, ending with '\'.</value>
    public static string ExeDirectory => Path.GetDirectoryName(asm.Location) + Path.DirectorySeparatorChar;

    /// <summary>
    /// Gets the name of the product.
    /// </summary>
    /// <value>The name of the product defined in the assembly attributes.</value>
    public static string ProductName => FileVersionInfo.GetVersionInfo(asm.Location).ProductName;

    public static System.Version AppVersion => asm.GetName().Version;

    public static Guid? AppGuid
    {
        get
        {
            object[] attr = asm.GetCustomAttributes(typeof(GuidAttribute), true);
            // null when the assembly carries no GuidAttribute.
            return attr.Length > 0 ? new Guid(((GuidAttribute)attr[0]).Value) : null;
        }
    }

    public static string RuntimeVersion => asm.ImageRuntimeVersion;

    /// <summary>
    /// Gets the name of the project, default is the name of the executable.
    /// This must be set only once in the main project initialization because it affects the storing methods.
    /// </summary>
    /// <value>The name of the project.</value>
    public static string ProjectName { get; set; }

    /// <summary>
    /// Ends with a separator. The company name keeps only word characters, '-' and '.', so company
    /// "A &amp; B" and project "App" give ...\AB\App\.
    /// </summary>
    public static string CommonDirectory =>
       $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}{Path.DirectorySeparatorChar}" +
      $"{TxtCompanyName}{Path.DirectorySeparatorChar}" +
      $"{ProjectName}{Path.DirectorySeparatorChar}";

    public static string UserDirectory =>
          $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}{Path.DirectorySeparatorChar}" +
         $"{TxtCompanyName}{Path.DirectorySeparatorChar}" +
         $"{ProjectName}{Path.DirectorySeparatorChar}";

    /// <summary>
    /// ext is given without the dot; e.g. "cfg" yields ...\Company\App\App.cfg.
    /// </summary>
    public static string GetUserPath(string ext)
    {
        return $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}{Path.DirectorySeparatorChar}" +
            $"{TxtCompanyName}{Path.DirectorySeparatorChar}" +
            $"{ProjectName}{Path.DirectorySeparatorChar}" +
            $"{ProjectName}.{ext}";
    }

    public static string GetCommonPath(string ext)
    {
        return $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}{Path.DirectorySeparatorChar}" +
            $"{TxtCompanyName}{Path.DirectorySeparatorChar}" +
            $"{ProjectName}{Path.DirectorySeparatorChar}" +
            $"{ProjectName}.{ext}";
    }

    public static string GetSysPath(string ext)
    {
        // The file sits next to the entry assembly with only its extension changed, e.g. "ini"
        // turns App.exe into App.ini.
        return Path.ChangeExtension(asm.Location, "." + ext);
    }

    public static string CreateTempDir()
    {
        string tempDir;
        // Draws random names until one does not exist yet, then creates it.
        do
        {
            tempDir = $"{Path.GetTempPath()}{Path.DirectorySeparatorChar}{Path.GetRandomFileName()}{Path.DirectorySeparatorChar}";
        } while (Directory.Exists(tempDir));
        _ = Directory.CreateDirectory(tempDir);
        return tempDir;
    }

    /// <summary>
    /// Gets the company name as a text name, valid for as a directory.
    /// </summary>
    /// <value>The name of the company as a directory name.</value>
    public static string TxtCompanyName => Regex.Replace(FileVersionInfo.GetVersionInfo(asm.Location).CompanyName, @"[^\w\-_\.]", "", RegexOptions.IgnoreCase);

    public static string AppAboutTxt
    {
        get
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(asm.Location);

            System.Version version = AppVersion;
            // Build counts whole days and Revision counts two-second steps; e.g. Revision 1800
            // adds 3600 s, one hour.
            DateTime startTime = new(version.Build * TimeSpan.TicksPerDay + version.Revision * 2 * TimeSpan.TicksPerSecond);
            // DateTime ticks start at year 1, so adding 1999 years moves the day count onto that
            // later origin.
            DateTime compileTime = startTime.AddYears(1999);
            return string.Format("{0} {1} ({2}) - {3}\n\r{4}",
                  info.ProductName, info.ProductVersion,
                    version.ToString(), compileTime.ToShortDateString(),
                    info.LegalCopyright);
        }
    }

    public static string CurrentCultureName
    {
        get => Thread.CurrentThread.CurrentUICulture.Name;
        // Throws CultureNotFoundException for an unknown name; affects only the current thread.
        set => Thread.CurrentThread.CurrentUICulture = new CultureInfo(value);
    }

    public static Dictionary<string, string> LanguageTable
    {
        get
        {
            Dictionary<string, string> lang = [];
            // Dictionary.Add throws ArgumentException if two cultures share a DisplayName; values
            // may repeat.
            foreach (CultureInfo c in CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures))
            {
                lang.Add(c.DisplayName, c.TwoLetterISOLanguageName);
            }
            return lang;
        }
    }

    public static Dictionary<string, string> CultureTable
    {
        get
        {
            Dictionary<string, string> culture = [];
            foreach (CultureInfo c in CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures))
            {
                culture.Add(c.DisplayName, c.Name);
            }
            return culture;
        }
    }
}
