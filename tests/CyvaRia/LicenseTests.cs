/*
 * Checks the registry-backed license store and the key-file license. Each test gets a License
 * under a test-only name; Dispose deletes it and then removes any new registry keys the test made.
 * The lite license reads the identity of the entry program, so one test compiles a small
 * executable that references a copy of the library. It then runs that executable under mono and
 * reads what it prints.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using System.Diagnostics;
using System.IO;
using CyvaRia;
using Microsoft.CSharp;
using Xunit;

namespace Tests.CyvaRia
{
    public class LicenseTests : IDisposable
    {
        private readonly RegistryCleanup cleanup = new RegistryCleanup();
        private readonly License license = new License("CyvaRiaTests.License");

        public void Dispose()
        {
            license.Delete();
            cleanup.Dispose();
        }

        [Fact]
        public void NoInstallationIsRefused()
        {
            // With nothing registered, both the expiry check and adding an expiry date throw
            // NoNullAllowedException.
            Assert.Throws<NoNullAllowedException>(() => license.CheckExp(30));
            Assert.Throws<NoNullAllowedException>(() => license.AddExp());

            // Registered but without an installation date: damaged
            Assert.True(license.Create());
            Assert.True(license.IsPresent());
            Assert.Throws<NoNullAllowedException>(() => license.CheckExp(30));
            Assert.True(license.Delete());
            Assert.False(license.IsPresent());
        }

        [Fact]
        public void ExpiredDateAndMadeUpCodeAreRefused()
        {
            license.Create();
            // An installation date 31 days ago lies past a 30-day allowance, so the check fails;
            // with 0 days allowed it fails as well.
            Assert.True(license.AddExp(DateTime.Today.AddDays(-31)));
            Assert.False(license.CheckExp(30));
            Assert.False(license.CheckExp(0));
            // An invented code is refused.
            Assert.False(license.CheckCode("0123-4567-89AB-CDEF"));
        }

        // LiteLicense keys on the GUID of the entry program, which the test runner has not: a small
        // program that has one reports where its key file is and whether it is valid
        private const string LiteCheck = @"
            [assembly: System.Runtime.InteropServices.Guid(""5d0c3b0e-8f7a-4c1e-9a52-2b6f1c7d9e41"")]
            [assembly: System.Reflection.AssemblyCompany(""CyvaRiaTests"")]
            static class LiteCheck
            {
                static void Main() { System.Console.Write(CyvaRia.LiteLicense.LicenseFile + ""|"" + CyvaRia.LiteLicense.IsValid); }
            }";

        [Fact]
        public void LiteLicenseIsNotValidWithoutASoundKeyFile()
        {
            string dir = Misc.CreateTempDir();
            string lib = Path.Combine(dir, "CyvaRia.dll");
            string exe = Path.Combine(dir, "LiteCheck.exe");
            // The library is copied beside the executable so the program can load it when it runs.
            File.Copy(typeof(LiteLicense).Assembly.Location, lib);
            CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters(new[] { lib }, exe) { GenerateExecutable = true }, LiteCheck);
            Assert.Empty(built.Errors);
            Func<string[]> run = () =>
            {
                var psi = new ProcessStartInfo("mono", exe) { UseShellExecute = false, RedirectStandardOutput = true };
                using (Process p = Process.Start(psi))
                {
                    // The output is read to the end before WaitForExit, so a full pipe cannot hold
                    // up the child process.
                    string output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    // The program prints the key file path and the validity flag separated by '|',
                    // so index 0 is the path and index 1 is "True" or "False".
                    return output.Split('|');
                }
            };

            string[] absent = run();
            string keyFile = absent[0];
            // The path ends in the company attribute of the compiled program, then the program
            // name, then a .key file.
            Assert.EndsWith(Path.Combine("CyvaRiaTests", "LiteCheck", "LiteCheck.key"), keyFile);
            // The key file's folder is made so the test can write candidate files into it.
            Directory.CreateDirectory(Path.GetDirectoryName(keyFile));
            try
            {
                Assert.Equal("False", absent[1]);
                File.WriteAllText(keyFile, "not a key");
                Assert.Equal("False", run()[1]);
                // Even a file shaped as a base64 part, a dash and an MD5 hash of a name is
                // rejected here.
                File.WriteAllText(keyFile, Convert.ToBase64String(new byte[16]) + "-" + LiteLicense.CalcMD5("Someone"));
                Assert.Equal("False", run()[1]);
            }
            finally
            {
                // Two levels up from the key file is the company folder, so this removes every
                // folder the lite license used.
                Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(keyFile)), true);
                Directory.Delete(dir, true);
            }
        }
    }
}
