/*
 * Pairs a local Java description with a remote one so that callers can read either through one
 * object. Each constructor needs one non-null side. SetRemote can attach or replace the remote
 * side later. Any and Name prefer the local side and fall back to the remote.
 */
using JavaLauncher.DTO;
using System;

namespace JavaLauncher
{
    /// <summary>
    /// Wrapper class to synchronize local & remote Java stuff in one place.
    /// </summary>
    public class JavaMetaSync
    {
        /// <summary>
        /// Get any available source.
        /// </summary>
        public JavaMeta Any
        {
            get
            {
                // Local wins when both sides are set. The cast gives the conditional the common
                // type JavaMeta.
                return Local != null ? (JavaMeta)Local : Remote;
            }
        }

        public LocalJavaMeta Local { get; private set; }

        /// <summary>
        /// Name from either local or remote.
        /// </summary>
        public string Name
        {
            get
            {
                JavaMeta any = Any;
                // With the shown constructors and SetRemote, at least one side is set, so Any is
                // non-null here.
                return any == null ? null : any.name;
            }
        }

        public RemoteJavaMeta Remote { get; private set; }

        public JavaMetaSync(LocalJavaMeta localJavaMeta)
        {
            if (localJavaMeta == null)
            {
                throw new ArgumentNullException("localJavaMeta");
            }
            Local = localJavaMeta;
        }

        public JavaMetaSync(RemoteJavaMeta remoteJavaMeta)
        {
            if (remoteJavaMeta == null)
            {
                throw new ArgumentNullException("remoteJavaMeta");
            }
            Remote = remoteJavaMeta;
        }

        public bool HasRemote()
        {
            return Remote != null;
        }

        public bool IsInstalled()
        {
            return Local != null;
        }

        public void SetRemote(RemoteJavaMeta remoteJavaMeta)
        {
            // Clearing Remote is allowed only when Local exists, so the object never ends up with
            // both sides null.
            if (remoteJavaMeta == null && Local == null)
            {
                throw new ArgumentNullException();
            }
            Remote = remoteJavaMeta;
        }
    }
}
