using System;
using System.Data;
using System.IO;
using System.Text;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace CyvaRia
{
	/// <summary>
	/// Manage registration system
	/// </summary>
	public class License
	{
		/// <summary>
		/// Sentinel installation ID. A stored ID that decodes to it is replaced with today's date
		/// in LoadExp.
		/// </summary>
		private const string defaultIID = "20030617";
		private const char separator = '-';

		/// <summary>
		/// Encrypting key
		/// </summary>
		private readonly string key = "";

		/// <summary>
		/// Application identification
		/// </summary>
		private readonly string aid;

		/// <summary>
		/// Installation ID
		/// </summary>
		private string iid;

		/// <summary>
		/// Installation ID accessor
		/// </summary>
		public DateTime IID
		{
			get
			{
				// The ID is read from the registry on first access only, then cached.
				if (iid == null)
				{
					LoadExp();
				}
				// iid is held as yyyyMMdd and reformatted to yyyy-MM-dd for parsing.
				return DateTime.Parse(FormatIid());
			}
		}

		/// <summary>
		/// Indicates if the IID will be automaticly included if not found
		/// </summary>
		public bool AcceptNullIID;

		/// <summary>
		/// Windows key for user
		/// </summary>
		private readonly RegistryKey regKeyU = Registry.CurrentUser;

		/// <summary>
		/// Windows key for machine
		/// </summary>
		private readonly RegistryKey regKeyS = Registry.LocalMachine;

		/// <summary>
		/// Windows path for the key
		/// </summary>
		private readonly string path;

		/// <summary>
		/// Default constructor, sets the application id.
		/// Application ID must be unique and long enough (it is not checked)
		/// </summary>
		/// <param name="appid"></param>
		public License(string appid)
		{
			if (string.IsNullOrEmpty(appid))
				throw new NoNullAllowedException("Null or empty application ID not allowed");

			aid = appid;
			// The loop bound is inclusive, so a short ID ends at 17 characters. For example,
			// length 5 gains 12 'x' characters.
			if (aid.Length < 16)
			{
				for (int i = aid.Length; i <= 16; ++i)
					aid += "x";
			}
			// Obfuscation.
			path = @"Software\" + (new StringBuilder(@"1234567") { [0] = (char)'\u0062', [1] = (char)'\u007a', [2] = (char)'\u0062', [3] = (char)'\u0073', [4] = (char)'\u0061', [5] = (char)'\u0062', [6] = (char)'\\'}).ToString() + aid;
			
			// The key is 16 characters starting at min(3, length - 16): 0 for 16 characters, 1 for
			// 17, and 3 from 19 upward.
			key = aid.Substring(Math.Min(3, (aid.Length - 16)), 16);
		}

		/// <summary>
		/// Check if key exists
		/// </summary>
		/// <param name="user">T to persistent, F to Machine</param>
		/// <returns></returns>
		private bool IsKey(bool user)
		{
			try
			{
				// true selects CurrentUser, false selects LocalMachine.
				RegistryKey rk = user ? regKeyU.OpenSubKey(path) : regKeyS.OpenSubKey(path);

				if (rk == null)
					return false;

				rk.Close();
				return true;
			}
			catch (Exception e)
			{
				Alerts.Debug(e);
				return false;
			}
		}

		/// <summary>
		/// Check in CurrentUser key
		/// </summary>
		/// <returns></returns>
		public bool IsUPresent()
		{
			return IsKey(true);
		}

		/// <summary>
		/// Check if key exists in LocalMachine
		/// </summary>
		/// <returns></returns>
		public bool IsSPresent()
		{
			return IsKey(false);
		}

		/// <summary>
		/// Any key was found in any key
		/// </summary>
		/// <returns></returns>
		public bool IsPresent()
		{
			return IsSPresent() || IsUPresent();
		}

		/// <summary>
		/// Convert IID from anytype to string
		/// </summary>
		/// <returns></returns>
		private string FormatIid()
		{
			StringBuilder sb = new StringBuilder();
			// Needs at least 8 characters in yyyyMMdd order, or Substring throws.
			sb.AppendFormat("{0}-{1}-{2}", iid.Substring(0, 4), iid.Substring(4, 2), iid.Substring(6, 2));
			return sb.ToString();
		}

		/// <summary>
		/// Check expiration time
		/// </summary>
		/// <param name="validDays"></param>
		/// <returns></returns>
		public bool CheckExp(int validDays)
		{
			LoadExp();
			try
			{
				// A zero or negative period never passes.
				if (validDays <= 0)
					return false;

				TimeSpan ts = DateTime.Now - DateTime.Parse(FormatIid());

				// Days counts whole days only, so 10 days and 23 hours still pass with validDays
				// 10.
				if (ts.Days <= validDays)
					return true;

				return false;
			}
			catch (Exception e)
			{
				Alerts.Debug(e);
				return false;
			}
		}

		/// <summary>
		/// Internal instalation ID loader
		/// </summary>
		private void LoadExp()
		{
			iid = null;
			try
			{
				// The machine key is checked first, then the user key. Only a missing key or value
				// escapes as an exception; other errors are logged and leave iid null.
				RegistryKey rk = regKeyS.OpenSubKey(path);
				if (rk == null)
				{
					rk = regKeyU.OpenSubKey(path);
					if (rk == null)
						throw new NoNullAllowedException("Installation information must exists");
				}

				string iid2 = (string) rk.GetValue("iid");
				rk.Close();
				if (iid2 == null)
				{
					if (AcceptNullIID)
						AddExp();
					else
						throw new NoNullAllowedException("Damaged installation");
				}
				else
				{
					iid = Decode(key, iid2);

					// A stored sentinel value is overwritten with the current date.
					if (iid == defaultIID)
						AddExp();
				}
			}
			catch (NoNullAllowedException)
			{
				throw;
			}
			catch (Exception e)
			{
				Alerts.Debug(e);
			}
		}

		/// <summary>
		/// Add 'today' as instalation date
		/// </summary>
		/// <returns></returns>
		public bool AddExp()
		{
			return AddExp(DateTime.Now);
		}

		/// <summary>
		/// Setup installation date
		/// </summary>
		/// <returns></returns>
		public bool AddExp(DateTime dtIid)
		{
			// iid is set before the write, so a failed write still leaves this date in memory.
			iid = dtIid.ToString("yyyyMMdd");
			try
			{
				RegistryKey rk;

				// if administrator issues this, than will add the iid into LocalMachine
				try
				{
					// Opening LocalMachine for writing throws without rights; the code then falls
					// back to the user key.
					rk = regKeyS.OpenSubKey(path, true);
				}
				catch (System.Security.SecurityException)
				{
					// access denied, we are restricted operator
					rk = null;
				}
				
				if (rk == null)
				{
					rk = regKeyU.OpenSubKey(path, true);
					if (rk == null)
						throw new NoNullAllowedException("Installation information must exists");
				}
					
				rk.SetValue("iid", Encode(key, iid));
				rk.Close();
				return true;
			}
			catch (NoNullAllowedException)
			{
				throw;
			}
			catch (Exception e)
			{
				Alerts.Debug(e);
				return false;
			}
		}

		/// <summary>
		/// Check if code is valid for the current key
		/// </summary>
		/// <param name="code"></param>
		/// <returns></returns>
		public bool CheckCode(string code)
		{
			if (GenCode() == code)
				return true;
			
			return false;
		}

		/// <summary>
		/// Gen code for the current instalation ID
		/// </summary>
		/// <returns></returns>
		public string GenCode()
		{
			if (iid == null)
			{
				LoadExp();
				if (iid == null)
					throw new NoNullAllowedException("Null or empty installation ID not allowed");
			}
			StringBuilder sb = new StringBuilder(16);
			for (int i = 0; i < 8; ++i)
				sb.AppendFormat("{0}{1}", aid[2 * i + 1], iid[7 - i]);
			return sb.ToString();
		}

		/// <summary>
		/// Gen code for an alternate instalation ID
		/// </summary>
		/// <param name="encIID"></param>
		/// <returns></returns>
		public string GenCode(string encIID)
		{
			// This replaces the cached iid of this instance, so later calls use the decoded ID.
			iid = Decode(key, encIID);
			return GenCode();
		}

		/// <summary>
		/// Delete this key from registry
		/// </summary>
		/// <returns></returns>
		public bool Delete()
		{
			try
			{
				try
				{
					// false makes a missing key a no-op instead of an error.
					regKeyS.DeleteSubKeyTree(path, false);
				}
				catch (System.Security.SecurityException)
				{
					// we are not administrator... work on user registry only
				}
				regKeyU.DeleteSubKeyTree(path, false);
				return true;
			}
			catch (Exception e)
			{
				Alerts.Debug(e);
				return false;
			}
		}

		/// <summary>
		/// Create new registry instance for the key
		/// </summary>
		/// <returns></returns>
		public bool Create()
		{
			try
			{
				// The path is split at the last backslash into a parent and a leaf name.
				int index = path.LastIndexOf("\\");
				string pu = path.Substring(0, index);
				string ps = path.Substring(index + 1, path.Length - index - 1);
				RegistryKey r1, r2;

				try
				{
					// When LocalMachine cannot be opened, the parent is created under CurrentUser
					// instead; r2 is the root used.
					r1 = regKeyS.OpenSubKey(pu, true);
					r2 = regKeyS;
				}
				catch (System.Security.SecurityException)
				{
					r1 = regKeyU.OpenSubKey(pu, true);
					r2 = regKeyU;
				}

				RegistryKey r3;
				if (r1 == null)
				{
					r1 = r2.CreateSubKey(pu);
					r3 = r1.CreateSubKey(ps);
				}
				else
				{
					r3 = r1.OpenSubKey(ps, true) ?? r1.CreateSubKey(ps);
				}

				if (r3 != null) r3.Close();
				if (r1 != null) r1.Close();
			}
			catch (Exception e)
			{
				Alerts.Debug(e);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Access RAW key installation ID, in encoded format
		/// </summary>
		/// <returns>token installation ID</returns>
		public string GetKeyChallenge()
		{
			RegistryKey rk = regKeyS.OpenSubKey(path);
			if (rk == null)
			{
				rk = regKeyU.OpenSubKey(path);
				if (rk == null)
					throw new NoNullAllowedException("Installation information must exists");
			}

            string iid2 = (string)rk.GetValue("iid");
			rk.Close();
			if (iid2 == null)
				throw new NoNullAllowedException("Installation information must exists");

			// The stored ciphertext string is returned unchanged.
			return iid2;
		}

		/// <summary>
		/// Reset instalation date, encoded date
		/// </summary>
		/// <returns></returns>
		public string EncodeDefault()
		{
			return Encode(key, defaultIID);
		}

		/// <summary>
		/// Invert the ordering of a string (cipher method)
		/// </summary>
		/// <param name="txt"></param>
		/// <returns></returns>
		public static string InvertString(string txt)
		{
			int size = txt.Length;
			StringBuilder sb = new StringBuilder(size);

			for (int i = size-1; i >= 0; --i)
			{
				sb.Append(txt[i]);
			}

			return sb.ToString();
		}

		//internal init vector, yea, well, is read-only... so..
		private static readonly byte[] iv = {84, 50, 118, 164, 183, 35, 152, 170, 17, 53, 123, 198, 102, 52, 152, 18,};

		/// <summary>
		/// Encodes data with an specific encryption key/pass
		/// </summary>
		/// <param name="pass"></param>
		/// <param name="str"></param>
		/// <returns></returns>
		public static string Encode(string pass, string str)
		{
            // The UTF-8 byte length of pass must be a valid TripleDES key size.
            byte[] key = new UTF8Encoding().GetBytes(pass);
            var mse = new MemoryStream();
            var des = new TripleDESCryptoServiceProvider();
			var cse = new CryptoStream(mse, des.CreateEncryptor(key, iv), CryptoStreamMode.Write);
			var sw = new StreamWriter(cse);

			sw.Write(str);
			sw.Flush();
			cse.FlushFinalBlock();

			byte[] data = new byte[mse.Length];
			mse.Position = 0;
			mse.Read(data, 0, data.Length);

			StringBuilder sb = new StringBuilder();
			foreach (byte b in data)
			{
				// Each ciphertext byte is written in decimal followed by the separator. For
				// example, bytes 7 and 200 become "7-200-" before the trim below.
				sb.AppendFormat("{0}{1}", b, separator);
			}

			// Padding always yields at least one block, so there is always a trailing separator to
			// remove.
			sb.Remove(sb.Length - 1, 1);

			cse.Close();
			mse.Close();
			return sb.ToString();
		}

		/// <summary>
		/// Decodes a data with an specific encryption key/pass
		/// </summary>
		/// <param name="pass"></param>
		/// <param name="str"></param>
		/// <returns></returns>
		public static string Decode(string pass, string str)
		{
            byte[] key = new UTF8Encoding().GetBytes(pass);
			var sp = str.Split(separator);
			var data = new byte[sp.Length];

			for (int i = 0; i < sp.Length; ++i)
			{
				// Text that is not a number from 0 to 255 makes Convert.ToByte throw.
				data[i] = Convert.ToByte(sp[i]);
			}

			var mse = new MemoryStream(data);
			mse.Position = 0;

			var tdes = new TripleDESCryptoServiceProvider();
			var cse = new CryptoStream(mse, tdes.CreateDecryptor(key, iv), CryptoStreamMode.Read);
			var sr = new StreamReader(cse);

			string dec = sr.ReadToEnd();

			cse.Close();
			mse.Close();
			return dec;
		}

        // ends class
    }
}
