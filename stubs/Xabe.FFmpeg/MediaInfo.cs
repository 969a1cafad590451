// Replacement for the Xabe.FFmpeg library: media information types, filled from FFMpegCore's probe result.
using System.Collections.Generic;
using System.Linq;
using FFMpegCore;

namespace Xabe.FFmpeg
{
    /// <summary>
    /// Streams and length of a probed media file.
    /// </summary>
    public interface IMediaInfo
    {
        IEnumerable<IVideoStream> VideoStreams { get; }

        IEnumerable<IAudioStream> AudioStreams { get; }

        IEnumerable<ISubtitleStream> SubtitleStreams { get; }
    }

    /// <summary>
    /// A video stream; sizes are 0 when ffprobe gave none.
    /// </summary>
    public interface IVideoStream
    {
        int Width { get; }

        int Height { get; }
    }

    /// <summary>
    /// An audio stream.
    /// </summary>
    public interface IAudioStream
    {
    }

    /// <summary>
    /// A subtitle stream.
    /// </summary>
    public interface ISubtitleStream
    {
        /// <summary>ffprobe codec name, e.g. "subrip" or "hdmv_pgs_subtitle".</summary>
        string Codec { get; }
    }

    internal sealed class MediaInfo : IMediaInfo
    {
        public MediaInfo(IMediaAnalysis analysis)
        {
            VideoStreams = analysis.VideoStreams
                .Select(s => (IVideoStream)new VideoStreamInfo(s.Width ?? 0, s.Height ?? 0))
                .ToList();
            AudioStreams = analysis.AudioStreams
                .Select(s => (IAudioStream)new AudioStreamInfo())
                .ToList();
            SubtitleStreams = analysis.SubtitleStreams
                .Select(s => (ISubtitleStream)new SubtitleStreamInfo(s.CodecName))
                .ToList();
        }

        public IEnumerable<IVideoStream> VideoStreams { get; }

        public IEnumerable<IAudioStream> AudioStreams { get; }

        public IEnumerable<ISubtitleStream> SubtitleStreams { get; }
    }

    internal sealed class VideoStreamInfo : IVideoStream
    {
        public VideoStreamInfo(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }

    internal sealed class AudioStreamInfo : IAudioStream
    {
    }

    internal sealed class SubtitleStreamInfo : ISubtitleStream
    {
        public SubtitleStreamInfo(string codec)
        {
            Codec = codec;
        }

        public string Codec { get; }
    }
}
