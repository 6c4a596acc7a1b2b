// A stand-in for the SQL Server Compact engine, which can't be had here. It keeps no tables: a
// database is a header whose format marker, at byte 16, names the engine version that wrote it.
using System.IO;

namespace System.Data.SqlServerCe
{
    public enum RepairOption { DeleteCorruptedRows, RecoverCorruptedRows, RecoverAllPossibleRows, RecoverAllOrFail }

    public class SqlCeEngine : IDisposable
    {
        // The marker of the 4.0 format, the version this stand-in is built as
        private const int Marker = 0x3D0900;
        private readonly string path;

        public SqlCeEngine(string connectionString)
        {
            path = SqlCeConnection.DataSource(connectionString);
        }

        public void CreateDatabase()
        {
            if (File.Exists(path))
                throw new IOException("The database file already exists: " + path);
            File.WriteAllBytes(path, Stamp(new byte[24]));
        }

        public bool Verify()
        {
            byte[] data = File.ReadAllBytes(path);
            return data.Length >= 20 && BitConverter.ToInt32(data, 16) == Marker;
        }

        // Compacting needs a file of this version; upgrading and repairing rewrite its header
        public void Compact(string destConnStr)
        {
            if (!Verify())
                throw new InvalidOperationException("The database file is not of version 4.0: " + path);
            Write(destConnStr, File.ReadAllBytes(path));
        }

        public void Upgrade() { Upgrade(null); }

        public void Upgrade(string destConnStr)
        {
            Write(destConnStr, Stamp(File.ReadAllBytes(path)));
        }

        public void Repair(string destConnStr, RepairOption option)
        {
            Write(destConnStr, Stamp(File.ReadAllBytes(path)));
        }

        public void Dispose() { }

        private static byte[] Stamp(byte[] data)
        {
            if (data.Length < 20)
                Array.Resize(ref data, 24);
            BitConverter.GetBytes(Marker).CopyTo(data, 16);
            return data;
        }

        // A null destination writes in place; a named one must not exist yet
        private void Write(string destConnStr, byte[] data)
        {
            string dest = destConnStr == null ? path : SqlCeConnection.DataSource(destConnStr);
            if (destConnStr != null && File.Exists(dest))
                throw new IOException("The destination file already exists: " + dest);
            File.WriteAllBytes(dest, data);
        }
    }
}
