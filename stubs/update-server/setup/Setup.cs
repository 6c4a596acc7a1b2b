// Stand-in for the product's setup program, served by the stand-in download server: records that it
// ran by appending a line to the file named by SETUP_RECORD, else to its own path + ".ran".
using System;
using System.IO;
using System.Reflection;

[assembly: AssemblyVersion("1.0.0.0")]

internal static class Setup
{
    private static void Main(string[] args)
    {
        var self = Assembly.GetExecutingAssembly().Location;
        File.AppendAllText(
            Environment.GetEnvironmentVariable("SETUP_RECORD") ?? self + ".ran",
            string.Format("{0:s} ran {1} {2}{3}", DateTime.Now, self, string.Join(" ", args), Environment.NewLine));
    }
}
