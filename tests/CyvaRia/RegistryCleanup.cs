using System;
using System.Linq;
using Microsoft.Win32;

namespace Tests.CyvaRia
{
    // Removes the keys that a test made under Software in Mono's registry, CurrentUser and
    // LocalMachine (Mono makes Software itself when it is first opened)
    public sealed class RegistryCleanup : IDisposable
    {
        private static readonly RegistryKey[] hives = { Registry.CurrentUser, Registry.LocalMachine };
        private readonly string[][] before = hives.Select(Names).ToArray();

        private static string[] Names(RegistryKey hive)
        {
            using (RegistryKey software = hive.OpenSubKey("Software"))
                return software.GetSubKeyNames();
        }

        public void Dispose()
        {
            for (int i = 0; i < hives.Length; ++i)
                foreach (string name in Names(hives[i]).Except(before[i]))
                    hives[i].DeleteSubKeyTree(@"Software\" + name);
        }
    }
}
