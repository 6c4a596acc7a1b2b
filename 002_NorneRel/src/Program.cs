/*
 * Main picks the target executable, checks it online, and then either exits with a status code or
 * shows the update wizard. The target comes from the command line or, failing that, from the
 * ApplicationPath setting, and relative names are resolved against the updater's own folder.
 * AppVersions is built once from the target and stored in a static property, which MainForm reads
 * while it is being constructed. So the online check must finish before the form is created. The
 * /s switch hides only the message boxes, while /f lets an up-to-date target still reach the form.
 */
namespace NorneRel
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using NorneRel.Properties;

    /// <summary>
    ///   The main program.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        ///   Gets the target application.
        /// </summary>
        public static string TargetApp { get; private set; }

        /// <summary>
        ///   Gets the application version data.
        /// </summary>
        public static AppVersions AppVersions { get; private set; }

        /// <summary>
        ///   The main entry point for the application.
        /// </summary>
        /// <param name="args">
        /// The command line arguments.
        /// </param>
        /// <returns>
        /// An integer: 
        /// 0: success, 
        /// 1: no parameter, 
        /// 2: inexistent application, 
        /// 3: error getting updates, 
        /// 4: exception raised.
        /// </returns>
        [STAThread]
        private static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            TargetApp = null;
            var silent = false;
            var force = false;
            var firstParam = 0;
            // Only the first argument is checked for a switch, so at most one of /s and /f takes
            // effect. firstParam then moves the target name one position right, e.g. "/s App"
            // gives silent=true and the target "App".
            if (args != null && args.Length > 0)
            {
                if (args[0] == "/s")
                {
                    silent = true;
                    firstParam = 1;
                }
                else if (args[0] == "/f")
                {
                    force = true;
                    firstParam = 1;
                }
            }

            if (args != null && args.Length > firstParam)
            {
                TargetApp = args[firstParam];
                // A relative name becomes a path in the startup folder, with ".exe" added when
                // missing. For example, "App" becomes StartupPath\App.exe, while "App.EXE" is kept
                // as it is because the check lowercases it first.
                if (!Path.IsPathRooted(TargetApp))
                {
                    TargetApp = Path.Combine(
                        Application.StartupPath, 
                        TargetApp.ToLower().EndsWith(".exe") ? TargetApp : TargetApp + ".exe");
                }
            }

            // This covers no arguments as well as a lone switch such as "/f" with no target after
            // it.
            if (string.IsNullOrEmpty(TargetApp))
            {
                if (!string.IsNullOrEmpty(Settings.Default.ApplicationPath))
                {
                    TargetApp = Settings.Default.ApplicationPath;
                    if (!Path.IsPathRooted(TargetApp))
                    {
                        TargetApp = Path.Combine(
                            Application.StartupPath, 
                            TargetApp.ToLower().EndsWith(".exe") ? TargetApp : TargetApp + ".exe");
                    }
                }
                else
                {
                    MessageBox.Show(
                        "Missing target application", 
                        "Updater", 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Error);
                    return 1;
                }
            }

            if (!File.Exists(TargetApp))
            {
                MessageBox.Show("File not found: " + TargetApp, "Updater", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 2;
            }

            AppVersions = new AppVersions(TargetApp);
            // IsSuccess is false after any exception in AppVersions or when the online response
            // does not match the Response pattern.
            if (!AppVersions.IsSuccess)
            {
                if (!silent)
                {
                    MessageBox.Show(
                        "Error checking for updates", 
                        AppVersions.AppName + " updater", 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Error);
                }

                return 3;
            }

            // When the online version is equal or older, it does not count as newer. Because /s
            // and /f exclude each other, a forced run always shows this message and then opens the
            // form.
            if (!AppVersions.IsNewer)
            {
                if (!silent)
                {
                    MessageBox.Show(
                        "You are using the latest version", 
                        AppVersions.AppName + " updater", 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Information);
                }

                if (!force)
                {
                    return 0;
                }
            }

            try
            {
                // This catch reports exceptions from the form's constructor, such as reading
                // AppVersions, or from the message loop with code 4.
                Application.Run(new MainForm());
            }
            catch (Exception ex)
            {
                if (!silent)
                {
                    MessageBox.Show(
                        "Error checking for updates: " + ex.Message, 
                        AppVersions.AppName + " updater", 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Error);
                }

                return 4;
            }

            return 0;
        }
    }
}
