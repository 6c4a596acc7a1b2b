/*
 * Decodes one picture on a background task through a single reused ImageStruct. Load starts the
 * work and is ignored while a load is still running. IsSuccess and Clear both wait for a running
 * task before they read or reset the result.
 */
using System.Threading.Tasks;
using CyvaRia;

namespace PhotoSelector
{
    /// <summary>由MainWindow控制的遍历缓冲类</summary>
    class ImageCache
    {
        bool isSuccess; Task task;
        /// <summary>当前加载的图片和exif信息的结构体</summary>
        public ImageStruct ImageStruct { get { return imgStr; } }
        bool IsWorking { get { return task != null && !task.IsCompleted; } }
        /// <summary>当前加载的图片和exif信息的结构体是否加载成功了。如果IsWorking，则阻塞访问调用线程直至加载完成</summary>
        public bool IsSuccess { get { if (IsWorking) { task.Wait(); } return isSuccess; } }
        readonly ImageStruct imgStr = new ImageStruct(); // 目标加载器
        public ImageCache() { isSuccess = false; }

        /// <summary>异步加载路径为path的图片。如果正在处理别的图片将直接返回</summary>
        public void Load(string path, int maxImageWidth, MainWindow.TagReadingOptions tagOpt)
        {
            if (IsWorking) return;
            // LoadImage's result is written to isSuccess on the worker thread. freeze is passed as
            // true so the decoded bitmap can be read from other threads.
            task = Task.Factory.StartNew(() => isSuccess = ImageStruct.LoadImage(path, maxImageWidth, tagOpt, true));
        }

        /// <summary>等待线程结束，清空属性</summary>
        public void Clear()
        {
            if (IsWorking) task.Wait();
            isSuccess = false; ImageStruct.Unload();
        }
    }
}
