// Replacement for the Xabe.FFmpeg library: entry point that locates the ffmpeg and ffprobe binaries,
// probes media through FFMpegCore and creates conversions that run the ffmpeg binary.
using System;
using System.IO;
using System.Threading.Tasks;
using FFMpegCore;

namespace Xabe.FFmpeg
{
    /// <summary>
    /// Process-wide access to ffmpeg: where the binaries are, media probing and new conversions.
    /// </summary>
    public static class FFmpeg
    {
        private static readonly object Sync = new object();
        private static string _ffmpegPath = "ffmpeg";

        /// <summary>
        /// Path or bare name of the ffmpeg binary that conversions run.
        /// </summary>
        internal static string ExecutablePath
        {
            get
            {
                lock (Sync)
                {
                    return _ffmpegPath;
                }
            }
        }

        /// <summary>
        /// Uses the binaries in <paramref name="directory"/> when they are there (with or without
        /// ".exe" on Windows); otherwise the bare names are run and found on PATH. FFMpegCore, which
        /// does the probing, is pointed at the same folder.
        /// </summary>
        public static void SetExecutablesPath(string directory, string ffmpegExeutableName = "ffmpeg", string ffprobeExecutableName = "ffprobe")
        {
            string ffmpegName = string.IsNullOrWhiteSpace(ffmpegExeutableName) ? "ffmpeg" : ffmpegExeutableName;
            string ffprobeName = string.IsNullOrWhiteSpace(ffprobeExecutableName) ? "ffprobe" : ffprobeExecutableName;

            string ffmpegPath = FindInFolder(directory, ffmpegName);
            string ffprobePath = FindInFolder(directory, ffprobeName);

            lock (Sync)
            {
                _ffmpegPath = ffmpegPath ?? ffmpegName;

                // FFMpegCore only takes a folder and always looks for "ffprobe" (".exe" on Windows)
                // in it; an empty folder makes it run the bare name from PATH.
                string probeFolder = ffprobePath != null ? directory : string.Empty;
                GlobalFFOptions.Configure(options => options.BinaryFolder = probeFolder);
            }
        }

        /// <summary>
        /// Probes <paramref name="fileName"/> with ffprobe; throws when the file is missing or is
        /// not readable media.
        /// </summary>
        public static async Task<IMediaInfo> GetMediaInfo(string fileName)
        {
            IMediaAnalysis analysis = await FFProbe.AnalyseAsync(fileName).ConfigureAwait(false);
            return new MediaInfo(analysis);
        }

        /// <summary>
        /// Factory for conversions.
        /// </summary>
        public static class Conversions
        {
            /// <summary>
            /// Returns a new, empty conversion.
            /// </summary>
            public static IConversion New()
            {
                return new Conversion();
            }
        }

        private static string FindInFolder(string directory, string name)
        {
            if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
            {
                return null;
            }

            string path = Path.Combine(directory, name);
            if (File.Exists(path))
            {
                return path;
            }

            if (OperatingSystem.IsWindows() && !name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                string exePath = path + ".exe";
                if (File.Exists(exePath))
                {
                    return exePath;
                }
            }

            return null;
        }
    }
}
