/*
 * Fills an observable list of PhotoThumbnail items, either from a file list named by path or from
 * the files under that folder whose extensions match the SelectedExtensions setting. Setting Path
 * or Recursive rebuilds the whole list, and so does the two-argument constructor. The empty
 * constructor leaves the list empty.
 */
using System;
using System.Collections.ObjectModel;
using CyvaRia;
using PhotoTools;

namespace PhotoSelector
{
    /// <summary>给DataGrid用的Observable Collection，会展开path，查找符合配置里的后缀名的文件，并可选是否递归</summary>
    public class PhotoCollection : ObservableCollection<PhotoThumbnail>
    {
        public PhotoCollection() { }
        public PhotoCollection(string path, bool recursive = false)
        {
            this.path = path; this.recursive = recursive;
            Update();
        }

        string path; public string Path { get { return path; } set { path = value; Update(); } }
        bool recursive; public bool Recursive { get { return recursive; } set { recursive = value; Update(); } }

        /// <summary>根据当前设定的路径、后缀名、是否递归重建Observable Collection</summary>
        private void Update()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            // The list is emptied first, so every rebuild starts from nothing rather than merging
            // with the old items.
            this.Clear();
            try
            {
                if (FileList.IsFileList(path))
                    foreach (var item in new FileList(path, true))
                        Add(new PhotoThumbnail(item));
                else
                    foreach (var item in path.EnumerateFiles(Properties.Settings.Default.SelectedExtensions, recursive))
                        Add(new PhotoThumbnail(item));
            }
            catch (Exception e) { Alerts.Debug(e); }
        }
    }
}
