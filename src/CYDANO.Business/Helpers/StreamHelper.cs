/*
 * Copies exactly bytesToRead bytes from input to output in chunks of at most 4096 bytes. For
 * example, 10000 bytes go as 4096, 4096 and 1808 when each read fills its request.
 */
using System;
using System.IO;

namespace CYDANO.Business.Helpers
{
    public class StreamHelper
    {
        public static void CopyStream(Stream input, Stream output, int bytesToRead)
        {
            byte[] buffer = new byte[4096];

            while (bytesToRead > 0)
            {
                int chunkSize = buffer.Length <= bytesToRead ? buffer.Length : bytesToRead;
                int bytesRead = input.Read(buffer, 0, chunkSize);

                bytesToRead -= bytesRead;

                // A zero-byte read before the count is reached means the input ended early, which
                // is treated as an error. A count of zero or less copies nothing.
                if (bytesRead <= 0)
                    throw new Exception("Unexpected end of stream");

                output.Write(buffer, 0, bytesRead);
            }
        }
    }
}
