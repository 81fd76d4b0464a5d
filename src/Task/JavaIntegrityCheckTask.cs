using System.Collections.Generic;
using System.IO;
using JavaLauncher.DTO;
using log4net;

namespace JavaLauncher.Task {

    /// <summary>
    /// Checks an installed runtime against the digests that its install saved: each listed file
    /// must exist with its size and, unless fast, with its SHA-256.
    /// </summary>
    public class JavaIntegrityCheckTask {

        private static ILog LOGGER = LogManager.GetLogger(typeof(JavaIntegrityCheckTask));

        /// <summary>
        /// The digest list's file name, beside meta.json in the runtime's folder.
        /// </summary>
        public static readonly string DigestFile = "digest.json";

        public readonly JavaManager Manager;
        public readonly string Name;
        public readonly bool Fast;

        protected internal JavaIntegrityCheckTask(JavaManager manager, string name, bool fast) {
            Manager = manager;
            Name = name;
            Fast = fast;
        }

        /// <summary>
        /// A digest list that cannot be loaded fails the check as a whole, named by its file.
        /// </summary>
        public JavaIntegrityCheckTaskComplete Execute() {
            Manager.AcquireLock("check " + Name);
            try {
                string dir = Path.Combine(Manager.Dir.FullName, Name);
                List<string> failed = new List<string>();
                JavaDigestMetaList digests;
                try {
                    digests = JsonUtil.Load<JavaDigestMetaList>(new FileInfo(Path.Combine(dir, DigestFile)));
                } catch(System.Exception e) {
                    LOGGER.Warn("No valid digest list for " + Name, e);
                    failed.Add(DigestFile);
                    return new JavaIntegrityCheckTaskComplete(Name, failed);
                }
                foreach(JavaDigestMeta digest in digests.list) {
                    FileInfo file = new FileInfo(Path.Combine(dir, digest.name));
                    if(!Util.FileExists(file) || file.Length != digest.size
                        || (!Fast && !Sha256Hash.CompareSha256(Sha256Hash.ComputeSha256Hash(file), digest.sha256))) {
                        LOGGER.Warn("Integrity check failed: " + file.FullName);
                        failed.Add(digest.name);
                    }
                }
                return new JavaIntegrityCheckTaskComplete(Name, failed);
            } finally {
                Manager.ReleaseLock();
            }
        }
    }
}
