using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xabe.FFmpeg;
using PSTCompress.loggers;

namespace PSTCompress.Services
{
    /// <summary>
    /// Builds FFmpeg argument strings per output extension and runs one conversion at a time;
    /// _currentConversion holds only the most recent conversion started.
    /// </summary>
    public class FFmpegConverterService : IVideoConverterService
    {
		// ── FORMAT HELPER SETS ──
		// Subtitle codecs that are safe to remux to MP4 using mov_text
		private static readonly HashSet<string> TextSubtitleCodecs = new(StringComparer.OrdinalIgnoreCase)
		{
			"subrip", "srt", "ass", "ssa", "webvtt", "mov_text"
		};

		// Formats that must be capped at 1920x1080 (Max1080P)
		private static readonly HashSet<string> Max1080Formats = new(StringComparer.OrdinalIgnoreCase)
		{
			"wmv", "asf", "wtv", "avi", "swf", "mpeg", "mpg", "ts", "tp", "m2ts", "m2t", "mts", "vob", "ogv", "m1v", "m2v"
		};

		private IConversion? _currentConversion;

		public FFmpegConverterService(string ffmpegBinPath)
        {
            if (string.IsNullOrWhiteSpace(ffmpegBinPath))
                throw new ArgumentException("FFmpeg path is required.");

            // Sets the process-wide FFmpeg and FFprobe location, so every service instance shares
            // the last path set here.
            FFmpeg.SetExecutablesPath(ffmpegBinPath, "ffmpeg", "ffprobe");
        }

