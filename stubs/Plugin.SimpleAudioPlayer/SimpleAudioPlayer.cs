// Stand-in for Plugin.SimpleAudioPlayer (the platform's audio device), which is not served. A plain device that takes
// the stream and keeps play/pause/stop and the position on a clock; it makes no sound. The length of a WAV stream is
// read from its header; other formats report length 0, so their playback ends at once. Only the members the program calls.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        event EventHandler PlaybackEnded;
        double Duration { get; }
        double CurrentPosition { get; }
        double Volume { get; set; }
        bool IsPlaying { get; }
        bool CanSeek { get; }
        bool Load(Stream audioStream);
        void Play();
        void Pause();
        void Stop();
        void Seek(double position);
    }

    public static class CrossSimpleAudioPlayer
    {
        private static readonly Lazy<ISimpleAudioPlayer> Player = new Lazy<ISimpleAudioPlayer>(() => new SimpleAudioPlayer());
        public static ISimpleAudioPlayer Current => Player.Value;
    }

    internal class SimpleAudioPlayer : ISimpleAudioPlayer
    {
        private readonly Stopwatch _clock = new Stopwatch();
        private byte[] _data;
        private double _offset;

        public event EventHandler PlaybackEnded;
        public double Duration { get; private set; }
        public double Volume { get; set; } = 0.5;
        public bool CanSeek => _data != null;

        public double CurrentPosition
        {
            get { CheckEnded(); return Math.Min(_offset + _clock.Elapsed.TotalSeconds, Duration); }
        }

        public bool IsPlaying
        {
            get { CheckEnded(); return _clock.IsRunning; }
        }

        public bool Load(Stream audioStream)
        {
            Stop();
            var buffer = new MemoryStream();
            audioStream.CopyTo(buffer);
            _data = buffer.ToArray();
            Duration = WavSeconds(_data);
            return _data.Length > 0;
        }

        public void Play()
        {
            if (_data != null)
                _clock.Start();
        }

        public void Pause()
        {
            _offset = CurrentPosition;
            _clock.Reset();
        }

        public void Stop()
        {
            _clock.Reset();
            _offset = 0;
        }

        public void Seek(double position)
        {
            _offset = Math.Max(0, Math.Min(position, Duration));
            if (_clock.IsRunning)
                _clock.Restart();
        }

        private void CheckEnded()
        {
            if (!_clock.IsRunning || _offset + _clock.Elapsed.TotalSeconds < Duration)
                return;
            Stop();
            PlaybackEnded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Seconds of sound in a RIFF/WAVE byte array: the data chunk's size over the fmt chunk's byte rate.</summary>
        private static double WavSeconds(byte[] b)
        {
            if (b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE")
                return 0;
            int byteRate = 0;
            for (int p = 12; p + 8 <= b.Length;)
            {
                string id = Encoding.ASCII.GetString(b, p, 4);
                int size = BitConverter.ToInt32(b, p + 4);
                if (size < 0)
                    break;
                if (id == "fmt " && p + 20 <= b.Length)
                    byteRate = BitConverter.ToInt32(b, p + 16);
                if (id == "data")
                    return byteRate > 0 ? Math.Min(size, b.Length - p - 8) / (double)byteRate : 0;
                p += 8 + size + (size & 1);
            }
            return 0;
        }
    }
}
