/*
 * Tests NorneRel's update check, its Main exit codes and MainForm's download through reflection,
 * since most members they reach are non-public. One StandInServer is shared by all tests of the
 * class. Each test's constructor points the app's global settings at that server and restores
 * ApplicationPath, so a setting one test changes does not carry into the next. Forms the code
 * opens are closed by Answering, and the number closed becomes part of the asserted result.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using MainForm = global::NorneRel.MainForm;

namespace Tests.NorneRel
{
    public class UpdaterTests : IClassFixture<StandInServer>
    {
        /// <summary>
        /// Matches public and non-public, static and instance members, so the helpers can reach any
        /// member by name.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        private static readonly Assembly Updater = typeof(MainForm).Assembly;
        private static readonly Type Program = Updater.GetType("NorneRel.Program");
        private readonly StandInServer server;
        /// <summary>
        /// Settings.Default is a single shared object, so writes here change what the updater code
        /// reads at run time.
        /// </summary>
        private readonly SettingsBase settings = (SettingsBase)Updater.GetType("NorneRel.Properties.Settings").GetProperty("Default").GetValue(null);

        public UpdaterTests(StandInServer server)
        {
            this.server = server;
            // CheckUrl ends in "name=" to match the query the server answers, as in
            // cgi-bin/index.cgi?name=Demo.
            settings["CheckUrl"] = server.Url + "cgi-bin/index.cgi?name=";
            settings["DownloadUrl"] = server.Url;
            // ApplicationPath goes back to its declared default, since MainReturnsItsExitCodes
            // blanks it.
            settings["ApplicationPath"] = settings.Properties["ApplicationPath"].DefaultValue;
        }

        private static object Get(object o, string name)
        {
            // Passing a Type selects a static member; any other object selects an instance member
            // of its own type.
            var type = o as Type ?? o.GetType();
            // Single throws unless exactly one member has that name, so an overloaded or absent
            // name fails the test here.
            var member = type.GetMember(name, Any).Single();
            return member is FieldInfo f ? f.GetValue(o is Type ? null : o) : ((PropertyInfo)member).GetValue(o is Type ? null : o);
        }

        /// <summary>
        /// GetMethod throws AmbiguousMatchException when the name is overloaded; a Type passed as o
        /// invokes the static method with a null target.
        /// </summary>
        private static object Call(object o, string name, params object[] args) =>
            (o as Type ?? o.GetType()).GetMethod(name, Any).Invoke(o is Type ? null : o, args);

        /// <summary>
        /// The AppVersions constructor gets the full path of a file in the server's Targets folder,
        /// and the binding flags let it be non-public.
        /// </summary>
        private object Versions(string target) =>
            Activator.CreateInstance(Updater.GetType("NorneRel.AppVersions"), Any, null, new object[] { Path.Combine(server.Targets, target) }, null);

        // Runs call while a timer closes every window it shows (message boxes, the wizard); returns the result and the windows' count.
        private static (T, int) Answering<T>(Func<T> call)
        {
            var windows = 0;
            // A Windows Forms timer only ticks through this thread's message loop, so it fires
            // while call runs a modal loop, such as a form shown with ShowDialog.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList takes a snapshot first, because closing a form removes it from
                    // OpenForms and would change the collection during the loop.
                    foreach (var window in Application.OpenForms.Cast<Form>().ToList())
                    {
                        // Each form found open at a tick is counted once and closed.
                        windows++;
                        window.Close();
                    }
                };
                timer.Start();
                return (call(), windows);
            }
        }

        [Fact]
        public void ChecksTheTargetsVersionAgainstTheServer()
        {
            var newer = Versions("Demo.exe");
            Assert.True((bool)Get(newer, "IsSuccess"));
            Assert.True((bool)Get(newer, "IsNewer"));
            Assert.Equal("Demo", Get(newer, "AppName"));
            Assert.Equal(new Version(1, 0, 0, 0), Get(newer, "LocalVersion"));
            Assert.Equal(new Version(1, 1, 0, 0), Get(newer, "OnlineVersion"));
            // Only the date part is compared, so the time of day of the served file's last write
            // does not matter.
            Assert.Equal(File.GetLastWriteTime(Path.Combine(server.Served, "DemoFullInstall1.1.0.0.exe")).Date, Get(newer, "OnlineDate"));

            var same = Versions("Same.exe");
            Assert.True((bool)Get(same, "IsSuccess"));
            Assert.False((bool)Get(same, "IsNewer"));

            // The request to port 1 on the loopback is expected to fail, which makes IsSuccess
            // false; the constructor restores CheckUrl for the next test.
            settings["CheckUrl"] = "http://127.0.0.1:1/cgi-bin/index.cgi?name=";
            Assert.False((bool)Get(Versions("Demo.exe"), "IsSuccess"));
        }

        [Fact]
        public void MainReturnsItsExitCodes()
        {
            // Each call yields (exit code, forms closed); args is wrapped in an object array so
            // Invoke passes the string array as Main's single parameter instead of spreading it.
            Func<string[], (int, int)> main = args => Answering(() => (int)Call(Program, "Main", new object[] { args }));
            var same = Path.Combine(server.Targets, "Same.exe");
            var demo = Path.Combine(server.Targets, "Demo.exe");

            // Same.exe matches the online version: with /s no form opens, with no flag one form
            // opens, and with /f two open.
            Assert.Equal((0, 0), main(new[] { "/s", same }));
            Assert.Equal((0, 1), main(new[] { same }));
            Assert.Equal((0, 2), main(new[] { "/f", same }));

            // With no arguments, and below with a target that does not exist, Main returns 2 after
            // one form. TargetApp is static state on Program left by the last call, so each assert
            // reads the path that call resolved: a bare name gets the startup folder and ".exe".
            Assert.Equal((2, 1), main(new string[0]));
            Assert.Equal(Path.Combine(Application.StartupPath, settings["ApplicationPath"] + ".exe"), Get(Program, "TargetApp"));
            Assert.Equal((2, 1), main(new[] { "/s", "Missing" }));
            Assert.Equal(Path.Combine(Application.StartupPath, "Missing.exe"), Get(Program, "TargetApp"));

            // An empty ApplicationPath with no arguments gives exit code 1 instead.
            settings["ApplicationPath"] = "";
            Assert.Equal((1, 1), main(new string[0]));

            settings["CheckUrl"] = "http://127.0.0.1:1/cgi-bin/index.cgi?name=";
            // When the server can't be reached, /s still opens no form and Main returns 3.
            Assert.Equal((3, 0), main(new[] { "/s", demo }));
        }

        [Fact]
        public void DownloadsTheSetupAndStartsIt()
        {
            // MainForm takes its versions from the static AppVersions on Program, so that property
            // is set before the form is built.
            Program.GetProperty("AppVersions", Any).SetValue(null, Versions("Demo.exe"));
            using (var form = new MainForm())
            {
                var setup = (string)Get(form, "setupSavePath");
                // The setup is saved in the temp folder under the served file's name.
                Assert.Equal(Path.Combine(Path.GetTempPath(), "DemoFullInstall1.1.0.0.exe"), setup);
                // A marker left by an earlier run would end the wait below at once, so it is
                // removed first.
                File.Delete(setup + ".ran");
                try
                {
                    var work = new DoWorkEventArgs(null);
                    // Calling the DoWork handler directly, with the form's own worker as sender,
                    // downloads synchronously on this thread instead of through RunWorkerAsync.
                    Call(form, "downloadBackgroundWorker_DoWork", Get(form, "downloadBackgroundWorker"), work);
                    Assert.False(work.Cancel);
                    Assert.Equal(File.ReadAllBytes(Path.Combine(server.Served, "DemoFullInstall1.1.0.0.exe")), File.ReadAllBytes(setup));
                    // The progress bar must reach 100 once the whole file has arrived.
                    Assert.Equal(100, ((ProgressBar)Get(form, "progressBar")).Value);

                    var done = new RunWorkerCompletedEventArgs(null, null, false);
                    // A completion with no error and no cancel shows one form, which Answering
                    // closes, and starts the setup.
                    Assert.Equal(1, Answering(() => Call(form, "downloadBackgroundWorker_RunWorkerCompleted", null, done)).Item2);
                    // Polls up to 100 times, 100 ms apart, about 10 seconds, for the marker the
                    // launched setup writes with "ran " and its own path.
                    for (var i = 0; i < 100 && !File.Exists(setup + ".ran"); i++)
                    {
                        Thread.Sleep(100);
                    }

                    Assert.Contains("ran " + setup, File.ReadAllText(setup + ".ran"));
                }
                finally
                {
                    File.Delete(setup);
                    File.Delete(setup + ".ran");
                }
            }
        }

        [Fact]
        public void CancelStopsTheDownloadAndDeletesTheSetup()
        {
            // Same.exe makes the download the 1 MB SameFullInstall1.0.0.0.exe that StandInServer
            // writes.
            Program.GetProperty("AppVersions", Any).SetValue(null, Versions("Same.exe"));
            using (var form = new MainForm())
            {
                var setup = (string)Get(form, "setupSavePath");
                var worker = (BackgroundWorker)Get(form, "downloadBackgroundWorker");
                // The first progress report above 0% presses the cancel button while DoWork is
                // still downloading.
                worker.ProgressChanged += (s, e) =>
                {
                    if (e.ProgressPercentage > 0)
                    {
                        Call(form, "cancel3_Click", null, EventArgs.Empty);
                    }
                };
                try
                {
                    var work = new DoWorkEventArgs(null);
                    Call(form, "downloadBackgroundWorker_DoWork", worker, work);
                    Assert.True(work.Cancel);
                    // A length from 1 to 1,048,575 bytes shows that some data arrived but the
                    // download stopped before the end.
                    Assert.InRange(new FileInfo(setup).Length, 1, (1 << 20) - 1);

                    var cancelled = new RunWorkerCompletedEventArgs(null, null, true);
                    // The cancelled completion shows one form and deletes the partial setup.
                    Assert.Equal(1, Answering(() => Call(form, "downloadBackgroundWorker_RunWorkerCompleted", null, cancelled)).Item2);
                    Assert.False(File.Exists(setup));
                }
                finally
                {
                    File.Delete(setup);
                }
            }
        }
    }
}
