using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using CyvaRia;
using Microsoft.VisualBasic.FileIO;
using PhotoTools;

namespace PhotoSelector
{
	/// <summary>
	/// Логика взаимодействия для EditExif.xaml
	/// </summary>
	public partial class EditExif
	{
		private readonly string path;

		public EditExif(string path)
		{
			InitializeComponent();
			this.path = path;
			try {
				// A read failure only shows an alert; the dialog stays open with whatever fields
				// were already filled.
				var d = MainWindow.Exif.FetchExifFrom(path, null, true);
				imgDscr.Text = d.ContainsKey("Image Description") ? d["Image Description"] : "";
				copyright.Text = d.ContainsKey("Copyright") ? d["Copyright"] : "";
				var gp = new GpsPos();
				// GPS is shown only when all four tags exist and both references and both
				// coordinates parse; otherwise the field stays empty.
				if (
					d.ContainsKey("GPS Latitude Ref") &&
					d.ContainsKey("GPS Longitude Ref") &&
					d.ContainsKey("GPS Latitude") &&
					d.ContainsKey("GPS Longitude") &&
					gp.TrySetLatRef(d["GPS Latitude Ref"]) &&
					gp.TrySetLongRef(d["GPS Longitude Ref"]) &&
					DMS.TryParse(d["GPS Latitude"], out var lat) &&
					DMS.TryParse(d["GPS Longitude"], out var lon)
				) {
					gp.Lat = lat.ToDouble();
					gp.Long = lon.ToDouble();
					gps.Text = gp.ToString();
				}
			}
			catch (Exception ex) {
				Alerts.Error("Error reading image data: " + ex.Message);
			}
		}

		private void cancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		private void ok_Click(object sender, RoutedEventArgs e)
		{
			// The * lets empty text pass; any other character, such as a hyphen or a slash, is
			// refused.
			var regex = new Regex("^[a-z\\s0-9,\\.;:\\(\\)\\[\\]'\"@]*$", RegexOptions.IgnoreCase);
			if (!(regex.IsMatch(imgDscr.Text) && regex.IsMatch(copyright.Text))) {
				Alerts.Error("Must use the following characters: a-z 0-9,.;:()[]'\"@");
				return;
			}
			GpsPos position;
			if (!string.IsNullOrEmpty(gps.Text)) {
				if (!GpsPos.TryParse(gps.Text, out position)) {
					Alerts.Error("Accepted formats for GPS position: \"N 45.12344 W 12.746\" and \"45.12344, -12.746\"");
					return;
				}
			}
			else
				position = null;
			try {
				var exif = new Dictionary<string, string>();
				// Keys written here have no spaces, unlike the names read in the constructor.
				exif["ImageDescription"] = this.imgDscr.Text;
				exif["Copyright"] = this.copyright.Text;
				if (position == null) {
					// An empty GPS field writes empty strings to all four GPS tags.
					exif["GPSLatitude"] = exif["GPSLongitude"] =
						exif["GPSLongitudeRef"] = exif["GPSLatitudeRef"] = "";
				}
				else {
					exif["GPSLatitude"] = position.LatDMS.ToString();
					exif["GPSLongitude"] = position.LongDMS.ToString();
					exif["GPSLongitudeRef"] = position.LongRef;
					exif["GPSLatitudeRef"] = position.LatRef;
				}
				// Writing into a copy leaves the original untouched when SetExifInto returns false
				// or throws; the temporary file is deleted when it returns false.
				string tmpFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
				File.Copy(path, tmpFile);
				if (MainWindow.Exif.SetExifInto(tmpFile, exif, true)) {
					FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
					File.Move(tmpFile, path);
				}
				else {
					File.Delete(tmpFile);
					Alerts.Error("Can not set exif data");
					return;
				}
			}
			catch (Exception ex) {
				Alerts.Error("Error setting image data: " + ex.Message);
				return;
			}
			DialogResult = true;
			Close();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			imgDscr.Focus();
		}

		private void gpshelp_Click(object sender, RoutedEventArgs e)
		{
			Alerts.Info("Accepted formats: \"N 45.12344 W 12.746\" and \"45.12344, -12.746\"");
		}
	}
}
