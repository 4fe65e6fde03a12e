namespace CYDANO.Shared.Data.Downloader
{
    /// <summary>
    /// What a server's response tells of the file behind an url
    /// </summary>
    public class WebResponseData
    {
        /// <summary>Null when no range was asked for</summary>
        public bool? ServerSupportsPartialContent { get; set; }

        public long? ContentLength { get; set; }

        public string ContentType { get; set; }
    }
}
