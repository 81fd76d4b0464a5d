/*
 * Java runtime description kept on disk. It is loaded and saved through JsonUtil and built from a
 * RemoteJavaMeta after download.
 */
using System.IO;
using log4net;

namespace JavaLauncher.DTO {
    public class LocalJavaMeta : JavaMeta {

        private static ILog LOGGER = LogManager.GetLogger(typeof(LocalJavaMeta));

        public LocalJavaMeta() {
        }

        /// <summary>
        /// Copies only the seven shared JavaMeta fields. The remote entry's url and checksum are
        /// not kept, and nothing is validated here.
        /// </summary>
        public LocalJavaMeta(RemoteJavaMeta remote) {
            this.metaVersion = remote.metaVersion;
            this.name = remote.name;
            this.version = remote.version;
            this.displayVersion = remote.displayVersion;
            this.vendor = remote.vendor;
            this.platform = remote.platform;
            this.executable = remote.executable;
            LOGGER.Debug($"Created from remote {name}");
        }

        public static LocalJavaMeta Load(FileInfo file) {
            return JsonUtil.Load<LocalJavaMeta>(file);
        }

        public void Save(FileInfo file) {
            JsonUtil.Save(this, file);
        }
        
    }
}
