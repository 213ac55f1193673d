/*
 * Defines a cross-platform view that holds video player state as bindable properties and exposes
 * callbacks as public delegate fields. It has no drawing or playback logic of its own. Each
 * property is registered without change, coercion or default-creator callbacks, so a change is
 * only stored and announced through BindableObject's PropertyChanged notification, and any code
 * that renders the player must watch those notifications. The delegate fields carry signals the
 * other way: code holding the view can invoke them to report play, stop, pause, mute, seek,
 * volume, tap, pointer and screen-mode events to whoever assigned them.
 */
using Xamarin.Forms;

namespace syrinex.ui.helper
{
    public class SyrinexVideoPlayer : Xamarin.Forms.View
    {
        /// <summary>
        /// SetValue raises a change notification only when the new value is not Equals to the
        /// stored one, so assigning the same Stream instance again is silent.
        /// </summary>
        public static readonly BindableProperty VideoSourceProperty = BindableProperty.Create(nameof(VideoSource), typeof(System.IO.Stream), typeof(SyrinexVideoPlayer), default(System.IO.Stream), propertyChanged: null, coerceValue: null, defaultValueCreator: null);
        /// <summary>
        /// Arrays compare by reference here, so a new array with identical bytes still notifies,
        /// while editing the stored array in place raises nothing.
        /// </summary>
        public static readonly BindableProperty VideoBytesSourceProperty = BindableProperty.Create(nameof(VideoBytesSource), typeof(byte[]), typeof(SyrinexVideoPlayer), default(byte[]), propertyChanged: null, coerceValue: null, defaultValueCreator: null);
        /// <summary>
        /// Holds any double with a default of 0; nothing in this class reads it, clamps it or ties
        /// it to IsMuted.
        /// </summary>
        public static readonly BindableProperty OldVolumeProperty = BindableProperty.Create(nameof(OldVolume), typeof(double), typeof(SyrinexVideoPlayer), default(double), propertyChanged: null, coerceValue: null, defaultValueCreator: null);
        public static readonly BindableProperty MimeTypeProperty = BindableProperty.Create(nameof(MimeType), typeof(string), typeof(SyrinexVideoPlayer),null, propertyChanged: null, coerceValue: null, defaultValueCreator: null);
        /// <summary>
        /// Defaults to true, like IsPlaying below, so a freshly created player reports muted and
        /// playing before any source is set.
        /// </summary>
        public static readonly BindableProperty IsMutedProperty = BindableProperty.Create(nameof(IsMuted), typeof(bool), typeof(SyrinexVideoPlayer), true, propertyChanged: null, coerceValue: null, defaultValueCreator: null);
        public static readonly BindableProperty IsPlayingProperty = BindableProperty.Create(nameof(IsPlaying), typeof(bool), typeof(SyrinexVideoPlayer), true, propertyChanged: null, coerceValue: null, defaultValueCreator: null);
        /// <summary>
        /// Both Duration and Position default to 0, and no coercion keeps Position within 0 to
        /// Duration; for example, Position 500 with Duration 300 is stored as given.
        /// </summary>
        public static readonly BindableProperty DurationProperty = BindableProperty.Create(nameof(Duration), typeof(int), typeof(SyrinexVideoPlayer), default(int), propertyChanged: null, coerceValue: null, defaultValueCreator: null);
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(SyrinexVideoPlayer), default(int), propertyChanged: null, coerceValue: null, defaultValueCreator: null);
        public static readonly BindableProperty FilePathProperty = BindableProperty.Create(nameof(FilePath), typeof(string), typeof(SyrinexVideoPlayer), null, propertyChanged: null, coerceValue: null, defaultValueCreator: null);
        /// <summary>
        /// VideoWidth and VideoHeight default to 0 until something sets them, independent of the
        /// view's own layout size.
        /// </summary>
        public static readonly BindableProperty VideoWidthProperty = BindableProperty.Create(nameof(VideoWidth), typeof(double), typeof(SyrinexVideoPlayer), default(double), propertyChanged: null, coerceValue: null, defaultValueCreator: null);
        public static readonly BindableProperty VideoHeightProperty = BindableProperty.Create(nameof(VideoHeight), typeof(double), typeof(SyrinexVideoPlayer), default(double), propertyChanged: null, coerceValue: null, defaultValueCreator: null);

