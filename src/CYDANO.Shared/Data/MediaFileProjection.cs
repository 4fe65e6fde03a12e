using CYDANO.Shared.Data.Gui;

namespace CYDANO.Shared.Data
{
    /// <summary>
    /// A file that a task's source is converted to
    /// </summary>
    public class MediaFileProjection
    {
        public int Id { get; set; }

        public ConvertationSettings ConvertationSettings { get; set; }

        public string FileName { get; set; }

        public bool Compleated { get; set; }

        public int? ConvertingPercents { get; set; }
    }
}
