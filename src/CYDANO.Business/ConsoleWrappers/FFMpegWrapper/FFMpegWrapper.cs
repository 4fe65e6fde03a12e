/*
 * Turns ffmpeg console output into conversion state. ReadMessage tests each line, in a fixed
 * order, against exact strings and compiled regular expressions, then raises the private
 * MessageReceived event with the captured groups. The constructor wires that event to a handler
 * that runs under a lock. The handler maps error lines to Exception, files Stream lines as input
 * or output depending on whether an output header was seen, and turns Progress lines into a
 * percentage of Duration. It raises WorkCompleated once, when conversion ends, an error is
 * recorded or cancellation is pending, and the workCompleated flag then makes it ignore every
 * later line.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CYDANO.Business.ConsoleWrappers.FFMpegWrapper.Exceptions;
using CYDANO.Business.ConsoleWrappers.FFMpegWrapper.Helpers;
using CYDANO.Business.ConsoleWrappers.WrapperBase;
using CYDANO.Business.Helpers;
using CYDANO.Shared.Data.Async;
using CYDANO.Shared.Delegates.EventHandlers;
using CYDANO.Shared.Interfaces;

namespace CYDANO.Business.ConsoleWrappers.FFMpegWrapper
{
    /// <summary>
    /// Nothing in this class clears workCompleated, outputStreamHeaderReceived or the stream
    /// dictionaries, so once a run has been reported finished the instance drops all further
    /// output.
    /// </summary>
    public class FFMpegWrapper: ConsoleWrapperBase
    {

        

        #region Fields and Properties

        #region Regex

        /// <summary>Compiled regular expression for version string.</summary>
        private static readonly Regex versionRegex = new Regex("^FFmpeg\\sversion.+?$", RegexOptions.Compiled);

        /// <summary>Compiled regular expression for progress string.</summary>
        private static readonly Regex progressRegex = new Regex("size=\\s*?(\\d+?)kB\\stime=(\\d+?)\\.(\\d\\d)\\sbitrate=\\s*?(\\d+?)\\.(\\d)kbits/s",
                                                                            RegexOptions.Compiled);

        /// <summary>Compiled regular expression for convertation done string.</summary>
        private static readonly Regex convertationDoneRegex =
            new Regex(@"^video:(\d+?)kB\saudio:(\d+?)kB\sglobal\sheaders:(\d+?)kB\smuxing\soverhead\s(\d+?)\.(\d+?)%$", RegexOptions.Compiled);

        /// <summary>Compiled regular expression for could not open file string.</summary>
        private static readonly Regex couldNotOpenFileRegex =
            new Regex(@"^Could not open '(.+?)'$", RegexOptions.Compiled);

        /// <summary>Compiled regular expression for file not found string.</summary>
        private static readonly Regex fileNotFoundRegex =
            new Regex(@"^(.+?):\sno\ssuch\sfile\sor\sdirectory$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>Compiled regular expression for unknown format string.</summary>
        private static readonly Regex unknownFormatRegex =
            new Regex(@"^(.+?):\sUnknown\sformat$", RegexOptions.Compiled);

        /// <summary>Compiled regular expression for file already exists string.</summary>
        private static readonly Regex fileExistsRegex =
            new Regex(@"^File '(.+?)' already exists. Overwrite \? \[y/N\] Not overwriting - exiting$", RegexOptions.Compiled);

        /// <summary>Compiled regular expression for incorrect value string.</summary>
        private static readonly Regex incorrectValueRegex =
            new Regex(@"^Incorrect value for (.+?)$", RegexOptions.Compiled);

        /// <summary>Compiled regular expression for invalid encoder parameters[1] string.</summary>
        /// <remarks> [1] http://wiki.videolan.org/VLC_parameters#Transcode_options_2 </remarks>
        private static readonly Regex invalidEncoderParametersRegex =
            new Regex(@"^Error while opening encoder for output stream #(\d+?).(\d+?) - maybe incorrect parameters such as bit_rate, rate, width or height$");

        /// <summary>Compiled regular expression for output stream header.</summary>
        private static readonly Regex outputStreamHeaderRegex =
            new Regex(@"^Output #(\d+?), .+?, to '(.+?)':$", RegexOptions.Compiled);

        /// <summary>Compiled regular expression for stream string.</summary>
        private static readonly Regex streamRegex =
            new Regex(@"^\s*?Stream #(\d+?).(\d+?): (\S+?): (.+)$", RegexOptions.Compiled);


        

        /// <summary>Compiled regular expression for libxvid aspect error.</summary>
        private static readonly Regex libxvidAspectErrorRegex =
            new Regex(@"^\[libxvid @ .+?\] Invalid pixel aspect ratio 0/1$", RegexOptions.Compiled);

        /// <summary>Compiled regular expression for "Output file does not contain any stream" message</summary>
        private static readonly Regex outputFileDoesNotContainAnyStreamRegex =
           new Regex(@"^Output file #(\d+) does not contain any stream$", RegexOptions.Compiled);

        /// <summary>Compiled regular expression for "Could not write header for output file" message</summary>
        private static readonly Regex couldNotWriteHeaderRegex =
           new Regex(@"^Could not write header for output file #(\d+) \(incorrect codec parameters \?\)$", RegexOptions.Compiled);

        /// <summary>Compiled regular expression for "all" message</summary>
        private static readonly Regex allRegex = new Regex(@".*", RegexOptions.Compiled);
        #endregion


        
        /// <summary>
        /// Taken for every message so that concurrent ReadMessage calls update the dictionaries,
        /// the flags and Exception one message at a time.
        /// </summary>
        private readonly object messageLock = new object();

        /// <summary> Dictionary <strong>int[file_number][stream_number] -> array of string {params, full_params}</strong>.  </summary>
        private readonly Dictionary<string, string[]> inputStreamsDictionary = new Dictionary<string, string[]>();

        /// <summary> Dictionary <strong>int[file_number][stream_number] -> array of string {params, full_params}</strong>.
        /// <para><i>Full params</i> contains all parameters (like time, fps, bitrate) but <i>params</i> contains only parameters for this type (like format for container stream).</para>
        /// </summary>
        private readonly Dictionary<string, string[]> outputStreamsDictionary = new Dictionary<string, string[]>();

        /// <summary>
        /// Path to ffmpeg
        /// </summary>
        protected override string ExecutableFileName
        {
            // A bare file name, not a path; no directory is added anywhere in this class.
            get { return "ffmpeg.exe"; }
        }
        #region Event handler
        /// <summary>
        /// Private link between ReadMessage and the handler attached in the constructor; args holds
        /// the regex groups for the matched type, or null for types that capture nothing.
        /// </summary>
        private event MessageReceivedHandler MessageReceived;

        /// <summary>Event handler for 'screenshot done'.</summary>
        public event EventHandler ScreenshotDone;
        /// <summary>
        /// Raised from ReadMessage only when GettingScreenshot is true and a line starts with
        /// "video:" without matching the full conversion-done pattern.
        /// </summary>
        private void OnScreenshotDone()
        {
            if (ScreenshotDone != null)
                ScreenshotDone(this, EventArgs.Empty);
        }

        /// <summary>Progress changed event.</summary>
        public event ProgressChangedHandler ProgressChanged;




        #endregion



        /// <summary>
        /// Must be set before output arrives for ScreenshotDone to fire; when false, screenshot
        /// lines fall through to the remaining checks in ReadMessage.
        /// </summary>
        public bool GettingScreenshot { get; set; }
        /// <summary>
        /// Raised at most once per instance, from the locked handler, right after workCompleated is
        /// set.
        /// </summary>
        public event WorkCompleatedHandler WorkCompleated;

        #region Properties

        /// <summary>
        /// -1 means the length is unknown, and progress is then reported with a null percentage;
        /// otherwise it is passed with the parsed time, in hundredths of a second, to
        /// MathHelper.GetPercents.
        /// </summary>
        private long duration;
        public long Duration
        {
            get { return duration; }
            set { duration = value; }
        }


        #endregion

        #endregion

        /// <summary>
        /// Subscribing the handler here is what makes ReadMessage do anything, because it returns
        /// at once while MessageReceived has no subscriber.
        /// </summary>
        public FFMpegWrapper(string argumentsString, long duration)
        {
            this.duration = duration;
            ArgumentsString = argumentsString;
            MessageReceived += FFMpegWrapperMessageReceived;
        }

        /// <summary>
        /// Flips to true at the first "Output #n, ..., to '...':" line and never back, so every
        /// later Stream line is filed as an output stream.
        /// </summary>
        private bool outputStreamHeaderReceived;

        #region Message readers


        /// <summary>
        /// Serializes message handling under messageLock; all the work is done in the Locked
        /// variant.
        /// </summary>
        private void FFMpegWrapperMessageReceived(object sender, FFMpegWrapperMessageType messageType, string[] args)
        {
            lock (messageLock)
            {
                FFMpegWrapperMessageReceivedLocked(sender, messageType, args);
            }
        }

        /// <summary>
        /// Set once the run is reported finished; after that every message, progress included, is
        /// dropped at the top of the handler.
        /// </summary>
        private bool workCompleated;

        /// <summary>
        /// Works in three stages: the switch records errors or stream details, progress lines raise
        /// ProgressChanged and return, and any other message ends the run if cancellation is
        /// pending, Exception is set or conversion is done.
        /// </summary>
        private void FFMpegWrapperMessageReceivedLocked(object sender, FFMpegWrapperMessageType messageType, string[] args)
        {
            if (workCompleated)
                return;

            // Types not listed here, such as ConverterStarted, Empty, NullMessage or Unknown,
            // change nothing but still reach the completion check, so a pending cancellation is
            // acted on at the next line of any kind.
            switch (messageType)
            {
                // Setting Exception in any error case ends the run in the completion check below,
                // so only the first error line reported is kept.
                case FFMpegWrapperMessageType.FileExists:
                    Exception = new FFMpegShellAlreadyExistsException(args[0]);
                    break;
                case FFMpegWrapperMessageType.AudioEncodingFailed:
                    Exception = new FFMpegShellException("Audio encoding failure");
                    break;
                case FFMpegWrapperMessageType.FileNotFound:
                    Exception = new FFMpegShellFileNotFoundException(args[0]);
                    break;
                case FFMpegWrapperMessageType.CouldNotOpenFile:
                    Exception = new FFMpegShellException(string.Format("Could not open '{0}'", args[0]));
                    break;
                case FFMpegWrapperMessageType.UnknownFormat:
                    Exception = new FFMpegShellException(string.Format("{0}: Unknown format", args[0]));
                    break;
                case FFMpegWrapperMessageType.MissingArgument:
                    Exception = new FFMpegShellException("missing argument");
                    break;
                case FFMpegWrapperMessageType.LibxvidAspectError:
                    Exception = new FFMpegShellException("XviD codec: \"Invalid pixel aspect ratio 0/1\"");
                    break;
                case FFMpegWrapperMessageType.CouldNotWriteHeader:
                    Exception = new FFMpegShellException("Could not write header for output file (incorrect codec parameters ?)");
                    break;
                case FFMpegWrapperMessageType.VideoEncodingFailed:
                    Exception = new FFMpegShellException("Video encoding failure");
                    break;
                case FFMpegWrapperMessageType.OutputFileDoesNotContainAnyStream:
                    Exception = new FFMpegShellException("Output file does not contain any stream");
                    break;
                case FFMpegWrapperMessageType.IncorrectValue:
                    Exception = new FFMpegShellException(string.Format("Incorrect value for {0}", args[0]));
                    break;
                case FFMpegWrapperMessageType.OutputStreamHeader:
                    outputStreamHeaderReceived = true;
                    break;
                // Key is "file.stream": "Stream #0.1: Audio: ..." gives key "0.1" with value
                // {"Audio", rest of the line}, and Dictionary.Add throws if the same key comes
                // twice on the same side of the output header.
                case FFMpegWrapperMessageType.Stream:
                    (outputStreamHeaderReceived ? outputStreamsDictionary : inputStreamsDictionary).Add(string.Format("{0}.{1}", args[0], args[1]), new[] { args[2], args[3] });
                    break;
                case FFMpegWrapperMessageType.InvalidEncoderParameters:
                    // For args "0","0" the lookup key is "0.0"; if that output stream was
                    // recorded, its type and parameters are inserted between the two lines of the
                    // message, otherwise only a line break separates them.
                    string streamDescription = null;
                    string[] streamParams;
                    if (outputStreamsDictionary.TryGetValue(string.Format("{0}.{1}", args[0], args[1]), out streamParams))
                        streamDescription = string.Format("{0}, {1}", streamParams[0], streamParams[1]);

                    Exception = new FFMpegShellException(
                        string.Format("Error while opening encoder for output stream #{0}.{1}{2}Maybe incorrect parameters such as bit_rate, rate, width or height", args[0], args[1], streamDescription == null ? "\r\n" : string.Format(":\r\n{0}\r\n", streamDescription)));
                    break;
            }
            
            // Progress never completes the run: it returns before the completion check, even while
            // cancellation is pending.
            if (messageType == FFMpegWrapperMessageType.Progress)
            {
                // For "time=12.34" args[1] is "12" and args[2] is "34", giving 1234.
                var progressDuration = FFMpegStringsHelper.ParseProgressDuration(args);

                int? progress = null;
                // With Duration at -1, listeners get a null progress rather than a percentage.
                if (duration != -1)
                    progress = (int)MathHelper.GetPercents(progressDuration, duration);
                if (ProgressChanged != null)
                    ProgressChanged(this, new AsyncProgress(progress));

                return;
            }
            // Only a pending cancellation, a recorded Exception or the conversion-done line get
            // past this point.
            if (!CancellationPending && (Exception == null) && messageType != FFMpegWrapperMessageType.ConvertationDone)
                return;

            // Set before WorkCompleated is raised, so every message handled afterwards is dropped
            // at the top of the handler.
            workCompleated = true;
            // Success is true only when there is neither a pending cancellation nor an Exception;
            // the second value reports cancellation.
            if (WorkCompleated != null)
                WorkCompleated(this, new AsyncWorkResult(!CancellationPending && (Exception == null), CancellationPending));

            // Once the completion has been reported, the pending request becomes Cancelled and
            // CancellationPending is cleared.
            if (CancellationPending)
            {
                Cancelled = true;
                CancellationPending = false;
            }
        }

        /// <summary>
        /// Types without a pattern of their own, such as Empty or Unknown, get allRegex, which
        /// matches any string.
        /// </summary>
        private static Regex GetRegex(FFMpegWrapperMessageType checkMessage)
        {
            switch (checkMessage)
            {
                case FFMpegWrapperMessageType.ConverterStarted:
                    return versionRegex;
                case FFMpegWrapperMessageType.Progress:
                    return progressRegex;
                case FFMpegWrapperMessageType.ConvertationDone:
                    return convertationDoneRegex;
                case FFMpegWrapperMessageType.ScreenshotReceived:
                    return screenshotReceivedRegex;
                case FFMpegWrapperMessageType.CouldNotOpenFile:
                    return couldNotOpenFileRegex;
                case FFMpegWrapperMessageType.FileNotFound:
                    return fileNotFoundRegex;
                case FFMpegWrapperMessageType.UnknownFormat:
                    return unknownFormatRegex;
                case FFMpegWrapperMessageType.FileExists:
                    return fileExistsRegex;
                case FFMpegWrapperMessageType.IncorrectValue:
                    return incorrectValueRegex;
                case FFMpegWrapperMessageType.OutputStreamHeader:
                    return outputStreamHeaderRegex;
                case FFMpegWrapperMessageType.Stream:
                    return streamRegex;
                case FFMpegWrapperMessageType.LibxvidAspectError:
                    return libxvidAspectErrorRegex;
                case FFMpegWrapperMessageType.InvalidEncoderParameters:
                    return invalidEncoderParametersRegex;
                case FFMpegWrapperMessageType.OutputFileDoesNotContainAnyStream:
                    return outputFileDoesNotContainAnyStreamRegex;
                case FFMpegWrapperMessageType.CouldNotWriteHeader:
                    return couldNotWriteHeaderRegex;
                default:
                    return allRegex;

            }
        }

        /// <summary>
        /// Stops at the first hit, so the order of checks decides overlaps: a line starting with
        /// "video:" that fits the full totals pattern is ConvertationDone, and only otherwise can
        /// it count as a screenshot.
        /// </summary>
        protected override void ReadMessage(string messageString)
        {
            if (MessageReceived == null)
                return;

            // A null line becomes NullMessage with null args, which can still end the run in the
            // handler if cancellation is pending or Exception is set.
            if (messageString == null)
            {
                MessageReceived(this, FFMpegWrapperMessageType.NullMessage, null);
                return;
            }
            // Only the empty string can reach this branch, since null returned above.
            if (string.IsNullOrEmpty(messageString))
            {
                MessageReceived(this, FFMpegWrapperMessageType.Empty, null);
                return;
            }

            // Version banner, matched case-sensitively at the start of the line.
            if (GetRegex(FFMpegWrapperMessageType.ConverterStarted).IsMatch(messageString))
            {
                MessageReceived(this, FFMpegWrapperMessageType.ConverterStarted, null);
                return;
            }
            if (GetRegex(FFMpegWrapperMessageType.LibxvidAspectError).IsMatch(messageString))
            {
                MessageReceived(this, FFMpegWrapperMessageType.LibxvidAspectError, null);
                return;
            }

            // Exact, case-sensitive comparisons: any extra text, trailing spaces included, sends
            // these lines on to the regex checks.
            if (messageString == "Video encoding failed")
            {
                MessageReceived(this, FFMpegWrapperMessageType.VideoEncodingFailed, null);
                return;
            }
            if (messageString == "Audio encoding failed")
            {
                MessageReceived(this, FFMpegWrapperMessageType.AudioEncodingFailed, null);
                return;
            }

            // Matches only this exact wording for the -i option.
            if (messageString == "ffmpeg.exe: missing argument for option '-i'")
            {
                MessageReceived(this, FFMpegWrapperMessageType.MissingArgument, null);
                return;
            }

            // Groups: 1 size in kB, 2 whole seconds, 3 two-digit hundredths, 4 and 5 the integer
            // part and single decimal digit of the bitrate; FFMpegStringsHelper reads only args[1]
            // and args[2].
            Match match = GetRegex(FFMpegWrapperMessageType.Progress).Match(messageString);
            if (match.Success)
            {
                MessageReceived(this, FFMpegWrapperMessageType.Progress, new[] { match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value, match.Groups[4].Value, match.Groups[5].Value });
                return;
            }
            // Only the file number and target name are captured; the handler uses the message just
            // to switch stream recording to the output dictionary.
            match = GetRegex(FFMpegWrapperMessageType.OutputStreamHeader).Match(messageString);
            if (match.Success)
            {
                MessageReceived(this, FFMpegWrapperMessageType.OutputStreamHeader, new[] { match.Groups[1].Value });
                return;
            }
            // Both of these checks capture the output file number, but the handler's exception
            // text does not include it.
            match = GetRegex(FFMpegWrapperMessageType.CouldNotWriteHeader).Match(messageString);
            if (match.Success)
            {
                MessageReceived(this, FFMpegWrapperMessageType.CouldNotWriteHeader, new[] { match.Groups[1].Value });
                return;
            }
            match = GetRegex(FFMpegWrapperMessageType.OutputFileDoesNotContainAnyStream).Match(messageString);
            if (match.Success)
            {
                MessageReceived(this, FFMpegWrapperMessageType.OutputFileDoesNotContainAnyStream, new[] { match.Groups[1].Value });
                return;
            }
            // Leading whitespace is allowed; captures file number, stream number, stream type and
            // the rest of the line.
            match = GetRegex(FFMpegWrapperMessageType.Stream).Match(messageString);
            if (match.Success)
            {
                MessageReceived(this, FFMpegWrapperMessageType.Stream, new[] { match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value, match.Groups[4].Value });
                return;
            }

            // Checked before the screenshot pattern, which also matches any line starting with
            // "video:".
            match = GetRegex(FFMpegWrapperMessageType.ConvertationDone).Match(messageString);
            if (match.Success)
            {
                MessageReceived(this, FFMpegWrapperMessageType.ConvertationDone, new[] { match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value, match.Groups[4].Value, match.Groups[5].Value });
                return;
            }
            match = GetRegex(FFMpegWrapperMessageType.ScreenshotReceived).Match(messageString);
            // In the true case no MessageReceived is raised, so the handler never sees the line;
            // when GettingScreenshot is false the line goes on to the checks below.
            if (match.Success && GettingScreenshot)
            {
                OnScreenshotDone();
                return;
            }

            // The only pattern matched case-insensitively; the captured path becomes the exception
            // argument.
            match = GetRegex(FFMpegWrapperMessageType.FileNotFound).Match(messageString);
            if (match.Success)
            {
                MessageReceived(this, FFMpegWrapperMessageType.FileNotFound, new[] { match.Groups[1].Value });
                return;
            }
            match = GetRegex(FFMpegWrapperMessageType.CouldNotOpenFile).Match(messageString);
            if (match.Success)
            {
                MessageReceived(this, FFMpegWrapperMessageType.CouldNotOpenFile, new[] { match.Groups[1].Value });
                return;
            }

            // Needs the whole prompt and refusal text on a single line; the captured path is
            // passed to the exception.
            match = GetRegex(FFMpegWrapperMessageType.FileExists).Match(messageString);
            if (match.Success)
            {
                MessageReceived(this, FFMpegWrapperMessageType.FileExists, new[] { match.Groups[1].Value });
                return;
            }

            match = GetRegex(FFMpegWrapperMessageType.UnknownFormat).Match(messageString);
            if (match.Success)
            {
                MessageReceived(this, FFMpegWrapperMessageType.UnknownFormat, new[] { match.Groups[1].Value });
                return;
            }

            // Captures everything after "Incorrect value for " to the end of the line.
            match = GetRegex(FFMpegWrapperMessageType.IncorrectValue).Match(messageString);
            if (match.Success)
            {
                MessageReceived(this, FFMpegWrapperMessageType.IncorrectValue, new[] { match.Groups[1].Value });
                return;
            }
            // Captures the output file and stream numbers, which the handler uses to look up the
            // stream recorded earlier.
            match = GetRegex(FFMpegWrapperMessageType.InvalidEncoderParameters).Match(messageString);
            if (match.Success)
            {
                MessageReceived(this, FFMpegWrapperMessageType.InvalidEncoderParameters, new[] { match.Groups[1].Value, match.Groups[2].Value });
                return;
            }

            // A line matching nothing becomes Unknown, which the handler uses only for the
            // completion check.
            MessageReceived(this, FFMpegWrapperMessageType.Unknown, null);
        }

        /// <summary>
        /// Anchored only at the start and not compiled, unlike the other patterns.
        /// </summary>
        private static readonly Regex screenshotReceivedRegex = new Regex(@"^video:");
        #endregion


        #region Nested type: FFMpegWrapperMessageType

        /// <summary>
        /// ScreenshotReceived is used only to pick a pattern; ReadMessage never raises it through
        /// MessageReceived.
        /// </summary>
        public enum FFMpegWrapperMessageType
        {
            FileExists,
            CouldNotOpenFile,
            InvalidEncoderParameters,
            AudioEncodingFailed,
            NullMessage,
            MissingArgument,
            UnknownFormat,
            FileNotFound,
            ConverterStarted,
            Progress,
            OutputStreamHeader,
            Stream,
            ConvertationDone,
            IncorrectValue,
            LibxvidAspectError,
            VideoEncodingFailed,
            OutputFileDoesNotContainAnyStream,
            CouldNotWriteHeader,
            Empty,
            ScreenshotReceived,
            Unknown,
        }

        #endregion

        /// <summary>
        /// args length depends on the type: one for single-capture errors and the output header,
        /// two for encoder errors, four for Stream, five for Progress and ConvertationDone, and
        /// null otherwise.
        /// </summary>
        private delegate void MessageReceivedHandler(object sender, FFMpegWrapperMessageType messageType, string[] args);
    }
}
