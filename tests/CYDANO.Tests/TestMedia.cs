using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace CYDANO.Tests
{
    /// <summary>
    /// Folders and media files for the tests, made with this machine's ffmpeg
    /// </summary>
    internal static class TestMedia
    {
        public static string NewFolder()
        {
            // A fresh GUID folder per call keeps tests from sharing files.
            string folder = Path.Combine(Path.GetTempPath(), "cydano-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A movie of lavfi's test sources: video with audio</summary>
        public static string MakeMovie(string folder, string name, int seconds, string size = "320x240", string codecs = "-c:v libx264 -pix_fmt yuv420p -c:a aac")
        {
            return Make(Path.Combine(folder, name), string.Format(
                "-f lavfi -i testsrc=duration={0}:size={1}:rate=25 -f lavfi -i sine=duration={0}:sample_rate=44100 {2} -shortest", seconds, size, codecs));
        }

        public static string Make(string fileName, string arguments)
        {
            // -nostdin and -y keep ffmpeg from waiting on console input or an overwrite prompt,
            // and the quotes keep a path with spaces as one argument.
            var process = Process.Start(new ProcessStartInfo("ffmpeg", string.Format("-nostdin -y -loglevel error {0} \"{1}\"", arguments, fileName))
            {
                UseShellExecute = false
            });
            process.WaitForExit();
            // A zero exit code alone is not taken as proof that the file was written.
            if (process.ExitCode != 0 || !File.Exists(fileName))
                throw new InvalidOperationException("ffmpeg could not make " + fileName);
            return fileName;
        }

        /// <summary>
        /// Starts a component off the test's thread, so that its background workers report on the thread pool
        /// </summary>
        public static void Start(Action start)
        {
            // GetResult rethrows the component's own exception rather than an AggregateException.
            System.Threading.Tasks.Task.Run(start).GetAwaiter().GetResult();
        }

        public static void Wait(ManualResetEventSlim done, int seconds = 60)
        {
            if (!done.Wait(TimeSpan.FromSeconds(seconds)))
                throw new TimeoutException("The work did not end in time");
        }
    }
}
