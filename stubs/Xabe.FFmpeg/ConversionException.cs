// Replacement for the Xabe.FFmpeg library: error thrown when ffmpeg cannot be run or exits with a failure.
using System;

namespace Xabe.FFmpeg
{
    /// <summary>
    /// ffmpeg failed; the message carries ffmpeg's last error lines and the arguments.
    /// </summary>
    public class ConversionException : Exception
    {
        public ConversionException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
