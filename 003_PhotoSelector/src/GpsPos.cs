/*
 * Holds a GPS position as unsigned latitude and longitude plus N/S and E/W reference letters.
 * TryParse reads free text and TryExtractFromExifDict reads printed ExifTool values. TryDecodeExif
 * and ToExif convert one coordinate to and from a 24-byte EXIF value made of three 8-byte
 * numerator/denominator pairs. ToString turns the references back into signs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace PhotoSelector
{
	internal class GpsPos
	{
		/// <summary>
		/// Captures, for each coordinate, an optional letter prefix and a signed number with a dot
		/// or comma decimal. The two coordinates are separated by whitespace, a comma or a
		/// semicolon, as in "N 48.5; E 11.2" or "-33.9 18.4".
		/// </summary>
		private static readonly Regex pattern = new Regex(@"^\s*([a-z]*)\s*([\-\+]?\d+[,\.]?\d*)\s*[\s,;]\s*([a-z]*)\s*([\-\+]?\d+[,\.]?\d*)\s*$", RegexOptions.IgnoreCase);

		public double Lat { get; set; }
		public string LatRef { get; set; }
		public double Long { get; set; }
		public string LongRef { get; set; }

		public DMS LatDMS => DMS.FromDouble(Lat);
		public DMS LongDMS => DMS.FromDouble(Long);

		public static bool TryParse(string str, out GpsPos gp)
		{
			// gp is assigned before any check, so after a false return it may hold a partly filled
			// position.
			gp = new GpsPos();
			var m = pattern.Match(str);
			if (!m.Success) return false;
			var decsep = CyvaRia.Misc.DecimalSeparator;
			// latitude
			var slat = m.Groups[2].Value.Replace(decsep == "." ? "," : ".", decsep).Replace("+", "");
			// Before parsing, the separator that is not decsep is swapped for decsep and any plus
			// sign is removed.
			if (!double.TryParse(slat, out var lat))
				return false;
			// Without a letter, the sign chooses the reference, so -33.9 becomes Lat 33.9 with S.
			// With a letter, the sign is ignored and only a letter starting with N or S is
			// accepted.
			if (string.IsNullOrEmpty(m.Groups[1].Value))
			{
				if (lat >= 0)
				{
					gp.Lat = lat;
					gp.LatRef = "N";
				}
				else
				{
					gp.Lat = -lat;
					gp.LatRef = "S";
				}
			}
			else
			{
				var lr = m.Groups[1].Value.ToUpper();
				if (lr.StartsWith("N")) gp.LatRef = "N";
				else if (lr.StartsWith("S")) gp.LatRef = "S";
				else return false;
				gp.Lat = Math.Abs(lat);
			}

			// longitude
			var slong = m.Groups[4].Value.Replace(decsep == "." ? "," : ".", decsep).Replace("+", "");
			// Longitude follows the same rules, using E and W.
			if (!double.TryParse(slong, out var lon))
				return false;
			if (string.IsNullOrEmpty(m.Groups[3].Value))
			{
				if (lon >= 0)
				{
					gp.Long = lon;
					gp.LongRef = "E";
				}
				else
				{
					gp.Long = -lon;
					gp.LongRef = "W";
				}
			}
			else
			{
				var lr = m.Groups[3].Value.ToUpper();
				if (lr.StartsWith("E")) gp.LongRef = "E";
				else if (lr.StartsWith("W")) gp.LongRef = "W";
				else return false;
				gp.Long = Math.Abs(lon);
			}

			return true;

		}



		public bool TrySetLongRef(string lr)
		{
			if (string.IsNullOrEmpty(lr))
				return false;
			// Only the first character counts, compared case-insensitively, so "west" sets W.
			switch (lr.Substring(0, 1).ToUpper())
			{
				case "E":
					LongRef = "E";
					break;
				case "W":
					LongRef = "W";
					break;
				default:
					return false;
			}
			return true;
		}

		public bool TrySetLatRef(string lr)
		{
			if (string.IsNullOrEmpty(lr))
				return false;
			switch (lr.Substring(0, 1).ToUpper())
			{
				case "N":
					LatRef = "N";
					break;
				case "S":
					LatRef = "S";
					break;
				default:
					return false;
			}
			return true;
		}

		/// <summary>
		/// Reads the position from ExifTool's printed tags (GPS Latitude, GPS Latitude Ref, GPS
		/// Longitude, GPS Longitude Ref), as EditExif reads them; false when one is missing or bad.
		/// </summary>
		public bool TryExtractFromExifDict(Dictionary<string, string> d)
		{
			// Any missing key, bad reference or unreadable DMS text returns false; the references
			// may already be set when a later check fails.
			if (!d.ContainsKey("GPS Latitude") || !d.ContainsKey("GPS Latitude Ref") ||
				!d.ContainsKey("GPS Longitude") || !d.ContainsKey("GPS Longitude Ref") ||
				!TrySetLatRef(d["GPS Latitude Ref"]) || !TrySetLongRef(d["GPS Longitude Ref"]) ||
				!DMS.TryParse(d["GPS Latitude"], out var lat) || !DMS.TryParse(d["GPS Longitude"], out var lon))
				return false;
			Lat = lat.ToDouble();
			Long = lon.ToDouble();
			return true;
		}

		public static bool TryDecodeExif(byte[] exif, out DMS dms)
		{
			dms = new DMS();
			// Degrees come from byte 0 and minutes from byte 8. Seconds are a little-endian
			// numerator in bytes 16 to 19 over a denominator in bytes 20 to 23.
			if (exif.Length != 24)
				return false;
			var sec = new Rational(Convert.ToUInt32((exif[19] << 24) | (exif[18] << 16) | (exif[17] << 8) | (exif[16])),
				Convert.ToUInt32((exif[23] << 24) | (exif[22] << 16) | (exif[21] << 8) | (exif[20])));
			dms.D = exif[0];
			dms.M = exif[8];
			dms.S = sec.ToDouble(2);
			return true;
		}

		public static byte[] ToExif(double dbl)
		{
			// Degrees and minutes go into single bytes at 0 and 8. The seconds numerator and
			// denominator are written with BitConverter, whose byte order follows the machine.
			var exif = new byte[24];
			for (var i = 0; i < exif.Length; i++)
				exif[i] = 0;
			var dms = DMS.FromDouble(dbl);
			exif[0] = (byte)dms.D;
			exif[8] = (byte)dms.M;
			var sec = new Rational(dms.S, 6);
			Array.Copy(BitConverter.GetBytes(sec.N), 0, exif, 16, 4);
			Array.Copy(BitConverter.GetBytes(sec.D), 0, exif, 20, 4);
			return exif;
		}

		public override string ToString()
		{
			// A reference other than N or E becomes a leading minus, so Lat 33.9 S with Long 18.4
			// E prints as "-33.9,18.4".
			return string.Format("{0}{1},{2}{3}",
				LatRef == "N" ? "" : "-",
				Lat,
				LongRef == "E" ? "" : "-",
				Long);

		}
	}
}
