// Replacement for the Xabe.FFmpeg library: public contract of a conversion (one ffmpeg run).
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Xabe.FFmpeg
{
    /// <summary>
    /// Where a parameter goes on the ffmpeg command line.
    /// </summary>
    public enum ParameterPosition
    {
        /// <summary>Before all PostInput parameters.</summary>
        PreInput,

        /// <summary>After all PreInput parameters; "-i" inputs are added here too.</summary>
        PostInput
    }

    /// <summary>
    /// One ffmpeg run, built from preformatted argument strings.
    /// </summary>
    public interface IConversion
    {
        /// <summary>
        /// Raised for each progress line ffmpeg prints.
        /// </summary>
        event ConversionProgressEventHandler OnProgress;

        /// <summary>
        /// Adds a preformatted argument string (it may hold several options and double-quoted
        /// paths). Order of addition is kept within each position.
        /// </summary>
        IConversion AddParameter(string parameter, ParameterPosition parameterPosition = ParameterPosition.PostInput);

        /// <summary>
        /// Puts "-y" (overwrite) or "-n" (never overwrite) at the start of the command line.
        /// </summary>
        IConversion SetOverwriteOutput(bool overwrite);

        /// <summary>
        /// Runs ffmpeg. Throws <see cref="OperationCanceledException"/> after killing ffmpeg when
        /// the token is cancelled, and <see cref="ConversionException"/> when ffmpeg fails.
        /// </summary>
        Task Start(CancellationToken cancellationToken);
    }
}
