/*
 * Checks the program's autostart switch and its ODBC data-source entries against the registry Mono
 * keeps. Each test is wrapped in a RegistryCleanup, so the keys it makes are removed afterwards.
 */
using System.IO;
using CyvaRia;
using Microsoft.Win32;
using Xunit;

namespace Tests.CyvaRia
{
    public class RegistryTests
    {
        [Fact]
        public void AutoStartRegistersTheProgram()
        {
            using (new RegistryCleanup())
            {
                Assert.False(AutoStart.Enabled);
                // Enabling writes the executable path under the current user's Run key, as a value
                // named after the program.
                AutoStart.Enabled = true;
                Assert.True(AutoStart.Enabled);
                using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    Assert.Equal(Misc.ExePath, run.GetValue(Misc.ExeName));
                    // Another program under the same name is not this one
                    run.SetValue(Misc.ExeName, "/elsewhere/" + Misc.ExeName + ".exe");
                    Assert.False(AutoStart.Enabled);
                }
                AutoStart.Enabled = false;
                Assert.False(AutoStart.Enabled);
            }
        }

        // The driver check looks in the Windows system folder, which Mono gives as "": with
        // MONO_IOMAP=all the driver path maps to the root, where an empty stand-in is placed
        [Fact]
        public void OdbcEntryAddsAndDeletesAUserDataSource()
        {
            const string driver = "/psqlodbc.dll";
            // The file is made only if it was absent, and the finally deletes it only in that
            // case, so a file already there stays.
            bool hadDriver = File.Exists(driver);
            if (!hadDriver)
                File.WriteAllBytes(driver, new byte[0]);
            try
            {
                using (new RegistryCleanup())
                {
                    var entry = new OdbcEntry("CyvaRiaTestDsn", "127.0.0.1", "cyvaria", "cyvaria", "pw", OdbcEntry.ServerType.PostgreSQL);
                    Assert.False(entry.IsPresent());
                    Assert.True(entry.Add());
                    Assert.True(entry.IsPresent());
                    using (RegistryKey dsn = Registry.CurrentUser.OpenSubKey(@"Software\ODBC\ODBC.INI\CyvaRiaTestDsn"))
                    {
                        // The stored driver path is the system folder, empty here, joined to the
                        // driver file name with a backslash.
                        Assert.Equal(@"\psqlodbc.dll", dsn.GetValue("Driver"));
                        Assert.Equal("127.0.0.1", dsn.GetValue("Server"));
                        Assert.Equal("cyvaria", dsn.GetValue("Database"));
                    }
                    Assert.True(entry.Delete());
                    Assert.False(entry.IsPresent());
                    // Deleting an entry that is no longer there gives false.
                    Assert.False(entry.Delete());
                }
            }
            finally
            {
                if (!hadDriver)
                    File.Delete(driver);
            }
        }

        [Fact]
        public void OdbcEntryWithoutADriverIsNotAdded()
        {
            using (new RegistryCleanup())
            {
                var entry = new OdbcEntry("CyvaRiaTestDsn", "127.0.0.1", "cyvaria", "cyvaria", "pw", OdbcEntry.ServerType.MySQL);
                // The constructor already reports the missing MySQL driver through Alerts before
                // Add is called, and Add then refuses.
                Assert.Equal("No suitable ODBC driver found", Alerts.LastMessage);
                Assert.False(entry.Add());
            }
        }
    }
}