        public System.IO.Stream VideoSource
        {
            // The cast matches the registered return type; a missing value yields the default
            // passed to Create, here null.
            get => (System.IO.Stream)GetValue(VideoSourceProperty);
            set => SetValue(VideoSourceProperty, value);
        }

        public byte[] VideoBytesSource
        {
            get => (byte[])GetValue(VideoBytesSourceProperty);
            set => SetValue(VideoBytesSourceProperty, value);
        }

        public double OldVolume
        {
            get => (double)GetValue(OldVolumeProperty);
            set => SetValue(OldVolumeProperty, value);
        }

        public string MimeType
        {
            get => (string)GetValue(MimeTypeProperty);
            set => SetValue(MimeTypeProperty, value);
        }

        public bool IsMuted
        {
            get => (bool)GetValue(IsMutedProperty);
            set => SetValue(IsMutedProperty, value);
        }

        public bool IsPlaying
        {
            get => (bool)GetValue(IsPlayingProperty);
            set => SetValue(IsPlayingProperty, value);
        }

        public int Duration
        {
            get => (int)GetValue(DurationProperty);
            set => SetValue(DurationProperty, value);
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public string FilePath
        {
            get => (string)GetValue(FilePathProperty);
            set => SetValue(FilePathProperty, value);
        }
        public double VideoWidth
        {
            get => (double)GetValue(VideoWidthProperty);
            set => SetValue(VideoWidthProperty, value);
        }
        public double VideoHeight
        {
            get => (double)GetValue(VideoHeightProperty);
            set => SetValue(VideoHeightProperty, value);
        }

        public delegate void PlayClickDelegate();
        public delegate void StopClickDelegate();
        public delegate void PauseClickDelegate();
        public delegate void MuteDelegate();
        public delegate void OpenedDelegate();
        public delegate void EndedDelegate();
        /// <summary>
        /// ChangingPosition and ChangedPosition share an int signature, so each one passes a
        /// position value to its handler.
        /// </summary>
        public delegate void ChangingPositionDelegate(int value);
        public delegate void ChangedPositionDelegate(int value);
        public delegate void ChangingVolumeDelegate(double value);
        public delegate void VideoTappedDelegate();
        public delegate void MouseOverDelegate();
        public delegate void MouseLeaveDelegate();
        /// <summary>
        /// Both flags are passed together, letting a handler receive the requested orientation and
        /// the second option in one call.
        /// </summary>
        public delegate void ChangeScreenMode(bool isLandscape, bool needAuto);

        /// <summary>
        /// These are plain public fields, not events: assigning with = replaces every earlier
        /// handler, += chains them, and an unassigned field is null, so callers should invoke with
        /// ?.Invoke().
        /// </summary>
        public PlayClickDelegate OnPlay;
        public StopClickDelegate OnStop;
        public PauseClickDelegate OnPause;
        public ChangingVolumeDelegate ChangingVolume;
        public MuteDelegate OnMute;
        public ChangingPositionDelegate ChangingPosition;
        public ChangedPositionDelegate ChangedPosition;
        public OpenedDelegate OnOpened;
        public EndedDelegate OnEnded;
        public VideoTappedDelegate VideoTapped;
        public MouseOverDelegate OnMouseOver;
        public MouseLeaveDelegate OnMouseLeave;
        /// <summary>
        /// Only this field uses ChangeScreenMode, and its name differs from the type's name; code
        /// raising screen changes must use this field.
        /// </summary>
        public ChangeScreenMode ChangingScreenMode;
    }
}
