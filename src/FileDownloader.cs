/*
 * Downloads one URL to a file through an asynchronous WebClient transfer, checks the file against
 * an optional SHA-256 hash, and reports progress and the outcome through events and the Result
 * property. Start begins the transfer. The WebClient completion handler builds a
 * FileDownloaderCompleted, raises Completed, then stores it in Result, which Join polls from the
 * calling thread. DownloadAny drives this for a set of mirror URLs, moving to the next one until
 * one completes or the download is cancelled.
 */
using log4net;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;

namespace JavaLauncher
{
	public class FileDownloader : IDisposable, ICancellable
	{
		private static ILog LOGGER;

		public readonly System.Uri InputUri;

		public readonly FileInfo OutputFile;

		public readonly string ExpectedHash;

		private readonly WebClient WebClient;

		/// <summary>
		/// Set by Start so that Join does not start a second transfer; it stays false if Start
		/// throws on a busy client.
		/// </summary>
		private bool started;

		/// <summary>
		/// Null until the completion handler runs; Join treats the first non-null value as the end
		/// of the download.
		/// </summary>
		public FileDownloaderCompleted Result
		{
			get;
			private set;
		}

		static FileDownloader()
		{
			FileDownloader.LOGGER = LogManager.GetLogger(typeof(FileDownloader));
		}

		public FileDownloader(string url, string expectedHash, FileInfo destination)
		{
			if (string.IsNullOrEmpty(url))
			{
				throw new ArgumentException("null or empty", "url");
			}
			// Only absolute URIs pass, so a relative path such as files/a.zip is rejected here.
			if (!System.Uri.TryCreate(url, UriKind.Absolute, out this.InputUri))
			{
				throw new ArgumentException(string.Concat("invalid: ", url), "url");
			}
			// A null hash turns off verification in CheckSha256; a non-null hash must pass
			// Sha256Hash.IsSha256Hash.
			if (expectedHash != null && !Sha256Hash.IsSha256Hash(expectedHash))
			{
				throw new ArgumentException(string.Concat("invalid: ", expectedHash), "expectedHash");
			}
			this.ExpectedHash = expectedHash;
			if (destination == null)
			{
				throw new ArgumentNullException("destination");
			}
			this.OutputFile = destination;
			// The completion handler disposes this client, so one downloader serves exactly one
			// transfer.
			this.WebClient = new WebClient();
			this.WebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.WebClient_DownloadProgressChanged);
			this.WebClient.DownloadFileCompleted += new AsyncCompletedEventHandler(this.WebClient_DownloadFileCompleted);
		}

		public void Cancel()
		{
			FileDownloader.LOGGER.Debug("Cancelled async");
			// Cancellation is asynchronous: the completion handler still runs and stores a
			// cancelled result, and that is what lets Join return.
			this.WebClient.CancelAsync();
		}

		private void CheckSha256()
		{
			if (this.ExpectedHash == null)
			{
				return;
			}
			// Hashes the file as written to disk, which is why this runs only from the completion
			// handler.
			string actualHash = Sha256Hash.ComputeSha256Hash(this.OutputFile);
			if (!Sha256Hash.CompareSha256(actualHash, this.ExpectedHash))
			{
				throw new InvalidDataException(string.Concat("Invalid checksum. Expected: ", this.ExpectedHash, ", got: ", actualHash));
			}
		}

		/// <summary>
		/// Tries the URLs in random order until one gives the file with the expected hash, and
		/// returns the last outcome; a cancelled download ends the tries. Each downloader is handed
		/// to started before it runs, to follow or cancel it.
		/// </summary>
		public static FileDownloaderCompleted DownloadAny(System.Uri[] urls, string expectedHash, FileInfo destination, Action<FileDownloader> started)
		{
			// Stays null when urls is empty, and the caller then receives null.
			FileDownloaderCompleted result = null;
			// Works on a shuffled copy, so mirrors are tried in a different order on each call
			// while the caller's array keeps its order.
			foreach (System.Uri url in Util.RandomizeArray(urls))
			{
				using (FileDownloader downloader = new FileDownloader(url.AbsoluteUri, expectedHash, destination))
				{
					// The callback gets the downloader before it starts, so it can attach
					// ProgressChanged or keep a reference in order to call Cancel.
					started(downloader);
					result = downloader.Join();
				}
				// A failed attempt, whether a network error or a hash mismatch, moves on to the
				// next URL; success or cancellation ends the loop.
				if (result.Completed || result.Cancelled)
				{
					break;
				}
			}
			return result;
		}

		public void Dispose()
		{
			FileDownloader.LOGGER.Debug("Disposed");
			this.WebClient.Dispose();
		}

		/// <summary>
		/// Starts the download unless Start has, then polls once a second until a result is set;
		/// blocks indefinitely if completion never arrives.
		/// </summary>
		public FileDownloaderCompleted Join()
		{
			if (!this.started)
			{
				this.Start();
			}
			while (this.Result == null)
			{
				Thread.Sleep(1000);
			}
			return this.Result;
		}

		public void Start()
		{
			FileDownloader.LOGGER.Debug("File downloading started: " + this.InputUri + " -> " + this.OutputFile.FullName);
			// Refuses a second Start while this client's transfer is still running.
			if (this.WebClient.IsBusy)
			{
				throw new InvalidOperationException("WebClient is busy");
			}
			this.WebClient.DownloadFileAsync(this.InputUri, this.OutputFile.FullName);
			this.started = true;
		}

		private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			this.WebClient.Dispose();
			System.Exception error = null;
			if (e.Cancelled)
			{
				error = new OperationCanceledException();
			}
			if (e.Error == null)
			{
				try
				{
					this.CheckSha256();
				}
				catch (System.Exception exception)
				{
					error = exception;
				}
			}
			else
			{
				error = e.Error;
			}
			// Completed is true only when the transfer was not cancelled and no error was
			// recorded, including a checksum failure from CheckSha256.
			FileDownloaderCompleted fileDownloaderCompleted = new FileDownloaderCompleted(e.Cancelled, error);
			// The handler is copied to a local first, so an unsubscribe between the null check and
			// the call cannot leave it null.
			EventHandler<FileDownloaderCompleted> eventHandler = this.Completed;
			if (eventHandler != null)
			{
				eventHandler(this, fileDownloaderCompleted);
			}
			// Result is set only after the Completed handlers return, so Join cannot return before
			// they have run.
			this.Result = fileDownloaderCompleted;
			if (fileDownloaderCompleted.Completed)
			{
				FileDownloader.LOGGER.Info("Downloaded successfully: " + this.InputUri + " -> " + this.OutputFile.FullName);
				return;
			}
			if (fileDownloaderCompleted.Cancelled)
			{
				FileDownloader.LOGGER.Info(string.Concat("Cancelled: ", this.InputUri));
				return;
			}
			FileDownloader.LOGGER.Error("Failed to download: " + this.InputUri + " -> " + this.OutputFile.FullName, fileDownloaderCompleted.Error);
		}

		private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			// Passes the WebClient figures on unchanged; with no subscriber, no event object is
			// created.
			EventHandler<FileDownloaderProgressChanged> eventHandler = this.ProgressChanged;
			if (eventHandler == null)
			{
				return;
			}
			eventHandler(this, new FileDownloaderProgressChanged(e.ProgressPercentage, e.BytesReceived, e.TotalBytesToReceive));
		}

		public event EventHandler<FileDownloaderCompleted> Completed;

		public event EventHandler<FileDownloaderProgressChanged> ProgressChanged;
	}
}
