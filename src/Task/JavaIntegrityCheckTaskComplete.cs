using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JavaLauncher.Task {

    /// <summary>
    /// Outcome of an integrity check: the runtime is intact when no file failed.
    /// </summary>
    public class JavaIntegrityCheckTaskComplete : EventArgs {
        public readonly string Name;
        public readonly ReadOnlyCollection<string> FailedFiles;

        protected internal JavaIntegrityCheckTaskComplete(string name, IList<string> failedFiles) {
            Name = name;
            FailedFiles = new ReadOnlyCollection<string>(failedFiles);
        }

        public bool Intact {
            get { return FailedFiles.Count == 0; }
        }
    }
}
