/*
 * Creates, checks and removes a per-user ODBC data source name under Software\ODBC\ODBC.INI in the
 * registry. The constructor stores the connection details and picks a driver DLL from the Windows
 * system folder according to the server type. Add writes the details as values of the DSN subkey,
 * IsPresent tests whether that subkey exists, and Delete removes it with all its subkeys. Registry
 * errors are reported through Alerts.Error and turned into a false result.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace CyvaRia
{
	public class OdbcEntry
	{
		public enum ServerType { MySQL, PostgreSQL };

		/// <summary>
		/// The trailing backslash lets the DSN name be appended directly.
		/// </summary>
		private const string odbcRegKey = @"Software\ODBC\ODBC.INI\";
		private readonly string dsn;
		private readonly string host;
		private readonly string database;
		private readonly string user;
		private readonly string passwd;
		private readonly string driverPath;

		public OdbcEntry (string dsn, string host, string database, string user, string passwd, ServerType type)
		{
			this.dsn = dsn;
			this.host = host;
			this.database = database;
			this.user = user;
			this.passwd = passwd;
			
			string sysPath = 
				Environment.GetFolderPath (Environment.SpecialFolder.System);
			switch (type)
			{
			case ServerType.MySQL:
				// For MySQL, myodbc.dll is preferred over myodbc3.dll. If neither exists, an error
				// is reported and driverPath stays null.
				if (File.Exists (sysPath + @"\myodbc.dll")) {
					driverPath = sysPath + @"\myodbc.dll";
				} else if (File.Exists (sysPath + @"\myodbc3.dll")) {
					driverPath = sysPath + @"\myodbc3.dll";
				} else {
					Alerts.Error ("No suitable ODBC driver found");
				}
				break;
			case ServerType.PostgreSQL:
				if (File.Exists (sysPath + @"\psqlodbc.dll")) {
					driverPath = sysPath + @"\psqlodbc.dll";
				} else {
					Alerts.Error ("No suitable ODBC driver found");
				}
				break;
			}
		}


		public bool IsPresent()
		{
			try
			{
				var usrKey = Registry.CurrentUser;
				// The key is opened only to test that it exists; null means it is absent.
				var sKey = usrKey.OpenSubKey (odbcRegKey + dsn);
				if (sKey == null) {
					return false;
				}
				sKey.Close ();
			}
			catch (Exception e) {
				Alerts.Error(e);
				return false;
			}
			return true;
		}


		public bool Add()
		{
			try
			{
				var usrKey = Registry.CurrentUser;
				// CreateSubKey opens the key if it already exists, so Add on an existing DSN
				// overwrites these values.
				using var sKey = usrKey.CreateSubKey (odbcRegKey + dsn);
				// When no driver was found, driverPath is null and SetValue throws, so Add returns
				// false.
				sKey.SetValue("Driver", driverPath);
				sKey.SetValue("Description", "");
				sKey.SetValue("Database", database);
				sKey.SetValue("Server", host);
				sKey.SetValue("User", user);
				sKey.SetValue("Password", passwd);
				sKey.SetValue("Port", "");
				sKey.SetValue("Option", "0");
				sKey.SetValue("Stmt", "");
				sKey.Close ();
			}
			catch (Exception e) {
				Alerts.Error(e);
				return false;
			}
		
			return true;
		}


		public bool Delete()
		{
			try
			{
				var usrKey = Registry.CurrentUser;
                // DeleteSubKeyTree throws when the key is absent, so deleting a missing DSN
                // reports an error and returns false.
                usrKey.DeleteSubKeyTree(odbcRegKey + dsn);
			}
			catch (Exception e) {
				Alerts.Error (e);
				return false;
			}
			return true;
		}
	}
}
