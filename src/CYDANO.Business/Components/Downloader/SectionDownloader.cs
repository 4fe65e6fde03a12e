/*
 * Downloads one byte range of a URL on a BackgroundWorker and writes it into the target file at
 * its own offset, so several instances can fill one file. The worker raises GotResponse once
 * headers arrive, reports each read of up to 4096 bytes through ProgressChanged, and
 * WorkCompleated fires when it ends. After each chunk the worker waits on progressLock until
 * DownloadWorkerProgressChanged has run and pulsed, so it never reads more than one chunk ahead of
 * its listeners. Failures are stored in Exception instead of being thrown.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Threading;
using CYDANO.Business.Components.Downloader.Exceptions;
using CYDANO.Business.Helpers;
using CYDANO.Shared.Data.Downloader;
using CYDANO.Shared.Delegates.Callbacks;
using CYDANO.Shared.Delegates.EventHandlers;
using CYDANO.Shared.Interfaces;

namespace CYDANO.Business.Components.Downloader
{
	public class SectionDownloader : IAsync
	{
		#region Props

		#region Common

		private readonly string sourceUrl;

		private readonly string targetFileName;

		private readonly int sectionId;

		private readonly long start;

		private BackgroundWorker downloadWorker;

		private Exception exception;

		private SectionDownloaderCallback sectionDownloaderCallback;

		#endregion

		public int SectionId
		{
			get
			{
				return sectionId;
			}
		}

		public string SourceUrl
		{
			get
			{
				return sourceUrl;
			}
		}

		public string TargetFileName
		{
			get
			{
				return targetFileName;
			}
		}

		public SectionDownloaderCallback SectionDownloaderCallback
		{
			get
			{
				return sectionDownloaderCallback;
			}
			set
			{
				sectionDownloaderCallback = value;
			}
		}

		#endregion

		#region Events

		public event SectionDownloaderGotResponseHandler GotResponse;

		#endregion

		#region Constructors

		/// <summary>
		/// sectionId must be at least 1; start is both the first byte requested and the file offset
		/// this section writes from.
		/// </summary>
		public SectionDownloader(string sourceUrl, string targetFileName, int sectionId, long start)
		{
			if (string.IsNullOrEmpty(sourceUrl))
			{
				throw new ArgumentException("sourceUrl");
			}

			if (string.IsNullOrEmpty(targetFileName))
			{
				throw new ArgumentException("targetFileName");
			}

			if (sectionId < 1)
			{
				throw new ArgumentException("section");
			}

			this.sourceUrl = sourceUrl;
			this.targetFileName = targetFileName;
			this.sectionId = sectionId;			
			this.start = start;
		}

		#endregion

		#region Methods

		#region Common

		public void RunAsync()
		{
			downloadWorker = new BackgroundWorker();
			downloadWorker.WorkerSupportsCancellation = true;
			downloadWorker.WorkerReportsProgress = true;
			downloadWorker.ProgressChanged += DownloadWorkerProgressChanged;
			downloadWorker.RunWorkerCompleted += DownloadWorkerRunWorkerCompleted;
			downloadWorker.DoWork += DownloadWorkerDoWork;
			downloadWorker.RunWorkerAsync();
		}

		private readonly object progressLock = new object();

		private void DownloadWorkerDoWork(object sender, DoWorkEventArgs e)
		{
			var request = (HttpWebRequest)WebRequest.Create(sourceUrl);
			// Timeout is in milliseconds and covers getting the response, not reads from the
			// stream.
			request.Timeout = 50000;

			// Offset 0 sends no Range header and fetches the whole resource; any other start
			// requests bytes from start to the end.
			if (start != 0)
			{
				request.AddRange(start);
			}

			HttpWebResponse response = null;

			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
				/*
                Represents a response containing an HTTP error that is
                returned by a server. The exception is thrown by a call to
                the GetResponse() method. 
                */
			catch (WebException we)
			{
				// An HTTP error status arrives as a WebException; its response is closed and the
				// error is stored so that WorkCompleated reports failure.
				if (we.Response != null)
				{
					we.Response.Close();
				}

				exception = we;
				return;
			}

			var responseData = WebHelper.GetResponseData(request, response);

			// GotResponse runs on the worker thread, before any bytes are written.
			if (GotResponse != null)
			{
				GotResponse(this, sectionId, responseData);
			}

			// Only an explicit false aborts; an unknown answer lets the download go on.
			if ((responseData.ServerSupportsPartialContent.HasValue) && (!responseData.ServerSupportsPartialContent.Value))
			{
				// if the server does not support partial content, break the working thread
				response.Close();
				exception = new SectionDownloaderException("Server doesn't support Partial Content");
				return;
			}

			var responseStream = response.GetResponseStream();

			if (responseStream == null)
			{
				response.Close();
				exception = new SectionDownloaderException("Can't get response stream");
				return;
			}

			var bytesDownloadedInTotal = (long)0;

			var downloadedBytes = new byte[4096];
			int bytesDownloaded;

			try
			{
				do
				{
					bytesDownloaded = responseStream.Read(downloadedBytes, 0, downloadedBytes.Length);

					if (bytesDownloaded <= 0)
					{
						break;
					}

					// Each chunk lands at start plus the bytes written so far; for example, start
					// 1000 after 8192 bytes writes at 9192.
					FileProxy.WriteToFile(targetFileName, start + bytesDownloadedInTotal, downloadedBytes, bytesDownloaded);

					bytesDownloadedInTotal += bytesDownloaded;

					var percentsCompleated = responseData.ContentLength.HasValue ? (int?)Convert.ToInt32(MathHelper.GetPercents(bytesDownloadedInTotal, responseData.ContentLength.Value)) : null;

					// ReportProgress is issued while the lock is held, so the handler cannot enter
					// and pulse before Monitor.Wait releases it; the pulse then lets this thread
					// take the lock back and continue.
					lock (progressLock)
					{
						var doDownload = true;

						if (SectionDownloaderCallback != null)
						{
							// The callback can clear doDownload to stop this section after the
							// current chunk; it runs under the lock, before progress is reported.
							SectionDownloaderCallback(this, sectionId, bytesDownloadedInTotal, out doDownload);
						}

						var progressData = new SectionDownloadingProgress(sectionId, bytesDownloadedInTotal, percentsCompleated);

						((BackgroundWorker)sender).ReportProgress(-1, progressData);

						Monitor.Wait(progressLock);

						// Stopping this way leaves e.Cancel unset unless cancellation is also
						// pending, so the result counts as a success.
						if (!doDownload)
						{
							break;
						}
					}
				}
				while (!((BackgroundWorker)sender).CancellationPending);

				if (((BackgroundWorker)sender).CancellationPending)
				{
					e.Cancel = true;
				}
			}
			finally
			{
				// Runs on every exit, including exceptions from reads or file writes, which then
				// reach the completion handler as e.Error.
				responseStream.Close();
				response.Close();
			}
		}

		private void DownloadWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				exception = e.Error;
			}

			if (WorkCompleated != null)
			{
				// Success means not cancelled and no stored error, whether that error came from an
				// early return in the worker or from e.Error.
				var result = new SectionDownloadingResult(sectionId, !e.Cancelled && (exception == null), e.Cancelled);
				WorkCompleated(this, result);
			}
		}

		private void DownloadWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
		{
            var gotLock = false;
			try
			{
				// Blocks until the worker's Monitor.Wait has released the lock; Pulse then wakes
				// the worker, which resumes once this method exits.
				Monitor.Enter(progressLock, ref gotLock);

				if (ProgressChanged != null)
				{
						ProgressChanged(this, (SectionDownloadingProgress)e.UserState);	
				}

				Monitor.Pulse(progressLock);

			}
			finally
			{
                if (gotLock) Monitor.Exit(progressLock);
			}
		}

		public void CancelAsync()
		{
			// Does nothing if the worker was never started, has finished, or is already
			// cancelling.
			if (downloadWorker == null || !downloadWorker.IsBusy || downloadWorker.CancellationPending)
			{
				return;
			}
			downloadWorker.CancelAsync();
		}

		#endregion

		#endregion
		#region IAsync Members

		public event ProgressChangedHandler ProgressChanged;

		public event WorkCompleatedHandler WorkCompleated;

		public Exception Exception
		{
			get
			{
				return exception;
			}
			set
			{
				exception = value;
			}
		}

		#endregion
	}
}
