/*
 * Runs the CyvaRia library's features one after another as a console demonstration, printing each
 * result. It covers settings and a run counter, language strings, encryption of a string and a
 * file, a database round trip, a run history, expression evaluation, mail, license checks,
 * autostart and logging. A failing database step is caught and reported, and the run goes on. The
 * wait dialog and about box are shown only when "--gui" is among the arguments.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CyvaRia;

// Misc and LiteLicense read the Guid of the entry assembly
[assembly: Guid("5b0f6a8e-3d7c-4c1e-9a52-7f2d8e4b6c10")]

namespace CyvaRiaExample
{
    // Usage: CyvaRiaExample.exe [smtp-port] [--gui]
    public static class Program
    {
        /// <summary>
        /// Windows Forms dialogs such as the wait dialog and AboutBox need a single-threaded
        /// apartment on the main thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Console.WriteLine($"{Misc.ProductName} {Misc.AppVersion} {Misc.AppGuid}");

            // Settings: the user file (~/.config/<company>/<project>/) first, then the read-only
            // CyvaRiaExample.ini beside the exe
            var settings = new Config2();
            var runs = new Config("runs.ini") { AutoSave = true };
            // The count is read with 0 as its default, so the first run stores "1".
            runs["count"] = (runs.Get("count", 0) + 1).ToString();
            Console.WriteLine($"Run {runs["count"]}, settings in {settings.User.ConfFilePath}");

            var lang = new LangStringTable("en");
            Console.WriteLine($"{lang["greeting"]} ({lang["no such key"]})");

            // Decrypt and DecryptFile below use this same instance, so they get the same password
            // and vector as the encryption.
            var crypto = new Cryptography("example password", "example vector");
            string secret = crypto.Encrypt("O'Neil");
            Console.WriteLine($"Encrypted {secret}, decrypted {crypto.Decrypt(secret)}, MD5 {Cryptography.CalculateMD5Hash("O'Neil")}");
            // The temporary file is encrypted in place, decrypted back, read and then deleted.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "some file content");
            crypto.EncryptFile(file);
            Console.WriteLine($"File: {crypto.DecryptFile(file)} bytes back, \"{File.ReadAllText(file)}\"");
            File.Delete(file);

            try
            {
                // The connection string comes from the "connection" key of the "db" section of the
                // settings.
                var db = new DbOperationsODBC(settings["db", "connection"]);
                db.Connect();
                db.ExecuteNonQuery("create temporary table example_people (id int, name varchar(50))");
                var people = new QueryGenerator("example_people", "id, name", "id");
                db.ExecuteNonQuery(people.Insert(new Hashtable { { "id", 1 }, { "name", "O'Neil" } }));
                var sql = new SqlBuilder();
                sql.LoadText();
                // The name is passed as a positional parameter rather than written into the SQL,
                // so its quote needs no escaping.
                Console.WriteLine($"Database: {db.ExecuteScalar(sql["count"], "O'Neil")} row(s) named O'Neil, " +
                    $"id 1 is {db.ExecuteScalar("select name from example_people where id = ?", 1)}");
                db.Disconnect();
            }
            catch (Exception e)
            {
                Console.WriteLine("Database: " + e.Message);
            }

            // The maximum size is set before History.Load is called.
            History.DefaultMaxSize = 3;
            History history = History.Load();
            history.Add(DateTime.Now.ToString("s"));
            history.Save();
            Console.WriteLine("Last runs: " + string.Join(", ", history.GetValues()));

            using (var ev = new Evaluator())
            {
                Console.WriteLine("6 * 7 = " + ev.EvaluateNumber("6 * 7"));
            }

            // A numeric first argument wins, so "2525" gives port 2525; otherwise, as with
            // "--gui", the "smtp" "port" setting is used, with Sendmail.DefaultPort as its
            // default.
            int port = args.Length > 0 && int.TryParse(args[0], out int p) ? p : settings.Get("smtp", "port", Sendmail.DefaultPort);
            var mail = new Sendmail("example@localhost", "127.0.0.1", port);
            // Send reports failure through its return value, and LastSendError then holds the
            // reason.
            Console.WriteLine(mail.Send("user@localhost", "CyvaRia example", "Hello")
                ? $"Mail sent through port {port}" : $"Mail not sent through port {port}: {mail.LastSendError}");

            Console.WriteLine($"License present: {new License("CyvaRiaExample.application").IsPresent()}, " +
                $"lite license valid: {LiteLicense.IsValid}");

            // Autostart is switched on, read back and switched off again, so the run leaves it
            // disabled.
            AutoStart.Enabled = true;
            Console.WriteLine($"Autostart: {AutoStart.Enabled}");
            AutoStart.Enabled = false;

            Alerts.LogLevel = Alerts.LogLevels.ALL;
            Alerts.Info("Example finished");
            Console.WriteLine("Log file: " + Alerts.LogFile);

            // "--gui" is found at any position in the arguments.
            if (Array.IndexOf(args, "--gui") >= 0)
            {
                var wait = new Wait(3, false);
                wait.Start();
                for (int i = 0; i < 3; i++)
                {
                    // The wait dialog is advanced three times, 300 ms apart, before it is stopped.
                    wait++;
                    Thread.Sleep(300);
                }
                wait.Stop();
                using (var about = new AboutBox())
                {
                    // A Windows Forms timer ticks on the message loop that ShowDialog runs, so the
                    // about box closes itself after 1.5 seconds and ShowDialog returns without any
                    // user input.
                    var timer = new System.Windows.Forms.Timer { Interval = 1500 };
                    timer.Tick += (s, e) => about.Close();
                    timer.Start();
                    about.ShowDialog();
                }
                Console.WriteLine("Wait dialog and about box shown");
            }
        }
    }
}
