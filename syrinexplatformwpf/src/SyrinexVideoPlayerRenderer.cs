/*
 * Renders the shared SyrinexVideoPlayer view as a WPF MediaElement. OnElementChanged builds the
 * element once, starts the local file from FilePath playing, and subscribes to the view's play,
 * pause, stop, mute, volume and position events, each mapped onto a MediaElement call. The fields
 * hold mute, play state and position between those events. MediaOpened reports duration and video
 * size back to the view, and a half-second timer pushes the rounded position while playing.
 */
using syrinex.ui.helper;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.WPF;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

[assembly: ExportRenderer(typeof(SyrinexVideoPlayer), typeof(syrinex.platform.wpf.SyrinexVideoPlayerRenderer))]

namespace syrinex.platform.wpf
{
    public class SyrinexVideoPlayerRenderer : ViewRenderer<SyrinexVideoPlayer, MediaElement>
    {
        private MediaElement _mediaElement;
        /// <summary>
        /// Volume to restore when unmuting; also updated by every volume change.
        /// </summary>
        private double oldVolume;
        private bool isMuted;
        /// <summary>
        /// Doubles as the position timer's continue flag, because UpdatePosition returns it;
        /// setting it false stops the timer at its next tick.
        /// </summary>
        private bool isPlayed;
        private int duration;
        private int currentPosition;
        protected override void OnElementChanged(ElementChangedEventArgs<SyrinexVideoPlayer> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                // Clearing the flag before unhooking ends any position timer still running for the
                // old element.
                isPlayed = false;
                e.OldElement.OnStop -= StopVideoEvent;
                e.OldElement.OnPlay -= PlayVideoEvent;
                e.OldElement.OnMute -= MuteVideoEvent;
                e.OldElement.OnPause -= PauseVideoEvent;
                e.OldElement.ChangingVolume -= ChangingVolumeEvent;
                e.OldElement.ChangingPosition -= ChangingPositionEvent;
            }
            // The native element is created only while Control is unset, so this block runs at
            // most once per renderer.
            if (e.NewElement != null && Control == null)
            {
                _mediaElement = new MediaElement();
                _mediaElement.Source = new Uri($"file:///{Element.FilePath}");
                // WPF honours the Play, Pause and Stop calls below only when LoadedBehavior is
                // Manual.
                _mediaElement.LoadedBehavior = MediaState.Manual;
                _mediaElement.MediaOpened += MediaElement_MediaOpened;
                _mediaElement.MediaEnded += MediaElement_MediaEnded;
                _mediaElement.MouseEnter += MediaElement_MouseEnter;
                _mediaElement.MouseLeave += MediaElement_MouseLeave;
                oldVolume = Element.OldVolume;
                isMuted = Element.IsMuted;
                currentPosition = 0;
                _mediaElement.Position = TimeSpan.FromSeconds(0);
                // Restores the view's mute state: muted starts at volume 0, with oldVolume kept
                // for a later unmute.
                if (isMuted)
                {
                    _mediaElement.Volume = 0;
                }
                else
                {
                    _mediaElement.Volume = Element.OldVolume;
                }
                SetNativeControl(_mediaElement);
                e.NewElement.OnStop += StopVideoEvent;
                e.NewElement.OnPlay += PlayVideoEvent;
                e.NewElement.OnMute += MuteVideoEvent;
                e.NewElement.OnPause += PauseVideoEvent;
                e.NewElement.ChangingVolume += ChangingVolumeEvent;
                e.NewElement.ChangingPosition += ChangingPositionEvent;
                isPlayed = true;
                _mediaElement.Play();
                Device.StartTimer(TimeSpan.FromSeconds(0.5), UpdatePosition);
            }
        }

        private void MediaElement_MouseLeave(object sender, MouseEventArgs e)
        {
            Element.OnMouseLeave?.Invoke();
        }

        private void MediaElement_MouseEnter(object sender, MouseEventArgs e)
        {
            Element.OnMouseOver?.Invoke();
        }

        /// <summary>
        /// Rewinds to 0 and stops, so the next Play starts from the beginning; clearing isPlayed
        /// also ends the position timer.
        /// </summary>
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            isPlayed = false;
            currentPosition = 0;
            Element.Position = 0;
            _mediaElement.Position = TimeSpan.FromSeconds(currentPosition);
            _mediaElement.Stop();
            Element.OnEnded?.Invoke();
        }

        private void MediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Duration is rounded to whole seconds, so 12.6 s becomes 13.
            duration = (int)Math.Round(_mediaElement.NaturalDuration.TimeSpan.TotalSeconds);
            Element.Duration = duration;
            Element.Position = currentPosition;
            Element.VideoHeight = _mediaElement.NaturalVideoHeight;
            Element.VideoWidth = _mediaElement.NaturalVideoWidth;
            Element.OnOpened?.Invoke();
        }
        /// <summary>
        /// The value is in seconds; Element.Position is not set here, and the timer reports the new
        /// position on its next tick if playing.
        /// </summary>
        private void ChangingPositionEvent(int value)
        {
            currentPosition = value;
            _mediaElement.Position = TimeSpan.FromSeconds(currentPosition);
        }
        private void PauseVideoEvent()
        {
            isPlayed = false;
            _mediaElement.Pause();
        }
        /// <summary>
        /// Setting a volume also clears mute, so a following MuteVideoEvent mutes rather than
        /// unmutes.
        /// </summary>
        private void ChangingVolumeEvent(double value)
        {
            isMuted = false;
            oldVolume = value;
            _mediaElement.Volume = value;
        }
        /// <summary>
        /// Toggles mute: at volume 0.6, muting stores 0.6 and sets 0, and the next call restores
        /// 0.6.
        /// </summary>
        private void MuteVideoEvent()
        {
            if (isMuted)
            {
                _mediaElement.Volume = oldVolume;
                isMuted = false;
            }
            else
            {
                oldVolume = _mediaElement.Volume;
                _mediaElement.Volume = 0;
                isMuted = true;
            }
        }
        private void PlayVideoEvent()
        {
            isPlayed = true;
            _mediaElement.Play();
            // Each Play starts a new timer, which ends once isPlayed becomes false.
            Device.StartTimer(TimeSpan.FromSeconds(0.5), UpdatePosition);
        }
        /// <summary>
        /// Returns false once the view is gone so the timer stops; the position is rounded, so 7.4
        /// s is reported as 7.
        /// </summary>
        private bool UpdatePosition()
        {
            if (Element == null) return false;
            if (isPlayed)
            {
                Element.Position = (int)Math.Round(_mediaElement.Position.TotalSeconds);
                Element.ChangedPosition?.Invoke(Element.Position);
            }
            return isPlayed;
        }
        /// <summary>
        /// Stops and rewinds to 0; unlike MediaEnded, Element.Position is left as the last reported
        /// value.
        /// </summary>
        private void StopVideoEvent()
        {
            isPlayed = false;
            _mediaElement.Stop();
            currentPosition = 0;
            _mediaElement.Position = TimeSpan.FromSeconds(currentPosition);
        }
    }
}
