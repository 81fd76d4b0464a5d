/*
 * Execute holds the manager's lock for the whole install, including the final check. It raises
 * Started once the runtime is found in the update information, forwards the downloader's progress
 * as ProgressChanged, and raises Succeeded only when the check finds nothing wrong. The archive
 * lives in a temporary file between the download and unpack steps. Cancel may run on another
 * thread while Execute is running; the two share only the downloader and cancelled fields.
 */
using System;
using System.IO;
using JavaLauncher.DTO;
using JavaLauncher.Exception;
using log4net;

namespace JavaLauncher.Task {

    /// <summary>
    /// Installs a remote runtime of the manager's update information: downloads its archive,
    /// unpacks it into Dir/name with the digest of every file, saves its meta.json, then checks
    /// it in full.
    /// </summary>
    public class JavaInstallTask : ICancellable {

        private static ILog LOGGER = LogManager.GetLogger(typeof(JavaInstallTask));

        public readonly JavaManager Manager;
        public readonly string Name;

        /// <summary>
        /// Set only while DownloadAny is running, so that Cancel reaches the download that is
        /// running at that moment.
        /// </summary>
        private volatile FileDownloader downloader;
        private volatile bool cancelled;

        public event EventHandler<JavaInstallTaskStart> Started;
        public event EventHandler<FileDownloaderProgressChanged> ProgressChanged;
        public event EventHandler<JavaInstallTaskSuccess> Succeeded;

        protected internal JavaInstallTask(JavaManager manager, string name) {
            Manager = manager;
            Name = name;
        }

        /// <summary>
        /// Cancels the running download; a Cancel that comes before the download has started
        /// still stops the task before it unpacks.
        /// </summary>
        public void Cancel() {
            cancelled = true;
            FileDownloader running = downloader;
            if(running != null) {
                running.Cancel();
            }
        }

        /// <exception cref="AppException">CannotDownloadJre, CannotInstallJre</exception>
        /// <exception cref="AppInterruptedException">when the download is cancelled</exception>
        public JavaInstallTaskResult Execute() {
            Manager.AcquireLock("install " + Name);
            try {
                RemoteJavaMeta remote;
                // With no update information, or no entry of this name, the task fails before
                // anything is downloaded and before Started is raised.
                if(Manager.UpdateMeta == null || !Manager.UpdateMeta.java.list.TryGetValue(Name, out remote)) {
                    throw new AppException("CannotDownloadJre", Name, "not in the update information");
                }
                Started?.Invoke(this, new JavaInstallTaskStart(Name));
                // The finally deletes the temporary archive whether the download or unpack
                // succeeded or threw.
                FileInfo archive = new FileInfo(Path.GetTempFileName());
                try {
                    Download(remote, archive);
                    Unpack(remote, archive);
                } finally {
                    archive.Delete();
                }
                Manager.Refresh();
                JavaIntegrityCheckTaskComplete check = Manager.GetValidateTask(Name, false).Execute();
                // A failed check is returned as a result that holds the failed files, not thrown;
                // Succeeded is then not raised.
                if(!check.Intact) {
                    return new JavaInstallTaskResult(check);
                }
                LocalJavaMeta local = Manager.GetByName(Name).Local;
                Succeeded?.Invoke(this, new JavaInstallTaskSuccess(Name, local));
                return new JavaInstallTaskResult(local);
            } finally {
                Manager.ReleaseLock();
            }
        }

        private void Download(RemoteJavaMeta remote, FileInfo archive) {
            // The callback gets each downloader as it starts, so a Cancel can reach it and its
            // progress reaches this task's ProgressChanged with the task as sender.
            FileDownloaderCompleted result = FileDownloader.DownloadAny(remote.url, remote.checksum, archive, started => {
                downloader = started;
                started.ProgressChanged += (sender, e) => ProgressChanged?.Invoke(this, e);
            });
            // Cleared once DownloadAny returns. The cancelled flag is checked as well, because a
            // Cancel that came before any downloader started would not show in result.Cancelled.
            downloader = null;
            if(cancelled || result.Cancelled) {
                throw new AppInterruptedException();
            }
            if(!result.Completed) {
                throw new AppException("CannotDownloadJre", Name, Util.ToString(result.Error));
            }
        }

        /// <summary>
        /// A failed unpack into an empty folder removes what it wrote, so that a later install finds
        /// the folder empty again.
        /// </summary>
        private void Unpack(RemoteJavaMeta remote, FileInfo archive) {
            DirectoryInfo dir = new DirectoryInfo(Path.Combine(Manager.Dir.FullName, Name));
            // Taken before extraction, so a folder that already held files is left in place on
            // failure.
            bool wasEmpty = Util.IsDirectoryEmpty(dir);
            try {
                JavaDigestMetaList digests = new JavaDigestMetaList();
                // Each entry is hashed as it lies on disk after extraction, so the digest list
                // matches exactly what the integrity check will read.
                UnZipper.Extract(archive, dir, entry => {
                    FileInfo file = new FileInfo(Path.Combine(dir.FullName, entry));
                    digests.list.Add(new JavaDigestMeta {
                        name = entry, sha256 = Sha256Hash.ComputeSha256Hash(file), size = file.Length
                    });
                });
                JsonUtil.Save(digests, new FileInfo(Path.Combine(dir.FullName, JavaIntegrityCheckTask.DigestFile)));
                remote.Save(new FileInfo(Path.Combine(dir.FullName, "meta.json")));
            } catch(System.Exception e) {
                LOGGER.Error("Cannot install " + Name, e);
                if(wasEmpty && Util.DirExists(dir)) {
                    dir.Delete(true);
                }
                // Any failure in extracting, hashing or saving becomes CannotInstallJre carrying
                // the underlying message.
                throw new AppException("CannotInstallJre", Name, e.Message);
            }
        }
    }
}
