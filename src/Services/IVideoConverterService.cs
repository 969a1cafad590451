using System;
using System.Threading;
using System.Threading.Tasks;

namespace PSTCompress.Services
{
    /// <summary>
    /// Converts one media file to the format that the output file's extension names.
    /// </summary>
    public interface IVideoConverterService
    {
        Task ConvertAsync(
            string inputFile,
            string outputFile,
            string resolution,
            string bitrate,
            string dvStandard,
            bool demoMode,
            string threeGpResolution,
            IProgress<int> progress,
            CancellationToken cancellationToken);
    }
}
