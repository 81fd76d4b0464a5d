/*
 * Execute deletes the runtime's folder under the manager's lock. Any failure to delete becomes a
 * CannotUninstallJre AppException. The manager is refreshed only after the delete succeeds, and
 * the lock is released either way.
 */
using System.IO;
using JavaLauncher.Exception;
using log4net;

namespace JavaLauncher.Task {

    /// <summary>
    /// Deletes an installed runtime's folder.
    /// </summary>
    public class JavaRemoveTask {

        private static ILog LOGGER = LogManager.GetLogger(typeof(JavaRemoveTask));

        public readonly JavaManager Manager;
        public readonly string Name;

        protected internal JavaRemoveTask(JavaManager manager, string name) {
            Manager = manager;
            Name = name;
        }

        /// <exception cref="AppException">CannotUninstallJre</exception>
        public void Execute() {
            Manager.AcquireLock("remove " + Name);
            try {
                string dir = Path.Combine(Manager.Dir.FullName, Name);
                LOGGER.Info("Removing " + dir);
                try {
                    // The recursive delete removes the unpacked files together with digest.json
                    // and meta.json, which JavaInstallTask saves in this same folder.
                    Directory.Delete(dir, true);
                } catch(System.Exception e) {
                    LOGGER.Error("Cannot remove " + dir, e);
                    throw new AppException("CannotUninstallJre", Name, e.Message);
                }
                Manager.Refresh();
            } finally {
                Manager.ReleaseLock();
            }
        }
    }
}
