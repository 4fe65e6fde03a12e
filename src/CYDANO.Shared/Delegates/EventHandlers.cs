/*
 * Delegate signatures for events of background components: progress and completion reports, a
 * section downloader's web response by section id, and a task processor's failure with its
 * exception.
 */
using System;
using CYDANO.Shared.Data;
using CYDANO.Shared.Data.Downloader;
using CYDANO.Shared.Interfaces;

namespace CYDANO.Shared.Delegates.EventHandlers
{
    public delegate void ProgressChangedHandler(object sender, IAsyncProgress asyncProgress);

    public delegate void WorkCompleatedHandler(object sender, IAsyncWorkResult result);

    public delegate void SectionDownloaderGotResponseHandler(object sender, int sectionId, WebResponseData webResponseData);

    public delegate void TaskProcerssorErrorOccurredHandler(object sender, Task task, Exception exception);
}
