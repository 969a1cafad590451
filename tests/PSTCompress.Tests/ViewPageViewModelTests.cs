/*
 * Drives the output settings of ViewPageViewModel by setting properties in the order the view
 * does, then checks the linked properties that change with them. The tests cover a device preset,
 * ticking device mode, audio bitrates, and the reset of resolution when the format changes.
 */
using PSTCompress.Models;
using PSTCompress.ViewModels;
using Xunit;

namespace PSTCompress.Tests
{
    /// <summary>
    /// The output settings of the convert job, driven as the view drives them.
    /// </summary>
    public class ViewPageViewModelTests
    {
        private static ViewPageViewModel CreateViewModel()
        {
            // With no files and an empty dictionary, only the output settings are in play.
            return new ViewPageViewModel(new List<PstFile>(), new Dictionary<string, bool>());
        }

        [Fact]
        public void ChoosingADeviceSetsItsPresetFormatAndResolution()
        {
            var viewModel = CreateViewModel();
            // Device mode is ticked before a device is chosen, as in the view.
            viewModel.IsDeviceSelected = true;

            // The DVD preset sets format mpeg and 480p, turns video mode off and hides the output
            // formats.
            viewModel.SelectedDevice = "DVD";

            Assert.Equal("mpeg", viewModel.SelectedFormat);
            Assert.Equal("854x480 (480p)", viewModel.SelectedResolution);
            Assert.False(viewModel.IsVideoSelected);
            Assert.False(viewModel.ShowOutputFormats);
        }

        [Fact]
        public void TickingDeviceAppliesThePresetOfTheDeviceShown()
        {
            var viewModel = CreateViewModel();
            viewModel.IsVideoSelected = true;
            // The avi chosen in video mode is overwritten when device mode is ticked, by the
            // preset of the device already shown (mp4, 1080p).
            viewModel.SelectedFormat = "avi";

            viewModel.IsDeviceSelected = true;

            Assert.Equal("mp4", viewModel.SelectedFormat);
            Assert.Equal("1920x1080 (1080p)", viewModel.SelectedResolution);
        }

        [Fact]
        public void AudioModeOffersMp3BitratesAndOneSelectedItem()
        {
            var viewModel = CreateViewModel();

            // Audio mode switches the format to mp3 and shows the bitrate list, with Auto selected
            // first.
            viewModel.IsAudioSelected = true;

            Assert.Equal("mp3", viewModel.SelectedFormat);
            Assert.True(viewModel.ShowBitrateSettings);
            Assert.Equal(new[] { "Auto", "96 Kbps", "128 Kbps", "192 Kbps", "256 Kbps", "320 Kbps" },
                viewModel.BitrateOptions.Select(x => x.Value));
            Assert.Equal("Auto", viewModel.BitrateOptions.Single(x => x.IsSelected).Value);

            // Selecting an option through its own IsSelected updates SelectedBitrate and clears
            // Auto, so exactly one option stays selected.
            viewModel.BitrateOptions.Single(x => x.Value == "256 Kbps").IsSelected = true;

            Assert.Equal("256 Kbps", viewModel.SelectedBitrate);
            Assert.Equal("256 Kbps", viewModel.BitrateOptions.Single(x => x.IsSelected).Value);
        }

        [Fact]
        public void ChangingTheFormatSetsTheResolutionBackToOriginal()
        {
            var viewModel = CreateViewModel();
            viewModel.SelectedResolution = "1280x720 (720p)";

            // Any format change puts the resolution back to Original, here dropping 720p.
            viewModel.SelectedFormat = "mkv";

            Assert.Equal("Original", viewModel.SelectedResolution);
        }
    }
}