        public async Task ConvertAsync(
            string inputFile,
            string outputFile,
            string resolution,
            string bitrate,
            string dvStandard,
            bool demoMode,
            string threeGpResolution,
            IProgress<int> progress,
            CancellationToken cancellationToken)
        {
            // Checks existence before probing so a missing file raises FileNotFoundException, not
            // a probe failure.
            if (!File.Exists(inputFile))
                throw new FileNotFoundException("Input file not found.", inputFile);

            // Validate the input media
            await FFmpeg.GetMediaInfo(inputFile);

            string? outputDir = Path.GetDirectoryName(outputFile);
            // GetDirectoryName returns null or empty for a bare file name, which is written to the
            // current folder, so no folder is created for it.
            if (!string.IsNullOrEmpty(outputDir) && !Directory.Exists(outputDir))
                Directory.CreateDirectory(outputDir);

            // Extension without the dot decides the codec branch; an output with no extension
            // falls to the default libx264 branch.
            string ext = Path.GetExtension(outputFile).TrimStart('.');

            _currentConversion = FFmpeg.Conversions.New();
            var conversion = _currentConversion;

            int lastReportedProgress = 0;
			bool isAnimating = false;
			// Set under progressLock once the conversion has ended, so no stepped report can
			// follow the final 100.
			bool isFinished = false;
			object progressLock = new object();

			// Progress events can arrive faster than the stepped animation; isAnimating drops
			// overlapping events instead of queueing them, so some updates are skipped.
			conversion.OnProgress += async (sender, args) =>
			{
				if (cancellationToken.IsCancellationRequested) return;
				if (isAnimating) return;
				isAnimating = true;
				try
				{
					// Demo runs use elapsed output time against the 15-second cap: 6 s gives 40,
					// 15 s or more gives 95. Both paths stop at 95 so only completion reports 100.
					int target = demoMode ? (int)Math.Min(95, (args.Duration.TotalSeconds / 15.0) * 100) : Math.Min(args.Percent, 95);
					// Steps one percent at a time from the last value, reporting
					// lastReportedProgress again each event; a target below it reports nothing.
					for (int i = lastReportedProgress; i <= target; i++)
					{
						if (cancellationToken.IsCancellationRequested) return;
						lock (progressLock)
						{
							if (isFinished) return;
							progress?.Report(i);
						}
						try { await Task.Delay(2, cancellationToken); } catch (TaskCanceledException) { return; }
					}
					// Max keeps the bar from moving backwards if a later event reports a lower
					// target.
					lastReportedProgress = Math.Max(lastReportedProgress, target);
				}
				finally { isAnimating = false; }
			};

			// Codec & parameter configuration
			string codecParams = await GetCodecParamsAsync(inputFile, ext, resolution, bitrate, dvStandard, threeGpResolution);
			CLogger.GetObject().WriteLog(
                $"Converting '{inputFile}' -> '{outputFile}' | resolution='{resolution}' | codec params='{codecParams}'");

			// DEMO MODE - Limit audio/video duration to 15 seconds
			if (demoMode)
            {
                // Added before the input parameter, so -t 15 applies to the input and reading
                // stops after 15 seconds.
                conversion.AddParameter("-t 15", ParameterPosition.PostInput);
            }

			// Build the final FFmpeg input, codec, and output parameters.
			conversion.AddParameter($"-i \"{inputFile}\"", ParameterPosition.PostInput);
            // Codec params are one preformatted string, so their order here must stay after the
            // input and before the output path.
            conversion.AddParameter(codecParams, ParameterPosition.PostInput);
            conversion.AddParameter($"\"{outputFile}\"", ParameterPosition.PostInput);
            // The output path was already checked or created; overwrite stops FFmpeg waiting for a
            // yes/no prompt on an existing file.
            conversion.SetOverwriteOutput(true);
			try
            {
                CLogger.GetObject().WriteLog(
                    "Command: " + codecParams);

                await conversion.Start(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown without the error dialog.
                throw;
            }
            catch (Exception ex)
            {
				// Runs on whichever thread the awaited Start resumes on; the exception is shown
				// and then rethrown to the caller.
				MessageBox.Show(
					ex.ToString(),
					"FFmpeg Error",
					MessageBoxButton.OK,
					MessageBoxImage.Error);
				throw;
            }

            // A zero-exit run can still produce no file, for example when all streams were
            // excluded.
            if (!File.Exists(outputFile))
                throw new Exception($"FFmpeg finished but the output file was not created.\n\nExpected:\n{outputFile}");

            lock (progressLock)
            {
                isFinished = true;
            }
            // Unlike the OnProgress handler, this call does not check progress for null.
            progress.Report(100);
        }

		private async Task<string> GetCodecParamsAsync(string inputFile, string format, string resolution, string bitrate, string dvStandard, string threeGpResolution)
		{
            // Normalize the output format for codec selection.
            format = format.ToLower();

			string? scaleFilter = await GetScaleFilterAsync(inputFile, resolution, format);
			string audioBitrate = GetAudioBitrate(bitrate);

			// Video filter string (empty = no scaling needed)
			string videoFilter = string.IsNullOrWhiteSpace(scaleFilter) ? "" : $"-vf {scaleFilter} ";

			switch (format)
			{
				// VIDEO FORMATS
				case "mp4":
				case "mov":
				case "m4v":
					// Stream-copy is only used when the source container is not
					// ASF/WMV/AVI/VOB/FLV; those sources are always re-encoded.
					string srcExt = Path.GetExtension(inputFile)?.ToLowerInvariant();
					// Sources with these extensions are never stream-copied into MP4/MOV/M4V, even
					// for Original.
					bool isAudioFirstOrWrongExt =
						srcExt == ".asf" || srcExt == ".wmv" ||
						srcExt == ".avi" || srcExt == ".vob" || srcExt == ".flv";

					// Stream copy only for Original; any chosen resolution re-encodes with the
					// scale filter.
					if (resolution == "Original" && !isAudioFirstOrWrongExt)
						return await GetOriginalCopyParamsAsync(inputFile, format);

					return $"{videoFilter}-c:v libx264 -preset superfast -crf 23 -movflags +faststart " +
						   $"-pix_fmt yuv420p " +
						   $"-threads 0 -c:a aac -b:a {audioBitrate}";

				case "mkv":
					// Original still re-encodes for MKV; genpts regenerates missing timestamps
					// from the source.
					return resolution == "Original"
						? $"-fflags +genpts -c:v libx264 -preset superfast -crf 23 -c:a aac -b:a {audioBitrate}"
						: "-fflags +genpts " + videoFilter +
						  $"-c:v libx264 -preset superfast -crf 23 -c:a aac -b:a {audioBitrate}";

				case "f4v":
					return $"{videoFilter}-c:v libx264 -preset veryfast -crf 23 " +
						   $"-threads 0 " +
						   $"-c:a aac -b:a {audioBitrate}";

			case "wmv":
			case "asf":
				return $"{videoFilter}-c:v wmv2 -b:v 8000k " +
					   $"-threads 0 -c:a wmav2 -b:a {audioBitrate}";

			case "swf":
				return $"{videoFilter}-c:v flv1 -q:v 5 -r 25 -g 25 -pix_fmt yuv420p " +
					   $"-threads 0 -c:a libmp3lame -b:a 128k -ar 44100 -ac 2 -f swf";

			case "webm":
				return $"{videoFilter}-c:v libvpx " +
					   $"-deadline realtime -cpu-used 8 -speed 8 -b:v 2M " +
					   $"-threads 0 -c:a libvorbis -b:a {audioBitrate}";

			case "avi":
				return $"{videoFilter}-c:v libxvid -qscale:v 7 " +
					   $"-threads 0 -c:a libmp3lame -b:a {audioBitrate}";

			case "drc":
				return $"{videoFilter}-c:v vc2 -threads 0 -c:a pcm_s16le";

			case "wtv":
				// The filter text is followed by an extra space; FFmpeg tolerates the double
				// space.
				return $"{videoFilter} -c:v mpeg2video -b:v 8000k " +
					   $"-threads 0 -c:a ac3 -b:a 192k";

			case "mpg":
			case "mpeg":
			case "ts":
				// Original copies every stream into an MPEG-TS container whatever the output
				// extension.
				return resolution == "Original"
					? "-map 0 -c copy -f mpegts"
					: $"{videoFilter}-map 0:v:0 -map 0:a:0? " +
						   $"-r 30 -vsync cfr " +
						   $"-c:v mpeg2video -q:v 4 " +
						   $"-threads 0 -c:a mp2 -b:a {audioBitrate}";

			case "mts":
			case "m2t":
			case "m2ts":
			{
				// Stream-copy for Original, except for MPEG program stream
				// and 3GP sources, which are re-encoded.
				string tsExt = Path.GetExtension(inputFile)?.ToLowerInvariant();
				// These source extensions are re-encoded even for Original.
				bool isTsSource = tsExt == ".mpg" || tsExt == ".m2v" || tsExt == ".3g2" || tsExt == ".3gp";

				if (resolution == "Original" && !isTsSource)
					return $"-map 0 -c copy";

				return $"{videoFilter}-map 0:v:0 -map 0:a:0? " +
					   $"-r 30 -vsync cfr " +
					   $"-c:v mpeg2video -q:v 4 " +
					   $"-threads 0 -c:a ac3 -b:a 384k -ar 48000 -ac 2";
			}

			case "tp":
			{
				string tpExt = Path.GetExtension(inputFile)?.ToLowerInvariant();
				bool isTpReencodeSource = tpExt == ".mpg" || tpExt == ".m2v" || tpExt == ".3g2" || tpExt == ".3gp";

				if (resolution == "Original" && !isTpReencodeSource)
					return "-map 0 -c copy -f mpegts";

				return $"{videoFilter}-map 0:v:0 -map 0:a:0? " +
					   $"-c:v mpeg2video -q:v 4 " +
					   $"-threads 0 -c:a ac3 -b:a 384k -ar 48000 -ac 2 -f mpegts";
			}

			case "flv":
					return $"{videoFilter}-c:v libx264 -preset superfast -crf 23 -pix_fmt yuv420p " +
						   $"-threads 0 -c:a aac -b:a {audioBitrate} -ar 44100 -ac 2";

				case "vob":
					return $"{videoFilter}-map 0:v:0 -map 0:a:0? -c:v mpeg2video -q:v 4 " +
						   $"-threads 0 -c:a ac3 -b:a {audioBitrate}";

			case "ogv":
				return $"{videoFilter} -r 25 -c:v libtheora -b:v 1000k " +
					   $"-threads 0 -c:a libvorbis -b:a 96k";

			case "m1v":
				return $"{videoFilter}-c:v mpeg1video -q:v 4 -c:a mp2 -b:a {audioBitrate}";

			case "m2v":
				return $"{videoFilter}-c:v mpeg2video -q:v 6 -c:a mp2 -b:a {audioBitrate}";

			case "dv":
				// Any value other than PAL, including null, takes the NTSC settings.
				if (dvStandard == "PAL")
					return "-vf scale=720:576,fps=25,setsar=16/15 -r 25 -c:v dvvideo -pix_fmt yuv420p " +
						   "-af aresample=async=1:first_pts=0 -ar 48000 -ac 2 -c:a pcm_s16le -shortest -f dv";
				else
					return "-vf scale=720:480,fps=30000/1001,setsar=8/9 -c:v dvvideo -pix_fmt yuv411p " +
						   "-ar 48000 -ac 2 -c:a pcm_s16le -f dv -y";

			case "3gp":
			case "3g2":
				// 3GP ignores the general resolution choice and always scales to the 3GP size,
				// QCIF when unrecognised.
				var (threeGpW, threeGpH) = Parse3gpResolution(threeGpResolution);
				return $"-vf scale={threeGpW}:{threeGpH} " +
						   $"-c:v libx264 -profile:v baseline -level 3.0 -pix_fmt yuv420p " +
						   $"-c:a aac -b:a 64k -ar 44100 -ac 2";

			// AUDIO FORMATS
			case "mp3":
					// -vn drops video so audio-only containers don't fail on a video stream.
					return $"-vn -c:a libmp3lame -b:a {audioBitrate}";

			case "dts":
					return $"-vn -c:a dca -strict -2 -b:a {audioBitrate}";

			case "wav":
					return "-vn -c:a pcm_s16le";

			case "flac":
					return "-vn -c:a flac";

			case "mp2":
					return $"-vn -c:a mp2 -b:a {audioBitrate}";

			case "m4a":
			case "m4b":
			case "aac":
					return $"-vn -c:a aac -b:a {audioBitrate}";

			case "m4r":
					// Output is cut to 30 seconds, applied after any demo 15-second input limit.
					return $"-vn -map 0:a:0 -c:a aac -b:a 128k -ar 44100 -ac 2 -t 30 -movflags +faststart -f ipod";

				case "mka":
					return "-vn -c:a flac";

			case "aif":
			case "aiff":
				// AIFF uses big-endian PCM — little-endian pcm_s16le is invalid here
				return "-vn -c:a pcm_s16be";

				case "ac3":
					return $"-vn -c:a ac3 -b:a {audioBitrate}";

				case "opus":
					return $"-vn -c:a libopus -b:a {audioBitrate}";

				case "amr":
					return "-vn -c:a libopencore_amrnb -ar 8000 -ac 1";

				case "ogg":
					return $"-vn -c:a libopus -b:a {audioBitrate}";

				case "wma":
					return $"-vn -c:a wmav2 -b:a {audioBitrate}";

				// Unlisted extensions get a fast H.264/AAC encode and rely on FFmpeg guessing the
				// container from the extension.
				default:
					return $"{videoFilter}-c:v libx264 -preset ultrafast -crf 26 -threads 0 -c:a aac -b:a {audioBitrate}";
			}
		}

        /// <summary>
        /// Returns stream-copy params for Original resolution.
        /// Maps video and audio always. Subtitles are copied only when the source
        /// actually contains subtitle streams and all of them are text-based.
        /// Bitmap subtitles (PGS/VobSub/DVD) are not copied.
        /// </summary>
        private async Task<string> GetOriginalCopyParamsAsync(string inputFile, string format)
        {
            // Faststart is added only for mp4; mov and m4v copy without it.
            string movflags = format == "mp4" ? " -movflags +faststart" : "";

            try
            {
                var info = await FFmpeg.GetMediaInfo(inputFile);
                var subtitles = info.SubtitleStreams?.ToList()
                                ?? new List<ISubtitleStream>();

                // A null subtitle list is treated as empty and gets the same
                // video-plus-optional-audio map.
                if (subtitles.Count == 0)
                {
                    // No subtitles in source — skip the map and codec entirely
                    return $"-map 0:v -map 0:a? -c:v copy -c:a copy{movflags}";
                }

                // Only copy subtitles when every source subtitle is text-based.
                bool allTextSubs = subtitles.All(s =>
                    TextSubtitleCodecs.Contains(s.Codec ?? ""));

                if (allTextSubs)
                {
                    // Map video + audio + subtitles and convert to mov_text
                    return $"-map 0:v -map 0:a? -map 0:s? -c:v copy -c:a copy -c:s mov_text{movflags}";
                }

                // Mixed or bitmap subtitles - skip them to avoid mux failure
                CLogger.GetObject().WriteLog(
                    $"Skipping incompatible subtitle stream(s) in '{inputFile}' for {format} output.");
                // Same mapping as the no-subtitle case: video and optional audio only.
                return $"-map 0:v -map 0:a? -c:v copy -c:a copy{movflags}";
            }
            catch (Exception ex)
            {
                // If we can't inspect streams, be safe and keep audio but drop subs
                CLogger.GetObject().WriteLog(
                    $"Could not inspect subtitle streams for '{inputFile}', falling back to video+audio only: {ex.Message}");
                // Probe failure still stream-copies; only subtitles are dropped.
                return $"-map 0:v -map 0:a? -c:v copy -c:a copy{movflags}";
            }
        }

		/// <summary>
		/// Returns an FFmpeg scale filter for the chosen resolution.
		/// For Original, formats in Max1080Formats are capped at 1920x1080
		/// when the source is larger.
		/// </summary>
		private async Task<string?> GetScaleFilterAsync(string inputFile, string resolution, string format)
		{
			var (targetW, targetH) = ParseResolution(resolution);

			// Original (w=0, h=0 sentinel) — cap Max1080P-only formats at 1080p
			if (targetW == 0 || targetH == 0)
			{
				// Only Original is capped; explicit resolutions such as 4K for these formats pass
				// through unscaled-checked.
				bool isMax1080 = Max1080Formats.Contains(format.ToLower());

				if (isMax1080)
				{
					try
					{
						var info = await FFmpeg.GetMediaInfo(inputFile);
						var vs   = info.VideoStreams.FirstOrDefault();
						if (vs != null)
						{
							int srcW = vs.Width;
							int srcH = vs.Height;

							// Source bigger than 1080p? Clamp it.
							if (srcW > 1920 || srcH > 1080)
								return "scale=1920:1080:flags=bilinear";
						}
					}
					catch { /* can't determine source size — skip clamping */ }
				}

				// Empty string means no -vf is emitted at all.
				return ""; // Original — no scaling needed
			}

		// Determine whether the target is an upscale.
		// Probe source dimensions; default to Lanczos when we can't tell.
		bool isUpscale = true;
		try
		{
			var info = await FFmpeg.GetMediaInfo(inputFile);
			var vs   = info.VideoStreams.FirstOrDefault();
			if (vs != null)
			{
				int srcW = vs.Width;
				int srcH = vs.Height;
				// Either dimension larger counts as upscale: 1280x720 target from 1920x544 is an
				// upscale because 720 > 544.
				isUpscale = targetW > srcW || targetH > srcH;
			}
		}
		catch (Exception ex)
		{
			CLogger.GetObject().WriteLog(
				$"Could not probe source resolution for '{inputFile}', defaulting to Lanczos: {ex.Message}");
			// isUpscale stays true — Lanczos is the safer default
		}

		// Lanczos for upscale = sharp detail, best quality.
		// Bilinear for downscale = fast, acceptable quality.
		string flags = isUpscale ? "lanczos" : "bilinear";

		return $"scale={targetW}:{targetH}:flags={flags}";
		}

		private static (int w, int h) Parse3gpResolution(string resolution)
		{
			// Matches the exact UI label text; any other string, including null, maps to QCIF.
			return resolution switch
			{
				"320x240 (QVGA)"   => (320, 240),
				"176x144 (QCIF)"   => (176, 144),
				"640x480 (VGA)"    => (640, 480),
				"854x480 (480p)"   => (854, 480),
				"1280x720 (720p)"  => (1280, 720),
				"1920x1080 (1080p)"=> (1920, 1080),
				_                  => (176, 144), // Default to QCIF
			};
		}

		private static (int w, int h) ParseResolution(string resolution)
        {
            // Unknown labels and "Original" both give (0, 0), which callers treat as Original.
            return resolution switch
            {
                "3840x2160 (4K)"   => (3840, 2160),
                "2560x1440 (1440p)"=> (2560, 1440),
                "1920x1080 (1080p)"=> (1920, 1080),
                "1280x720 (720p)"  => (1280, 720),
                "854x480 (480p)"   => (854, 480),
                _                  => (0, 0),   // Original / unknown
            };
        }

        private string GetAudioBitrate(string bitrate)
        {
            if (string.IsNullOrWhiteSpace(bitrate) || bitrate == "Auto")
                return "192k";

            // Keeps digits only, so "320 kbps" becomes "320k"; a string with no digits falls back
            // to 192k.
            string digits = new string(bitrate.Where(char.IsDigit).ToArray());
            return !string.IsNullOrEmpty(digits) ? $"{digits}k" : "192k";
        }
    }
}
