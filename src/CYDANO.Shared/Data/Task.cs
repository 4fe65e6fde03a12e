using System.Collections.Generic;

namespace CYDANO.Shared.Data
{
    /// <summary>
    /// A task of the TaskProcessor: a source (downloaded first when it is on the web) and the files to convert it to
    /// </summary>
    public class Task
    {
        public int Id { get; set; }

        public int GuiTaskId { get; set; }

        public WebSource WebSource { get; set; }

        public LocalSource LocalSource { get; set; }

        public List<MediaFileProjection> Projections { get; set; }

        public int? DownloadingPercents { get; set; }
    }
}
