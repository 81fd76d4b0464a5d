/*
 * Immutable progress snapshot sent with FileDownloader.ProgressChanged, carrying the WebClient's
 * percentage, the bytes received so far and the expected total.
 */
using System;

namespace JavaLauncher
{
	public class FileDownloaderProgressChanged : EventArgs
	{
		public long BytesReceived
		{
			get;
			private set;
		}

		public int ProgressPercentage
		{
			get;
			private set;
		}

		public long TotalBytesToReceive
		{
			get;
			private set;
		}

		protected internal FileDownloaderProgressChanged(int progressPercentage, long bytesReceived, long totalBytesToReceive)
		{
			this.BytesReceived = bytesReceived;
			this.ProgressPercentage = progressPercentage;
			this.TotalBytesToReceive = totalBytesToReceive;
		}
	}
}
