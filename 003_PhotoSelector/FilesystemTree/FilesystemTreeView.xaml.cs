using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace FilesystemTree
{
	/// <summary>
	/// Folder tree of the file system. Folders load their subfolders when first expanded; files
	/// matching VirtualFolderFilter show as virtual folders inside their folder. Each item's Tag
	/// is a DirectoryInfo, or a FileInfo for a virtual folder.
	/// </summary>
	public partial class FilesystemTreeView : UserControl
	{
		// Placeholder child that gives an unloaded folder its expander.
		private const string Dummy = "...";

		private StringCollection extensions;
		private FileSystemWatcher watcher;

		/// <summary>
		/// Raised when an item gets selected, by the user or by setting SelectedPath.
		/// </summary>
		public event Action OnSelectedItemChanged;

		/// <summary>
		/// Raised on the control's thread when a watched file in the selected folder changes.
		/// </summary>
		public event Action OnFilesystemChanged;

		/// <summary>
		/// Raised when a folder can not be read or watched.
		/// </summary>
		public event Action<Exception> OnError;

		/// <summary>
		/// File pattern (e.g. "*.lst") of files shown as virtual folders. Set it before Initialize.
		/// </summary>
		public string VirtualFolderFilter { get; set; }

		/// <summary>
		/// Full path whose changes raise no OnFilesystemChanged, null for none.
		/// </summary>
		public string IgnoreChangeOf { get; set; }

		// Kept apart from the tree so that other threads (quick view, the rating task) may read it.
		private string selectedPath;

		public FilesystemTreeView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Fills the tree with the file system's roots.
		/// </summary>
		public void Initialize()
		{
			tree.Items.Clear();
			foreach (var drive in Directory.GetLogicalDrives())
				tree.Items.Add(CreateItem(new DirectoryInfo(drive), drive));
		}

		/// <summary>
		/// True when the selected item is a virtual folder (a file matching VirtualFolderFilter).
		/// </summary>
		public bool IsSelectedPathVirtual => (tree.SelectedItem as TreeViewItem)?.Tag is FileInfo;

		/// <summary>
		/// Full path of the selected folder or virtual folder. Setting it expands the tree down to
		/// that path and selects it; a part that is not found selects the deepest item found.
		/// </summary>
		public string SelectedPath
		{
			get { return selectedPath; }
			set
			{
				if (string.IsNullOrEmpty(value))
					return;
				var root = Path.GetPathRoot(value);
				var item = FindChild(tree.Items, root);
				if (item == null)
					return;
				var parts = value.Substring(root.Length).Split(new[] {Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar}, StringSplitOptions.RemoveEmptyEntries);
				foreach (var part in parts)
				{
					var loadedNow = Fill(item);
					var path = Path.Combine(((FileSystemInfo)item.Tag).FullName, part);
					var child = FindChild(item.Items, path);
					if (child == null && !loadedNow && item.Tag is DirectoryInfo)
					{
						// The folder may have been made after this item was loaded: load it again.
						item.Items.Clear();
						item.Items.Add(Dummy);
						Fill(item);
						child = FindChild(item.Items, path);
					}
					if (child == null)
						break;
					item.IsExpanded = true;
					item = child;
				}
				item.IsSelected = true;
				Dispatcher.BeginInvoke(new Action(item.BringIntoView), DispatcherPriority.Loaded);
			}
		}

		/// <summary>
		/// Sets the extensions (upper-case, like ".JPG") whose changes in the selected folder raise
		/// OnFilesystemChanged.
		/// </summary>
		public void SetExtensionToWatch(StringCollection ext)
		{
			extensions = ext;
			Watch();
		}

		private static TreeViewItem CreateItem(FileSystemInfo info, string header)
		{
			var item = new TreeViewItem {Header = header, Tag = info};
			if (info is DirectoryInfo)
				item.Items.Add(Dummy);
			return item;
		}

		private static TreeViewItem FindChild(ItemCollection items, string path)
		{
			return items.OfType<TreeViewItem>().FirstOrDefault(i =>
				string.Equals(((FileSystemInfo)i.Tag).FullName.TrimEnd('\\', '/'), path.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase));
		}

		// Replaces the dummy child with the folder's subfolders and virtual folders; false when
		// the folder was loaded before.
		private bool Fill(TreeViewItem item)
		{
			if (item.Items.Count != 1 || !Dummy.Equals(item.Items[0]))
				return false;
			item.Items.Clear();
			var dir = (DirectoryInfo)item.Tag;
			try
			{
				foreach (var sub in dir.GetDirectories().OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase))
					item.Items.Add(CreateItem(sub, sub.Name));
				if (!string.IsNullOrEmpty(VirtualFolderFilter))
					foreach (var file in dir.GetFiles(VirtualFolderFilter).OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
						item.Items.Add(CreateItem(file, file.Name));
			}
			catch (Exception e)
			{
				OnError?.Invoke(e);
			}
			return true;
		}

		// Watches the selected folder; a virtual folder or no selection watches nothing.
		private void Watch()
		{
			watcher?.Dispose();
			watcher = null;
			var dir = (tree.SelectedItem as TreeViewItem)?.Tag as DirectoryInfo;
			if (dir == null || extensions == null)
				return;
			try
			{
				watcher = new FileSystemWatcher(dir.FullName);
				watcher.Created += watcher_Changed;
				watcher.Deleted += watcher_Changed;
				watcher.Changed += watcher_Changed;
				watcher.Renamed += watcher_Changed;
				watcher.EnableRaisingEvents = true;
			}
			catch (Exception e)
			{
				OnError?.Invoke(e);
			}
		}

		private bool IsWatched(string path)
		{
			return !string.Equals(path, IgnoreChangeOf, StringComparison.OrdinalIgnoreCase) &&
				extensions.Cast<string>().Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);
		}

		// Runs on a worker thread; hands the event over to the control's thread.
		private void watcher_Changed(object sender, FileSystemEventArgs e)
		{
			if (IsWatched(e.FullPath) || (e is RenamedEventArgs r && IsWatched(r.OldFullPath)))
				Dispatcher.BeginInvoke(new Action(() => OnFilesystemChanged?.Invoke()));
		}

		private void tree_Expanded(object sender, RoutedEventArgs e)
		{
			Fill((TreeViewItem)e.OriginalSource);
		}

		private void tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			selectedPath = ((tree.SelectedItem as TreeViewItem)?.Tag as FileSystemInfo)?.FullName;
			Watch();
			OnSelectedItemChanged?.Invoke();
		}

		// Focus() on the control (Escape in the main window) moves on to the selected item.
		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);
			if (e.NewFocus == this)
				((UIElement)tree.SelectedItem ?? tree).Focus();
		}
	}
}
