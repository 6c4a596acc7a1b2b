/*
 * Checks the static Alerts logger: which levels reach the log file, how exception text is written,
 * rotation past a size limit, where LogDir puts the log, and that Ask fails without a user.
 * Because Alerts is static and shared, the constructor points LogFile into a fresh temp directory.
 * Dispose restores the level, the size limit and the USER log directory before deleting that
 * directory. Logged reads the log and then deletes it between steps, so each check sees only the
 * lines written since the last one.
 */
using System;
using System.IO;
using CyvaRia;
using Xunit;

namespace Tests.CyvaRia
{
    public class AlertsTests : IDisposable
    {
        private readonly string dir = Misc.CreateTempDir();
        private readonly string logFile;
        /// <summary>
        /// Captured before any test changes them, so Dispose can put the shared static values back.
        /// </summary>
        private readonly Alerts.LogLevels level = Alerts.LogLevel;
        private readonly int maxFileSize = Alerts.MaxFileSize;

        public AlertsTests()
        {
            logFile = Path.Combine(dir, "logs", "test.log");
            Alerts.LogFile = logFile;
        }

        public void Dispose()
        {
            Alerts.LogLevel = level;
            Alerts.MaxFileSize = maxFileSize;
            Alerts.LogDir = Alerts.LogDirectory.USER;
            Directory.Delete(dir, true);
        }

        private string Logged()
        {
            string text = File.Exists(logFile) ? File.ReadAllText(logFile) : "";
            // DeleteLogFile(false) must report success even when nothing was logged and no file
            // exists, as after the NONE step.
            Assert.True(Alerts.DeleteLogFile(false));
            Assert.False(File.Exists(logFile));
            return text;
        }

        [Fact]
        public void EachLevelLogsItsMessages()
        {
            // At ERROR level, errors and debug messages are written but warnings and info are not.
            // LastMessage still holds the last call, here debug.
            Alerts.LogLevel = Alerts.LogLevels.ERROR;
            Alerts.Error("error {0}", 1);
            Alerts.Warning("warning");
            Alerts.Info("info");
            Alerts.Debug("debug");
            Assert.Equal("debug", Alerts.LastMessage);
            string log = Logged();
            Assert.Contains("ERROR", log);
            // The format arguments are applied, so error {0} with 1 is logged as error 1 after a
            // tab.
            Assert.Contains("\terror 1", log);
            Assert.Contains("debug", log);
            Assert.DoesNotContain("warning", log);
            Assert.DoesNotContain("info", log);

            Alerts.LogLevel = Alerts.LogLevels.WARNING;
            Alerts.Warning("warning");
            Alerts.Info("info");
            log = Logged();
            Assert.Contains("warning", log);
            Assert.DoesNotContain("info", log);

            Alerts.LogLevel = Alerts.LogLevels.ALL;
            Alerts.Info("info");
            Assert.Contains("info", Logged());

            // NONE writes nothing, not even errors or debug messages, so Logged returns the empty
            // string.
            Alerts.LogLevel = Alerts.LogLevels.NONE;
            Alerts.Error("error");
            Alerts.Debug("debug");
            Assert.Equal("", Logged());
        }

        [Fact]
        public void LogsAnExceptionWithBracesAsItIs()
        {
            Alerts.LogLevel = Alerts.LogLevels.ERROR;
            // An exception's message is written as it stands rather than used as a format string,
            // so its braces cause no format error.
            Alerts.Error(new Exception("no value for {name}"));
            Assert.Contains("\tno value for {name}", Logged());
        }

        [Fact]
        public void RotatesTheLogPastMaxFileSize()
        {
            Alerts.LogLevel = Alerts.LogLevels.ERROR;
            // The first entry alone passes a 10-byte limit, so writing the second one renames the
            // old log to test.log followed by 14 digits and starts a fresh test.log.
            Alerts.MaxFileSize = 10;
            Alerts.Error("first");
            Alerts.Error("second");
            string[] files = Directory.GetFiles(Path.GetDirectoryName(logFile), "test.log*");
            Assert.Equal(2, files.Length);
            string rotated = Array.Find(files, f => Path.GetFileName(f) != "test.log");
            Assert.Matches(@"test\.log\d{14}$", rotated);
            Assert.Contains("first", File.ReadAllText(rotated));
            Assert.DoesNotContain("first", File.ReadAllText(logFile));
        }

        [Fact]
        public void LogDirChoosesTheLogFile()
        {
            Alerts.LogDir = Alerts.LogDirectory.USER;
            Assert.Equal(Misc.GetUserPath("log"), Alerts.LogFile);
            Alerts.LogDir = Alerts.LogDirectory.APPLICATION;
            Assert.Equal(Path.ChangeExtension(Misc.ExePath, ".log"), Alerts.LogFile);
            Alerts.LogDir = Alerts.LogDirectory.TMP;
            Assert.StartsWith(Path.GetTempPath(), Alerts.LogFile);
            Assert.EndsWith(Path.DirectorySeparatorChar + Misc.ExeName + ".log", Alerts.LogFile);
            // CUSTOM can't be chosen directly. It only results from setting LogFile to an absolute
            // path, and a relative path throws.
            Assert.Throws<InvalidOperationException>(() => Alerts.LogDir = Alerts.LogDirectory.CUSTOM);
            Assert.Throws<Exception>(() => Alerts.LogFile = "relative.log");
            Alerts.LogFile = logFile;
            Assert.Equal(Alerts.LogDirectory.CUSTOM, Alerts.LogDir);
        }

        [Fact]
        public void AskNeedsAUser()
        {
            // Under the test runner, Ask throws InvalidOperationException instead of waiting for
            // an answer.
            Assert.Throws<InvalidOperationException>(() => Alerts.Ask("Go on?"));
        }
    }
}
