/*
 * Event arguments for a Java install task: one carries the task name when it starts, the other the
 * name and resulting LocalJavaMeta on success. The constructors are protected internal, so code
 * outside the assembly can create these only by subclassing.
 */
using System;
using JavaLauncher.DTO;

namespace JavaLauncher.Task {
    
    public class JavaInstallTaskStart : EventArgs {
        public readonly string Name;

        protected internal JavaInstallTaskStart(string name) {
            Name = name;
        }
    }

    public class JavaInstallTaskSuccess : EventArgs {
        public readonly string Name;
        public readonly LocalJavaMeta Result;

        protected internal JavaInstallTaskSuccess(string name, LocalJavaMeta meta) {
            Name = name;
            Result = meta;
        }
    }
}
