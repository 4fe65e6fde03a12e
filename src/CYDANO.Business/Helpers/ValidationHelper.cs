/*
 * Checks URL strings and media files. ValidateMediaFile first tests that the file exists, then
 * opens it through AVLibContext. An AVLibException there yields IncorrectMediaFile, while success
 * fills the caller's length and format strings through ref parameters. The format text comes from
 * HumanizeFormatName, which turns the demuxer's comma-separated name list into a single upper-case
 * label.
 */
using System;
using System.IO;
using MediaLibrary.AVLib;
using MediaLibrary.AVLib.Data;
using MediaLibrary.AVLib.Exceptions;
using MediaLibrary.Helpers;

namespace CYDANO.Business.Helpers
{
    public class ValidationHelper
    {
        private const string MULT_FORMAT_NAME = "mov,mp4,m4a,3gp,3g2,mj2";
        /// <summary>
        /// The same list plus m4r. It is substituted for MULT_FORMAT_NAME so that extension
        /// matching can label .m4r files as M4R.
        /// </summary>
        private const string MULT_FORMAT_NAME_FIX = "mov,mp4,m4a,3gp,3g2,mj2,m4r";

        public enum ValidationMediaResult
        {
            Ok,
            FileNotFound,
            IncorrectMediaFile
        }

        public static bool ValidateUrl(string urlString)
        {
            bool result;
            try
            {
                // The constructor throws for null or relative strings, so only absolute URIs pass.
                // The instance itself is discarded.
                Uri tmp = new Uri(urlString);
                result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The ref strings are written only on Ok. For FileNotFound or IncorrectMediaFile they keep
        /// whatever values the caller passed in.
        /// </summary>
        public static ValidationMediaResult ValidateMediaFile(string fileName, ref string formatString, ref string lengthString)
        {
            ValidationMediaResult result;
            if (String.IsNullOrEmpty(fileName)) throw new ArgumentException("fileName");
            if (!File.Exists(fileName))
            {
                result = ValidationMediaResult.FileNotFound;
            }
            else
            {
                AVLibContext context;
                try
                {
                    context = new AVLibContext(fileName);
                }
                catch (AVLibException)
                {
                    result = ValidationMediaResult.IncorrectMediaFile;
                    return result;
                }

                AVFormatContext format = context.GetFormatContext();
                TimeSpan duration = new TimeSpan(0, 0, 0, (int)AVTools.ToTime(format.duration));
                // The duration is cast to whole seconds. For example, 3725 s gives "01:02:05",
                // while 86400 s or more gives "n/a".
                lengthString = duration.TotalHours >= 24.0 ? "n/a" : duration.ToString();
                AVInputFormat inputFormat = MarshalHelper.PtrToAVInputFormat(format.iformat);
                formatString = HumanizeFormatName(inputFormat.name == MULT_FORMAT_NAME ? MULT_FORMAT_NAME_FIX : inputFormat.name, fileName);
                context.Close();
                result = ValidationMediaResult.Ok;
            }
            return result;
        }

        private static string HumanizeFormatName(string formatName, string fileName)
        {
            string result;
            if (String.IsNullOrEmpty(formatName)) throw new ArgumentException("formatName");
            if (String.IsNullOrEmpty(fileName)) throw new ArgumentException("fileName");
            string[] formats = formatName.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            // A list with a single name is returned upper-cased as is, e.g. "avi" becomes "AVI".
            if (formats.Length < 2)
            {
                result = formatName.ToUpper();
            }
            else
            {
                string extension = Path.GetExtension(fileName);
                if (String.IsNullOrEmpty(extension))
                {
                    result = formatName.ToUpper();
                }
                else
                {
                    // A matching extension wins. For "clip.m4r" and the fixed list, "m4r" matches
                    // and "M4R" is returned. For "clip.avi" no part matches, so the whole list is
                    // upper-cased.
                    if (extension.StartsWith(".")) extension = extension.Remove(0, 1);
                    foreach (string formatStringPart in formats)
                    {
                        if (formatStringPart.ToLower() == extension.ToLower())
                        {
                            result = extension.ToUpper();
                            return result;
                        }
                    }

                    result = formatName.ToUpper();
                }
            }
            return result;
        }
    }
}
