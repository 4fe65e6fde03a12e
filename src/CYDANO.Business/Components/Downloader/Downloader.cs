/*
 * Downloads one URL into one file by running up to maxSectionsCount SectionDownloader workers,
 * each writing its own byte range of the same file through FileProxy. A fresh run starts one
 * section at offset 0, and its response supplies the content length. Further sections are then
 * added once the server is known to accept partial content. Progress, completion and the per-write
 * callback from every section are handled under one lock, and the overall result is decided when
 * no section is left running. A DownloadingResult from an earlier run can be passed back in to
 * resume from its recorded sections, and the constructor may ask the user before it restarts or
 * overwrites.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;

namespace CYDANO.Business.Components.Downloader
{
    using Exceptions;
    using Helpers;

    using Shared.Data.Downloader;
    using Shared.Data.Async;
    using Shared.Delegates.Callbacks;
    using Shared.Delegates.EventHandlers;
    using Shared.Interfaces;
    using CYDANO.Business.Helpers;


    public class Downloader : IAsync
    {
        /// <summary>
        /// Smallest remaining span, in bytes, that RunAllSections will start as an extra section
        /// while another is still running; a 250000-byte span with one section running is not
        /// started.
        /// </summary>
        private const long MinSectionSize = 300000L;
        /// <summary>
        /// Guards the sections dictionary, the running list and the nullable length and range
        /// fields, which section events and callbacks read and change.
        /// </summary>
        private readonly object downloaderLock = new object();

        private readonly int taskId;
        private readonly string sourceUrl;
        private readonly string targetFileName;
        /// <summary>
        /// Sections keyed by id, each with a start offset and the bytes it has written; the
        /// dictionary helpers derive totals and the next start offset from it.
        /// </summary>
        private readonly Dictionary<int, DownloadSection> sectionsDictionary;
        /// <summary>
        /// Highest id handed out; AddSectionDownloader pre-increments it, so a fresh download's
        /// first section gets id 1, which SectionDownloaderGotResponse relies on to read the
        /// content length.
        /// </summary>
        private int lastSectionId;
        private readonly List<SectionDownloader> runningSectionDownloaders;

        private Exception exception;
        /// <summary>
        /// Null until the first section's response reports it; while it is null only that single
        /// section runs.
        /// </summary>
        private long? contentLength;
        private readonly int maxSectionsCount;
        private bool cancellationPending;
        private bool cancelled;
        /// <summary>
        /// Null until a response tells whether ranged requests work; true lets sections be added
        /// and restarted, while false or null makes the last failed section end the whole download.
        /// </summary>
        private bool? serverSupportsPartialContent;

        private DateTime downloadingStartTime;
        /// <summary>
        /// Bytes already on record when resuming, subtracted in GetDownloadProgress so speed covers
        /// only this run.
        /// </summary>
        private readonly long predownloadedBytes;

        private readonly UserActionRequieredCallback userActionRequieredCallback;

        /// <summary>
        /// Last percentage sent through ProgressChanged, used to drop events that would not raise
        /// it.
        /// </summary>
        private int? lastProgressPercents;

        public Downloader(
            int taskId,
            string sourceUrl,
            string targetFileName,
            int maxSectionsCount)
            :
            this(
                taskId,
                sourceUrl,
                targetFileName,
                maxSectionsCount,
                null,
                null,
                null,
                null)
        {

        }

        public Downloader(
            int taskId,
            string sourceUrl,
            string targetFileName,
            int maxSectionsCount,
            DownloadingResult downloadingResult)
            :
            this(
                taskId,
                sourceUrl,
                targetFileName,
                maxSectionsCount,
                downloadingResult.SectionsDictionary,
                downloadingResult.ContentLength,
                downloadingResult.ServerSupportsPartialContent,
                null)
        {

        }

        public Downloader(
            int taskId,
            string sourceUrl,
            string targetFileName,
            int maxSectionsCount,
            UserActionRequieredCallback userActionRequieredCallback)
            :
            this(
                taskId,
                sourceUrl,
                targetFileName,
                maxSectionsCount,
                null,
                null,
                null,
                userActionRequieredCallback)
        {

        }

        public Downloader(
            int taskId,
            string sourceUrl,
            string targetFileName,
            int maxSectionsCount,
            DownloadingResult downloadingResult,
            UserActionRequieredCallback userActionRequieredCallback)
            :
            this(
                taskId,
                sourceUrl,
                targetFileName,
                maxSectionsCount,
                downloadingResult.SectionsDictionary,
                downloadingResult.ContentLength,
                downloadingResult.ServerSupportsPartialContent,
                userActionRequieredCallback)
        {

        }

        /// <summary>
        /// Every public constructor funnels here. A passed dictionary means resume; it is dropped
        /// for a fresh start when the target file is gone, the length is unknown or the server is
        /// known to refuse ranges, each case first going through the restart user action. Without a
        /// dictionary, an existing target file goes through the overwrite user action and is
        /// deleted, so RunAsync can create it anew.
        /// </summary>
        private Downloader(
            int taskId,
            string sourceUrl,
            string targetFileName,
            int maxSectionsCount,
            Dictionary<int, DownloadSection> sectionsDictionary,
            long? contentLength,
            bool? serverSupportsPartialContent,
            UserActionRequieredCallback userActionRequieredCallback)
        {
            if (taskId < 1)
                throw new ArgumentException("taskId");

            if (string.IsNullOrEmpty(sourceUrl))
                throw new ArgumentException("sourceUrl");

            if (string.IsNullOrEmpty(targetFileName))
                throw new ArgumentException("targetFileName");

            this.userActionRequieredCallback = userActionRequieredCallback;

            bool isTargetFileExists = File.Exists(targetFileName);

            bool restartDownloading = false;
            if (sectionsDictionary != null && !isTargetFileExists)
            {
                CheckAllowRestart(sourceUrl, targetFileName, new DownloaderException(string.Format("File \"{0}\" is not exists", targetFileName)), ref restartDownloading);
            }

            // The !restartDownloading checks keep the user from being asked a second time.
            if (!restartDownloading && sectionsDictionary != null && !contentLength.HasValue)
            {
                CheckAllowRestart(sourceUrl, targetFileName, new DownloaderException(string.Format("ContentLength must be not null")), ref restartDownloading);
            }

            if (!restartDownloading && sectionsDictionary != null && serverSupportsPartialContent.HasValue && !serverSupportsPartialContent.Value)
            {
                CheckAllowRestart(sourceUrl, targetFileName, new DownloaderException(string.Format("Can't resume downloading if server doesn't support partial content")), ref restartDownloading);
            }

            if (restartDownloading)
            {
                // A null length makes RunAsync create the file and probe with a single section
                // again.
                sectionsDictionary = null;
                contentLength = null;
            }

            if (sectionsDictionary == null)
            {
                if (isTargetFileExists)
                {
                    CheckAllowOverwrite(targetFileName, new DownloaderException(string.Format("File \"{0}\" already exists", targetFileName)));
                    File.Delete(targetFileName);
                }
            }

            this.taskId = taskId;
            this.sourceUrl = sourceUrl;
            this.targetFileName = targetFileName;
            // Zero or less is raised to 1 so RunAllSections still starts one section.
            this.maxSectionsCount = Math.Max(maxSectionsCount, 1);

            // Only a resume seeds these; lastSectionId takes the highest existing id so new
            // sections never reuse one.
            if (sectionsDictionary != null)
            {
                predownloadedBytes = sectionsDictionary.GetBytesDownloadedActual(contentLength);
                this.contentLength = contentLength;
                lastSectionId = sectionsDictionary.GetMaxSectionId();
                this.serverSupportsPartialContent = serverSupportsPartialContent;
            }

            this.sectionsDictionary = sectionsDictionary ?? new Dictionary<int, DownloadSection>();
            runningSectionDownloaders = new List<SectionDownloader>();
        }

        /// <summary>
        /// The flag is set only after UserActionHelper.CheckUserAction returns, so if that call
        /// throws the constructor fails instead of restarting.
        /// </summary>
        private void CheckAllowRestart(string sourceUrl, string targetFilename, Exception exc, ref bool restartDownloading)
        {
            UserActionHelper.CheckUserAction(this, userActionRequieredCallback, UserActionType.DownloaderBadStateRestart, new string[] { sourceUrl, targetFilename }, exc);
            restartDownloading = true;
        }

        private void CheckAllowOverwrite(string targetFilename, Exception exc)
        {
            UserActionHelper.CheckUserAction(this, userActionRequieredCallback, UserActionType.FileAlreadyExistsOverride, new string[] { targetFilename }, exc);
        }

        /// <summary>
        /// A fresh download (no length yet) asks FileProxy to create the file, while a resume needs
        /// it to exist. The close handler is attached before any section starts so the file is
        /// closed when WorkCompleated is raised.
        /// </summary>
        public void RunAsync()
        {
            downloadingStartTime = DateTime.Now;

            FileProxy.OpenFile(targetFileName, !contentLength.HasValue);

            WorkCompleated += DownloaderWorkCompleated;

            lock (downloaderLock)
            {
                // Without a length only one section from offset 0 runs; its response drives the
                // rest.
                if (!contentLength.HasValue)
                {
                    AddSectionDownloader(0);
                    return;
                }
                RunAllSections();
            }
        }

        /// <summary>
        /// Section 1 brings the content length and, when more than one section is allowed and the
        /// length is non-zero, starts a second section at the next free offset. Later sections
        /// settle range support and, when it is true, fill the remaining slots.
        /// </summary>
        private void SectionDownloaderGotResponse(object sender, int sectionId, WebResponseData webResponseData)
        {
            lock (downloaderLock)
            {
                switch (sectionId)
                {
                    case 1:
                        {
                            contentLength = webResponseData.ContentLength;

                            if (maxSectionsCount > 1 && contentLength.HasValue && contentLength.GetValueOrDefault() != 0)
                            {
                                long? targetBytesToDownload;
                                long? nextSectionStart = sectionsDictionary.GetNextSectionStart(contentLength, out targetBytesToDownload);

                                if (!nextSectionStart.HasValue)
                                {
                                    AbortDownloadingAsync(new DownloaderException("Can't get next section start"));
                                    return;
                                }

                                AddSectionDownloader(nextSectionStart.GetValueOrDefault());
                            }
                        }
                        break;

                    default:
                        {
                            if (!serverSupportsPartialContent.HasValue)
                            {
                                if (webResponseData.ServerSupportsPartialContent.HasValue)
                                {
                                    serverSupportsPartialContent = webResponseData.ServerSupportsPartialContent;
                                    if (serverSupportsPartialContent.GetValueOrDefault())
                                    {
                                        RunAllSections();
                                    }
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Records the reason; with nothing running it reports failure at once, otherwise it
        /// cancels all sections and the last to finish reports, where the set exception makes the
        /// result not cancelled.
        /// </summary>
        private void AbortDownloadingAsync(Exception exc)
        {
            exception = exc;
            if (runningSectionDownloaders.Count == 0)
            {
                if (WorkCompleated != null)
                {
                    WorkCompleated(this, GetDownloadingResult(false, false));
                }

                return;
            }

            CancelAsync();
        }

        /// <summary>
        /// Totals stay 0 when the dictionary is empty; the dictionary itself goes into the result,
        /// which a later Downloader accepts to resume.
        /// </summary>
        private DownloadingResult GetDownloadingResult(bool success, bool cancelled)
        {
            long bytesDownloadedActual = 0;
            long bytesDownloadedTotal = 0;

            if (sectionsDictionary != null && sectionsDictionary.Count > 0)
            {
                bytesDownloadedActual = sectionsDictionary.GetBytesDownloadedActual(contentLength);
                bytesDownloadedTotal = sectionsDictionary.GetBytesDownloadedTotal();
            }

            return new DownloadingResult(
                taskId,
                success,
                cancelled,
                bytesDownloadedActual,
                bytesDownloadedTotal,
                sectionsDictionary,
                contentLength,
                serverSupportsPartialContent);
        }

        /// <summary>
        /// The section is added to the dictionary and the handlers attached before RunAsync,
        /// because the progress handler looks the section up by id.
        /// </summary>
        private void AddSectionDownloader(long start)
        {
            var downloadSection = new DownloadSection(++lastSectionId, start, 0, true);
            sectionsDictionary.Add(downloadSection.Id, downloadSection);

            var sectionDownloader = new SectionDownloader(sourceUrl, targetFileName, downloadSection.Id, downloadSection.Start);

            runningSectionDownloaders.Add(sectionDownloader);

            sectionDownloader.SectionDownloaderCallback = SectionDownloaderCallback;

            sectionDownloader.ProgressChanged += SectionDownloaderProgressChanged;
            sectionDownloader.WorkCompleated += SectionDownloaderWorkCompleated;
            // Only section 1 and sections started while range support is unknown listen for
            // responses.
            if (downloadSection.Id == 1 || !serverSupportsPartialContent.HasValue)
            {
                sectionDownloader.GotResponse += SectionDownloaderGotResponse;
            }
            sectionDownloader.RunAsync();
        }

        /// <summary>
        /// Asked by a section whether to keep going. Monitor is used instead of lock because the
        /// lock must be released while waiting: when IsSectionCompleated returns null the method
        /// sleeps 2 seconds without the lock and retries, letting other handlers change the
        /// dictionary meanwhile. With no known length the section is told to continue.
        /// </summary>
        private void SectionDownloaderCallback(object sender, int sectionId, long bytesDownloaded, out bool needToContinue)
        {
            Monitor.Enter(downloaderLock);

            if (!contentLength.HasValue)
            {
                needToContinue = true;
                Monitor.Exit(downloaderLock);
                return;
            }

            bool? isSectionCompleated = DownloaderDictionaryHelper.IsSectionCompleated(sectionId, bytesDownloaded, sectionsDictionary, contentLength);
            while (!isSectionCompleated.HasValue)
            {
                Monitor.Exit(downloaderLock);
                Thread.Sleep(2000);
                Monitor.Enter(downloaderLock);
                isSectionCompleated = DownloaderDictionaryHelper.IsSectionCompleated(sectionId, bytesDownloaded, sectionsDictionary, contentLength);
            }

            needToContinue = !(isSectionCompleated.GetValueOrDefault());

            Monitor.Exit(downloaderLock);
        }

        /// <summary>
        /// Runs when one section stops. A section that wrote nothing is removed, others stay as
        /// inactive records. When it was the last running one the outcome is checked in order:
        /// complete, cancelled, or failed when ranges can't be used; otherwise RunAllSections
        /// restarts work on what is missing.
        /// </summary>
        private void SectionDownloaderWorkCompleated(object sender, IAsyncWorkResult result)
        {
            lock (downloaderLock)
            {
                runningSectionDownloaders.Remove((SectionDownloader)sender);

                int sectionId = ((SectionDownloadingResult)result).SectionId;
                if (sectionsDictionary[sectionId].BytesDownloaded == 0)
                {
                    sectionsDictionary.Remove(sectionId);
                }
                else
                {
                    sectionsDictionary[sectionId].Active = false;
                }

                if (runningSectionDownloaders.Count == 0)
                {
                    // Without a length the section's own success decides; with one, every byte
                    // counted, or an empty body fetched successfully, means done. Example: length
                    // 1000 with sections holding 600 and 400 actual bytes gives 1000 and
                    // completes.
                    bool compleated = !contentLength.HasValue ?
                                      result.Success :
                                      (contentLength.GetValueOrDefault() == 0 && result.Success) ||
                                      sectionsDictionary.GetBytesDownloadedActual(contentLength) == contentLength.GetValueOrDefault();

                    if (compleated)
                    {
                        if (WorkCompleated != null)
                        {
                            WorkCompleated(this, GetDownloadingResult(true, false));
                        }
                        return;
                    }

                    if (cancellationPending)
                    {
                        cancelled = true;
                        cancellationPending = false;

                        if (WorkCompleated != null)
                        {
                            // Cancelled is reported only for a plain cancel; after
                            // AbortDownloadingAsync the exception is set and the result reads
                            // neither successful nor cancelled.
                            WorkCompleated(this, GetDownloadingResult(false, exception == null));
                        }

                        return;
                    }

                    if (!contentLength.HasValue || !serverSupportsPartialContent.HasValue || !serverSupportsPartialContent.GetValueOrDefault())
                    {
                        // The error of the section that finished last becomes the inner exception.
                        exception = new DownloaderException(string.Format("Downloading \"{0}\" failure", sourceUrl), ((SectionDownloader)sender).Exception);

                        if (WorkCompleated != null)
                        {
                            WorkCompleated(this, GetDownloadingResult(false, false));
                        }
                        return;
                    }
                }

                // Reached with sections still running, or with none when ranges work; no new
                // section starts once every byte is counted or a cancel is pending.
                if (contentLength.HasValue &&
                    sectionsDictionary.GetBytesDownloadedActual(contentLength) == contentLength.GetValueOrDefault() ||
                    (cancellationPending))
                {
                    return;
                }

                if (serverSupportsPartialContent.HasValue && serverSupportsPartialContent.GetValueOrDefault())
                {
                    RunAllSections();
                }
            }
        }

        /// <summary>
        /// Fills free slots up to maxSectionsCount, counting from the number already running; with
        /// 4 allowed and 1 running, at most 3 start. It stops early when the remaining span is
        /// under MinSectionSize while something runs, and aborts when no next start is found.
        /// </summary>
        private void RunAllSections()
        {
            for (int numberOfStartedJobs = runningSectionDownloaders.Count; numberOfStartedJobs < maxSectionsCount; numberOfStartedJobs++)
            {
                long? targetBytesToDownload;
                long? nextSectionStart = sectionsDictionary.GetNextSectionStart(contentLength, out targetBytesToDownload);

                if (!nextSectionStart.HasValue || !targetBytesToDownload.HasValue)
                {
                    AbortDownloadingAsync(new DownloaderException("Can't get next section start"));
                    return;
                }

                if (targetBytesToDownload.GetValueOrDefault() < MinSectionSize && runningSectionDownloaders.Count != 0)
                {
                    return;
                }

                AddSectionDownloader(nextSectionStart.GetValueOrDefault());
            }
        }

        private void SectionDownloaderProgressChanged(object sender, IAsyncProgress asyncProgress)
        {
            lock (downloaderLock)
            {
                var sectionDownloadingProgress = (SectionDownloadingProgress)asyncProgress;

                DownloadSection downloadSection = sectionsDictionary[sectionDownloadingProgress.SectionId];
                downloadSection.BytesDownloaded = sectionDownloadingProgress.BytesDownloaded;

                if (ProgressChanged != null)
                {
                    IAsyncProgress downloadProgress = GetDownloadProgress();

                    // The first event always goes out; after that one is raised only when the
                    // overall percentage rises, so 41 then 41 is dropped and 42 is sent.
                    if (lastProgressPercents.HasValue && !(downloadProgress.Percents > lastProgressPercents))
                    {
                        return;
                    }

                    ProgressChanged(this, downloadProgress);
                    lastProgressPercents = downloadProgress.Percents;
                }
            }
        }

        private IAsyncProgress GetDownloadProgress()
        {
            var downloadingProgress = new DownloadingProgress { TaskId = taskId };

            downloadingProgress.BytesDownloaded = sectionsDictionary.GetBytesDownloadedActual(contentLength);

            // Speed counts only bytes gained since RunAsync: resuming with 4000000 bytes saved and
            // 6000000 now counted gives 2000000.
            downloadingProgress.Speed = MathHelper.GetSpeed(downloadingStartTime, downloadingProgress.BytesDownloaded - predownloadedBytes);

            if (!contentLength.HasValue)
            {
                return downloadingProgress;
            }

            downloadingProgress.Percents = (int)MathHelper.GetPercents(downloadingProgress.BytesDownloaded, contentLength.GetValueOrDefault());

            return downloadingProgress;
        }

        /// <summary>
        /// Attached in RunAsync so the shared stream is closed when the overall result is raised.
        /// </summary>
        private void DownloaderWorkCompleated(object sender, IAsyncWorkResult result)
        {
            FileProxy.CloseFile(targetFileName);
        }

        /// <summary>
        /// Only flags the cancel and forwards it; the result comes from
        /// SectionDownloaderWorkCompleated once the last section stops.
        /// </summary>
        public void CancelAsync()
        {
            lock (downloaderLock)
            {
                cancellationPending = true;
                foreach (var sectionDownloader in runningSectionDownloaders)
                {
                    sectionDownloader.CancelAsync();
                }
            }
        }

        #region [IAsync interface implementation]

        public event ProgressChangedHandler ProgressChanged;

        public event WorkCompleatedHandler WorkCompleated;

        #endregion

        /// <summary>
        /// Failure reason recorded by AbortDownloadingAsync or the failure branch of
        /// SectionDownloaderWorkCompleated.
        /// </summary>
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
    }
}
