/*
 * Runs a console program that sits in the application directory, with no window, and passes every
 * line it writes to standard output or standard error to the subclass's ReadMessage. A subclass
 * supplies the executable file name and the line handler, and can override OnProcessExited to
 * react when the process ends. RunAsync builds and starts the process and returns at once. The
 * Process it creates is kept in a field so that CancelAsync can kill it later. The cancellation
 * flags and Exception are stored values that callers and subclasses read and set through the
 * properties.
 */
using System;
using CYDANO.Business.Helpers;

namespace CYDANO.Business.ConsoleWrappers.WrapperBase
{
    public abstract class ConsoleWrapperBase
    {
        #region Fields
        private bool cancellationPending;
        private bool cancelled;
        private Exception exception;
        /// <summary>
        /// Process from the latest RunAsync call; it stays null until the first call, and
        /// CancelAsync returns early while it is null.
        /// </summary>
        private System.Diagnostics.Process process;
        #endregion

        #region Properties
        /// <summary>
        /// File name of the console application
        /// </summary>
        protected abstract string ExecutableFileName
        {
            get;
        }
        /// <summary>
        /// Used by the parameterless RunAsync, so it must be set to a non-null value before that
        /// call or ArgumentNullException is thrown.
        /// </summary>
        private string argumentsString;

        public string ArgumentsString
        {
            get { return argumentsString; }
            set { argumentsString = value; }
        }
        /// <summary>
        /// Get/Set the cancellation pending flag
        /// </summary>
        public bool CancellationPending
        {
            get { return cancellationPending; }
            set { cancellationPending = value; }
        }
        /// <summary>
        /// Gets if the process has been cancelled
        /// </summary>
        public bool Cancelled
        {
            get { return cancelled; }
            set { cancelled = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Run the wrapper with the default arguments
        /// </summary>
        public void RunAsync()
        {
            RunAsync(argumentsString);
        }
        /// <summary>
        /// Run the wrapper with the given arguments. The output of the process is passed to ReadMessage.
        /// </summary>
        /// <param name="argumentsStr">Command line arguments for the console application</param>
        public void RunAsync(string argumentsStr)
        {
            if (argumentsStr == null)
            {
                throw new ArgumentNullException("argumentsStr");
            }
            // Stored before the file check, so a later parameterless RunAsync repeats these
            // arguments even if this start throws.
            argumentsString = argumentsStr;

            // The executable is looked for only in the application directory, not on the system
            // PATH.
            string executablePath = System.IO.Path.Combine(FileHelper.GetApplicationDirectory(), ExecutableFileName);

            if (!System.IO.File.Exists(executablePath))
            {
                throw new InvalidOperationException(string.Format("Executable file not found: {0}", executablePath));
            }

            System.Diagnostics.ProcessStartInfo processStartInfo =
                new System.Diagnostics.ProcessStartInfo();
            
            // UseShellExecute must be false for the two streams to be redirected.
            processStartInfo.UseShellExecute = false;
            processStartInfo.FileName = executablePath;
            processStartInfo.CreateNoWindow = true;
            processStartInfo.Arguments = argumentsStr;
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.RedirectStandardError = true;
            
            // Each call replaces the stored reference, so CancelAsync only ever reaches the newest
            // process.
            this.process = new System.Diagnostics.Process();
            this.process.StartInfo = processStartInfo;
            
            // Without EnableRaisingEvents the Exited event is not raised and OnProcessExited never
            // runs.
            this.process.EnableRaisingEvents = true;
            this.process.OutputDataReceived += processOutputDataReceived;
            this.process.ErrorDataReceived += processErrorDataReceived;
            this.process.Exited += processExited;
            
            // Handlers are attached before Start; no DataReceived events arrive until
            // BeginOutputReadLine and BeginErrorReadLine start the asynchronous readers.
            this.process.Start();
            this.process.BeginOutputReadLine();
            this.process.BeginErrorReadLine();
        }

        /// <summary>
        /// Output and error lines come in on pool threads, so calls can interleave, and Data is
        /// null when a stream closes.
        /// </summary>
        protected abstract void ReadMessage(string messageString);


        private void processExited(object sender, EventArgs e)
        {
            OnProcessExited();
        }

        /// <summary>
        /// Called from the Exited event; the base version does nothing.
        /// </summary>
        protected virtual void OnProcessExited()
        {
            
        }

        private void processErrorDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {  
            ReadMessage(e.Data);
        }

        private void processOutputDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {  
            ReadMessage(e.Data);
        }

        /// <summary>
        /// Cancel the running process.
        /// </summary>
        public void CancelAsync()
        {
            if (process == null) return;

            // HasExited is read once so that the check and the kill decision use the same value.
            bool processExited = process.HasExited;

            // Kills only on the first request. The flag stays set afterwards, so it must be reset
            // through CancellationPending before another run can be cancelled here.
            if (!cancellationPending && !cancelled)
            {   
                cancellationPending = true;
                
                if (process != null && !processExited)
                {
                    // Kill ends the process at once; Exited then fires and OnProcessExited runs.
                    process.Kill();
                }
            }
        }
        #endregion Methods

        #region Properties

        public Exception Exception
        {
            get { return exception; }
            set { exception = value; }
        }
        #endregion Properties
    }
}
