/*
 * The end of one section download, tagged with the section id so that results of parallel sections
 * can be told apart.
 */
using CYDANO.Shared.Data.Async;

namespace CYDANO.Shared.Data.Downloader
{
    public class SectionDownloadingResult : AsyncWorkResult
    {
        private readonly int sectionId;

        public SectionDownloadingResult(int sectionId, bool success, bool cancelled) : base(success, cancelled)
        {
            this.sectionId = sectionId;
        }

        public int SectionId
        {
            get { return sectionId; }
        }
    }
}
