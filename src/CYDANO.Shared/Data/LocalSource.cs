/*
 * An immutable reference to a task's source file on disk.
 */
namespace CYDANO.Shared.Data
{
    public class LocalSource
    {
        private readonly string fileName;

        public LocalSource(string fileName)
        {
            this.fileName = fileName;
        }

        public string FileName
        {
            get { return fileName; }
        }
    }
}
