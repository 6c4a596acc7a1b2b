using System.Windows;
using System.Windows.Input;
using PhotoTools;

namespace PhotoSelector
{
	/// <summary>
	/// Thumbnails of a directory; runs on its own thread and reports back through its events
	/// </summary>
	public partial class QuickView : Window
	{
		public delegate void JumpTo(string path);
		public delegate void DetailView(PhotoThumbnail photo);

		/// <summary>
		/// A thumbnail was double-clicked; carries the image's path
		/// </summary>
		public event JumpTo OnJumpTo;

		/// <summary>
		/// The detail view was asked for the selected thumbnail
		/// </summary>
		public event DetailView OnDetailView;

		public QuickView(string dir)
		{
			InitializeComponent();
			Title = $"{Title} - {dir}";
			photos.ItemsSource = new PhotoCollection(dir);
		}

		private void photos_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (photos.SelectedItem is PhotoThumbnail photo)
				OnJumpTo?.Invoke(photo.Source);
		}

		private void detailView_Click(object sender, RoutedEventArgs e)
		{
			if (photos.SelectedItem is PhotoThumbnail photo)
				OnDetailView?.Invoke(photo);
		}
	}
}
