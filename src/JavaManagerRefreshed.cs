/*
 * Event data for JavaManager.Refreshed: the manager's live read-only runtime list, and the
 * exception that ended the refresh or null on success.
 */
using System;
using System.Collections.ObjectModel;

namespace JavaLauncher
{
	public class JavaManagerRefreshed : EventArgs
	{
		public readonly ReadOnlyCollection<JavaMetaSync> JavaList;

		public readonly System.Exception Error;

		protected internal JavaManagerRefreshed(ReadOnlyCollection<JavaMetaSync> syncList, System.Exception exception)
		{
			this.JavaList = syncList;
			this.Error = exception;
		}
	}
}
