// Replacement for the Xabe.FFmpeg library: progress event of a conversion, read from ffmpeg's own output.
using System;

namespace Xabe.FFmpeg
{
    /// <summary>
    /// Handler for <see cref="IConversion.OnProgress"/>.
    /// </summary>
    public delegate void ConversionProgressEventHandler(object sender, ConversionProgressEventArgs args);

    /// <summary>
    /// How far ffmpeg has got.
    /// </summary>
    public class ConversionProgressEventArgs : EventArgs
    {
        public ConversionProgressEventArgs(TimeSpan duration, TimeSpan totalLength)
        {
            Duration = duration;
            TotalLength = totalLength;
        }

        /// <summary>Output time reached so far.</summary>
        public TimeSpan Duration { get; }

        /// <summary>Input duration; zero when ffmpeg did not report it.</summary>
        public TimeSpan TotalLength { get; }

        /// <summary>Duration against TotalLength, 0..100; 0 when the total is unknown.</summary>
        public int Percent
        {
            get
            {
                if (TotalLength <= TimeSpan.Zero)
                {
                    return 0;
                }

                double percent = Duration.TotalMilliseconds * 100.0 / TotalLength.TotalMilliseconds;
                return (int)Math.Max(0, Math.Min(100, percent));
            }
        }
    }
}
