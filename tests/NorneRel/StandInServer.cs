/*
 * Runs the update-server script as a child process for the NorneRel tests and sets up two temp
 * folders for them. The constructor picks a free loopback port, starts the script on it and polls
 * the check page until it answers. It then writes one setup into Served and copies the Demo setup
 * into Targets as Demo.exe and Same.exe. Dispose stops the process and deletes both folders, and
 * the constructor calls it itself when setup fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests.NorneRel
{
    // Starts stubs/update-server/start.sh on a free port with a temp folder serving the stand-in setup
    // DemoFullInstall1.1.0.0.exe and a 1 MB SameFullInstall1.0.0.0.exe; Targets holds Demo.exe and Same.exe (version 1.0.0.0).
    public sealed class StandInServer : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance keeps the folders of separate runs apart; format "N" gives
        /// 32 hex digits without dashes.
        /// </summary>
        public readonly string Served = Path.Combine(Path.GetTempPath(), "nornerel-served-" + Guid.NewGuid().ToString("N"));
        public readonly string Targets = Path.Combine(Path.GetTempPath(), "nornerel-targets-" + Guid.NewGuid().ToString("N"));
        public readonly string Url;
        private readonly Process server;

        public StandInServer()
        {
            // Binding to port 0 makes the OS choose an unused port; the listener is stopped at
            // once so the script can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            Directory.CreateDirectory(Served);
            Directory.CreateDirectory(Targets);

            // The repository root is taken as four folders above the test assembly's folder, and
            // stubs/update-server/start.sh is looked up from there.
            var root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(StandInServer).Assembly.Location), "../../../.."));
            // exec makes the script's bash replace the outer shell, so the Process handle, and
            // Kill in Dispose, reach the shell running the script; all its output goes to
            // /dev/null.
            server = Process.Start(new ProcessStartInfo("bash", string.Format(
                "-c 'exec bash \"{0}/stubs/update-server/start.sh\" {1} \"{2}\" Demo 1.1.0.0 > /dev/null 2>&1'", root, port, Served))
                { UseShellExecute = false });
            try
            {
                // Polls up to 100 times, 200 ms apart, about 20 seconds; if the server never
                // answers, the loop just ends without an error and the steps below still run.
                for (var i = 0; i < 100 && !Answers(); i++)
                {
                    Thread.Sleep(200);
                }

                // 1 << 20 is 1,048,576 bytes, and seed 1 makes the content the same on every run.
                var data = new byte[1 << 20];
                new Random(1).NextBytes(data);
                File.WriteAllBytes(Path.Combine(Served, "SameFullInstall1.0.0.0.exe"), data);
                // Both targets are copies of the Demo setup that must already be in Served; if it
                // is absent, File.Copy throws into the catch.
                File.Copy(Path.Combine(Served, "DemoFullInstall1.1.0.0.exe"), Path.Combine(Targets, "Demo.exe"));
                File.Copy(Path.Combine(Served, "DemoFullInstall1.1.0.0.exe"), Path.Combine(Targets, "Same.exe"));
            }
            catch
            {
                // A constructor that throws yields no object, so no caller could dispose it; the
                // process and the folders are cleaned up here and the exception is rethrown.
                Dispose();
                throw;
            }
        }

        private bool Answers()
        {
            try
            {
                // The server counts as ready only when the Demo check page returns a non-blank
                // body; a WebException, as on a refused connection or an HTTP error status, means
                // not ready, while other exceptions propagate.
                return new WebClient().DownloadString(Url + "cgi-bin/index.cgi?name=Demo").Trim().Length > 0;
            }
            catch (WebException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (!server.HasExited)
            {
                server.Kill();
                // The process is waited for before the folders are deleted, so they are not
                // removed while it may still use them.
                server.WaitForExit();
            }

            Directory.Delete(Served, true);
            Directory.Delete(Targets, true);
        }
    }
}
