/*
 * Copies the photos of a source folder into a target folder, optionally resized, on a background
 * worker while this window shows progress and offers cancellation. The constructor prepares the
 * target folder and wires the worker's events. Loading the window starts the work, the cancel
 * button only requests a stop, and the completion handler reports the outcome and closes the
 * window. The worker and the completion handler share the processed-file queue and the counter,
 * which let a cancelled run undo its own copies.
 */
using CyvaRia;
using PhotoSelector.Properties;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace PhotoSelector {
  /// <summary>
  /// Interaction logic for PreparingForUpload.xaml
  /// </summary>
  public partial class PreparingForUpload : Window {
    private readonly string dirFolder;
    private readonly bool doResize;
    private readonly int imgSize;
    private readonly string targetDir;
    private readonly BackgroundWorker bgw = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
    /// <summary>
    /// Number of files copied in the current run; several threads write it in parallel mode, and
    /// the completion handler reads it to decide what a cancellation leaves behind.
    /// </summary>
    private int count;
    /// <summary>
    /// Source paths in the order they finished; a concurrent queue because parallel iterations add
    /// to it at the same time.
    /// </summary>
    private readonly ConcurrentQueue<string> processed = new ConcurrentQueue<string>();

    public PreparingForUpload(string dirFolder, string targetDir, bool doResize, int imgSize, bool clearTarget) {
      this.InitializeComponent();
      this.dirFolder = dirFolder;
      this.targetDir = targetDir;
      this.doResize = doResize;
      this.imgSize = imgSize;
      // An existing target is wiped only when clearTarget is set; otherwise its current files stay
      // and the new copies are added alongside them.
      if (Directory.Exists(targetDir)) {
        if (clearTarget) {
          Directory.Delete(targetDir, true);
          Directory.CreateDirectory(targetDir);
        }
      } else {
        Directory.CreateDirectory(targetDir);
      }
      this.bgw.DoWork += this.bgw_DoWork;
      this.bgw.ProgressChanged += this.bgw_ProgressChanged;
      this.bgw.RunWorkerCompleted += this.bgw_RunWorkerCompleted;
    }


    private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
      if (e.Cancelled) {
        // A count of zero means nothing was copied, so there is nothing to offer keeping.
        if (this.count > 0) {
          if (!Alerts.Ask("Cancelled, keep already processed photos?")) {
            try {
              // Only the photos this run put in the target folder are removed, so files that were
              // there before are left in place.
              foreach (var file in this.processed) {
                File.Delete(Path.Combine(this.targetDir, Path.GetFileName(file)));
              }
            } catch (Exception ex) {
              Alerts.Debug(ex);
            }
          }
        } else {
          Alerts.Warning("Cancelled");
        }
      } else if (e.Error != null) {
        Alerts.Debug(e.Error);
      } else if (e.Result != null && (bool)e.Result) {
        this.progress.Value = this.progress.Maximum;
        Alerts.Info("Done");
      }
      this.Close();
    }

    private void bgw_ProgressChanged(object sender, ProgressChangedEventArgs e) {
      this.progress.Value = e.ProgressPercentage;
    }

    /// <summary>
    /// Static, so the limit is fixed once for the type: the smaller of the setting and the core
    /// count, e.g. a setting of 16 on 4 cores gives 4.
    /// </summary>
    private static readonly ParallelOptions parallelOptions = new ParallelOptions {
      MaxDegreeOfParallelism = Math.Min(Settings.Default.MaxNrOfThreads, Environment.ProcessorCount)
    };

    private void bgw_DoWork(object sender, DoWorkEventArgs e) {
      try {
        e.Result = false;
        this.count = 0;
        // Zero is passed to PutInTargetDir when resizing is off.
        var longSize = this.doResize ? this.imgSize : 0;
        var unregLimitReached = false;
        var origFiles = this.dirFolder.EnumerateFiles(Settings.Default.SelectedExtensions, false).ToArray();
        const int unregisteredCount = 10;
        if (Settings.Default.UseParallelFileOperations) {
          Parallel.ForEach(origFiles, parallelOptions, (file, loopState) => {
            if (this.bgw.CancellationPending) {
              loopState.Stop();
              return;
            }
            PhotoOps.PutInTargetDir(this.targetDir, file, longSize);
            this.processed.Enqueue(file);
            Interlocked.Increment(ref this.count);
            // Integer percentage of files done, e.g. 3 of 8 files gives 300 / 8 = 37.
            this.bgw.ReportProgress(100 * this.count / origFiles.Length);
            // Without registration the run ends once the count reaches ten; Stop keeps new
            // iterations from starting.
            if (!MainWindow.IsRegistered && this.count >= unregisteredCount) {
              unregLimitReached = true;
              loopState.Stop();
            }
          });
        } else {
          foreach (var file in origFiles) {
            if (this.bgw.CancellationPending) {
              break;
            }
            PhotoOps.PutInTargetDir(this.targetDir, file, longSize);
            this.processed.Enqueue(file);
            ++this.count;
            this.bgw.ReportProgress(100 * this.count / origFiles.Length);
            if (!MainWindow.IsRegistered && this.count >= unregisteredCount) {
              unregLimitReached = true;
              break;
            }
          }
        }
        // The loops only leave early, so the pending request is turned into a cancelled result
        // here.
        if (this.bgw.CancellationPending) {
          e.Cancel = true;
          return;
        }
        if (unregLimitReached) {
          Alerts.Warning("Unregistered version limit reached");
          return;
        }
        e.Result = true;
      } catch (Exception ex) {
        Alerts.Error("Error: " + ex.Message);
      }
    }

    private void cancel_Click(object sender, RoutedEventArgs e) {
      // Only requests a stop; the file being copied finishes first, because the loops check the
      // flag before each next file.
      this.bgw.CancelAsync();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e) {
      this.bgw.RunWorkerAsync();
    }

    private void Window_Closing(object sender, CancelEventArgs e) {
      this.bgw.Dispose();
    }
  }
}
