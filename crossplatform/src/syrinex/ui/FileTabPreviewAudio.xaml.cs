/*
 * Previews an audio file chosen in a file explorer. On selection, the file's bytes are read from
 * its repository folder into memory and loaded into the player from
 * CrossSimpleAudioPlayer.Current. After that, the play and stop taps, the position and volume
 * sliders and the remote-control callbacks all act on that player. Picking the same repository and
 * path again skips the reload unless DiagnosticsState.verbose is set, and that flag is cleared on
 * each reload. While playing, a half-second timer copies the player's position to the slider and
 * label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using syrinex.platform;
using syrinex.ui.helper;
using syrinex.vfs;
using Xamarin.Forms;

#pragma warning disable XAOB001

namespace syrinex.ui
{
	public partial class FileTabPreviewAudio : Grid, IItemSelectionListener
	{
		public Plugin.SimpleAudioPlayer.ISimpleAudioPlayer player;

		private bool isPaused = false;
		private long lastRepoId;
		private string[] lastPath;

		/// <summary>
		/// Makes sure the slider and playback-ended handlers are attached only on the first
		/// successful load, so later loads do not add duplicate handlers.
		/// </summary>
		private bool isNew = true;
		/// <summary>
		/// Static, so it is shared by all instances. It is written by a remote pause and read by a
		/// remote play.
		/// </summary>
		private static double lastPosition = 0;


        internal FileTabPreviewAudio()
        {
            this.InitializeComponent();
            if (PlatformSupport.CurrentPlatformKind == PlatformKind.ANDROID || PlatformSupport.CurrentPlatformKind == PlatformKind.IOS)
            {
                Xamarin.Forms.FlexLayout.SetBasis(imgStop, new Xamarin.Forms.FlexBasis(0.25f, true));
                Xamarin.Forms.FlexLayout.SetBasis(imgPlay, new Xamarin.Forms.FlexBasis(0.25f, true));
                Xamarin.Forms.FlexLayout.SetBasis(slrVolume, new Xamarin.Forms.FlexBasis(0.41f, true));
            }

            ThemeManager.Instance.ApplyToElement(lbCurrentPosition);
            ThemeManager.Instance.ApplyToElement(lbAllTime);
            ThemeManager.Instance.ApplyToElement(lblAudioNoLoaded);
        }

        void IItemSelectionListener.NotifyItemSelected(long repoId, FileExplorerObject currentItem)
        {
            LoadAudio(repoId, currentItem);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadAudio(long repoId, FileExplorerObject currentItem)
		{
			byte[] content;
			try
			{
				content = GetFileContent(repoId, currentItem.NameAndPath);
			}
			catch (Exception e)
			{
				logger.Logger.error(logger.Logger.GetLogPrefix(), "AUDIOPREVIEW_ERROR_LOADING", e);
				lblAudioNoLoaded.IsVisible = true;
				return;
			}

			// GetFileContent returns null when the repository or the file cannot be found.
			if (content == null)
			{
                lblAudioNoLoaded.IsVisible = true;
				return;
			}

			lblAudioNoLoaded.IsVisible = false;
			frmPlayer.IsVisible = true;
			player = Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Current;

			// The player is assigned before this early return, so the tap handlers still have a
			// player when the same item is selected again.
			if (!DiagnosticsState.verbose && lastPath != null && currentItem.NameAndPath.SequenceEqual(lastPath) && repoId == lastRepoId)
			{
				return;
			}

			// Clearing the flag means a forced reload of the same item happens only once per
			// setting.
			DiagnosticsState.verbose = false;
			lastPath = currentItem.NameAndPath;
			lastRepoId = repoId;

			imgPlay.Source = ImageProviderExtension.MakeImageSource(ImageIds.ID_BUTTON_PLAY);

			// Current playback is stopped before the new stream is loaded.
			if (player.IsPlaying)
			{
				PlatformSupport.AudioController().DisableRemoteControl();
				player.Stop();
			}

			try
			{
				player.Load(new MemoryStream(content));
				// On the first load this runs before the volume handler is attached, so syncing
				// the slider does not write back to the player.
				slrVolume.Value = player.Volume;
				if (isNew)
				{
					slrAudio.ValueChanged += SliderPostionValueChanged;
					slrVolume.ValueChanged += SliderVolumeValueChanged;
					player.PlaybackEnded += Player_PlaybackEnded;
				}
				isNew = false;
				isPaused = false;
			}
			catch (Exception e)
			{
				logger.Logger.error(logger.Logger.GetLogPrefix(), "AUDIOPREVIEW_ERROR_LOADING", e);
				lblAudioNoLoaded.IsVisible = true;
				frmPlayer.IsVisible = false;
			}
		}

		void Player_PlaybackEnded(object sender, EventArgs e)
		{
			PlatformSupport.AudioController().DisableRemoteControl();
		}

		void SliderVolumeValueChanged(object sender, ValueChangedEventArgs e)
		{
			player.Volume = slrVolume.Value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void StopAudio_Tapped(object sender, EventArgs e)
		{
			PlatformSupport.AudioController().DisableRemoteControl();
			player.Stop();
			isPaused = false;
			imgPlay.Source = ImageProviderExtension.MakeImageSource(ImageIds.ID_BUTTON_PLAY);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void PlayAudio_Tapped(object sender, EventArgs e)
		{
			var audioController = PlatformSupport.AudioController();
			try
			{
				if (player.IsPlaying)
				{
					audioController.DisableRemoteControl();
					isPaused = true;
					player.Pause();
					imgPlay.Source = ImageProviderExtension.MakeImageSource(ImageIds.ID_BUTTON_PAUSE);
				}
				else
				{
					audioController.EnableRemoteControl(UpdatePlayStatusFromRemote, UpdatePauseStatusFromRemote);

					isPaused = false;
					player.Play();
					imgPlay.Source = ImageProviderExtension.MakeImageSource(ImageIds.ID_BUTTON_PLAY);

					slrAudio.Maximum = player.Duration;
					slrAudio.IsEnabled = player.CanSeek;
					lbAllTime.Text = timeFormated((int)player.Duration);
					// Returning IsPlaying stops the timer after a pause, a stop or the end of
					// playback. Each play tap starts a new timer.
					Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
					{

						// The handler is detached around this programmatic update so that moving
						// the slider does not call Seek back into the player.
						slrAudio.ValueChanged -= SliderPostionValueChanged;
						slrAudio.Value = player.CurrentPosition;
						slrAudio.ValueChanged += SliderPostionValueChanged;
						lbCurrentPosition.Text = timeFormated((int)player.CurrentPosition);

						return player.IsPlaying;
					});
				}
			}
			catch (Exception ex)
			{
				PlatformSupport.AudioController().DisableRemoteControl();
				player.Stop();
				isPaused = false;
				imgPlay.Source = ImageProviderExtension.MakeImageSource(ImageIds.ID_BUTTON_PLAY);
			}
		}

		private void UpdatePlayStatusFromRemote()
		{
		    // The stored position may come from another file, since the field is static. If it is
		    // not below the current duration, playback restarts at 0.
		    var positionPlayAgain = lastPosition < player.Duration ? lastPosition : 0;
		    player.Seek(positionPlayAgain);
		    player.Play();
		    Device.BeginInvokeOnMainThread(() =>
		    {
		        imgPlay.Source = ImageProviderExtension.MakeImageSource(ImageIds.ID_BUTTON_PLAY);
		    });
		}

		private void UpdatePauseStatusFromRemote()
		{
		    lastPosition = player.CurrentPosition;
		    player.Pause();
		    Device.BeginInvokeOnMainThread(() =>
		    {
		        imgPlay.Source = ImageProviderExtension.MakeImageSource(ImageIds.ID_BUTTON_PAUSE);
		    });
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		String timeFormated(int time)
		{
			// For example, 3725 gives Min 62 and Sec 5. Because Min is at least 60, Hour is 1 and
			// Min becomes 2, giving "01:02:05". 125 gives "2:05".
			var Min = time / 60;
			var Sec = time % 60;
			if (Min >= 60)
			{
				var Hour = Min / 60;
				Min -= Hour * 60;

				return Hour.ToString("00") + ":" + Min.ToString("00") + ":" + Sec.ToString("00");
			}
			else
			{
				return Min.ToString("0") + ":" + Sec.ToString("00");
			}
		}

		void SliderPostionValueChanged(object sender, ValueChangedEventArgs e)
		{
			try
			{
				// No seek is made when the slider sits exactly at the duration. Any exception from
				// Seek is swallowed.
				if (slrAudio.Value != player.Duration)
				{
					player.Seek(slrAudio.Value);
				}
			}
			catch (Exception ex)
			{
			}
		}

        /// <summary>
        /// Returns null for an unknown repository or a missing file. Otherwise it copies the whole
        /// read stream into a byte array, and read errors pass up to the catch in LoadAudio.
        /// </summary>
        private byte[] GetFileContent(long repoId, String[] path)
        {
            var repo = AppServices.AppServices.FolderLocator.GetRepositoryFolder(repoId);
            if (repo == null)
            {
                return null;
            }

            VfsFile file = repo.GetRelativeFile(path);
            if (!file.Exists)
            {
                return null;
            }

            using Stream s = file.GetReadStream();
            MemoryStream ms = new MemoryStream();
            s.CopyTo(ms);

            return ms.ToArray();
        }
    }
}
