/*
 * Outcome of a Java install: either success with the installed LocalJavaMeta, or failure holding
 * the integrity check result.
 */
using JavaLauncher.DTO;

namespace JavaLauncher.Task {
    public class JavaInstallTaskResult {

        public readonly bool Success;
        public readonly LocalJavaMeta LocalJavaMeta;
        public readonly JavaIntegrityCheckTaskComplete CheckTaskResult;

        protected internal JavaInstallTaskResult(LocalJavaMeta localJavaMeta) {
            LocalJavaMeta = localJavaMeta;
            Success = true;
        }

        /// <summary>
        /// Success stays false and LocalJavaMeta stays null here, while the other constructor
        /// leaves CheckTaskResult null.
        /// </summary>
        protected internal JavaInstallTaskResult(JavaIntegrityCheckTaskComplete checkTaskResult) {
            CheckTaskResult = checkTaskResult;
        }
    }
}
