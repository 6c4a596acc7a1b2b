/*
 * Loads the current settings into the dialog's controls when it is built and writes them all back
 * in ok_Click, so nothing is saved until OK. The extension checkboxes are made from
 * KnownExtensions.ImageExtensions, and each checkbox's text is the very string stored in
 * SelectedExtensions. On OK the checked set is compared with the stored one, and
 * SelectedExtensionsChanged tells the caller whether its file list needs reloading.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PhotoSelector.Properties;
using PhotoTools;

namespace PhotoSelector
{
	/// <summary>
	/// Program options, read from and saved to the settings
	/// </summary>
	public partial class Options : Window
	{
		/// <summary>
		/// Set on OK when the extension filter differs from the one before, so the caller reloads
		/// its file list.
		/// </summary>
		public bool SelectedExtensionsChanged { get; private set; }

		/// <summary>
		/// Bound to the start directory radio buttons; written to the settings only on OK.
		/// </summary>
		public InitialDirectoryEnum InitialDirectory { get; set; }

		public Options()
		{
			InitializeComponent();
			var s = Settings.Default;
			// A box is checked only on an exact, case-sensitive string match, so a stored ".jpg"
			// would show unchecked.
			foreach (string ext in KnownExtensions.ImageExtensions)
				extensions.Children.Add(new CheckBox { Content = ext, IsChecked = s.SelectedExtensions.Contains(ext), Margin = new Thickness(2, 2, 8, 2) });
			// An unregistered copy keeps exactly .JPG, which MainWindow enforces at startup.
			extensions.IsEnabled = MainWindow.IsRegistered;

			InitialDirectory = s.InitialDirectoryType;
			customDirectory.Text = s.CustomDirectory;
			rememberLastImage.IsChecked = s.RememberLastImage;
			learnWndPos.IsChecked = s.LearnWndPos;
			startReadonly.IsChecked = s.StartReadonly;
			showHistogram.IsChecked = s.ShowHistogram;
			showHistogramJpgOnly.IsChecked = s.ShowHistogramJpgOnly;
			useDecodePixelWidth.IsChecked = s.UseDecodePixelWidth;
			useDefaultJpgEditor.IsChecked = s.UseDefaultJpgEditor;
			jpgEditorPath.Text = s.JpgEditorPath;
			// Pointing DataContext at the window itself lets the radio buttons bind to
			// InitialDirectory.
			DataContext = this;
		}

		private void browseCustom_Click(object sender, RoutedEventArgs e)
		{
			// The dialog opens at the current text; if it is cancelled the text stays as it was.
			using (var dbr = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = customDirectory.Text })
			{
				if (dbr.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					customDirectory.Text = dbr.SelectedPath;
			}
		}

		private void browseEditor_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "Programs|*.exe|All files|*.*", FileName = jpgEditorPath.Text };
			if (dlg.ShowDialog(this) == true)
				jpgEditorPath.Text = dlg.FileName;
		}

		private void ok_Click(object sender, RoutedEventArgs e)
		{
			// The boxes' Content is cast to string, so it must remain the bare extension text. The
			// result follows the order of ImageExtensions.
			var selected = extensions.Children.OfType<CheckBox>().Where(c => c.IsChecked == true).Select(c => (string)c.Content).ToList();

			var s = Settings.Default;
			// The comparison ignores order and duplicates. For example, stored {".JPG"} with .JPG
			// and .PNG checked gives true, while the same items in another order give false. The
			// stored collection is rewritten only when the sets differ.
			SelectedExtensionsChanged = !new HashSet<string>(selected).SetEquals(s.SelectedExtensions.Cast<string>());
			if (SelectedExtensionsChanged)
			{
				s.SelectedExtensions.Clear();
				foreach (string ext in selected)
					s.SelectedExtensions.Add(ext);
			}
			s.InitialDirectoryType = InitialDirectory;
			s.CustomDirectory = customDirectory.Text;
			s.RememberLastImage = rememberLastImage.IsChecked == true;
			s.LearnWndPos = learnWndPos.IsChecked == true;
			s.StartReadonly = startReadonly.IsChecked == true;
			s.ShowHistogram = showHistogram.IsChecked == true;
			s.ShowHistogramJpgOnly = showHistogramJpgOnly.IsChecked == true;
			s.UseDecodePixelWidth = useDecodePixelWidth.IsChecked == true;
			s.UseDefaultJpgEditor = useDefaultJpgEditor.IsChecked == true;
			s.JpgEditorPath = jpgEditorPath.Text;
			s.Save();
			DialogResult = true;
		}
	}
}
