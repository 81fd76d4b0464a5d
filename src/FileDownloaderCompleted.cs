/*
 * Outcome of one download: Cancelled and Error as reported, and Completed true only when neither
 * happened.
 */
using System;

namespace JavaLauncher
{
	public class FileDownloaderCompleted : EventArgs
	{
		public readonly bool Completed;

        public readonly bool Cancelled;

        public readonly System.Exception Error;

		protected internal FileDownloaderCompleted(bool cancelled, System.Exception error)
		{
			this.Cancelled = cancelled;
			this.Error = error;
			this.Completed = !cancelled && error == null;
		}
	}
}
