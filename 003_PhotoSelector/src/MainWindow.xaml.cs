/*
 * Runs a WPF photo browser window. It shows one image from a folder or from a list file with its
 * metadata, histogram and rating, and can copy, move, delete, rotate or rename it. The folder tree
 * `directories` drives LoadFileList, which fills `images`; a selection sets selectedFile and calls
 * LoadImage, which reuses the prefetched next picture from imgCache when its path matches and then
 * prefetches the one after. ImagePath, derived from selectedFile and the tree, is the path that
 * nearly every file action works on, and assigning it moves the tree and list to that file. The
 * constructor starts ExifTool on a background task, window_Loaded waits for it before the first
 * list is loaded, and Window_Closing writes window placement, last position, the tag option and
 * the target history back to the settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Windows.Threading;
using CyvaRia;
using FilesystemTree;
using Microsoft.VisualBasic.FileIO;
using Microsoft.Win32;
using WpfTools;
using FileList = PhotoTools.FileList;
using GpsPos = PhotoSelector.GpsPos;
using KnownExtensions = PhotoTools.KnownExtensions;
using Path = System.IO.Path;
using PhotoThumbnail = PhotoTools.PhotoThumbnail;

namespace PhotoSelector
{
    public partial class MainWindow
    {
        /// <summary>
        /// How much metadata LoadImage reads. Values are cast to and from the int setting
        /// ExifSelection in window_Loaded and Window_Closing, so reordering the members changes
        /// what saved settings mean.
        /// </summary>
        public enum TagReadingOptions
        {
            None,
            Basic,
            AllSelection,
            All
        }

        /// <summary>
        /// Text of the selected list item: a bare file name in a real folder, or the entry as
        /// listed by the list file in a virtual folder, which ImagePath then returns unchanged.
        /// </summary>
        private string selectedFile;
        /// <summary>
        /// Holds one decoded image, normally the entry after the current one, which LoadImage uses
        /// only when the stored path equals the requested path and the load succeeded.
        /// </summary>
        private readonly ImageCache imgCache = new ImageCache();
        /// <summary>
        /// Structure of the picture currently shown; detail view, cropping, the map lookup and the
        /// reference panes all read it. It stays null until the first image is loaded.
        /// </summary>
        private ImageStruct imgStruct;
        /// <summary>
        /// Cleared by CheckTargetDir after its first successful validation; from then on that
        /// method returns true without checking.
        /// </summary>
        private bool targetDirNeedsCheck = true;
        /// <summary>
        /// Detail views opened by OpenDetailView; each removes itself on Closing, and
        /// Window_Closing closes whatever is left.
        /// </summary>
        private readonly List<Window> subWindowList = new List<Window>();

        private readonly DbOps dbOps = new DbOps();

        /// <summary>
        /// Title from the XAML, used as the base of the per-image title and restored by
        /// NoImageLoaded.
        /// </summary>
        private readonly string origTitle;

        /// <summary>
        /// Width that images are decoded to. GetScreenWidth replaces it from the current screen;
        /// 1900 stays in use until that succeeds.
        /// </summary>
        private int maxImageWidth = 1900;

        /// <summary>
        /// Replaced from the ExifSelection setting in window_Loaded and changed by the tag option
        /// combo box.
        /// </summary>
        private TagReadingOptions tagOpt = TagReadingOptions.AllSelection;

        /// <summary>
        /// Full path of the selected image, or null when nothing is selected.
        /// </summary>
        private string ImagePath
        {
            get
            {
                if (string.IsNullOrEmpty(selectedFile))
                {
                    return null;
                }
                return virtualFolder ? selectedFile : Path.Combine(directories.SelectedPath, selectedFile);
            }
            set
            {
                // Assigning a path navigates to it. For example, setting "D:\Pics\b.jpg" while the
                // tree shows "d:\pics" counts as the same folder (case is ignored), so the list is
                // only reloaded and b.jpg is selected if it is listed.
                string directory = Path.GetDirectoryName(value);
                bool dirChanged = !string.Equals(directory, directories.SelectedPath, StringComparison.OrdinalIgnoreCase);
                if (dirChanged)
                {
                    directories.SelectedPath = directory;
                }
                // setSelectedItem is false so the reload does not pick an item itself; the code
                // below selects the requested file instead. On a folder change readonlyDrive is
                // also recomputed.
                LoadFileList(dirChanged, false);
                var file = Path.GetFileName(value);
                // A path ending in a separator gives an empty file name, which matches no item, so
                // only the folder changes; a filtered-out or missing file does the same.
                if (file == null || !images.Items.Cast<string>().Any(img => img == file))
                {
                    return;
                }
                images.SelectedItem = file;
                images.ScrollIntoView(images.SelectedItem);
            }
        }

        /// <summary>
        /// True for CD drives and for every virtual folder. It disables rotate, delete, move and
        /// rename, and makes copy clear the read-only attribute on its copies.
        /// </summary>
        private bool readonlyDrive;
        /// <summary>
        /// Set by LoadFileList when the tree selection is a list file rather than a directory.
        /// </summary>
        private bool virtualFolder;
        /// <summary>
        /// Decrypted in the constructor; an empty string when no password is stored.
        /// </summary>
        public static string SmtpPass;

        /// <summary>
        /// Read from the license in the constructor. Without it the extension filter is forced to
        /// ".JPG" and next_Click shows occasional reminders.
        /// </summary>
        public static bool IsRegistered { get; set; }
        /// <summary>
        /// Shared ExifTool wrapper, or null when it could not be constructed or did not start
        /// within the wait in window_Loaded.
        /// </summary>
        public static ExifToolWrapper Exif { get; private set; }

        /// <summary>
        /// Stays null when the wrapper constructor threw; window_Loaded then skips the wait.
        /// </summary>
        private readonly Task exifStarterTask;

        /// <summary>
        /// True while LoadImage sets the rating control, so ratingControl_OnRatingChanged ignores
        /// that change instead of writing the shown rating back into the file.
        /// </summary>
        private bool imageIsLoading;

        public enum VisibleGroup
        {
            Blank,
            Select,
            Copy,
            Context,
            Filter,
            Chain
        }

        #region Startup, shutdown

        public MainWindow()
        {
            InitializeComponent();
            origTitle = Title;

            #region start exifTool

            // Start runs on the thread pool so the window can be built meanwhile; window_Loaded
            // waits on this task before the first list is loaded.
            try
            {
                Exif = new ExifToolWrapper();
                exifStarterTask = Task.Factory.StartNew(() => Exif.Start());
            }
            catch (Exception e)
            {
                Alerts.Debug(e);
                Exif = null;
            }

            #endregion

            // An unregistered copy allows exactly one extension, ".JPG". The settings are
            // rewritten and saved only when they hold anything else.
            IsRegistered = LiteLicense.IsValid;
            if (!IsRegistered && (Properties.Settings.Default.SelectedExtensions.Count != 1 || !Properties.Settings.Default.SelectedExtensions.Contains(".JPG")))
            {
                Properties.Settings.Default.SelectedExtensions.Clear();
                Properties.Settings.Default.SelectedExtensions.Add(".JPG");
                Properties.Settings.Default.Save();
            }

            PhotoThumbnail.ThumbnailWidth = Properties.Settings.Default.ThumbnailWidth;
            // The stored password is decrypted with the product and exe names as arguments; when
            // none is stored, decryption is skipped and the result is an empty string.
            SmtpPass = string.IsNullOrEmpty(Properties.Settings.Default.SmtpPassword) ? "" : Cryptography.Decrypt(Properties.Settings.Default.SmtpPassword, Misc.ProductName, Misc.ExeName);

            // The tree is limited to 45% of the window height; Window_SizeChanged keeps that ratio
            // when the window is resized.
            directories.MaxHeight = 0.45 * Height;
            directories.SetExtensionToWatch(Properties.Settings.Default.SelectedExtensions);
            // Starts with the hint shown and every image action disabled, until the first
            // selection calls ImageLoaded.
            NoImageLoaded();

            if (Properties.Settings.Default.TargetDirectoryList != null)
            {
                foreach (string target in Properties.Settings.Default.TargetDirectoryList)
                {
                    TargetDir.Items.Add(target);
                }
            }

            if (!string.IsNullOrEmpty(Properties.Settings.Default.TargetDirectory))
            {
                TargetDir.Text = Properties.Settings.Default.TargetDirectory;
            }
            // The handler checks imageIsLoading, which LoadImage sets while it assigns
            // RatingValue.
            ratingControl.OnRatingChanged += ratingControl_OnRatingChanged;
        }

        /// <summary>
        /// Restores window state and options, resolves the start folder, waits for ExifTool, then
        /// wires the tree events and loads the first list and selection, in that order.
        /// </summary>
        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.LearnWndPos)
            {
                if (Properties.Settings.Default.Maximize)
                {
                    WindowState = WindowState.Maximized;
                }
                else
                {
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    Left = Properties.Settings.Default.WndX;
                    Top = Properties.Settings.Default.WndY;
                    Width = Properties.Settings.Default.WndDX;
                    Height = Properties.Settings.Default.WndDY;
                }
            }

            if (Properties.Settings.Default.StartReadonly)
            {
                readonlySelection.IsChecked = true;
            }

            // A stored value outside the enum matches no case, so the combo box keeps its XAML
            // text while tagOpt holds the raw value.
            tagOpt = (TagReadingOptions)Properties.Settings.Default.ExifSelection;
            switch (tagOpt)
            {
                case TagReadingOptions.All:
                    exifReadOpt.Text = "All";
                    break;
                case TagReadingOptions.AllSelection:
                    exifReadOpt.Text = "Selection";
                    break;
                case TagReadingOptions.Basic:
                    exifReadOpt.Text = "Basic";
                    break;
                case TagReadingOptions.None:
                    exifReadOpt.Text = "None";
                    break;
            }

            // Runs here, once the window has a handle to find its screen from.
            GetScreenWidth();

            // List files with this pattern appear in the tree as virtual folders.
            directories.VirtualFolderFilter = "*.lst";
            directories.Initialize();
            directories.OnError += Alerts.Error;

            // default startup directory
            string dirIni = "";
            string fileIni = "";
            bool isVirtFolder = false;

            #region Check Args

            // The start path is chosen from the command line, then from the settings, then from My
            // Pictures, then from the exe folder; "ss" asks for a slideshow.
            var args = new CommandLineParser(Environment.CommandLine);
            bool startSlideShow = args.HasFlag("ss");
            if (!string.IsNullOrEmpty(args.Argument))
            {
                string tmpPath = args.Argument;
                // A relative argument is resolved against the exe folder, not the current
                // directory: "pics" becomes "<exe folder>\pics".
                if (!Path.IsPathRooted(tmpPath))
                {
                    tmpPath = Path.GetFullPath(Path.Combine(Misc.ExeDirectory, tmpPath));
                }

                if (Directory.Exists(tmpPath))
                {
                    dirIni = tmpPath;
                }
                else if (File.Exists(tmpPath))
                {
                    // A list file opens as a virtual folder; any other file opens its folder and
                    // preselects that file.
                    if (PhotoTools.FileList.IsFileList(tmpPath))
                    {
                        dirIni = tmpPath;
                        isVirtFolder = true;
                    }
                    else
                    {
                        dirIni = Path.GetDirectoryName(tmpPath);
                        fileIni = Path.GetFileName(tmpPath);
                    }
                }
                else
                {
                    Alerts.Error("Can not find the startup Directory: " + tmpPath);
                }
            }

            #endregion

            if (string.IsNullOrEmpty(dirIni))
            {
                switch (Properties.Settings.Default.InitialDirectoryType)
                {
                    // Uses the nearest existing ancestor of the saved folder, so a deleted
                    // subfolder still opens its parent.
                    case InitialDirectoryEnum.Last:
                        dirIni = FindFirstExistingParentDir(Properties.Settings.Default.LastUsedDirectory);
                        break;

                    case InitialDirectoryEnum.Custom:
                        dirIni = FindFirstExistingParentDir(Properties.Settings.Default.CustomDirectory);
                        break;
                }
            }

            if (string.IsNullOrEmpty(dirIni))
            {
                dirIni = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }
            // A virtual folder is a file, so the directory check would reject it and is skipped.
            if (!isVirtFolder && !Directory.Exists(dirIni))
            {
                dirIni = Misc.ExeDirectory;
            }

            // Waits at most 10 seconds for ExifTool to start. After a timeout or a failed start Exif
            // is null, the same as when it failed to construct.
            if (exifStarterTask != null && (!exifStarterTask.ContinueWith(t => { }).Wait(10000) || exifStarterTask.IsFaulted))
            {
                // Reached on timeout or fault. Waiting on the empty continuation instead of the
                // task itself keeps a faulted start from throwing out of Wait.
                Alerts.Debug("Can not start exiftool");
                Exif = null;
            }

            // Both events are subscribed only after this assignment, so it cannot reach
            // LoadFileList. The explicit call below loads once without selecting, leaving the
            // choice to the startup code that follows.
            directories.SelectedPath = dirIni;
            // A new tree selection starts at the first image; a file system change keeps the
            // current index, clamped.
            directories.OnSelectedItemChanged += () => LoadFileList(true, true);
            directories.OnFilesystemChanged += () => LoadFileList(false, true);

            LoadFileList(true, false);

            // The file from the command line wins, then the remembered file if it is still listed,
            // otherwise the first entry.
            if (!string.IsNullOrEmpty(fileIni))
            {
                images.SelectedItem = fileIni;
            }
            else if (Properties.Settings.Default.RememberLastImage &&
                     !string.IsNullOrEmpty(Properties.Settings.Default.LastUsedFile) &&
                     images.Items.Contains(Properties.Settings.Default.LastUsedFile))
            {
                images.SelectedItem = Properties.Settings.Default.LastUsedFile;
            }
            else
            {
                images.SelectedIndex = 0;
            }

            images.ScrollIntoView(images.SelectedItem);

            // The slideshow stays on top, and closing it shuts down the whole application.
            if (startSlideShow)
            {
                try
                {
                    var wnd = new SlideShow(directories.SelectedPath){Topmost = true, Owner = this};
                    wnd.Closed += (o, a) => { Application.Current.Shutdown(); };
                    wnd.Show();
                }
                catch (Exception exc)
                {
                    Alerts.Error(exc);
                }
            }

            // Moving to another monitor or changing resolution recomputes the decode width.
            SystemEvents.DisplaySettingsChanged += (s, a) => { GetScreenWidth(); };
        }

        /// <summary>
        /// Returns the first existing directory among d and its ancestors, or null. For example,
        /// "C:\a\b\" with only "C:\a" present loses its trailing separator, then "C:\a\b" is cut
        /// back to "C:\a", which is returned. A missing path with no separator returns null.
        /// </summary>
        private string FindFirstExistingParentDir(string d)
        {
            if (string.IsNullOrEmpty(d))
            {
                return null;
            }
            if (Directory.Exists(d))
            {
                return d;
            }
            if (d.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                d = d.Substring(0, d.Length - 1);
            }
            do
            {
                int idx = d.LastIndexOf(Path.DirectorySeparatorChar);
                if (idx == -1)
                {
                    return null;
                }
                d = d.Substring(0, idx);
            }
            while (!Directory.Exists(d));

            return d;
        }

        /// <summary>
        /// Width left for the picture on the window's screen. For example, a 1920-pixel screen with
        /// minimum column widths of 200 and 150 and two 5-pixel splitters gives 1560. On failure
        /// the previous value stays.
        /// </summary>
        private void GetScreenWidth()
        {
            try
            {
                var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
                maxImageWidth = screen.Bounds.Width - (int)leftGridColumn.MinWidth - (int)rightGridColumn.MinWidth - (int)gridSplitterL.Width - (int)gridSplitterR.Width;
            }
            catch (Exception e)
            {
                Alerts.Debug("Can not find screen resolution: " + e.Message);
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            directories.MaxHeight = 0.45*Height;
        }

        #endregion

        #region Image display functions

        /// <summary>
        /// SelectedItem is null while the list is cleared or empty; that is ignored. The first real
        /// selection after startup hides the hint and enables the actions.
        /// </summary>
        private void images_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (images.SelectedItem == null)
            {
                return;
            }
            if (startupHint.Visibility == Visibility.Visible)
            {
                ImageLoaded();
            }
            selectedFile = images.SelectedItem.ToString();
            LoadImage(ImagePath, true);
        }

        /// <summary>
        /// Shows the image at path with its metadata, histogram, rotation and rating, and with
        /// loadCache set prefetches the next entry. Every error ends in a message box.
        /// </summary>
        private void LoadImage(string path, bool loadCache)
        {
            imageIsLoading = true;
            try
            {
                // A cache hit needs the same path string and a successful load; anything else
                // decodes from disk at maxImageWidth.
                if (imgCache.ImageStruct.ImgPath == path && imgCache.IsSuccess)
                {
                    imgStruct = imgCache.ImageStruct.ShallowCopy();
                }
                else
                {
                    imgStruct = new ImageStruct();
                    // A failed decode becomes an exception. image.Source has not been touched yet,
                    // so the previous picture stays on screen, while imgStruct already holds the
                    // failed structure.
                    if (!imgStruct.LoadImage(path, maxImageWidth, tagOpt))
                    {
                        throw new Exception(imgStruct.ErrorMessage);
                    }
                }

                image.Source = imgStruct.Bmp;
                // With None, the tag list and histogram are left as they were.
                if (tagOpt != TagReadingOptions.None)
                {
                    exif.ItemsSource = imgStruct.Exif;
                    if (imgStruct.ShowHistogram && imgStruct.Histogram != null)
                    {
                        histogram.Visibility = Visibility.Visible;
                        histogram.SetDataSource(imgStruct.Histogram);
                    }
                    else
                    {
                        histogram.Visibility = Visibility.Collapsed;
                    }
                }

                // Reset first so the rotation of the previous image does not carry over to an
                // upright one.
                image.LayoutTransform = Transform.Identity;
                if (imgStruct.NeedsRotation)
                {
                    image.LayoutTransform = new RotateTransform(imgStruct.Orientation);
                }

                ratingControl.RatingValue = imgStruct.Rating;
                // Size in MB with two decimals; for example 3,407,872 bytes / 1024 / 1024 gives
                // "(3.25MB)".
                actualFile.Content = $"{path} ({new FileInfo(path).Length / 1024.0 / 1024.0:0.00}MB)";
                // For example, the fifth of twelve files gives "<original title> - a.jpg (5/12)".
                Title = $"{origTitle} - {selectedFile} ({images.SelectedIndex + 1}/{images.Items.Count})";

                // Prefetches the entry after the current one, wrapping to the first. With three
                // items and index 2 it loads index 0; with a single item srcIdx stays -1 and the
                // cache is cleared.
                if (loadCache)
                {
                    int srcIdx = -1;
                    if (images.SelectedIndex < images.Items.Count - 1)
                    {
                        srcIdx = images.SelectedIndex + 1;
                    }
                    else if (images.Items.Count > 1)
                    {
                        srcIdx = 0;
                    }
                    if (srcIdx >= 0)
                    {
                        // For a virtual folder the entry is already a full path, and Path.Combine
                        // returns a rooted second argument unchanged.
                        imgCache.Load(Path.Combine(directories.SelectedPath, images.Items[srcIdx].ToString()), maxImageWidth, tagOpt);
                    }
                    else
                    {
                        imgCache.Clear();
                    }
                }
            }
            catch (Exception exc)
            {
                Alerts.Error($"Can not access{Environment.NewLine}'{path}'{Environment.NewLine}{exc.Message}");
            }
            finally
            {
                // Reset in every case, so a failed load cannot leave rating changes blocked.
                imageIsLoading = false;
            }
        }

        /// <summary>
        /// Enables the actions that need a picture; rotate, delete, move and rename go through
        /// CheckReadonly, which also weighs the drive and read-only mode.
        /// </summary>
        private void ImageLoaded()
        {
            startupHint.Visibility = Visibility.Collapsed;

            CheckReadonly();

            previous.IsEnabled = next.IsEnabled = copy.IsEnabled = openDir.IsEnabled = ratingControl.IsEnabled = ref1.IsEnabled = ref2.IsEnabled = ref3.IsEnabled = true;
        }

        /// <summary>
        /// Editing actions are allowed only when the drive is writable and read-only mode is off;
        /// readonlySelection_Click applies the same rule.
        /// </summary>
        private void CheckReadonly()
        {
            rotateC.IsEnabled = rotateAC.IsEnabled = !readonlyDrive && !readonlySelection.IsChecked;
            delete.IsEnabled = move.IsEnabled = rename.IsEnabled = !readonlyDrive && !readonlySelection.IsChecked;
        }

        /// <summary>
        /// Returns to the empty state. Window_KeyUp checks the hint's visibility and then accepts
        /// only F1 and F7.
        /// </summary>
        private void NoImageLoaded()
        {
            startupHint.Visibility = Visibility.Visible;

            ref1.IsEnabled = ref2.IsEnabled = ref3.IsEnabled = false;
            rotateC.IsEnabled = rotateAC.IsEnabled = ratingControl.IsEnabled = ref1.IsEnabled = ref2.IsEnabled =
            ref3.IsEnabled = openDir.IsEnabled = delete.IsEnabled = move.IsEnabled = copy.IsEnabled = rename.IsEnabled =
            next.IsEnabled = previous.IsEnabled = false;

            exif.ItemsSource = null;
            histogram.Set(0);
            actualFile.Content = "";
            Title = origTitle;
        }

        #endregion

        #region Image manipulation

        /// <summary>
        /// Moving the index raises SelectionChanged, which loads the image. At the first entry, the
        /// user is asked whether to wrap to the last.
        /// </summary>
        private void previous_Click(object sender, RoutedEventArgs e)
        {
            if (images.SelectedIndex > 0)
            {
                images.SelectedIndex--;
            }
            else if (Alerts.Ask("It's the first file in the selected Directory, jump to the last?"))
            {
                images.SelectedIndex = images.Items.Count - 1;
            }

            if (images.SelectedItem != null)
            {
                images.ScrollIntoView(images.SelectedItem);
            }
        }

        private void next_Click(object sender, RoutedEventArgs e)
        {
            if (images.SelectedIndex < images.Items.Count - 1)
            {
                images.SelectedIndex++;
            }
            else if (Alerts.Ask("It's the last file in the selected Directory, jump to the first?"))
            {
                images.SelectedIndex = 0;
            }

            if (images.SelectedItem != null)
            {
                images.ScrollIntoView(images.SelectedItem);
            }

            // Next(1, 40) yields 1 to 39, of which the seven multiples of 5 show the reminder,
            // about 18% of clicks.
            if (!IsRegistered && new Random().Next(1, 40)%5 == 0)
            {
                Alerts.Warning("Please register!");
            }
        }

        /// <summary>
        /// The rename dialog gets the full path of the current image and runs modally.
        /// </summary>
        private void rename_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new Rename(ImagePath) {Owner = this}.ShowDialog();
            }
            catch (Exception exc)
            {
                Alerts.Error(exc);
            }
        }

        #endregion

        #region File operations

        /// <summary>
        /// Validates the target folder once: it must be non-empty, not on a CD drive, and exist or
        /// be created after asking. Any failure shows a message and returns false.
        /// </summary>
        private bool CheckTargetDir()
        {
            if (!targetDirNeedsCheck)
            {
                return true;
            }

            try
            {
                if (TargetDir.Text.Length == 0)
                {
                    Alerts.Error("Must select the destination Directory first");
                    return false;
                }
                // The drive is taken from the first character, so "E:\out\" is checked as drive
                // "E".
                var destDrive = new DriveInfo(TargetDir.Text.Substring(0, 1));
                if (destDrive.DriveType == DriveType.CDRom)
                {
                    Alerts.Error("Can not write to a read-only drive");
                    return false;
                }
                if (!Directory.Exists(TargetDir.Text))
                {
                    if (!Alerts.Ask("Target Directory does not exist, create it?"))
                    {
                        return false;
                    }
                    try
                    {
                        Directory.CreateDirectory(TargetDir.Text);
                    }
                    catch (Exception ex)
                    {
                        Alerts.Error("Can not create target Directory" + Environment.NewLine + ex.Message);
                        TargetDir.Focus();
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Alerts.Error(e);
                return false;
            }

            // Only reached after every check passed; later calls return at once.
            targetDirNeedsCheck = false;
            return true;
        }

        /// <summary>
        /// TargetDir.Text ends in a separator and the folder names compared with it don't; case is
        /// ignored, as in the ImagePath setter.
        /// </summary>
        private bool IsTargetDir(string directory)
        {
            // For example, "E:\Out\" and "e:\out" both trim to the same text ignoring case and
            // count as the target.
            return string.Equals(TargetDir.Text.TrimEnd(Path.DirectorySeparatorChar), directory?.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copies the current image into the target folder, overwriting a file of the same name.
        /// </summary>
        private void copy_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckTargetDir())
            {
                return;
            }

            // In a virtual folder, entries can come from different folders, so the image's own
            // folder is compared rather than the tree path.
            if (virtualFolder)
            {
                if (IsTargetDir(Path.GetDirectoryName(ImagePath)))
                {
                    Alerts.Error("Can not copy in the same Directory");
                    return;
                }
            }
            else
            {
                if (IsTargetDir(directories.SelectedPath))
                {
                    Alerts.Error("Can not copy in the same Directory");
                    return;
                }
            }

            try
            {
                // Only the file name is kept, so a list entry "D:\x\a.jpg" is copied as
                // "<target>\a.jpg".
                string destFilename = Path.Combine(TargetDir.Text, virtualFolder ? Path.GetFileName(selectedFile) : selectedFile);
                File.Copy(ImagePath, destFilename, true);
                // Files copied from a CD or a virtual folder may keep a read-only attribute; it is
                // cleared on the copy only.
                if (readonlyDrive)
                {
                    var attr = File.GetAttributes(destFilename);
                    if ((attr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        File.SetAttributes(destFilename, attr & ~FileAttributes.ReadOnly);
                    }
                }
            }
            catch (Exception exc)
            {
                Alerts.Error(exc);
                return;
            }

            ShowDoneHint("File copied");
        }

        /// <summary>
        /// Moves the current image into the target folder, replacing a file of the same name there.
        /// </summary>
        private void move_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckTargetDir())
            {
                return;
            }

            if (IsTargetDir(Path.GetDirectoryName(ImagePath)))
            {
                Alerts.Error("Can not move in the same Directory");
                return;
            }

            try
            {
                string source = ImagePath;
                string destFilename = Path.Combine(TargetDir.Text, Path.GetFileName(source));
                // File.Move throws when the destination exists, so an existing file is deleted
                // first to get overwrite behaviour.
                if (File.Exists(destFilename))
                {
                    File.Delete(destFilename);
                }
                File.Move(source, destFilename);
            }
            catch (Exception exc)
            {
                Alerts.Error(exc);
                return;
            }

            ShowDoneHint("File moved");
        }

        /// <summary>
        /// Deletes permanently after a confirmation; only the Delete key uses this, while the
        /// delete button and F8 go to the recycle bin.
        /// </summary>
        private void DeleteImage()
        {
            if (!Alerts.Ask("Do you realy want to delete the selected file?"))
            {
                return;
            }
            try
            {
                File.Delete(ImagePath);
            }
            catch (Exception exc)
            {
                Alerts.Error(exc);
                return;
            }
            ShowDoneHint("File deleted");
        }

        /// <summary>
        /// Sends the file to the recycle bin without asking here; the shell shows dialogs only for
        /// errors.
        /// </summary>
        private void delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FileSystem.DeleteFile(ImagePath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            }
            catch (Exception exc)
            {
                Alerts.Error(exc);
                return;
            }
            ShowDoneHint("File deleted");
        }

        #endregion

        #region File selection

        /// <summary>
        /// True only for CD drives, judged by the first character of the path as a drive letter.
        /// </summary>
        private bool IsOnReadonlyDrive(string path)
        {
            // A network share (\\server\share) has no drive letter and is no CD.
            if (path.StartsWith(@"\\"))
            {
                return false;
            }
            var drive = new DriveInfo(path.Substring(0, 1));
            return drive.DriveType == DriveType.CDRom;
        }

        /// <summary>
        /// Refills the image list from the tree selection. dirChange recomputes the drive check and
        /// starts at the first entry; otherwise the old index is kept, clamped.
        /// </summary>
        private void LoadFileList(bool dirChange = false, bool setSelectedItem = true)
        {
            // Saved before Clear, which drops the selection.
            int idx = images.SelectedIndex;
            images.Items.Clear();
            try
            {
                virtualFolder = directories.IsSelectedPathVirtual;
                if (virtualFolder)
                {
                    // List entries are added as stored in the list file, and the whole virtual
                    // folder is handled as read-only.
                    readonlyDrive = true;
                    var fileList = new FileList(directories.SelectedPath, true);
                    foreach (string file in fileList)
                    {
                        images.Items.Add(file);
                    }
                }
                else
                {
                    if (dirChange)
                    {
                        readonlyDrive = IsOnReadonlyDrive(directories.SelectedPath);
                    }
                    // Only names are listed; ImagePath joins them back with the tree path.
                    foreach (string filepath in ExtensionMethods.EnumerateFiles(directories.SelectedPath, Properties.Settings.Default.SelectedExtensions))
                    {
                        images.Items.Add(Path.GetFileName(filepath));
                    }
                }
            }
            catch (Exception e)
            {
                // After an error, the list keeps whatever was added before it.
                Alerts.Error("Can not access selected path: " + e.Message);
            }

            if (images.Items.Count > 0)
            {
                if (setSelectedItem)
                {
                    if (dirChange)
                    {
                        images.SelectedIndex = 0;
                        images.ScrollIntoView(images.SelectedItem);
                    }
                    else
                    {
                        // Clamps the old index: 7 with five files left gives 4, and -1 gives 0.
                        // Since Clear dropped the selection, setting an index here raises
                        // SelectionChanged again and reloads the image.
                        images.SelectedIndex = Math.Min(Math.Max(idx, 0), images.Items.Count - 1);
                    }
                }

                CheckReadonly();
            }
            else
            {
                image.Source = null;
                // An empty folder clears the picture and disables every image action.
                NoImageLoaded();
            }
        }

        /// <summary>
        /// Lets the user pick a folder and adds it to the target history with a trailing separator.
        /// </summary>
        private void browse_Click(object sender, RoutedEventArgs e)
        {
            var dbr = new System.Windows.Forms.FolderBrowserDialog();
            if (!string.IsNullOrEmpty(TargetDir.Text) && Directory.Exists(TargetDir.Text))
            {
                dbr.SelectedPath = TargetDir.Text;
            }
            if (dbr.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // An already listed folder is neither added again nor selected.
                if (!TargetDir.Items.Contains(dbr.SelectedPath + Path.DirectorySeparatorChar))
                {
                    // Caps the history: with MaxHistorySize 10 and ten entries, the oldest at
                    // index 0 is dropped before the new one is appended and selected.
                    if (TargetDir.Items.Count >= Properties.Settings.Default.MaxHistorySize)
                    {
                        TargetDir.Items.RemoveAt(0);
                    }
                    TargetDir.Items.Add(dbr.SelectedPath + Path.DirectorySeparatorChar);
                    TargetDir.SelectedIndex = TargetDir.Items.Count - 1;
                }
            }
            dbr.Dispose();
        }

        private void openDir_Click(object sender, RoutedEventArgs e)
        {
            // GetDirectoryName of a null path is null, so nothing opens without an image.
            string path = Path.GetDirectoryName(ImagePath);
            if (path != null)
            {
                System.Diagnostics.Process.Start(path);
            }
        }

        /// <summary>
        /// Creates a typed target folder without asking, and ends the text with a separator,
        /// matching the entries that browse and addDirectoryToTargetList add.
        /// </summary>
        private void TargetDir_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(TargetDir.Text))
            {
                return;
            }

            if (!Directory.Exists(TargetDir.Text))
            {
                try
                {
                    Directory.CreateDirectory(TargetDir.Text);
                }
                catch (Exception ex)
                {
                    Alerts.Error($"Can not create Directory {TargetDir.Text}{Environment.NewLine}{ex.Message}{Environment.NewLine}Will be removed from list");
                    // The text that could not be created is removed from the history so it is not
                    // saved.
                    TargetDir.Items.Remove(TargetDir.Text);
                    TargetDir.Focus();
                    return;
                }
            }

            if (!TargetDir.Text.EndsWith(Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture)))
            {
                TargetDir.Text += Path.DirectorySeparatorChar;
            }
        }

        #endregion

        #region Keyboard

        /// <summary>
        /// IgnoreChangeOf holds this file's path while it is rewritten and reloaded, and is cleared
        /// in finally even on failure.
        /// </summary>
        private void rotateC_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                directories.IgnoreChangeOf = ImagePath;
                PhotoOps.RotateByExif(ImagePath, true);
                // loadCache is false, so the prefetched next image is kept.
                LoadImage(ImagePath, false);
            }
            catch (Exception exc)
            {
                Alerts.Error("Can not rotate picture" + Environment.NewLine + exc.Message);
            }
            finally
            {
                directories.IgnoreChangeOf = null;
            }
        }

        private void rotateAC_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                directories.IgnoreChangeOf = ImagePath;
                // The same sequence as rotateC_Click, with the opposite flag passed to
                // RotateByExif.
                PhotoOps.RotateByExif(ImagePath, false);
                LoadImage(ImagePath, false);
            }
            catch (Exception exc)
            {
                Alerts.Error("Can not rotate picture" + Environment.NewLine + exc.Message);
            }
            finally
            {
                directories.IgnoreChangeOf = null;
            }
        }

        /// <summary>
        /// Keyboard map: function keys mirror the buttons, PageUp and PageDown jump to the first
        /// and last entry, and Alt combinations reach menu commands.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Without a loaded image, only help (F1) and choosing a target folder (F7) respond.
            if (startupHint.Visibility == Visibility.Visible && e.Key != Key.F1 && e.Key != Key.F7)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.F1:
                    helpBtn_Click(sender, e);
                    break;

                case Key.F2:
                    if (rename.IsEnabled)
                    {
                        rename_Click(sender, e);
                    }
                    break;

                case Key.F3:
                    if (rotateC.IsEnabled)
                    {
                        rotateC_Click(sender, e);
                    }
                    break;

                case Key.F4:
                    if (rotateAC.IsEnabled)
                    {
                        rotateAC_Click(sender, e);
                    }
                    break;

                case Key.F5:
                    // No IsEnabled check here; copy_Click validates the target itself.
                    copy_Click(sender, e);
                    break;

                case Key.F6:
                    if (move.IsEnabled)
                    {
                        move_Click(sender, e);
                    }
                    break;

                case Key.F7:
                    browse_Click(sender, e);
                    break;

                case Key.F8:
                    if (delete.IsEnabled)
                    {
                        delete_Click(sender, e);
                    }
                    break;

                case Key.F9:
                    WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                    break;

                case Key.F11:
                    previous_Click(sender, e);
                    break;

                case Key.F12:
                    next_Click(sender, e);
                    break;

                case Key.Delete:
                    if (delete.IsEnabled)
                    {
                        DeleteImage();
                    }
                    break;

                case Key.Prior:
                    images.SelectedIndex = 0;
                    break;

                case Key.Next:
                    images.SelectedIndex = images.Items.Count - 1;
                    break;

                case Key.Escape:
                    directories.Focus();
                    break;

                case Key.System:
                    // Alt+1 to Alt+9 pick a target folder by position: Alt+3 gives index 2,
                    // applied only when at least three targets exist.
                    if (e.SystemKey >= Key.D1 && e.SystemKey <= Key.D9)
                    {
                        int idx = e.SystemKey - Key.D1;
                        if (TargetDir.Items.Count > idx)
                        {
                            TargetDir.SelectedIndex = idx;
                        }
                        break;
                    }

                    switch (e.SystemKey)
                    {
                            case Key.C:
                            cropImage_Click(sender, null);
                            break;

                        case Key.D:
                            detailView_Click(sender, null);
                            break;

                        case Key.E:
                            editImageData_Click(sender, null);
                            break;

                        case Key.O:
                            options_Click(sender, null);
                            break;

                        case Key.M:
                            SendMailMenuItem_Click(sender, null);
                            break;

                        case Key.H:
                            // Only toggles and saves the setting; nothing here reloads the current
                            // image.
                            Properties.Settings.Default.ShowHistogram = !Properties.Settings.Default.ShowHistogram;
                            Properties.Settings.Default.Save();
                            break;

                        case Key.F1:
                            // The toggle state is flipped first because the click handler reads
                            // IsChecked to decide between pinning and clearing.
                            ref1.IsChecked = !ref1.IsChecked;
                            ref1_Click(sender, null);
                            break;

                        case Key.F2:
                            ref2.IsChecked = !ref2.IsChecked;
                            ref2_Click(sender, null);
                            break;

                        case Key.F3:
                            ref3.IsChecked = !ref3.IsChecked;
                            ref3_Click(sender, null);
                            break;

                        case Key.F10:
                            // Reloads the current folder and keeps the index, clamped.
                            LoadFileList(false, true);
                            break;

                        case Key.S:
                            SlideShow(directories.SelectedPath);
                            break;
                    }

                    break;
            }
        }

        #endregion

        #region Drop files

        /// <summary>
        /// Only file drops show the copy cursor; anything else is refused.
        /// </summary>
        private void Window_DragEnter(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        /// <summary>
        /// Navigates to the first dropped file whose extension is in the filter and that is then
        /// listed, and selects it; otherwise the tree goes to the first dropped file's folder.
        /// </summary>
        private void Window_Drop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }

            string[] files = (string[]) e.Data.GetData(DataFormats.FileDrop);
            if (files.Length == 0)
            {
                return;
            }
            foreach (string file in files)
            {
                string ext = Path.GetExtension(file);
                // Extensions are uppercased for the comparison, so "a.jpg" matches a stored
                // ".JPG". Files of other types are skipped.
                if (ext == null || !Properties.Settings.Default.SelectedExtensions.Contains(ext.ToUpper()))
                {
                    continue;
                }
                directories.SelectedPath = Path.GetDirectoryName(file);
                string selFile = Path.GetFileName(file);
                if (images.Items.Cast<string>().Any(img => img == selFile))
                {
                    images.SelectedItem = selFile;
                    return;
                }
            }
            directories.SelectedPath = Path.GetDirectoryName(files[0]);
        }

        #endregion

        #region Main Menu

        /// <summary>
        /// Looked up from the hint's resources on every use.
        /// </summary>
        private Storyboard doneHintAnimation =>
            (Storyboard)doneHint.Resources["doneHintStoryboard"];

        /// <summary>
        /// Sets the text, makes it fully visible and starts the storyboard on this window.
        /// </summary>
        private void ShowDoneHint(string txt)
        {
            doneHint.Content = txt;
            doneHint.Opacity = 1;
            doneHintAnimation.Begin(this);
        }

        /// <summary>
        /// Saves placement, last folder and file, the tag option and the target history, then
        /// closes the open detail views.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When maximized, only the flag is stored, so the saved normal bounds from an earlier
            // close are kept.
            if (WindowState == WindowState.Maximized)
            {
                Properties.Settings.Default.Maximize = true;
            }
            else
            {
                Properties.Settings.Default.Maximize = false;
                Properties.Settings.Default.WndX = Left;
                Properties.Settings.Default.WndY = Top;
                Properties.Settings.Default.WndDX = Width;
                Properties.Settings.Default.WndDY = Height;
            }

            if (!string.IsNullOrEmpty(directories.SelectedPath))
            {
                Properties.Settings.Default.LastUsedDirectory = directories.SelectedPath;
            }
            if (images.SelectedItem != null)
            {
                Properties.Settings.Default.LastUsedFile = (string)images.SelectedItem;
            }

            Properties.Settings.Default.ExifSelection = (int)tagOpt;

            SaveTargetDirs();

            Properties.Settings.Default.Save();

            // Each detail view removes itself from the list in its Closing handler, which is what
            // ends this loop.
            while (subWindowList.Count > 0)
            {
                subWindowList[0].Close();
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Releases the database link, the cached image and the ExifTool process after the window
        /// is gone.
        /// </summary>
        private void MainWindow_OnClosed(object sender, EventArgs e)
        {
            dbOps.Disconnect();
            imgCache?.Clear();
            Exif?.Dispose();
        }

        /// <summary>
        /// Replaces the stored history with the combo box entries and remembers the current text.
        /// It does not save; every caller calls Save itself.
        /// </summary>
        private void SaveTargetDirs()
        {
            if (!string.IsNullOrEmpty(TargetDir.Text))
            {
                Properties.Settings.Default.TargetDirectory = TargetDir.Text;
            }

            if (Properties.Settings.Default.TargetDirectoryList == null)
            {
                Properties.Settings.Default.TargetDirectoryList = new StringCollection();
            }
            else
            {
                Properties.Settings.Default.TargetDirectoryList.Clear();
            }
            foreach (string target in TargetDir.Items)
            {
                Properties.Settings.Default.TargetDirectoryList.Add(target);
            }
        }

        /// <summary>
        /// Opens the help file if present, else the readme, else the about box.
        /// </summary>
        private void helpBtn_Click(object sender, RoutedEventArgs e)
        {
            string file = Path.Combine(Misc.ExeDirectory, "PhotoSelector.chm");
            if (!File.Exists(file))
            {
                file = Path.Combine(Misc.ExeDirectory, "Readme.txt");
            }
            if (File.Exists(file))
            {
                System.Diagnostics.Process.Start(file);
                return;
            }
            About();
        }

        private static void About()
        {
            new AboutBox().ShowDialog();
        }

        #endregion

        #region File menu functions

        /// <summary>
        /// Reads the tags of the shown image through ExifTool and opens MapUrl with the position
        /// appended as text. Returns false when no position can be extracted.
        /// </summary>
        private bool ShowMap()
        {
            var coord = new GpsPos();
            // Without ExifTool (Exif is null) there is no position to show.
            if (Exif == null || !coord.TryExtractFromExifDict(Exif.FetchExifFrom(imgStruct.ImgPath, null, true)))
            {
                return false;
            }
            System.Diagnostics.Process.Start(Properties.Settings.Default.MapUrl + coord);
            return true;
        }

        private void showMap_Click(object sender, RoutedEventArgs e)
        {
            ShowDoneHint(ShowMap() ? "Map will open in a browser window" : "No GPS info");
        }

        /// <summary>
        /// Puts the shown tag lines on the clipboard, one per line.
        /// </summary>
        private void copyExif_Click(object sender, RoutedEventArgs e)
        {
            var sb = new StringBuilder();
            foreach (string item in exif.Items)
            {
                sb.AppendLine(item);
            }
            Clipboard.SetText(sb.ToString());
        }

        private void copyFilelist_Click(object sender, RoutedEventArgs e)
        {
            var sb = new StringBuilder();
            foreach (string item in images.Items)
            {
                sb.AppendLine(item);
            }
            Clipboard.SetText(sb.ToString());
        }

        private void copyImage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loads the file again from disk for the clipboard, independent of the decoded
                // display copy.
                Clipboard.SetImage(new BitmapImage(new Uri(ImagePath)));
            }
            catch (Exception exc)
            {
                Alerts.Error("Can not copy image: " + exc.Message);
            }
        }

        private void copyFilename_Click(object sender, RoutedEventArgs e)
        {
            string filename = Path.GetFileName(ImagePath);
            if (!string.IsNullOrEmpty(filename))
            {
                Clipboard.SetText(filename);
            }
        }

        #endregion

        #region Help, reference pictures, slideshow

        private void aboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            About();
        }

        /// <summary>
        /// The main image spans two columns and two rows until reference panes need the space: ref1
        /// takes the second column, ref2 the second row, ref3 both. With only ref1 on, the spans
        /// are 1 and 2.
        /// </summary>
        private void SetImgSpan()
        {
            image.SetValue(Grid.ColumnSpanProperty, ref1.IsChecked == true || ref3.IsChecked == true ? 1 : 2);
            image.SetValue(Grid.RowSpanProperty, ref2.IsChecked == true || ref3.IsChecked == true ? 1 : 2);
        }

        /// <summary>
        /// Gives a reference pane the orientation of the current image, reset first.
        /// </summary>
        private void RotateImage(Image img)
        {
            img.LayoutTransform = Transform.Identity;
            if (imgStruct.NeedsRotation)
            {
                img.LayoutTransform = new RotateTransform(imgStruct.Orientation);
            }
        }

        /// <summary>
        /// Pins the current picture into pane 1 and keeps its path in the tooltip, which
        /// switchImage1_Click reads back.
        /// </summary>
        private void ref1_Click(object sender, RoutedEventArgs e)
        {
            SetImgSpan();
            if (ref1.IsChecked == true)
            {
                ref1.ToolTip = ImagePath;
                image1.Source = image.Source;
                RotateImage(image1);
            }
            else
            {
                // The chained assignment clears both the tooltip and the pane image.
                ref1.ToolTip = image1.Source = null;
            }
        }

        private void ref2_Click(object sender, RoutedEventArgs e)
        {
            SetImgSpan();
            if (ref2.IsChecked == true)
            {
                ref2.ToolTip = ImagePath;
                image2.Source = image.Source;
                RotateImage(image2);
            }
            else
            {
                ref2.ToolTip = image2.Source = null;
            }
        }

        private void ref3_Click(object sender, RoutedEventArgs e)
        {
            SetImgSpan();
            if (ref3.IsChecked == true)
            {
                ref3.ToolTip = ImagePath;
                image3.Source = image.Source;
                RotateImage(image3);
            }
            else
            {
                ref3.ToolTip = image3.Source = null;
            }
        }

        /// <summary>
        /// Swaps the main image and pane 3: the pane takes the current picture, then assigning
        /// ImagePath navigates to the previously pinned path.
        /// </summary>
        private void switchImage3_Click(object sender, RoutedEventArgs e)
        {
            string tmp = ref3.ToolTip.ToString();
            ref3.ToolTip = ImagePath;
            image3.Source = image.Source;
            RotateImage(image3);
            ImagePath = tmp;
        }

        private void switchImage1_Click(object sender, RoutedEventArgs e)
        {
            string tmp = ref1.ToolTip.ToString();
            ref1.ToolTip = ImagePath;
            image1.Source = image.Source;
            RotateImage(image1);
            ImagePath = tmp;
        }

        private void switchImage2_Click(object sender, RoutedEventArgs e)
        {
            string tmp = ref2.ToolTip.ToString();
            ref2.ToolTip = ImagePath;
            image2.Source = image.Source;
            RotateImage(image2);
            ImagePath = tmp;
        }

        private void ReadmeMenuItemClick(object sender, RoutedEventArgs e)
        {
            string file = Path.Combine(Misc.ExeDirectory, "Readme.txt");
            if (File.Exists(file))
            {
                System.Diagnostics.Process.Start(file);
                return;
            }
            Alerts.Warning("Can not find readme");
        }

        /// <summary>
        /// Opens a non-modal slideshow that stays on top only when this window does; file, when
        /// given, is passed on with the folder.
        /// </summary>
        private void SlideShow(string dir, string file = null)
        {
            try
            {
                new SlideShow(dir, file){Topmost = Topmost, Owner = this}.Show();
            }
            catch (Exception exc)
            {
                Alerts.Error(exc);
            }
        }

        private void SlideShow_Click(object sender, RoutedEventArgs e)
        {
            SlideShow(directories.SelectedPath);
        }

        private void SlideShowFromCurrent_Click(object sender, RoutedEventArgs e)
        {
            SlideShow(directories.SelectedPath, ImagePath);
        }

        /// <summary>
        /// Resumes the last slideshow: the saved folder or list file is used when it still exists,
        /// otherwise the saved file's own folder.
        /// </summary>
        private void SlideShowFromLast_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(Properties.Settings.Default.LastSlideshowFile) || !File.Exists(Properties.Settings.Default.LastSlideshowFile))
            {
                Alerts.Error("There is no saved slideshow position or file does not exist anymore");
                return;
            }

            string dir = "";
            if (!string.IsNullOrEmpty(Properties.Settings.Default.LastSlideshowDirectory) &&
                (PhotoTools.FileList.IsFileList(Properties.Settings.Default.LastSlideshowDirectory) ||
                 Directory.Exists(Properties.Settings.Default.LastSlideshowDirectory)))
            {
                dir = Properties.Settings.Default.LastSlideshowDirectory;
            }
            if (string.IsNullOrEmpty(dir))
            {
                dir = Path.GetDirectoryName(Properties.Settings.Default.LastSlideshowFile);
            }
            SlideShow(dir, Properties.Settings.Default.LastSlideshowFile);
        }

        private void editImage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Properties.Settings.Default.UseDefaultJpgEditor)
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = ImagePath, Verb = "edit" });
                }
                else if (!string.IsNullOrEmpty(Properties.Settings.Default.JpgEditorPath) && File.Exists(Properties.Settings.Default.JpgEditorPath))
                {
                    // The path is quoted so spaces survive: "C:\My Pics\a.jpg" reaches the editor
                    // as one argument.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = Properties.Settings.Default.JpgEditorPath, Arguments = "\"" + ImagePath + "\"" });
                }
                else
                {
                    throw new Exception("Invalid editor settings");
                }
            }
            catch (Exception exc)
            {
                Alerts.Error(exc);
            }
        }

        #endregion

        #region Program menu functions

        private void options_Click(object sender, RoutedEventArgs e)
        {
            var wnd = new Options {Owner = this};
            // Only a change of extensions reloads the list, keeping the clamped index, and updates
            // the tree's watch filter.
            if (wnd.ShowDialog() == true && wnd.SelectedExtensionsChanged)
            {
                LoadFileList();
                directories.SetExtensionToWatch(Properties.Settings.Default.SelectedExtensions);
            }
        }

        private void SendMailMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The mail settings dialog comes first when the server or user is missing or the
                // password is not remembered; cancelling it aborts.
                if (string.IsNullOrEmpty(Properties.Settings.Default.SmtpAddress) ||
                    string.IsNullOrEmpty(Properties.Settings.Default.SmtpUser) ||
                    !Properties.Settings.Default.SmtpRememberPassword)
                {
                    var wnd = new MailSettings { Owner = this };
                    wnd.ShowDialog();
                    if (wnd.DialogResult != true)
                    {
                        return;
                    }
                }

                // The target history is written and saved before the mail window opens; an
                // existing target folder becomes its default source.
                SaveTargetDirs();
                Properties.Settings.Default.Save();
                var window = new SendMail { Owner = this };
                if (!string.IsNullOrEmpty(TargetDir.Text) && Directory.Exists(TargetDir.Text))
                {
                    window.DefaultSrcDir = TargetDir.Text;
                }
                window.ShowDialog();
            }
            catch (Exception exc)
            {
                Alerts.Error(exc);
            }
        }

        /// <summary>
        /// Saves the current targets (when there are any), opens the editor, and after OK reloads
        /// the list from the settings and selects the first entry.
        /// </summary>
        private void editTargetDirectories_Click(object sender, RoutedEventArgs e)
        {
            if (TargetDir.Items.Count > 0)
            {
                SaveTargetDirs();
                Properties.Settings.Default.Save();
            }

            var window = new EditCopyTarget { Owner=this };
            if (window.ShowDialog() == true)
            {
                TargetDir.Items.Clear();
                foreach (string dir in Properties.Settings.Default.TargetDirectoryList)
                {
                    TargetDir.Items.Add(dir);
                }
                if (TargetDir.Items.Count > 0)
                {
                    TargetDir.SelectedIndex = 0;
                }
            }
        }

        private void mailOptions_Click(object sender, RoutedEventArgs e)
        {
            new MailSettings { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Same rule as CheckReadonly, applied when read-only mode is toggled.
        /// </summary>
        private void readonlySelection_Click(object sender, RoutedEventArgs e)
        {
            rotateC.IsEnabled = rotateAC.IsEnabled = !readonlyDrive && !readonlySelection.IsChecked;
            delete.IsEnabled = move.IsEnabled = rename.IsEnabled = !readonlyDrive && !readonlySelection.IsChecked;
        }

        #endregion

        #region Tools menu

        /// <summary>
        /// Refuses an empty target; otherwise opens the window for the target folder without
        /// blocking this one.
        /// </summary>
        private void prepareDisk_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(TargetDir.Text))
            {
                Alerts.Error("Must select a Directory for photos to be prepared for disk");
                return;
            }

            try
            {
                new PrepareDisk(TargetDir.Text){Owner = this}.Show();
            }
            catch (Exception exc)
            {
                Alerts.Error(exc);
            }
        }

        private void putPathInClipboard_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(ImagePath);
        }

        private void putDirectoryInClipboard_Click(object sender, RoutedEventArgs e)
        {
            string selectedDirectory = Path.GetDirectoryName(ImagePath);
            if (!string.IsNullOrEmpty(selectedDirectory))
            {
                Clipboard.SetText(selectedDirectory);
            }
        }

        private void addDirectoryToTargetList_Click(object sender, RoutedEventArgs e)
        {
            string path = Path.GetDirectoryName(ImagePath);
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            // Same separator form and history cap as browse_Click.
            if (!TargetDir.Items.Contains(path + Path.DirectorySeparatorChar))
            {
                if (TargetDir.Items.Count >= Properties.Settings.Default.MaxHistorySize)
                {
                    TargetDir.Items.RemoveAt(0);
                }
                TargetDir.Items.Add(path + Path.DirectorySeparatorChar);
                TargetDir.SelectedIndex = TargetDir.Items.Count - 1;
            }
        }

        /// <summary>
        /// Counts the files in the current image's folder that pass the extension filter and sums
        /// their sizes.
        /// </summary>
        private void directoryInfo_Click(object sender, RoutedEventArgs e)
        {
            string path = Path.GetDirectoryName(ImagePath);
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            try
            {
                long size = 0;
                int count = 0;
                foreach (string file in ExtensionMethods.EnumerateFiles(path, Properties.Settings.Default.SelectedExtensions))
                {
                    count++;
                    size += new FileInfo(file).Length;
                }
                // For example, 157,286,400 bytes are shown as "150.00 MB".
                Alerts.Info($"{path}{Environment.NewLine}{count} image files{Environment.NewLine}{size / 1024.0 / 1024.0:N2} MB");
            }
            catch (Exception exc)
            {
                Alerts.Error("Can not access selected path: " + exc.Message);
            }
        }

        #endregion

        #region ImageMenu

        private void detailView_Click(object sender, RoutedEventArgs e)
        {
            OpenDetailView();
        }

        /// <summary>
        /// A fully decoded bitmap is handed over through imgStruct; otherwise the viewer reopens
        /// the file by path with the current orientation.
        /// </summary>
        private void OpenDetailView()
        {
            if (imgStruct == null)
            {
                Alerts.Error("Image-structure is empty");
                return;
            }

            if (imgStruct.FullDecode && imgStruct.Bmp != null)
            {
                OpenDetailView(imgStruct.Orientation, null, imgStruct.Bmp);
            }
            else if (image.Source != null)
            {
                OpenDetailView(imgStruct.Orientation, ImagePath);
            }
        }

        /// <summary>
        /// bmp only chooses the constructor; that window is built from imgStruct, not from bmp.
        /// Each window is tracked until it starts closing.
        /// </summary>
        private void OpenDetailView(int orientation, string path = null, BitmapSource bmp = null)
        {
            try
            {
                DetailView window = null;
                if (bmp != null)
                {
                    window = new DetailView(imgStruct);
                }
                else if (!string.IsNullOrEmpty(path))
                {
                    window = new DetailView(path, orientation);
                }

                if (window == null)
                {
                    Alerts.Error("Can not show details for an unknown image");
                    return;
                }

                subWindowList.Add(window);
                window.Closing += (s, a) => { subWindowList.Remove(window); };
                window.Show();
            }
            catch (Exception exc)
            {
                Alerts.Error(exc);
            }
        }

        /// <summary>
        /// Does nothing while no image is shown. That includes window_Loaded setting the combo
        /// text, so tagOpt as read from the settings stays in place.
        /// </summary>
        private void exifReadOpt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (image.Source == null)
            {
                return;
            }

            // Compares the item's text in lower case; any unmatched text selects All.
            switch (((ComboBoxItem) exifReadOpt.SelectedItem).Content.ToString().ToLower())
            {
                case "selection":
                    tagOpt = TagReadingOptions.AllSelection;
                    break;

                case "basic":
                    tagOpt = TagReadingOptions.Basic;
                    break;

                case "none":
                    tagOpt = TagReadingOptions.None;
                    histogram.Set(0);
                    break;

                default:
                    tagOpt = TagReadingOptions.All;
                    break;
            }

            if (imgStruct != null)
            {
                imgStruct.RefreshExif(tagOpt);
                exif.ItemsSource = imgStruct.Exif;
            }
            else
            {
                var myImg = new ImageStruct();
                if (myImg.LoadImage(ImagePath, maxImageWidth, tagOpt))
                {
                    exif.ItemsSource = myImg.Exif;
                    if (myImg.Histogram != null)
                    {
                        histogram.SetDataSource(myImg.Histogram);
                    }
                }
            }

            // Clearing the cache makes the next image load with the new option instead of one
            // prefetched with the old one.
            imgCache.Clear();
        }

        /// <summary>
        /// After the dialog is confirmed, the tag list is rebuilt from the file on disk.
        /// </summary>
        private void editImageData_Click(object sender, RoutedEventArgs e)
        {
            var wnd = new EditExif(ImagePath) {Owner = this};
            if (wnd.ShowDialog() == true)
            {
                exif.ItemsSource = ImageStruct.BuildExifData(ImagePath, tagOpt);
            }
        }

        #endregion

        private void MailLogMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowMailLogs();
        }

        /// <summary>
        /// The mail log sits in the same folder as the Alerts log file and opens with its shell
        /// handler.
        /// </summary>
        public static void ShowMailLogs()
        {
            string directory = Path.GetDirectoryName(Alerts.LogFile);
            string logFile = Path.Combine(directory, Properties.Settings.Default.MailLogFilename);
            if (File.Exists(logFile))
            {
                System.Diagnostics.Process.Start(logFile);
                return;
            }
            Alerts.Warning("Mail log is empty");
        }

        private void reloadCrtDir_Click(object sender, RoutedEventArgs e)
        {
            LoadFileList();
        }

        private void checkForUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starts the updater from the exe folder and warns when it is not there.
                var updater = Path.Combine(Misc.ExeDirectory, "NorneRel.exe");
                if (File.Exists(updater))
                {
                    System.Diagnostics.Process.Start(updater);
                }
                else
                {
                    Alerts.Warning("Update check failed");
                }
            }
            catch (Exception exc)
            {
                Alerts.Error(exc);
            }
        }

        private void showQuickView_Click(object sender, RoutedEventArgs e)
        {
            // Quick view gets its own STA thread with its own dispatcher, so its thumbnail work
            // does not stall this window. Its callbacks are marshalled back with Dispatcher.Invoke
            // because they touch this window's controls.
            // This window's events are reached from here: the new thread may not touch them.
            var thread = new Thread(() =>
            {
                var quickView = new QuickView(directories.SelectedPath);
                // Ending the dispatcher when the quick view closes lets Dispatcher.Run return, so
                // the thread finishes.
                quickView.Closed += (sender2, e2) => quickView.Dispatcher.InvokeShutdown();
                // A jump navigates through the ImagePath setter on this window's thread and brings
                // this window to the front.
                quickView.OnJumpTo += s => Dispatcher.Invoke(new QuickView.JumpTo(p => { ImagePath = p; Activate(); }), s);
                quickView.OnDetailView += p => Dispatcher.Invoke(new QuickView.DetailView(photo => { OpenDetailView(photo.Rotation, photo.Source); }), p);
                quickView.Show();
                Dispatcher.Run();
            });
            // Dispatcher.FromThread returns null for a thread without a dispatcher, so a quick
            // view already closed is skipped. Each click adds another Closing handler.
            Closing += (sender2, e2) => Dispatcher.FromThread(thread)?.InvokeShutdown();
            // WPF windows need a single-threaded apartment thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void cropImage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cropping runs modally on the structure of the shown image.
                new CroppingWindow(imgStruct) {Owner = this}.ShowDialog();
            }
            catch (Exception exc)
            {
                Alerts.Error("Cropping falied: " + exc.Message);
            }
        }

        private void navigateToTargetDir_Click(object sender, RoutedEventArgs e)
        {
            if (TargetDir.Text.Length == 0)
            {
                Alerts.Error("Must select the destination Directory first");
                return;
            }

            if (!Directory.Exists(TargetDir.Text))
            {
                Alerts.Error($"Directory {TargetDir.Text} does not exist");
                return;
            }

            // TargetDir.Text ends in a separator, so the setter sees an empty file name and only
            // moves the tree to that folder.
            ImagePath = TargetDir.Text;
        }

        /// <summary>
        /// Same count and size report as directoryInfo_Click, for the target folder.
        /// </summary>
        private void targetdirectoryInfo_Click(object sender, RoutedEventArgs e)
        {
            if (TargetDir.Text.Length == 0)
            {
                Alerts.Error("Must select the destination Directory first");
                return;
            }

            if (!Directory.Exists(TargetDir.Text))
            {
                Alerts.Error($"Directory {TargetDir.Text} does not exist");
                return;
            }

            try
            {
                long size = 0;
                int count = 0;
                foreach (string file in ExtensionMethods.EnumerateFiles(TargetDir.Text, Properties.Settings.Default.SelectedExtensions))
                {
                    count++;
                    size += new FileInfo(file).Length;
                }
                Alerts.Info($"{TargetDir.Text}{Environment.NewLine}{count} image files{Environment.NewLine}{size / 1024.0 / 1024.0:N2} MB");
            }
            catch (Exception exc)
            {
                Alerts.Error("Can not access selected path: " + exc.Message);
            }
        }

        /// <summary>
        /// Saves the target history, then opens the upload preparation dialog modally for the
        /// current target text.
        /// </summary>
        private void prepareForUpload_Click(object sender, RoutedEventArgs e)
        {
            SaveTargetDirs();
            Properties.Settings.Default.Save();
            try
            {
                new PrepareForUpload(TargetDir.Text){Owner = this}.ShowDialog();
            }
            catch (Exception exc)
            {
                Alerts.Error(exc);
            }
        }

        public static bool JpgOnly()
        {
            // True when the filter has as many entries as the known JPEG extensions and every
            // entry is one of them.
            return Properties.Settings.Default.SelectedExtensions.Count == KnownExtensions.JpgExtensions.Count && Properties.Settings.Default.SelectedExtensions.Cast<string>().All(xt => KnownExtensions.JpgExtensions.Contains(xt));
        }

        /// <summary>
        /// Writes a changed rating into the file through ExifTool, refreshes the tag list, and
        /// stores it in the database in the background.
        /// </summary>
        private void ratingControl_OnRatingChanged()
        {
            if (imageIsLoading)
            {
                return;
            }

            try
            {
                int rating = ratingControl.RatingValue;
                directories.IgnoreChangeOf = ImagePath;

                // add to exif
                Exif.SetExifInto(ImagePath, "Rating", rating.ToString(), true);
                exif.ItemsSource = ImageStruct.BuildExifData(ImagePath, tagOpt);

                // add to database, for the picture rated even when another is shown by then
                string path = ImagePath;
                Task.Run(() =>
                {
                    // A successful database write is announced for that path; a failure is only
                    // logged, with no message to the user.
                    if (dbOps.SetRating(path, rating))
                    {
                        new ChangeNotificationSender().Send(path);
                    }
                    else
                    {
                        Alerts.Log("Can not set rating for " + path);
                    }
                });
            }
            catch (Exception exc)
            {
                Alerts.Error(exc);
                return;
            }
            finally
            {
                directories.IgnoreChangeOf = null;
            }

            // Shown after the file write succeeded, without waiting for the database task.
            ShowDoneHint("Rating saved");
        }

        /// <summary>
        /// The middle mouse button opens the detail view, as Alt+D does.
        /// </summary>
        private void Image_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Middle)
            {
                OpenDetailView();
            }
        }
    }
}
