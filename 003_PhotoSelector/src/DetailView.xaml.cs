/*
 * Full-window photo viewer that shows an image in a scroll viewer at one image pixel per device
 * pixel. The user can switch between that size and a fit-to-viewport size, and can pan by
 * dragging. Both constructors load the pixels, apply any rotation as a layout transform, record
 * whether the rotated image stays landscape, and hook the mouse handlers. The landscape and
 * fullSize flags are then shared by the size toggle, while lastDragPoint links the button-down,
 * move and button-up handlers of one drag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DRAW=System.Drawing;

namespace PhotoSelector
{
	/// <summary>
	/// Логика взаимодействия для DetailView.xaml
	/// </summary>
	public partial class DetailView
	{
		private readonly bool landscape;
		private bool fullSize;
		/// <summary>
		/// These start at 96, the WPF unit density, and are replaced by the main window's device
		/// DPI when it can be read.
		/// </summary>
		private static readonly double dpiX=96, dpiY=96;
		private static readonly int bytesPerPixel;
		static DetailView()
		{
			// 32 / 8 = 4, so a 4000 px wide row has a stride of 16000 bytes.
			bytesPerPixel = PixelFormats.Bgra32.BitsPerPixel / 8;
			// The main window must exist when the first DetailView is created; with no
			// presentation source the 96 defaults stay.
			PresentationSource source = PresentationSource.FromVisual(Application.Current.MainWindow);
			if (source?.CompositionTarget != null) {
				var matrix = source.CompositionTarget.TransformToDevice;
				dpiX = matrix.M11 * 96;
				dpiY = matrix.M22 * 96;
			}
		}

		public DetailView(ImageStruct src)
		{
			InitializeComponent();
			photo.Width = src.Bmp.PixelWidth;
			photo.Height = src.Bmp.PixelHeight;
			photo.Stretch = Stretch.None;
			// Recreating the bitmap at the screen DPI makes Stretch.None draw one image pixel per
			// device pixel: for example, 4000 px at 144 DPI is 2666.67 device-independent units,
			// which is drawn as 4000 device pixels.
			int stride = src.Bmp.PixelWidth * bytesPerPixel;
			var pixels = new byte[stride * src.Bmp.PixelHeight];
			src.Bmp.CopyPixels(pixels, stride, 0);
			photo.Source =
			BitmapSource.Create(src.Bmp.PixelWidth, src.Bmp.PixelHeight, dpiX, dpiY, PixelFormats.Bgra32, null, pixels, stride);
			fullSize=true;
			if (src.NeedsRotation)
				photo.LayoutTransform = new RotateTransform(src.Orientation);
			landscape = src.Orientation == 0 || src.Orientation == 180;
			Title = $"{Title} - {src.ImgPath}";
			origCursor = scrollViewer.Cursor;
			scrollViewer.MouseLeftButtonUp += OnMouseLeftButtonUp;
			scrollViewer.PreviewMouseLeftButtonUp += OnMouseLeftButtonUp;
			scrollViewer.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
			scrollViewer.MouseMove += OnMouseMove;
			scrollViewer.MouseUp += ScrollViewerOnMouseUp;
			scrollViewer.PreviewMouseUp += ScrollViewerOnMouseUp;
		}

		public DetailView(string path, int orientation)
		{
			InitializeComponent();
			bool isJpeg = PhotoOps.IsJpg(path);
			var img = PhotoOps.LoadBitmapImage(path);
			photo.Width = img.PixelWidth;
			photo.Height = img.PixelHeight;
			photo.Stretch = Stretch.None;
			// Re-creating the bitmap is skipped when the loaded image already carries the screen
			// DPI.
			if (Math.Abs(img.DpiX - dpiX) < 0.01 && Math.Abs(img.DpiY - dpiY) < 0.01)
				photo.Source = img;
			else {
				int stride = img.PixelWidth * bytesPerPixel;
				var pixels = new byte[stride * img.PixelHeight];
				img.CopyPixels(pixels, stride, 0);
				photo.Source = BitmapSource.Create(img.PixelWidth, img.PixelHeight, dpiX, dpiY, PixelFormats.Bgra32, null, pixels, stride);
			}
			fullSize = true;
			// Quarter turns are applied only to JPEGs, while 180 degrees is applied to any format;
			// the landscape flag below follows the same rule, so a non-JPEG always keeps its own
			// width and height.
			if (orientation != 0 && (isJpeg || orientation == 180))
				photo.LayoutTransform = new RotateTransform(orientation);
			landscape = orientation == 0 || orientation == 180 || !isJpeg;
			Title = $"{Title} - {path}";
			origCursor = scrollViewer.Cursor;
			scrollViewer.MouseLeftButtonUp += OnMouseLeftButtonUp;
			scrollViewer.PreviewMouseLeftButtonUp += OnMouseLeftButtonUp;
			scrollViewer.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
			scrollViewer.MouseMove += OnMouseMove;
			scrollViewer.MouseUp += ScrollViewerOnMouseUp;
			scrollViewer.PreviewMouseUp += ScrollViewerOnMouseUp;
		}

		private void ScrollViewerOnMouseUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
		{
			// Setting Handled in the preview pass stops the bubbling MouseUp handler, so one
			// middle click switches the size once.
			if (mouseButtonEventArgs.ChangedButton == MouseButton.Middle) {
				SwitchFullSize();
				mouseButtonEventArgs.Handled = true;
			}
		}

		private void Window_KeyUp(object sender, KeyEventArgs e)
		{
			switch (e.Key) {
				case Key.Return:
					SwitchFullSize();
					break;
				case Key.Escape:
					Close();
					break;
				case Key.Space:
					scrollViewer.ScrollToHorizontalOffset(scrollViewer.ScrollableWidth / 2);
					scrollViewer.ScrollToVerticalOffset(scrollViewer.ScrollableHeight / 2);
					break;
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			scrollViewer.Focus();
			scrollViewer.ScrollToHorizontalOffset(scrollViewer.ScrollableWidth / 2);
			scrollViewer.ScrollToVerticalOffset(scrollViewer.ScrollableHeight / 2);
		}

		private void SwitchFullSize()
		{
			if (fullSize) {
				// With a 90 or 270 degree layout transform, the element's width becomes its
				// on-screen height, so the viewport sides are swapped: an 800x600 viewport gives a
				// 600x800 element, which rotates to 800x600.
				photo.Width = landscape ? scrollViewer.ViewportWidth : scrollViewer.ViewportHeight;
				photo.Height = landscape ? scrollViewer.ViewportHeight : scrollViewer.ViewportWidth;
				photo.Stretch = Stretch.Uniform;
			}
			else {
				// Restores the bitmap's own size in device-independent units.
				photo.Width = photo.Source.Width;
				photo.Height = photo.Source.Height;
				photo.Stretch = Stretch.None;
			}
			fullSize = !fullSize;
		}

		private Point? lastDragPoint;
		private readonly Cursor origCursor;

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (lastDragPoint.HasValue) {
				Point posNow = e.GetPosition(scrollViewer);
				double dX = posNow.X - lastDragPoint.Value.X;
				double dY = posNow.Y - lastDragPoint.Value.Y;

				lastDragPoint = posNow;

				// Offsets move opposite to the cursor so the image follows it: dragging 10 px
				// right lowers the horizontal offset by 10.
				scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - dX);
				scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - dY);
			}
		}

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Dragging works only at full size; in fit mode a left press does nothing here.
			if (!fullSize) return;
			Point mousePos = e.GetPosition(scrollViewer);
			// Presses outside the viewport area, such as on the scroll bars, do not start a drag.
			if (mousePos.X <= scrollViewer.ViewportWidth && mousePos.Y < scrollViewer.ViewportHeight) {
				scrollViewer.Cursor = Cursors.ScrollAll;
				lastDragPoint = mousePos;
				// Capturing the mouse keeps move and button-up events arriving even when the
				// cursor leaves the viewer.
				Mouse.Capture(scrollViewer);
			}
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Wired to both the preview and bubbling button-up events; every step here can repeat,
			// so a second run changes nothing.
			scrollViewer.Cursor = origCursor;
			scrollViewer.ReleaseMouseCapture();
			lastDragPoint = null;
		}
	}
}
